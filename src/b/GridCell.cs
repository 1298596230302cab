using ProtoBuf;
using B;

namespace b
{
	// Triangle-mesh geometry looked up through a grid; the form the track collision is stored in.
	[ProtoContract]
	public class GridCell : ShapeGeometry
	{
		[ProtoMember(1)]
		private GridIndex grid;

		/// <summary>
		/// Parameterless constructor for the serializer, which fills grid.
		/// </summary>
		private GridCell()
		{
		}

		public GridCell(GridIndex grid)
		{
			this.grid = grid;
		}

		public override bool SegmentIntersect(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			return grid.IntersectSegment(origin, direction, margin, out fraction, out normal);
		}
	}
}
