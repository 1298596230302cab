using AdLoading;

namespace Client
{
	// register: without a session it creates the account, with one it updates the player's own account.
	public class RegisterCommand : NetworkCommand
	{
		public RegisterCommand(State owner, RegisterData data) : base(owner, "register")
		{
			Add("nick", data.XN);
			Add("password", data.Xi);
			Add("email", data.XI);
			Add("firstname", data.Xm);
			Add("lastname", data.Xp);
			Add("birthday", data.Xf);
			Add("birthmonth", data.XG);
			Add("birthyear", data.Xg);
			Add("country", data.XH.HasValue ? data.XH.Value.ToString() : null);
			Add("street", data.Xo);
			Add("streetno", data.XP);
			Add("place", data.XO);
			Add("postcode", data.XQ);
			Add("male", data.XL.HasValue ? (data.XL.Value ? "1" : "0") : null);
			Add("location", data.XM.HasValue ? data.XM.Value.ToString() : null);
			Add("edition", data.Xh);
			Add("language", data.Xl);
			Add("device", data.Xj);
			Add("deviceid", data.Xk);
			Add("accepted", data.XK);
		}

		private void Add(string key, string value)
		{
			if (value != null) {
				A(key, value);
			}
		}
	}
}
