/*
 * Requests friend rankings either for a track, weather and race class or for a tournament, sending
 * the friends' ids as one parenthesized comma list. The reply's first two fields hold delimited
 * lists of participant entries, which are parsed into PrimaryRankings and SecondaryRankings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Client
{
    public class UpdateFriendRankingRequest : AdLoading.NetworkCommand
    {
        /// <summary>
        /// Both lists start empty, so a failed reply leaves them empty or only partly filled.
        /// </summary>
        public List<App.Services.VehicleSettingsGroup.ParticipantEntry> PrimaryRankings = new List<App.Services.VehicleSettingsGroup.ParticipantEntry>();
        public List<App.Services.VehicleSettingsGroup.ParticipantEntry> SecondaryRankings = new List<App.Services.VehicleSettingsGroup.ParticipantEntry>();

        public UpdateFriendRankingRequest(int trackid, int weatherid, Magic.Game.Common.User.GameMode raceClass,
            IEnumerable<string> fbFriendIds) : base(null, "updatefriendranking")
        {
            A("trackid", trackid);
            A("weatherid", weatherid);
            A("raceclass", (int) raceClass);
            // E.g. ids a, b and c become (a,b,c), and no ids become (); TrimEnd removes the comma
            // the aggregate leaves after the last id.
            A("fbfriends",
                "(" + fbFriendIds.Aggregate("", (list, ffId) => (list + ffId + ",")).TrimEnd(',') + ")");
        }

        public UpdateFriendRankingRequest(int tournamentId, IEnumerable<string> fbFriendIds) : base(null, "updatefriendranking")
        {
            A("tournamentid", tournamentId);
            A("fbfriends",
                "(" + fbFriendIds.Aggregate("", (list, ffId) => (list + ffId + ",")).TrimEnd(',') + ")");
        }

        public override bool Execute()
        {
            // Parsing runs only for an error-free reply with more than two fields; fields 0 and 1
            // are then read as the two lists.
            if (!HasError() && GetFieldCount() > 2)
            {
                string primary;
                GetField(0, out primary);
                string secondary;
                GetField(1, out secondary);
                AppCore.DelimitedReader reader = new AppCore.DelimitedReader(ref primary);
                while (reader.HasMore())
                {
                    App.Services.VehicleSettingsGroup.ParticipantEntry entry = new App.Services.VehicleSettingsGroup.ParticipantEntry();
                    // One entry that fails to parse aborts with false, and entries already added
                    // stay in their lists.
                    if (!entry.Parse(reader.ReadToken()))
                    {
                        return false;
                    }
                    PrimaryRankings.Add(entry);
                }
                reader = new AppCore.DelimitedReader(ref secondary);
                while (reader.HasMore())
                {
                    App.Services.VehicleSettingsGroup.ParticipantEntry entry = new App.Services.VehicleSettingsGroup.ParticipantEntry();
                    if (!entry.Parse(reader.ReadToken()))
                    {
                        return false;
                    }
                    SecondaryRankings.Add(entry);
                }
                return true;
            }
            return false;
        }
    }
}
