/*
 * Simulates a skier as a point that moves over ray-cast ground, and adds two small matrix types
 * that keep their elements in a flat row-major array. SkiPhysics is configured by ApplyInput,
 * which turns race settings and weather into squared speed, turn and balance factors, and by
 * PlaceAt, which drops the skier onto the ground below a start point. Each Step then runs
 * steering, speed, position, ground and rotation updates in that order. These share the position,
 * velocity, speed and direction fields, so each stage reads what the stage before it wrote.
 * ApplyInput must run before the first Step: balanceFactor starts at zero and divides the drag
 * constants.
 */
using System;
using AppCore;
using App.Ipc;
using App.Menu;
using Dynamics;
using Magic.Game.Common.User;

namespace App.Skiing
{
    /// \~english
    /// \brief Ski simulation on the rigid bodies physics.
    ///
    /// \~japanese
    /// \brief 剛体物理によるスキーのシミュレーション。
    public class SkiPhysics : VehicleState
    {
        /// <summary>
        /// Base drag coefficients for the three ski states chosen in UpdateSpeed (carving, gliding,
        /// skidding). Each is divided by balanceFactor and multiplied by the track and beginner air
        /// friction factors, so skidding brakes six times harder than carving at equal settings.
        /// </summary>
        protected const float CarveDragConstant = 3f;
        protected const float GlideDragConstant = 8f;
        protected const float SkidDragConstant = 18f;
        /// <summary>
        /// Used for three things: scaling Grip in UpdateSteering, as the carve friction multiplier
        /// while carving, and as the height above the ground point at which UpdateJump declares the
        /// skier airborne.
        /// </summary>
        protected const float EdgeGripThreshold = 0.1f;
        /// <summary>
        /// Carve friction multiplier used while gliding, which is the state when Grip is zero or
        /// speed is negative.
        /// </summary>
        protected const float SlideFrictionFactor = 0.075f;
        /// <summary>
        /// Used as the steering gain, as the carve friction multiplier while skidding, and as the
        /// per-second blend rate that turns airDirection toward the travel direction during a jump.
        /// </summary>
        protected const float SteerResponse = 0.05f;
        protected const float Gravity = 9.81f;
        /// <summary>
        /// Divides the quadratic drag term in UpdateSpeed and is the neutral point of the balance
        /// setting in ApplyInput.
        /// </summary>
        protected const float ReferenceSpeed = 100f;
        protected const float BeginnerSkiFactor = 0.25f;
        /// <summary>
        /// Fed to ApplyInput as the turn value in place of a setting. It gives turnFactor = (1 +
        /// (15 - 50) * 2 / 800)^2 = 0.9125^2, about 0.833.
        /// </summary>
        protected const int BaseTurnLimit = 15;
        /// <summary>
        /// Compared with the world's simulated time, in seconds of simulation: the low-speed grip
        /// boost in UpdateSpeed applies only after this much time has passed.
        /// </summary>
        protected const float SteerSmoothing = 3.0f;
        public bool DebugLogging;
        /// <summary>
        /// Set in UpdateSteering to 1 - Grip * 0.1. It shrinks the steer rate as grip rises, for
        /// example to 0.9 at Grip 1.
        /// </summary>
        float accelerateCarveFactor;
        /// <summary>
        /// Slope-along-heading times the sine of the steer rate. It is stored so that carve
        /// friction can be derived from it.
        /// </summary>
        float carve;
        /// <summary>
        /// Squared speed setting factor. It scales SteerRate, so the turn per step also grows with
        /// this setting.
        /// </summary>
        float speedFactor;
        /// <summary>
        /// Unit heading on the ground. It is also the axis that speed is signed and projected
        /// along.
        /// </summary>
        Vector3F playerDirection;
        /// <summary>
        /// Heading used while airborne. It is frozen at take-off and then eased toward the travel
        /// direction.
        /// </summary>
        Vector3F airDirection;
        /// <summary>
        /// Side axis from the last UpdateRotation. GetRight returns it.
        /// </summary>
        Vector3F sideDirection;
        /// <summary>
        /// Squared balance factor. It divides the drag constants, so a value below 1 raises drag.
        /// </summary>
        float balanceFactor;
        /// <summary>
        /// Squared turn factor. It scales the lateral carve push in UpdateSpeed.
        /// </summary>
        float turnFactor;
        /// <summary>
        /// Result of the last downward ray in UpdateGround, returned as-is by GetGroundHit even
        /// when its material did not match.
        /// </summary>
        CollisionResult groundHit;
        /// <summary>
        /// Only hits on this material update the ground point, normal, height clamp and jump state.
        /// </summary>
        int groundMaterialId;
        PhysicsWorld world;
        Vector3F position;
        Vector3F prevPosition;
        RandomGenerator random;
        Quaternion2 rotation;
        /// <summary>
        /// True when the last UpdateSpeed left a velocity longer than 2. UpdateGround uses it to
        /// decide whether a slow landing still rebuilds the heading.
        /// </summary>
        bool hasDirection;
        /// <summary>
        /// Beginner drag multiplier. ApplyInput resets it to 1 and then adjusts it.
        /// </summary>
        float airFrictionFactor;
        float speed;
        /// <summary>
        /// Signed steering angle for this step. It is negative for positive input and is used both
        /// to curve the heading and as the carve angle.
        /// </summary>
        protected float SteerRate;
        Vector3F velocity;
        Weather weather;
        /// <summary>
        /// Heading curved toward the ground normal. Its vertical component measures how steep the
        /// slope is across the skis.
        /// </summary>
        Vector3F driftDirection = Vector3F.ZeroVector;
        /// <summary>
        /// Added every step, on the ground or in the air. On the ground, the height clamp in
        /// UpdateGround then cancels the sinking it causes.
        /// </summary>
        Vector3F gravityVector = new Vector3F(0, -Gravity, 0);
        /// <summary>
        /// Starts as straight up, so the slope frame and lateral drift have a defined normal before
        /// the first ground hit.
        /// </summary>
        Vector3F groundNormal = new Vector3F(0, 1, 0);
        Vector3F groundPosition = Vector3F.ZeroVector;
        Vector3F jumpStart = Vector3F.ZeroVector;

        /// <summary>
        /// The seed makes the ±1% drag jitter repeatable. The same seed and inputs give the same
        /// sequence of random factors.
        /// </summary>
        public SkiPhysics(PhysicsWorld physicsWorld, Weather skiWeather, int seed, int materialId)
        {
            world = physicsWorld;
            weather = skiWeather;
            groundMaterialId = materialId;
            random = new RandomGenerator(seed);
        }

        public override Vector3F GetForward()
        {
            return IsInAir() ? airDirection : playerDirection;
        }

        public override Vector3F GetRight()
        {
            return sideDirection;
        }

        public override CollisionResult GetGroundHit()
        {
            return groundHit;
        }

        public override Vector3F GetGroundNormal()
        {
            return groundNormal;
        }

        public override Vector3F GetGroundPoint()
        {
            return groundPosition;
        }

        public override Vector3F GetPosition()
        {
            return position;
        }

        public override Vector3F GetPreviousPosition()
        {
            return prevPosition;
        }

        public override Quaternion2 GetHeading()
        {
            return rotation;
        }

        public override float GetSpeed()
        {
            return speed;
        }

        /// <summary>
        /// Rebuilds velocity along the current heading only, discarding any sideways or vertical
        /// part. A negative value makes velocity point backwards.
        /// </summary>
        public override void SetSpeed(float value)
        {
            speed = value;
            velocity = playerDirection * value;
        }

        public override float GetFlatSpeed()
        {
            return GetSpeed();
        }

        public override Vector3F GetVelocity()
        {
            return velocity;
        }

        /// <summary>
        /// Speed becomes the projection of the new velocity on the heading, so it can be smaller
        /// than the velocity's length or negative. For example, (3, 0, 4) with heading (0, 0, 1)
        /// gives speed 4.
        /// </summary>
        public override void SetVelocity(Vector3F value)
        {
            velocity = value;
            // Projecting keeps speed consistent with SetSpeed. SetSpeed(v) followed by GetVelocity
            // and SetVelocity round-trips to v when the heading is unit length.
            speed = velocity.Dot(playerDirection);
        }

        /// \~english
        /// \brief			Place the player on the ground below the given position
        /// \param[in]		start Position above which the ground is searched.
        /// \param[in]		orientation Initial orientation of the player.
        /// \~japanese
        /// \brief			スキーをはく時、プレイヤのバランス状態を調整する。
        public override void PlaceAt(Vector3F start, Quaternion2 orientation)
        {
            // Casts from height 5000 at the start's X and Z down to height -5000, so ground
            // anywhere in that vertical range is found whatever the start height.
            CollisionResult triggerHit;
            var skiTrigger = start;
            skiTrigger.Y = 5000f;

            var d = skiTrigger;
            // Only Y is negated, so the end point keeps the start's X and Z and the ray is
            // vertical.
            d.Y = -d.Y;

            bool raycast = world.CastRay(out triggerHit, skiTrigger, d);

            triggerHit.normal.Normalize();
            // On a miss the position is left as it was. The skier is still marked grounded and
            // stopped below.
            if (raycast) {
                position = triggerHit.position;
                prevPosition = position;
                groundPosition = triggerHit.position;
                groundNormal = triggerHit.normal;
                SetDistance(0f);
            }

            // These resets run whether or not the ray hit. Placement always leaves the skier
            // grounded, at rest, and facing the third column of the orientation's basis.
            SetInAir(false);

            speed = 0f;
            velocity = Vector3F.ZeroVector;
            playerDirection = Basis3.FromQuaternion(orientation).GetColumn(2);
            // Air heading starts equal to the ground heading so GetForward is consistent before
            // any jump.
            airDirection = playerDirection;
            // Builds rotation and sideDirection now, so the getters are valid before the first
            // Step.
            UpdateRotation();
        }

        /// <summary>
        /// Replacing the generator restarts the jitter sequence from the new seed.
        /// </summary>
        public override void SetSeed(int seed)
        {
            random = new RandomGenerator(seed);
        }

        /// \~english
        /// \brief			Calculate ski physics
        /// \~japanese
        /// \brief			スキーの物理演算を行う。
        public override void Step()
        {
            // Order matters. Steering sets SteerRate, speed uses it to set velocity, position
            // integrates that velocity, and ground then corrects the moved position.
            UpdateSteering();
            UpdateSpeed();
            UpdatePosition();

            // Doubles are logged as the hex of their 64-bit pattern, so two runs can be compared
            // exactly rather than through rounded decimal text.
            if (DebugLogging) {
                GameLog.Log(
                    string.Format("mPrevPosition X={0,16:X} Y={1,16:X} Z={2,16:X}",
                        BitConverter.DoubleToInt64Bits((double)prevPosition.X),
                        BitConverter.DoubleToInt64Bits((double)prevPosition.Y),
                        BitConverter.DoubleToInt64Bits((double)prevPosition.Z)),
                    null);
                
                GameLog.Log(
                    string.Format("mPosition X={0,16:X} Y={1,16:X} Z={2,16:X}",
                        BitConverter.DoubleToInt64Bits((double)position.X),
                        BitConverter.DoubleToInt64Bits((double)position.Y),
                        BitConverter.DoubleToInt64Bits((double)position.Z)),
                    null);
            }

            // A miss means no ground within 1000 units above or below. The skier is then stopped
            // and the rotation is not updated for this step.
            HasGround = UpdateGround();

            if (!HasGround) {
                velocity = Vector3F.ZeroVector;
                speed = 0f;
                return;
            }

            UpdateRotation();
        }

        public override void ApplyInput(RaceSettings settings)
        {
            // Speed, balance and weather only set the factors. The speed value is clamped below
            // after the beginner adjustment has already used the raw value.
            float speedValue = settings.SpeedValue;
            float turnValue = BaseTurnLimit;
            float balanceValue = settings.BalanceValue;
            // Reset here so repeated calls do not stack the beginner adjustment.
            airFrictionFactor = 1f;


            if (settings.IsSpeedValid()) {
                GameLog.A(LogCat.PHYSICS, "Beginner Ski!");
                // Maps the raw speed value onto an offset where 50 is neutral. For example, 70
                // gives (70 - 50) / 50 = 0.4, so airFrictionFactor = 1 + 0.25 * 0.4 = 1.1, and 30
                // gives 0.9.
                float beginnerOffset = speedValue - 50f;
                beginnerOffset /= 50f;
                airFrictionFactor += (BeginnerSkiFactor * beginnerOffset);
                GameLog.A(LogCat.PHYSICS, "ski airfriction factor: " + airFrictionFactor);
            }

            // Caps the value at 50, so speedFactor before squaring is at most 1. For example, 30
            // gives (30 - 50) * 2 = -40, then 1 - 40/200 = 0.8, squared to 0.64.
            if (speedValue > 50f) {
                speedValue = 50f;
            }

            const float scale = 800;

            speedFactor = (speedValue - 50f) * 2f;
            speedFactor = 1f + (speedFactor / 200f);

            turnFactor = (turnValue - 50f) * 2f;
            turnFactor = 1f + (turnFactor / scale);

            // Balance is centred on 100. For example, 60 gives (60 - 100) * 2 / 800 = -0.1, so
            // 0.9, squared to 0.81, and under snow times 0.85 gives about 0.69.
            balanceFactor = (balanceValue - ReferenceSpeed) * 2f;
            balanceFactor = 1f + (balanceFactor / scale);

            var iceFactor = 1f;
            var snowSpeedFactor = 1f;
            var snowBalanceFactor = 1f;
            // Weather adjusts the factors after squaring. Ice only reduces turning to 70%. Snow
            // lowers balance, which raises drag, and raises speed, which raises steering gain.
            if (weather == Weather.ICE) { iceFactor = 0.7f; }
            else if (weather == Weather.SNOW) { snowBalanceFactor = 0.85f; snowSpeedFactor = 1.15f; }

            // Squaring makes the factors respond quadratically around 1 and keeps them
            // non-negative whatever the setting.
            speedFactor *= speedFactor;
            turnFactor *= turnFactor;
            balanceFactor *= balanceFactor;
            balanceFactor *= snowBalanceFactor;
            turnFactor *= iceFactor;
            speedFactor *= snowSpeedFactor;
        }

        bool UpdateGround()
        {
            // The ray runs from 1000 above to 1000 below the current position, a 2000-unit
            // segment. A skier who has sunk below the surface still finds it.
            var rayOffset = new Vector3F(0, 1000f, 0);

            var result = world.CastRay(out groundHit, position + rayOffset, position - rayOffset);

            if (!result) {
                return false;
            }

            // A hit on another material counts as ground for Step, but the ground point, clamp and
            // jump state keep their previous values.
            if (groundHit.material.MaterialId != groundMaterialId) {
                return true;
            }

            groundPosition = groundHit.position;
            groundNormal = groundHit.normal;
            // If fraction is measured along the 2000-unit segment, this is how far the ground lies
            // below the skier. Fraction 0.5 gives 0, and 0.5025 gives 5 units below.
            SetDistance(groundHit.fraction * 2000f - 1000f);

            // The skier is only pushed up, never pulled down, so leaving the surface upward is
            // what starts a jump in UpdateJump.
            if (position.Y < groundPosition.Y) {
                position.Y = groundPosition.Y;
                // Velocity is rebuilt from the corrected displacement since prevPosition. Sinking
                // caused by gravity is thus removed and motion follows the surface. For example, a
                // 0.3 move over a 0.02 time step gives length 15.
                velocity = (position - prevPosition)*(1f/world.TimeStep);
                float velocityLength = velocity.Magnitude();
                // The old sign of speed is kept, so a skier moving backwards stays negative.
                speed = speed >= 0f ? velocityLength : -velocityLength;

                if (velocityLength > 1f) {
                    // Dividing by signed speed keeps the heading opposite the motion when speed is
                    // negative.
                    playerDirection = velocity*(1f/speed);
                } else if (hasDirection) {
                    // At a very slow landing the heading is rebuilt from its horizontal angle,
                    // measured against the library's right vector, by rotating about the ground
                    // normal. Acos cannot tell the sign of Z, so headings with negative Z are
                    // reflected by subtracting from the constant.
                    var flatDirection = playerDirection;
                    flatDirection.Y = 0;
                    flatDirection.Normalize();

                    float angle =
                       MathUtil.Acos(Vector3F.Dot(flatDirection, Vector3F.RightVector));
                    if (flatDirection.Z < 0) {
                        angle = (6.2831855f) - angle;
                    }
                    var basis = Basis3.FromAxisAngle(groundNormal, angle);
                    playerDirection = basis.GetColumn(0);
                }
            }

            // Jump state is updated only after a matching-material hit, using the possibly clamped
            // position.
            UpdateJump();
            return true;
        }

        /// \~english
        /// \brief			Calculate rotation in an area and rotation for steering
        /// \~japanese
        /// \brief			平面の回転と回転ブレーキの計算。
        void UpdateSteering()
        {
            // Digital input wins when it is non-zero. Otherwise the analog value is used, so
            // pressing a digital key overrides a held stick.
            float steerResponse = SteerResponse;
            float steerInput = (SteerDigitalInput == 0f) ? SteerAnalogInput : SteerDigitalInput;
            SetOffset(steerInput);

            accelerateCarveFactor = 1f - (Grip * EdgeGripThreshold);
            // The sign is flipped so that positive input produces a negative angle for CurveTo.
            // For example, input 1 with speedFactor 1 and Grip 0 gives -0.05, and with Grip 1 it
            // gives -0.045.
            SteerRate = (steerInput * -1f) * steerResponse * speedFactor * accelerateCarveFactor;

            if (DebugLogging) {
                GameLog.Log(
                    string.Format("mAccelerateCarveFactor={0,16:X} mSteer={1,16:X}",
                        BitConverter.DoubleToInt64Bits((double)accelerateCarveFactor),
                        BitConverter.DoubleToInt64Bits((double)SteerRate)), null);
            }
        }

        /// \~english
        /// \brief			Calculate current jumping state
        /// \~japanese
        /// \brief			ジャンプ中のプレイヤの状態の更新
        void UpdateJump()
        {
            // Previous air state and jump length are captured before any change, so callers can
            // detect take-off and landing edges within one step.
            SetWasInAir(IsInAir());
            SetPreviousJumpLength(GetJumpLength());
            if (!IsInAir()) {
                // Take-off needs the skier more than 0.1 above the ground point. Smaller bumps
                // stay grounded and are clamped by UpdateGround.
                if (position.Y > groundPosition.Y + EdgeGripThreshold) {
                    SetInAir(true);
                    jumpStart = position;
                    SetJumpLength(0f);

                    airDirection = playerDirection;
                }

                return;
            }

            if (position.Y > groundPosition.Y) {
                SetJumpLength((jumpStart - position).Magnitude());

                // Dividing by signed speed gives the travel direction, reversed when moving
                // backwards. The blend weight is TimeStep times 0.05, for example 0.001 per step
                // at a 0.02 step, so air heading turns very slowly. Speed of zero here would
                // divide by zero.
                var moveDirection = velocity * (1f / speed);

                float blend = world.TimeStep * SteerResponse;
                airDirection = (moveDirection * blend) + (airDirection * (1f - blend));

            } else {
                // Landing is detected once the skier is no longer above the ground point. The
                // final length is measured from the take-off point.
                SetInAir(false);
                SetJumpLength((jumpStart - position).Magnitude());
            }
        }

        /// \~english
        /// \brief			Update player position
        /// \~japanese
        /// \brief			移動後のスキーヤーの位置を更新する。
        void UpdatePosition()
        {
            // prevPosition is saved before moving because UpdateGround divides the clamped
            // displacement from it by the time step to rebuild velocity.
            prevPosition = position;
            position += (velocity * world.TimeStep);
        }

        /// \~english
		///	\brief			Update player ski direction matrix
        /// \~japanese
		///	\brief			スキーヤーの方向ベクトルを更新を行う。
        void UpdateRotation()
        {
            // The frame follows the air heading in flight, matching GetForward.
            var direction = IsInAir() ? airDirection : playerDirection;
            direction.Normalize();
            var forward = direction;
    
            // Side is horizontal because it comes from world up. Up is then rebuilt perpendicular
            // to forward, so the three axes are mutually perpendicular even on a slope.
            var side = Vector3F.Cross(Vector3F.UpVector, forward);
            side.Normalize();
            var up = Vector3F.Cross(forward, side);
            sideDirection = side;
            var basis = new Basis3(ref side, ref up, ref forward, false);

            rotation = Quaternion2.FromBasis(basis);
        }

        ///	\~english
        /// \brief			Calculate player speed and ski direction during skiing
        /// \~japanese
        /// \brief			スキー中のスキーヤーの速度・方向ベクトルを計算する。
        void UpdateSpeed()
        {
            float deltaTime = world.TimeStep;

            bool carving = false, skidding = false;

            // Grip chooses the state only when moving forward. At negative speed both flags stay
            // false and the glide values are used.
            if (speed >= 0f) {
                carving = Grip > 0;
                skidding = Grip < 0;
            }

            if (DebugLogging) {
                GameLog.Log(
                    string.Format("Speed={0,16:X}", BitConverter.DoubleToInt64Bits((double)speed)),
                    null);
            }

            float airFriction;

            if (carving) {
                airFriction = CarveDragConstant / balanceFactor;
            } else if (!skidding) {
                airFriction = GlideDragConstant / balanceFactor;
            } else {
                airFriction = SkidDragConstant / balanceFactor;
            }

            // TrackAirFriction comes from the base class and scales every state's drag alongside
            // the beginner factor.
            airFriction *= TrackAirFriction * airFrictionFactor;

            if (DebugLogging) {
                GameLog.Log(
                    string.Format("airFriction={0,16:X}", BitConverter.DoubleToInt64Bits((double)airFriction)),
                    null);
            }

            float randomFactor;

            if (random != null) {
                // Jitters drag by up to ±1%. If NextDouble yields [0, 1), (x - 0.5) * 0.02 lies in
                // [-0.01, 0.01), so the factor lies in [0.99, 1.01).
                randomFactor = 1.0f + (((float)random.NextDouble() - 0.5f) * 2.0f * 0.01f);
                airFriction *= randomFactor;
            }

            if (DebugLogging) {
                GameLog.Log(
                    string.Format("airFriction+random={0,16:X}", BitConverter.DoubleToInt64Bits((double)airFriction)),
                    null);
            }

            if (!IsInAir()) {
                // Only the ground heading is steered. In the air, playerDirection keeps its last
                // value until the landing.
                playerDirection = playerDirection.CurveTo(groundNormal * -1f, SteerRate);
                playerDirection.Normalize();
            }

            if (DebugLogging) {
                GameLog.Log(
                    string.Format("PlayerDirection X={0,16:X} Y={1,16:X} Z={2,16:X}",
                        BitConverter.DoubleToInt64Bits((double)playerDirection.X),
                        BitConverter.DoubleToInt64Bits((double)playerDirection.Y),
                        BitConverter.DoubleToInt64Bits((double)playerDirection.Z)),
                    null);
            }

            // Builds a slope frame. The horizontal part of the normal crossed with the normal
            // gives the level side direction, and the normal crossed with that gives slopeDown,
            // which lies in the surface and points along the fall line.
            var flatNormal = groundNormal; flatNormal.Y = 0f; flatNormal.Normalize();
            var slopeSide = Vector3F.Cross(flatNormal, groundNormal); slopeSide.Normalize();
            var slopeDown = Vector3F.Cross(groundNormal, slopeSide);

            // The heading curved toward the normal. Its Y component is the cross-slope tilt used
            // for SetSideSlope and the lateral push.
            driftDirection = playerDirection.CurveTo(groundNormal, 1.5707964f);

            if (DebugLogging) {
                GameLog.Log(
                    string.Format("mDriftDirection X={0,16:X} Y={1,16:X} Z={2,16:X}",
                        BitConverter.DoubleToInt64Bits((double)driftDirection.X),
                        BitConverter.DoubleToInt64Bits((double)driftDirection.Y),
                        BitConverter.DoubleToInt64Bits((double)driftDirection.Z)),
                    null);
            }
            // accelCos measures how far the heading points down the fall line. steepness is the
            // drop of slopeDown. Their product times gravity is the downhill pull. For example, a
            // heading straight down with steepness 0.5 gives 4.905.
            float accelCos = Vector3F.Dot(slopeDown, playerDirection);
            float steepness = -slopeDown.Y;
            float forwardSteep = accelCos * steepness;
            float sinCarve = MathUtil.Sin(SteerRate);
            float cosCarve = MathUtil.Cos(SteerRate);
            carve = forwardSteep * sinCarve;
            if (DebugLogging) {
                GameLog.Log(
                  string.Format("accelCos={0,16:X}", BitConverter.DoubleToInt64Bits((double)accelCos)),
                  null);
                GameLog.Log(
                    string.Format("steepness={0,16:X}", BitConverter.DoubleToInt64Bits((double)steepness)),
                    null);
                GameLog.Log(
                    string.Format("forwardSteep={0,16:X}", BitConverter.DoubleToInt64Bits((double)forwardSteep)),
                    null);
                GameLog.Log(
                    string.Format("sinCarve={0,16:X}", BitConverter.DoubleToInt64Bits((double)sinCarve)),
                    null);
                GameLog.Log(
                    string.Format("cosCarve={0,16:X}", BitConverter.DoubleToInt64Bits((double)cosCarve)),
                    null);
                GameLog.Log(
                    string.Format("mCarve={0,16:X}", BitConverter.DoubleToInt64Bits((double)carve)),
                    null);
            }
            // Carve friction scales with the carve angle and the state, with multipliers 0.1,
            // 0.075 and 0.05. A negative carve lowers drag.
            float carveFriction;
            if (carving) {
                carveFriction = carve * EdgeGripThreshold;
            } else if (!skidding) {
                carveFriction = carve * SlideFrictionFactor;
            } else {
                carveFriction = carve * SteerResponse;
            }
            if (DebugLogging) {
                GameLog.Log(
                    string.Format("carveFriction={0,16:X}", BitConverter.DoubleToInt64Bits((double)carveFriction)),
                    null);
            }
            // Quadratic drag. For example, speed 20, airFriction 3 and time step 0.02 give 400 * 3
            // * 0.02 / 100 = 0.24. Here drag is scaled by the time step once, and accel is scaled
            // by it again below.
            float drag = (speed * speed * airFriction * deltaTime) / ReferenceSpeed;
            drag += carveFriction;
            // Turning costs speed by the cosine of the steer angle before acceleration is added.
            // For example, a rate of 0.05 keeps about 99.875% of the speed.
            speed *= cosCarve;
            float accel = -drag;
            accel += forwardSteep * Gravity;
            // After the first 3 seconds of simulated time, forward speeds below 10 with positive
            // grip have their net acceleration multiplied by Grip * 5. For example, Grip 0.4
            // doubles it. This also multiplies a net deceleration.
            if (world.GetSimulatedTime() > SteerSmoothing) {
                if (speed >= 0f && speed < 10f) {
                    if (Grip > 0f) {
                        accel = accel * (Grip * 5f);
                    }
                }
            }
            if (DebugLogging) {
                GameLog.Log(string.Format("accel={0,16:X}", BitConverter.DoubleToInt64Bits((double)accel)), null);
            }
            speed += accel * deltaTime;
            // Velocity is rebuilt along the heading, plus one step of gravity. On the ground,
            // drift is then added: the cross-slope pull, plus the carve push scaled by speed and
            // turnFactor.
            velocity = playerDirection * speed;
            velocity += gravityVector * deltaTime;
            if (!IsInAir()) {
                SetSideSlope(-driftDirection.Y);
                float lateral = -driftDirection.Y * Gravity;
                lateral += sinCarve * speed * turnFactor;
                velocity += driftDirection * lateral * deltaTime;
            }
            if (DebugLogging) {
                GameLog.Log(
                    string.Format("Velocity X={0,16:X} Y={1,16:X} Z={2,16:X}",
                        BitConverter.DoubleToInt64Bits((double)velocity.X),
                        BitConverter.DoubleToInt64Bits((double)velocity.Y),
                        BitConverter.DoubleToInt64Bits((double)velocity.Z)),
                    null);
            }
            float velocityLength = velocity.Magnitude();
            // Speed becomes the full velocity length, including the drift and gravity parts, while
            // its sign is kept. Headings are refreshed only above length 2, so near-stops keep the
            // last heading instead of dividing by a tiny speed.
            speed = speed >= 0f ? velocityLength : -velocityLength;
            hasDirection = velocityLength > 2f;
            if (hasDirection) {
                playerDirection = velocity*(1f/speed);
            }
            if (DebugLogging) {
                GameLog.Log(
                    string.Format("mPlayerDirection2 X={0,16:X} Y={1,16:X} Z={2,16:X}",
                        BitConverter.DoubleToInt64Bits((double)playerDirection.X),
                        BitConverter.DoubleToInt64Bits((double)playerDirection.Y),
                        BitConverter.DoubleToInt64Bits((double)playerDirection.Z)),
                    null);
            }
        }
    }

    /// <summary>
    /// 2x2 float matrix stored row-major in Elements. Index(row, column) is column + 2 * row, so
    /// Elements[1] is row 0, column 1.
    /// </summary>
    public class Matrix2
    {
        protected float[] Elements = new float[4];

        /// <summary>
        /// True gives the zero matrix and false gives the identity.
        /// </summary>
        public Matrix2(bool zero)
        {
            if (zero) { Reset(); } else { SetIdentity(); }
        }

        public Matrix2(Matrix2 other)
        {
            Elements = (float[])other.Elements.Clone();
        }

        public Matrix2(float m00, float m01, float m10, float m11)
        {
            Elements[0] = m00; Elements[1] = m01;
            Elements[2] = m10; Elements[3] = m11;
        }

        /// <summary>
        /// With rowMajor the array is cloned as-is, so its length is not checked here. Otherwise
        /// the values are read as column-major and transposed, so {a, b, c, d} becomes rows (a, c)
        /// and (b, d).
        /// </summary>
        public Matrix2(float[] values, bool rowMajor)
        {
            if (rowMajor)
            {
                Elements = (float[])values.Clone();
            }
            else
            {
                Elements[0] = values[0]; Elements[1] = values[2];
                Elements[2] = values[1]; Elements[3] = values[3];
            }
        }

        /// <summary>
        /// With asColumns the two vectors become the columns. Otherwise they become the rows.
        /// </summary>
        public Matrix2(ParameterRange first, ParameterRange second, bool asColumns)
        {
            if (asColumns)
            {
                Elements[0] = first.Get(0); Elements[1] = second.Get(0);
                Elements[2] = first.Get(1); Elements[3] = second.Get(1);
            }
            else
            {
                Elements[0] = first.Get(0); Elements[1] = first.Get(1);
                Elements[2] = second.Get(0); Elements[3] = second.Get(1);
            }
        }

        public Matrix2(ParameterRange[] vectors, bool asColumns)
        {
            if (asColumns)
            {
                Elements[0] = vectors[0].Get(0); Elements[1] = vectors[1].Get(0);
                Elements[2] = vectors[0].Get(1); Elements[3] = vectors[1].Get(1);
            }
            else
            {
                Elements[0] = vectors[0].Get(0); Elements[1] = vectors[0].Get(1);
                Elements[2] = vectors[1].Get(0); Elements[3] = vectors[1].Get(1);
            }
        }

        public Matrix2(float scaleX, float scaleY)
        {
            this.SetScale(scaleX, scaleY);
        }

        public Matrix2(float angle)
        {
            this.SetRotation(angle);
        }

        public Matrix2(ParameterRange first, ParameterRange second)
        {
            this.SetOuterProduct(first, second);
        }

        /// <summary>
        /// Fills [[cos, -sin], [sin, cos]], a counter-clockwise rotation of column vectors. For
        /// example, angle 0 gives the identity.
        /// </summary>
        public void SetRotation(float angle)
        {
            Elements[0] = MathUtil.Cos(angle);
            Elements[2] = MathUtil.Sin(angle);
            Elements[1] = -Elements[2];
            Elements[3] = Elements[0];
        }

        public ParameterRange GetColumn(int column)
        {
            ParameterRange result = new ParameterRange();
            // Reads Elements[column] and Elements[column + 2], which step down the rows.
            for (int i = 0, j = column; i < 2; i++, j += 2) { result.Set(i, Elements[j]); }
            return result;
        }

        /// <summary>
        /// Writes column by column, so target receives column-major order. target needs at least
        /// four slots.
        /// </summary>
        public void CopyTo(ref float[] target)
        {
            int column = 0, i = 0;

            for (; column < 2; column++)
            {
                for (int row = 0; row < 2; row++)
                {
                    target[i++] = this.Elements[Index(row, column)];
                }
            }
        }

        public ParameterRange GetRow(int row)
        {
            ParameterRange result = new ParameterRange();
            for (int i = 0, j = 2 * row; i < 2; i++, j++) { result.Set(i, Elements[j]); }
            return result;
        }

        public Matrix2 Inverse()
        {
            // The zero matrix is the result when the determinant is within the threshold, so
            // callers can test the result with IsZero.
            Matrix2 result = new Matrix2(true);
            // For example, [[2, 0], [0, 4]] has determinant 8 and inverts to [[0.5, 0], [0,
            // 0.25]]. The diagonal entries are swapped and the off-diagonal entries negated before
            // scaling.
            float determinant = Elements[0] * Elements[3] - Elements[1] * Elements[2];

            if (MathUtil.Abs(determinant) > 1.1920929e-12f)
            {
                float inverseDeterminant = 1.0F / determinant;
                result.Elements[Index(0, 0)] = Elements[3] * inverseDeterminant;
                result.Elements[Index(0, 1)] = -Elements[1] * inverseDeterminant;
                result.Elements[Index(1, 0)] = -Elements[2] * inverseDeterminant;
                result.Elements[Index(1, 1)] = Elements[0] * inverseDeterminant;
            }
            else
            {
                result.Reset();
            }
            return result;
        }

        public bool IsZero() {
            // Exact comparison, so tiny non-zero values count as non-zero.
            foreach (float v in this.Elements) {
                if (v != 0f) { return false; }
            }
            return true;
        }

        public void SetScale(float scaleX, float scaleY)
        {
            Elements[0] = scaleX; Elements[1] = 0f;
            Elements[2] = 0f; Elements[3] = scaleY;
        }

        public void SetIdentity()
        {
            Elements[0] = 1; Elements[1] = 0;
            Elements[2] = 0; Elements[3] = 1;
        }

        public void SetOuterProduct(ParameterRange first, ParameterRange second)
        {
            Elements[0] = first.Get(0) * second.Get(0);
            Elements[1] = first.Get(0) * second.Get(1);
            Elements[2] = first.Get(1) * second.Get(0);
            Elements[3] = first.Get(1) * second.Get(1);
        }

        public void Reset()
        {
            // Replaces the array rather than clearing it, so a matrix built with the copy
            // constructor never shares elements with its source.
            Elements = new float[4];
        }

        public void SetColumn(int column, ParameterRange vector)
        {
            for (int i = 0, j = column; i < 2; i++, j += 2) { Elements[j] = vector.Get(i); }
        }

        public void SetRow(int row, ParameterRange vector)
        {
            for (int i = 0, j = 2 * row; i < 2; i++, j++) { Elements[j] = vector.Get(i); }
        }

        static int Index(int row, int column) {
            return column + 2*row;
        }

        public static ParameterRange operator *(Matrix2 matrix, ParameterRange vector)
        {
            ParameterRange result = new ParameterRange();
            // Each output component is the dot product of a row with the vector. For example, a
            // rotation by a right angle maps (1, 0) to approximately (0, 1).
            for (int i = 0; i < 2; i++)
            {
                result.Set(i, 0.0F);
                for (int j = 0; j < 2; j++)
                {
                    float current = result.Get(i);
                    result.Set(i, current + matrix.Elements[Index(i, j)] * vector.Get(j));
                }
            }
            return result;
        }
    }

    /// <summary>
    /// 3x3 float matrix stored row-major in elements. Index(row, column) is column + 3 * row, so
    /// the columns are at offsets c, c + 3 and c + 6.
    /// </summary>
    public class Matrix3
    {
        float[] elements = new float[9];

        /// <summary>
        /// Leaves all nine elements zero. The static builders use it and then fill every slot.
        /// </summary>
        private Matrix3() { }

        public Matrix3(bool zero)
        {
            if (zero) { elements = Zero().elements; } else { elements = Identity().elements; }
        }

        public Matrix3(Matrix3 other)
        {
            elements = (float[])other.elements.Clone();
        }

        public Matrix3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            elements[0] = m00; elements[1] = m01; elements[2] = m02;
            elements[3] = m10; elements[4] = m11; elements[5] = m12;
            elements[6] = m20; elements[7] = m21; elements[8] = m22;
        }

        /// <summary>
        /// With rowMajor the array is cloned as-is. Otherwise it is read column-major and
        /// transposed into row-major storage.
        /// </summary>
        public Matrix3(float[] values, bool rowMajor)
        {
            if (rowMajor)
            {
                elements = (float[])values.Clone();
            }
            else
            {
                elements[0] = values[0]; elements[1] = values[3]; elements[2] = values[6];
                elements[3] = values[1]; elements[4] = values[4]; elements[5] = values[7];
                elements[6] = values[2]; elements[7] = values[5]; elements[8] = values[8];
            }
        }

        /// <summary>
        /// With asColumns the three vectors become the columns. Otherwise they become the rows.
        /// </summary>
        public Matrix3(Vector3F first, Vector3F second, Vector3F third, bool asColumns)
        {
            if (asColumns)
            {
                elements[0] = first.X; elements[1] = second.X; elements[2] = third.X;
                elements[3] = first.Y; elements[4] = second.Y; elements[5] = third.Y;
                elements[6] = first.Z; elements[7] = second.Z; elements[8] = third.Z;
            }
            else
            {
                elements[0] = first.X; elements[1] = first.Y; elements[2] = first.Z;
                elements[3] = second.X; elements[4] = second.Y; elements[5] = second.Z;
                elements[6] = third.X; elements[7] = third.Y; elements[8] = third.Z;
            }
        }

        public Matrix3(float x, float y, float z)
        {
            elements = Diagonal(x, y, z).elements;
        }

        public Matrix3(Vector3F axis, float angle)
        {
            elements = FromAxisAngle(axis, angle).elements;
        }

        public Matrix3(Vector3F first, Vector3F second)
        {
            elements = OuterProduct(first, second).elements;
        }

        /// <summary>
        /// Cofactor expansion along the first row. For example, diag(2, 4, 5) gives 2 * 20 = 40.
        /// </summary>
        public float Determinant()
        {
            float c0 = elements[4] * elements[8] - elements[5] * elements[7];
            float c1 = elements[5] * elements[6] - elements[3] * elements[8];
            float c2 = elements[3] * elements[7] - elements[4] * elements[6];
            float determinant = elements[0] * c0 + elements[1] * c1 + elements[2] * c2;

            return determinant;
        }

        /// <summary>
        /// Rotation about an axis by the standard axis-angle formula. The axis is not normalized
        /// here, so only a unit-length axis gives a pure rotation. For example, axis (0, 0, 1) and
        /// angle 0 give the identity.
        /// </summary>
        static public Matrix3 FromAxisAngle(Vector3F axis, float angle)
        {
            float cos = MathUtil.Cos(angle);
            float sin = MathUtil.Sin(angle);
            float omc = 1.0f - cos;

            float xx = axis.X * axis.X;
            float yy = axis.Y * axis.Y;
            float zz = axis.Z * axis.Z;
            float xym = axis.X * axis.Y * omc;
            float xzm = axis.X * axis.Z * omc;
            float yzm = axis.Y * axis.Z * omc;
            float xs = axis.X * sin;
            float ys = axis.Y * sin;
            float zs = axis.Z * sin;

            Matrix3 result = new Matrix3();

            result.elements[0] = xx * omc + cos;
            result.elements[1] = xym - zs;
            result.elements[2] = xzm + ys;
            result.elements[3] = xym + zs;
            result.elements[4] = yy * omc + cos;
            result.elements[5] = yzm - xs;
            result.elements[6] = xzm - ys;
            result.elements[7] = yzm + xs;
            result.elements[8] = zz * omc + cos;

            return result;
        }

        public Vector3F GetColumn(int column)
        {
            Vector3F result = new Vector3F(
                elements[column],
                elements[column + 3],
                elements[column + 6]
            );
            return result;
        }

        /// <summary>
        /// Passes the nine elements in row-major order to the Basis3 constructor.
        /// </summary>
        public Basis3 ToBasis()
        {
            return new Basis3(
                Get(0, 0), Get(0, 1), Get(0, 2),
                Get(1, 0), Get(1, 1), Get(1, 2),
                Get(2, 0), Get(2, 1), Get(2, 2)
            );
        }

        public Quaternion2 ToQuaternion()
        {
            Quaternion2 result = new Quaternion2();

            // When the trace is positive, W comes from sqrt(trace + 1) / 2 and the rest from
            // off-diagonal differences. For example, the identity has trace 3, so s = 2, W = 1,
            // and X, Y and Z are 0.
            float trace = Get(0, 0) + Get(1, 1) + Get(2, 2);
            if (trace > 0)
            {
                float s = MathUtil.Sqrt(trace + 1);
                result.W = s * 0.5f;
                s = 0.5f / s;

                result.X = (Get(1, 2) - Get(2, 1)) * s;
                result.Y = (Get(2, 0) - Get(0, 2)) * s;
                result.Z = (Get(0, 1) - Get(1, 0)) * s;

                return result;
            }

            // Otherwise the largest diagonal element picks the branch. This keeps the square-root
            // argument at least 1 and avoids dividing by a small s.
            if (Get(0, 0) >= Get(1, 1) &&
                Get(0, 0) >= Get(2, 2))
            {
                float s = MathUtil.Sqrt(1.0f + Get(0, 0) - Get(1, 1) - Get(2, 2));
                float inv = 0.5f / s;

                result.X = 0.5f * s;
                result.Y = (Get(0, 1) + Get(1, 0)) * inv;
                result.Z = (Get(0, 2) + Get(2, 0)) * inv;
                result.W = (Get(1, 2) - Get(2, 1)) * inv;

                return result;
            }

            if (Get(1, 1) > Get(2, 2))
            {
                float s = MathUtil.Sqrt(1.0f + Get(1, 1) - Get(0, 0) - Get(2, 2));
                float inv = 0.5f / s;

                result.X = (Get(1, 0) + Get(0, 1)) * inv;
                result.Y = 0.5f * s;
                result.Z = (Get(2, 1) + Get(1, 2)) * inv;
                result.W = (Get(2, 0) - Get(0, 2)) * inv;

                return result;
            }
            {
                float s = MathUtil.Sqrt(1.0f + Get(2, 2) - Get(0, 0) - Get(1, 1));
                float inv = 0.5f / s;

                result.X = (Get(2, 0) + Get(0, 2)) * inv;
                result.Y = (Get(2, 1) + Get(1, 2)) * inv;
                result.Z = 0.5f * s;
                result.W = (Get(0, 1) - Get(1, 0)) * inv;

                return result;
            }
        }

        public Vector3F GetRow(int row)
        {
            Vector3F result = new Vector3F(
                elements[3 * row],
                elements[3 * row + 1],
                elements[3 * row + 2]
            );
            return result;
        }

        public Matrix3 Inverse()
        {
            Matrix3 result = new Matrix3();

            // Fills the adjugate, the transposed cofactors. The determinant is then the first row
            // dotted with the adjugate's first column.
            result.elements[Index(0, 0)] = elements[4] * elements[8] - elements[5] * elements[7];
            result.elements[Index(0, 1)] = elements[2] * elements[7] - elements[1] * elements[8];
            result.elements[Index(0, 2)] = elements[1] * elements[5] - elements[2] * elements[4];
            result.elements[Index(1, 0)] = elements[5] * elements[6] - elements[3] * elements[8];
            result.elements[Index(1, 1)] = elements[0] * elements[8] - elements[2] * elements[6];
            result.elements[Index(1, 2)] = elements[2] * elements[3] - elements[0] * elements[5];
            result.elements[Index(2, 0)] = elements[3] * elements[7] - elements[4] * elements[6];
            result.elements[Index(2, 1)] = elements[1] * elements[6] - elements[0] * elements[7];
            result.elements[Index(2, 2)] = elements[0] * elements[4] - elements[1] * elements[3];

            float inv = elements[0] * result.elements[Index(0, 0)] + elements[1] * result.elements[Index(1, 0)] + elements[2] * result.elements[Index(2, 0)];

            // Matrices with a determinant within the threshold yield the zero matrix instead of
            // huge values.
            if (MathUtil.Abs(inv) <= 1.1920929e-12f)
            {
                return Zero();
            }

            // For example, diag(2, 4, 5) has adjugate diag(20, 10, 8) and determinant 40, giving
            // diag(0.5, 0.25, 0.2).
            result /= inv;

            return result;
        }

        static public Matrix3 Diagonal(float x, float y, float z)
        {
            Matrix3 result = new Matrix3();

            result.elements[0] = x;
            result.elements[1] = 0.0f;
            result.elements[2] = 0.0f;
            result.elements[3] = 0.0f;
            result.elements[4] = y;
            result.elements[5] = 0.0f;
            result.elements[6] = 0.0f;
            result.elements[7] = 0.0f;
            result.elements[8] = z;

            return result;
        }

        static public Matrix3 Identity()
        {
            Matrix3 result = new Matrix3();

            result.elements[0] = 1.0f;
            result.elements[1] = 0.0f;
            result.elements[2] = 0.0f;
            result.elements[3] = 0.0f;
            result.elements[4] = 1.0f;
            result.elements[5] = 0.0f;
            result.elements[6] = 0.0f;
            result.elements[7] = 0.0f;
            result.elements[8] = 1.0f;

            return result;
        }

        static public Matrix3 OuterProduct(Vector3F first, Vector3F second)
        {
            Matrix3 result = new Matrix3();

            result.elements[0] = first.X * second.X;
            result.elements[1] = first.X * second.Y;
            result.elements[2] = first.X * second.Z;
            result.elements[3] = first.Y * second.X;
            result.elements[4] = first.Y * second.Y;
            result.elements[5] = first.Y * second.Z;
            result.elements[6] = first.Z * second.X;
            result.elements[7] = first.Z * second.Y;
            result.elements[8] = first.Z * second.Z;

            return result;
        }

        static public Matrix3 Zero()
        {
            Matrix3 result = new Matrix3();

            result.elements[0] = 0.0f;
            result.elements[1] = 0.0f;
            result.elements[2] = 0.0f;
            result.elements[3] = 0.0f;
            result.elements[4] = 0.0f;
            result.elements[5] = 0.0f;
            result.elements[6] = 0.0f;
            result.elements[7] = 0.0f;
            result.elements[8] = 0.0f;

            return result;
        }

        /// <summary>
        /// Gram-Schmidt on the columns, in order. Column 0 is only normalized, column 1 loses its
        /// part along column 0, and column 2 loses its parts along both. The first column's
        /// direction is therefore kept exactly.
        /// </summary>
        public void Orthonormalize()
        {
            float g = MathUtil.InverseSqrt(elements[0] * elements[0] + elements[3] * elements[3] + elements[6] * elements[6]);
            elements[0] *= g;
            elements[3] *= g;
            elements[6] *= g;

            // Apply Gram-Schmidt to column 1.
            float h = elements[0] * elements[1] + elements[3] * elements[4] + elements[6] * elements[7];
            elements[1] -= h * elements[0];
            elements[4] -= h * elements[3];
            elements[7] -= h * elements[6];

            g = MathUtil.InverseSqrt(elements[1] * elements[1] + elements[4] * elements[4] + elements[7] * elements[7]);
            elements[1] *= g;
            elements[4] *= g;
            elements[7] *= g;

            // Apply Gram-Schmidt to column 2.
            float i = elements[1] * elements[2] + elements[4] * elements[5] + elements[7] * elements[8];
            h = elements[0] * elements[2] + elements[3] * elements[5] + elements[6] * elements[8];
            elements[2] -= h * elements[0] + i * elements[1];
            elements[5] -= h * elements[3] + i * elements[4];
            elements[8] -= h * elements[6] + i * elements[7];

            g = MathUtil.InverseSqrt(elements[2] * elements[2] + elements[5] * elements[5] + elements[8] * elements[8]);
            elements[2] *= g;
            elements[5] *= g;
            elements[8] *= g;
        }

        public void SetColumn(int column, Vector3F vector)
        {
            elements[column] = vector.X;
            elements[column + 3] = vector.Y;
            elements[column + 6] = vector.Z;
        }

        public void SetRow(int row, Vector3F vector)
        {
            var index = row * 3;
            elements[index] = vector.X;
            elements[index + 1] = vector.Y;
            elements[index + 2] = vector.Z;
        }

        public Matrix3 Transpose()
        {
            Matrix3 result = new Matrix3();
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 3; j++) {
                    result.elements[Index(i, j)] = elements[Index(j, i)];
                }
            }
            return result;
        }

        static int Index(int row, int column)
        {
            return column + 3 * row;
        }

        /// <summary>
        /// Row-major accessor used by ToBasis, ToQuaternion and the operators.
        /// </summary>
        float Get(int row, int column)
        {
            return elements[Index(row, column)];
        }

        public static Matrix3 operator +(Matrix3 left, Matrix3 right)
        {
            Matrix3 result = new Matrix3();
            for (int i = 0; i < 9; i++) { result.elements[i] = left.elements[i] + right.elements[i]; }
            return result;
        }

        public static Matrix3 operator /(Matrix3 matrix, float divisor)
        {
            Matrix3 result = new Matrix3();
            int i;
            // Division by zero fills every element with float.MaxValue instead of producing
            // infinities.
            if (divisor != 0f) {
                float inv = 1 / divisor;
                for (i = 0; i < 9; i++) { result.elements[i] = inv * matrix.elements[i]; }
            } else {
                for (i = 0; i < 9; i++) { result.elements[i] = float.MaxValue; }
            }
            return result;
        }

        public static Matrix3 operator *(Matrix3 left, Matrix3 right)
        {
            Vector3F lhs_r0 = new Vector3F(left.elements[Index(0, 0)], left.elements[Index(0, 1)], left.elements[Index(0, 2)]),
               lhs_r1 = new Vector3F(left.elements[Index(1, 0)], left.elements[Index(1, 1)], left.elements[Index(1, 2)]),
               lhs_r2 = new Vector3F(left.elements[Index(2, 0)], left.elements[Index(2, 1)], left.elements[Index(2, 2)]);
            Vector3F rhs_r0 = new Vector3F(right.elements[Index(0, 0)], right.elements[Index(0, 1)], right.elements[Index(0, 2)]),
               rhs_r1 = new Vector3F(right.elements[Index(1, 0)], right.elements[Index(1, 1)], right.elements[Index(1, 2)]),
               rhs_r2 = new Vector3F(right.elements[Index(2, 0)], right.elements[Index(2, 1)], right.elements[Index(2, 2)]);
            // Row i of the product is the sum of right's rows, each weighted by the matching entry
            // of left's row i. This equals the usual row-by-column product.
            Vector3F product_r0 = rhs_r0 * lhs_r0.X + rhs_r1 * lhs_r0.Y + rhs_r2 * lhs_r0.Z,
               product_r1 = rhs_r0 * lhs_r1.X + rhs_r1 * lhs_r1.Y + rhs_r2 * lhs_r1.Z,
               product_r2 = rhs_r0 * lhs_r2.X + rhs_r1 * lhs_r2.Y + rhs_r2 * lhs_r2.Z;

            Matrix3 result = new Matrix3();

            result.elements[Index(0, 0)] = product_r0.X;
            result.elements[Index(0, 1)] = product_r0.Y;
            result.elements[Index(0, 2)] = product_r0.Z;
            result.elements[Index(1, 0)] = product_r1.X;
            result.elements[Index(1, 1)] = product_r1.Y;
            result.elements[Index(1, 2)] = product_r1.Z;
            result.elements[Index(2, 0)] = product_r2.X;
            result.elements[Index(2, 1)] = product_r2.Y;
            result.elements[Index(2, 2)] = product_r2.Z;

            return result;
        }

        public static Matrix3 operator *(Matrix3 matrix, float factor)
        {
            Matrix3 result = new Matrix3();
            for (int i = 0; i < 9; i++) { result.elements[i] = factor * matrix.elements[i]; }
            return result;
        }

        public static Vector3F operator *(Matrix3 matrix, Vector3F vector)
        {
            // Sums the columns weighted by the vector's components, which is the usual
            // matrix-times-column-vector product.
            Vector3F result = new Vector3F(matrix.elements[Index(0, 0)] * vector.X, matrix.elements[Index(1, 0)] * vector.X, matrix.elements[Index(2, 0)] * vector.X);
            result += new Vector3F(matrix.elements[Index(0, 1)] * vector.Y, matrix.elements[Index(1, 1)] * vector.Y, matrix.elements[Index(2, 1)] * vector.Y);
            result += new Vector3F(matrix.elements[Index(0, 2)] * vector.Z, matrix.elements[Index(1, 2)] * vector.Z, matrix.elements[Index(2, 2)] * vector.Z);
            return result;
        }

        public static Matrix3 operator -(Matrix3 left, Matrix3 right)
        {
            Matrix3 result = new Matrix3();
            for (int i = 0; i < 9; i++) { result.elements[i] = left.elements[i] - right.elements[i]; }
            return result;
        }

        public static Matrix3 operator -(Matrix3 matrix)
        {
            Matrix3 result = new Matrix3();
            for (int i = 0; i < 9; i++) { result.elements[i] = -matrix.elements[i]; }
            return result;
        }
    }
}
