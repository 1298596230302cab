namespace Magic.Game.Common.User
{
	// The race class: the normal race or the rowdy mini mode; the number is the server's race class.
	public enum GameMode
	{
		DEFAULT = 0,
		MINIMODE_ROWDY = 1
	}
}
