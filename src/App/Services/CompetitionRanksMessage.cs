/*
 * Reads the competitionranks reply into Ranks keyed by tournament id, a later row with the same id
 * replacing the earlier.
 */
using System.Collections.Generic;
using AdLoading;

namespace App.Services
{
	// competitionranks: the player's standing per tournament, ((id,qualified,best ms,rank),...).
	public class CompetitionRanksMessage : NetworkCommand
	{
		public Dictionary<int, CompetitionRank> Ranks = new Dictionary<int, CompetitionRank>();

		public CompetitionRanksMessage(State owner) : base(owner, "competitionranks")
		{
		}

		public override bool Execute()
		{
			// A missing first field makes this false, so CompleteReply sets WRONGARGUMENTS.
			return ReadRows(0, values => {
				CompetitionRank rank = new CompetitionRank();
				rank.Edition = values.ReadInt();
				rank.IsAvailable = values.ReadInt() == 1;
				rank.Time = values.ReadInt();
				rank.Position = values.ReadInt();
				Ranks[rank.Edition] = rank;
			});
		}
	}
}
