/*
 * Requests a ranking either for a track, weather and race class or for a tournament, and reads the
 * two ranking lists of the reply into OnlineRanks and OtherRanks. ParticipantEntry parses one row
 * and ReadList a whole list; GhostSettings reuses ReadList for its ghost player's row.
 */
using System;
using System.Collections.Generic;
using AdLoading;
using AppCore;
using Magic.Game.Common.User;

namespace App.Services
{
	// ranking: the online ranking of a qualification (track, weather, race class) or tournament, and the ranking
	// among the players of the same edition and location.
	public class VehicleSettingsGroup : NetworkCommand
	{
		public enum LocationMode
		{
			None,
			Available
		}

		// A row of a ranking: (position,nick,edition,location,time ms,percentage,social nick).
		public class ParticipantEntry
		{
			public int Position;
			public string Nickname;
			public string Edition;
			public int Location;
			public int Time;
			public float Percentage;
			public string SocialNick;

			/// <summary>
			/// BestTime and Wm are other names for Time and Nickname, reading and writing the same
			/// fields.
			/// </summary>
			public int BestTime
			{
				get { return Time; }
				set { Time = value; }
			}

			public string Wm
			{
				get { return Nickname; }
				set { Nickname = value; }
			}

			public bool Parse(string text)
			{
				DelimitedReader reader = new DelimitedReader(ref text);
				// Only FormatException marks a row as bad; any other exception from the reader
				// leaves Parse.
				try {
					Position = reader.ReadInt();
					Nickname = reader.ReadToken();
					Edition = reader.ReadToken();
					Location = reader.ReadInt();
					Time = reader.ReadInt();
					// The double is narrowed to float.
					Percentage = (float)reader.ReadDouble();
					SocialNick = reader.ReadToken();
				} catch (FormatException) {
					return false;
				}
				return true;
			}

			// a ranking list as the server sends it: ((entry),(entry),...)
			public static List<ParticipantEntry> ReadList(string text)
			{
				List<ParticipantEntry> list = new List<ParticipantEntry>();
				DelimitedReader reader = new DelimitedReader(ref text);
				while (reader.HasMore()) {
					ParticipantEntry entry = new ParticipantEntry();
					// One unreadable row makes the whole list null, not a shorter list.
					if (!entry.Parse(reader.ReadToken())) {
						return null;
					}
					list.Add(entry);
				}
				return list;
			}
		}

		public List<ParticipantEntry> OnlineRanks;
		public List<ParticipantEntry> OtherRanks;

		public VehicleSettingsGroup(State owner, int trackId, int weather, int count, GameMode raceClass, LocationMode locationMode) : base(owner, "ranking")
		{
			A("trackid", trackId);
			A("weatherid", weather);
			A("raceclass", (int)raceClass);
			A("count", count);
			// The mode goes as its number: None 0, Available 1.
			A("locationmode", (int)locationMode);
		}

		public VehicleSettingsGroup(State owner, int tournamentId, int count, LocationMode locationMode) : base(owner, "ranking")
		{
			A("tournamentid", tournamentId);
			A("count", count);
			A("locationmode", (int)locationMode);
		}

		public override bool Execute()
		{
			if (HasError()) {
				return false;
			}
			string online, other;
			GetField(0, out online);
			GetField(1, out other);
			// A missing field is read as empty text; if either list comes back null, Execute fails
			// and CompleteReply sets WRONGARGUMENTS.
			OnlineRanks = ParticipantEntry.ReadList(online ?? string.Empty);
			OtherRanks = ParticipantEntry.ReadList(other ?? string.Empty);
			return OnlineRanks != null && OtherRanks != null;
		}
	}
}
