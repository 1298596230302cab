/*
 * Shows the help layout and turns off ModeMenu's help while this state is active, turning it back
 * on when the state is disabled.
 */
namespace App.Menus {
    using Magic.Gui.Unity.Reader;

    public class HelpState : State {
        public override void OnDisable2() {
            GetState<ModeMenu>().SetHelpEnabled(true);
            base.OnDisable2();
        }

        public override void OnEnable2() {
            base.OnEnable2();
            SetLayout(GuiReader.Read(this, "StateMenuHelp"));
            GetState<ModeMenu>().SetHelpEnabled(false);
        }
    }
}
