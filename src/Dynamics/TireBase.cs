namespace Dynamics
{
	// Base of a tire: the vehicle it is on, its input, the axle torque gathered in a step,
	// the spin rate, steering range and slip curve scale.
	public class TireBase
	{
		public VehicleInput adO;
		public float adP;
		public float adQ;
		private VehicleInput vehicle;
		private float steerRange;
		private float slipCurveScale = 1f;
		private float inverseSpinInertia = 1f;

		public virtual bool Release()
		{
			vehicle = null;
			adO = null;
			return true;
		}

		public virtual void Reset()
		{
			adP = 0f;
			adQ = 0f;
		}

		// put on a vehicle
		public bool A(VehicleInput onVehicle)
		{
			vehicle = onVehicle;
			return vehicle != null;
		}

		public VehicleInput c()
		{
			return vehicle;
		}

		public float a()
		{
			return inverseSpinInertia;
		}

		public float B()
		{
			return slipCurveScale;
		}

		public void b(float range)
		{
			steerRange = range;
		}

		public void C(float scale)
		{
			slipCurveScale = scale;
		}
	}
}
