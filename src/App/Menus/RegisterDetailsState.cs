/*
 * Extends the registration form with name, birth date, gender, address and country, validates each
 * of them and sends them along with the base account data. OnEnable2 loads the localized country
 * list, sorts it and preselects Country1. When IsEditing is false, it also queues a
 * UserDataCommand, and OnChildClosed copies that command's result into the inputs. The country is
 * picked with the prev/next buttons or through CountrySelectState, which shares this list and
 * calls back into SelectCountryIndex. SubmitRegistration packs all fields into RegisterData and
 * queues one of two network commands, depending on IsEditing.
 */
namespace App.Menus
{
    using App.Services;
    using AppCore;
    using Audio;
    using Client;
    using Magic.Game.Common.Profile;
    using Magic.Game.Common.User;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using UnityEngine;


    public class RegisterDetailsState : RegisterState
    {
        public Button ButtonChooseCountry;
        public Button ButtonCountryNext;
        public Button ButtonCountryPrev;
        public Button ButtonDevFill;
        public Label LabelBirthDate;
        public Label LabelGender;
        public Label LabelLastNameD;
        public Label LabelNameD;
        public Label LabelNrD;
        public Label LabelPlaceD;
        public Label LabelPostcodeD;
        public Label LabelSelCountry;
        public Label LabelStreetD;
        public RadioButton RadioButtonGenderF;
        public RadioButton RadioButtonGenderM;
        public Text TextHint;
        public TextInput TextInputBirthDay;
        public TextInput TextInputBirthMonth;
        public TextInput TextInputBirthYear;
        public TextInput TextInputLastName;
        public TextInput TextInputName;
        public TextInput TextInputNr;
        public TextInput TextInputPlace;
        public TextInput TextInputPostcode;
        public TextInput TextInputStreet;
        /// <summary>
        /// Localized country entries as key/value pairs, sorted by CompareCountries; countryIndex
        /// is a position in this list, not a country number.
        /// </summary>
        private List<KeyValuePair<string, string>> countries;
        private int countryIndex;
        /// <summary>
        /// Birth dates are parsed with this fixed culture, so the d.M.yyyy pattern does not depend
        /// on the device locale.
        /// </summary>
        private static CultureInfo BirthDateCulture = new CultureInfo("de-DE");
        /// <summary>
        /// Exclusive lower bound for an accepted birth date.
        /// </summary>
        private static DateTime MinBirthDate = new DateTime(1900, 1, 1);

        protected override void SubmitRegistration()
        {
            base.SubmitRegistration();
            XmlUserConfig userConfig = State.GetState<UserConfigState>().b();
            XmlProfile profile = State.GetState<ProfileManager>().GetConfig();
            // The country number comes from the selected key, so "Country12" becomes 12. The
            // password comes from ResolvePassword: either the newly typed password, encoded, or
            // the password stored in the profile.
            RegisterData data = new RegisterData {
                Nick = ((TextControl) this.TextInputNickname).GetLabel(),
                Password = this.ResolvePassword(),
                Email = ((TextControl) this.TextInputEmail).GetLabel(),
                FirstName = ((TextControl) this.TextInputName).GetLabel(),
                LastName = ((TextControl) this.TextInputLastName).GetLabel(),
                BirthDay = ((TextControl) this.TextInputBirthDay).GetLabel(),
                BirthMonth = ((TextControl) this.TextInputBirthMonth).GetLabel(),
                BirthYear = ((TextControl) this.TextInputBirthYear).GetLabel(),
                Country = new int?(Convert.ToInt32(this.countries[this.countryIndex].Key.Replace("Country", string.Empty))),
                Street = ((TextControl) this.TextInputStreet).GetLabel(),
                StreetNo = ((TextControl) this.TextInputNr).GetLabel(),
                Place = ((TextControl) this.TextInputPlace).GetLabel(),
                Postcode = ((TextControl) this.TextInputPostcode).GetLabel(),
                IsMale = new bool?(this.RadioButtonGenderM.IsSelected()),
                Location = new int?(profile.Player.Location),
                Edition = State.GetState<EditionState>().Edition.Id,
                Language = userConfig.Language,
                Device = DeviceInfo.GetDeviceName(),
                DeviceId = GameLog.GetDeviceId(),
                Accepted = this.GetAcceptedIndices()
            };
            // Editing goes through AddRegisterCommand, while the other path wraps the data in a
            // RegisterCommand; both then open a NetworkTransferState child, whose closing is
            // handled here and in the base class.
            if (this.IsEditing)
            {
                State.GetState<NetworkTransferState>().AddRegisterCommand(data);
            }
            else
            {
                State.GetState<NetworkTransferState>().AddCommand(new RegisterCommand(null, data));
            }
            this.AddChild<NetworkTransferState>();
        }

        public override void OnChildClosed(ControlNode node)
        {
            base.OnChildClosed(node);
            NetworkTransferState transfer = node as NetworkTransferState;
            // Reacts only once the transfer has stopped connecting and carries a UserDataCommand,
            // as queued by OnEnable2.
            if ((transfer != null) && (!transfer.IsConnecting()))
            {
                UserDataCommand command = transfer.GetCommand<UserDataCommand>();
                if (command != null)
                {
                    this.TextInputName.A(command.FirstName);
                    this.TextInputLastName.A(command.LastName);
                    this.TextInputEmail.A(command.Email);
                    this.RadioButtonGenderM.SetSelected(command.IsMale);
                    this.RadioButtonGenderF.SetSelected(!command.IsMale);
                    // Date parts are written without zero padding, which still matches the
                    // d.M.yyyy pattern used by ValidateForm.
                    this.TextInputBirthDay.A(command.BirthDate.Day.ToString());
                    this.TextInputBirthMonth.A(command.BirthDate.Month.ToString());
                    this.TextInputBirthYear.A(command.BirthDate.Year.ToString());
                    this.TextInputStreet.A(command.Street);
                    this.TextInputNr.A(command.StreetNo);
                    this.TextInputPlace.A(command.Place);
                    this.TextInputPostcode.A(command.Postcode);
                    this.SetAcceptedIndices(command.Accepted);
                    // Finds the list position for the server's country number; if no key matches,
                    // the previous selection stays.
                    for (int i = 0; i < this.countries.Count; i++)
                    {
                        KeyValuePair<string, string> pair = this.countries[i];
                        if (pair.Key == ("Country" + command.Country))
                        {
                            this.LabelSelCountry.A(this.countries[this.countryIndex = i].Value);
                            break;
                        }
                    }
                }
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            // Collects only keys made of "Country" followed by digits.
            this.countries = Localizer.FindLocalisationsByKeyPattern("^Country\\d+$");
            this.countries.Sort(new Comparison<KeyValuePair<string, string>>(RegisterDetailsState.CompareCountries));
            // Searches for the Country1 entry after sorting, because sorting moves it away from
            // any fixed position.
            for (int i = 0; i < this.countries.Count; i++)
            {
                if (this.countries[i].Key == "Country1")
                {
                    this.LabelSelCountry.A(this.countries[this.countryIndex = i].Value);
                    break;
                }
            }
            this.ButtonCountryPrev.Clicked = new Action<Button>(this.OnCountryPrevClicked);
            this.ButtonCountryNext.Clicked = new Action<Button>(this.OnCountryNextClicked);
            this.ButtonChooseCountry.Clicked = new Action<Button>(this.OnChooseCountryClicked);
            // The three password controls get IsEditing as their aAZ value and the invisible
            // canvas gets the opposite; ResolvePassword reads TextInputPassword.aAZ to choose
            // between the typed and the stored password.
            this.CanvasPasswordVisible.aAZ = this.TextInputPassword.aAZ = this.TextInputConfirm.aAZ = this.IsEditing;
            this.CanvasPasswordInvisible.aAZ = !this.IsEditing;
            this.ButtonChangePwd.Clicked = new Action<Button>(this.OnChangePasswordClicked);
            // The dev fill button and its hint get aAZ only when DevMode is set.
            this.ButtonDevFill.aAZ = this.TextHint.aAZ = GameLog.A(DebugFlags.DevMode);
            this.TextHint.A("Dev-Mode: press '#' or use button below to fill inputs.");
            this.ButtonDevFill.Clicked = new Action<Button>(this.OnDevFillClicked);
            // When not editing, the nickname is taken from the profile and locked, the title
            // switches to its .Change text, and the current user data is requested.
            if (!this.IsEditing)
            {
                this.TextInputNickname.A(State.GetState<ProfileManager>().GetConfig().Player.Nickname);
                this.TextInputNickname.SetEnabled(false);
                this.LabelNicknameD.aAZ = false;
                this.LabelTitel.A(Localizer.B(this.LabelTitel.GetTextKey() + ".Change"));
                State.GetState<NetworkTransferState>().AddCommand(new UserDataCommand(null));
                this.AddChild<NetworkTransferState>();
            }
        }

        public override void SelectCountryIndex(int index)
        {
            // Adding Count before the modulo wraps both ends: with 10 countries, -1 becomes 9 and
            // 10 becomes 0.
            this.countryIndex = (index + this.countries.Count) % this.countries.Count;
            this.LabelSelCountry.A(this.countries[this.countryIndex].Value);
        }

        public override void C()
        {
            base.C();
            // Input.inputString holds the characters typed during the current frame, so a typed
            // '#' triggers the fill while dev mode is on.
            if (GameLog.A(DebugFlags.DevMode) && (Input.anyKey && (Input.inputString == "#")))
            {
                this.FillDevInputs();
            }
        }

        protected override bool ValidateForm()
        {
            // Each check is stored before the results are combined, so every label is recolored
            // even when an earlier check fails.
            bool a = this.TextInputName.HasText();
            this.LabelNameD.SetTextColor(a ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag2 = this.TextInputLastName.HasText();
            this.LabelLastNameD.SetTextColor(flag2 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            DateTime time = DateTime.Now;
            // Parts are joined as d.M.yyyy. Day 1, month 1, year 1980 gives "1.1.1980", which
            // parses and lies between MinBirthDate and now. "31.2.1990" fails to parse, and a
            // two-digit year does not match yyyy.
            bool flag3 = (((this.TextInputBirthDay.HasText() && this.TextInputBirthMonth.HasText()) && this.TextInputBirthYear.HasText()) && DateTime.TryParseExact(((TextControl) this.TextInputBirthDay).GetLabel() + "." + ((TextControl) this.TextInputBirthMonth).GetLabel() + "." + ((TextControl) this.TextInputBirthYear).GetLabel(), "d.M.yyyy", BirthDateCulture, DateTimeStyles.None, out time)) && ((time < DateTime.Now) && (time > MinBirthDate));
            this.LabelBirthDate.SetTextColor(flag3 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            // Gender counts as valid when either radio button is selected.
            bool flag4 = this.RadioButtonGenderF.IsSelected() || this.RadioButtonGenderM.IsSelected();
            this.LabelGender.SetTextColor(flag4 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag5 = this.TextInputStreet.HasText();
            this.LabelStreetD.SetTextColor(flag5 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag6 = this.TextInputNr.HasText();
            this.LabelNrD.SetTextColor(flag6 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag7 = this.TextInputPlace.HasText();
            this.LabelPlaceD.SetTextColor(flag7 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag8 = this.TextInputPostcode.HasText();
            this.LabelPostcodeD.SetTextColor(flag8 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            // The base checks cover nickname, password, confirmation and email.
            return (((((((base.ValidateForm() && a) && flag2) && flag3) && flag4) && flag5) && flag6) && flag7) && flag8;
        }

        private static int CompareCountries(KeyValuePair<string, string> first, KeyValuePair<string, string> second)
        {
            // Puts the Country5 entry after every other entry and sorts the rest alphabetically by
            // localized name.
            if (first.Key == "Country5")
            {
                return 1;
            }
            if (second.Key == "Country5")
            {
                return -1;
            }
            return first.Value.CompareTo(second.Value);
        }

        private void FillDevInputs()
        {
            // Fills only empty inputs, so typed values survive; the sample date 1.1.1980 passes
            // the birth date check, and both password inputs switch to plain display.
            this.FillIfEmpty(this.TextInputPassword, "123456");
            this.FillIfEmpty(this.TextInputConfirm, "123456");
            this.TextInputPassword.DisplayAsPassword = false;
            this.TextInputConfirm.DisplayAsPassword = false;
            this.FillIfEmpty(this.TextInputName, "123456");
            this.FillIfEmpty(this.TextInputLastName, "123456");
            this.FillIfEmpty(this.TextInputEmail, "123456@mail.example");
            if (!this.RadioButtonGenderM.IsSelected() && !this.RadioButtonGenderF.IsSelected())
            {
                this.RadioButtonGenderM.SetSelected(true);
            }
            this.FillIfEmpty(this.TextInputBirthDay, "1");
            this.FillIfEmpty(this.TextInputBirthMonth, "1");
            this.FillIfEmpty(this.TextInputBirthYear, "1980");
            this.FillIfEmpty(this.TextInputStreet, "123456");
            this.FillIfEmpty(this.TextInputNr, "123456");
            this.FillIfEmpty(this.TextInputPlace, "123456");
            this.FillIfEmpty(this.TextInputPostcode, "123456");
        }

        private void FillIfEmpty(TextControl input, string text)
        {
            if (string.IsNullOrEmpty(input.GetLabel()))
            {
                input.A(text);
            }
        }

        private void OnCountryPrevClicked(Button button)
        {
            // SelectCountryIndex wraps, so going back from the first entry selects the last.
            this.SelectCountryIndex((this.countryIndex - 1));
        }

        private void OnCountryNextClicked(Button button)
        {
            this.SelectCountryIndex((this.countryIndex + 1));
        }

        private void OnChooseCountryClicked(Button button)
        {
            // Hands over this same list, so the button indices in CountrySelectState match
            // countryIndex here.
            State.GetState<CountrySelectState>().Countries = this.countries;
            this.AddChild<CountrySelectState>();
        }

        private void OnChangePasswordClicked(Button button)
        {
            // Setting these to true makes ResolvePassword encode the typed password instead of
            // reusing the stored one; clearing the inputs makes ValidateForm flag them until new
            // text is entered.
            this.CanvasPasswordVisible.aAZ = this.TextInputPassword.aAZ = this.TextInputConfirm.aAZ = true;
            this.CanvasPasswordInvisible.aAZ = false;
            this.TextInputPassword.A(string.Empty);
            this.TextInputConfirm.A(string.Empty);
        }

        private void OnDevFillClicked(Button button)
        {
            this.FillDevInputs();
        }
    }
}
