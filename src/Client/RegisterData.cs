namespace Client
{
	// What the registration form sends: nick, password, email, name, birth date, address, gender, location, edition,
	// language, device and the accepted terms. Fields left null are not sent.
	public class RegisterData
	{
		public string XN;
		public string Xi;
		public string XI;
		public string Xm;
		public string Xp;
		public string Xf;
		public string XG;
		public string Xg;
		public int? XH;
		public string Xo;
		public string XP;
		public string XO;
		public string XQ;
		public bool? XL;
		public int? XM;
		public string Xh;
		public string Xl;
		public string Xj;
		public string Xk;
		public string XK;
	}
}
