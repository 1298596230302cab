/*
 * Builds the register request from a RegisterData and sends only the fields that are set. Nullable
 * numbers and the gender are turned into text first.
 */
using AdLoading;

namespace Client
{
	// register: without a session it creates the account, with one it updates the player's own account.
	public class RegisterCommand : NetworkCommand
	{
		public RegisterCommand(State owner, RegisterData data) : base(owner, "register")
		{
			Add("nick", data.Nick);
			Add("password", data.Password);
			Add("email", data.Email);
			Add("firstname", data.FirstName);
			Add("lastname", data.LastName);
			Add("birthday", data.BirthDay);
			Add("birthmonth", data.BirthMonth);
			Add("birthyear", data.BirthYear);
			// Country and location go out as decimal text, so 49 becomes "49". With no value they
			// become null and are left out.
			Add("country", data.Country.HasValue ? data.Country.Value.ToString() : null);
			Add("street", data.Street);
			Add("streetno", data.StreetNo);
			Add("place", data.Place);
			Add("postcode", data.Postcode);
			// Gender is "1" for male and "0" otherwise. It is left out when unknown.
			Add("male", data.IsMale.HasValue ? (data.IsMale.Value ? "1" : "0") : null);
			Add("location", data.Location.HasValue ? data.Location.Value.ToString() : null);
			Add("edition", data.Edition);
			Add("language", data.Language);
			Add("device", data.Device);
			Add("deviceid", data.DeviceId);
			Add("accepted", data.Accepted);
		}

		/// <summary>
		/// Null values are skipped, so unset fields never appear in the request. An empty string is
		/// still sent.
		/// </summary>
		private void Add(string key, string value)
		{
			if (value != null) {
				A(key, value);
			}
		}
	}
}
