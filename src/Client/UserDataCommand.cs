using System;
using AdLoading;

namespace Client
{
	// userdata: the registration details the server keeps for the player, to edit them.
	public class UserDataCommand : NetworkCommand
	{
		public string wu;
		public string wv;
		public string wV;
		public string wW;
		public bool wX;
		public DateTime wT;
		public string wy;
		public string wZ;
		public string wY;
		public string wz;
		public string wU;

		public UserDataCommand(State owner) : base(owner, "userdata")
		{
		}

		public override bool Execute()
		{
			if (E()) {
				return false;
			}
			string male, day, month, year;
			A(0, out wu);
			A(1, out wv);
			A(2, out wV);
			A(3, out wW);
			A(4, out male);
			A(5, out day);
			A(6, out month);
			A(7, out year);
			A(8, out wy);
			A(9, out wZ);
			A(10, out wY);
			A(11, out wz);
			A(12, out wU);
			wX = male == "1";
			int d, m, y;
			if (int.TryParse(day, out d) && int.TryParse(month, out m) && int.TryParse(year, out y)) {
				wT = new DateTime(y, m, d);
			}
			return true;
		}
	}
}
