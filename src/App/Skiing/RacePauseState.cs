/*
 * Pause menu shown over a running race or replay. On enable it pauses the shared RaceState, loads
 * its layout, wires the buttons, adds the RaceOverlay just before itself in the parent and shows
 * an ad. Options screens open as sub states that hide the overlay content and the ad until they
 * close. Each exit runs after the menu closes (InvokeAfterClose): resume hands over to
 * RaceResumeState with the race still paused, while restart, replay and exit switch the parent
 * state. UpdateMenu keeps the ad in step with adVisible every frame.
 */
namespace App.Skiing {
    using System;
    using App.Menu;
    using Client;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    public class RacePauseState : OnlineProfileSaver
    {
        public Button ButtonBack;
        public Button ButtonControls;
        public Button ButtonReplay;
        public Button ButtonRestart;
        public Button ButtonSettings;
        /// <summary>
        /// Fetched in OnEnable2 and set to null in OnDisable2, so it is only usable while the menu
        /// is open.
        /// </summary>
        private AdMobPluginManager adManager;
        /// <summary>
        /// Set only by BeginResume; OnDisable2 passes it to ApplyPause, so a resume leaves the race
        /// paused for RaceResumeState's countdown and any other exit unpauses it.
        /// </summary>
        private bool isResuming;
        /// <summary>
        /// Wanted ad visibility: true while the bare pause menu shows, false while a sub state
        /// covers it.
        /// </summary>
        private bool adVisible;

        public void BeginResume()
        {
            // The overlay added in OnEnable2 is removed and any options screen closed before the
            // switch to RaceResumeState runs.
            this.GetParent().RemoveChild(State.GetState<RaceOverlay>());
            this.CloseSubState();
            this.isResuming = true;
            this.InvokeAfterClose(new Action(this.ShowResume), true);
        }

        private void OpenOptions(Button button)
        {
            // Hides the overlay content under the options screen; ExitToMenu and HandleBackKey
            // show it again when the sub state closes.
            State.GetState<RaceOverlay>().SetContentVisible(false);
            if (button == this.ButtonSettings)
            {
                this.SwitchSubState(State.GetState<GameOptionsState>());
            }
            else if (button == this.ButtonControls)
            {
                this.SwitchSubState(State.GetState<ControlsOptions>());
            }
        }

        private void ExitToMenu()
        {
            // Back first closes an open options sub state and restores the overlay; only with none
            // open does it leave for the start menu.
            if (this.CloseSubState())
            {
                State.GetState<RaceOverlay>().SetContentVisible(true);
            }
            else
            {
                this.DismissHintForControl(this.ButtonBack);
                this.InvokeAfterClose(new Action(this.ExitAfterClose), true);
            }
        }

        private void StartReplay()
        {
            // Replay, restart and return to the start menu each do nothing when the parent is not
            // a State.
            if (this.GetParent() is State)
            {
                RaceState race = State.GetState<RaceState>();
                // The finish tick is recorded and the skier's race data handed to RaceLoadState2
                // before the parent switches, so the replay loader has the run to play.
                race.GetController().RecordFinishTick();
                RaceLoadState2 loadState = State.GetState<RaceLoadState2>();
                loadState.LoadedRace = race.GetController().GetSkier().Race;
                State parent = this.GetParent() as State;
                parent.ChangeState<RaceLoadState2>();
            }
        }

        private void OnBackClicked(Button button)
        {
            this.ExitToMenu();
        }

        private void RestartRace()
        {
            if (this.GetParent() is State)
            {
                this.DismissHintForControl(this.ButtonRestart);
                State parent = this.GetParent() as State;
                parent.ChangeState<RaceLoadState>();
            }
        }

        private void OnSettingsClicked(Button button)
        {
            // The clicked button is captured so OpenOptions can tell Settings from Controls once
            // the animation finishes.
            this.MenuAnimator.ShowThen(this, () => this.OpenOptions(button));
        }

        private void OnControlsClicked(Button button)
        {
            this.MenuAnimator.ShowThen(this, () => this.OpenOptions(button));
        }

        private void ReturnToStartMenu()
        {
            if (this.GetParent() is State)
            {
                State parent = this.GetParent() as State;
                parent.ChangeState<RaceStartMenu>();
            }
        }

        public override void HandleBackKey(ref bool handled)
        {
            // The key is always consumed; with no sub state open it resumes the race rather than
            // leaving it.
            handled = true;
            if (this.CloseSubState())
            {
                State.GetState<RaceOverlay>().SetContentVisible(true);
            }
            else
            {
                this.BeginResume();
            }
        }

        protected override void SwitchSubState(State state)
        {
            base.SwitchSubState(state);
            // Opening a sub state hides the ad; CloseSubState turns it back on only when a sub
            // state was actually closed.
            this.adVisible = false;
        }

        private void OnRestartClicked(Button button)
        {
            this.InvokeAfterClose(new Action(this.RestartAfterClose), true);
        }

        private void OnReplayClicked(Button button)
        {
            this.InvokeAfterClose(new Action(this.ReplayAfterClose), true);
        }

        private void ShowResume()
        {
            this.ChangeState<RaceResumeState>();
        }

        private void ExitAfterClose()
        {
            this.ReturnToStartMenu();
        }

        private void RestartAfterClose()
        {
            this.RestartRace();
        }

        private void ReplayAfterClose()
        {
            this.StartReplay();
        }

        protected override bool CloseSubState()
        {
            if (base.CloseSubState())
            {
                this.adVisible = true;
                return true;
            }
            return false;
        }

        public override void UpdateMenu()
        {
            base.UpdateMenu();
            // SetVisible is called only on a mismatch, so an unchanged state costs one query per
            // frame.
            if (this.adManager.IsAdVisible() != this.adVisible)
            {
                this.adManager.SetVisible(this.adVisible);
            }
        }

        public override void OnDisable2()
        {
            base.OnDisable2();
            // Must run before adManager is cleared; isResuming decides whether the race stays
            // paused.
            State.GetState<RaceState>().ApplyPause(this.isResuming);
            this.adVisible = false;
            this.adManager.SetVisible(false);
            this.adManager = null;
        }

        public override void OnEnable2()
        {
            // Reset before the base enable so an earlier resume does not carry over.
            this.isResuming = false;
            base.OnEnable2();
            base.SetLayout(GuiReader.Load(this, "StateGameRacePaused"));
            this.InitializeMenu();
            RaceState race = State.GetState<RaceState>();
            race.ApplyPause(true);
            // Handlers are assigned, not added, so opening the menu again does not stack them.
            this.ButtonRestart.Clicked = new Action<Button>(this.OnRestartClicked);
            this.ButtonBack.Clicked = new Action<Button>(this.OnBackClicked);
            this.ButtonReplay.Clicked = new Action<Button>(this.OnReplayClicked);
            this.ButtonSettings.Clicked = new Action<Button>(this.OnSettingsClicked);
            this.ButtonControls.Clicked = new Action<Button>(this.OnControlsClicked);
            // Controls can't be changed during a replay, and replay needs a running controller.
            this.ButtonControls.SetEnabled(!race.IsLoaded());
            this.ButtonReplay.SetEnabled(race.GetController().IsRunning());
            // Puts the race overlay just before this menu in the parent; BeginResume removes it
            // again.
            this.GetParent().AddChildBefore(State.GetState<RaceOverlay>(), this);
            this.adManager = State.GetState<AdMobPluginManager>();
            this.adVisible = true;
            this.adManager.SetVisible(true);
        }
    }
}
