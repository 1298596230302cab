/*
 * Runs one race session. OnEnable2 reads the user config and device quality, queues scene nodes,
 * bundles and three loading stages, creates the RaceManager and adds the start menu. After
 * loading, HandleLoaded spawns the player skier and builds the HUD layout with or without an input
 * controller. While the race runs, UpdateRace feeds input into raceData and steps the controller,
 * and ThrottleFrame caps the frame rate on Android. OnDisable2 clears the shared fields, releases
 * the controller and destroys the track and HUD objects. Several methods are declared with new, so
 * they hide the base members of the same name only when called through this type.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using Magic.Game.Common.User;

using App.Menus;
using b;
using App.Services;
using App.Menu;
using Audio;
using App.Skiing;
using AppCore;
using Client;
using App.Ipc;
using G;

namespace App.Skiing
{
    public class RaceState : App.Menus.RaceState
    {
        /// <summary>
        /// The order matters: InitQualityManager casts an integer level to this enum, and other
        /// code compares with &lt;= LOW_GPU and &gt;= NORMAL. So the first two values count as low
        /// end and the last two load the Hq track.
        /// </summary>
        public enum GameQuality
        {
            LOW_GPU_CPU,
            LOW_GPU,
            NORMAL,
            HIGH_GPU
        };

        public App.Menu.RaceData PendingTrack;
        public App.Menu.RaceData RequestedTrack;
        public bool ShowGhost;
        public RaceHud Physics;
        public bool UseLowMaterial;
        public GhostSettings.GhostModes GhostMode;
        public string GhostParam;

        public ScriptSoundGroup StartBeep;

        /// <summary>
        /// Set by OnApplicationPause while the state is open. The next UpdateRace with a ready
        /// track calls ProcessSkiers and clears it.
        /// </summary>
        private bool textureDirty;

        /// <summary>
        /// While true, each UpdateRace call skips the race and goes to GetCheckpoint, which retries
        /// until the loading state is closed.
        /// </summary>
        protected bool FatalError;

        /// <summary>
        /// Real time of the last throttled frame. Zero means no frame has been timed yet.
        /// </summary>
        private float previousRenderTime = 0f;

        private App.Menu.RaceData raceData;

        private InputController _inputController;
        private RaceManager _raceManager;

        public GameQuality Quality = GameQuality.NORMAL;

        public List<VehicleSettingsGroup.ParticipantEntry> PendingEntries = new List<VehicleSettingsGroup.ParticipantEntry>();

        /// <summary>
        /// Minimum seconds per frame for ThrottleFrame. The default of 1/41 s is about 24.4 ms, and
        /// zero turns throttling off.
        /// </summary>
        private float fpsLimit = 1.0f / 41.0f;

        public InputController GetInputController()
        {
            return this._inputController;
        }
        protected void SetInputController(InputController value)
        {
            this._inputController = value;
        }
        public RaceManager GetController()
        {
            return this._raceManager;
        }
        protected void SetController(RaceManager value)
        {
            this._raceManager = value;
        }

        public override void BuildRaceContext()
        {
            ProfileFields profileFields = new ProfileFields();
            ProfileManager profileManager = State.GetState<ProfileManager>();
            profileFields.Nickname = profileManager.GetConfig().Player.Nickname;
            profileFields.Edition = State.GetState<EditionState>().Edition.Id;
            profileFields.Location = profileManager.GetConfig().Player.Location;
            DressData dress = new DressData(profileManager.GetConfig().Settings);
            RaceSettings settings = new RaceSettings(base.GetGameMode(), base.GetTrackName(), base.GetWeather());
            int checkpoint = 0;
            // The race data starts at checkpoint 0 and takes the player's nickname, edition,
            // location and dress from the current profile and edition.
            raceData = new App.Menu.RaceData(ToRaceDataType(base.GetRaceType()), checkpoint, profileFields, dress, settings, base.GetGameMode());
        }

        public override void LoadRace()
        {
            // Restarts and drops the current controller before the base load, so HandleLoaded
            // returns early unless a new controller has been set by then.
            ReleaseController();
            base.LoadRace();
        }

        public override void HandleLoaded(bool withoutInput)
        {
            base.HandleLoaded(withoutInput);
            // There is nothing to spawn into without a controller whose track is ready.
            if (GetController() == null || !GetController().IsTrackReady)
            {
                return;
            }

            GetController().Reset();
            GetController().SpawnSkier(raceData, false);
            // With withoutInput true there is no input controller, and the HUD layout is built
            // with no scheme.
            SetInputController(!withoutInput ? new InputController() : null);
            if (GetInputController() != null)
            {
                Physics.CreateLayout(GetInputController().GetSelectedScheme());
                // The scheme binds to the layout only through an as-cast to TouchControls.
                GetInputController().GetSelectedScheme().BindElement(Physics.GetLayout() as TouchControls);
            }
            else
            {
                Physics.CreateLayout(null);
            }
        }

        public override void ThrottleFrame()
        {
            base.ThrottleFrame();

            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                if (GetController() != null && GetController().IsTrackReady && fpsLimit > 0.0f)
                {
                    // Restarts the timing when nothing has been timed yet or the real-time clock
                    // has gone backwards.
                    if (previousRenderTime == 0.0f || Time.realtimeSinceStartup < previousRenderTime)
                    {
                        previousRenderTime = Time.realtimeSinceStartup;
                    }
                    else
                    {
                        // wait until the minimum frame time has passed
                        float diff = Time.realtimeSinceStartup - previousRenderTime;
                        // Sleeps in 10 ms steps, so the wait can overshoot. With the default 24.4
                        // ms limit and 15 ms already passed, one sleep brings it to about 25 ms
                        // and the loop ends.
                        while (diff < fpsLimit)
                        {
                            Thread.Sleep(10);
                            diff = Time.realtimeSinceStartup - previousRenderTime;
                        }
                        previousRenderTime = Time.realtimeSinceStartup;
                    }
                }
            }
        }

        public override void OnDisable2()
        {
            // All per-race fields are cleared before the base disable, so a later enable starts
            // from a clean state.
            PendingTrack = null;
            RequestedTrack = null;
            PendingEntries.Clear();
            raceData = null;
            ReleaseController();
            StartBeep = null;
            FatalError = false;
            textureDirty = false;

            UnityEngine.Object.Destroy(GameObject.Find("Track"));
            GameObject trackHq = GameObject.Find("TrackHq");
            if (trackHq)
            {
                UnityEngine.Object.Destroy(trackHq);
            }

            if (Physics != null)
            {
                Physics.DestroyTextures();
            }
            // The track, the optional Hq track and the HUD scene are looked up by name and
            // destroyed.
            UnityEngine.Object.Destroy(GameObject.Find("HudScene"));

            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();

            // Quality must be known before the Hq node is queued below and before InitWorld runs.
            InitQualityManager();

            XmlGameUserConfig config = State.GetState<UserConfigState>().GetConfig() as XmlGameUserConfig;
            if (config == null)
            {
                GameLog.Error("corrupt user config");
                // With a missing config, enabling stops here, so Physics and the controller are
                // not created.
                return;
            }

            SetTrackName(config.TrackName);

            Laps = State.GetState<EditionState>().GetTrackId(base.GetTrackName());

            base.SetWeather((Magic.Game.Common.User.Weather)config.Weather);
            base.SetRaceType((RaceType)config.RaceType);
            base.SetGameMode(config.GameMode);

            // This mode ignores the configured weather and uses the selected track's unlock entry
            // weather, or SUN if there is none.
            if (base.GetGameMode() == GameMode.MINIMODE_ROWDY)
            {
                TrackSelectionState activeRace = State.GetState<TrackSelectionState>();

                if (activeRace.selectedTrack.UnlockEntry != null)
                {
                    base.SetWeather((Magic.Game.Common.User.Weather)activeRace.selectedTrack.UnlockEntry.WeatherId);
                }
                else
                {
                    base.SetWeather(Magic.Game.Common.User.Weather.SUN);
                }
            }

            // -1 means no tournament. Only TOURNAMENT and PRIVATETOURNAMENT races take the
            // configured tournament id.
            base.SetTrackId(-1);
            if (base.GetRaceType() == RaceType.TOURNAMENT || base.GetRaceType() == RaceType.PRIVATETOURNAMENT)
            {
                base.SetTrackId(config.TournamentId);
            }

            Physics = new RaceHud();

            base.SetCheckpoint(0);
            base.SetStartTime(0.0f);

            GetRaceTime();

            GameLog.Log(LogCat.PHYSICS, "start loading track " + base.GetTrackName(), null);

            AddLooseNode(base.GetTrackName(), false);
            // The high-quality track node is loaded only for NORMAL and HIGH_GPU.
            if (Quality >= GameQuality.NORMAL)
            {
                AddLooseNode(base.GetTrackName() + "Hq", true);
            }
            AddLooseNode("Hud", true);

            RequestBundle("Sounds");

            RequestBundle("Physic" + base.GetTrackName());

            GameObject skierSceneRoot = GameObject.Find("SkierScene");

            // The skier node is added only if a SkierScene object is not already in the scene.
            if (!skierSceneRoot)
            {
                AddLooseNode("Skier", true);
            }

            LoadingState physicRoot = State.GetState<LoadingState>();
            // The loading state becomes a child only if it is not already open.
            if (!physicRoot.IsOpen())
            {
                AddChild(physicRoot);
                physicRoot.IsNested = false;
            }

            // The three stages are registered in this order: InitWorld, CookShadersEnable,
            // CookShadersDisable.
            AddLoadingStage("InitWorld", new BoolCallback(InitWorld));
            AddLoadingStage("CookShadersEnable", new BoolCallback(CookShadersEnable));
            AddLoadingStage("CookShadersDisable", new BoolCallback(CookShadersDisable));

            SetController(new RaceManager(base.GetTrackName()));

            AddChild<RaceStartMenu>();

        }

        public override void OnEvent(object message, ref bool handled)
        {
            base.OnEvent(message, ref handled);
            if (message is ServiceMarker && Physics != null)
            {
                // Each ServiceMarker event hides or shows the HUD to match the GsGuiHide setting.
                if (GameLog.GetApplicationSection().GsGuiHide)
                {
                    Physics.HideHud();
                }
                else
                {
                    Physics.ShowHud();
                }
            }
        }

        private bool CookShadersEnable()
        {
            ShaderDatabase[] foundShaderDBs = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];

            if (foundShaderDBs == null || foundShaderDBs.Length == 0)
            {
                // Returns true on every path, so this stage never reports failure, even when no
                // shader database is found.
                return true;
            }

            var databases = foundShaderDBs;
            foreach (var db in databases)
            {
                db.SpawnMaterialSpheres();
            }

            return true;
        }

        private bool CookShadersDisable()
        {
            ShaderDatabase[] foundShaderDBs = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];

            if (foundShaderDBs == null || foundShaderDBs.Length == 0)
            {
                return true;
            }

            var databases = foundShaderDBs;
            foreach (var db in databases)
            {
                // Removes what CookShadersEnable spawned on each shader database. This stage also
                // always returns true.
                db.DestroySpawned();
            }

            return true;
        }

        private void InitQualityManager()
        {
            Quality = GameQuality.NORMAL;
            UseLowMaterial = false;

            // -1 means the device quality did not set the value, which leaves the field defaults
            // in place.
            int fpsLimit = -1;
            int useLowMaterial = -1;

            XmlGameQuality xmlQuality = StartupController.DeviceQuality as XmlGameQuality;
            if (xmlQuality != null)
            {
                Quality = (GameQuality)xmlQuality.Level;
                fpsLimit = xmlQuality.FpsLimit;
                useLowMaterial = xmlQuality.UseLowMaterial;
            }

            GameLog.Log(LogCat.PHYSICS, "HW: quality=" + Quality, null);
            GameLog.Log(LogCat.PHYSICS, "HW: fpsLimit=" + fpsLimit, null);
            GameLog.Log(LogCat.PHYSICS, "HW: useLowMaterial=" + useLowMaterial, null);

            if (fpsLimit >= 0)
            {
                // A device limit of N becomes a minimum frame time of 1/(N+1) s, so 30 gives 1/31
                // s, about 32 ms. A limit of 0 gives 0, which turns off ThrottleFrame.
                this.fpsLimit = fpsLimit <= 0 ? 0 : 1.0f / (fpsLimit + 1);
            }

            // Low-end levels turn on low materials by default. An explicit device value of 0 or 1
            // below overrides this either way.
            if (Quality <= GameQuality.LOW_GPU)
            {
                UseLowMaterial = true;
            }

            if (useLowMaterial > -1)
            {
                UseLowMaterial = (useLowMaterial == 1);
            }
        }

        public void OnApplicationPause()
        {
            // Ignored while the state is closed, so a pause outside a race does not mark textures
            // dirty.
            if (!IsOpen())
            {
                return;
            }

            textureDirty = true;
        }

        private bool InitWorld()
        {
            // Turns off the menu audio listener before turning on the track's one. A missing track
            // listener only logs a warning.
            GameLog.SetAudioListenerEnabled("Menu", false);

            // enable audio listener in track, if present
            AudioListener trackAudioListener = GameLog.SetAudioListenerEnabled("Track", true);
            if (trackAudioListener == null)
            {
                GameLog.LogWarning("EnableAudioListener: listener not found in Track.", null);
            }

            var _subSceneTrackRoot = GameObject.Find("Track");
            if (_subSceneTrackRoot == null)
            {
                GameLog.LogWarning("track root is missing", null);
                // This is the only way the stage fails. Every other missing object is skipped.
                return false;
            }

            InitLowEndGPU(_subSceneTrackRoot);

            // adapt track to weather conditions
            GameObject weatherManager = GameObject.Find("Weather");
            if (weatherManager != null)
            {
                WeatherSwitcher weatherSwitcher = weatherManager.GetComponent<WeatherSwitcher>();
                if (weatherSwitcher != null)
                {
                    weatherSwitcher.SetWeather(base.GetWeather(), Quality, UseLowMaterial);
                }
            }

            Physics.FindHudObjects();

            GameObject fssb = GameObject.Find("Startbeep");
            if (fssb != null)
            {
                StartBeep = fssb.GetComponent<ScriptSoundGroup>();
            }

            // The controller's systems start after the HUD objects and start beep are found, and
            // before the camera is attached to the track root.
            GetController().InitializeSystems();

            State.GetState<TextureLoader>().RequestBundle("Physic" + base.GetTrackName());

            GetController().AttachCamera(_subSceneTrackRoot);

            if (base.GetGameMode() == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
            {
                // find the flag root object
                GameObject flagRoot = GameObject.Find("Flags");
                if (flagRoot == null)
                {
                    flagRoot = GameObject.Find("flags");
                }

                // In this mode the flag root is destroyed, looked up as "Flags" or else "flags".
                UnityEngine.Object.Destroy(flagRoot);
            }

            TextureLoader.UnloadUnusedAssets();
            // Unused assets are released and a garbage collection is forced once the track is set
            // up.
            System.GC.Collect();
            Resources.UnloadUnusedAssets();

            return true;
        }

        private void InitLowEndGPU(GameObject trackRoot)
        {
            // Runs only for LOW_GPU_CPU and LOW_GPU. It destroys the trees, shortens the track
            // camera's far plane to 1000 and destroys every object tagged DisableOnLowEndGPU.
            if (Quality <= GameQuality.LOW_GPU)
            {
                GameObject trees = GameObject.Find("Trees");
                if (trees == null)
                {
                    trees = GameObject.Find("trees");
                }

                if (trees != null)
                {
                    UnityEngine.Object.Destroy(trees);
                }

                Transform camera = trackRoot.transform.Find("Camera");
                Transform cameraInternal = camera.Find("CameraInternal");
                if (cameraInternal != null)
                {
                    cameraInternal.gameObject.GetComponent<Camera>().farClipPlane = 1000f;

                    // transparency camera must have same farClipPlane
                    Transform transparencyCamera = cameraInternal.FindChild("TransparencyCamera");
                    if (transparencyCamera != null)
                    {
                        transparencyCamera.gameObject.GetComponent<Camera>().farClipPlane = 1000f;
                    }
                }

                GameObject[] depthObjects = GameObject.FindGameObjectsWithTag("DisableOnLowEndGPU");
                if (depthObjects != null)
                {
                    foreach (GameObject go in depthObjects)
                    {
                        UnityEngine.Object.Destroy(go);
                    }
                }
            }
        }

        public override void UpdateRace()
        {
            base.UpdateRace();

            if (FatalError)
            {
                // While FatalError is set, the race is not stepped. GetCheckpoint either restarts
                // through RaceStartState or waits for the loading state to close.
                GetCheckpoint();
                return;
            }

            if (!base.IsPaused() && GetController() != null && GetController().IsTrackReady)
            {
                // Input is read only while the race is running, and its key events are written
                // into raceData at the current clock step count.
                if (GetInputController() != null && GetController().IsRunning())
                {
                    GetInputController().Update(ref raceData.KeyEvents, GetController().GetClock().StepCount);
                }
                // The controller steps whenever it is unpaused and its track is ready, even before
                // the race starts running.
                GetController().Update();
            }

            if (textureDirty && GetController() != null && GetController().IsTrackReady)
            {
                GameLog.Log("Dirty texture, renewing", null);
                GetController().ProcessSkiers();
                textureDirty = false;
            }
        }

        protected void ReleaseController()
        {
            if (GetController() != null)
            {
                GetController().Restart();
                SetController(null);
            }
            // The input controller is cleared even when there was no race controller.
            SetInputController(null);
        }

        public new void GetCheckpoint()
        {
            LoadingState loadingState = State.GetState<LoadingState>();
            // Recovery waits until loading has finished. Until then FatalError stays true, so
            // UpdateRace keeps calling this method.
            if (!loadingState.IsOpen())
            {
                FatalError = false;
                GameLog.LogWarning("FatalError, returning to MainMenu", null);
                State.GetState<RaceStartState>().LoadRace();
            }
            else
            {
                FatalError = true;
            }
        }

        protected override void OnStageNamed(string name)
        {
        }

        public override void ApplyPause(bool paused)
        {
            base.ApplyPause(paused);
            // Unpausing only passes through to the base. Pausing also halts the sounds of every
            // skier that has them.
            if (!paused)
            {
                return;
            }
            foreach (SkierBase skier in GetController().GetSkiers())
            {
                if (skier.Sounds != null)
                {
                    skier.Sounds.Halt();
                }
            }
        }
        
        public void FixedUpdate()
        {
            if (GetController() != null && GetController().IsTrackReady)
            {
                // Resets the step timer on every fixed update while the track is ready.
                GetController().ResetStepTimer();
            }
        }

        public new RaceSettings GetStartTime()
        {
            // Returns null until a player skier exists.
            if (GetController() != null && GetController().GetPlayerSkier() != null)
            {
                return GetController().GetPlayerSkier().Race.GetSettings();
            }

            return null;
        }

        protected new void GetRaceTime()
        {
            XmlGameUserConfig xmlGameUserConfig =((XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig());

            ShowGhost = xmlGameUserConfig.ShowGhost;
            // ShowGhost is always read, but ghost mode and parameter are read only for races other
            // than TOURNAMENT. A mode string that does not parse falls back to NEXT.
            if (base.GetRaceType() != RaceType.TOURNAMENT)
            {
                GhostParam = xmlGameUserConfig.GhostParam;
                if (!GameLog.ParseEnum(xmlGameUserConfig.GhostMode, ref GhostMode))
                {
                    GhostMode = GhostSettings.GhostModes.NEXT;
                }
            }
        }

        public new void GetGameMode()
        {
            if (PendingTrack != null)
            {
                // Serializes the pending track and loads it back, so the skier spawned gets a
                // separate RaceData instance.
                string name = PendingTrack.Serialize();
                App.Menu.RaceData track;
                App.Menu.RaceData.TryLoad(name, out track);

                if (track != null)
                {
                    GetController().SpawnSkier(track, true);
                }
            }
        }

        public new void GetRaceType()
        {
            if (!base.IsLoaded())
            {
                // The player is placed at the base checkpoint only while the base reports the race
                // as not loaded. The ghosts are refreshed in either case.
                GetController().SetPlayerSkierPosition(base.GetCheckpoint());
            }

            GetController().RefreshGhosts();
        }

        public void ApplyRaceData(RaceSettings settings)
        {
            if (GetController() != null && GetController().GetPlayerSkier() != null)
            {
                GetController().GetPlayerSkier().ApplySettings(settings);
            }
        }

        public void RequestTrack(string name)
        {
            App.Menu.RaceData track = null;
            if (!string.IsNullOrEmpty(name))
            {
                // An empty or null name leaves RequestedTrack null. Otherwise it takes whatever
                // TryLoad puts out. GetTrackName later copies it into PendingTrack.
                App.Menu.RaceData.TryLoad(name, out track);
            }
            
            RequestedTrack = track;
        }

        public void SetLoadedTrack(App.Menu.RaceData track)
        {
            raceData = track;
        }

        /// <summary>
        /// Formats a signed millisecond value as sign, minutes and seconds. For example, -75250
        /// becomes 75.25 s, which is 1 minute and 15.25 s, giving "-1:15.250". 4500 gives "+4.500",
        /// and 0 gives "+0.000".
        /// </summary>
        public static new string SetCheckpoint(int time)
        {
            string sign = time >= 0 ? "+" : "-";

            time = (int)MathUtil.Abs(time);

            float seconds = time / 1000.0f;
            int minutes = (int)(seconds / 60);
            seconds -= minutes * 60;

            if (minutes > 0)
            {
                return sign + minutes + ":" + seconds.ToString("00.000");
            }
            else
            {
                return sign + seconds.ToString("0.000");
            }
        }

        /// <summary>
        /// Formats milliseconds without a sign and always shows minutes. For example, 75250 gives
        /// "1:15.250" and 4500 gives "0:04.500".
        /// </summary>
        public static new string SetTrackId(int time)
        {
            float timeAsFloat = time / 1000.0f;
            int minutes = (int)(timeAsFloat / 60);
            timeAsFloat -= minutes * 60;

            return minutes + ":" + timeAsFloat.ToString("00.000");
        }

        /// <summary>
        /// Takes seconds and keeps one decimal. For example, 125.37 gives 2 minutes and 5.37 s,
        /// shown as "2:05.4".
        /// </summary>
        public static new string SetStartTime(float time)
        {
            int min = (int)(time / 60);
            time -= min * 60;

            return min + ":" + time.ToString("00.0");
        }

        public new void GetTrackId()
        {
            // Copies the profile's current location and dress into the player's race, then calls
            // ProcessSkiers.
            if (GetController() != null && GetController().IsTrackReady)
            {
                int InitialLocation = State.GetState<ProfileManager>().GetConfig().Player.Location;
                GetController().GetPlayerSkier().Race.Player.Location = InitialLocation;

                DressData LastOfflineVehicleSetup = new DressData(State.GetState<ProfileManager>().GetConfig().Settings);
                GetController().GetPlayerSkier().Race.Configuration = LastOfflineVehicleSetup;

                GetController().ProcessSkiers();
            }
        }

        public new void GetTrackName()
        {
            // Promotes the track set by RequestTrack, which GetGameMode then spawns.
            PendingTrack = RequestedTrack;
        }
    }
}
