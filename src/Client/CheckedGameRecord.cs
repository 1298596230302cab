namespace Client
{
	// A submitted result the validator checks: game id, position, final time ms, nick, replay data and, once
	// checked, the verdict.
	public class CheckedGameRecord
	{
		public int Xc;
		public int Xd;
		public int XB;
		public string Xa;
		public string XD;
		public bool XE;
	}
}
