/*
 * Logs the player in and syncs their profile in several passes through OnChildClosed. Next adds a
 * CheckVersionState; when that child finishes updating, the typed credentials go to
 * NetworkTransferState. When that session first closes with no commands, the profile is selected
 * and upload and sync commands are queued. The same session is then re-added, and its second close
 * applies location and sync results, saves profiles and moves on. Pending credentials set before
 * enabling skip the form and start this chain directly.
 */
namespace App.Menus {
    using Magic.Game.Common.Profile;
    using Magic.Game.Common.Profile.ContentTools;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using AppCore;
    using App.Services;
    using Audio;
    using Client;

    public class LoginState : State {
        public Button ButtonBack;
        public Button ButtonNext;

        [SupportedPlatforms(MagicPlatform.MOBILE)]
        public Button ButtonPassword;
        public TextInput TextInputNickname;
        public TextInput TextInputPassword;
        /// <summary>
        /// Set by SetPendingCredentials before the state is enabled, and cleared in OnDisable2; a
        /// nickname here makes OnEnable2 log in without showing the form.
        /// </summary>
        private string pendingPassword;
        private string pendingNickname;
        /// <summary>
        /// True from OnEnable2 until a session that carried a ProfileSyncCommand closes.
        /// </summary>
        private bool loginPending;

        public bool CanSkipLogin() {
            // False when qC is a SignupState or credentials are pending; after a sync, false shows
            // LoginRequestState instead of going on to RegisterState.
            return !(qC is SignupState) && !HasPendingCredentials();
        }

        public bool GetLoginPending() {
            return loginPending;
        }

        private void SetLoginPending(bool pending) {
            loginPending = pending;
        }

        public override void OnChildClosed(ControlNode node) {
            base.OnChildClosed(node);
            // Closing the login request also calls j() here.
            if (node is LoginRequestState) {
                j();
                return;
            }

            if (node is CheckVersionState) {
                var check = node as CheckVersionState;
                // Login starts only when the version check reports UpdateFinished; otherwise the
                // form stays as it is.
                if (check.UpdateFinished) {
                    var password = GameLog.EncodePassword(((TextControl)TextInputPassword).GetLabel());
                    GetState<NetworkTransferState>().Login(((TextControl)TextInputNickname).GetLabel(), password);
                    AddChild<NetworkTransferState>();
                }

                return;
            }

            var session = node as NetworkTransferState;
            if (session == null) {
                return;
            }

            // First pass: an empty session that is no longer connecting has logged in, so the
            // profile is selected from the request data and commands are queued. If it is still
            // connecting and credentials were pending, j() is called instead.
            if (session.HasNoCommands()) {
                if (!session.IsConnecting()) {
                    var protocol = GetState<NetworkTransferState>().Request;
                    var profile = GetState<ProfileManager>().SelectProfile(protocol.Nickname, protocol.Password);
                    profile.Player.SocialId = protocol.SocialId;
                    profile.Player.SocialNetworkType = protocol.SocialNetworkType;
                    profile.Player.SocialName = protocol.SocialName;
                    if (!profile.IsDefaultProfile) {
                        // OnlineSaved is a nullable bool, so comparing with false uploads only
                        // values explicitly marked unsaved and skips both true and null.
                        if (profile.Controls.OnlineSaved == false) {
                            session.AddCommand(new ProfileDataCommand(Property.CONTROLS, profile.Controls.ToString()));
                        }

                        if (profile.Settings.OnlineSaved == false) {
                            session.AddCommand(new ProfileDataCommand(Property.APPEARANCE, profile.Settings.ToString()));
                        }

                        if (!profile.Player.OnlineSaved) {
                            session.AddCommand(new LocationCommand());
                        }
                    }

                    // Sync is skipped only when a non-default profile is uploading both controls
                    // and appearance. If either one is saved or null, the server copy is fetched
                    // and may replace it.
                    bool uploadOnly = !profile.IsDefaultProfile
                                      && profile.Controls.OnlineSaved == false
                                      && profile.Settings.OnlineSaved == false;
                    if (!uploadOnly) {
                        session.AddCommand(new ProfileSyncCommand());
                    }

                    OnSessionStarted(session);
                    // Re-adding the same session runs the queued commands and brings control back
                    // to this method with a non-empty session.
                    AddChild(session);
                }
                else if (HasPendingCredentials()) {
                    j();
                }

                return;
            }

            // Second pass: command results are applied only if the session is no longer
            // connecting.
            var location = session.GetCommand<LocationCommand>();
            if (location != null) {
                var locationProfile = GetState<ProfileManager>().GetConfig();
                if (!session.IsConnecting()) {
                    locationProfile.Player.Location = location.Location;
                    locationProfile.Player.OnlineSaved = true;
                }
            }

            var sync = session.GetCommand<ProfileSyncCommand>();
            if (sync != null) {
                var syncProfile = GetState<ProfileManager>().GetConfig();
                if (!session.IsConnecting()) {
                    string appearanceXml;
                    if (sync.Properties.TryGetValue(Property.APPEARANCE, out appearanceXml)) {
                        var settings = Magic.Game.Common.Profile.ContentTools.XmlTools.LoadXmlFromString(appearanceXml, typeof(XmlDictionary), true, null) as XmlDictionary;
                        if (settings != null) {
                            syncProfile.Settings = settings;
                            syncProfile.Settings.OnlineSaved = true;
                            // This event is broadcast without setting Property, unlike the
                            // controls event below.
                            ControlNode.Broadcast(new ProfilePropertyEvent(), true);
                        }
                    }

                    string controlsXml;
                    if (sync.Properties.TryGetValue(Property.CONTROLS, out controlsXml)) {
                        var controls = XmlTools.LoadXmlFromString(controlsXml, typeof(XmlDictionary), true, null) as XmlDictionary;
                        if (controls != null) {
                            syncProfile.Controls = controls;
                            syncProfile.Controls.OnlineSaved = true;
                            var changed = new ProfilePropertyEvent();
                            changed.Property = Property.CONTROLS;
                            ControlNode.Broadcast(changed, true);
                        }
                    }

                    // Any value still null after the sync becomes false, so the next login uploads
                    // it.
                    bool? controlsSaved = syncProfile.Controls.OnlineSaved;
                    if (controlsSaved == null) {
                        syncProfile.Controls.OnlineSaved = false;
                    }

                    bool? settingsSaved = syncProfile.Settings.OnlineSaved;
                    if (settingsSaved == null) {
                        syncProfile.Settings.OnlineSaved = false;
                    }
                }

                // The login finishes and profiles are saved only when the session carried a sync
                // command; an upload-only session ends after the location step.
                SetLoginPending(false);
                ((ConfigStore<XmlProfiles>)GetState<ProfileManager>()).Save();
                if (!CanSkipLogin()) {
                    AddChild<LoginRequestState>();
                }
                else {
                    GetState<RegisterState>().IsEditing = false;
                    ChangeState<RegisterState>();
                }
            }
        }

        public override void OnDisable2() {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            pendingNickname = pendingPassword = null;
            base.OnDisable2();
        }

        public override void OnEnable2() {
            base.OnEnable2();
            MenuBarState.SetMenuBarVisible((State)c(), false);
            SetLoginPending(true);
            // With pending credentials, no layout or button handlers are set up, which is why C
            // checks ButtonNext for null.
            if (HasPendingCredentials()) {
                LoginWithPendingCredentials();
                return;
            }

            Modal = true;
            SetLayout(GuiReader.Read(this, "StateMenuLogin"));
            ButtonBack.Clicked = OnBackClicked;
            ButtonNext.Clicked = OnNextClicked;
            // Next starts disabled, and C enables it each frame only while both the nickname and
            // the password have text.
            ButtonNext.SetEnabled(false);
            // ButtonPassword is declared for mobile only, so it can be null here.
            if (ButtonPassword != null) {
                ForgottenPasswordLinkHandler handler = new ForgottenPasswordLinkHandler();
                handler.url = Localizer.B("ForgottenPwdLink");
                // %lang% in the localized link is replaced with the user's language; an empty link
                // disables the button instead of attaching a handler.
                handler.url = handler.url.Replace("%lang%", GetState<UserConfigState>().b().Language);
                if (string.IsNullOrEmpty(handler.url)) {
                    ButtonPassword.SetEnabled(false);
                }
                else {
                    ButtonPassword.Clicked = handler.OpenForgottenPasswordLink;
                }
            }

            var profile = GetState<ProfileManager>().GetConfig();
            // Unless it came from signup, a non-default current profile fixes the nickname field
            // to that profile's nickname.
            if (!(qC is SignupState) && !profile.IsDefaultProfile) {
                TextInputNickname.A(profile.Player.Nickname);
                TextInputNickname.SetEnabled(false);
            }
        }

        public override void C() {
            base.C();
            if (ButtonNext != null) {
                ButtonNext.SetEnabled(TextInputPassword.HasText() && TextInputNickname.HasText());
            }
        }

        /// <summary>
        /// Subclass hook, called after the commands are queued and before the session is added as a
        /// child.
        /// </summary>
        protected virtual void OnSessionStarted(NetworkTransferState session) {
        }

        public void SetPendingCredentials(string nickname, string password) {
            pendingNickname = nickname;
            pendingPassword = password;
        }

        private void OnBackClicked(Button button) {
            // With an empty password, two specific nicknames quit the application instead of going
            // back. One writes a one-byte TestUpdateServer file in the persistent data path, and
            // the other sets the DevServer player preference to 1.
            if (((TextControl)TextInputNickname).GetLabel().Equals("blubb01") && string.IsNullOrEmpty(((TextControl)TextInputPassword).GetLabel())) {
                GameLog.WriteFile(GameLog.GetPersistentDataPath() + "/TestUpdateServer", new byte[1]);
                UnityEngine.Application.Quit();
                return;
            }

            if (((TextControl)TextInputNickname).GetLabel().Equals("devserver") && (string.IsNullOrEmpty(((TextControl)TextInputPassword).GetLabel()))) {
                UnityEngine.PlayerPrefs.SetInt("DevServer", 1);
                UnityEngine.Application.Quit();
                return;
            }

            // Otherwise it returns to SignupState if qC is one, and calls j() if not.
            if (qC is SignupState) {
                ChangeState<SignupState>();
            }
            else {
                j();
            }
        }

        private void OnNextClicked(Button button) {
            // The actual login waits until this child closes and is handled in OnChildClosed.
            AddChild<CheckVersionState>();
        }

        private bool HasPendingCredentials() {
            // Only the nickname decides this; a pending password may be empty.
            return !string.IsNullOrEmpty(pendingNickname);
        }

        private void LoginWithPendingCredentials() {
            GetState<NetworkTransferState>().Login(pendingNickname, pendingPassword);
            AddChild<NetworkTransferState>();
        }

        /// <summary>
        /// Holds the localized link so that its method can be used as the button's click delegate.
        /// </summary>
        private sealed class ForgottenPasswordLinkHandler {
            internal string url;

            internal void OpenForgottenPasswordLink(Button button) {
                GameLog.Log(LogCat.NETWORK, "opening ForgottenPwdLink " + url, null);
                UnityEngine.Application.OpenURL(url);
            }
        }
    }
}
