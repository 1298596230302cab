using System.Collections.Generic;
using b;

namespace B
{
	// Point-cloud geometry (the vertices of a mesh shape); it takes part in no segment query.
	public class Bl : Bn
	{
		private readonly List<Vector3d> points;

		public Bl(List<Vector3d> points)
		{
			this.points = points;
		}
	}
}
