using App.Ipc;
using App.Menu;
using Dynamics;

namespace App.Skiing
{
    public class StatusEvent: NullPhysics
    {
        public bool Enabled;
		public float Duration;

		public StatusEvent(bool isp,float sp)
        {
            Enabled = isp;
            this.Duration = sp;
        }

    }
    public abstract class VehicleState
	{
		public float Width;
		public float Height;
		public float Speed;
		public bool IsAirborne;
		public float Steering;
		public float Throttle;
		public float Brake;
		public float Grip;

		public abstract Vector3F GetPosition();

		public abstract Vector3F GetVelocity();

		public abstract CollisionResult GetState();

		public abstract Vector3F GetFrontAxle();

		public abstract Vector3F GetCenter();

		public abstract Vector3F GetSteerPoint();

		public abstract Vector3F GetTarget();

		public abstract Quaternion2 GetHeading();

		public abstract float GetRotation();

		public abstract void SetRotation(float rotation);

		public abstract float GetLoad();

		public abstract Vector3F GetCheckpoint();

		public abstract void SetPosition(Vector3F position);

		public abstract void PlaceAt(Vector3F position, Quaternion2 rotation);

		public abstract void SetLane(int lane);

		public abstract void Reset();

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
		
		public bool IsFinished()
		{
			return _finished;
		}

		protected void  SetFinished(bool finished)
		{
			_finished = finished;
		}

		public bool IsDisqualified()
		{
			return _disqualified;
		}

		protected void  SetDisqualified(bool disqualified)
		{
			_disqualified = disqualified;
		}

		public float GetLapTime()
		{
			return _lapTime;
		}

		protected void  SetLapTime(float lapTime)
		{
			_lapTime = lapTime;
		}

		public float GetBestLap()
		{
			return _bestLap;
		}

		protected void  SetBestLap(float bestLap)
		{
			_bestLap = bestLap;
		}

		public float GetPenalty()
		{
			return _penalty;
		}

		protected void  SetPenalty(float penalty)
		{
			_penalty = penalty;
		}

		public float GetOffset()
		{
			return _offset;
		}

		protected void  SetOffset(float offset)
		{
			_offset = offset;
		}
		
		private float _distance;
		private bool _finished;
		private bool _disqualified;
		private float _lapTime;
		private float _bestLap;
		private float _penalty;
		private float _offset;
	}
}
