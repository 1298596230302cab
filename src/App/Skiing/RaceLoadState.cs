/*
 * Prepares the shared RaceState on enable (BuildRaceContext, then HandleLoaded(false)) and moves
 * on at once: to PostRaceState when a non-training race's time limit is exceeded, otherwise to
 * RaceRacingState.
 */
namespace App.Skiing {
    using App.Menus;

    public class RaceLoadState : State
    {
        private void ContinueToRace()
        {
            RaceState race = State.GetState<RaceState>();
            // Training runs always go on to racing, whatever the time limit.
            if ((((App.Menus.RaceState)race).GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING) && !race.IsTimeLimitExceeded())
            {
                this.ChangeState<PostRaceState>();
            }
            else
            {
                race.GetTrackName();
                this.ChangeState<RaceRacingState>();
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            RaceState race = State.GetState<RaceState>();
            race.BuildRaceContext();
            race.HandleLoaded(false);
            this.ContinueToRace();
        }
    }
}
