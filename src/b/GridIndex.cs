/*
 * The cell table is not serialised, so the first query builds it from the stored vertices and
 * triangles. Each triangle goes into every cell its x-z bounds touch. A query scans the cells
 * under the segment's x-z bounds widened by margin and tests each triangle once, keeping the
 * nearest hit. Sorting ignores y, so a cell covers the full height of the mesh.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace b
{
	// Triangle mesh sorted into square cells of the x-z plane for segment queries; the cells are
	// rebuilt from the vertices and triangles, which are what is serialised.
	[ProtoContract]
	public class GridIndex
	{
		[ProtoMember(1)]
		private Vector3d[] vertices;
		[ProtoMember(2)]
		private Octree.TriangleIndex[] triangles;
		[ProtoMember(3)]
		private float cellSize;
		private List<int>[] cells;
		private float minX;
		private float minZ;
		private int columns;
		private int rows;
		/// <summary>
		/// Each triangle's stamp is compared with the query counter, so a triangle that lies in
		/// several cells is tested only once per query.
		/// </summary>
		private int[] stamps;
		private int stamp;

		private GridIndex()
		{
		}

		public GridIndex(Vector3d[] vertices, Octree.TriangleIndex[] triangles, float cellSize)
		{
			this.vertices = vertices;
			this.triangles = triangles;
			this.cellSize = cellSize;
		}

		private void Build()
		{
			Vector3d min = new Vector3d(float.MaxValue, float.MaxValue, float.MaxValue), max = min * -1f;
			foreach (Octree.TriangleIndex t in triangles)
			{
				t.Grow(vertices, ref min, ref max);
			}
			minX = min.X;
			minZ = min.Z;
			// For example, x from 0 to 25 with cellSize 10 gives (int)2.5 + 1 = 3 columns, and
			// there is at least one column even for a flat mesh.
			columns = Math.Max(1, (int)((max.X - minX) / cellSize) + 1);
			rows = Math.Max(1, (int)((max.Z - minZ) / cellSize) + 1);
			cells = new List<int>[columns * rows];
			stamps = new int[triangles.Length];
			for (int i = 0; i < triangles.Length; i++)
			{
				Vector3d tMin = new Vector3d(float.MaxValue, float.MaxValue, float.MaxValue), tMax = tMin * -1f;
				triangles[i].Grow(vertices, ref tMin, ref tMax);
				for (int c = Column(tMin.X); c <= Column(tMax.X); c++)
				{
					for (int r = Row(tMin.Z); r <= Row(tMax.Z); r++)
					{
						List<int> cell = cells[r * columns + c] ?? (cells[r * columns + c] = new List<int>());
						cell.Add(i);
					}
				}
			}
		}

		private int Column(float x)
		{
			// The clamp maps points outside the mesh bounds to the edge cell.
			return Math.Min(columns - 1, Math.Max(0, (int)((x - minX) / cellSize)));
		}

		private int Row(float z)
		{
			return Math.Min(rows - 1, Math.Max(0, (int)((z - minZ) / cellSize)));
		}

		// nearest triangle hit of the segment
		internal bool IntersectSegment(Vector3d origin, Vector3d direction, float margin, out float fraction, out Vector3d normal)
		{
			fraction = float.MaxValue;
			normal = new Vector3d(0f, 1f, 0f);
			if (triangles == null || triangles.Length == 0)
			{
				return false;
			}
			if (cells == null)
			{
				Build();
			}
			stamp++;
			Vector3d end = origin + direction;
			float loX = Math.Min(origin.X, end.X) - margin, hiX = Math.Max(origin.X, end.X) + margin;
			float loZ = Math.Min(origin.Z, end.Z) - margin, hiZ = Math.Max(origin.Z, end.Z) + margin;
			// A segment whose bounds lie wholly outside the grid's area gets no hit, and no cell
			// is read.
			if (hiX < minX || hiZ < minZ || loX > minX + columns * cellSize || loZ > minZ + rows * cellSize)
			{
				return false;
			}
			for (int c = Column(loX); c <= Column(hiX); c++)
			{
				for (int r = Row(loZ); r <= Row(hiZ); r++)
				{
					List<int> cell = cells[r * columns + c];
					if (cell == null)
					{
						continue;
					}
					foreach (int t in cell)
					{
						if (stamps[t] != stamp)
						{
							stamps[t] = stamp;
							triangles[t].IntersectSegment(vertices, origin, direction, ref fraction, ref normal);
						}
					}
				}
			}
			// fraction marks the hit along direction: 0 at origin, 1 at origin + direction.
			// float.MaxValue means no hit.
			return fraction <= 1f;
		}
	}
}
