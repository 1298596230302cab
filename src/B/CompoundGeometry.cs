using System.Collections.Generic;
using b;

namespace B
{
	// Compound geometry: parts, each placed and turned in the body's frame.
	public class BK : Bn
	{
		private readonly List<Bk> parts;

		public BK(List<Bk> parts)
		{
			this.parts = new List<Bk>(parts);
		}

		public override bool A(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			bool found = base.A(origin, direction, margin, out fraction, out normal);
			fraction = float.MaxValue;
			foreach (Bk part in parts)
			{
				Quaternion4 inverse = part.Orientation.Conjugate();
				float f;
				Vector3d n;
				if (part.A().A(inverse.Rotate(origin - part.Position), inverse.Rotate(direction), margin, out f, out n) && f < fraction)
				{
					fraction = f;
					normal = part.Orientation.Rotate(n);
					found = true;
				}
			}
			return found;
		}

		// one part of a compound
		public class Bk
		{
			private readonly Bn geometry;
			internal readonly Quaternion4 Orientation;
			internal readonly Vector3d Position;

			public Bk(Bn geometry, Quaternion4 orientation, Vector3d position)
			{
				this.geometry = geometry;
				Orientation = orientation;
				Position = position;
			}

			public Bn A()
			{
				return geometry;
			}
		}
	}
}
