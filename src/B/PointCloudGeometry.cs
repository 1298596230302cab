using System.Collections.Generic;
using b;

namespace B
{
	// Point-cloud geometry (the vertices of a mesh shape); it takes part in no segment query.
	public class PointCloudGeometry : ShapeGeometry
	{
		/// <summary>
		/// Kept, but segment queries never use it: the inherited SegmentIntersect always misses.
		/// </summary>
		private readonly List<Vector3d> points;

		public PointCloudGeometry(List<Vector3d> points)
		{
			this.points = points;
		}
	}
}
