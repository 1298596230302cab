using System;
using System.Collections.Generic;
using b;

namespace B
{
	// Collision system: the bodies segment queries look at. IncludeDisabledBodies: disabled bodies are hit too.
	public abstract class BC
	{
		protected readonly List<ShapeBody> Bodies = new List<ShapeBody>();
		protected float Tolerance;
		public bool IE = true;

		public void a(ShapeBody body) { Bodies.Add(body); }
		public void A(ShapeBody body) { Bodies.Remove(body); }

		// tolerance by which looked-up areas are widened
		public void b(float tolerance) { Tolerance = tolerance; }

		// nearest hit of the segment origin + f * direction the filter accepts: body, normal and f
		public abstract bool A(Vector3d origin, Vector3d direction, Func<ShapeBody, Vector3d, float, bool> filter, out ShapeBody body, out Vector3d normal, out float fraction);
	}
}
