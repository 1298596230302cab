/*
 * Requests the unchecked results, keyed either by track, weather and race class or by tournament
 * id, each with max, position, mode and sort. Execute turns every answer row into a
 * CheckedGameRecord in Games.
 */
using System.Collections.Generic;
using AdLoading;
using Magic.Game.Common.User;

namespace Client
{
	// getuncheckedgames: the results of a competition not checked yet, from a position on, at most max of them.
	public class GetUncheckedGamesCommand : NetworkCommand
	{
		/// <summary>
		/// Filled by Execute. Rows are appended and never cleared, so a second Execute adds to the
		/// earlier records.
		/// </summary>
		public List<CheckedGameRecord> Games = new List<CheckedGameRecord>();

		public GetUncheckedGamesCommand(State owner, int trackId, int weather, int max, int position, int mode, int sort, GameMode raceClass) : base(owner, "getuncheckedgames")
		{
			A("trackid", trackId);
			A("weatherid", weather);
			A("raceclass", (int)raceClass);
			A("max", max);
			A("position", position);
			A("mode", mode);
			A("sort", sort);
		}

		public GetUncheckedGamesCommand(State owner, int tournamentId, int max, int position, int mode, int sort) : base(owner, "getuncheckedgames")
		{
			A("tournamentid", tournamentId);
			A("max", max);
			A("position", position);
			A("mode", mode);
			A("sort", sort);
		}

		public override bool Execute()
		{
			// Each row is read in this order: three integers (game id, position, final time), then
			// two tokens (nick, replay data). IsValid stays false. The result is that of ReadRows
			// starting at row 0.
			return ReadRows(0, values => Games.Add(new CheckedGameRecord {
				GameId = values.ReadInt(),
				Position = values.ReadInt(),
				FinalTime = values.ReadInt(),
				Nick = values.ReadToken(),
				ReplayData = values.ReadToken()
			}));
		}
	}
}
