using AdLoading;

namespace Client
{
	// playerlocation: uploads the player's location (flag).
	public class PlayerLocationCommand : NetworkCommand
	{
		public PlayerLocationCommand(int location) : base(null, "playerlocation")
		{
			A("location", location);
		}
	}
}
