/*
 * Shows a modal help dialog with the menu bar hidden, and OK calls j(). Its text is localized from
 * the layout text's key joined by a dot to the runtime type name of c(); key K and type T give
 * "K.T".
 */
namespace App.Menus {
    using AppCore;
    using Client;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    public class QuickHelpState : State {
        public Button ButtonOk;
        public Text Text;

        public override void OnDisable2() {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2() {
            Modal = true;
            MenuBarState.SetMenuBarVisible((State)c(), false);
            SetLayout(GuiReader.Read(this, "StateMenuQuickHelp"));
            ButtonOk.Clicked = OnOkClicked;
            Text.A(Audio.Localizer.B(Text.GetTextKey() + "." + c().GetType().Name));
        }

        private void OnOkClicked(Button button) {
            j();
        }
    }
}
