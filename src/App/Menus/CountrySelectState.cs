namespace App.Menus
{
    using App.Services;
    using AppCore;
    using Client;
    using Magic.Gui.Unity;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using System;
    using System.Collections.Generic;

    public class CountrySelectState : State
    {
        public Button ButtonClose;
        public Button ButtonCountry;
        public List<KeyValuePair<string, string>> Countries;

        public override void OnDisable2()
        {
            MenuBarState.SetMenuBarVisible((State) this.c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.qb = true;
            base.a(GuiReader.A(this, "StateMenuSelCountry"));
            MenuBarState.SetMenuBarVisible((State) this.c(), false);
            this.ButtonClose.Clicked = new Action<Button>(this.OnCloseClicked);
            this.BuildCountryButtons();
        }

        private void OnCountryClicked(object k)
        {
            State.GetState<RegisterState>().SelectCountryIndex(Convert.ToInt32(((Button) k).G().Replace("Button", string.Empty)));
            j();
        }

        private void BuildCountryButtons()
        {
            this.ButtonCountry.Clicked = new Action<Button>(this.OnCountryClicked);
            float offsetX = 0f;
            float offsetY = 0f;
            float? top = this.ButtonCountry.K();
            for (int i = 1; i < this.Countries.Count; i++)
            {
                Button button = this.ButtonCountry.B(false) as Button;
                if (button != null)
                {
                    ((Control) button).A("Button" + i);
                    button.A(this.Countries[i].Value);
                    if ((i % 2) != 0)
                    {
                        button.b(this.ButtonCountry.g() + this.ButtonCountry.L() + offsetX);
                    }
                    else
                    {
                        top = top + this.ButtonCountry.F() + offsetY;
                    }
                    button.c(top);
                    this.ButtonCountry.H().A(button);
                }
            }
            ((Control) this.ButtonCountry).A("Button" + 0);
            this.ButtonCountry.A(this.Countries[0].Value);
        }

        private void OnCloseClicked(Button k)
        {
            j();
        }
    }
}
