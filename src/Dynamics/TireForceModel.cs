/*
 * Computes the force one tire exerts at its contact patch on each step. ComputeContactForce
 * refreshes the steered wheel frame and then calls UpdatePatchVelocity, which sets the patch axes
 * and the body velocity at the wheel. UpdateLateralSlip and UpdateLongitudinalSlip read those
 * vectors to set TanSlipAngle and SlipVelocity, and ComputeForces combines both slips through the
 * tire curve into a force capped by friction. The call order matters, because each slip update
 * reads the vectors written earlier in the same call. At low speed the slips come from relaxation
 * states carried between calls. At higher speed they are taken directly from velocity ratios.
 */
using System;
using App.Ipc;
using AppCore;

namespace Dynamics
{
	public class TireForceModel : TireModelBase
	{
		/// <summary>
		/// Factor applied to a relaxation state when its velocity changes sign. It nearly zeroes
		/// the state, so slip stored for the old direction does not push against the new one.
		/// </summary>
		private const float SlipDecay = 0.001f;

		/// <summary>
		/// Longitudinal relaxation state, integrated only in the low-speed branch of
		/// UpdateLongitudinalSlip and clamped to [-10, 10].
		/// </summary>
		public float DifferentialSlipVelocity;

		/// <summary>
		/// Lateral speed from the previous low-speed step, kept only to detect a sign change.
		/// </summary>
		public float LastLateralVelocity;

		/// <summary>
		/// Longitudinal patch speed from the previous low-speed step, kept only to detect a sign
		/// change.
		/// </summary>
		public float LastLongitudinalVelocity;

		/// <summary>
		/// Multiplies the squared force limit, so Reset's 2.5 raises the limit magnitude by
		/// sqrt(2.5), about 1.58.
		/// </summary>
		public float MaxForceMultiplier;

		public float SlipAngleSign;

		/// <summary>
		/// -1 while the patch moves backward along the longitudinal axis, +1 otherwise;
		/// ComputeForces negates it to orient the longitudinal force.
		/// </summary>
		public float DirectionSign;

		/// <summary>
		/// Scales the curve value in the combined-slip branch of ComputeForces.
		/// </summary>
		public float SlipCurveMultiplier;

		/// <summary>
		/// Lateral relaxation state: integrated at low speed and zeroed once squared planar speed
		/// reaches 25.
		/// </summary>
		public float LateralSlipState;

		/// <summary>
		/// Patch axes in the contact plane; zero whenever there is no contact.
		/// </summary>
		private Vector3F patchLateral;

		private Vector3F patchLongitudinal;

		/// <summary>
		/// Set only by a successful Initialize, and dereferenced unconditionally by ComputeForces.
		/// </summary>
		private TireCurve curve;

		private Vector3F velocityWorld;

		public TireForceModel()
		{
		}

		/// <summary>
		/// When there is no contact, returns false with zero outputs and clears sliding; the slip
		/// updates still run first so that their states are cleared too.
		/// </summary>
		public override bool ComputeContactForce(float deltaTime, out Vector3F position, out Vector3F force)
		{
			// Must come first, because ComputePatchAxes reads WheelFrame.
			WheelFrame = GetWheelFrame();
			UpdatePatchVelocity(deltaTime);
			UpdateLateralSlip(deltaTime);
			UpdateLongitudinalSlip(deltaTime);
			if (!HasContact)
			{
				position = Vector3F.ZeroVector;
				force = Vector3F.ZeroVector;
				IsSliding = false;
				SlideAmount = 0f;
				return false;
			}
			return ComputeForces(deltaTime, out position, out force);
		}

		/// <summary>
		/// Returns true only if base initialization succeeds and the settings carry a curve;
		/// WheelRadius is copied even when the curve is missing.
		/// </summary>
		public override bool Initialize(VehicleInput input, TireSettings tireSettings)
		{
			bool result = base.Initialize(input, tireSettings);
			if (!result)
			{
				return false;
			}
			WheelRadius = tireSettings.WheelRadius;
			if (tireSettings.Curve != null)
			{
				curve = tireSettings.Curve;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The base constructor calls Reset, so this override also runs during construction,
		/// setting these defaults before base.Reset clears the shared state.
		/// </summary>
		public override void Reset()
		{
			patchLateral = Vector3F.ZeroVector;
			patchLongitudinal = Vector3F.ZeroVector;
			velocityWorld = Vector3F.ZeroVector;
			DifferentialSlipVelocity = 0f;
			LastLongitudinalVelocity = 0f;
			LateralSlipState = 0f;
			LastLateralVelocity = 0f;
			DirectionSign = 1f;
			SlipAngleSign = -1f;
			SlipCurveMultiplier = 1.5f;
			MaxForceMultiplier = 2.5f;
			base.Reset();
		}

		/// <summary>
		/// Removes the normal component from the axle (row 0) and forward (row 2) rows, then
		/// renormalizes them. Example: normal (0,1,0) and axle (1,0.2,0) give projection 0.2, so
		/// the axle becomes (1,0,0). The subtraction removes the whole component only for a
		/// unit-length normal.
		/// </summary>
		private void ComputePatchAxes(out Vector3F longitudinal, out Vector3F lateral, Vector3F normal)
		{
			Basis3 frame = WheelFrame;
			Vector3F axle = frame.GetRow(0);
			float projection = Vector3F.Dot(axle, normal);
			axle += normal * -projection;
			axle.Normalize();
			Vector3F forward = frame.GetRow(2);
			projection = Vector3F.Dot(forward, normal);
			forward += normal * -projection;
			forward.Normalize();
			lateral = axle;
			longitudinal = forward;
		}

		private bool ComputeForces(float deltaTime, out Vector3F position, out Vector3F force)
		{
			float latStiff = curve.LateralStiffness;
			float longStiff = curve.LongitudinalStiffness;
			float frictionBase = curve.FrictionBase;
			float frictionFalloff = curve.FrictionFalloff;
			float frictionRatio = curve.FrictionRatio;
			float curveShape = curve.CurveShape;
			float curvePeak = curve.CurvePeak;
			float slideThreshold = curve.SlideThreshold;
			// The effective load is PlaneReaction shifted by the curve's offset. Friction falls
			// exponentially with that load, and the longitudinal coefficient is the lateral one
			// scaled by FrictionRatio.
			float planeReaction = PlaneReaction + curve.LoadOffset;
			float muY = frictionBase * MathUtil.Exp(-frictionFalloff * planeReaction);
			float muX = muY * frictionRatio;
			float latForce;
			float longForce;
			// Each slip is scaled by its stiffness divided by its friction limit. k is the length
			// of the resulting two-component slip vector.
			float normSlipAngle = latStiff * TanSlipAngle / (muY * planeReaction);
			float normSlipRatio = longStiff * SlipVelocity / (muX * planeReaction);
			float k2 = normSlipAngle * normSlipAngle + normSlipRatio * normSlipRatio;
			float k = MathUtil.Sqrt(k2);
			if (GetVehicle().LogForceModel)
			{
				GameLog.Log(string.Format("muY={0:X}", BitConverter.DoubleToInt64Bits((double)muY)), null);
				GameLog.Log(string.Format("muX={0:X}", BitConverter.DoubleToInt64Bits((double)muX)), null);
				GameLog.Log(string.Format("planeReaction={0:X}", BitConverter.DoubleToInt64Bits((double)planeReaction)), null);
				GameLog.Log(string.Format("TanSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)TanSlipAngle)), null);
				GameLog.Log(string.Format("SlipVelocity={0:X}", BitConverter.DoubleToInt64Bits((double)SlipVelocity)), null);
				GameLog.Log(string.Format("normSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)normSlipAngle)), null);
				GameLog.Log(string.Format("normSlipRatio={0:X}", BitConverter.DoubleToInt64Bits((double)normSlipRatio)), null);
				GameLog.Log(string.Format("k2={0:X}", BitConverter.DoubleToInt64Bits((double)k2)), null);
				GameLog.Log(string.Format("k={0:X}", BitConverter.DoubleToInt64Bits((double)k)), null);
			}
			// Near-zero combined slip uses plain linear stiffness. Only the magnitude of latForce
			// is used later, so its sign differing from the other branch does not change the
			// output.
			if (k < 0.0001f)
			{
				longForce = longStiff * SlipVelocity;
				latForce = latStiff * TanSlipAngle;
				if (GetVehicle().LogForceModel)
				{
					GameLog.Log("longStiff=" + longStiff + " SlipVelocity=" + SlipVelocity, null);
					GameLog.Log(string.Format("TanSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)TanSlipAngle)), null);
					GameLog.Log(string.Format("latForce1={0:X}", BitConverter.DoubleToInt64Bits((double)latForce)), null);
				}
			}
			else
			{
				// Example: k2 = 4 gives quarterK2 = 1, so longTerm =
				// normSlipRatio*(longStiff+latStiff) and latTerm = 2*normSlipAngle*latStiff. Scale
				// then normalizes (longTerm, latTerm) so that the normalized force has length
				// curveValue.
				float curveValue = curve.Evaluate(k, curveShape, curvePeak);
				if (GetVehicle().LogForceModel)
				{
					GameLog.Log(string.Format("R={0:X} SlipCurveMulti={1:X}", BitConverter.DoubleToInt64Bits((double)curveValue), BitConverter.DoubleToInt64Bits((double)SlipCurveMultiplier)), null);
				}
				curveValue *= SlipCurveMultiplier;
				float quarterK2 = k2 / 4f;
				float longTerm = normSlipRatio * (longStiff + latStiff * quarterK2);
				float latTerm = normSlipAngle * latStiff * (1f + quarterK2);
				float scale = curveValue / MathUtil.Sqrt(longTerm * longTerm + latTerm * latTerm);
				float normFx = scale * longTerm;
				float normFy = -scale * latTerm;
				latForce = normFy * muY * planeReaction;
				longForce = normFx * muX * planeReaction;
				if (GetVehicle().LogForceModel)
				{
					GameLog.Log(string.Format("normFx={0:X} muX={1:X}", BitConverter.DoubleToInt64Bits((double)normFx), BitConverter.DoubleToInt64Bits((double)muX)), null);
				}
			}
			// Caps the squared force at (0.85*load*muX)^2 * MaxForceMultiplier while keeping the
			// direction. Example: limit 100 against forceLen2 400 scales both components by 0.5.
			// The cap is skipped when the limit is 1E-05 or less.
			float forceLen2 = latForce * latForce + longForce * longForce;
			float maxForce = planeReaction * muX * 0.85f;
			float maxForce2 = maxForce * maxForce;
			maxForce2 *= MaxForceMultiplier;
			if (GetVehicle().LogForceModel)
			{
				GameLog.Log("longForce=" + longForce + " k=" + k, null);
				GameLog.Log(string.Format("longForce={0:X}", BitConverter.DoubleToInt64Bits((double)longForce)), null);
				GameLog.Log(string.Format("forceLen2={0:X}", BitConverter.DoubleToInt64Bits((double)forceLen2)), null);
				GameLog.Log(string.Format("maxForce={0:X}", BitConverter.DoubleToInt64Bits((double)maxForce)), null);
				GameLog.Log(string.Format("MaxForceMulti={0:X}", BitConverter.DoubleToInt64Bits((double)MaxForceMultiplier)), null);
				GameLog.Log(string.Format("maxForce2={0:X}", BitConverter.DoubleToInt64Bits((double)maxForce2)), null);
			}
			IsSliding = false;
			SlideAmount = 0f;
			if (maxForce2 <= forceLen2 && maxForce2 > 1E-05f)
			{
				float ratio = MathUtil.Sqrt(maxForce2 / forceLen2);
				latForce *= ratio;
				longForce *= ratio;
			}
			// Example: threshold 1 and k 4 give SlideAmount 0.75. The value approaches 1 as k
			// grows, and stays 0 at or below the threshold.
			if (MathUtil.Abs(k) > slideThreshold)
			{
				float slide = 1f - slideThreshold / MathUtil.Abs(k);
				IsSliding = true;
				SlideAmount = slide;
			}
			// The lateral force always opposes positive lateral motion of the wheel point. With
			// zero or negative lateral velocity it points along +patchLateral.
			float sign = 1f;
			float lateralVelocity = Vector3F.Dot(velocityWorld, patchLateral);
			if (lateralVelocity > 0f)
			{
				sign = -1f;
			}
			Vector3F lateralForce = patchLateral * MathUtil.Abs(latForce) * sign;
			Vector3F longitudinalForce = patchLongitudinal * longForce * (0f - DirectionSign);
			force = lateralForce + longitudinalForce;
			if (GetVehicle().LogForces)
			{
				string text = "x=" + BitConverter.DoubleToInt64Bits((double)force.X).ToString("X") + " y=" + BitConverter.DoubleToInt64Bits((double)force.Z).ToString("X") + " z=" + BitConverter.DoubleToInt64Bits((double)force.Y).ToString("X");
				GameLog.Log("forceOut=" + text, null);
			}
			// The force is applied at the contact point from the collision result.
			position = Contact.position;
			return true;
		}

		/// <summary>
		/// Above a squared planar speed of 25 the slip angle comes straight from the velocity.
		/// Below it, a relaxation state with a length of 0.091 lags toward the kinematic value,
		/// which avoids dividing by a near-zero forward speed.
		/// </summary>
		private void UpdateLateralSlip(float deltaTime)
		{
			if (!HasContact)
			{
				SlipAngle = 0f;
				TanSlipAngle = 0f;
				LateralSlipState = 0f;
				LastLateralVelocity = 0f;
				return;
			}
			Vector3F lateral = patchLateral;
			Vector3F longitudinal = patchLongitudinal;
			if (GetVehicle().LogForces)
			{
				GameLog.Log(string.Format("mVelWorld X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double)velocityWorld.X), BitConverter.DoubleToInt64Bits((double)velocityWorld.Y), BitConverter.DoubleToInt64Bits((double)velocityWorld.Z)), null);
			}
			float lateralSpeed = Vector3F.Dot(lateral, velocityWorld);
			float longitudinalSpeed = Vector3F.Dot(longitudinal, velocityWorld);
			float speed2 = lateralSpeed * lateralSpeed + longitudinalSpeed * longitudinalSpeed;
			if (GetVehicle().LogForceModel)
			{
				GameLog.Log(string.Format("lV={0,16:X}", BitConverter.DoubleToInt64Bits((double)lateralSpeed)), null);
				GameLog.Log(string.Format("lU={0,16:X}", BitConverter.DoubleToInt64Bits((double)longitudinalSpeed)), null);
				GameLog.Log(string.Format("lVt2={0,16:X}", BitConverter.DoubleToInt64Bits((double)speed2)), null);
			}
			float relaxationLength = 0.091f;
			float damping = 5E-06f;
			SlipAngleSign = -1f;
			if (speed2 >= 25f)
			{
				SlipAngle = MathUtil.Atan2(lateralSpeed, longitudinalSpeed);
				TanSlipAngle = MathUtil.Tan(SlipAngle);
				// Clearing the state makes a later drop below the threshold restart relaxation
				// from zero.
				LateralSlipState = 0f;
				if (GetVehicle().LogForceModel)
				{
					GameLog.Log(string.Format("SlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)SlipAngle)), null);
					GameLog.Log(string.Format("TanSlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)TanSlipAngle)), null);
				}
			}
			else
			{
				// Explicit Euler integration: the state settles where delta is zero, at
				// lateral/|longitudinal|. Example: lateral 1, longitudinal 0, state 0, dt 0.01
				// give delta ≈ 10.99, state ≈ 0.1099 and TanSlipAngle ≈ 0.10995. TanSlipAngle is
				// then clamped to ±10.
				if (MathUtil.OppositeSigns(LastLateralVelocity, lateralSpeed))
				{
					LateralSlipState *= SlipDecay;
				}
				LastLateralVelocity = lateralSpeed;
				float absLongitudinalSpeed = MathUtil.Abs(longitudinalSpeed);
				float delta = lateralSpeed / relaxationLength - absLongitudinalSpeed / relaxationLength * LateralSlipState;
				LateralSlipState += delta * deltaTime;
				TanSlipAngle = LateralSlipState + damping * delta;
				TanSlipAngle = MathUtil.Min(10f, TanSlipAngle);
				TanSlipAngle = MathUtil.Max(-10f, TanSlipAngle);
				SlipAngle = MathUtil.Atan(TanSlipAngle);
				if (GetVehicle().LogForceModel)
				{
					GameLog.Log(string.Format("lDelta={0:X}", BitConverter.DoubleToInt64Bits((double)delta)), null);
					GameLog.Log(string.Format("TanSlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)TanSlipAngle)), null);
					GameLog.Log(string.Format("SlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)SlipAngle)), null);
				}
			}
		}

		/// <summary>
		/// Uses the direct slip ratio when the patch travels more than half a relaxation length
		/// (0.11) in one step. Otherwise it uses a relaxation state, whose steady value 1 -
		/// wheelSpeed/patchSpeed equals the direct branch's SlipVelocity.
		/// </summary>
		private void UpdateLongitudinalSlip(float deltaTime)
		{
			if (!HasContact)
			{
				SlipVelocity = 0f;
				DifferentialSlipVelocity = 0f;
				return;
			}
			Vector3F longitudinal = patchLongitudinal;
			if (GetVehicle().LogForceModel)
			{
				GameLog.Log("mVelWorld=" + velocityWorld + " mPatchLong=" + patchLongitudinal, null);
			}
			float patchSpeed = Vector3F.Dot(velocityWorld, longitudinal);
			float wheelSpeed = WheelSpinRate * WheelRadius;
			if (patchSpeed < 0f)
			{
				DirectionSign = -1f;
			}
			else
			{
				DirectionSign = 1f;
			}
			float relaxationLength = 0.11f;
			// Example: patchSpeed 10 and dt 0.01 give travel 0.909, so the direct branch runs. A
			// wheelSpeed of 11 then gives slipRatio 0.1 and SlipVelocity -0.1. Travel above 0.5
			// also rules out a zero patchSpeed in the division.
			float travel = MathUtil.Abs(patchSpeed) * deltaTime / relaxationLength;
			float slipRatio;
			if (travel > 0.5f)
			{
				slipRatio = wheelSpeed / patchSpeed - 1f;
				slipRatio = MathUtil.Max(-10f, slipRatio);
				slipRatio = MathUtil.Min(10f, slipRatio);
				SlipVelocity = 0f - slipRatio;
				if (GetVehicle().LogForceModel)
				{
					GameLog.Log("SlipVelocity=" + SlipVelocity + " lLongWheelSpeed=" + wheelSpeed + "lLongPatchSpeed=" + patchSpeed, null);
				}
			}
			else
			{
				if (GetVehicle().LogForceModel)
				{
					GameLog.Log("LastLongVel=" + LastLongitudinalVelocity + " lLongPatchSpeed=" + patchSpeed + " DifferentialSlipVelocity=" + DifferentialSlipVelocity, null);
				}
				// On reversal the state is negated and decayed, as the lateral one is.
				if (MathUtil.OppositeSigns(LastLongitudinalVelocity, patchSpeed))
				{
					DifferentialSlipVelocity = (0f - DifferentialSlipVelocity) * SlipDecay;
				}
				LastLongitudinalVelocity = patchSpeed;
				float delta;
				// The reverse branch mirrors the signs so that both branches settle at the same 1
				// - wheelSpeed/patchSpeed.
				if (patchSpeed < 0f)
				{
					delta = ((0f - patchSpeed + wheelSpeed) / relaxationLength + patchSpeed / relaxationLength * DifferentialSlipVelocity);
				}
				else
				{
					delta = ((patchSpeed - wheelSpeed) / relaxationLength - patchSpeed / relaxationLength * DifferentialSlipVelocity);
				}
				DifferentialSlipVelocity += delta * deltaTime;
				DifferentialSlipVelocity = MathUtil.Max(-10f, DifferentialSlipVelocity);
				DifferentialSlipVelocity = MathUtil.Min(10f, DifferentialSlipVelocity);
				SlipVelocity = DifferentialSlipVelocity;
			}
		}

		/// <summary>
		/// Samples the body's velocity at WheelPosition and builds the patch axes from the contact
		/// normal; without contact all three vectors are zeroed.
		/// </summary>
		private void UpdatePatchVelocity(float deltaTime)
		{
			if (!HasContact)
			{
				patchLateral = Vector3F.ZeroVector;
				patchLongitudinal = Vector3F.ZeroVector;
				velocityWorld = Vector3F.ZeroVector;
				return;
			}
			Vector3F wheelPosition = WheelPosition;
			velocityWorld = GetVehicle().GetBody().GetPointVelocity(wheelPosition);
			// The first out parameter receives the longitudinal axis, the second the lateral.
			ComputePatchAxes(out patchLongitudinal, out patchLateral, Contact.normal);
		}
	}
}
