using AdLoading;

namespace Client
{
	// location: the player's location (flag) as the server keeps it.
	public class LocationCommand : NetworkCommand
	{
		public int Location;

		public LocationCommand() : base(null, "location")
		{
		}

		/// <summary>
		/// True only if the command has no error and field 0 could be read into Location.
		/// </summary>
		public override bool Execute()
		{
			return !HasError() && GetField(0, out Location);
		}
	}
}
