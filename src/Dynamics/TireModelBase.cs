/*
 * Holds the tire state shared with subclasses: contact, slip, load and wheel spin.
 * ComputeContactForce here yields no force, and subclasses override it. ApplyContactForce pushes a
 * force into the vehicle body and accumulates its torque about the axle. Integrate turns that
 * torque into spin rate and a wrapped rotation angle. GetWheelFrame builds the steered frame from
 * the input's steering angle.
 */
using App.Ipc;

namespace Dynamics
{
	public class TireModelBase : TireBase
	{
		public struct TireState
		{
			public float Slip;

			public Vector3F Velocity;

			public Vector3F Position;

			public bool IsValid;

			public float Load;

			public float Pressure;

			/// <summary>
			/// Linear interpolation, with t = 0 giving from and t = 1 giving to. Velocity is
			/// renormalized, so only its direction survives, and IsValid is left unchanged.
			/// </summary>
			public void Blend(TireModelBase.TireState from, TireModelBase.TireState to, float t)
			{
				Load = from.Load * (1f - t) + to.Load * t;
				Slip = from.Slip * (1f - t) + to.Slip * t;
				Pressure = from.Pressure * (1f - t) + to.Pressure * t;
				Position = from.Position * (1f - t) + to.Position * t;
				Velocity = from.Velocity * (1f - t) + to.Velocity * t;
				Velocity.Normalize();
			}
		}

		public float WheelRotation;

		public float WheelSpinRate;

		public CollisionResult Contact;

		public bool HasContact;

		public Vector3F PreviousContactPoint;

		public Vector3F WheelPosition;

		public float SlipAngle;

		public float SlipVelocity;

		public float PlaneReaction;

		public float TanSlipAngle;

		private VehicleInput vehicleInput;

		protected float SlideAmount;

		protected Basis3 WheelFrame;

		private TireSettings settings;

		private float wheelRadius;

		private bool isSliding;

		/// <summary>
		/// Reset is virtual, so derived overrides run during construction.
		/// </summary>
		public TireModelBase()
		{
			Reset();
		}

		public TireSettings Settings
		{
			get
			{
				return settings;
			}
			protected set
			{
				settings = value;
			}
		}

		public float WheelRadius
		{
			get
			{
				return wheelRadius;
			}
			protected set
			{
				wheelRadius = value;
			}
		}

		/// <summary>
		/// 0 unless IsSliding is set.
		/// </summary>
		public float SlidingFraction
		{
			get
			{
				if (!IsSliding)
				{
					return 0f;
				}
				return SlideAmount;
			}
		}

		public bool IsSliding
		{
			get
			{
				return isSliding;
			}
			protected set
			{
				isSliding = value;
			}
		}

		public override bool Release()
		{
			vehicleInput = null;
			return base.Release();
		}

		public override void Reset()
		{
			WheelSpinRate = 0f;
			WheelRotation = 0f;
			SlipAngle = 0f;
			TanSlipAngle = 0f;
			SlipVelocity = 0f;
			PlaneReaction = 0f;
			IsSliding = false;
			SlideAmount = 0f;
			base.Reset();
		}

		/// <summary>
		/// Applies the force to the body, then adds the torque about PreviousContactPoint,
		/// projected on the axle row, to AxleTorque. Example: arm (0,-0.3,0), force (0,0,100) and
		/// axle (1,0,0) add -30.
		/// </summary>
		public virtual bool ApplyContactForce(Vector3F point, Vector3F force)
		{
			base.GetVehicle().GetBody().AddForceAtPosition(point, force);
			Basis3 frame = WheelFrame;
			Vector3F axle = frame.GetRow(0);
			Vector3F previous = PreviousContactPoint;
			Vector3F arm = point - previous;
			Vector3F torque = Vector3F.Cross(arm, force);
			float axleTorque = Vector3F.Dot(torque, axle);
			base.AxleTorque += axleTorque;
			return true;
		}

		public virtual bool ComputeContactForce(float deltaTime, out Vector3F position, out Vector3F force)
		{
			position = Vector3F.ZeroVector;
			force = Vector3F.ZeroVector;
			return false;
		}

		/// <summary>
		/// Returns the input's steering angle, or 0 when no input is set.
		/// </summary>
		public float GetVehicleScale()
		{
			if (vehicleInput == null)
			{
				return 0f;
			}
			return vehicleInput.GetSteeringAngle();
		}

		/// <summary>
		/// A zero angle returns the unrotated vehicle frame; otherwise a rotation about the up
		/// vector is premultiplied.
		/// </summary>
		protected Basis3 GetWheelFrame()
		{
			Basis3 vehicleFrame = base.GetVehicle().GetFrame();
			Basis3 result;
			float scale = GetVehicleScale();
			if (scale == 0f)
			{
				result = vehicleFrame;
			}
			else
			{
				Basis3 steering = Basis3.FromAxisAngle(Vector3F.UpVector, GetVehicleScale());
				result = steering * vehicleFrame;
			}
			return result;
		}

		/// <summary>
		/// Input and settings are dereferenced, so both must be non-null. The result is whatever
		/// attaching to the input's vehicle returns.
		/// </summary>
		public virtual bool Initialize(VehicleInput input, TireSettings tireSettings)
		{
			vehicleInput = input;
			Settings = tireSettings;
			base.Input = input;
			SetSteerRange(Settings.SteerRange);
			SetSlipCurveScale(Settings.SlipCurveScale);
			return base.Attach(vehicleInput.GetVehicle());
		}

		/// <summary>
		/// Spin rate grows by torque times inverse inertia times slip-curve scale times dt. The
		/// second Mod after adding 2π keeps the angle in [0, 2π) even for negative rotation.
		/// </summary>
		public void Integrate(float deltaTime)
		{
			WheelSpinRate += base.AxleTorque * base.GetInverseSpinInertia() * base.GetSlipCurveScale() * deltaTime;
			WheelRotation += WheelSpinRate * deltaTime;
			SpinRate = WheelSpinRate;
			WheelRotation = MathUtil.Mod(MathUtil.Mod(WheelRotation, 6.2831855f) + 6.2831855f, 6.2831855f);
		}
	}
}
