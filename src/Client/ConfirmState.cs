/*
 * A modal yes/no dialog that loads the StateConfirm layout, hides the menu bar while open, and
 * records which button was pressed before calling j(). Parent states call GetConfirmed from
 * OnChildClosed to branch on the answer.
 */
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client
{
    public class ConfirmState : State
    {
        public Button ButtonCancel;
        public Button ButtonOk;
        public Text Text;
        private bool confirmed;

        public bool GetConfirmed()
        {
            return confirmed;
        }

        private void SetConfirmed(bool value)
        {
            confirmed = value;
        }

        public override void OnDisable2()
        {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            SetLayout(GuiReader.Read(this, "StateConfirm"));
            MenuBarState.SetMenuBarVisible((State)c(), false);
            ButtonOk.Clicked = OnButtonClicked;
            ButtonCancel.Clicked = OnButtonClicked;
            Modal = true;
        }

        private void OnButtonClicked(Button f)
        {
            // Both buttons share this handler, and only ButtonOk stores true; the value is not
            // reset when the dialog opens again.
            SetConfirmed(f == ButtonOk);
            j();
        }
    }
}
