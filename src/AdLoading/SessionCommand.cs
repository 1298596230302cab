namespace AdLoading
{
	// The session line in front of each request to the game server: the login with code 0, then with the session id.
	// The answer names the player and the social network linked to the account.
	public class SessionCommand : NetworkCommand
	{
		public string Nickname;
		public int SocialNetworkType;
		public string SocialId;
		public string SocialName;

		/// <summary>
		/// Parameters are sent in this order. The owner is null, so no state is told of the result.
		/// </summary>
		public SessionCommand(string clientName, string version, string nick, string password, string language, int code, int counter, string deviceId, string device, string platform, string token)
			: base(null, "session")
		{
			A("clientname", clientName);
			A("version", version);
			A("nick", nick);
			A("password", password);
			A("language", language);
			A("code", code);
			A("counter", counter);
			A("deviceid", deviceId);
			A("device", device);
			A("platform", platform);
			A("token", token);
		}

		public override bool Execute()
		{
			if (HasError()) {
				return false;
			}
			// Fields are read by position after commandname and errorcode. Missing ones leave null
			// or 0.
			GetField(0, out Nickname);
			GetField(1, out SocialNetworkType);
			GetField(2, out SocialId);
			GetField(3, out SocialName);
			return true;
		}
	}
}
