using System;

namespace Dynamics
{
	// Tire force curve: lateral and longitudinal stiffness, friction (base, fall-off with load, longitudinal
	// ratio, load offset), curve shape and peak, and the slip from which the tire slides.
	public class TireCurve
	{
		public float aEA = 1f;
		public float aEb = 1f;
		public float aEd = 1f;
		public float adz;
		public float aEB = 1f;
		public float aEC = 1.65f;
		public float aEc = 1f;
		public float aED = 1f;
		public float aEa;

		// normalised force at the combined slip k
		public float A(float k, float shape, float peak)
		{
			return MathF.Sin(shape * MathF.Atan(peak * k));
		}
	}
}
