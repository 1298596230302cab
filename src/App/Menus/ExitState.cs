/*
 * Shows a modal exit confirmation and hides the menu bar while it is active. The exit button calls
 * GameLog.Quit, and the back button and back key call j(). The menu bar is hidden in OnEnable2 and
 * shown again in OnDisable2, so these two calls must stay paired.
 */
namespace App.Menus {
    using System;
    using AppCore;
    using Client;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    public class ExitState : State {
        public Button ButtonBack;
        public Button ButtonExit;
        /// <summary>
        /// Created on first enable and reused by every instance afterwards, so ButtonExit gets the
        /// same delegate each time.
        /// </summary>
        private static Action<Button> exitHandler;

        public override void OnEnable2() {
            base.OnEnable2();
            MenuBarState.SetMenuBarVisible((State)c(), false);
            SetLayout(GuiReader.Read(this, "StateMenuExit"));
            ButtonBack.Clicked = OnBackClicked;
            ButtonExit.Clicked = exitHandler ?? (exitHandler = OnExitClicked);
            Modal = true;
        }

        public override void OnDisable2() {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            base.OnDisable2();
        }

        public override void HandleBackKey(ref bool handled) {
            handled = true;
            j();
        }

        private void OnBackClicked(Button button) {
            j();
        }

        private static void OnExitClicked(Button button) {
            GameLog.Quit();
        }
    }
}
