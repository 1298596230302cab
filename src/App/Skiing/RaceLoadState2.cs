/*
 * Hands the chosen race to RaceState, then switches to racing. When resuming, it turns on ghost
 * mode and copies a nickname and final time into the first pending entry. OnDisable2 clears both
 * public inputs, so LoadedRace must be set again before each enable.
 */
namespace App.Skiing {
    #region Using Directives

    using System;

    using AppCore;

    using App.Services;

    using App.Menus;

    #endregion

    public class RaceLoadState2 : State {

        public bool ResumeLastRace;

        public App.Menu.RaceData LoadedRace;

        public override void OnDisable2()
        {
            base.OnDisable2();
            this.LoadedRace = null;
            this.ResumeLastRace = false;
        }

        public override void OnEnable2()
        {
            base.Start();
            RaceState gameData = State.GetState<RaceState>();
            // The race is serialized before it is handed over; the resulting string is later
            // passed to RequestTrack.
            string name = this.LoadedRace.Serialize();
            gameData.SetLoadedTrack(this.LoadedRace);
            gameData.HandleLoaded(true);
            RaceRacingState state = State.GetState<RaceRacingState>();
            state.isGhostRace = this.ResumeLastRace;
            // Ghost mode is set from ResumeLastRace alone, but the result copy also needs at least
            // one pending entry, and only the first entry is updated.
            if (this.ResumeLastRace && gameData.PendingEntries != null && gameData.PendingEntries.Count > 0) {
                gameData.RequestTrack(name);
                gameData.GetTrackName();
                // The values come from PendingTrack, not from LoadedRace.
                this.ApplyRaceResult(gameData.PendingEntries[0], gameData.PendingTrack);
            }
            this.ChangeState<RaceRacingState>();
        }

        private void ApplyRaceResult(VehicleSettingsGroup.ParticipantEntry entry, App.Menu.RaceData raceData)
        {
            // Either input being null leaves the entry unchanged.
            if (entry == null || raceData == null) {
                return;
            }
            entry.Wm = raceData.Player.Nickname;
            entry.Time = raceData.FinalTime;
        }
    }
}
