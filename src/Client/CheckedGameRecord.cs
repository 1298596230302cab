namespace Client
{
	// A submitted result the validator checks: game id (Xc), position (Xd), final time ms (XB), nick (Xa),
	// replay data (XD) and, once checked, the verdict (XE).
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
