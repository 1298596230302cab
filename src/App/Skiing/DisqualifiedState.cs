/*
 * Runs the screen shown when the player is disqualified. On enable it shows the banner ad, loads
 * the layout, wires the five buttons and picks the reason text. Once GameLog.g() passes its value
 * at enable plus 2, UpdateMenu records the finish tick and pauses the race. After
 * UpdateMenuAnimators has run, UpdateMenu also moves the content down by the banner height, once
 * the ad manager reports a positive height. Restart, replay and back leave through
 * InvokeAfterClose, and settings and controls open a sub-state after MenuAnimator.ShowThen.
 * OnDisable2 unpauses the race and hides the ad.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using App.Menu;
using App.Menus;
using AppCore;
using Audio;

namespace App.Skiing
{
    public class DisqualifiedState : OnlineProfileSaver
    {
        public enum DisqualifiedReason
        {
            REASON_CRASH,
            REASON_TIMEOUT,
            REASON_FLAGMISSED
        };

        public Button ButtonBack;
        public Button ButtonControls;
        public Button ButtonReplay;
        public Button ButtonRestart;
        public Button ButtonSettings;

        /// <summary>
        /// Read only in OnEnable2, so changing it after the screen opens does not change the text.
        /// </summary>
        public DisqualifiedReason Reason;

        public Canvas CanvasContent;
        public Text TextReason;

        private AdMobPluginManager staticAdMobManager;

        /// <summary>
        /// Arms the one-time content shift in UpdateMenu. It is set by UpdateMenuAnimators and
        /// cleared after the shift or on disable.
        /// </summary>
        private bool bannerAdEnabled;
        private float enableTime;

        protected override void UpdateMenuAnimators()
        {
            base.UpdateMenuAnimators();
            this.bannerAdEnabled = true;
        }

        public override void OnDisable2()
        {
            base.OnDisable2();
            this.enableTime = 0.0f;
            // Undoes the pause that UpdateMenu applies, so the race is not left paused after this
            // screen closes.
            State.GetState<RaceState>().ApplyPause(false);
            State.GetState<AdMobPluginManager>().SetVisible(false);
            this.bannerAdEnabled = false;
        }

        public override void OnEnable2()
        {
            base.OnEnable2();

            staticAdMobManager = State.GetState<AdMobPluginManager>();
            staticAdMobManager.SetVisible(true);

            SetLayout(GuiReader.Read(this, "StateGameRaceDisqualified"));

            this.InitializeMenu();

            ButtonRestart.Clicked = new System.Action<Button>(this.OnRestartClicked);
            ButtonReplay.Clicked = new System.Action<Button>(this.OnReplayClicked);
            ButtonBack.Clicked = new System.Action<Button>(this.OnBackClicked);
            ButtonSettings.Clicked = new System.Action<Button>(this.OnSettingsClicked);
            ButtonControls.Clicked = new System.Action<Button>(this.OnControlsClicked);

            switch (this.Reason)
            {
                case DisqualifiedReason.REASON_CRASH:
                    // The text key is the TextReason key plus a suffix for the reason. Any other
                    // Reason value leaves the text unchanged.
                    TextReason.A(Localizer.B(TextReason.GetTextKey() + ".Crash"));
                    break;
                case DisqualifiedReason.REASON_FLAGMISSED:
                    TextReason.A(Localizer.B(TextReason.GetTextKey() + ".FlagMissed"));
                    break;
                case DisqualifiedReason.REASON_TIMEOUT:
                    TextReason.A(Localizer.B(TextReason.GetTextKey() + ".Timeout"));
                    break;
                default:
                    break;
            }

            var gameRaceUI = State.GetState<RaceState>();
            gameRaceUI.Physics.HideHud();
            // The race goes on until GameLog.g() passes this value, and only then does UpdateMenu
            // pause it.
            enableTime = GameLog.g() + 2f;
        }

        public override void UpdateMenu()
        {
            base.UpdateMenu();

            if(this.bannerAdEnabled &&
               staticAdMobManager != null && 
               staticAdMobManager.HasResult() &&
               GetLayout() != null &&
               staticAdMobManager.AdHeight > 0)
            {
                // Moves the content down by the banner height. Clearing the flag stops it from
                // moving again on later frames.
                CanvasContent.SetY(CanvasContent.GetRect().y + staticAdMobManager.AdHeight);
                this.bannerAdEnabled = false;
            }

            var gameRaceUI = State.GetState<RaceState>();

            // Once paused, this branch is skipped, so the finish tick and the pause are not
            // repeated while the race stays paused.
            if (!gameRaceUI.IsPaused())
            {
                if (GameLog.g() > enableTime)
                {
                    gameRaceUI.GetController().RecordFinishTick();
                    gameRaceUI.ApplyPause(true);
                }
            }
        }

        private void HandleBack()
        {
            // A true result means an options sub-state was open, and this restores the flag that
            // OpenOptions cleared. With none open, back goes to the race start menu after closing.
            if (CloseSubState())
            {
                CanvasContent.aAZ = true;
            }
            else
            {
                InvokeAfterClose(new System.Action(this.ReturnToMenu), true);
            }
        }

        private void OpenOptions(Button button)
        {
            CanvasContent.aAZ = false;

            // The clicked button is compared by reference. Any other button leaves no sub-state
            // open, although the flag above is already cleared.
            if (button == ButtonSettings)
            {
                SwitchSubState(State.GetState<GameOptionsState>());
            }
            else if (button == ButtonControls)
            {
                SwitchSubState(State.GetState<ControlsOptions>());
            }
        }

        private void LeaveState(bool replay)
        {
            if (replay)
            {
                var gameRaceContent = State.GetState<RaceState>();
                // The finish tick is recorded before the player's race is handed to
                // RaceLoadState2, which is then opened.
                gameRaceContent.GetController().RecordFinishTick();

                var countdown = State.GetState<RaceLoadState2>();
                countdown.LoadedRace = gameRaceContent.GetController().GetPlayerSkier().Race;

                ChangeState<RaceLoadState2>();
            }
            else
            {
                ChangeState<RaceStartMenu>();
            }
        }

        private void ReloadRace()
        {
            ChangeState<RaceLoadState>();
        }

        private void OnRestartClicked(Button button)
        {
            InvokeAfterClose(new System.Action(this.ReloadAfterClose), true);
        }

        private void OnReplayClicked(Button button)
        {
            InvokeAfterClose(new System.Action(this.ReplayAfterClose), true);
        }

        private void OnBackClicked(Button button)
        {
            this.HandleBack();
        }
        private void OnSettingsClicked(Button button)
        {
            // The delegate captures the button, so OpenOptions can still tell which one was
            // clicked once the animation ends.
            this.MenuAnimator.ShowThen(this, delegate
            {
                this.OpenOptions(button);
            });
        }

        private void OnControlsClicked(Button button)
        {
            this.MenuAnimator.ShowThen(this, delegate
            {
                this.OpenOptions(button);
            });
        }

        private void ReturnToMenu()
        {
            this.LeaveState(false);
        }

        private void ReloadAfterClose()
        {
            this.ReloadRace();
        }

        private void ReplayAfterClose()
        {
            this.LeaveState(true);
        }
    }
}
