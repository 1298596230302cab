namespace Magic.Game.Common.User
{
	// The kind of a race; the number is what the user config keeps and the game server is sent.
	public enum RaceType
	{
		TRAINING = 0,
		QUALIFYING = 1,
		TOURNAMENT = 2,
		PRIVATETOURNAMENT = 3,
		TOURNAMENT_CLOSED = 4,
		FRIENDMATCH = 5,
		CASH = 6
	}
}
