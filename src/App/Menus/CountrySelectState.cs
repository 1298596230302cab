/*
 * Shows a modal grid of country buttons built from the Countries list and reports the picked index
 * back to the registration state. BuildCountryButtons uses ButtonCountry as entry 0 and clones it
 * for every further entry, naming each one "Button" plus its index so that OnCountryClicked can
 * read the index back from the alias. Countries must be set before the state is enabled.
 * RegisterDetailsState assigns its own sorted list, so indices here match its countryIndex.
 */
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
            // Undoes the menu bar hiding done in OnEnable2 before the base disable runs.
            MenuBarState.SetMenuBarVisible((State) this.c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.Modal = true;
            base.SetLayout(GuiReader.Read(this, "StateMenuSelCountry"));
            MenuBarState.SetMenuBarVisible((State) this.c(), false);
            this.ButtonClose.Clicked = new Action<Button>(this.OnCloseClicked);
            this.BuildCountryButtons();
        }

        private void OnCountryClicked(object button)
        {
            // An alias such as "Button7" becomes 7 and is passed to SelectCountryIndex on the
            // RegisterState instance, which RegisterDetailsState overrides to wrap the index and
            // show the entry.
            State.GetState<RegisterState>().SelectCountryIndex(Convert.ToInt32(((Button) button).GetAlias().Replace("Button", string.Empty)));
            j();
        }

        private void BuildCountryButtons()
        {
            this.ButtonCountry.Clicked = new Action<Button>(this.OnCountryClicked);
            float offsetX = 0f;
            float offsetY = 0f;
            float? top = this.ButtonCountry.GetTop();
            // Starts at 1 because entry 0 goes on the template itself after the loop; an empty
            // Countries list throws at the Countries[0] access below.
            for (int i = 1; i < this.Countries.Count; i++)
            {
                Button button = this.ButtonCountry.Clone(false) as Button;
                if (button != null)
                {
                    ((Control) button).SetName("Button" + i);
                    button.A(this.Countries[i].Value);
                    // Odd indices go in a second column to the right of the template at the
                    // current row; even indices move one button height down to start a new row.
                    // Trace: i=1 right of the first row, i=2 second row, i=3 right of the second
                    // row.
                    if ((i % 2) != 0)
                    {
                        button.SetX(this.ButtonCountry.GetX() + this.ButtonCountry.GetWidth() + offsetX);
                    }
                    else
                    {
                        top = top + this.ButtonCountry.GetHeight() + offsetY;
                    }
                    button.SetTop(top);
                    this.ButtonCountry.GetParent().AddChild(button);
                }
            }
            ((Control) this.ButtonCountry).SetName("Button" + 0);
            // The template becomes entry 0, so its alias parses to index 0 in OnCountryClicked.
            this.ButtonCountry.A(this.Countries[0].Value);
        }

        private void OnCloseClicked(Button button)
        {
            j();
        }
    }
}
