/*
 * Simulates a skier as a rigid body that is advanced one fixed physics step at a time. ApplyInput
 * builds a weather-dependent PhysicTuning from three 0–100 sliders, and it must run before Step,
 * because UpdateTuning reads that tuning. Each Step snapshots the body, applies gravity,
 * tuning-driven steering, friction and drag, and then integrates a trial move. It casts rays to
 * find the track under that trial position and restores the snapshot. It then applies spring-like
 * contact impulses at four board corners and integrates again. Air state, the heading quaternion
 * and a displacement-based velocity are derived from the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Ipc;
using AppCore;
using Dynamics;
using App.Menu;
using Magic.Game.Common;
namespace App.Skiing
{
	public class SkierMotion : VehicleState
	{
		public bool IsPowder;
		/// <summary>
		/// Board corners in the body frame: ±0.4 across and ±1.2 along the forward axis, a 0.8 by
		/// 2.4 rectangle that ProbeGround tests against the ground.
		/// </summary>
		private List<Vector3F> contactPoints = new List<Vector3F>();
		public bool DebugMode = false;
		public bool IsSkidding = false;
		public bool UseSideSlope = true;
		public bool LogState;
		public float LateralForce;
        #region defines begin
        /// <summary>
        /// Landing push per unit mass along the negated ground normal. ApplyForces applies it for
        /// LandingPushTime seconds after a landed jump longer than 30.
        /// </summary>
        private const float LandingPushForce = 15f;
        private const float GripBlendRate = 1.35f;
        private const float LandingPushTime = 0.3f;
        /// <summary>
        /// Quadratic drag coefficients. UpdateTuning picks the ground base from IsPowder and then
        /// scales both values by tuning index and TrackAirFriction.
        /// </summary>
        private float baseGroundDrag = 0.00024999998f;
        private float baseAirDrag = 0.0015f;
        private float powderGroundDrag = 0.00075f;
        /// <summary>
        /// Body forward axis projected onto the ground plane. It is set in ApplyForces while on the
        /// ground and stays zero until then, which disables the heading blend in UpdateRotation.
        /// </summary>
        private Vector3F slopeForward;
        private float sideDamping;
        private float turnAngle = 0f;
        private float steerTime = 0f;
        private int trackMaterialId = 0;
        private Magic.Game.Common.User.Weather weather = Magic.Game.Common.User.Weather.SUN;
        /// <summary>
        /// Body forward with Y zeroed but not renormalized, so GetFlatSpeed is scaled by the
        /// horizontal length of forward.
        /// </summary>
        private Vector3F flatForward;
        /// <summary>
        /// Gravity per unit mass; ApplyGravity multiplies it by body.Mass into the starting force
        /// of each step.
        /// </summary>
        private Vector3F gravity = new Vector3F(0.0f, -5.41f, 0.0f);
        private Vector3F groundNormal = new Vector3F(0.0f, 1f, 0.0f);
        private Vector3F groundPoint = Vector3F.ZeroVector;
        private Vector3F jumpStart = Vector3F.ZeroVector;
        private Vector3F position;
        private Vector3F previousPosition;
        private Quaternion2 rotation;
        private Vector3F savedPosition;
        private Vector3F velocity;
        /// <summary>
        /// Built in ProbeGround from the body's right and forward axes projected onto the ground
        /// plane, with the ground normal as the up column. AddPlaneContact uses it to lay the
        /// corners flat on the slope.
        /// </summary>
        private Matrix3 slopeFrame;
        private CollisionResult groundHit = new CollisionResult();
        private GameObject debugBoard;
        private GameObject debugCube;
        private bool hasContact;
        private int missedGroundCount;
        private float airDrag;
        private bool landingPending;
        private float smoothedSlip;
        /// <summary>
        /// Height above the last track ground point at which UpdateAirState marks the skier
        /// airborne: 0.5 on groomed snow, 0.3 on powder.
        /// </summary>
        private float airborneHeight;
        /// <summary>
        /// groundPoint.Y minus body Y at the trial position, so it is positive when the body has
        /// sunk below the ground. Step uses it to lift the body.
        /// </summary>
        private float groundGap;
        private float gripStrength;
        private PhysicsWorld world;
        private RigidBody body;
        private RandomGenerator random;
        private Matrix3 savedInvInertia;
        private Matrix3 savedLocalInertia;
        private Matrix3 savedWorldInertia;
        private float steerWeight;
        private PhysicTuning tuning;
        protected float TurnRate;
        private float groundDrag;
        /// <summary>
        /// Seconds of landing push remaining, counted down by the time step in ApplyForces.
        /// </summary>
        private float pushTimer;
        private float smoothedFriction;
        /// <summary>
        /// Row 0, 1 or 2 of the tuning arrays. It only changes outside the hysteresis band in
        /// UpdateTuning.
        /// </summary>
        private int tuningIndex;
        private List<CollisionResult> contacts = new List<CollisionResult>();
        /// <summary>
        /// Ranges 0..1, with 0.5 neutral. UpdateGripBlend moves it from the Grip input, and
        /// UpdateTuning maps it to tuningIndex.
        /// </summary>
        private float gripBlend = 0.5f;
        #endregion
        public SkierMotion(PhysicsWorld physicsWorld, Magic.Game.Common.User.Weather snowWeather, int seed, int materialId)
        {
            world = physicsWorld;
            weather = snowWeather;
            trackMaterialId = materialId;
            // These drag and height choices are recomputed in every UpdateTuning, so only the
            // first step relies on the constructor values.
            groundDrag = !IsPowder ? baseGroundDrag : powderGroundDrag;
			airDrag = baseAirDrag;
			airborneHeight = !IsPowder ? 0.5f : LandingPushTime;
			random = new RandomGenerator(seed);
			Matrix3 skierLocalMatrix = Matrix3.Diagonal(80f, 80f, 80f);
			body = new RigidBody(skierLocalMatrix, 40f, Vector3F.ZeroVector, Matrix3.Zero());
			// Corner order is front right, front left, back left, back right in the body frame.
			contactPoints.Add(new Vector3F(0.4f, 0f, 1.2f));
			contactPoints.Add(new Vector3F(-0.4f, 0f, 1.2f));
			contactPoints.Add(new Vector3F(-0.4f, 0f, -1.2f));
			contactPoints.Add(new Vector3F(0.4f, 0f, -1.2f));
			if (DebugMode)
			{
				GameObject gameObject = GameObject.Find("SkierDebugCube");
				debugCube = UnityEngine.Object.Instantiate(gameObject) as GameObject;
				if (debugCube != null)
				{
					debugCube.transform.parent = null;
					debugCube.transform.position = Vector3.zero;
					debugCube.transform.position = Vector3.zero;
				}
				GameObject gameObject2 = GameObject.Find("DebugBoard");
				debugBoard = UnityEngine.Object.Instantiate(gameObject2) as GameObject;
				if (debugBoard != null)
				{
					debugBoard.transform.parent = null;
					debugBoard.transform.position = Vector3.zero;
					debugBoard.transform.position = Vector3.zero;
					debugBoard.renderer.enabled = true;
				}
			}
        }
        [System.Runtime.CompilerServices.SpecialName]
		public override Vector3F GetForward()
        {
            // Columns 0, 1 and 2 of body.LocalInertia serve as the right, up and forward axes
            // throughout this class.
            return body.LocalInertia.GetColumn(2);
        }
        [System.Runtime.CompilerServices.SpecialName]
		public override Vector3F GetRight()
		{
			return body.LocalInertia.GetColumn(0);
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override CollisionResult GetGroundHit()
		{
			return groundHit;
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override Vector3F GetGroundNormal()
		{
			return groundNormal;
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override Vector3F GetGroundPoint()
		{
			return groundPoint;
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override Vector3F GetPosition()
		{
			return position;
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override Vector3F GetPreviousPosition()
		{
			return previousPosition;
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override Quaternion2 GetHeading()
		{
			return rotation;
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override float GetSpeed()
		{
			// Speed along the board's forward axis, so sideways or vertical motion is not counted.
			return body.GetVelocity().Dot(this.GetForward());
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override void SetSpeed(float f)
		{
			body.SetVelocityFromMomentum(this.GetForward() * f);
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override float GetFlatSpeed()
		{
			// Projection onto flatForward. Because that vector is not renormalized, the result
			// shrinks as the board pitches up or down.
			return body.GetVelocity().Dot(flatForward);
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override Vector3F GetVelocity()
		{
			return velocity;
		}
        [System.Runtime.CompilerServices.SpecialName]
		public override void SetVelocity(Vector3F newVelocity)
		{
			// The cached velocity is overwritten at the end of each Step from the position change,
			// so this value only lasts until then.
			body.SetVelocityFromMomentum(newVelocity);
			velocity = newVelocity;
		}
		public override void PlaceAt(Vector3F point, Quaternion2 orientation)
		{
			CollisionResult hit;
			Vector3F rayStart = point;
			// Vertical ray from Y=5000 down to Y=-5000 at the requested X and Z, so the point's
			// own height is ignored.
			rayStart.Y = 5000f;
			Vector3F rayEnd = rayStart;
			rayEnd.Y = -rayEnd.Y;
			bool found = world.CastRay(out hit, rayStart, rayEnd);
			hit.normal.Normalize();
			if (found)
			{
				// The skier is dropped 0.1 above the hit. Orientation rows come from the
				// quaternion's basis.
				body.Position = hit.position;
				body.Position.Y += 0.1f;
				Basis3 basis = Basis3.FromQuaternion(orientation);
				body.LocalInertia = new Matrix3(basis.GetRow(0), basis.GetRow(1), basis.GetRow(2), false);
				UpdateRotation();
				// UpdateRotation has just set position, so copying it here keeps the first Step's
				// displacement-based velocity from jumping.
				previousPosition = position;
				groundPoint = hit.position;
				groundNormal = hit.normal;
				base.SetDistance(0f);
				flatForward = body.LocalInertia.GetColumn(2);
				flatForward.Y = 0f;
				missedGroundCount = 0;
			}
			// The air flag is cleared even when no ground was found.
			base.SetInAir(false);
		}
		public override void SetSeed(int seed)
		{
			random = new RandomGenerator(seed);
		}
		public override void Step()
		{
			// Order matters here. The snapshot must come before any integration so RestoreBody can
			// undo the trial move, and gravity must come first because it resets force and torque.
			previousPosition = position;
			SaveBody();
			ApplyGravity();
			UpdateTuning();
			UpdateGripBlend();
			ApplyForces();
			// Trial integration with gravity, steering, friction and drag. It serves only to find
			// the ground under where the body would move.
			body.IntegrateForces(world.TimeStep);
			body.IntegrateMotion(world.TimeStep);
			if (LogState)
			{
				// Each coordinate is written as the 16-hex-digit bit pattern of its double, so
				// values can be compared exactly instead of through rounded decimal text.
				GameLog.Log(string.Format("mPrevPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double)previousPosition.X), BitConverter.DoubleToInt64Bits((double)previousPosition.Y), BitConverter.DoubleToInt64Bits((double)previousPosition.Z)), null);
				GameLog.Log(string.Format("mPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double)body.Position.X), BitConverter.DoubleToInt64Bits((double)body.Position.Y), BitConverter.DoubleToInt64Bits((double)body.Position.Z)), null);
			}
			// ProbeGround also fills contacts, groundPoint, groundNormal and groundGap from the
			// trial position.
			HasGround = this.ProbeGround();
			if (!HasGround)
			{
				// With no ground under the body, velocity is zeroed and the step ends without
				// restoring the snapshot or running the contact pass.
				this.SetVelocity(Vector3F.ZeroVector);
				this.SetSpeed(0f);
				return;
			}
			// Only position and the three matrices are restored; the body's momentum is not part
			// of the snapshot.
			RestoreBody();
			ApplyContacts();
			body.IntegrateForces(world.TimeStep);
			body.IntegrateMotion(world.TimeStep);
			// Example: a trial position 0.35 below the ground gives groundGap 0.35, so the body is
			// raised by 0.25 after the contact pass.
			if (groundGap > 0.1f)
			{
				body.Position.Y += groundGap - 0.1f;
			}
			UpdateAirState();
			UpdateRotation();
			flatForward = body.LocalInertia.GetColumn(2);
			flatForward.Y = 0f;
			// Displacement over one step: moving 0.5 in a 0.02 step gives a speed of 25.
			velocity = (position - previousPosition) * (1f / (world.TimeStep * 1f));
			SmoothedFriction = smoothedFriction;
			SmoothedSlip = smoothedSlip;
			if (debugBoard != null)
			{
				debugBoard.transform.position = body.Position.ToVector3();
				debugBoard.transform.rotation = rotation.ToQuaternion();
			}
		}
		public override void ApplyInput(RaceSettings settings)
		{
			float scale = 1f;
			// Sliders are 0–100 values scaled to 0..1.
			float balance = settings.BalanceValue / 100f;
			float speed = settings.SpeedValue / 100f;
			float turn = settings.TurnValue / 100f;
			if (!IsPowder)
			{
				balance = settings.BalanceValue / 100f;
				// On groomed snow the speed slider is doubled to 0..2, which pushes the threshold
				// interpolation in CreateTuning past its high endpoints.
				speed = settings.SpeedValue / 100f * 2f;
				turn = settings.TurnValue / 100f;
			}
			if (weather == Magic.Game.Common.User.Weather.SUN)
			{
				// Arguments after the sliders are, in order: curve exponents, tolerance scale and
				// base, low and high thresholds for three levels, then low and high weights and
				// strengths for three levels. Since scale is 1, the divisions leave the values
				// unchanged.
				tuning = this.CreateTuning(balance, speed, turn, 0.5f, 0.015f, 0f, 1.1f, 28f, 160f, 37f, 220f, 150f, 230f, 0.5f, 1f / scale, 4f / scale, 3.1f / scale, 6.2f / scale, 1.5f / scale, 5f / scale, 0.2f / scale, 0.6f / scale, 0.2f / scale, 1.8f / scale, 0.2f / scale, 1.5f / scale);
				return;
			}
			if (weather == Magic.Game.Common.User.Weather.SNOW)
			{
				tuning = this.CreateTuning(balance, speed, turn, 1f, 0.03f, 0.002f, 0.8f, 28f, 180f, 37f, 240f, 150f, 280f, 0.4f, 0.6f, 4f, 2.1f, 6.2f, 1.5f, 5f, 0.3f, 0.6f, 0f, 1.8f, 0f, 1.5f);
				return;
			}
			if (weather == Magic.Game.Common.User.Weather.ICE)
			{
				tuning = this.CreateTuning(balance, speed, turn, 0.65f, 0.013f, 0f, 1.1f, 28f, 160f, 37f, 220f, 150f, 230f, 0.7f, 0.3f / scale, 3f / scale, 0.5f / scale, 4.2f / scale, 0.1f / scale, 4.2f / scale, 0.1f / scale, 0.6f / scale, 0f / scale, 1.8f / scale, 0f / scale, 1.5f / scale);
				return;
			}
			// Any other weather only logs an error, and the previous tuning, if any, stays in
			// effect.
			GameLog.Error("wrong weather id: " + weather);
		}
		public void ApplyImpulse(Vector3F impulse)
		{
			// The argument is per unit mass. It is accumulated as a force and takes effect at the
			// next IntegrateForces.
			body.AddForce(body.Mass * impulse);
		}
		private bool ProbeGround()
		{
			Vector3F rayOffset = new Vector3F(0.0f, 1000f, 0.0f);
			// A 2000-long vertical ray centered on the body, so ground up to 1000 above or below
			// it is found.
			bool found = world.CastRay(out groundHit, body.Position + rayOffset, body.Position - rayOffset);
			if (!found)
			{
				missedGroundCount++;
				return false;
			}
			// Ground of another material counts as found, but it yields no contacts. groundPoint
			// and groundNormal keep their last track values.
			if (groundHit.material.MaterialId != trackMaterialId)
			{
				hasContact = false;
				groundGap = 0f;
				this.contacts.Clear();
				return true;
			}
			if (found)
			{
				missedGroundCount = 0;
				groundPoint = groundHit.position;
				groundNormal = groundHit.normal;
				// Signed distance from body height to the hit. Fraction 0.5 gives 0, and fraction
				// 0.5005 gives 1, meaning ground 1 below.
				base.SetDistance(groundHit.fraction * 2000f - 1000f);
			}
			hasContact = false;
			groundGap = (this.groundPoint - body.Position).Y;
			this.contacts.Clear();
			if (IsPowder)
			{
				foreach (Vector3F point in contactPoints)
				{
					this.AddRayContact(body.LocalInertia * point + body.Position);
				}
			}
			else
			{
				Vector3F right = body.LocalInertia.GetColumn(0);
				Vector3F forward = body.LocalInertia.GetColumn(2);
				Vector3F normal = groundNormal;
				// slopeRight is normalized but slopeAhead is not, so the frame's forward column
				// shortens when the board pitches against the slope.
				Vector3F slopeRight = right - Vector3F.Dot(right, normal) * normal;
				slopeRight.Normalize();
				Vector3F slopeAhead = forward - Vector3F.Dot(forward, normal) * normal;
				slopeFrame = new Matrix3(slopeRight, normal, slopeAhead, true);
				foreach (Vector3F point in contactPoints)
				{
					this.AddPlaneContact(point);
				}
			}
			return true;
		}
		private void AddRayContact(Vector3F point)
		{
			CollisionResult hit;
			Vector3F rayOffset = new Vector3F(0.0f, 1000f, 0.0f);
			bool found = world.CastRay(out hit, point + rayOffset, point - rayOffset);
			if (!found)
			{
				return;
			}
			// Only corners below the surface count. The depth is stored in fraction, and the
			// contact is placed at the corner.
			if (point.Y < hit.position.Y)
			{
				hit.fraction = hit.position.Y - point.Y;
				hit.position = point;
				contacts.Add(hit);
				hasContact = true;
			}
		}
		private void AddPlaneContact(Vector3F point)
		{
			CollisionResult contact;
			contact = default(CollisionResult);
			// Where the corner would lie if the board sat flat on the ground plane at groundPoint.
			// A contact is made when the real corner is lower.
			Vector3F slopePoint = this.slopeFrame * point;
			slopePoint += this.groundPoint;
			Vector3F bodyPoint = body.LocalInertia * point + body.Position;
			contact.position = bodyPoint;
			contact.normal = this.groundNormal;
			if (bodyPoint.Y < slopePoint.Y)
			{
				contact.fraction = slopePoint.Y - bodyPoint.Y;
				contacts.Add(contact);
				hasContact = true;
			}
		}
		private void ApplyContacts()
		{
			foreach (CollisionResult contact in contacts)
			{
				this.ApplyContact(contact.position, contact.normal, contact.fraction);
			}
		}
        private PhysicTuning CreateTuning(float balance, float speed, float turn, float balanceCurve, float toleranceScale, float toleranceBase, float speedCurve, float threshold0Low, float threshold0High, float threshold1Low, float threshold1High, float threshold2Low, float threshold2High, float turnCurve, float weight0Low, float weight0High, float weight1Low, float weight1High, float weight2Low, float weight2High, float strength0Low, float strength0High, float strength1Low, float strength1High, float strength2Low, float strength2High)
        {
            PhysicTuning result = new PhysicTuning();

            // Each slider is shaped by a power curve and then interpolated between low and high.
            // Example for SUN: a speed of 0.5 becomes 0.5^1.1 ≈ 0.467, so Thresholds[0] ≈ 28·0.533
            // + 160·0.467 ≈ 89.6.
            balance = MathUtil.Pow(balance, balanceCurve);
            // Tolerance falls as balance rises. Example for SUN: a balance of 0.25 becomes 0.5
            // after the 0.5 curve, giving 0.015·0.5 = 0.0075.
            result.Tolerance = toleranceScale * (1f - balance) + toleranceBase;
            speed = MathUtil.Pow(speed, speedCurve);
            result.Thresholds[0] = threshold0Low * (1f - speed) + threshold0High * speed;
            result.Thresholds[1] = threshold1Low * (1f - speed) + threshold1High * speed;
            result.Thresholds[2] = threshold2Low * (1f - speed) + threshold2High * speed;
            turn = MathUtil.Pow(turn, turnCurve);
            result.Weights[0] = weight0Low * (1f - turn) + weight0High * turn;
            result.Weights[1] = weight1Low * (1f - turn) + weight1High * turn;
            result.Weights[2] = weight2Low * (1f - turn) + weight2High * turn;
            result.Strengths[0] = strength0Low * (1f - turn) + strength0High * turn;
            result.Strengths[1] = strength1Low * (1f - turn) + strength1High * turn;
            result.Strengths[2] = strength2Low * (1f - turn) + strength2High * turn;

            return result;
        }
        private void ApplyContact(Vector3F point, Vector3F normal, float depth)
        {
            Vector3F up = body.LocalInertia.GetColumn(1);
            float massFactor = this.GetContactMassFactor(point, up);
            Vector3F offset = point - body.Position;
            Vector3F pointVelocity = body.GetPointVelocity(offset);
            float upSpeed = Vector3F.Dot(pointVelocity, up);
            float approachSpeed = upSpeed * -1f;
            // The first 0.02 of penetration is ignored. Example: a depth of 0.05 leaves 0.03,
            // giving a spring impulse of 1.5 along the body's up axis.
            depth = MathUtil.Max(0f, depth - 0.02f);
            // The damping term is added only when the corner is moving down along the body's up
            // axis, so contacts push but never pull. It is scaled by the reciprocal of
            // EffectiveMassAlong.
            Vector3F impulse = (!(approachSpeed > 0f)) ? Vector3F.ZeroVector : (massFactor * approachSpeed * up * 0.075f);
            impulse += up * depth * 50f;
            body.ApplyImpulseAt(offset, impulse);
        }
        private void ApplyGravity()
        {
            // Clears torque and resets the force to gravity alone, so forces from the previous
            // step do not carry over.
            body.Torque = Vector3F.ZeroVector;
            body.SetForce(gravity * body.Mass);
        }
        private float GetContactMassFactor(Vector3F point, Vector3F direction)
        {
            Vector3F offset = point - body.Position;
            float effectiveMass = body.EffectiveMassAlong(offset, direction);
            return 1f / effectiveMass;
        }
        private void RestoreBody()
        {
            // Undoes the trial integration so the contact pass starts from the pre-step pose.
            body.InvLocalInertia = savedInvInertia;
            body.Position = savedPosition;
            body.LocalInertia = savedLocalInertia;
            body.WorldInertia = savedWorldInertia;
        }
        private void SaveBody()
        {
            savedPosition = body.Position;
            savedLocalInertia = body.LocalInertia;
            savedInvInertia = body.InvLocalInertia;
            savedWorldInertia = body.WorldInertia;
        }
        private void UpdateTuning()
        {
            // gripBlend is clamped here as well as in UpdateGripBlend.
            if (gripBlend > 1f)
            {
                gripBlend = 1f;
            }
            if (gripBlend < 0f)
            {
                gripBlend = 0f;
            }
            // Hysteresis on a 0..2 scale: within 0.4 above a whole number the index snaps down,
            // beyond 0.6 it snaps up, and in between it stays as it was. Examples: 0.25 gives 0.5
            // and keeps the index; 0.35 gives 0.7 and index 1; 1.0 gives 2, whose lower value is
            // forced to 1, so index 2.
            float scaled = gripBlend * 2f;
            float snapMargin = 0.4f;
            float lower = MathUtil.Floor(scaled);
            if (lower == 2f)
            {
                lower = 1f;
            }
            if (scaled - lower < snapMargin)
            {
                tuningIndex = (int)lower;
            }
            else if (scaled - lower > 1f - snapMargin)
            {
                tuningIndex = (int)lower + 1;
            }
            steerWeight = tuning.Weights[tuningIndex];
            turnAngle = tuning.Thresholds[tuningIndex];
            gripStrength = tuning.Strengths[tuningIndex];
            sideDamping = tuning.Tolerance;
            // Index 0 gives a boost of 0, index 1 gives 0.52/0.52 = 1, and index 2 gives 1.37/0.52
            // ≈ 2.63. With the 1.9 factor, drag is multiplied by 1, 2.9 and about 6.0.
            float dragBoost = tuningIndex * 0.85f - 0.33f;
            if (dragBoost < 0f)
            {
                dragBoost = 0f;
            }
            dragBoost /= 0.52f;
            groundDrag = !IsPowder ? baseGroundDrag : powderGroundDrag;
            airborneHeight = !IsPowder ? 0.5f : LandingPushTime;
            groundDrag *= 1f + dragBoost * 1.9f;
            airDrag = baseAirDrag * (1f + dragBoost * 1.9f);
            // A TrackAirFriction of 1 leaves drag unchanged; a value of 1.5 doubles it.
            float speedFactor = (TrackAirFriction - 1f) * 2f + 1f;
            groundDrag *= speedFactor;
            airDrag *= speedFactor;
        }
        private void UpdateGripBlend()
        {
            float step = world.TimeStep;
            // Grip of -1, 0 and 1 map to targets of 1, 0.5 and 0.
            float target = MathUtil.Clamp(0f, (Grip * -1f + 1f) * 0.5f, 1f);
            // Outside the ±0.1 dead zone around neutral, gripBlend moves toward the target at 1.35
            // per second, about 0.027 per 0.02 step. It can pass the target by up to one step.
            if (MathUtil.Abs(target - 0.5f) > 0.1f)
            {
                if (target < gripBlend)
                {
                    gripBlend -= step * GripBlendRate;
                }
                else if (target > gripBlend)
                {
                    gripBlend += step * GripBlendRate;
                }
            }
            else if (gripBlend > 0.5f)
            {
                // Inside the dead zone, gripBlend relaxes back to exactly 0.5 at the same rate.
                gripBlend -= step * GripBlendRate;
                if (gripBlend < 0.5f)
                {
                    gripBlend = 0.5f;
                }
            }
            else
            {
                gripBlend += step * GripBlendRate;
                if (gripBlend > 0.5f)
                {
                    gripBlend = 0.5f;
                }
            }
            gripBlend = MathUtil.Min(1f, gripBlend);
            gripBlend = MathUtil.Max(0f, gripBlend);
        }
        private void UpdateAirState()
        {
            // The previous air flag and jump length are stored before they change, so callers can
            // detect take-off and landing edges.
            base.SetWasInAir(base.IsInAir());
            base.SetPreviousJumpLength(base.GetJumpLength());
            if (!base.IsInAir())
            {
                // Take-off happens when the body rises above the last track ground point plus
                // airborneHeight. It is judged against groundPoint, not the surface directly
                // below.
                if (body.Position.Y > groundPoint.Y + airborneHeight)
                {
                    base.SetInAir(true);
                    jumpStart = body.Position;
                    base.SetJumpLength(0f);
                }
            }
            else if (!hasContact)
            {
                // While airborne, the jump length is the straight-line distance from the take-off
                // point.
                base.SetJumpLength((jumpStart - body.Position).Magnitude());
            }
            else
            {
                base.SetInAir(false);
                base.SetJumpLength((jumpStart - body.Position).Magnitude());
                // Landing after a jump longer than 30 arms the push that ApplyForces applies on
                // the next step.
                if (base.GetJumpLength() > 30f)
                {
                    landingPending = true;
                }
            }
        }
        private void UpdateRotation()
        {
            position = body.Position;
            Vector3F forward = body.LocalInertia.GetColumn(2);
            Vector3F up = body.LocalInertia.GetColumn(1);
            // Visual heading leans toward the slope direction as speed grows, using the previous
            // step's velocity. The blend weight is 0.2 at speeds up to 13, 0.5 at 16, and 0.75
            // from 18.5 upward.
            if (UseSideSlope && slopeForward.SqrMagnitude() != 0f)
            {
                float blend = (velocity.Magnitude() - 11f) / 10f;
                blend = MathUtil.Max(0.2f, blend);
                blend = MathUtil.Min(0.75f, blend);
                forward = Vector3F.Lerp(forward, slopeForward, blend);
            }
            Vector3F axisZ = forward;
            // Rebuilds orthogonal axes from the blended forward and the body's up, so the heading
            // quaternion stays a rotation.
            Vector3F axisX = Vector3F.Cross(up, axisZ);
            axisX.Normalize();
            Vector3F axisY = Vector3F.Cross(axisZ, axisX);
            Basis3 basis = new Basis3(ref axisX, ref axisY, ref axisZ, false);
            rotation = Quaternion2.FromBasis(basis);
        }
        private void ApplyForces()
        {
            float step = world.TimeStep;
            float invStep = 1f / step;
            LateralForce = 0f;
            Vector3F right = body.LocalInertia.GetColumn(0);
            Vector3F forward = body.LocalInertia.GetColumn(2);
            Vector3F bodyVelocity = body.GetVelocity();
            if (debugCube != null)
            {
                debugCube.transform.rotation = Quaternion.FromToRotation(Vector3.up, right.ToVector3());
                Vector3F cubePosition = GetGroundPoint();
                cubePosition.Y += 1f;
                debugCube.transform.position = cubePosition.ToVector3();
            }
            Vector3F normal = this.GetGroundNormal();
            bool onGround = !base.IsInAir();
            Vector3F direction = bodyVelocity;
            float speed = direction.Normalize();
            Vector3F angularVelocity = body.WorldInertia * body.AngularMomentum;
            // steerTime counts how long JumpInput has been held and resets to zero when it is
            // released.
            if (JumpInput > 0f)
            {
                steerTime += step;
            }
            else
            {
                steerTime = 0f;
            }
            // Turns the pending landing into a timed push; the flag is consumed here so the push
            // starts once.
            if (landingPending)
            {
                landingPending = false;
                pushTimer = LandingPushTime;
            }
            if (pushTimer > 0f)
            {
                pushTimer -= step;
            }
            if (pushTimer > 0f)
            {
                body.AddForce(normal * -1f * body.Mass * LandingPushForce);
            }
            if (onGround)
            {
                // Holding the input between 0.7 and 1 second presses the board into the snow with
                // 7 per unit mass and marks it as skidding.
                if (steerTime > 0.7 && steerTime < 1f)
                {
                    body.AddForce(normal * -1f * body.Mass * 7f);
                    IsSkidding = true;
                }
                else
                {
                    IsSkidding = false;
                }
                slopeForward = forward - Vector3F.Dot(forward, normal) * normal;
                Vector3F slopeRight = right - Vector3F.Dot(right, normal) * normal;
                slopeRight.Normalize();
                SetSideSlope(-slopeRight.Y);
                // Sideways speed across the slope, computed as body.Velocity scaled by InvMass.
                float sideSpeed = Vector3F.Dot(body.Velocity, slopeRight) * body.InvMass;
                // The threshold plus a random term is treated as degrees per second and turned
                // into radians for this step. Example: 89.6 degrees gives about 1.56 rad/s, or
                // about 0.031 per 0.02 step before the random term.
                float turnStep = (turnAngle + random.NextFloat()) * 3.14159274f / 180f * step;
                Vector3F turnTorque = body.LocalInertia * body.Rotation * body.InvLocalInertia * normal * turnStep;
                // Digital steering wins whenever it is nonzero; otherwise the analog value is
                // used.
                float input = (SteerDigitalInput == 0f) ? SteerAnalogInput : SteerDigitalInput;
                float clampedInput = MathUtil.Clamp(-1f, input, 1f);
                Vector3F steerTorque = turnTorque * clampedInput;
                body.Torque += steerTorque * invStep;
                Vector3F targetSpin = body.Rotation * Vector3F.UpVector * turnStep * clampedInput * invStep;
                Vector3F localSpin = body.InvLocalInertia * angularVelocity;
                SetOffset(localSpin.Y);
                // For analog-only steering, an input level is derived from the current local yaw
                // spin and half the target spin, then clamped to ±2. Extra torque is added for its
                // difference from the requested input.
                if (clampedInput != 0f && SteerDigitalInput == 0f)
                {
                    Vector3F halfSpin = body.RotationInverse * targetSpin / 2f;
                    float correctedInput = (((halfSpin - localSpin) * invStep + localSpin * 2f) / (invStep * turnStep)).Y;
                    correctedInput = MathUtil.Min(2f, correctedInput);
                    correctedInput = MathUtil.Max(-2f, correctedInput);
                    float inputDelta = correctedInput - clampedInput;
                    if (inputDelta != 0f)
                    {
                        Vector3F correctionTorque = turnTorque * inputDelta;
                        body.Torque += correctionTorque * invStep;
                    }
                }
                float weight = steerWeight;
                // The side force is the larger of the weighted force and a stop force that would
                // cancel the side speed in one step, with the stop force capped at
                // 9.81·gripStrength. Example: side speed 2, step 0.02, strength 0.2 and weight 1
                // cap the stop force at 1.962, so the weighted -2 is used.
                float maxFriction = 9.81f * gripStrength;
                float weightedForce = -sideSpeed * weight;
                float weightedMagnitude = MathUtil.Abs(weightedForce);
                float stopForce = -sideSpeed * invStep;
                float stopMagnitude = MathUtil.Abs(stopForce);
                if (stopMagnitude > maxFriction)
                {
                    stopForce = stopForce * maxFriction / stopMagnitude;
                    stopMagnitude = maxFriction;
                }
                float sideForce;
                if (stopMagnitude > weightedMagnitude)
                {
                    sideForce = stopForce;
                }
                else
                {
                    sideForce = weightedForce;
                }
                ApplyImpulse(sideForce * slopeRight);
                float forwardSpeed = Vector3F.Dot(slopeForward, bodyVelocity);
                ApplyImpulse(slopeForward * -1f * forwardSpeed * sideDamping);
                LateralForce = MathUtil.Abs(sideForce);
                // Exponential smoothing that keeps 90% of the old value each step. Step copies
                // these values to SmoothedFriction and SmoothedSlip.
                smoothedFriction = smoothedFriction * 0.9f + sideForce * 0.1f;
                smoothedSlip = smoothedSlip * 0.9f + stopForce * 0.1f;
                // Quadratic drag against the motion direction. Example: speed 20 with groundDrag
                // 0.00025 gives 0.1 per unit mass.
                ApplyImpulse(-speed * speed * groundDrag * direction);
            }
            else
            {
                ApplyImpulse(-speed * speed * airDrag * direction);
            }
            // Damps spin on the ground and in the air with a torque opposing twice the angular
            // velocity.
            body.Torque -= body.LocalInertia * body.Rotation * body.LocalInertia.Transpose() * (angularVelocity * 2f);
        }
    }
}
