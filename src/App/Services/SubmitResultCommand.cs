/*
 * Sends the credit, replay data and time of a finished race. On an answer without an error code,
 * it reads five reply fields by position: a bonus code, a list of bonus messages, a best time
 * message, and lists of competition and rank ids.
 */
using System.Collections.Generic;
using AdLoading;
using AppCore;

namespace App.Services
{
	// submitresult: a finished online race (entry, replay, time); the answer brings bonus texts, the best time message,
	// the competitions it counts for and the player's new rank.
	public class SubmitResultCommand : NetworkCommand
	{
		public struct ResultPayload
		{
			public int Credit;
			public string Data;
			public int Time;
		}

		public string BonusCode;
		public List<string> BonusMessages = new List<string>();
		public string BestTimeMessage;
		public List<int> CompetitionIds = new List<int>();
		public List<int> RankIds = new List<int>();

		public SubmitResultCommand(State owner, ResultPayload payload) : base(owner, "submitresult")
		{
			A("credit", payload.Credit);
			A("data", payload.Data);
			A("time", payload.Time);
		}

		public override bool Execute()
		{
			if (HasError()) {
				return false;
			}
			string messages, competitions, ranks;
			// Indexes count the reply fields after commandname and errorcode; a missing one leaves
			// its out value null.
			GetField(0, out BonusCode);
			GetField(1, out messages);
			GetField(2, out BestTimeMessage);
			GetField(3, out competitions);
			GetField(4, out ranks);
			// Each token becomes one message, in the server's order.
			DelimitedReader reader = new DelimitedReader(ref messages);
			while (reader.HasMore()) {
				BonusMessages.Add(reader.ReadToken());
			}
			reader = new DelimitedReader(ref competitions);
			while (reader.HasMore()) {
				CompetitionIds.Add(reader.ReadInt());
			}
			reader = new DelimitedReader(ref ranks);
			while (reader.HasMore()) {
				RankIds.Add(reader.ReadInt());
			}
			return true;
		}
	}
}
