namespace Client
{
	// What the registration form sends: nick, password, email, name, birth date, address, gender, location, edition,
	// language, device and the accepted terms. Fields left null are not sent.
	public class RegisterData
	{
		public string Nick;
		public string Password;
		public string Email;
		public string FirstName;
		public string LastName;
		public string BirthDay;
		public string BirthMonth;
		public string BirthYear;
		/// <summary>
		/// Nullable so that "not given" can be told apart from 0. A given value is sent as its
		/// decimal string.
		/// </summary>
		public int? Country;
		public string Street;
		public string StreetNo;
		public string Place;
		public string Postcode;
		/// <summary>
		/// null means not given; true and false go out as "1" and "0".
		/// </summary>
		public bool? IsMale;
		public int? Location;
		public string Edition;
		public string Language;
		public string Device;
		public string DeviceId;
		public string Accepted;
	}
}
