/*
 * Short registration form that sends only the nickname, password, email and accepted info flags,
 * and reuses the layout and validation of RegisterState. When IsEditing is false, OnEnable2 locks
 * the nickname to the profile value and requests the user data, and OnChildClosed copies back the
 * email and accepted indices. SubmitRegistration queues the data and opens a NetworkTransferState,
 * whose completion the base class handles.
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
    using System;


    public class RegisterQuickState : RegisterState
    {
        public override void OnChildClosed(ControlNode node)
        {
            base.OnChildClosed(node);
            NetworkTransferState transfer = node as NetworkTransferState;
            // Base handling runs first; this part only picks up a finished transfer that carries a
            // UserDataCommand.
            if ((transfer != null) && (!transfer.IsConnecting()))
            {
                UserDataCommand command = transfer.GetCommand<UserDataCommand>();
                if (command != null)
                {
                    this.TextInputEmail.A(command.Email);
                    this.SetAcceptedIndices(command.Accepted);
                }
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            // The password controls follow IsEditing, which decides whether ResolvePassword
            // encodes typed text or reuses the profile password.
            this.CanvasPasswordVisible.aAZ = this.TextInputPassword.aAZ = this.TextInputConfirm.aAZ = this.IsEditing;
            this.CanvasPasswordInvisible.aAZ = !this.IsEditing;
            this.ButtonChangePwd.Clicked = new Action<Button>(this.OnChangePasswordClicked);
            // When not editing, the nickname is locked to the profile value and the existing user
            // data is fetched to prefill the email and accepted flags.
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

        protected override void SubmitRegistration()
        {
            base.SubmitRegistration();
            XmlUserConfig userConfig = State.GetState<UserConfigState>().b();
            XmlProfile profile = State.GetState<ProfileManager>().GetConfig();
            // Location comes from the current profile and Accepted from GetAcceptedIndices, for
            // example "0,2".
            RegisterData data = new RegisterData {
                Nick = ((TextControl) this.TextInputNickname).GetLabel(),
                Password = this.ResolvePassword(),
                Email = ((TextControl) this.TextInputEmail).GetLabel(),
                Location = new int?(profile.Player.Location),
                Edition = State.GetState<EditionState>().Edition.Id,
                Language = userConfig.Language,
                Device = DeviceInfo.GetDeviceName(),
                DeviceId = GameLog.GetDeviceId(),
                Accepted = this.GetAcceptedIndices()
            };
            // Editing uses AddRegisterCommand, the other path a RegisterCommand; either way the
            // following transfer child drives the base OnChildClosed chain.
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

        private void OnChangePasswordClicked(Button button)
        {
            // Makes ResolvePassword use the typed password and clears both inputs, so ValidateForm
            // flags them until they are filled again.
            this.CanvasPasswordVisible.aAZ = this.TextInputPassword.aAZ = this.TextInputConfirm.aAZ = true;
            this.CanvasPasswordInvisible.aAZ = false;
            this.TextInputPassword.A(string.Empty);
            this.TextInputConfirm.A(string.Empty);
        }
    }
}
