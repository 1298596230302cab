/*
 * A social login flow that, once the user is known, posts a localized message through the plugin
 * and treats the plugin's post callback as success. The base class drives the login; this class
 * supplies the prompt text and the post step, and sets the back-key flag to true.
 */
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

namespace Client
{
    public class FacebookPostState : SocialLoginState
    {
        public string PostMessageTemplate;

        protected override void OnLoginShown()
        {
            base.OnLoginShown();
            // The object body is formatted without braces because string.Format would read literal
            // braces as placeholders; the braces are added in the Call argument. %name% in the
            // template becomes the logged-in user name.
            string json = "\"fbid\":\"{0}\", \"message\":\"{1}\", \"name\":\"{2}\", \"link\":\"{3}\", \"caption\":\"{4}\", \"description\":\"{5}\", \"picture\":\"{6}\"";
            json = string.Format(json, GetState<ProfileManager>().GetConfig().Player.SocialId, PostMessageTemplate.Replace("%name%", CurrentResponse.UserName),
                Audio.Localizer.B("FacebookPost.Name"), Audio.Localizer.B("FacebookPost.Link"), Audio.Localizer.B("FacebookPost.Caption"),
                Audio.Localizer.B("FacebookPost.Desc"), Audio.Localizer.B("FacebookPost.Pic"));
            AppCore.GameLog.A(LogCat.PLUGINS, "calling post");
            AddChild<FbPluginManager>().Call("post", "{" + json + "}");
        }

        protected override string GetPromptText()
        {
            return Audio.Localizer.B("StateFbPost.Message");
        }

        public override void OnChildClosed(ControlNode f)
        {
            base.OnChildClosed(f);
            FbPluginManager fbPluginManager = f as FbPluginManager;
            if (fbPluginManager != null && fbPluginManager.HasResult())
            {
                // Only the post callback is handled here; the base class has already processed
                // login-related callbacks from the same child.
                switch (fbPluginManager.callbackParts[0])
                {
                    case "post":
                        OnConfirmed();
                        break;
                }
            }
        }

        public override void HandleBackKey(ref bool f)
        {
            f = true;
        }
    }
}
