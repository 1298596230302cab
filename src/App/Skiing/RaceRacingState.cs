/*
 * Runs a live race or a replay of a loaded one, ticking once per frame through UpdateMenu.
 * OnEnable2 takes the shared RaceState, its skier, the user config and the ghost record, sets the
 * time limit and the HUD, and for live races shows a control hint; the race starts on the first
 * key press in a live race, or at once in a replay. Each frame then drains the skier's event queue
 * into checkpoint, split, missed-flag and crash handlers, refreshes the HUD timers, and follows
 * the skier's status to set the camera and, after finishing, move on to results. The pause menu is
 * a child node whose closing gives input back, and OnDisable2 reports the run to the tracker and
 * clears the per-race fields.
 */
namespace App.Skiing {
    using System.Collections.Generic;
    using System.Linq;
    using App.Menu;
    using App.Services;
    using AppCore;
    using b;
    using Audio;
    using Client;
    using Magic.Gui.Unity.Reader;
    using UnityEngine;

    public class RaceRacingState : State
    {
        /// <summary>
        /// Seconds a checkpoint split stays on the HUD; HandleCheckpoint sets
        /// checkpointMessageTimer to this value as a literal.
        /// </summary>
        protected const float CheckpointMessageTime = 3f;
        /// <summary>
        /// Seconds the frozen distance from a split stays under the speed readout.
        /// </summary>
        protected const float SplitMarkerTime = 2.5f;
        protected const float ShortDelay = 0.5f;
        protected const float StartCountdownTime = 3f;
        /// <summary>
        /// When true, OnEnable2 takes no ghost record, so no ghost line is shown; OnDisable2 resets
        /// it.
        /// </summary>
        public bool isGhostRace;
        private XmlGameUserConfig userConfig;
        protected GameObject sceneRoot;
        protected float checkpointMessageTimer;
        /// <summary>
        /// Time.deltaTime for the current frame, or 0 while paused, so every HUD countdown freezes
        /// during a pause.
        /// </summary>
        private float frameTime;
        protected SkierController skier;
        private string playerName;
        protected RaceRules raceRules;
        protected RaceData ghostRecord;
        private string ghostName;
        protected float checkpointFlashTime;
        protected RaceState raceSession;
        /// <summary>
        /// Status from the previous frame; lets UpdateMenu restore the chosen camera only on the
        /// change from CRASHING to RACING.
        /// </summary>
        private SkierBase.SkierStatus lastStatus;
        /// <summary>
        /// Index into replaySpeeds; OnEnable2 sets 1 (1x) for replays and ChangeReplaySpeed keeps
        /// it in range.
        /// </summary>
        private int replaySpeedIndex;
        protected float startCountdown;
        /// <summary>
        /// Absolute deadline on the GameLog.GetTime clock, computed in OnEnable2.
        /// </summary>
        private float timeLimit;
        /// <summary>
        /// Seconds spent in FINISHED before the results switch; reset to 1 on disable.
        /// </summary>
        protected float finishDelay = 1f;
        private string nameSpacing = "     ";
        /// <summary>
        /// Metres shown under the speed; -1 hides the line until a split event sets it.
        /// </summary>
        private int distanceMarker = -1;
        private string timeSpacing = "          ";
        private List<float> replaySpeeds = new List<float> { 0.5f, 1f, 2f, 4f };

        public override void HandleBackKey(ref bool handled)
        {
            // The back key is always consumed, so it never leaves the race directly; it opens the
            // pause menu only when the race is not already paused.
            handled = true;
            if (!this.raceSession.IsPaused())
            {
                this.OpenPauseMenu();
            }
        }

        protected void HandleCheckpoint(RaceEvent raceEvent)
        {
            if (this.raceSession.Physics.IsVisible)
            {
                // An enabled event puts the HUD in PRE_CHECKPOINT and, with a ghost, shows the
                // ghost's time at that checkpoint; otherwise the player's own time for it is shown
                // and compared with the ghost.
                if (raceEvent.Enabled)
                {
                    this.raceSession.Physics.ChangeState(RaceHud.HudState.PRE_CHECKPOINT, this.ghostRecord != null, true);
                    // The bound on Id keeps a ghost recorded with fewer checkpoints from indexing
                    // past its list.
                    if ((this.ghostRecord != null) && (raceEvent.Id < this.ghostRecord.CheckpointTimes.Count))
                    {
                        int ghostTime = this.ghostRecord.CheckpointTimes[raceEvent.Id];
                        this.raceSession.Physics.GhostText.text = this.ghostName + ":" + this.nameSpacing + RaceState.SetTrackId(ghostTime);
                    }
                }
                else
                {
                    string text = RaceState.SetTrackId(raceEvent.Count);
                    this.raceSession.Physics.PlayerText.text = this.playerName + ":" + this.nameSpacing + text;
                    // Holds the split on screen for 3 s; UpdateTimerDisplay leaves the player text
                    // alone until this runs out.
                    this.checkpointMessageTimer = 3f;
                    if ((this.ghostRecord != null) && (raceEvent.Id < this.ghostRecord.CheckpointTimes.Count))
                    {
                        GUIText ghostText = this.raceSession.Physics.GhostText;
                        if (ghostText)
                        {
                            ghostText.text = string.Empty;
                            int time = this.ghostRecord.CheckpointTimes[raceEvent.Id];
                            // Positive when behind the ghost: player 61200 against ghost 60000
                            // gives 1200, and difference >= 0 becomes the last ChangeState
                            // argument.
                            int difference = raceEvent.Count - time;
                            ghostText.text = ghostText.text + RaceState.SetCheckpoint(difference);
                            this.raceSession.Physics.ChangeState(RaceHud.HudState.CHECKPOINT, true, difference >= 0);
                        }
                    }
                }
            }
        }

        protected void HandleRaceEvent(MissedFlagEvent raceEvent)
        {
            this.raceRules.DisqualifyOnMissedFlag(raceEvent);
        }

        protected void HandleSplit(StatusEvent split)
        {
            if (this.raceSession.Physics.IsVisible)
            {
                if (split.Enabled)
                {
                    // An enabled split stores the truncated Duration and zeroes the flash time, so
                    // UpdateDistanceMarker then refreshes the marker from the skier each frame; a
                    // disabled one starts the 2.5 s hold of the last value.
                    this.distanceMarker = (int) split.Duration;
                    this.checkpointFlashTime = 0f;
                }
                else
                {
                    this.checkpointFlashTime = SplitMarkerTime;
                }
            }
        }

        public void Disqualify(DisqualifiedState.DisqualifiedReason reason)
        {
            State parent;
            // Nothing happens unless the parent is a State; the reason is set on the shared
            // DisqualifiedState before the switch so that state can read it.
            if ((parent = this.GetParent() as State) != null)
            {
                State.GetState<DisqualifiedState>().Reason = reason;
                base.ChangeState<DisqualifiedState>();
            }
        }

        private bool MatchesCurrentRace(XmlGameUserConfig.GhostDataPair pair)
        {
            // A saved training ghost matches only when track name, weather and game mode all equal
            // the current race.
            return (((pair.Track == ((App.Menus.RaceState)this.raceSession).GetTrackName()) && (pair.Weather == this.raceSession.GetWeather())) && (pair.GameMode == ((App.Menus.RaceState)this.raceSession).GetGameMode()));
        }

        public void UpdateHud()
        {
            int playerTime = 0;
            int ghostTime = 0;
            // Training shows the skier's final time on the player line, or the ghost's final time
            // when that is positive; a replay shows the skier's final time; online, entries 0 and
            // 1 give ghost and player best times, and both stay 0 with fewer than two entries.
            if (((App.Menus.RaceState)this.raceSession).GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING)
            {
                playerTime = this.skier.Race.FinalTime;
                if (this.ghostRecord != null)
                {
                    ghostTime = this.ghostRecord.FinalTime;
                }
                if (ghostTime > 0)
                {
                    playerTime = ghostTime;
                }
            }
            else if (this.raceSession.IsLoaded())
            {
                playerTime = this.skier.Race.FinalTime;
            }
            else if ((this.raceSession.PendingEntries != null) && (this.raceSession.PendingEntries.Count >= 2))
            {
                ghostTime = this.raceSession.PendingEntries[0].BestTime;
                playerTime = this.raceSession.PendingEntries[1].BestTime;
            }
            this.raceSession.Physics.ChangeState(RaceHud.HudState.BEFORE_STARTING, this.ghostRecord != null, true);
            this.raceSession.Physics.PlayerText.text = this.playerName + ":" + this.nameSpacing + RaceState.SetTrackId(playerTime);
            if (this.ghostRecord != null)
            {
                this.raceSession.Physics.GhostText.text = this.ghostName + ":" + this.nameSpacing + RaceState.SetTrackId(ghostTime);
            }
        }

        protected virtual void GoToResultsState()
        {
            // The ghost record is handed on as the best result before either switch.
            State.GetState<RaceResultsPage>().BestResult = this.ghostRecord;
            // Live online races go through RaceResultsState, which uploads the run; training and
            // replays open the results page directly.
            if ((((App.Menus.RaceState)this.raceSession).GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING) && !this.raceSession.IsLoaded())
            {
                base.ChangeState<RaceResultsState>();
            }
            else
            {
                base.ChangeState<RaceResultsPage>();
            }
        }

        protected void TriggerVibration()
        {
            // Vibration depends on the user setting, but the crash is passed to the race rules
            // either way.
            if (this.userConfig.Vibration)
            {
                TextureLoader.Vibrate();
            }
            this.raceRules.DisqualifyOnCrash();
        }

        public void StartRace()
        {
            // The hint flag is cleared only for live races, on the first start.
            if (!this.raceSession.IsLoaded())
            {
                this.userConfig.ShowControlHint = false;
            }
            // Any open control hint is removed so it does not cover the start.
            if (this.FindChild(node => node is ControlHintState))
            {
                this.RemoveChild(State.GetState<ControlHintState>());
            }
            this.raceSession.Physics.ChangeState(RaceHud.HudState.STARTTAP, this.ghostRecord != null, true);
            this.raceSession.GetController().StartSkiers();
        }

        protected void ProcessRaceEvents()
        {
            // Events are consumed oldest first, each removed before its handler runs so no handler
            // sees it twice.
            SkierController activeSkier = this.raceSession.GetController().GetSkier();
            // The null check ends the loop once OnDisable2 has cleared raceSession.
            while ((activeSkier.SkierEvents.Count > 0) && (this.raceSession != null))
            {
                NullPhysics raceEvent = activeSkier.SkierEvents[0];
                activeSkier.SkierEvents.RemoveAt(0);
                // Event types not matched below are dropped.
                if (raceEvent is RaceEvent)
                {
                    this.HandleCheckpoint((RaceEvent) raceEvent);
                }
                else if (raceEvent is MissedFlagEvent)
                {
                    this.HandleRaceEvent((MissedFlagEvent) raceEvent);
                }
                else if (raceEvent is StatusEvent)
                {
                    this.HandleSplit((StatusEvent) raceEvent);
                }
                else if (raceEvent is EmptyEvent)
                {
                    this.TriggerVibration();
                }
            }
        }

        protected void UpdateRaceHud()
        {
            if (this.raceSession.Physics.IsVisible)
            {
                this.UpdateTimerDisplay();
                this.UpdateCountdown();
                // Order matters: UpdateSpeedDisplay rewrites the speed text and
                // UpdateDistanceMarker then appends the metre line to it.
                this.UpdateSpeedDisplay();
                this.UpdateDistanceMarker();
                this.UpdateTimeLimit();
            }
        }

        protected void UpdateCountdown()
        {
            // During the 3 s start countdown the ghost line keeps showing the ghost's final time.
            if ((this.ghostRecord != null) && (this.startCountdown > 0f))
            {
                this.raceSession.Physics.ChangeState(RaceHud.HudState.STARTING, true, true);
                int ghostTime = this.ghostRecord.FinalTime;
                GUIText ghostText = this.raceSession.Physics.GhostText;
                if (ghostText != null)
                {
                    ghostText.text = this.ghostName + ":" + this.nameSpacing + RaceState.SetTrackId(ghostTime);
                }
            }
            if (this.startCountdown > 0f)
            {
                // Counts down by frameTime, so it stops with the race; the HUD switches to RACING
                // once, when it reaches zero.
                this.startCountdown -= this.frameTime;
                if (this.startCountdown <= 0f)
                {
                    this.raceSession.Physics.ChangeState(RaceHud.HudState.RACING, true, true);
                }
            }
        }

        protected void UpdateDistanceMarker()
        {
            // With a marker set, a running flash shows the frozen value until it expires and hides
            // the marker; with no flash, the marker follows the skier's IsActive value each frame.
            if (this.raceSession.Physics.SpeedHud.active && (this.distanceMarker >= 0))
            {
                if (this.checkpointFlashTime > 0f)
                {
                    this.checkpointFlashTime -= this.frameTime;
                    if (this.checkpointFlashTime <= 0f)
                    {
                        this.distanceMarker = -1;
                    }
                    else
                    {
                        GUIText speedDisplay = this.raceSession.Physics.SpeedDisplay;
                        string text = speedDisplay.text;
                        speedDisplay.text = text + "\n" + this.distanceMarker + " m";
                    }
                }
                else if (this.raceSession.Physics.SpeedHud.active)
                {
                    this.distanceMarker = (int) this.skier.IsActive();
                    GUIText speedText = this.raceSession.Physics.SpeedDisplay;
                    string currentText = speedText.text;
                    speedText.text = currentText + "\n" + this.distanceMarker + " m";
                }
            }
        }

        protected void UpdateSpeedDisplay()
        {
            if (this.raceSession.Physics.SpeedHud.active)
            {
                // Abs and the int cast drop sign and fraction before the 3.6 factor's result is
                // shown: -12.5 shows as 45 km/h.
                int speed = (int) Mathf.Abs(this.skier.HideModel() * 3.6f);
                this.raceSession.Physics.SpeedDisplay.text = speed + " km/h";
            }
        }

        protected void UpdateTimerDisplay()
        {
            // While a checkpoint split is on screen the clock text is left alone; when the hold
            // ends the HUD returns to RACING.
            if (this.checkpointMessageTimer > 0f)
            {
                this.checkpointMessageTimer -= this.frameTime;
                if (this.checkpointMessageTimer <= 0f)
                {
                    this.raceSession.Physics.ChangeState(RaceHud.HudState.RACING, this.ghostRecord != null, true);
                }
            }
            else
            {
                GUIText playerText = this.raceSession.Physics.PlayerText;
                if (playerText != null)
                {
                    float time = this.raceSession.GetController().GetClock().GetSimulatedTime();
                    // Negative simulated time shows as zero.
                    time = Mathf.Max(time, 0f);
                    string str = RaceState.SetStartTime(time);
                    playerText.text = string.Empty;
                    // Outside RACING the player's name and padding precede the time.
                    if (this.raceSession.Physics.CurrentHudState != RaceHud.HudState.RACING)
                    {
                        playerText.text += this.playerName;
                        playerText.text = playerText.text + ":" + this.timeSpacing;
                    }
                    playerText.text += str;
                }
            }
        }

        protected void UpdateTimeLimit()
        {
            // The time limit applies only to live online races.
            if ((((App.Menus.RaceState)this.raceSession).GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING) && !this.raceSession.IsLoaded())
            {
                // Seconds left until the deadline; below zero the race is disqualified with
                // REASON_TIMEOUT.
                float remaining = this.timeLimit - GameLog.GetTime();
                if (remaining < 0f)
                {
                    State parent;
                    if ((parent = this.GetParent() as State) != null)
                    {
                        State.GetState<DisqualifiedState>().Reason = DisqualifiedState.DisqualifiedReason.REASON_TIMEOUT;
                        base.ChangeState<DisqualifiedState>();
                    }
                }
                else if (remaining <= 180f)
                {
                    this.raceSession.Physics.OnlineTimeHud.SetActiveRecursively(true);
                    int minutes = ((int) remaining) / 60;
                    int seconds = (int) (remaining - (minutes * 60));
                    GUIText timeText = this.raceSession.Physics.OnlineTimeText;
                    if (timeText)
                    {
                        timeText.text = minutes + ":" + seconds.ToString("00");
                    }
                }
            }
        }

        public float GetRaceTimeLimit()
        {
            return this.timeLimit;
        }

        protected virtual void OpenPauseMenu()
        {
            // Input stays off until OnChildClosed sees the pause menu close.
            this.SetInputEnabled(false);
            if (this.FindChild(node => node is ControlHintState))
            {
                this.RemoveChild(State.GetState<ControlHintState>());
            }
            ControlNode.Shared.InputLocked = true;
            this.AddChild<RacePauseState>();
        }

        protected void Finish()
        {
            this.raceSession.GetController().StopRace();
            this.GoToResultsState();
        }

        private void SubmitRaceResult()
        {
            // Nothing is reported when the skier never left BEFORE_START or the session or
            // controller is already gone.
            if (((this.skier != null) && (this.raceSession != null)) && ((this.raceSession.GetController() != null) && (((SkierBase)this.skier).GetStatus() != SkierBase.SkierStatus.BEFORE_START)))
            {
                RaceData race = this.skier.Race;
                int laps = this.raceSession.Laps;
                int trackId = ((App.Menus.RaceState)this.raceSession).GetTrackId();
                int weather = (int) this.raceSession.GetWeather();
                Magic.Game.Common.User.RaceType raceType = ((App.Menus.RaceState)this.raceSession).GetRaceType();
                Magic.Game.Common.User.GameMode gameMode = ((App.Menus.RaceState)this.raceSession).GetGameMode();
                float elapsed = this.raceSession.GetController().GetClock().GetSimulatedTime();
                // An unfinished run reports elapsed simulated seconds in milliseconds (42.5 s
                // gives 42500) with finished 0; a finished run reports FinalTime with finished 1.
                int time = (race.FinalTime <= 0) ? ((int) (elapsed * 1000f)) : race.FinalTime;
                int distance = race.Distance;
                int attempts = 1;
                int finished = (race.FinalTime <= 0) ? 0 : 1;
                int bonus = 0;
                int checkpointCount = race.CheckpointCount;
                int topSpeed = ((App.Menus.RaceData)race).GetTopSpeed();
                int checkpoint = race.GetCheckpoint();
                State.GetState<AdSlotRegistry>().GetSession().GetTracker().ReportRace(laps, trackId, weather, gameMode, raceType, time, distance, attempts, finished, bonus, topSpeed, checkpoint, checkpointCount);
            }
        }

        private void ChangeReplaySpeed(bool faster)
        {
            // Ignored while Time.timeScale is zero.
            if (Time.timeScale != 0f)
            {
                this.replaySpeedIndex += !faster ? -1 : 1;
                // The index is clamped to 0..3, so repeated presses stay at 0.5x or 4x.
                this.replaySpeedIndex = (this.replaySpeedIndex >= 0) ? this.replaySpeedIndex : 0;
                this.replaySpeedIndex = (this.replaySpeedIndex < this.replaySpeeds.Count) ? this.replaySpeedIndex : (this.replaySpeeds.Count - 1);
                this.raceSession.Physics.SpeedLabel.text = this.replaySpeeds[this.replaySpeedIndex] + "x";
                this.raceSession.SetTimeScale(this.replaySpeeds[this.replaySpeedIndex]);
            }
        }

        private void RestartRace()
        {
            this.ChangeState<RaceLoadState>();
        }

        private void UpdateHudLayout()
        {
            this.raceSession.Physics.UpdateLayout();
        }

        public void OnApplicationPause()
        {
            // Acts only when this state is open, a session exists and the race is not already
            // paused.
            if (this.IsOpen() && (this.raceSession != null))
            {
                if (!this.raceSession.IsPaused())
                {
                    this.OpenPauseMenu();
                }
            }
        }

        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            // Closing either the pause menu or the control hint gives input back.
            if ((child is RacePauseState) || (child is ControlHintState))
            {
                this.SetInputEnabled(true);
                ControlNode.Shared.InputLocked = false;
            }
        }

        public override void OnDisable2()
        {
            base.OnDisable2();
            // Runs first, while skier and raceSession are still set, since it reads both.
            this.SubmitRaceResult();
            if ((this.raceSession.GetController() != null) && (this.raceSession.GetController().CameraRig != null))
            {
                MobileTiltCam tiltCam = this.raceSession.GetController().CameraRig.GetComponentInChildren<MobileTiltCam>();
                if (tiltCam != null)
                {
                    tiltCam.Enabled = false;
                }
            }
            this.raceRules = null;
            this.isGhostRace = false;
            // Restores the one-second finish delay for the next run.
            this.finishDelay = 1f;
            this.skier = null;
            this.ghostRecord = null;
            if (this.raceSession.StartBeep != null)
            {
                this.raceSession.StartBeep.Stop();
            }
            this.raceSession.Physics.DrawLayout();
            this.raceSession = null;
            this.CloseChildren();
            ControlNode.Shared.InputLocked = true;
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            this.userConfig = (XmlGameUserConfig) State.GetState<App.Menus.UserConfigState>().GetConfig();
            this.raceRules = RaceRules.Create(this.userConfig.GameMode, (Magic.Game.Common.User.RaceType) this.userConfig.RaceType);
            this.SetInputEnabled(true);
            base.SetLayout(GuiReader.Load(this, "StateGameRaceRacing"));
            this.raceSession = State.GetState<RaceState>();
            this.lastStatus = SkierBase.SkierStatus.UNINITIALIZED;
            // Each run starts at normal speed; replays start at index 1, which is 1x.
            this.raceSession.SetTimeScale(1f);
            if (this.raceSession.IsLoaded())
            {
                this.replaySpeedIndex = 1;
                this.raceSession.Physics.GetReplayLayout().TextSpeed.text = this.replaySpeeds[this.replaySpeedIndex] + "x";
            }
            // The tilt camera is turned on only for an enabled tilt scheme in a live race.
            if (((this.raceSession.GetInputController() != null) && this.raceSession.GetInputController().Enabled) && (this.raceSession.GetInputController().GetSelectedScheme() is TiltControl))
            {
                MobileTiltCam componentInChildren = this.raceSession.GetController().CameraRig.GetComponentInChildren<MobileTiltCam>();
                if ((componentInChildren != null) && !this.raceSession.IsLoaded())
                {
                    componentInChildren.Enabled = true;
                }
            }
            this.checkpointMessageTimer = 0f;
            this.checkpointFlashTime = 0f;
            this.distanceMarker = -1;
            this.startCountdown = 3f;
            // The deadline is the earlier of the race's start time and now plus the session limit:
            // start 500, now 100, limit 300 gives 400.
            this.timeLimit = ((App.Menus.RaceState)this.raceSession).GetStartTime();
            float now = GameLog.GetTime();
            if (this.timeLimit > (now + this.raceSession.GetTimeLimit()))
            {
                this.timeLimit = now + this.raceSession.GetTimeLimit();
            }
            // Live training: the pending track is cleared, then set to the data of the first saved
            // ghost matching track, weather and mode, if that data is not empty.
            if ((((App.Menus.RaceState)this.raceSession).GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING) && !this.raceSession.IsLoaded())
            {
                string ghostData;
                this.raceSession.RequestTrack(null);
                IEnumerable<XmlGameUserConfig.GhostDataPair> query = this.userConfig.TrainingGhosts.Where(this.MatchesCurrentRace);
                if (!string.IsNullOrEmpty(ghostData = query.Select(pair => pair.Data).FirstOrDefault()))
                {
                    this.raceSession.RequestTrack(ghostData);
                }
                this.raceSession.GetTrackName();
            }
            if ((!this.raceSession.IsLoaded() && this.raceSession.ShowGhost) || (this.raceSession.IsLoaded() && !this.isGhostRace))
            {
                this.raceSession.GetGameMode();
            }
            this.raceSession.GetRaceType();
            this.skier = this.raceSession.GetController().GetSkier();
            // A ghost race takes no ghost record; otherwise PendingTrack, which may be null.
            this.ghostRecord = !this.isGhostRace ? this.raceSession.PendingTrack : null;
            Magic.Game.Common.Profile.XmlProfile profile = State.GetState<ProfileManager>().GetConfig();
            // On the default profile both names come from the localized profile nickname rather
            // than the race data.
            this.playerName = !profile.IsDefaultProfile ? this.skier.Race.Player.Nickname : Localizer.GetText(profile.Player.Nickname);
            this.ghostName = string.Empty;
            if (this.ghostRecord != null)
            {
                this.ghostName = !profile.IsDefaultProfile ? this.ghostRecord.Player.Nickname : Localizer.GetText(profile.Player.Nickname);
            }
            this.UpdateHud();
            if (this.raceSession.StartBeep != null)
            {
                this.raceSession.StartBeep.Play();
            }
            // Live races show the control hint until StartRace removes it.
            if (!this.raceSession.IsLoaded())
            {
                this.raceSession.Physics.DrawLayout();
                this.AddChild<ControlHintState>();
            }
        }

        public override void OnEvent(object eventData, ref bool handled)
        {
            base.OnEvent(eventData, ref handled);
            // After controls are saved the tilt camera follows the new scheme, except during
            // replays.
            if ((eventData is ControlsOptions.SaveCommand) && (this.raceSession.GetInputController() != null))
            {
                MobileTiltCam componentInChildren;
                if (((componentInChildren = this.raceSession.GetController().CameraRig.GetComponentInChildren<MobileTiltCam>()) != null) && !this.raceSession.IsLoaded())
                {
                    bool flag = (this.raceSession.GetInputController().GetSelectedScheme() is TiltControl) && this.raceSession.GetInputController().Enabled;
                    componentInChildren.Enabled = flag;
                }
            }
        }

        public override void UpdateMenu()
        {
            base.UpdateMenu();
            // Refreshed first so every update below uses this frame's value.
            this.frameTime = !this.raceSession.IsPaused() ? Time.deltaTime : 0f;
            // The HUD area pauses, the camera button toggles and stores the first-person view, and
            // the two replay targets step the replay speed up or down.
            switch (this.raceSession.Physics.GetClickTarget())
            {
                case RaceHud.HudClickTarget.HudArea:
                    this.OpenPauseMenu();
                    break;

                case RaceHud.HudClickTarget.CameraButton:
                {
                    bool firstPerson = this.userConfig.FirstPerson;
                    this.raceSession.GetController().SetCamera(this.skier, !firstPerson);
                    this.userConfig.FirstPerson = !firstPerson;
                    break;
                }
                case RaceHud.HudClickTarget.ReplayFinished:
                    this.ChangeReplaySpeed(true);
                    break;

                case RaceHud.HudClickTarget.ReplayPaused:
                    this.ChangeReplaySpeed(false);
                    break;
            }
            // Before the start the frame ends here while paused, or in a live race while no key is
            // held; a replay starts without input.
            if (!this.raceSession.GetController().IsRunning())
            {
                if (this.raceSession.IsPaused() || (!Input.anyKey && !this.raceSession.IsLoaded()))
                {
                    return;
                }
                this.StartRace();
            }
            // Editor only: the HUD scale is reapplied each frame and R restarts a live race.
            if (Application.isEditor)
            {
                this.raceSession.Physics.ApplyScale();
                if (!this.raceSession.IsLoaded() && Input.GetKeyDown(KeyCode.R))
                {
                    this.RestartRace();
                }
            }
            this.UpdateHudLayout();
            this.ProcessRaceEvents();
            // Guards against raceSession being cleared during ProcessRaceEvents.
            if (!(this.raceSession == null))
            {
                this.UpdateRaceHud();
                if (this.skier != null)
                {
                    SkierBase.SkierStatus status = ((SkierBase)this.skier).GetStatus();
                    // STARTING and recovery from a crash use the chosen view; crashing and
                    // finishing force the non first-person view.
                    switch (status)
                    {
                        case SkierBase.SkierStatus.STARTING:
                            this.raceSession.GetController().SetCamera(this.skier, this.userConfig.FirstPerson);
                            break;

                        case SkierBase.SkierStatus.RACING:
                            if (this.lastStatus == SkierBase.SkierStatus.CRASHING)
                            {
                                this.raceSession.GetController().SetCamera(this.skier, this.userConfig.FirstPerson);
                            }
                            break;

                        case SkierBase.SkierStatus.CRASHING:
                            this.raceSession.GetController().SetCamera(this.skier, false);
                            break;

                        case SkierBase.SkierStatus.FINISHED:
                            this.raceSession.GetController().SetCamera(this.skier, false);
                            this.raceSession.Physics.ChangeState(RaceHud.HudState.FINISHED, this.ghostRecord != null, true);
                            this.raceSession.SetTimeScale(1f);
                            // After 1 s in FINISHED, counted with frameTime so not while paused,
                            // the race stops and results open.
                            this.finishDelay -= this.frameTime;
                            if (this.finishDelay <= 0f)
                            {
                                this.Finish();
                            }
                            break;
                    }
                    this.lastStatus = status;
                }
            }
        }
    }
}
