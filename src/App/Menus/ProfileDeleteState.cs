/*
 * Asks for confirmation before deleting the current profile. Delete removes the profile and then
 * either logs in to the profile that became current, through a NetworkTransferState child, or
 * saves and calls j() at once. When that child closes, OnChildClosed saves and calls j(). Cancel
 * sets the public IsCancelled flag, which is reset on every enable, and calls j().
 */
namespace App.Menus {
    using AppCore;
    using Client;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    public class ProfileDeleteState : State {
        public Button ButtonCancel;
        public Button ButtonDelete;
        public Text Text;
        public bool IsCancelled;

        public override void OnChildClosed(ControlNode node) {
            if (node is NetworkTransferState) {
                SaveAndClose();
            }

            base.OnChildClosed(node);
        }

        public override void OnDisable2() {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2() {
            Modal = true;
            IsCancelled = false;
            MenuBarState.SetMenuBarVisible((State)c(), false);
            SetLayout(GuiReader.Read(this, "StateMenuProfileDelete"));
            // The layout's own label serves as the format string and is filled with the current
            // nickname.
            Text.A(string.Format(((TextControl)Text).GetLabel(), GetState<ProfileManager>().GetConfig().Player.Nickname));
            ButtonCancel.Clicked = OnCancelClicked;
            ButtonDelete.Clicked = OnDeleteClicked;
        }

        private void OnDeleteClicked(Button button) {
            // For a profile with a social id and network type 2, the plugin logout is called and
            // ShowSocialLogin is set before the profile is removed.
            if (!string.IsNullOrEmpty(GetState<ProfileManager>().GetConfig().Player.SocialId) && GetState<ProfileManager>().GetConfig().Player.SocialNetworkType == 2) {
                AddChild<FbPluginManager>().Call("logout");
                GetState<UserConfigState>().b().ShowSocialLogin = true;
            }

            GetState<ProfileManager>().RemoveCurrentProfile();
            // After the removal, GetConfig returns whichever profile is now current.
            var profile = GetState<ProfileManager>().GetConfig();
            if (!profile.IsDefaultProfile) {
                GetState<NetworkTransferState>().Login(profile.Player.Nickname, profile.Player.Password);
                AddChild<NetworkTransferState>();
            }
            else {
                SaveAndClose();
            }
        }

        private void SaveAndClose() {
            ((App.Services.ConfigStore<Magic.Game.Common.Profile.XmlProfiles>)GetState<ProfileManager>()).Save();
            j();
        }

        private void OnCancelClicked(Button button) {
            IsCancelled = true;
            j();
        }
    }
}
