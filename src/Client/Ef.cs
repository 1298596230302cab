using System.Collections.Generic;
using AdLoading;
using AppCore;
using Magic.Game.Common.User;

namespace Client
{
	// getuncheckedgames: the results of a competition not checked yet, from a position on, at most max of them.
	public class Ef : NetworkCommand
	{
		public List<CheckedGameRecord> XA = new List<CheckedGameRecord>();

		public Ef(State owner, int trackId, int weather, int max, int position, int mode, int sort, GameMode raceClass) : base(owner, "getuncheckedgames")
		{
			A("trackid", trackId);
			A("weatherid", weather);
			A("raceclass", (int)raceClass);
			A("max", max);
			A("position", position);
			A("mode", mode);
			A("sort", sort);
		}

		public Ef(State owner, int tournamentId, int max, int position, int mode, int sort) : base(owner, "getuncheckedgames")
		{
			A("tournamentid", tournamentId);
			A("max", max);
			A("position", position);
			A("mode", mode);
			A("sort", sort);
		}

		public override bool Execute()
		{
			string list;
			if (E() || !A(0, out list)) {
				return false;
			}
			DelimitedReader reader = new DelimitedReader(ref list);
			while (reader.HasMore()) {
				string token = reader.ReadToken();
				DelimitedReader values = new DelimitedReader(ref token);
				CheckedGameRecord game = new CheckedGameRecord();
				game.Xc = values.ReadInt();
				game.Xd = values.ReadInt();
				game.XB = values.ReadInt();
				game.Xa = values.ReadToken();
				game.XD = values.ReadToken();
				XA.Add(game);
			}
			return true;
		}
	}
}
