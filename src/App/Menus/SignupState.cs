/*
 * Modal entry screen offering back, register and login; it hides the menu bar while enabled and
 * restores it on disable. Register leads to TermsState and login to LoginState.
 */
namespace App.Menus
{
    using AppCore;
    using Client;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using System;

    public class SignupState : State
    {
        public Button ButtonBack;

        [SupportedPlatforms(new MagicPlatform[] { })]
        public Button ButtonLogin;

        [SupportedPlatforms(new MagicPlatform[] { })]
        public Button ButtonRegister;

        public override void OnDisable2()
        {
            MenuBarState.SetMenuBarVisible((State) this.c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.Modal = true;
            MenuBarState.SetMenuBarVisible((State) this.c(), false);
            base.SetLayout(GuiReader.Read(this, "StateMenuSignup"));
            this.ButtonBack.Clicked = new Action<Button>(this.OnBackClicked);
            // The register and login handlers are wired only when both buttons were bound from the
            // layout; if either is null, neither is wired.
            if ((this.ButtonLogin != null) && (this.ButtonRegister != null))
            {
                this.ButtonRegister.Clicked = new Action<Button>(this.OnRegisterClicked);
                this.ButtonLogin.Clicked = new Action<Button>(this.OnLoginClicked);
            }
        }

        private void OnBackClicked(Button button)
        {
            j();
        }

        private void OnRegisterClicked(Button button)
        {
            this.ChangeState<TermsState>();
        }

        private void OnLoginClicked(Button button)
        {
            this.ChangeState<LoginState>();
        }
    }
}
