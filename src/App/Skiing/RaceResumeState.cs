/*
 * Counts down three seconds before unpausing a race resumed from the pause menu: a repeating
 * callback updates the label, and a one-shot callback at 3 s calls ApplyPause(false) and closes.
 * Back returns to RacePauseState, and OnDisable2 clears the scheduler so a pending unpause does
 * not fire.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace App.Skiing
{
    public class RaceResumeState : State
    {
        public Magic.Gui.Unity.Controls.Button ButtonBack;
        public Magic.Gui.Unity.Controls.Canvas CanvasResume;
        public Label LabelResumeCountdown;
        private const int CountdownSeconds = 3;

        private void OnBackClicked(Magic.Gui.Unity.Controls.Button button)
        {
            ChangeState<RacePauseState>();
        }

        private void UpdateCountdown(int step)
        {
            // Shows 3 minus the step index, so step 1 gives 2.
            LabelResumeCountdown.SetText((3 - step).ToString());
        }

        private void FinishResume()
        {
            State.GetState<RaceState>().ApplyPause(false);
            Close();
        }

        public override void HandleBackKey(ref bool handled)
        {
            handled = true;
            ChangeState<RacePauseState>();
        }

        public override void OnDisable2()
        {
            Scheduler.ClearAll();
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            SetLayout(GuiReader.Load(this, "StateGameRaceResume"));
            ButtonBack.Clicked = OnBackClicked;
            Scheduler.ScheduleSeconds(FinishResume, 3.0);
            Scheduler.ScheduleRepeating(new App.Ipc.Scheduler.IndexedCallback(UpdateCountdown), 0.0, 1.0, 3);
        }
    }
}
