using System;

namespace Dynamics
{
	// Tire force curve: lateral and longitudinal stiffness, friction (base, fall-off with load, longitudinal
	// ratio, load offset), curve shape and peak, and the slip from which the tire slides.
	public class TireCurve
	{
		public float LateralStiffness = 1f;
		public float LongitudinalStiffness = 1f;
		public float FrictionBase = 1f;
		public float FrictionFalloff;
		public float FrictionRatio = 1f;
		public float CurveShape = 1.65f;
		public float CurvePeak = 1f;
		public float SlideThreshold = 1f;
		public float LoadOffset;

		// normalised force at the combined slip k
		public float Evaluate(float k, float shape, float peak)
		{
			return MathF.Sin(shape * MathF.Atan(peak * k));
		}
	}
}
