namespace App.Menus {
    using System;
    using Magic.Game.Common.Profile;
    using Magic.Game.Common.Profile.ContentTools;
    using AppCore;
    using App.Services;
    using Audio;
    using Client;

    public class FacebookConnectState : SocialLoginState {
        private string facebookId;
        private string facebookName;

        /// <summary>
        /// facebookId and facebookName must already be set by HandleResponse.
        /// </summary>
        protected override void OnLoginShown() {
            GameLog.A(LogCat.PLUGINS, "Fb connect success");
            // The name is sent as Base64 of its UTF-8 bytes, so any characters reach the request
            // as ASCII.
            var encodedName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(facebookName));
            var request = new FacebookConnectRequest(facebookId, encodedName);
            GetState<NetworkTransferState>().AddCommand(request);
            AddChild<NetworkTransferState>();
        }

        protected override string GetPromptText() {
            return Localizer.B("StateMenuFbConnect.Connect");
        }

        /// <summary>
        /// Success needs a transfer that is no longer connecting and a connect request without
        /// error. The profile is then linked with network type 2 and saved. Any other closed
        /// transfer is a failure; other child types are ignored.
        /// </summary>
        public override void OnChildClosed(ControlNode node) {
            base.OnChildClosed(node);
            var session = node as NetworkTransferState;
            if (session != null) {
                if (!session.IsConnecting()) {
                    var request = session.GetCommand<FacebookConnectRequest>();
                    if (request != null && !request.HasError()) {
                        XmlProfile profile = GetState<ProfileManager>().GetConfig();
                        profile.Player.SocialNetworkType = 2;
                        profile.Player.SocialId = request.GetFacebookId();
                        profile.Player.SocialName = facebookName;
                        ((ConfigStore<XmlProfiles>)GetState<ProfileManager>()).Save();
                        string message = Localizer.B("Facebook.Success");
                        message = message.Replace("%name%", facebookName);
                        ShowStage(SocialLoginState.LoginStage.Succeeded, message, true, false);
                        return;
                    }
                }

                OnFailed();
            }
        }

        public override void OnEnable2() {
            LoginMessage = Localizer.B("StateMenuFbConnect.Confirm");
            base.OnEnable2();
        }

        /// <summary>
        /// The social link is wiped (type -1) before the base class shows the error.
        /// </summary>
        protected override void ShowError() {
            XmlProfile profile = GetState<ProfileManager>().GetConfig();
            profile.Player.SocialId = string.Empty;
            profile.Player.SocialName = string.Empty;
            profile.Player.SocialNetworkType = -1;
            base.ShowError();
        }

        /// <summary>
        /// These are stored before the base call so that the later login and transfer steps can
        /// read them.
        /// </summary>
        protected override void HandleResponse(SocialLoginState.FbPluginResult response) {
            facebookName = response.UserName;
            facebookId = response.UserId;
            base.HandleResponse(response);
        }
    }
}
