/*
 * Runs a race's skiers on a fixed-step simulation clock. The constructor creates the clock with a
 * 1/30 s step. InitializeSystems loads the track physics, curve and flags, and AttachCamera binds
 * the track root, camera rig, checkpoints and crash map. SpawnSkier then builds player or ghost
 * skiers wired to those resources. Update, called each frame, adds capped frame time, runs whole
 * StepSimulation ticks to catch the clock up, then interpolates skier poses, hides distant or
 * finished ghosts and drives the camera. Reset tears down skiers and rewinds the clock;
 * StartSkiers and StopRace toggle the running flag that Update checks.
 */
namespace App.Skiing
{
	using System.Collections.Generic;
	using App.Ipc;
	using App.Menu;
	using AppCore;
	using Dynamics;
	using Magic.Game.Common.User;
	using UnityEngine;
	
	public class RaceManager
	{
        protected const float MaxSpeedScale = 100.0f;
        protected const float UnitSpeedScale = 1.0f;

		public FeatureMap PositionMap;
		public float AccumulatedTime;
		public float FrameDeltaTime;
		public GameObject CameraRig;
		public bool IsTrackReady;
		public float StartDistance;
		public List<float> Checkpoints = new List<float>();

        /// <summary>
        /// Caps time per frame: a 0.5 s hitch counts as 0.1 s, which is three 1/30 s steps.
        /// </summary>
        public float MaxFrameDelta = 0.1f;

        private SmoothFollowGame m_smoothFollow;

        private SmoothLookAtGame m_smoothLookAt;

		private FlagsLoader Flag;
		private TrackCurveLoader m_trackCurve;
		private GameObject Track;
		private string TrackId;
		private RaceState m_raceState = State.GetState<RaceState>();
		private PhysxTimeController m_physxTime = new PhysxTimeController();

		/// <summary>
		/// The clock steps at a fixed 1/30 s, so 30 StepSimulation calls equal one simulated
		/// second.
		/// </summary>
		public RaceManager(string trackId)
		{
			TrackId = trackId;
			SetSkiers(new List<SkierBase>());
			SetClock(new AdLoading.PhysicsWorld());
			GetClock().TimeStep = 1.0f / 30.0f;
		}

        private SkierController m_playerSkier;
        public SkierController GetPlayerSkier()
        {
            return m_playerSkier;
        }
        public SkierController GetSkier() { return GetPlayerSkier(); }
        protected void SetPlayerSkier(SkierController value)
        {
            m_playerSkier = value;
        }

        private bool m_isRunning;
        public bool IsRunning()
        {
            return m_isRunning;
        }
        protected void SetRunning(bool value)
        {
            m_isRunning = value;
        }

        private TrackPhysics m_physics;
        public TrackPhysics GetPhysics()
        {
            return m_physics;
        }
        protected void SetPhysics(TrackPhysics value)
        {
            m_physics = value;
        }

        private List<SkierBase> m_skiers;
        public List<SkierBase> GetSkiers()
        {
            return m_skiers;
        }
        protected void SetSkiers(List<SkierBase> value)
        {
            m_skiers = value;
        }

        private PhysicsWorld m_clock;
        public PhysicsWorld GetClock()
        {
            return m_clock;
        }
        protected void SetClock(PhysicsWorld value)
        {
            m_clock = value;
        }

		/// <summary>
		/// An empty track name from the race state falls back to the menu state's track, weather
		/// and mode. A ghost whose recorded settings don't match those keys is rejected and logged.
		/// Names get the current skier count as a suffix, so the third skier spawned as a ghost is
		/// "SkierGhost_2". At quality 0 a ghost gets LOW and the player MEDIUM; at other quality
		/// values the ghost gets MEDIUM and the player keeps its default.
		/// </summary>
		public void SpawnSkier(RaceData raceData, bool isGhost)
		{
			RaceState raceState = State.GetState<RaceState>();
			string trackId = ((App.Menus.RaceState)raceState).GetTrackName();
			Weather weather = ((App.Menus.RaceState)raceState).GetWeather();
			GameMode gameMode = ((App.Menus.RaceState)raceState).GetGameMode();
			if (string.IsNullOrEmpty(trackId))
			{
				App.Menu.RaceState menuState = State.GetState<App.Menu.RaceState>();
				trackId = menuState.TrackName;
				weather = menuState.Weather;
				gameMode = menuState.GameMode;
			}

			RaceSettings settings = raceData.GetSettings();
            if (isGhost)
            {
                if (!settings.MatchesKey(gameMode, trackId, weather))
                {
                    GameLog.Error("CreateSkier: ghost could not be created, invalid ski data: " + settings.SpeedValue + "-" + settings.TurnValue + "-" + settings.BalanceValue + " " + settings.TrackName + " " + settings.WeatherKind, null);
                    return;
                }
            }

			string name = isGhost ? "SkierGhost_" : "SkierLive_";
			name += GetSkiers().Count;
			bool isPlayer = !isGhost;

			XmlAppTrack xmlTrack = State.GetState<App.Services.EditionState>().Edition.GetTrack(trackId);
			XmlAppTrackAirfriction[] airfrictions = xmlTrack.Airfrictions;
			SkierController skier = new SkierController("SkierModel", name, GetClock(), raceData, weather, gameMode, this, isPlayer, airfrictions);
			if (isGhost)
			{
				skier.UseHighQuality = true;
				skier.Quality = raceState.Quality == 0 ? SkierBase.SkierQuality.LOW : SkierBase.SkierQuality.MEDIUM;
			}
			else if (raceState.Quality == 0)
			{
				skier.Quality = SkierBase.SkierQuality.MEDIUM;
			}
			skier.LoadBase();
			
			// This dereferences m_smoothFollow, so AttachCamera has to have run first.
			SetFirstPerson(skier, false);
			skier.BaseInstance.transform.parent = Track.transform;
			
			// The model is already loaded, so it is torn down when InitializeSystems or
			// AttachCamera left the curve, flags or crash map unset.
			if (m_trackCurve == null || Flag == null || PositionMap == null)
			{
				skier.Teardown();
				return;
			}
			
			skier.TrackSurface = m_trackCurve.trackCurve;
			skier.SplitTimes = Checkpoints;
			skier.Flags = Flag.Flags;
			skier.CrashMap = PositionMap;
			skier.SetupSkier();
			// A zero-length simulate at full interpolation places the new skier at its start pose
			// before it is listed.
			skier.Simulate(0f, 1f);
			GetSkiers().Add(skier);

			if (!isGhost)
			{
				SetPlayerSkier(skier);
				if (m_smoothFollow != null)
				{
					// Only the player skier retargets the camera: the follow camera is reset and
					// unpaused and snapped with full interpolation, while look-at stays paused
					// until a crash.
					m_smoothFollow.Target = GetPlayerSkier().CamTarget;
					m_smoothFollow.SetFollowBody(GetPlayerSkier().CameraRig);
					m_smoothFollow.Reset();
					m_smoothFollow.Pause = false;
					m_smoothFollow.UpdateByDeltaTime(1f);
					m_smoothLookAt.Target = GetPlayerSkier().CamTarget;
					m_smoothLookAt.Pause = true;
				}
			}
		}
		
		/// <summary>
		/// Reset runs before the clock is cleared.
		/// </summary>
		public void Restart() {
			Reset();
			GetClock().Clear();
		}
		
		/// <summary>
		/// Requires a player and at least one other skier; every GhostAlphaBlender under each
		/// non-player skier is pointed at the player's transform.
		/// </summary>
		public void UpdateGhostAlpha() {

			if (GetPlayerSkier() == null || GetSkiers().Count <= 1)
			{
				return;
			}
			
			foreach(SkierBase skier in GetSkiers()) {
				if (skier == GetPlayerSkier()) {
					continue;
				}
				GhostAlphaBlender[] ghostComponents = skier.BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
				if (ghostComponents != null) {
					foreach (GhostAlphaBlender script in ghostComponents) {
						script.Target = GetPlayerSkier().BaseInstance.transform;
					}
				}
			}			
		}
		
		/// <summary>
		/// A physics load failure is not fatal: m_physics is set to null and AttachCamera later
		/// builds one with Load(true). Curve or flag failures return early and leave those fields
		/// unset, so SpawnSkier later tears down any skier it creates.
		/// </summary>
		public void InitializeSystems()
		{
			GameLog.Log(LogCat.PHYSICS, "Initialized PhysicManager.", null);
            SetPhysics(new TrackPhysics(GetClock(), TrackId));
			bool initialized = GetPhysics().Load(false);
			if (!initialized)
            {
                SetPhysics(null);
			}
			m_trackCurve = new TrackCurveLoader(TrackId);
			initialized = m_trackCurve.Load();
            if (!initialized)
            {
                GameLog.Error("Init track curve failed.", null);
                m_raceState.GetCheckpoint();
                return;
            }
            Flag = new FlagsLoader(TrackId, m_trackCurve.trackCurve);
            initialized = Flag.Load();
            if (!initialized)
            {
                GameLog.Error("Init flags failed.", null);
                m_raceState.GetCheckpoint();
                return;
            }
		}
		
		/// <summary>
		/// The rig is the track root's child named "Camera". StartDistance stays 0 when the track
		/// is unknown. Checkpoints is appended to and never cleared here, so each call adds the
		/// track's split positions again.
		/// </summary>
		public void AttachCamera(GameObject trackRoot) 
        {
            Track = trackRoot;
            GameLog.Log(LogCat.PHYSICS, "Initialized PhysicTrack.", null);
            if (GetPhysics() == null)
            {
                SetPhysics(new TrackPhysics(GetClock(), TrackId));
                GetPhysics().Load(true);
            }
            CameraRig = trackRoot.transform.Find("Camera").gameObject;
            m_smoothFollow = CameraRig.GetComponent<SmoothFollowGame>();
            m_smoothLookAt = CameraRig.GetComponent<SmoothLookAtGame>();
            CameraRig.GetComponentInChildren<Camera>().enabled = true;
            StartDistance = 0.0f;
            XmlAppTrack xmlTrack = State.GetState<App.Services.EditionState>().Edition.GetTrack(TrackId);
            if (xmlTrack != null)
            {
                StartDistance = xmlTrack.SplineStartPos;
                for (int i = 0; i <= xmlTrack.Checkpoints.Length - 1; i++)
                {
                    Checkpoints.Add(xmlTrack.Checkpoints[i]);
                }
            }
            // When the crash map is missing, IsTrackReady is still set only if the file-system
            // debug flag is on.
            bool initedCrashMap = InitCrashMap();
            if (!initedCrashMap)
            {
                GameLog.Error("Init crash map failed.", null);
                if (!GameLog.IsFlagSet(Audio.DebugFlags.FileSystemTrackDataTransfer))
                {
                    m_raceState.GetCheckpoint();
                    return;
                }
            }
            IsTrackReady = true;
		}

		public void RefreshGhosts() {
			UpdateGhostAlpha();
		}
		
		public void ProcessSkiers() {
			foreach (SkierBase skier in GetSkiers()) {
				if (skier != null) {
					skier.Rebuild();
				}
			}	
		}
		
		/// <summary>
		/// Every skier is torn down and the list emptied. AccumulatedTime starts at -1, so Update
		/// needs one second more frame time than the clock has simulated before any step runs;
		/// until then the truncated step count is zero or negative and the loop is skipped.
		/// </summary>
		public void Reset() {

			foreach(SkierBase skier in GetSkiers()) {
				skier.Teardown();
			}
			GetSkiers().Clear();
			
			SetPlayerSkier(null);
			AccumulatedTime = -1.0f;
			// Zeroing StepCount matters because finish ticks are compared against it.
			GetClock().StepCount = 0;
			GetClock().Reset();

            if (GetPhysics() != null)
            {
                GetPhysics().AddAllToWorld();
            }
		
			if (m_smoothFollow != null) {
				m_smoothFollow.SetFollowBody(null);
			}
			SetRunning(false);
		}
		
		public void ResetSkiers() {
			foreach(SkierBase skier in GetSkiers()) {
				skier.Reset();
			}	
		}
		
		public void SetPlayerSkierPosition(int value)
		{
            if (GetPlayerSkier() != null)
            {
                // The value is passed to the skier as its random seed.
                GetPlayerSkier().SetRandomSeed(value);
            }
		}
		
		public void SetCamera(SkierController skier, bool isFirstPerson) { SetFirstPerson(skier, isFirstPerson); }

		/// <summary>
		/// Returns at once if the camera is already in the requested mode, so the skier's renderers
		/// are then left as they are; a null skier only switches the camera. First person turns off
		/// the LOD component, all its LOD renderers, the listed renderers and the material
		/// switchers. Switching back re-enables the LOD component, the listed renderers and the
		/// switchers, and leaves the individual LOD renderers to the LOD component.
		/// </summary>
		public void SetFirstPerson(SkierBase skier, bool isFirstPerson) {

			if (isFirstPerson == m_smoothFollow.IsFirstPerson) {
				return;
			}
			
			m_smoothFollow.SetFirstPerson(isFirstPerson);
			
			if (skier == null) {
				return;
			}

            GameObject skierModelRoot = skier.Setup.MeshesRoot.gameObject;
            LevelOfDetail lod = skierModelRoot.GetComponent<LevelOfDetail>();
            lod.enabled = !isFirstPerson;
			foreach (Renderer renderer in skier.Setup.RenderersToDisableForFirstPersonMode)
			{
				renderer.enabled = !isFirstPerson;
			}
			
			// Turn off LoDs if necessary
			if (isFirstPerson) {
				foreach(Renderer render in lod.Lods) {
					render.enabled = false;
				}
			}
			
			// turn off any MaterialSwitchers
			MaterialSwitcher[] switchers = skier.Setup.SkierAnimationRoot.GetComponents<MaterialSwitcher>();

			foreach (MaterialSwitcher switcher in switchers)
			{
				switcher.enabled = !isFirstPerson;
			}
			
		}
		
		public void StartSkiers()
		{
            SetRunning(true);
			foreach(SkierBase skier in GetSkiers()) {
				skier.Start();
			}
		}
		
		/// <summary>
		/// Splits are read for every skier before the tick count advances, then every skier updates
		/// its frame, then the follow camera ticks by one fixed step.
		/// </summary>
		protected void StepSimulation()
		{
			foreach(SkierBase skier in GetSkiers()) {
				skier.ReadSplits();
			}
			
			GetClock().StepCount++;
			
			foreach(SkierBase skier in GetSkiers()) {
				skier.UpdateFrame();
			}
			
			m_smoothFollow.OnTick(GetClock().TimeStep);

		}
		
		/// <summary>
		/// Only the first recorded tick is kept; later calls never overwrite a positive FinishTick.
		/// This requires a player skier.
		/// </summary>
		public void RecordFinishTick() {
			if (GetPlayerSkier().Race.FinishTick <= 0) {
				GetPlayerSkier().Race.FinishTick = GetClock().StepCount;
			}			
		}
		
		public void StopRace()
		{
			RecordFinishTick();
			m_smoothFollow.SetFollowBody(null);
            SetRunning(false);
			foreach(SkierBase skier in GetSkiers()) {
				skier.StopShadow();
			}
		}
		
		/// <summary>
		/// While not running, skiers are still simulated each frame with the last stored
		/// FrameDeltaTime (0 before the first run) at full interpolation.
		/// </summary>
		public void Update() {
            if (!IsRunning())
            {
                foreach (SkierBase skier in GetSkiers())
                {
                    skier.Simulate(FrameDeltaTime, 1f);
                }
                return;
            }

            FrameDeltaTime = Time.deltaTime;

            if (m_physxTime.PhysicsInitPending)
            {
                // While physics initialization is pending, the controller's elapsed time replaces
                // the frame delta.
                FrameDeltaTime = m_physxTime.GetInitElapsed();
            }

            if (FrameDeltaTime > MaxFrameDelta)
            {
                FrameDeltaTime = MaxFrameDelta;
            }

            AccumulatedTime += FrameDeltaTime;
            float timeOffset = AccumulatedTime - GetClock().GetSimulatedTime();

            // With 0.08 s of frame time not yet simulated, 0.08 / (1/30) is 2.4, so two steps run.
            // If each step advances simulated time by one TimeStep, about 0.0133 s remains, which
            // gives an interpolation of 0.4 below.
            int stepCount = (int)(timeOffset / GetClock().TimeStep);

            if (GameLog.IsDebug())
            {
                // These overrides ignore elapsed time: debug runs 50 steps per frame and the speed
                // bonus runs 10.
                stepCount = 50;
            }
            else if (GameLog.HasSpeedBonus)
            {
                stepCount = 10;
            }

            for (int i = 0; i < stepCount; ++i)
            {
                StepSimulation();
            }

            if (stepCount > 0)
            {
                SkiToHudProxy();
            }

            // The leftover fraction of a step, clamped to 0..1, blends skier poses and the camera
            // between ticks.
            float interpolation = (AccumulatedTime - GetClock().GetSimulatedTime()) / GetClock().TimeStep;
            interpolation = Mathf.Max(0f, interpolation);
            interpolation = Mathf.Min(1f, interpolation);

            foreach (SkierBase skier in GetSkiers())
            {
                // For other skiers, a ghost is hidden once the clock has passed its finish tick.
                // Otherwise it is hidden beyond MaxLodDistance and shown again inside it, using
                // squared distances; at exactly that distance its state is left unchanged.
                if (skier != GetPlayerSkier() && GetPlayerSkier() != null)
                {
                    int finishTick = skier.Race.FinishTick;
                    if (finishTick > 0 && finishTick < GetClock().StepCount)
                    {
                        // don't show it
                        if (!skier.IsHidden)
                        {
                            skier.HideModel();
                        }
                    }
                    else
                    {
                        Vector3F position = skier.Pose.GetPosition();
                        Vector3 distance = position.ToVector3() - GetPlayerSkier().Pose.GetPosition().ToVector3();

                        if (!skier.IsHidden && distance.sqrMagnitude > skier.MaxLodDistance * skier.MaxLodDistance)
                        {
                            skier.HideModel();
                        }
                        else if (skier.IsHidden && distance.sqrMagnitude < skier.MaxLodDistance * skier.MaxLodDistance)
                        {
                            skier.ShowModel();
                        }
                    }
                }
                else if (skier == GetPlayerSkier())
                {
                    int finishTick = skier.Race.FinishTick;
                    if (finishTick > 0 && finishTick < GetClock().StepCount)
                    {
                        // Once the player's finish tick has passed, Unity's time scale is set to
                        // zero, which makes Time.deltaTime zero on later frames.
                        Time.timeScale = 0.0f;
                    }
                }
                // Every skier is simulated, hidden ones included.
                skier.Simulate(FrameDeltaTime, interpolation);
            }

            UpdateCamera(interpolation);
		}

        public void ResetStepTimer()
        {
            m_physxTime.RestoreTimeScale();
        }

        /// <summary>
        /// The physics timing is started by a skier that wants physics and is not hidden; hidden
        /// ones have PhysicsActive cleared instead. Once timing is active, every skier with physics
        /// gets its ragdoll enabled. When no skier reports IsActive, the timing is reset.
        /// </summary>
        private void SkiToHudProxy()
        {
            int activeCount = 0;
            foreach (SkierBase skier in GetSkiers())
            {
                if (!m_physxTime.PhysicsActive && skier.PhysicsActive)
                {
                    bool startIfNeeded = true;
                    if (skier.IsHidden)
                    {
                        startIfNeeded = false;
                        skier.PhysicsActive = false;
                    }

                    if (startIfNeeded)
                    {
                        m_physxTime.EnablePhysicsTiming();
                    }
                }

                if (m_physxTime.PhysicsActive && skier.PhysicsActive)
                {
                    skier.EnableRagdoll();
                }

                if (skier.IsActive())
                {
                    ++activeCount;
                }
            }

            if (m_physxTime.PhysicsActive && activeCount <= 0)
            {
                m_physxTime.ResetPhysicsTiming();
            }
        }


        /// <summary>
        /// Looks for the scene object "posMap0" and its FeatureMap; either one missing logs an
        /// error and returns false.
        /// </summary>
        private bool InitCrashMap()
		{
			GameObject crashMapObj = GameObject.Find("posMap0");
			if (crashMapObj == null)
			{
				GameLog.Error("posMap0 not found.", null);
				return false;
			}
			this.PositionMap = crashMapObj.GetComponent<FeatureMap>();
			if (this.PositionMap == null)
			{
				GameLog.Error("could not find FeatureMap on posMap0 object", null);
				return false;
			}
			return true;
		}

        /// <summary>
        /// The first-person flags are cleared before the player check, so with no player the camera
        /// keeps defaults. A reset request hands control back to the follow camera. Finished or
        /// later statuses freeze its position, relying on enum order. A crash switches to look-at
        /// once, while look-at is paused.
        /// </summary>
        private void UpdateCamera(float alpha)
        {
            m_smoothFollow.SetDeltaTime(FrameDeltaTime);
            m_smoothLookAt.ManualDeltaTime = FrameDeltaTime;
            m_smoothFollow.IsFirstPersonFlying = false;
            m_smoothFollow.FirstPersonSpeed = 0;

            if (GetPlayerSkier() == null)
            {
                return;
            }

            m_smoothFollow.IsFirstPersonFlying = GetPlayerSkier().IsLoaded();
            m_smoothFollow.FirstPersonSpeed = GetPlayerSkier().HideModel();

            if (GetPlayerSkier().ResetRequested)
            {
                if (!m_smoothLookAt.Pause)
                {
                    m_smoothLookAt.Pause = true;
                    m_smoothFollow.Pause = false;
                }
                m_smoothFollow.Reset();
                GetPlayerSkier().Pose.ClearDirty();
            }

            if (((SkierBase)GetPlayerSkier()).GetStatus() >= SkierBase.SkierStatus.FINISHED)
            {
                m_smoothFollow.FreezePosition = true;
            }

            if (((SkierBase)GetPlayerSkier()).GetStatus() == SkierBase.SkierStatus.CRASHING && m_smoothLookAt.Pause)
            {
                m_smoothLookAt.Pause = false;
                m_smoothFollow.Pause = true;
            }

            m_smoothFollow.UpdateByDeltaTime(alpha);
        }

		
	}

}
