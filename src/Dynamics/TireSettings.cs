/*
 * Per-tire parameters read by the tire models' Initialize, with defaults for each field except
 * Mass.
 */
namespace Dynamics
{
	public class TireSettings
	{
		public float Mass;

		public float SteerRange = 15f;

		public float WheelRadius = 0.3f;

		public float SlipCurveScale = 1.5f;

		public TireCurve Curve = new TireCurve();

		public float Damping = 0.3f;
	}
}
