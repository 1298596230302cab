/*
 * Drives one skier through a race on a fixed-step simulation. UpdateFrame runs UpdatePhysics,
 * which feeds player inputs and per-section air friction into the internal skier motion, steps it,
 * checks for crashes and for passed or missed flags, and then advances the track distance, split
 * timings and jump and speed records. A crash starts a countdown in CrashTimer, and when it runs
 * out Recover puts the skier back 20 units up the track. Progress is reported by appending events
 * to SkierEvents. UpdatePose writes the simulated position into Pose and CameraRig, and Simulate,
 * called per network frame, interpolates Pose into the Unity transform.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Magic.Game.Common.User;

using App.Menu;
using B;
using b;
using AppCore;
using Audio;
using App.Ipc;
using E;
using Dynamics;

namespace App.Skiing
{
	public class SkierController : SkierBase
	{
		//===========================================================================
		//    constants
		//===========================================================================

		#region constants

		private const float WIND_LINEAR_FACTOR_BEFORE = 1.1f;
		/// <summary>
		/// The two ends of the camera height lerp in UpdatePose: stance 0 gives 1.6 and stance 1
		/// gives 1.1.
		/// </summary>
		private const float SKIING_HEIGHT_BEFORE = 1.6f;

		protected const int ZeroCount = 0;
		protected const int SingleStep = 1;
		protected const float UnitScale = 1.0f;

		/// <summary>
		/// Speed given to the skier by Recover after a crash countdown ends.
		/// </summary>
		protected const int ResetSpeed = 10;
		/// <summary>
		/// Distance before a split at which RecordPreTiming emits its early event, e.g. a split at
		/// 500 triggers it at 400.
		/// </summary>
		protected const int TimeoutOffset = 100;

		/// <summary>
		/// Simulated seconds of the start phase (steering is held at zero until then), and also the
		/// crash countdown length set in Crash.
		/// </summary>
		protected const float StartDelay = 3.0f;

		/// <summary>
		/// Air friction used when no friction section applies.
		/// </summary>
		protected const float DefaultFriction = 1.0f;

		/// <summary>
		/// Speed set on race start and when leaving STARTANIMATION.
		/// </summary>
		protected const int StartSpeed = 5;

		#endregion

		//===========================================================================
		//    public variables
		//===========================================================================

		#region public variables

		public List<float> SplitTimes;

		/// <summary>
		/// Set to the speed on obstacle crashes and cleared by Recover; SkierSounds plays the crash
		/// sound only when it is above zero.
		/// </summary>
		public float CrashDistance;

		/// <summary>
		/// Sampled at the skier position in CheckCrash; no feature there, or an alpha below
		/// mGameModeModificationFactor, counts as a crash.
		/// </summary>
		public FeatureMap CrashMap;

		/// <summary>
		/// CheckFlagCollisions searches this list assuming Width grows along it, comparing it with
		/// the track distance.
		/// </summary>
		public List<WallSegment> Flags;

		public bool DebugLogging = false;

		public SplineTrack TrackSurface;

		/// <summary>
		/// Refreshed on every Simulate call from the Pose dirty flag.
		/// </summary>
		public bool ResetRequested = false;

		/// <summary>
		/// Crash, flag, split and jump logic only append here; nothing in this class removes
		/// entries.
		/// </summary>
		public List<NullPhysics> SkierEvents = new List<NullPhysics>();

		public BodyState CameraRig = new BodyState(true);

		#endregion

		//===========================================================================
		//    private variables
		//===========================================================================

		#region private variables

		private int mCurrentAirfrictionIndex;

		/// <summary>
		/// Sections are taken in array order as the track distance reaches each Position; index -1
		/// means none reached yet.
		/// </summary>
		private XmlAppTrackAirfriction[] mAirfrictions;

		// Simulation
		private VehicleState mInternalSkier;
		/// <summary>
		/// Set through SetActive and read through GetStatus; a missed flag sets it to true.
		/// </summary>
		private bool mIsCrashed;

		// physics drag slow down
		private XmlAppTrackAirfriction mAirfrictionCurrent;

		/// <summary>
		/// Holds the first spray system's minSize, captured once, because the spray code overwrites
		/// minSize every frame and would otherwise compound the scaling.
		/// </summary>
		private float? mHeadSnowParticleMinSize;
		/// <summary>
		/// Decides whether LoadBase creates SkierSounds.
		/// </summary>
		private bool mTriggerFlagSignalsAudio;
		/// <summary>
		/// Distance along TrackSurface, written by SetTrackPosition and read by FreezeBody.
		/// </summary>
		private float mSkierPositionZ;

		/// <summary>
		/// 0.4 in MINIMODE_ROWDY and 1 otherwise; the minimum CrashMap alpha that counts as
		/// on-track.
		/// </summary>
		private float mGameModeModificationFactor = 1f;

		protected float ViewHeight;
		/// <summary>
		/// True when the race already holds recorded state events, so positions are compared
		/// against them instead of recorded.
		/// </summary>
		protected bool UsesAsyncPhysics;
		protected RaceManager Course;

		/// <summary>
		/// Track distance before the current step, used to interpolate the moment a split is
		/// crossed.
		/// </summary>
		protected float PreviousPosition;

		/// <summary>
		/// Seconds left in a crash countdown; while positive, Rebuild returns true and physics
		/// stepping is skipped.
		/// </summary>
		protected float CrashTimer;

		// Time until to become non-ghost agains after missing a flag
		protected float MissedFlagTimeout;

		/// <summary>
		/// Index into SplitTimes of the next split to time; reaching the list end means finished.
		/// </summary>
		protected int NextSplitIndex;
		/// <summary>
		/// Index of the next flag that must be passed.
		/// </summary>
		protected int NextFlagIndex;
		/// <summary>
		/// First of the two adjacent flags tested by CheckFlagCollisions.
		/// </summary>
		protected int FlagWindowStart;
		/// <summary>
		/// Index into SplitTimes of the next split that gets an early event from RecordPreTiming.
		/// </summary>
		protected int NextTimeCheckIndex;

		#endregion

		//===========================================================================
		//    public methods
		//===========================================================================

		#region public methods

		public SkierController(string skierName,
				  string controlType,
				  PhysicsWorld controller,
				  RaceData gameTrackConfiguration,
				  Weather weather,
				  GameMode gameMode,
				  RaceManager simuManager, bool doTriggerFlagSounds, XmlAppTrackAirfriction[] airfrictions) :
			base(skierName, controlType, controller, gameTrackConfiguration, weather, gameMode)
		{
			Course = simuManager;
			mTriggerFlagSignalsAudio = doTriggerFlagSounds;

			// The motion is seeded with the race Credit, the same value SetRandomSeed later writes
			// to both places.
			mInternalSkier = new SkierMotion(controller, weather, gameTrackConfiguration.Credit,0 );

			mInternalSkier.ApplyInput(gameTrackConfiguration.GetSettings());

			// Recorded state events mean this run replays or follows an earlier one, so
			// UpdateFrame checks positions rather than recording them.
			bool hasServerCallbacks = this.Race.KeyEvents.GetStateEvents().Count > 0;
			if (hasServerCallbacks) {
				UsesAsyncPhysics = true;
			} else {
				UsesAsyncPhysics = false;
			}

			// Resets checkpoint times, count, distance, final time and both top-speed values
			// before any step.
			ClearRaceData();

			// Clears mIsCrashed.
			SetActive (false);


			mAirfrictions = airfrictions;

			//initialize the mCurrentAirfrictionIndex-Index
			mCurrentAirfrictionIndex = -1;

			// Example: in MINIMODE_ROWDY a CrashMap alpha of 0.5 passes (0.5 >= 0.4), while in
			// other modes it causes a crash.
			mGameModeModificationFactor = this.Mode != GameMode.MINIMODE_ROWDY ? 1.0f : 0.4f;
		}
		/// <summary>
		/// Returns mIsCrashed; base.GetStatus, used elsewhere in this class, returns the
		/// SkierStatus instead.
		/// </summary>
		public bool GetStatus() {
			return mIsCrashed;
		}

		protected void SetActive(bool v) {
			mIsCrashed = v;
		}

		/// <summary>
		/// Returns whether the motion is airborne; spray and ski sounds are suppressed while this
		/// is true.
		/// </summary>
		public bool IsLoaded() {
			return mInternalSkier.IsInAir();
		}

		public float IsActive() {
			return mInternalSkier.GetJumpLength();
		}

		public Vector3F ReadSplits() {
			return mInternalSkier.GetPosition();
		}

		public Vector3F EnableRagdoll() {
			return mInternalSkier.GetPreviousPosition();
		}

		/// <summary>
		/// Returns the motion speed, which scales spray size and ski sound volume.
		/// </summary>
		public float HideModel() {
			return mInternalSkier.GetSpeed();
		}

		public float FreezeBody() {
			return mSkierPositionZ;
		}

		protected void SetTrackPosition(float newSop)
		{
			mSkierPositionZ = newSop;
		}

		/// <summary>
		/// True while a crash countdown is running.
		/// </summary>
		protected bool Rebuild() {
			return CrashTimer > 0;
		}

		// Skier
		public override void OnRaceStart() {

			// Places the skier 5 units before the split at NextSplitIndex, so that split's
			// crossing is timed by RecordTiming; PreviousPosition is set to match so the first
			// interpolation fraction starts from here.
			this.SetTrackPosition(SplitTimes[NextSplitIndex]-5f);
			PreviousPosition = this.FreezeBody ();
			PlaceOnTrack();
			mInternalSkier.SetSpeed(StartSpeed);
		}

        public override void Teardown()
        {
            base.Teardown();

            // Sounds exists only when flag sounds were enabled in LoadBase, hence the null check.
            if (this.Sounds != null)
            {
                this.Sounds.ReleaseClip();
                this.Sounds = null;
            }
        }

		public override void UpdateFrame() {

			// Update internal status
			UpdatePhysics();

			if (!UsesAsyncPhysics) {
				// Every 300 steps (0, 300, 600, ...) the position is recorded as a key state; in
				// async mode the recorded state for this step is compared and a mismatch is only
				// logged, never corrected.
				if (this.World.StepCount % 300 == 0) {
					this.Race.KeyEvents.AddState(this.World.StepCount, this.mInternalSkier.GetPosition ());
				}
			} else {


				Vector3F skierPos;
				bool posFound = this.Race.KeyEvents.ReadState (this.World.StepCount, out skierPos);
				if (posFound && skierPos != this.mInternalSkier.GetPosition()) {
					global::AppCore.GameLog.LogWarning("Physic is asynchron! " + this.World.StepCount, null);
					global::AppCore.GameLog.LogWarning(skierPos.ToString(), null);
					Vector3F mySkierPos = this.mInternalSkier.GetPosition();
					global::AppCore.GameLog.LogWarning(mySkierPos.ToString(), null);
				}
			}

			this.UpdatePose (false);

			this.Animator.SteerTarget = this.mInternalSkier.GetSideSlope();
			this.Animator.Turning = this.mInternalSkier.IsInAir ();

			this.Animator.TargetLean = this.mInternalSkier.SteerAnalogInput;
			this.Animator.TargetRoll = this.mInternalSkier.SteerDigitalInput;

			float throttle;

			// The animator gets a throttle of -1 for the first 1.5 simulated seconds.
			if (this.World.GetSimulatedTime() > 1.5f) {
				throttle = this.ThrottleInput;
			} else {
				throttle = -1;
			}

			// During the missed-flag timeout the animator shows the grip the physics used, which
			// ApplyInputs sets to -0.5 while the timeout runs.
			if (this.MissedFlagTimeout > 0)
			{
				throttle = this.mInternalSkier.Grip;
			}

			this.Animator.TargetExtension = throttle;

			if (this.ShadowBlob != null)
			{
				Vector3F headCenter = this.mInternalSkier.GetGroundPoint();
				// The shadow is drawn 0.15 above the ground point.
				headCenter.Y = headCenter.Y + 0.15f;
				this.ShadowBlob.SetFrames(headCenter, this.mInternalSkier.GetGroundNormal(), this.mInternalSkier.GetDistance());
			}
			// Particle Skispray
			var speedDif = Mathf.Abs(mInternalSkier.SmoothedSlip - mInternalSkier.SmoothedFriction);
			// Spray only while on the ground, outside a crash countdown, and when slip and
			// friction differ by more than 5.
			if (!this.IsLoaded() && !this.Rebuild() && speedDif > 5) {

                if(!this.mHeadSnowParticleMinSize.HasValue) {
                    if(this.Setup.SkierSnowParticles.Length > 0) {
                        this.mHeadSnowParticleMinSize = this.Setup.SkierSnowParticles[0].minSize;
                    } else {
                        this.mHeadSnowParticleMinSize = 0.5f;
                    }
                }

				// Speed 15 gives 0.5, speed 35 gives 1.5 which is clamped to 1.25, and speed 5
				// gives 0 which is raised to 0.5.
				var f = (this.HideModel() - 5) / 20.0f;
				f = Mathf.Clamp(f, 0.5f, 1.25f);

				var skierDirection = mInternalSkier.GetRight();

				// Sideways part scaled by the slip difference and f halved, plus the unit forward
				// direction.
				var theSpeed = (skierDirection.ToVector3() * speedDif * f*0.5f)+ mInternalSkier.GetForward().ToVector3();
				
				// A difference of 10 gives 0.5; 20 or more gives 1.
				var speedFactor = speedDif / 20;
				speedFactor = Mathf.Clamp(speedFactor, 0, 1);

				var weatherFactor = 1f;

				if (this.Weather == Weather.ICE) {
					weatherFactor = 0.8f;
				} else if (this.Weather == Weather.SNOW) {
					weatherFactor = 1.2f;
				}

				// When friction exceeds slip the whole velocity, forward part included, is
				// reversed.
				if (mInternalSkier.SmoothedSlip - mInternalSkier.SmoothedFriction < 0) {
					theSpeed *= -1;
				}

				foreach (var particleSystem in this.Setup.SkierSnowParticles) {
                    // Example: stored min 0.5, f 1, speedFactor 0.5, snow 1.2 gives size 0.3 for
                    // both min and max.
                    var localSize = this.mHeadSnowParticleMinSize.Value * f * speedFactor * weatherFactor;
					particleSystem.minSize = localSize;
					particleSystem.maxSize = localSize;
					particleSystem.worldVelocity = theSpeed;

					particleSystem.Emit(1);
				}
			}

			// The base frame update runs after all pose and animator values are written.
			base.UpdateFrame();
		}


		//Skier
		public override void Simulate(float t, float dtNetworkFrame)
		{
			// A dirty position in Pose signals a reset; it is cleared here, the animator is reset
			// and the shadow is placed with zero distance.
			this.ResetRequested = this.Pose.GetDirtyPosition();

			if (this.ResetRequested)
			{
				this.Pose.ClearDirty ();
				this.Animator.Reset();
				if (this.ShadowBlob != null)
				{
					this.ShadowBlob.SetFrames(mInternalSkier.GetGroundPoint(), mInternalSkier.GetGroundNormal(), 0f);
					this.ShadowBlob.SetFrames(mInternalSkier.GetGroundPoint(), mInternalSkier.GetGroundNormal(), 0f);
				}
			}

			// Pose is interpolated by the network frame delta and copied into the Unity transform
			// before the base simulation runs.
			Vector3F interOldPos = this.Pose.InterpolatePosition(dtNetworkFrame);
			this.BaseTransform.position = interOldPos.ToVector3();

			Quaternion2 tmpNewRot = this.Pose.InterpolateRotation(dtNetworkFrame);
			this.BaseTransform.rotation = tmpNewRot.ToQuaternion();

			base.Simulate (t, dtNetworkFrame);

			if (this.ShadowBlob != null)
			{
				this.ShadowBlob.UpdateManual(dtNetworkFrame);
			}
		}



		public override void LoadBase()
		{
			base.LoadBase();
			// Without flag sounds no SkierSounds exists, which Teardown handles.
			if(this.mTriggerFlagSignalsAudio) {
				Sounds = new SkierSounds(this, this.Weather);
			}
		}

		public override void ShowModel() {
			// During a crash countdown only IsHidden is cleared instead of running the base
			// ShowModel.
			if (this.Rebuild()) {
                IsHidden = false;
			} else {
				base.ShowModel();
			}
		}

		// Race
		public override void Start() 
		{
			base.Start();
			// UpdatePhysics turns STARTANIMATION into STARTING on its next step and sets
			// StartSpeed.
			base.SetStatus(SkierStatus.STARTANIMATION);
		}

		// Extern Call
		public void ApplyPose(Vector3F newPosition, Quaternion2 newRotation)
		{
			// Pose takes the position the motion reports after PlaceAt, together with the given
			// rotation.
			this.mInternalSkier.PlaceAt(newPosition, newRotation);

			this.Pose.SetPosition(mInternalSkier.GetPosition());
			this.Pose.SetRotation(newRotation);
		}

		public void SetupSkier()
		{
			this.SetTrackPosition(this.Course.StartDistance);
			this.PreviousPosition = this.FreezeBody();
			PlaceOnTrack();
		}

		public void SetRandomSeed(int restartTiming)
		{
			// The seed is stored in the race data and in the motion, keeping both in step.
			this.Race.Credit = restartTiming;
			this.mInternalSkier.SetSeed(restartTiming);
		}

		public void ApplySettings(RaceSettings newLine)
		{
			// Settings go to both the race data and the motion, as in the constructor.
			this.Race.SetSettings (newLine);
			this.mInternalSkier.ApplyInput(newLine);
		}

		#endregion

		//===========================================================================
		//    Private Methods
		//===========================================================================

		#region private methods

		#region setting skier into start position

		private void PlaceOnTrack()
		{
			// Only the flat tangent direction is kept (height and tangent Y set to 0), so the
			// start heading ignores slope.
			Vector3F startPos = this.TrackSurface.GetPointAt(this.FreezeBody());

			startPos.Y = 0;
			float skierStartRotationZ = this.TrackSurface.GetParameterAt(this.FreezeBody());
			Vector3F dirStart;
			this.TrackSurface.GetTangent(out dirStart, skierStartRotationZ);
			dirStart.Y = 0;
			dirStart.Normalize();

			// Right axis is up crossed with forward; forward crossed with right then gives the
			// third axis, and the basis is built from them in the order right, that axis, forward.
			Vector3F dirStart2 = Vector3F.Cross(Vector3F.UpVector, dirStart);

			Vector3F cross = Vector3F.Cross(dirStart,dirStart2);
			Vector3F b = dirStart;

			dirStart2.Normalize();
			cross.Normalize();
			b.Normalize();

			Basis3 _rot = new Basis3(ref dirStart2, ref cross,ref b, true);

			this.mInternalSkier.PlaceAt(startPos,Quaternion2.FromBasis(_rot));

			// A fresh placement ends any missed-flag slowdown.
			this.MissedFlagTimeout = 0;

			// Snap mode writes Pose and CameraRig directly, so the view jumps instead of
			// interpolating.
			this.UpdatePose (true);
		}

		#endregion

		#region Game logic

		#region Out of Track checks

		/// <summary>
		/// Checks run in order: ground obstacle, backwards motion, crash map, look-ahead ray, then
		/// flags; the first match calls Crash and returns true, which makes UpdatePhysics skip
		/// progress for this step.
		/// </summary>
		private bool CheckCrash()
		{
			if (this.mInternalSkier.GetGroundHit().material.MaterialId == SurfaceMaterialIds.OBSTACLE)
			{
				global::AppCore.GameLog.Log(LogCat.PHYSICS, "Skicrash: ground obstacle.", null);
				this.CrashDistance = this.mInternalSkier.GetVelocity().Magnitude();
				Crash();
				return true;
			}

			// Flat speed below -5 means moving backwards; velocity is zeroed before crashing.
			if (this.mInternalSkier.GetFlatSpeed() < -5)
			{
				global::AppCore.GameLog.Log(LogCat.PHYSICS, "Skicrash: backwards driving", null);
				this.mInternalSkier.SetVelocity(Vector3F.ZeroVector);
				Crash();
				return true;
			}

			if (this.CrashMap != null)
			{
				UnityEngine.Color ptp;
				bool flag = this.CrashMap.GetFeature(this.mInternalSkier.GetPosition(), out ptp, false);
				// Crashes when no feature is found or its alpha is below the mode factor.
				if (!flag || !(ptp.a >= this.mGameModeModificationFactor))
				{
					global::AppCore.GameLog.Log(LogCat.PHYSICS, "Skicrash: crashmap", null);
					Crash();
					return true;
				}
			}
			// The ray starts 0.5 above the previous position and ends ahead of the current one,
			// also 0.5 up.
			Vector3F rayStart = new Vector3F(0.0f, 0.5f, 0.0f);
			Vector3F sprayLocation = this.mInternalSkier.GetPreviousPosition()+ rayStart;
			float currentSkierSpeed = this.mInternalSkier.GetVelocity().Magnitude();
			// Below speed 1 the forward direction is used, since a near-zero velocity gives no
			// usable direction.
			Vector3F spraydir = ((currentSkierSpeed >= 1.0f) ? this.mInternalSkier.GetVelocity() : this.mInternalSkier.GetForward());
			spraydir.Normalize();
			// Example: speed 10 gives 0.5 and a ray reach of 3; speed 25 clamps to 1 and a reach
			// of 5.
			float xzspeed = currentSkierSpeed / 20;
			xzspeed = MathUtil.Min(1.0f, xzspeed);
			xzspeed = MathUtil.Max(0.0f, xzspeed);
			float spraylength = 1.0f + (4.0f * xzspeed);
			Vector3F sprayDestination = this.mInternalSkier.GetPosition() + (spraydir * spraylength);
			sprayDestination += rayStart;
			// The first body of the "trackColl" group is set sleeping only for the duration of the
			// ray cast and restored right after.
			this.Course.GetPhysics().physicGroups["trackColl"][0].SetSleeping(true);

			CollisionResult sprayHit;
			bool found = this.World.CastRay(out sprayHit, sprayLocation, sprayDestination);
			this.Course.GetPhysics().physicGroups["trackColl"][0].SetSleeping(false);

			if (found && sprayHit.material.MaterialId == SurfaceMaterialIds.OBSTACLE)
			{
				global::AppCore.GameLog.Log(LogCat.PHYSICS, "Skicrash: obstacle", null);
				this.CrashDistance = this.mInternalSkier.GetVelocity().Magnitude();
				Crash();
				return true;
			}



			// Flag collisions are not checked in MINIMODE_ROWDY.
			if (this.Mode != GameMode.MINIMODE_ROWDY)
			{
				if (this.CheckFlagCollisions())
				{
					return true;
				}
			}

			return false;
		}

		private bool CheckFlagCollisions()
		{
			// During a crash countdown this reports a hit, so CheckCrash stops further checks.
			if (this.Rebuild())
			{
				return true;
			}
			// Moves the window so Flags[num] is the last flag at or behind the distance, capped at
			// Count-2 so num+1 stays valid; example with Widths 0, 50, 100, 150 and distance 120:
			// num goes 0, 1, 2 and stops, testing flags 2 and 3.
			int num = this.FlagWindowStart;
			while (num < this.Flags.Count - 2 && this.Flags[num + 1].Width < this.FreezeBody())
			{
				num++;
			}
			while (num > 0 && this.Flags[num].Width > this.FreezeBody())
			{
				num--;
			}
			this.FlagWindowStart = num;
			int num2 = 0;
			WallSegment.ContactSide y;
			while (num2 < 2)
			{
				WallSegment basicFlag = this.Flags[this.FlagWindowStart + num2];
				bool outbound;
				if (basicFlag.TestCollision(this, out y, out outbound))
				{
					// Any outbound contact sets UpdateRequested, which stays set.
					this.UpdateRequested |= outbound;
					switch (y)
					{
					// Only hits on a flag's start or end cap crash here; other sides are left to
					// CheckNextFlag.
					case WallSegment.ContactSide.StartCap:
					case WallSegment.ContactSide.EndCap:
						global::AppCore.GameLog.Log(LogCat.PHYSICS, string.Concat(new object[]
						{
						"Skicrash: flag2: ", 
						this.NextFlagIndex, 
						" ", 
						y
						}), null);
						Crash();
						return true;
					default:
						break;
					}
				}
				num2++;
			}
			return false;
		}

		/*
			Check if Flag Missed or if it was hit
			Set Timout
		*/
		private void CheckNextFlag()
		{
			// Every flag has been handled.
			if (this.NextFlagIndex >= this.Flags.Count)
			{
				return;
			}
			WallSegment basicFlag = this.Flags[this.NextFlagIndex];
			WallSegment.ContactSide y;
			bool outbound;
			if (basicFlag.TestCollision(this, out y, out outbound))
			{
				this.UpdateRequested |= outbound;
				switch (y)
				{
				// Passing along the flag advances to the next one.
				case WallSegment.ContactSide.Along:
					global::AppCore.GameLog.Log(LogCat.PHYSICS, "flag passed: " + this.NextFlagIndex, null);
					this.NextFlagIndex++;
					break;
				case WallSegment.ContactSide.StartCap:
				case WallSegment.ContactSide.EndCap:
					global::AppCore.GameLog.Log(LogCat.PHYSICS, "Skicrash: flag" + this.NextFlagIndex, null);
					Crash();
					return;
				case WallSegment.ContactSide.Behind:
				case WallSegment.ContactSide.Ahead:
				{
					global::AppCore.GameLog.Log(LogCat.PHYSICS, string.Concat(new object[]
					{
					"flag missed: ", 
					this.NextFlagIndex, 
					" ", 
					y
					}), null);
					// While base.IsLoaded is true the miss is not counted, and the same flag is
					// tested again next step.
					if (base.IsLoaded())
					{
						break;
					}
					// A miss records whether the skier was behind, advances the flag, starts a 1.5
					// second slowdown and sets mIsCrashed.
					MissedFlagEvent stumbled = new MissedFlagEvent(this.NextFlagIndex, y == WallSegment.ContactSide.Behind);
					this.SkierEvents.Add(stumbled);
					this.NextFlagIndex++;
					this.MissedFlagTimeout = 1.5f;
					this.SetActive(true);
					 break;
				}
				case WallSegment.ContactSide.None:
					break;
				}
			}
		}

		private void Crash()
		{
			// A finished skier is only hidden, with no crash state or event.
			if (base.GetStatus() == SkierStatus.FINISHED)
			{
				base.HideModel();
				return;
			}
			if (base.GetStatus() != SkierStatus.CRASHING)
			{
				global::AppCore.GameLog.A(LogCat.PHYSICS, "crashing");
				base.SetStatus(SkierStatus.CRASHING);
			}
			// A new countdown, event and CheckpointCount increment happen only when no countdown
			// is running and base.IsLoaded is false, so repeated calls in one crash count once.
			if (this.CrashTimer <= 0f && !base.IsLoaded())
			{
				EmptyEvent crash = new EmptyEvent();
				this.SkierEvents.Add(crash);
				this.Race.CheckpointCount++;
				this.CrashTimer = StartDelay;
				base.SetRacing(true, this.mInternalSkier.GetVelocity());
			}
		}

		#endregion

		#region Clock State

		/*
			Cleaning up and writing down previous user data
		*/

		private void ClearRaceData()
		{
			this.Race.CheckpointTimes.Clear();
			this.Race.CheckpointCount = 0;
			this.Race.Distance = 0;
			this.Race.FinalTime = 0;
			this.Race.SetTopSpeed(0);
			((App.Menus.RaceData)this.Race).SetTopSpeed(0);
		}

		private void Finish()
		{
			// Status is only raised to FINISHED, never lowered from a later status.
			this.IsReady = true;
			if (base.GetStatus() < SkierStatus.FINISHED)
			{
				base.SetStatus(SkierStatus.FINISHED);
			}
		}

		#endregion

		#region Timing

		private bool RecordTiming()
		{
			float splitDistance = this.SplitTimes[this.NextSplitIndex];
			if (this.FreezeBody() >= splitDistance)
			{
				// Crossing time is interpolated inside the step: previous 95, now 105, split 100
				// gives fraction 0.5; at 10 s with step 0.02 that is 10.01 s, or 10010 ms.
				float mPrevTime = this.World.GetSimulatedTime();

				// compute fractional
				float fraction = (splitDistance - this.PreviousPosition) / (
					(this.FreezeBody() - this.PreviousPosition));

				float interpolatedSeconds = mPrevTime + (this.World.TimeStep * fraction);

				int interpolatedMillis = (int)(interpolatedSeconds * 1000);

				RaceEvent recordTiming = new RaceEvent(NextSplitIndex, interpolatedMillis, false);
				this.SkierEvents.Add(recordTiming);

				this.Race.CheckpointTimes.Add(interpolatedMillis);

				this.NextSplitIndex++;
				// The last split is the finish; its time becomes FinalTime and, in seconds, the
				// course AccumulatedTime.
				if (this.NextSplitIndex >= this.SplitTimes.Count)
				{
					global::AppCore.GameLog.A(LogCat.PHYSICS, "Finish, finaltime = " + interpolatedMillis);
					this.Race.FinalTime = interpolatedMillis;
					this.Course.AccumulatedTime = interpolatedMillis / 1000f;

					Finish();
				}
				// Returning true lets UpdateProgress time several splits crossed in one step.
				return true;
			}
			return false;
		}

		private void RecordPreTiming()
		{
			if (this.NextTimeCheckIndex >= this.SplitTimes.Count && this.NextTimeCheckIndex > this.NextSplitIndex)
			{
				return;
			}
			// Fires once per split when the skier is within TimeoutOffset of it, carrying
			// NextSplitIndex and time 0.
			float num = this.SplitTimes[this.NextTimeCheckIndex] - TimeoutOffset;
			if (this.FreezeBody() >= num)
			{
				RaceEvent record_timing = new RaceEvent(this.NextSplitIndex, 0, true);
				this.SkierEvents.Add(record_timing);
				this.NextTimeCheckIndex++;
			}
		}

		private void Recover()
		{
			base.SetStatus(SkierStatus.RACING);
			base.SetRacing(false, Vector3F.ZeroVector);
			this.Course.UpdateGhostAlpha();
			this.CrashDistance = 0.0f;
			// Moves back 20 units, clamped at 0: distance 12 gives -8, which becomes 0.
			this.SetTrackPosition(this.FreezeBody() - 20f);
			if (this.FreezeBody() < 0.0f)
			{
				this.SetTrackPosition(0.0f);
			}
			this.PreviousPosition = this.FreezeBody();
			this.PlaceOnTrack();
			this.mInternalSkier.SetSpeed(ResetSpeed);
		}

		#endregion

		#endregion

		#region physics Logic

		private void UpdatePhysics()
		{
			// Once a finish tick is set, steps after it do nothing.
			if (this.Race.FinishTick > 0 && this.World.StepCount > this.Race.FinishTick)
			{
				return;
			}
			if (base.GetStatus() == SkierStatus.STARTANIMATION)
			{
				// ok., slow start.
				this.mInternalSkier.SetSpeed(StartSpeed);
				base.SetStatus(SkierStatus.STARTING);
			}
			else if (base.GetStatus() == SkierStatus.STARTING && this.World.GetSimulatedTime() > StartDelay)
			{
				base.SetStatus(SkierStatus.RACING);
			}

			float tFrameDelta = this.World.TimeStep;

			// During a crash countdown the motion is not stepped; when it reaches zero Recover
			// runs and the step ends.
			if (this.CrashTimer > 0f)
			{
				this.CrashTimer -= tFrameDelta;
				if (this.CrashTimer <= 0.0f)
				{
					Recover();
				}

				return;
			}

			if (MissedFlagTimeout > 0.0f)
			{
				MissedFlagTimeout -= tFrameDelta;
			}

			// Inputs and friction must be set before Step so they act in this step.
			ApplyInputs();
			UpdateAirFriction();

			this.mInternalSkier.Step();

			if (!this.mInternalSkier.HasGround)
			{
				global::AppCore.GameLog.Log(LogCat.PHYSICS, "Skicrash: missing ground", null);
				Crash();
				return;
			}


			if (CheckCrash())
			{
				return;
			}


			// While base.IsLoaded is true, flags and progress are not updated.
			if (base.IsLoaded())
			{
				return;
			}

            if (this.Mode != GameMode.MINIMODE_ROWDY)
            {
                CheckNextFlag();
            }

			UpdateProgress();
		}

		private void UpdateProgress()
		{
			UpdateTrackPosition();
			RecordPreTiming();
			// Keeps timing splits until one is not yet reached or all are done.
			while (this.NextSplitIndex < this.SplitTimes.Count)
			{
				if (!RecordTiming())
				{
					break;
				}
			}

			// save highscores
			if (!this.mInternalSkier.IsInAir() && this.mInternalSkier.WasInAir())
			{
				int bestMillis = (int)(this.mInternalSkier.GetJumpLength() * 1000f);
				if (bestMillis > this.Race.GetCheckpoint())
				{
					this.Race.SetTopSpeed(bestMillis);
				}
			}
			// Speed times 1000 is kept as the RaceData top speed when higher.
			int topMillis = (int)(this.mInternalSkier.GetSpeed() * 1000f);
			if (topMillis > ((App.Menus.RaceData)this.Race).GetTopSpeed())
			{
				((App.Menus.RaceData)this.Race).SetTopSpeed(topMillis);
			}

			if (this.mInternalSkier.IsInAir())
			{
				// An event fires when an airborne jump first reaches 10 (e.g. 9.8 then 10.1), and
				// again on landing after a jump of 10 or more.
				if (this.mInternalSkier.GetPreviousJumpLength() < 10.0f && this.mInternalSkier.GetJumpLength() >= 10.0f)
				{
					StatusEvent statusEvent = new StatusEvent(this.mInternalSkier.IsInAir(), this.mInternalSkier.GetJumpLength());
					this.SkierEvents.Add(statusEvent);
				}
			}
			else if (this.mInternalSkier.WasInAir() && this.mInternalSkier.GetPreviousJumpLength() >= 10.0f)
			{
				StatusEvent statusEvent = new StatusEvent(this.mInternalSkier.IsInAir(), this.mInternalSkier.GetJumpLength());
				this.SkierEvents.Add(statusEvent);
			}

		}

		private void UpdateTrackPosition()
		{
			this.PreviousPosition = this.FreezeBody();

			if (this.Mode == GameMode.MINIMODE_ROWDY)
			{
				// MINIMODE_ROWDY searches the whole track for the nearest point.
				float xx = this.TrackSurface.GetNearestDistance (mInternalSkier.GetPosition(), false);
				this.SetTrackPosition (xx);
			}
			else
			{

				// Search window around the last distance: a move of 3 gives range 6, so the window
				// is distance minus 7 to plus 7, clamped to the track length.
				float dist = (mInternalSkier.GetPosition() - mInternalSkier.GetPreviousPosition()).Magnitude();
				float range = dist * 2f;
				float left = this.FreezeBody() - range - 1f;
				float right = this.FreezeBody() + range + 1f;

				left = MathUtil.Max(left, 0f);
				left = MathUtil.Min(left, this.TrackSurface.GetLength());

				right = MathUtil.Max(right, 0f);
				right = MathUtil.Min(right, this.TrackSurface.GetLength());

				float xx = this.TrackSurface.GetNearestDistance (mInternalSkier.GetPosition(), left, right, false);
				this.SetTrackPosition (xx);
			}

			// Race distance is the track distance truncated to an integer.
			this.Race.Distance = (int)FreezeBody();
		}

		/// <summary>
		/// The section index only moves forward, by at most one in each of the two blocks per call,
		/// once the track distance reaches the next Position; example with Positions 0 and 200 at
		/// distance 50 from index -1: index becomes 0 and friction is section 0's.
		/// </summary>
		private void UpdateAirFriction()
		{
			float fric = DefaultFriction;
			if (this.mAirfrictions != null)
			{
				// Fetch Current Airfriction
				if (this.mCurrentAirfrictionIndex >= 0)
				{
					this.mAirfrictionCurrent = this.mAirfrictions[this.mCurrentAirfrictionIndex];
				}

				if (this.mCurrentAirfrictionIndex + 1 < this.mAirfrictions.Length)
				{
					XmlAppTrackAirfriction next = this.mAirfrictions[this.mCurrentAirfrictionIndex + 1];
					if (next != null)
					{
						if (this.FreezeBody() >= next.Position)
						{
							this.mAirfrictionCurrent = next;
							this.mCurrentAirfrictionIndex = this.mCurrentAirfrictionIndex + 1;
						}
					}
				}
				if (this.mAirfrictionCurrent != null)
				{
					fric = this.mAirfrictionCurrent.Friction;
				}
			}

			if (this.mAirfrictions != null && this.mAirfrictionCurrent != null)
			{
				if (this.mCurrentAirfrictionIndex + 1 < this.mAirfrictions.Length)
				{
					XmlAppTrackAirfriction next2 = this.mAirfrictions[this.mCurrentAirfrictionIndex + 1];
					if (next2 != null && FreezeBody() >= next2.Position)
					{
						this.mAirfrictionCurrent = next2;
						this.mCurrentAirfrictionIndex = this.mCurrentAirfrictionIndex + 1;
					}
				}
				fric = this.mAirfrictionCurrent.Friction;
			}

			this.mInternalSkier.TrackAirFriction = fric;
		}

		private void ApplyInputs()
		{
			// Player inputs are copied first, then overridden by the start and missed-flag rules.
			this.mInternalSkier.Grip = this.ThrottleInput;
			this.mInternalSkier.SteerAnalogInput = this.SteerAnalogInput;

			this.mInternalSkier.SteerDigitalInput = this.SteerDigitalInput;
			this.mInternalSkier.JumpInput = this.JumpInput;

			if(DebugLogging)
			{
				// Values are logged as 64-bit hex patterns, which show exact bit-level values.
				global::AppCore.GameLog.Log(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", 
				                             BitConverter.DoubleToInt64Bits(ThrottleInput),
				                             BitConverter.DoubleToInt64Bits(SteerAnalogInput)),null);
			}

			// Timeline: up to 1 s grip is 0, from 1 to 3 s grip is forced to 1 unless a crash
			// countdown runs, and steering is zeroed up to 3 s.
			bool noAccel = World.GetSimulatedTime() <= 1f;
			bool doAccel = World.GetSimulatedTime() > 1f && World.GetSimulatedTime() <= StartDelay && !this.Rebuild();

			if (World.GetSimulatedTime() <= StartDelay)
			{
				mInternalSkier.SteerAnalogInput = 0;
				mInternalSkier.SteerDigitalInput = 0;
			}

			if (noAccel)
			{
				this.mInternalSkier.Grip = 0f;

			}
			else if (doAccel)
			{
				this.mInternalSkier.Grip = 1f;
			}

			// A missed-flag slowdown overrides grip to -0.5.
			if (MissedFlagTimeout > 0.0f)
			{
				this.mInternalSkier.Grip = -0.5f;
			}

			if(DebugLogging)
			{
				global::AppCore.GameLog.Log(string.Format("mPhysicsManager.Time={0,16:X}", 
				                             BitConverter.DoubleToInt64Bits(World.GetSimulatedTime())),null);
				global::AppCore.GameLog.Log("noAccel="+noAccel + " doAccel="+doAccel, null);
				global::AppCore.GameLog.Log(
					String.Format("mTimeoutMissedFlag={0,16:X}", 
					              BitConverter.DoubleToInt64Bits(MissedFlagTimeout)),null);

				global::AppCore.GameLog.Log(
					String.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", 
					              BitConverter.DoubleToInt64Bits(this.mInternalSkier.Grip), 
					              BitConverter.DoubleToInt64Bits(this.mInternalSkier.SteerAnalogInput)),null);
			}

			if (this.QuickRestartInput == 1)
			{
				// A quick restart puts the skier back 5 units before the current split.
				this.OnRaceStart ();
			}
		}
		#endregion

		#region 3D Prefab Update
		private void UpdatePose(bool snap = false)
		{

			Vector3F a;
			// Velocity sets the facing only when flat speed exceeds 6 and speed exceeds 3 (squared
			// 9); otherwise the forward vector is used.
			bool directionPrediction = (MathUtil.Abs (this.mInternalSkier.GetFlatSpeed ()) > 6f && this.mInternalSkier.GetVelocity ().SqrMagnitude() > 9f);
			if (directionPrediction) {
				a = this.mInternalSkier.GetVelocity ();
			} else {
				a = this.mInternalSkier.GetForward ();
			}

			var skierTurn = Quaternion.LookRotation(a.ToVector3());
			// Without an animator stance 0.5 is used, giving a view height of 1.35.
			float tmp = this.Animator == null ? 0.5f : this.Animator.GetStance();
			this.ViewHeight = Mathf.Lerp(SKIING_HEIGHT_BEFORE,
				                                WIND_LINEAR_FACTOR_BEFORE, tmp);// smooth as well
			var headOffset =  new Vector3F(0,this.ViewHeight,0);

			Vector3F cameraPos = this.mInternalSkier.GetPosition()+headOffset;

            if(snap)
            {
				this.Pose.SetPosition(this.mInternalSkier.GetPosition());
				this.Pose.SetRotation(this.mInternalSkier.GetHeading());

				this.CameraRig.SetPosition(cameraPos);
				this.CameraRig.SetRotation(this.mInternalSkier.GetHeading());
			} else {
				// Non-snap updates go through SetState, whose result Simulate later interpolates;
				// the camera turns toward the motion direction while Pose uses the heading.
				this.Pose.SetState(this.mInternalSkier.GetPosition(), this.mInternalSkier.GetHeading());
				this.CameraRig.SetState(cameraPos, new Quaternion2(skierTurn));
			}
		}
		#endregion

		#endregion
	}
}
