/*
 * StatusEvent is a NullPhysics payload holding an enabled flag and a duration. VehicleState is the
 * abstract contract for a vehicle's physics state. Subclasses supply orientation, ground contact,
 * position, speed, velocity, placement, seeding, stepping and input handling. The base class holds
 * distance, air state, jump lengths, side slope and offset, which only subclasses can write
 * through the protected setters and which anyone can read through the public getters.
 */
using App.Ipc;
using App.Menu;
using Dynamics;

namespace App.Skiing
{
    public class StatusEvent: NullPhysics
    {
        public bool Enabled;
		public float Duration;

		/// <summary>
		/// isp is stored in Enabled and sp in Duration.
		/// </summary>
		public StatusEvent(bool isp,float sp)
        {
            Enabled = isp;
            this.Duration = sp;
        }

    }
    public abstract class VehicleState
	{
		/// <summary>
		/// These tuning and input values are public fields, so any caller can write them, unlike
		/// the getter and setter pairs below.
		/// </summary>
		public float SmoothedSlip;
		public float SmoothedFriction;
		public float TrackAirFriction;
		public bool HasGround;
		public float JumpInput;
		public float SteerAnalogInput;
		public float SteerDigitalInput;
		public float Grip;

		public abstract Vector3F GetForward();

		public abstract Vector3F GetRight();

		public abstract CollisionResult GetGroundHit();

		public abstract Vector3F GetGroundNormal();

		public abstract Vector3F GetGroundPoint();

		public abstract Vector3F GetPosition();

		public abstract Vector3F GetPreviousPosition();

		public abstract Quaternion2 GetHeading();

		public abstract float GetSpeed();

		public abstract void SetSpeed(float speed);

		public abstract float GetFlatSpeed();

		public abstract Vector3F GetVelocity();

		public abstract void SetVelocity(Vector3F velocity);

		public abstract void PlaceAt(Vector3F position, Quaternion2 rotation);

		public abstract void SetSeed(int seed);

		public abstract void Step();

		public abstract void ApplyInput(RaceSettings gm);

		protected VehicleState()
		{
		}

		public float GetDistance()
		{
			return _distance;
		}

		protected void  SetDistance(float distance)
		{
			_distance = distance;
		}
		
		/// <summary>
		/// IsInAir and WasInAir are stored separately, and nothing in this class keeps them in
		/// step. Each is set only by a subclass.
		/// </summary>
		public bool IsInAir()
		{
			return _inAir;
		}

		protected void  SetInAir(bool inAir)
		{
			_inAir = inAir;
		}

		public bool WasInAir()
		{
			return _wasInAir;
		}

		protected void  SetWasInAir(bool wasInAir)
		{
			_wasInAir = wasInAir;
		}

		public float GetPreviousJumpLength()
		{
			return _previousJumpLength;
		}

		protected void  SetPreviousJumpLength(float length)
		{
			_previousJumpLength = length;
		}

		public float GetJumpLength()
		{
			return _jumpLength;
		}

		protected void  SetJumpLength(float length)
		{
			_jumpLength = length;
		}

		public float GetSideSlope()
		{
			return _sideSlope;
		}

		protected void  SetSideSlope(float slope)
		{
			_sideSlope = slope;
		}

		public float GetOffset()
		{
			return _offset;
		}

		protected void  SetOffset(float offset)
		{
			_offset = offset;
		}
		
		/// <summary>
		/// These fields start at zero or false and change only through the protected setters.
		/// </summary>
		private float _distance;
		private bool _inAir;
		private bool _wasInAir;
		private float _previousJumpLength;
		private float _jumpLength;
		private float _sideSlope;
		private float _offset;
	}
}
