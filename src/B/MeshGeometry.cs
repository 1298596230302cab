using b;

namespace B
{
	// Triangle-mesh geometry looked up through an octree.
	public class BP : Bn
	{
		private readonly Octree octree;

		public BP(Octree octree)
		{
			this.octree = octree;
		}

		public override bool A(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			return octree.IntersectSegment(origin, direction, margin, out fraction, out normal);
		}
	}
}
