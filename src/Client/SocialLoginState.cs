/*
 * Drives a social login through child FbPluginManager calls and a child ConfirmState. Each plugin
 * callback, handled in OnChildClosed, triggers the next step: logout leads to login, login leads
 * to getUserInfo, and user info goes to HandleResponse. When the confirm dialog closes instead,
 * CurrentStage decides whether to retry, fail, succeed, or log out and try again with another
 * account. OnFailed and OnConfirmed set the final stage and call j(). Subclasses override the
 * virtual hooks, such as OnLoginShown, to act once the user is known.
 */
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client
{
    public class SocialLoginState : State
    {
        /// <summary>
        /// When set before enabling, the flow starts with a confirmation prompt showing this text;
        /// it is cleared on disable.
        /// </summary>
        public string LoginMessage;
        /// <summary>
        /// Records which dialog is showing, so the answer of the closed ConfirmState can be
        /// interpreted.
        /// </summary>
        protected LoginStage CurrentStage;
        protected FbPluginResult CurrentResponse;

        public bool HasSucceeded()
        {
            return CurrentStage == LoginStage.Succeeded;
        }

        public override void OnChildClosed(ControlNode f)
        {
            base.OnChildClosed(f);
            var fbPluginManager = f as FbPluginManager;
            if (fbPluginManager != null && fbPluginManager.HasResult())
            {
                fbPluginManager.LogResult();
                // callbackParts[0] names the call that answered, and the further parts carry its
                // data, e.g. id, name and extra for getUserInfo.
                switch (fbPluginManager.callbackParts[0])
                {
                    case "logout":
                        RequestLogin();

                        break;
                    case "login":
                        RequestUserInfo();

                        break;
                    case "getUserInfo":
                        CurrentResponse = new FbPluginResult
                        {
                            UserId = fbPluginManager.callbackParts[1],
                            UserName = fbPluginManager.callbackParts[2],
                            Extra = fbPluginManager.callbackParts[3]
                        };
                        HandleResponse(CurrentResponse);

                        break;
                    case "general":
                        // Both error kinds show the error stage; any other general value is
                        // ignored.
                        if (fbPluginManager.callbackParts[1] == "error" || fbPluginManager.callbackParts[1] == "facebook-error")
                        {
                            AppCore.GameLog.A(LogCat.PLUGINS, "Fb error");
                            ShowError();
                        }
                        else if (fbPluginManager.callbackParts[1] == "cancel")
                        {
                            AppCore.GameLog.A(LogCat.PLUGINS, "Fb cancel");
                            OnCancelled();
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                var stateConfirm = f as ConfirmState;
                if (stateConfirm == null)
                {
                    return;
                }
                // The closed child is a ConfirmState, so its answer is read against the stage it
                // was shown for.
                switch (CurrentStage)
                {
                    case LoginStage.Confirming:
                        if (stateConfirm.GetConfirmed())
                        {
                            OnRetry();
                        }
                        else
                        {
                            OnFailed();
                        }
                        break;

                    // The prompt shows only Cancel, so closing it while a plugin call is pending
                    // ends the flow as failed.
                    case LoginStage.Prompting:
                        OnFailed();
                        break;
                        
                    case LoginStage.Failed:
                        OnFailed();
                        break;
                        
                    case LoginStage.Succeeded:
                        OnConfirmed();
                        break;

                    case LoginStage.Retrying:
                        // The user agreed to switch accounts: the login screen is forced for next
                        // time, and logout starts the logout, login and getUserInfo chain.
                        if (stateConfirm.GetConfirmed())
                        {
                            GetState<App.Menus.UserConfigState>().GetConfig().ShowSocialLogin = true;
                            GetState<App.Menus.UserConfigState>().Save();
                            ShowStage(LoginStage.Prompting, GetPromptText(), false, true);
                            AddChild<FbPluginManager>().Call("logout");
                        }
                        else
                        {
                            OnFailed();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public override void OnDisable2()
        {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            LoginMessage = null;
            base.OnDisable2();
        }

        /// <summary>
        /// Hides the menu bar and clears the last response, then chooses between the confirmation
        /// prompt and a direct login.
        /// </summary>
        public override void OnEnable2()
        {
            base.OnEnable2();
            CurrentResponse = null;
            Modal = true;
            MenuBarState.SetMenuBarVisible((State)c(), false);
            if (!string.IsNullOrEmpty(LoginMessage))
            {
                ShowStage(LoginStage.Confirming, LoginMessage, true, true);
            }
            else
            {
                StartLogin();
            }
        }

        protected virtual void OnLoginShown()
        {
        }

        protected virtual void OnRetry()
        {
            StartLogin();
        }

        protected virtual void OnFailed()
        {
            CurrentStage = LoginStage.Failed;
            j();
        }

        protected virtual string GetPromptText()
        {
            return string.Empty;
        }

        /// <summary>
        /// Cancelling in the plugin counts as failure unless a subclass overrides this.
        /// </summary>
        protected virtual void OnCancelled()
        {
            OnFailed();
        }

        protected virtual void ShowError()
        {
            string text = Audio.Localizer.B("Facebook.Error");
            ShowStage(LoginStage.Failed, text, true, false);
        }

        /// <summary>
        /// When the profile already has a social id and the logged-in id differs, asks whether to
        /// switch accounts, naming the stored social name. Otherwise, including when no id is
        /// stored yet, it continues with OnLoginShown.
        /// </summary>
        protected virtual void HandleResponse(FbPluginResult fbUserInfo)
        {
            CurrentResponse = fbUserInfo;
            string socialId = GetState<ProfileManager>().GetConfig().Player.SocialId;
            string socialName = GetState<ProfileManager>().GetConfig().Player.SocialName;
            if (!string.IsNullOrEmpty(socialId) && !socialId.Equals(fbUserInfo.UserId))
            {
                string value = Audio.Localizer.B("Facebook.Retry");
                value = value.Replace("%name%", socialName);
                ShowStage(LoginStage.Retrying, value, true, true);
            }
            else
            {
                OnLoginShown();
            }
        }

        /// <summary>
        /// Clears ShowSocialLogin and saves it, so later StartLogin calls skip the login call and
        /// ask for user info directly.
        /// </summary>
        protected virtual void RequestUserInfo()
        {
            GetState<App.Menus.UserConfigState>().GetConfig().ShowSocialLogin = false;
            GetState<App.Menus.UserConfigState>().Save();
            AppCore.GameLog.A(LogCat.PLUGINS, "calling getUserInfo");
            AddChild<FbPluginManager>().Call("getUserInfo");
        }

        protected virtual void RequestLogin()
        {
            AddChild<FbPluginManager>().Call("login");
        }

        /// <summary>
        /// Sets the stage first, then updates the open ConfirmState's text or opens a new one, and
        /// sets aAZ on its OK and Cancel buttons from the two flags.
        /// </summary>
        protected void ShowStage(LoginStage fbState, string dialogText, bool okButton, bool cancelButton)
        {
            CurrentStage = fbState;
            ConfirmState stateConfirm = GetState<ConfirmState>();
            if (stateConfirm.IsOpen())
            {
                stateConfirm.Text.A(dialogText);
            }
            else
            {
                AddChild<ConfirmState>().Text.A(dialogText);
            }
            stateConfirm.ButtonOk.aAZ = okButton;
            stateConfirm.ButtonCancel.aAZ = cancelButton;
        }

        protected virtual void OnConfirmed()
        {
            CurrentStage = LoginStage.Succeeded;
            j();
        }

        /// <summary>
        /// Shows the prompt with Cancel only, then calls login when the user config asks for the
        /// login screen, or goes straight to getUserInfo otherwise.
        /// </summary>
        private void StartLogin()
        {
            ShowStage(LoginStage.Prompting, GetPromptText(), false, true);
            if (GetState<App.Menus.UserConfigState>().GetConfig().ShowSocialLogin)
            {
                AddChild<FbPluginManager>().Call("login");
            }
            else
            {
                AppCore.GameLog.A(LogCat.PLUGINS, "calling getUserInfo");
                AddChild<FbPluginManager>().Call("getUserInfo");
            }
        }

        public class FbPluginResult
        {
            public string Extra;
            public string UserId;
            public string UserName;
        }

        protected enum LoginStage
        {
            Confirming,
            Prompting,
            Failed,
            Succeeded,
            Retrying
        }
    }
}
