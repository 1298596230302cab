/*
 * Moves the segment into each body's frame, asks that body's geometry for a hit and keeps the
 * nearest hit the filter accepts.
 */
using System;
using b;

namespace B
{
	// Collision system that tests a segment against every body's geometry.
	public class BruteForceCollisionSystem : CollisionSystem
	{
		public override bool SegmentIntersect(Vector3d origin, Vector3d direction, Func<ShapeBody, Vector3d, float, bool> filter, out ShapeBody body, out Vector3d normal, out float fraction)
		{
			body = null;
			normal = new Vector3d(0f, 1f, 0f);
			fraction = float.MaxValue;
			foreach (ShapeBody candidate in Bodies)
			{
				if ((!candidate.Enabled && !IncludeDisabledBodies) || candidate.Geometry == null)
				{
					continue;
				}
				Quaternion4 inverse = candidate.Orientation.Conjugate();
				float f;
				Vector3d n;
				// Rotating without scaling keeps the fraction valid in world space. A hit the
				// filter rejects updates nothing, so farther hits can still win.
				if (candidate.Geometry.SegmentIntersect(inverse.Rotate(origin - candidate.Position), inverse.Rotate(direction), Tolerance, out f, out n) && f < fraction)
				{
					n = candidate.Orientation.Rotate(n);
					if (filter == null || filter(candidate, n, f))
					{
						body = candidate;
						normal = n;
						fraction = f;
					}
				}
			}
			return body != null;
		}
	}
}
