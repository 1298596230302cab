using AdLoading;

namespace Client
{
	// profiledata: uploads one part of the profile (its xml).
	public class ProfileDataCommand : NetworkCommand
	{
		public ProfileDataCommand(Property property, string data) : base(null, "profiledata")
		{
			A("property", property.ToString().ToLower());
			A("data", data);
		}
	}
}
