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
			if (HasError()) {
				return false;
			}
			string male, day, month, year;
			GetField(0, out wu);
			GetField(1, out wv);
			GetField(2, out wV);
			GetField(3, out wW);
			GetField(4, out male);
			GetField(5, out day);
			GetField(6, out month);
			GetField(7, out year);
			GetField(8, out wy);
			GetField(9, out wZ);
			GetField(10, out wY);
			GetField(11, out wz);
			GetField(12, out wU);
			wX = male == "1";
			int d, m, y;
			if (int.TryParse(day, out d) && int.TryParse(month, out m) && int.TryParse(year, out y)) {
				wT = new DateTime(y, m, d);
			}
			return true;
		}
	}
}
