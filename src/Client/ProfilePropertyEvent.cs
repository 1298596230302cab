namespace Client
{
	// Posted when a profile part came from the server (the login's profile sync).
	public class ED
	{
		public Property wo;
	}
}
