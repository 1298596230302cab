/*
 * Builds, at construction, a tree of axis-aligned boxes over all triangles. The root box spans the
 * mesh, and each inner node splits its box into eight octants until a node holds at most 16
 * triangles or sits 8 levels deep. A triangle whose bounds touch several octants is stored in each
 * of them. A query walks only the boxes that overlap the segment's bounds widened by margin, uses
 * the stamp array to test each triangle once, and keeps the nearest hit.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace b
{
	// Triangle mesh sorted into an octree of boxes for segment queries.
	public class Octree
	{
		private const int LeafSize = 16;
		private const int MaxDepth = 8;
		private readonly Vector3d[] vertices;
		private readonly TriangleIndex[] triangles;
		private readonly Node root;
		private readonly int[] stamps;
		private int stamp;

		public Octree(List<Vector3d> vertices, List<TriangleIndex> triangles)
		{
			this.vertices = vertices.ToArray();
			this.triangles = triangles.ToArray();
			// One stamp per triangle, compared with the query counter to skip a triangle met again
			// in another leaf.
			stamps = new int[this.triangles.Length];
			List<int> all = new List<int>();
			Vector3d min = new Vector3d(float.MaxValue, float.MaxValue, float.MaxValue), max = min * -1f;
			for (int i = 0; i < this.triangles.Length; i++)
			{
				all.Add(i);
				this.triangles[i].Grow(this.vertices, ref min, ref max);
			}
			root = Build(all, min, max, 0);
		}

		private Node Build(List<int> items, Vector3d min, Vector3d max, int depth)
		{
			Node node = new Node { Min = min, Max = max };
			// The depth cap stops endless splitting where many triangles crowd one small region,
			// since each of them may land in all eight children.
			if (items.Count <= LeafSize || depth >= MaxDepth)
			{
				node.Triangles = items;
				return node;
			}
			node.Children = new Node[8];
			Vector3d mid = (min + max) * 0.5f;
			for (int c = 0; c < 8; c++)
			{
				// Bit 0 of c picks the upper half in x, bit 1 in y and bit 2 in z; c = 5 is the
				// octant with upper x, lower y and upper z.
				Vector3d lo = new Vector3d((c & 1) == 0 ? min.X : mid.X, (c & 2) == 0 ? min.Y : mid.Y, (c & 4) == 0 ? min.Z : mid.Z);
				Vector3d hi = new Vector3d((c & 1) == 0 ? mid.X : max.X, (c & 2) == 0 ? mid.Y : max.Y, (c & 4) == 0 ? mid.Z : max.Z);
				List<int> inside = new List<int>();
				foreach (int t in items)
				{
					Vector3d tMin = new Vector3d(float.MaxValue, float.MaxValue, float.MaxValue), tMax = tMin * -1f;
					triangles[t].Grow(vertices, ref tMin, ref tMax);
					// The overlap test counts touching faces, so a triangle on a split plane goes
					// into both sides.
					if (Overlaps(tMin, tMax, lo, hi, 0f))
					{
						inside.Add(t);
					}
				}
				node.Children[c] = Build(inside, lo, hi, depth + 1);
			}
			return node;
		}

		// nearest triangle hit of the segment
		internal bool IntersectSegment(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			fraction = float.MaxValue;
			normal = new Vector3d(0f, 1f, 0f);
			stamp++;
			Vector3d end = origin + direction;
			Vector3d min = new Vector3d(Math.Min(origin.X, end.X), Math.Min(origin.Y, end.Y), Math.Min(origin.Z, end.Z));
			Vector3d max = new Vector3d(Math.Max(origin.X, end.X), Math.Max(origin.Y, end.Y), Math.Max(origin.Z, end.Z));
			// Children are visited in a fixed order, not nearest first, so every overlapping leaf
			// is tested and fraction only shrinks.
			Query(root, origin, direction, min, max, margin, ref fraction, ref normal);
			return fraction <= 1f;
		}

		private void Query(Node node, Vector3d origin, Vector3d direction, Vector3d min, Vector3d max, float margin, ref float fraction, ref Vector3d normal)
		{
			if (!Overlaps(min, max, node.Min, node.Max, margin))
			{
				return;
			}
			if (node.Children != null)
			{
				foreach (Node child in node.Children)
				{
					Query(child, origin, direction, min, max, margin, ref fraction, ref normal);
				}
				return;
			}
			foreach (int t in node.Triangles)
			{
				if (stamps[t] != stamp)
				{
					stamps[t] = stamp;
					triangles[t].IntersectSegment(vertices, origin, direction, ref fraction, ref normal);
				}
			}
		}

		private static bool Overlaps(Vector3d aMin, Vector3d aMax, Vector3d bMin, Vector3d bMax, float margin)
		{
			return aMin.X <= bMax.X + margin && aMax.X >= bMin.X - margin && aMin.Y <= bMax.Y + margin && aMax.Y >= bMin.Y - margin
				&& aMin.Z <= bMax.Z + margin && aMax.Z >= bMin.Z - margin;
		}

		private class Node
		{
			public Vector3d Min;
			public Vector3d Max;
			public Node[] Children;
			public List<int> Triangles;
		}

		// the three vertex indices of a triangle
		[ProtoContract]
		public struct TriangleIndex
		{
			[ProtoMember(1)]
			private int i0;
			[ProtoMember(2)]
			private int i1;
			[ProtoMember(3)]
			private int i2;

			public TriangleIndex(int i0, int i1, int i2)
			{
				this.i0 = i0;
				this.i1 = i1;
				this.i2 = i2;
			}

			internal void Grow(Vector3d[] v, ref Vector3d min, ref Vector3d max)
			{
				// Widens min and max to hold the three vertices. Callers start from +MaxValue and
				// -MaxValue, so the first vertex sets both.
				foreach (int i in new[] { i0, i1, i2 })
				{
					min = new Vector3d(Math.Min(min.X, v[i].X), Math.Min(min.Y, v[i].Y), Math.Min(min.Z, v[i].Z));
					max = new Vector3d(Math.Max(max.X, v[i].X), Math.Max(max.Y, v[i].Y), Math.Max(max.Z, v[i].Z));
				}
			}

			// segment against this triangle (both faces); keeps the hit if it is nearer than fraction
			internal void IntersectSegment(Vector3d[] v, Vector3d origin, Vector3d direction, ref float fraction, ref Vector3d normal)
			{
				// Solves origin + f*direction = v0 + u*e1 + w*e2 for f, u and w, with det as the
				// shared denominator.
				Vector3d e1 = v[i1] - v[i0], e2 = v[i2] - v[i0];
				Vector3d p = Vector3d.Cross(direction, e2);
				float det = Vector3d.Dot(e1, p);
				// det is zero when the segment runs parallel to the triangle's plane or the
				// triangle has no area, so there is no single hit.
				if (det == 0f)
				{
					return;
				}
				float inv = 1f / det;
				Vector3d s = origin - v[i0];
				float u = Vector3d.Dot(s, p) * inv;
				// u and w are barycentric weights; the point lies inside the triangle only when u
				// >= 0, w >= 0 and u + w <= 1.
				if (u < 0f || u > 1f)
				{
					return;
				}
				Vector3d q = Vector3d.Cross(s, e1);
				float w = Vector3d.Dot(direction, q) * inv;
				if (w < 0f || u + w > 1f)
				{
					return;
				}
				float f = Vector3d.Dot(e2, q) * inv;
				// An f outside 0..1 lies off the segment, and a hit equal to or farther than the
				// best so far is dropped.
				if (f < 0f || f > 1f || f >= fraction)
				{
					return;
				}
				fraction = f;
				normal = Vector3d.Cross(e1, e2).Normalized();
				// The normal is flipped to face against direction, so the side that is hit does
				// not depend on the winding order.
				if (Vector3d.Dot(normal, direction) > 0f)
				{
					normal = normal * -1f;
				}
			}
		}
	}
}
