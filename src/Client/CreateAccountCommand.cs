namespace Client
{
	// The registration of a new account, sent before the login (NetworkTransferState.AddRegisterCommand).
	public class CreateAccountCommand : RegisterCommand
	{
		/// <summary>
		/// Adds nothing to RegisterCommand; it sends what that command builds from the data.
		/// </summary>
		public CreateAccountCommand(State owner, RegisterData data) : base(owner, data)
		{
		}
	}
}
