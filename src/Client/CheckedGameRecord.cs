namespace Client
{
	// A submitted result the validator checks: game id, position, final time ms, nick, replay data and, once
	// checked, the verdict.
	public class CheckedGameRecord
	{
		public int GameId;
		public int Position;
		public int FinalTime;
		public string Nick;
		public string ReplayData;
		/// <summary>
		/// getuncheckedgames does not fill this; it stays false until set.
		/// </summary>
		public bool IsValid;
	}
}
