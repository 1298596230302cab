using System;
using System.Collections.Generic;
using b;

namespace B
{
	// Collision system: the bodies segment queries look at. IncludeDisabledBodies: disabled bodies are hit too.
	public abstract class CollisionSystem
	{
		/// <summary>
		/// Bodies are tested in the order they were added; RemoveBody drops the first equal entry
		/// only.
		/// </summary>
		protected readonly List<ShapeBody> Bodies = new List<ShapeBody>();
		/// <summary>
		/// 0 until SetTolerance; it is passed to each geometry as its margin.
		/// </summary>
		protected float Tolerance;
		public bool IncludeDisabledBodies = true;

		public void AddBody(ShapeBody body) { Bodies.Add(body); }
		public void RemoveBody(ShapeBody body) { Bodies.Remove(body); }

		// tolerance by which looked-up areas are widened
		public void SetTolerance(float tolerance) { Tolerance = tolerance; }

		// nearest hit of the segment origin + f * direction the filter accepts: body, normal and f
		public abstract bool SegmentIntersect(Vector3d origin, Vector3d direction, Func<ShapeBody, Vector3d, float, bool> filter, out ShapeBody body, out Vector3d normal, out float fraction);
	}
}
