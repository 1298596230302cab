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
        private List<KeyValuePair<string, string>> countries;
        private int countryIndex;
        private static CultureInfo BirthDateCulture = new CultureInfo("de-DE");
        private static DateTime MinBirthDate = new DateTime(1900, 1, 1);

        protected override void SubmitRegistration()
        {
            base.SubmitRegistration();
            XmlUserConfig userConfig = State.GetState<UserConfigState>().b();
            XmlProfile profile = State.GetState<ProfileManager>().GetConfig();
            RegisterData data = new RegisterData {
                XN = ((TextControl) this.TextInputNickname).D(),
                Xi = this.ResolvePassword(),
                XI = ((TextControl) this.TextInputEmail).D(),
                Xm = ((TextControl) this.TextInputName).D(),
                Xp = ((TextControl) this.TextInputLastName).D(),
                Xf = ((TextControl) this.TextInputBirthDay).D(),
                XG = ((TextControl) this.TextInputBirthMonth).D(),
                Xg = ((TextControl) this.TextInputBirthYear).D(),
                XH = new int?(Convert.ToInt32(this.countries[this.countryIndex].Key.Replace("Country", string.Empty))),
                Xo = ((TextControl) this.TextInputStreet).D(),
                XP = ((TextControl) this.TextInputNr).D(),
                XO = ((TextControl) this.TextInputPlace).D(),
                XQ = ((TextControl) this.TextInputPostcode).D(),
                XL = new bool?(this.RadioButtonGenderM.D()),
                XM = new int?(profile.Player.Location),
                Xh = State.GetState<EditionState>().Edition.Id,
                Xl = userConfig.Language,
                Xj = DeviceInfo.C(),
                Xk = GameLog.E(),
                XK = this.GetAcceptedIndices()
            };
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

        public override void OnChildClosed(ControlNode k)
        {
            base.OnChildClosed(k);
            NetworkTransferState transfer = k as NetworkTransferState;
            if ((transfer != null) && (!transfer.IsConnecting()))
            {
                UserDataCommand command = transfer.GetCommand<UserDataCommand>();
                if (command != null)
                {
                    this.TextInputName.A(command.wV);
                    this.TextInputLastName.A(command.wW);
                    this.TextInputEmail.A(command.wu);
                    this.RadioButtonGenderM.a(command.wX);
                    this.RadioButtonGenderF.a(!command.wX);
                    this.TextInputBirthDay.A(command.wT.Day.ToString());
                    this.TextInputBirthMonth.A(command.wT.Month.ToString());
                    this.TextInputBirthYear.A(command.wT.Year.ToString());
                    this.TextInputStreet.A(command.wy);
                    this.TextInputNr.A(command.wZ);
                    this.TextInputPlace.A(command.wY);
                    this.TextInputPostcode.A(command.wz);
                    this.SetAcceptedIndices(command.wv);
                    for (int i = 0; i < this.countries.Count; i++)
                    {
                        KeyValuePair<string, string> pair = this.countries[i];
                        if (pair.Key == ("Country" + command.wU))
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
            this.countries = Localizer.A("^Country\\d+$");
            this.countries.Sort(new Comparison<KeyValuePair<string, string>>(RegisterDetailsState.CompareCountries));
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
            this.CanvasPasswordVisible.aAZ = this.TextInputPassword.aAZ = this.TextInputConfirm.aAZ = this.IsEditing;
            this.CanvasPasswordInvisible.aAZ = !this.IsEditing;
            this.ButtonChangePwd.Clicked = new Action<Button>(this.OnChangePasswordClicked);
            this.ButtonDevFill.aAZ = this.TextHint.aAZ = GameLog.A(DebugFlags.pK);
            this.TextHint.A("Dev-Mode: press '#' or use button below to fill inputs.");
            this.ButtonDevFill.Clicked = new Action<Button>(this.OnDevFillClicked);
            if (!this.IsEditing)
            {
                this.TextInputNickname.A(State.GetState<ProfileManager>().GetConfig().Player.Nickname);
                this.TextInputNickname.a(false);
                this.LabelNicknameD.aAZ = false;
                this.LabelTitel.A(Localizer.B(this.LabelTitel.e() + ".Change"));
                State.GetState<NetworkTransferState>().AddCommand(new UserDataCommand(null));
                this.AddChild<NetworkTransferState>();
            }
        }

        public override void SelectCountryIndex(int k)
        {
            this.countryIndex = (k + this.countries.Count) % this.countries.Count;
            this.LabelSelCountry.A(this.countries[this.countryIndex].Value);
        }

        public override void C()
        {
            base.C();
            if (GameLog.A(DebugFlags.pK) && (Input.anyKey && (Input.inputString == "#")))
            {
                this.FillDevInputs();
            }
        }

        protected override bool ValidateForm()
        {
            bool a = this.TextInputName.D();
            this.LabelNameD.A(a ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag2 = this.TextInputLastName.D();
            this.LabelLastNameD.A(flag2 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            DateTime time = DateTime.Now;
            bool flag3 = (((this.TextInputBirthDay.D() && this.TextInputBirthMonth.D()) && this.TextInputBirthYear.D()) && DateTime.TryParseExact(((TextControl) this.TextInputBirthDay).D() + "." + ((TextControl) this.TextInputBirthMonth).D() + "." + ((TextControl) this.TextInputBirthYear).D(), "d.M.yyyy", BirthDateCulture, DateTimeStyles.None, out time)) && ((time < DateTime.Now) && (time > MinBirthDate));
            this.LabelBirthDate.A(flag3 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag4 = this.RadioButtonGenderF.D() || this.RadioButtonGenderM.D();
            this.LabelGender.A(flag4 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag5 = this.TextInputStreet.D();
            this.LabelStreetD.A(flag5 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag6 = this.TextInputNr.D();
            this.LabelNrD.A(flag6 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag7 = this.TextInputPlace.D();
            this.LabelPlaceD.A(flag7 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            bool flag8 = this.TextInputPostcode.D();
            this.LabelPostcodeD.A(flag8 ? RegisterState.ValidColor : RegisterState.ErrorColor);
            return (((((((base.ValidateForm() && a) && flag2) && flag3) && flag4) && flag5) && flag6) && flag7) && flag8;
        }

        private static int CompareCountries(KeyValuePair<string, string> k, KeyValuePair<string, string> l)
        {
            if (k.Key == "Country5")
            {
                return 1;
            }
            if (l.Key == "Country5")
            {
                return -1;
            }
            return k.Value.CompareTo(l.Value);
        }

        private void FillDevInputs()
        {
            this.FillIfEmpty(this.TextInputPassword, "123456");
            this.FillIfEmpty(this.TextInputConfirm, "123456");
            this.TextInputPassword.aBP = false;
            this.TextInputConfirm.aBP = false;
            this.FillIfEmpty(this.TextInputName, "123456");
            this.FillIfEmpty(this.TextInputLastName, "123456");
            this.FillIfEmpty(this.TextInputEmail, "123456@mail.example");
            if (!this.RadioButtonGenderM.D() && !this.RadioButtonGenderF.D())
            {
                this.RadioButtonGenderM.a(true);
            }
            this.FillIfEmpty(this.TextInputBirthDay, "1");
            this.FillIfEmpty(this.TextInputBirthMonth, "1");
            this.FillIfEmpty(this.TextInputBirthYear, "1980");
            this.FillIfEmpty(this.TextInputStreet, "123456");
            this.FillIfEmpty(this.TextInputNr, "123456");
            this.FillIfEmpty(this.TextInputPlace, "123456");
            this.FillIfEmpty(this.TextInputPostcode, "123456");
        }

        private void FillIfEmpty(TextControl k, string l)
        {
            if (string.IsNullOrEmpty(k.D()))
            {
                k.A(l);
            }
        }

        private void OnCountryPrevClicked(Button k)
        {
            this.SelectCountryIndex((this.countryIndex - 1));
        }

        private void OnCountryNextClicked(Button k)
        {
            this.SelectCountryIndex((this.countryIndex + 1));
        }

        private void OnChooseCountryClicked(Button k)
        {
            State.GetState<CountrySelectState>().Countries = this.countries;
            this.AddChild<CountrySelectState>();
        }

        private void OnChangePasswordClicked(Button k)
        {
            this.CanvasPasswordVisible.aAZ = this.TextInputPassword.aAZ = this.TextInputConfirm.aAZ = true;
            this.CanvasPasswordInvisible.aAZ = false;
            this.TextInputPassword.A(string.Empty);
            this.TextInputConfirm.A(string.Empty);
        }

        private void OnDevFillClicked(Button k)
        {
            this.FillDevInputs();
        }
    }
}
