using App.Ipc;

namespace Dynamics
{
	// The vehicle as its tires see it: steering angle, the body they push, its frame and the log switches
	// (of the force model's steps, and of the velocities and forces).
	public class VehicleInput
	{
		public float SteeringAngle;
		public bool aeA;
		public bool aed;
		private readonly RigidBody body;

		public VehicleInput(RigidBody body)
		{
			this.body = body;
		}

		public float A()
		{
			return SteeringAngle;
		}

		public VehicleInput c()
		{
			return this;
		}

		public RigidBody d()
		{
			return body;
		}

		public Basis3 a()
		{
			return Basis3.FromQuaternion(body.state.GetRotation());
		}
	}
}
