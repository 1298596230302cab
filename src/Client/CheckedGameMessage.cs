/*
 * Builds the setcheckedgame request, keyed either by tournament id or by track, weather and race
 * class. Both forms then append the same game id, result, message and nick fields through Add.
 */
using AdLoading;
using Magic.Game.Common.User;

namespace Client
{
	// setcheckedgame: the validator's verdict on a result (2 valid, -1 rejected).
	public class CheckedGameMessage : NetworkCommand
	{
		public CheckedGameMessage(State owner, int tournamentId, int gameId, int result, string message, string nick) : base(owner, "setcheckedgame")
		{
			A("tournamentid", tournamentId);
			Add(gameId, result, message, nick);
		}

		public CheckedGameMessage(State owner, int trackId, int weather, int gameId, int result, string message, string nick, GameMode raceClass) : base(owner, "setcheckedgame")
		{
			A("trackid", trackId);
			A("weatherid", weather);
			// The race class goes out as the enum's integer value.
			A("raceclass", (int)raceClass);
			Add(gameId, result, message, nick);
		}

		/// <summary>
		/// Shared tail of both constructors, so the verdict fields always follow the key fields in
		/// the same order.
		/// </summary>
		private void Add(int gameId, int result, string message, string nick)
		{
			A("gameid", gameId);
			A("result", result);
			A("message", message);
			A("nick", nick);
		}
	}
}
