using AdLoading;
using Magic.Game.Common.User;

namespace App.Services
{
	// entry: the entry (credit) for one online race of a qualification or tournament, and how many seconds it stays valid.
	public class EntryCommand : NetworkCommand
	{
		public int EntryId;
		public float TimeLimit;

		public EntryCommand(State owner, int trackId, int weather, GameMode raceClass) : base(owner, "entry")
		{
			A("trackid", trackId);
			A("weatherid", weather);
			A("raceclass", (int)raceClass);
		}

		public EntryCommand(State owner, int tournamentId, bool isPrivate) : base(owner, "entry")
		{
			A("tournamentid", tournamentId);
			// Sent as 1 or 0.
			A("private", isPrivate ? 1 : 0);
		}

		public override bool Execute()
		{
			int seconds;
			// Field 0 is the entry id and field 1 the seconds; if either is missing the command
			// fails.
			if (HasError() || !GetField(0, out EntryId) || !GetField(1, out seconds)) {
				return false;
			}
			// Whole seconds, widened to float.
			TimeLimit = seconds;
			return true;
		}
	}
}
