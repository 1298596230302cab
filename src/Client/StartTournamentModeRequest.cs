/*
 * Sends the starttournamentmode command for a track and race class and turns the positional reply
 * fields into a TournamentData. Fields 0 to 10 fill the tournament in a fixed order. The two
 * timestamps are converted from Unix milliseconds to local time.
 */
using System;
using Magic.Game.Common.User;

namespace Client
{
    //Requests a tournament match
    public class StartTournamentModeRequest : AdLoading.NetworkCommand
    {
        public TournamentData Tournament;

        public StartTournamentModeRequest(State stateOwner, int trackId, GameMode raceClass = GameMode.DEFAULT)
            : base(stateOwner, "starttournamentmode")
        {
            //setup request
            A("trackid", trackId);
            // The race class is sent as its integer value, with DEFAULT when the caller gives
            // none.
            A("raceclass", (int) raceClass);
        }

        public override bool Execute()
        {
            if(!HasError())
            {
                int tourneyState;
                long startTimestamp;
                long endTimestamp;
                TournamentData tourney = new TournamentData();

                this.GetField("0", out tourney.Name);
                this.GetField("1", out tourney.Id);
                this.GetField("2", out tourney.Description);
                // Field 3 is read into a local, and only whether it equals 1 is kept, as
                // IsOfficial.
                this.GetField("3", out tourneyState);
                this.GetField("4", out tourney.MaxPlayers);
                this.GetField("5", out tourney.Status);
                this.GetField("6", out tourney.Entries);
                this.GetField("7", out tourney.Points);
                this.GetField("8", out tourney.Prize);
                this.GetField("9", out startTimestamp);
                this.GetField("10", out endTimestamp);

                tourney.IsOfficial = tourneyState == 1;

                // The Unix epoch in UTC. Adding a millisecond timestamp and converting to local
                // time gives the start or end, e.g. 86400000 becomes one day after the epoch in
                // the device's time zone.
                var utcTime = new DateTime(year: 1970, month: 1, day: 1, hour: 0, minute: 0, second: 0, kind: DateTimeKind.Utc);

                tourney.StartTime = utcTime.AddMilliseconds(startTimestamp).ToLocalTime();
                tourney.EndTime = utcTime.AddMilliseconds(endTimestamp).ToLocalTime();

                // Assigned only after every field is read, so Tournament stays null when the reply
                // has an error.
                Tournament = tourney;

                return true;
            }
            return false;
        }

        public enum TournamentState
        {
            ISRUNNING = 0,
            NOTSTARTED = 1,
            ISOVER = 2
        }

        public class TournamentData
        {
            /// <summary>
            /// Execute never sets Note.
            /// </summary>
            public string Note;
            public DateTime EndTime;
            public int Prize;
            public bool IsOfficial;
            public string Status;
            public string Description;
            public int Id;
            public string Name;
            public DateTime StartTime;
            public int Entries;
            public int MaxPlayers;
            public int Points;
        }
    }
}
