using System;
using System.Collections.Generic;
using App.Ipc;
using ProtoBuf;

namespace App.Skiing
{
	// The track's centre line as a polyline of points (what is serialised); distances are metres along it,
	// parameters t run from 0 at the start to 1 at the end.
	[ProtoContract]
	public class SplineTrack
	{
		/// <summary>
		/// The length pass below takes Samples + 1 points (t = 0 to 1 inclusive), so 4096 pieces.
		/// </summary>
		private const int Samples = 4096;
		[ProtoMember(1)]
		private List<Vector3F> points = new List<Vector3F>();
		/// <summary>
		/// Not serialised: after deserialising it is null and Distances() rebuilds it from points
		/// on first use.
		/// </summary>
		private float[] distances;

		/// <summary>
		/// Used when deserialising; points then comes from the stream.
		/// </summary>
		private SplineTrack()
		{
		}

		// the controller's spline sampled every spacing metres (evenly) or at even spline times; closed adds the start at the end
		public SplineTrack(DSplineController controller, float spacing, bool closed, bool evenly)
		{
			List<Vector3F> dense = new List<Vector3F>();
			float length = 0f;
			for (int i = 0; i <= Samples; i++)
			{
				dense.Add(controller.SplineInterp.Interp((float)i / Samples));
				if (i > 0)
				{
					length += (dense[i] - dense[i - 1]).Magnitude();
				}
			}
			// At least 1, so the spline-time branch never divides by zero and always yields two or
			// more points. Example: length 10.4 m at spacing 1 gives count 11 and 12 points.
			int count = Math.Max(1, (int)MathF.Ceiling(length / spacing));
			if (!evenly)
			{
				for (int i = 0; i <= count; i++)
				{
					points.Add(controller.SplineInterp.Interp((float)i / count));
				}
			}
			else
			{
				float walked = 0f, next = 0f;
				for (int i = 0; i < Samples; i++)
				{
					float step = (dense[i + 1] - dense[i]).Magnitude();
					// The step > 0 guard skips coincident samples, which would divide by zero.
					// Because next starts at 0, the first point is dense[0].
					while (step > 0f && next <= walked + step)
					{
						points.Add(Vector3F.Lerp(dense[i], dense[i + 1], (next - walked) / step));
						next += spacing;
					}
					walked += step;
				}
				// The end is appended unless the last even point already lies within 1 mm of it,
				// so the final piece may be shorter than spacing.
				if ((points[points.Count - 1] - dense[Samples]).Magnitude() > 0.001f)
				{
					points.Add(dense[Samples]);
				}
			}
			if (closed)
			{
				// Repeating the first point makes the last piece run back to the start. Distances
				// then count that closing piece too.
				points.Add(points[0]);
			}
		}

		private float[] Distances()
		{
			if (distances == null)
			{
				distances = new float[points.Count];
				for (int i = 1; i < points.Count; i++)
				{
					distances[i] = distances[i - 1] + (points[i] - points[i - 1]).Magnitude();
				}
			}
			return distances;
		}

		// length
		public float GetLength()
		{
			float[] d = Distances();
			return d[d.Length - 1];
		}

		// parameter of a distance
		public float GetParameterAt(float distance)
		{
			float length = GetLength();
			// A zero-length line maps every distance to 0. Otherwise the result is clamped to
			// 0..1.
			return length > 0f ? MathUtil.Clamp(0f, distance / length, 1f) : 0f;
		}

		// point at a distance
		public Vector3F GetPointAt(float distance)
		{
			float[] d = Distances();
			int i = Segment(distance);
			float span = d[i + 1] - d[i];
			// A zero-length piece returns its start point instead of dividing by zero.
			return Vector3F.Lerp(points[i], points[i + 1], span > 0f ? MathUtil.Clamp(0f, (distance - d[i]) / span, 1f) : 0f);
		}

		// point at a parameter
		public Vector3F GetPointAtParameter(float t)
		{
			return GetPointAt(t * GetLength());
		}

		// unit direction of the line at a parameter
		public void GetTangent(out Vector3F tangent, float t)
		{
			int i = Segment(t * GetLength());
			tangent = points[i + 1] - points[i];
			tangent.Normalize();
		}

		// distance of the line's point nearest to p
		public float GetNearestDistance(Vector3F p)
		{
			return GetNearestDistance(p, true);
		}

		public float GetNearestDistance(Vector3F p, bool inSpace)
		{
			return GetNearestDistance(p, 0f, GetLength(), inSpace);
		}

		// distance of the line's point nearest to p between the distances from and to; in the x-z plane unless inSpace
		public float GetNearestDistance(Vector3F p, float from, float to, bool inSpace)
		{
			float[] d = Distances();
			float best = float.MaxValue, result = from;
			for (int i = Segment(from); i <= Segment(to); i++)
			{
				Vector3F start = points[i], direction = points[i + 1] - points[i], offset = p - start;
				if (!inSpace)
				{
					direction.Y = 0f;
					offset.Y = 0f;
				}
				float squared = direction.SqrMagnitude();
				float f = squared > 0f ? MathUtil.Clamp(0f, Vector3F.Dot(offset, direction) / squared, 1f) : 0f;
				float along = MathUtil.Clamp(from, d[i] + f * (d[i + 1] - d[i]), to);
				// The point is rebuilt from along, not from f, because along was clamped to
				// from..to and may differ from the projection.
				Vector3F near = Vector3F.Lerp(points[i], points[i + 1], d[i + 1] > d[i] ? (along - d[i]) / (d[i + 1] - d[i]) : 0f) - p;
				if (!inSpace)
				{
					near.Y = 0f;
				}
				if (near.SqrMagnitude() < best)
				{
					best = near.SqrMagnitude();
					result = along;
				}
			}
			return result;
		}

		// index of the piece holding a distance
		private int Segment(float distance)
		{
			float[] d = Distances();
			int i = Array.BinarySearch(d, distance);
			if (i < 0)
			{
				// On a miss BinarySearch returns the complement of the first larger index.
				// Example: d = {0, 1, 2} and distance 1.5 give ~i = 2, so the piece is 1.
				i = ~i - 1;
			}
			// Clamped so that i + 1 is always a valid point index. This needs at least two points.
			return Math.Max(0, Math.Min(points.Count - 2, i));
		}
	}
}
