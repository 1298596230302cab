/*
 * Segment test against a sphere centred on the body's origin: it solves |origin + f·direction| =
 * radius for the nearer f that lies within the segment.
 */
using System;
using b;

namespace B
{
	// Sphere geometry around the body's origin.
	public class SphereGeometry : ShapeGeometry
	{
		private readonly float radius;

		public SphereGeometry(float radius)
		{
			this.radius = radius;
		}

		public override bool SegmentIntersect(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			base.SegmentIntersect(origin, direction, margin, out fraction, out normal);
			float a = Vector3d.Dot(direction, direction);
			float b = Vector3d.Dot(origin, direction);
			float c = Vector3d.Dot(origin, origin) - radius * radius;
			float d = b * b - a * c;
			if (a <= 0f || d < 0f)
			{
				return false;
			}
			// This is the nearer root. For example, origin (0,0,-2), direction (0,0,4) and radius
			// 1 give a=16, b=-8, c=3, d=16 and f=0.25, a hit at (0,0,-1). An origin inside the
			// sphere gives a negative f, so there is no hit.
			float f = (-b - MathF.Sqrt(d)) / a;
			if (f < 0f || f > 1f)
			{
				return false;
			}
			fraction = f;
			normal = (origin + direction * f).Normalized();
			return true;
		}
	}
}
