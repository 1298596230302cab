using System.Collections.Generic;
using AdLoading;
using AppCore;

namespace App.Services
{
	// competitionranks: the player's standing per tournament, ((id,qualified,best ms,rank),...).
	public class CompetitionRanksMessage : NetworkCommand
	{
		public Dictionary<int, CompetitionRank> wp = new Dictionary<int, CompetitionRank>();

		public CompetitionRanksMessage(State owner) : base(owner, "competitionranks")
		{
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
				CompetitionRank rank = new CompetitionRank();
				rank.Edition = values.ReadInt();
				rank.IsAvailable = values.ReadInt() == 1;
				rank.Time = values.ReadInt();
				rank.Position = values.ReadInt();
				wp[rank.Edition] = rank;
			}
			return true;
		}
	}
}
