using b;

namespace B
{
	// Geometry of a shape body, in the body's own frame.
	public class ShapeGeometry
	{
		// nearest hit of the segment origin + f * direction (0 <= f <= 1), its f and the normal facing the segment;
		// margin widens the search of shapes that look triangles up by area
		public virtual bool SegmentIntersect(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			// The base always misses, with fraction 0 and normal +Y; overrides call it to set
			// these defaults.
			fraction = 0f;
			normal = new Vector3d(0f, 1f, 0f);
			return false;
		}
	}
}
