/*
 * Clips the segment against the box's three slabs in turn, narrowing an entry and exit fraction
 * until they cross or all axes pass.
 */
using b;

namespace B
{
	// Box geometry of the given size, centred on the body's origin.
	public class BoxGeometry : ShapeGeometry
	{
		private readonly Vector3d half;

		public BoxGeometry(Vector3d size)
		{
			half = size * 0.5f;
		}

		public override bool SegmentIntersect(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			// Only fills the outputs with defaults for the early returns.
			base.SegmentIntersect(origin, direction, margin, out fraction, out normal);
			float[] o = { origin.X, origin.Y, origin.Z }, d = { direction.X, direction.Y, direction.Z }, h = { half.X, half.Y, half.Z };
			float enter = 0f, exit = 1f;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0f)
				{
					if (o[i] < -h[i] || o[i] > h[i])
					{
						return false;
					}
					continue;
				}
				// These are the fractions where the segment meets the slab's two planes. For
				// example, o = -2, d = 4 and h = 1 give 0.25 and 0.75.
				float t0 = (-h[i] - o[i]) / d[i], t1 = (h[i] - o[i]) / d[i];
				if (t0 > t1)
				{
					float t = t0; t0 = t1; t1 = t;
				}
				if (t0 > enter)
				{
					enter = t0;
					axis = i;
				}
				exit = System.Math.Min(exit, t1);
				if (enter > exit)
				{
					return false;
				}
			}
			// An origin inside the box never raises enter above 0, so it reports no hit.
			if (axis < 0)
			{
				return false;
			}
			float[] n = new float[3];
			n[axis] = d[axis] > 0f ? -1f : 1f;
			fraction = enter;
			normal = new Vector3d(n[0], n[1], n[2]);
			return true;
		}
	}
}
