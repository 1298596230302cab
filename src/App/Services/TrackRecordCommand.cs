using Magic.Game.Common.User;

namespace App.Services
{
	// The entry for the next race (PostRaceState), an EntryCommand.
	public class TrackRecordCommand : EntryCommand
	{
		/// <summary>
		/// Adds nothing of its own. Both constructors pass their arguments to EntryCommand
		/// unchanged.
		/// </summary>
		public TrackRecordCommand(State owner, int trackId, int weather, GameMode raceClass) : base(owner, trackId, weather, raceClass)
		{
		}

		public TrackRecordCommand(State owner, int tournamentId, bool isPrivate) : base(owner, tournamentId, isPrivate)
		{
		}
	}
}
