/*
 * Shows the modal terms screen with the menu bar hidden. The accept button toggles acceptance,
 * which swaps the accepted and declined images and enables Next only while accepted. Next marks
 * RegisterState as editing and changes to it, and Back changes to SignupState. When CanvasText
 * exists, an InertialDragger scrolls it vertically; the layout's update activates it and C
 * advances it.
 */
namespace App.Menus {
    using AppCore;
    using Client;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    public class TermsState : State {
        public Button ButtonAccept;
        public Button ButtonBack;
        public Button ButtonNext;
        public Canvas CanvasContent;

        [SupportedPlatforms]
        public Canvas CanvasText;
        public Image ImageAccepted;
        public Image ImageDeclined;
        /// <summary>
        /// Null when CanvasText is absent, so both uses check for null.
        /// </summary>
        private InertialDragger dragger;

        public override void OnDisable2() {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2() {
            base.OnEnable2();
            MenuBarState.SetMenuBarVisible((State)c(), false);
            Modal = true;
            SetLayout(GuiReader.Read(this, "StateMenuAgb"));
            GetLayout().OnUpdate = ActivateDragger;
            if (CanvasText != null) {
                dragger = new InertialDragger(CanvasText, AnimatorBase.SwipeAxis.Vertical);
            }

            ButtonBack.Clicked = OnBackClicked;
            ButtonNext.Clicked = OnNextClicked;
            // Starts in the declined state, matching Next being disabled below.
            ImageAccepted.aAZ = false;
            ImageDeclined.aAZ = true;
            ButtonAccept.Clicked = OnAcceptClicked;
            ButtonNext.SetEnabled(false);
        }

        public override void C() {
            base.C();
            // The dragger advances only while CanvasContent's aAZ is set and the state is not
            // blocked.
            if (dragger != null && CanvasContent != null && CanvasContent.aAZ && !IsBlocked()) {
                dragger.Update();
            }
        }

        private void ActivateDragger() {
            if (dragger != null) {
                dragger.Activate();
            }
        }

        private void OnBackClicked(Button button) {
            ChangeState<SignupState>();
        }

        private void OnNextClicked(Button button) {
            GetState<RegisterState>().IsEditing = true;
            ChangeState<RegisterState>();
        }

        private void OnAcceptClicked(Button button) {
            // Acceptance is read back from Next's enabled flag, so each click flips it; starting
            // from disabled, the first click accepts.
            bool accepted = !((Control)ButtonNext).Enabled();
            ButtonNext.SetEnabled(accepted);
            ImageAccepted.aAZ = accepted;
            ImageDeclined.aAZ = !ImageAccepted.aAZ;
        }
    }
}
