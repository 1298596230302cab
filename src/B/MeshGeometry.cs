/*
 * Passes each segment query, margin included, straight to the octree, which returns the fraction
 * and normal.
 */
using b;

namespace B
{
	// Triangle-mesh geometry looked up through an octree.
	public class MeshGeometry : ShapeGeometry
	{
		private readonly Octree octree;

		public MeshGeometry(Octree octree)
		{
			this.octree = octree;
		}

		public override bool SegmentIntersect(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			return octree.IntersectSegment(origin, direction, margin, out fraction, out normal);
		}
	}
}
