/*
 * Base screen for account registration. It loads the shared layout, builds the list of info texts
 * the user can accept, and validates nickname, password and email on each C() call, enabling Next
 * only when the form passes. Next calls the virtual SubmitRegistration, which subclasses use to
 * queue a network command and open a NetworkTransferState. OnChildClosed then chains the results:
 * a finished login or register transfer opens CheckVersionState, a finished version check starts a
 * login transfer, and a transfer with no commands left updates or selects the profile from the
 * server request and saves it.
 */
namespace App.Menus
{
    using AdLoading;
    using App.Services;
    using AppCore;
    using Audio;
    using Client;
    using Magic.Game.Common.Profile;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Color = UnityEngine.Color;


    public class RegisterState : State
    {
        public Button ButtonBack;
        public Button ButtonChangePwd;
        public Button ButtonNext;
        public Canvas CanvasPasswordInvisible;
        public Canvas CanvasPasswordVisible;
        public Label LabelConfirmD;
        public Label LabelEmailD;
        public Label LabelNicknameD;
        public Label LabelPasswordD;
        public Label LabelTitel;
        public bool IsEditing;
        public TextInput TextInputConfirm;
        public TextInput TextInputEmail;
        public TextInput TextInputNickname;
        public TextInput TextInputPassword;
        /// <summary>
        /// One flag per CanvasInfo canvas, where list index i belongs to CanvasInfo(i+1); true
        /// marks the info as accepted.
        /// </summary>
        private List<bool> acceptedInfos;
        /// <summary>
        /// Set on enable and cleared only after the profile has been stored.
        /// </summary>
        private bool submitting;
        /// <summary>
        /// Static fields overwritten from the layout in OnEnable2, so every register state shares
        /// these colors.
        /// </summary>
        protected static Color ErrorColor = new Color(1f, 0f, 0f);
        protected static Color ValidColor = new Color(0f, 1f, 0f);

        public bool IsSubmitting()
        {
            return this.submitting;
        }

        private void SetSubmitting(bool submitting)
        {
            this.submitting = submitting;
        }

        public override void OnChildClosed(ControlNode node)
        {
            base.OnChildClosed(node);
            CheckVersionState versionCheck = node as CheckVersionState;
            if (versionCheck != null)
            {
                // A finished version check logs in with the entered nickname and the resolved
                // password in a new transfer; otherwise j() is called.
                if (versionCheck.UpdateFinished)
                {
                    State.GetState<NetworkTransferState>().Login(((TextControl) this.TextInputNickname).GetLabel(), this.ResolvePassword());
                    this.AddChild<NetworkTransferState>();
                    return;
                }
                j();
            }
            NetworkTransferState transfer = node as NetworkTransferState;
            // A transfer that has stopped connecting is either the login or register step, which
            // leads to the version check, or the last step with nothing queued.
            if ((transfer != null) && (!transfer.IsConnecting()))
            {
                if (transfer.HasLoginCommand() || (transfer.GetCommand<RegisterCommand>() != null))
                {
                    this.AddChild<CheckVersionState>();
                }
                else if (transfer.HasNoCommands())
                {
                    GhostserverProtocol protocol = State.GetState<NetworkTransferState>().Request;
                    GameLog.A(transfer.IsConnecting() || (protocol != null));
                    if ((!transfer.IsConnecting() && (protocol != null)))
                    {
                        ProfileManager profileManager = State.GetState<ProfileManager>();
                        XmlProfile profile = State.GetState<ProfileManager>().GetConfig();
                        // A default profile is overwritten with the server nickname and password,
                        // and its settings and controls are marked as not saved online; any other
                        // profile is switched by nickname and password. The profiles are saved in
                        // both cases.
                        if (profile.IsDefaultProfile)
                        {
                            profileManager.UpdateCurrentProfile(protocol.Nickname, protocol.Password);
                            profile.Settings.OnlineSaved = false;
                            profile.Controls.OnlineSaved = false;
                        }
                        else
                        {
                            profileManager.SelectProfile(protocol.Nickname, protocol.Password);
                        }
                        this.SetSubmitting(false);
                        ((ConfigStore<XmlProfiles>) profileManager).Save();
                    }
                    j();
                }
            }
        }

        public override void OnDisable2()
        {
            MenuBarState.SetMenuBarVisible((State) this.c(), true);
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            this.SetSubmitting(true);
            base.Modal = true;
            base.SetLayout(GuiReader.Read(this, "StateMenuRegister"));
            MenuBarState.SetMenuBarVisible((State) this.c(), false);
            this.ButtonBack.Clicked = new Action<Button>(this.OnBackClicked);
            // The Next caption key gets the suffix .Register when IsEditing is set and .Save
            // otherwise.
            this.ButtonNext.A(Localizer.GetOrDefault(this.ButtonNext.GetTextKey() + (this.IsEditing ? ".Register" : ".Save"), string.Empty));
            this.ButtonNext.Clicked = new Action<Button>(this.OnNextClicked);
            // Stays disabled until C() runs ValidateForm.
            this.ButtonNext.SetEnabled(false);
            this.acceptedInfos = new List<bool>();
            int num = 1;
            Canvas controlById;
            // Scans CanvasInfo1, CanvasInfo2 and so on until the layout has no canvas with the
            // next number, so the count follows the layout.
            while ((controlById = this.GetLayout().GetControlById<Canvas>("CanvasInfo" + num)) != null)
            {
                string s = Localizer.GetOrDefault("RegistrationInfoText" + num, string.Empty);
                controlById.aAZ = !string.IsNullOrEmpty(s);
                if (!string.IsNullOrEmpty(s))
                {
                    // Text starting with |+| is accepted by default, and both markers are stripped
                    // before display: "|+| Terms" shows "Terms" with the flag set to true.
                    bool item = s.StartsWith("|+|");
                    this.acceptedInfos.Add(item);
                    s = s.Replace("|+|", string.Empty).Replace("|-|", string.Empty).Trim();
                    Button buttonById = controlById.GetControlById<Button>("ButtonInfo");
                    Text text = controlById.GetControlById<Text>("TextInfo");
                    GameLog.A((buttonById != null) && (text != null));
                    text.A(s);
                    buttonById.Clicked = new Action<Button>(this.OnInfoButtonClicked);
                    this.SetInfoAccepted(controlById, item);
                }
                else
                {
                    // An empty text hides the canvas but still adds an entry, so indices stay
                    // aligned with the canvas numbers.
                    this.acceptedInfos.Add(false);
                }
                num++;
            }
            // Optional marker labels carry the valid and error colors; their colors are copied
            // into the static fields and the labels are removed from the layout.
            Control control = this.GetLayout() as Control;
            if (control != null)
            {
                Label label = control.GetControlById<Label>("LabelColorRegisterGood");
                if (label != null)
                {
                    ValidColor = label.GetTextColor();
                    label.GetParent().GetChildren().Remove(label);
                }
                label = control.GetControlById<Label>("LabelColorRegisterBad");
                if (label != null)
                {
                    ErrorColor = label.GetTextColor();
                    label.GetParent().GetChildren().Remove(label);
                }
            }
        }

        public override void C()
        {
            base.C();
            this.ButtonNext.SetEnabled(this.ValidateForm());
        }

        protected virtual void SubmitRegistration()
        {
        }

        protected virtual string ResolvePassword()
        {
            // While TextInputPassword.aAZ is set, the typed password is encoded with
            // GameLog.EncodePassword; otherwise the password stored in the current profile is
            // reused as it is.
            if (this.TextInputPassword.aAZ)
            {
                return GameLog.EncodePassword(((TextControl) this.TextInputPassword).GetLabel());
            }
            return State.GetState<ProfileManager>().GetConfig().Player.Password;
        }

        protected string GetAcceptedIndices()
        {
            // Builds a comma list of accepted indices: flags true, false, true give "0,2,", which
            // is trimmed to "0,2"; with nothing accepted the result is empty.
            string str = string.Empty;
            for (int i = 0; i < this.acceptedInfos.Count; i++)
            {
                if (this.acceptedInfos[i])
                {
                    str = str + i + ",";
                }
            }
            return str.TrimEnd(new char[] { ',' });
        }

        public void SetAcceptedIndices(string indices)
        {
            // Clears every flag first, so indices missing from the string become declined; parts
            // that are not numbers are skipped.
            for (int i = 0; i < this.acceptedInfos.Count; i++)
            {
                this.acceptedInfos[i] = false;
            }
            foreach (string str in indices.Split(new char[] { ',' }))
            {
                int result = 0;
                if (int.TryParse(str, out result))
                {
                    this.acceptedInfos[result] = true;
                }
            }
            for (int j = 0; j < this.acceptedInfos.Count; j++)
            {
                // Canvas numbers start at 1, so flag j is shown on CanvasInfo(j+1).
                Canvas canvas = this.GetLayout().GetControlById<Canvas>("CanvasInfo" + (j + 1));
                this.SetInfoAccepted(canvas, this.acceptedInfos[j]);
            }
        }

        public virtual void SelectCountryIndex(int index)
        {
        }

        protected bool IsEmailValid()
        {
            bool flag = false;
            string input = ((TextControl) this.TextInputEmail).GetLabel();
            if (input != null)
            {
                flag = Regex.IsMatch(input, @"^[\w-]+(?:\.[\w-]+)*@(?:[\w-]+\.)+[a-zA-Z]{2,7}$");
            }
            return (flag && this.TextInputEmail.HasText());
        }

        protected virtual bool ValidateForm()
        {
            bool nickname = this.TextInputNickname.HasText();
            this.LabelNicknameD.SetTextColor(nickname ? ValidColor : ErrorColor);
            // Password and confirmation are checked only while TextInputPassword.aAZ is set, and
            // the confirmation must equal the password exactly.
            bool flag2 = !this.TextInputPassword.aAZ || this.TextInputPassword.HasText();
            this.LabelPasswordD.SetTextColor(flag2 ? ValidColor : ErrorColor);
            bool flag3 = !this.TextInputPassword.aAZ || (this.TextInputConfirm.HasText() && (((TextControl) this.TextInputPassword).GetLabel() == ((TextControl) this.TextInputConfirm).GetLabel()));
            this.LabelConfirmD.SetTextColor(flag3 ? ValidColor : ErrorColor);
            bool flag4 = this.IsEmailValid();
            this.LabelEmailD.SetTextColor(flag4 ? ValidColor : ErrorColor);
            // A missing password canvas, or one whose aAZ is false, skips the password part of the
            // result.
            bool flag5 = (this.CanvasPasswordVisible == null) || !this.CanvasPasswordVisible.aAZ || (flag2 && flag3);
            return (((nickname && flag5) && flag3) && flag4);
        }

        private void OnInfoButtonClicked(Button button)
        {
            Canvas canvas = button.GetParent() as Canvas;
            Image imageAccepted = button.GetParent().GetControlById<Image>("ImageAccepted");
            Image imageDeclined = button.GetParent().GetControlById<Image>("ImageDeclined");
            GameLog.A(((canvas != null) && (imageAccepted != null)) && (imageDeclined != null));
            // Swaps both images and stores the new state of the accepted image as the flag.
            imageAccepted.aAZ = !imageAccepted.aAZ;
            imageDeclined.aAZ = !imageDeclined.aAZ;
            // An alias such as "CanvasInfo3" maps to flag 2, matching the canvas numbering that
            // starts at 1.
            int index = Convert.ToInt32(canvas.GetAlias().Replace("CanvasInfo", string.Empty));
            this.acceptedInfos[index - 1] = imageAccepted.aAZ;
        }

        private void SetInfoAccepted(Canvas canvas, bool accepted)
        {
            Image imageAccepted = canvas.GetControlById<Image>("ImageAccepted");
            Image imageDeclined = canvas.GetControlById<Image>("ImageDeclined");
            GameLog.A((imageAccepted != null) && (imageDeclined != null));
            imageAccepted.aAZ = accepted;
            imageDeclined.aAZ = !accepted;
        }

        private void OnBackClicked(Button button)
        {
            this.ChangeState(this.qC);
        }

        private void OnNextClicked(Button button)
        {
            this.SubmitRegistration();
        }
    }
}
