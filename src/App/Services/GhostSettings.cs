using System.Collections.Generic;
using AdLoading;
using Magic.Game.Common.User;

namespace App.Services
{
	// ghost: the replay of a ranked player to race against (the next better, the best, a rank, a nick or a time)
	// and that player's ranking row.
	public class GhostSettings : NetworkCommand
	{
		public enum GhostModes
		{
			NEXT,
			BEST,
			RANK,
			NAME,
			TIME,
			NOT_SYNCED
		}

		public string GhostData;
		public List<VehicleSettingsGroup.ParticipantEntry> Entries = new List<VehicleSettingsGroup.ParticipantEntry>();

		public GhostSettings(State owner, GhostModes mode, string param, int trackId, int weather, GameMode raceClass) : base(owner, "ghost")
		{
			// Sent by enum name, for example "NEXT", so renaming a member changes what the server
			// receives.
			A("mode", mode.ToString());
			A("param", param);
			A("trackid", trackId);
			A("weatherid", weather);
			A("raceclass", (int)raceClass);
		}

		/// <summary>
		/// Same request for a tournament; the private flag is sent as 1 or 0.
		/// </summary>
		public GhostSettings(State owner, GhostModes mode, string param, int tournamentId, bool isPrivate) : base(owner, "ghost")
		{
			A("mode", mode.ToString());
			A("param", param);
			A("tournamentid", tournamentId);
			A("private", isPrivate ? 1 : 0);
		}

		public override bool Execute()
		{
			if (HasError()) {
				return false;
			}
			string entries;
			GetField(0, out GhostData);
			GetField(1, out entries);
			// A missing field is parsed as an empty list.
			Entries = VehicleSettingsGroup.ParticipantEntry.ReadList(entries ?? string.Empty);
			// Fails only when ReadList returns null.
			return Entries != null;
		}
	}
}
