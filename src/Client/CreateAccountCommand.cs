namespace Client
{
	// The registration of a new account, sent before the login (NetworkTransferState.AddRegisterCommand).
	public class Eh : RegisterCommand
	{
		public Eh(State owner, RegisterData data) : base(owner, data)
		{
		}
	}
}
