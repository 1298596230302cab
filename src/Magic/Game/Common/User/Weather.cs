namespace Magic.Game.Common.User
{
	// A track's weather; the number is the weather id of the user config, the track calendar and the server.
	public enum Weather
	{
		DEFAULT = 0,
		ICE = 2,
		SUN = 3,
		SNOW = 4
	}
}
