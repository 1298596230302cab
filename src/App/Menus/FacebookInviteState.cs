/*
 * Uses the social-login flow to send a friend invite through FbPluginManager. When the login
 * prompt is shown, it builds a JSON object from the localized message and title and calls
 * inviteFriends. When a plugin child closes with a result whose first callback part is
 * inviteFriends, it calls OnConfirmed.
 */
namespace App.Menus {
    using System.Collections.Generic;
    using AppCore;
    using Audio;
    using Client;
    using UnityEngine;

    public class FacebookInviteState : SocialLoginState {
        /// <summary>
        /// Built lazily on first result; maps a callback name to a code, and only a found entry
        /// with code 0 counts as success.
        /// </summary>
        private static Dictionary<string, int> resultCodes;

        protected override void OnLoginShown() {
            // The braces are added after string.Format, because literal braces inside the format
            // string would be parsed as placeholders.
            string payload = "\"message\":\"{0}\", \"title\":\"{1}\"";
            payload = string.Format(payload, Localizer.B("FacebookInvite.Message"), Localizer.B("FacebookInvite.Title"));
            GameLog.A(LogCat.PLUGINS, "calling invite friends");
            AddChild<FbPluginManager>().Call("inviteFriends", "{" + payload + "}");
        }

        protected override string GetPromptText() {
            return Localizer.B("StateMenuFbInvite.Message");
        }

        public override void OnChildClosed(ControlNode node) {
            base.OnChildClosed(node);
            FbPluginManager plugin = node as FbPluginManager;
            if (plugin != null && plugin.HasResult()) {
                // callbackParts[0] holds the callback name; any other name, or null, leaves the
                // invite unconfirmed.
                string callName = plugin.callbackParts[0];
                if (callName != null) {
                    if (resultCodes == null) {
                        resultCodes = new Dictionary<string, int>(1) {
                            {"inviteFriends", 0}
                        };
                    }

                    int code;
                    if (resultCodes.TryGetValue(callName, out code) && code == 0) {
                        GameLog.A(LogCat.PLUGINS, "Fb inviteFriends okay");
                        OnConfirmed();
                    }
                }
            }
        }
    }
}
