namespace Dynamics
{
	// Base of a tire: the vehicle it is on, its input, the axle torque gathered in a step,
	// the spin rate, steering range and slip curve scale.
	public class TireBase
	{
		public VehicleInput Input;
		public float AxleTorque;
		public float SpinRate;
		private VehicleInput vehicle;
		private float steerRange;
		private float slipCurveScale = 1f;
		private float inverseSpinInertia = 1f;

		/// <summary>
		/// Detaches from the vehicle and input. Reset instead keeps them and clears only torque and
		/// spin.
		/// </summary>
		public virtual bool Release()
		{
			vehicle = null;
			Input = null;
			return true;
		}

		public virtual void Reset()
		{
			AxleTorque = 0f;
			SpinRate = 0f;
		}

		// put on a vehicle
		public bool Attach(VehicleInput onVehicle)
		{
			vehicle = onVehicle;
			return vehicle != null;
		}

		public VehicleInput GetVehicle()
		{
			return vehicle;
		}

		public float GetInverseSpinInertia()
		{
			return inverseSpinInertia;
		}

		public float GetSlipCurveScale()
		{
			return slipCurveScale;
		}

		public void SetSteerRange(float range)
		{
			steerRange = range;
		}

		public void SetSlipCurveScale(float scale)
		{
			slipCurveScale = scale;
		}
	}
}
