/*
 * Tests the segment against each part in the part's own frame and keeps the nearest hit, rotating
 * its normal back into the body's frame.
 */
using System.Collections.Generic;
using b;

namespace B
{
	// Compound geometry: parts, each placed and turned in the body's frame.
	public class CompoundGeometry : ShapeGeometry
	{
		private readonly List<Part> parts;

		public CompoundGeometry(List<Part> parts)
		{
			// This is a copy, so later changes to the caller's list do not alter the compound.
			this.parts = new List<Part>(parts);
		}

		public override bool SegmentIntersect(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			bool found = base.SegmentIntersect(origin, direction, margin, out fraction, out normal);
			// The base gives found false and an up normal. When no part is hit, fraction stays at
			// float.MaxValue.
			fraction = float.MaxValue;
			foreach (Part part in parts)
			{
				Quaternion4 inverse = part.Orientation.Conjugate();
				float f;
				Vector3d n;
				// Strict comparison keeps the earlier part when fractions are equal.
				if (part.GetGeometry().SegmentIntersect(inverse.Rotate(origin - part.Position), inverse.Rotate(direction), margin, out f, out n) && f < fraction)
				{
					fraction = f;
					normal = part.Orientation.Rotate(n);
					found = true;
				}
			}
			return found;
		}

		// one part of a compound
		public class Part
		{
			private readonly ShapeGeometry geometry;
			internal readonly Quaternion4 Orientation;
			internal readonly Vector3d Position;

			public Part(ShapeGeometry geometry, Quaternion4 orientation, Vector3d position)
			{
				this.geometry = geometry;
				Orientation = orientation;
				Position = position;
			}

			public ShapeGeometry GetGeometry()
			{
				return geometry;
			}
		}
	}
}
