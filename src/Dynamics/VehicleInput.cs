using App.Ipc;

namespace Dynamics
{
	// The vehicle as its tires see it: steering angle, the body they push, its frame and the log switches
	// (of the force model's steps, and of the velocities and forces).
	public class VehicleInput
	{
		public float SteeringAngle;
		public bool LogForceModel;
		public bool LogForces;
		private readonly RigidBody body;

		public VehicleInput(RigidBody body)
		{
			this.body = body;
		}

		public float GetSteeringAngle()
		{
			return SteeringAngle;
		}

		/// <summary>
		/// The input is its own vehicle, so Attach receives this same object.
		/// </summary>
		public VehicleInput GetVehicle()
		{
			return this;
		}

		public RigidBody GetBody()
		{
			return body;
		}

		public Basis3 GetFrame()
		{
			// The frame is rebuilt from the body's current rotation on every call.
			return Basis3.FromQuaternion(body.state.GetRotation());
		}
	}
}
