using System.Collections.Generic;
using App.Ipc;
using b;

namespace Dynamics
{
	// Base of the physics world: the fixed-step clock, the bodies, the shape factory and segment queries.
	public abstract class PhysicsWorld
	{
		public float TimeStep = 1f / 30f;
		public int StepCount;
		public ShapeFactoryBase Factory;
		protected uint LayerMask = uint.MaxValue;
		protected RayFilter HitFilter;
		private readonly List<RigidBody> bodies = new List<RigidBody>();

		public float GetSimulatedTime()
		{
			// Derived from the step count rather than accumulated. Example: 90 steps at 1/30 is 3
			// seconds. Changing TimeStep rescales all time already simulated.
			return StepCount * TimeStep;
		}

		// the clock back to the start
		public void Clear()
		{
			StepCount = 0;
		}

		public virtual void AddBody(RigidBody body)
		{
			bodies.Add(body);
		}

		public virtual void RemoveBody(RigidBody body)
		{
			bodies.Remove(body);
		}

		public abstract RigidBody CreateBody(Shape shape, bool enabled);

		// start up
		public virtual bool Initialize()
		{
			return true;
		}

		// shut down
		public virtual bool Shutdown()
		{
			// Clears the list directly, so a RemoveBody override is not called for these bodies.
			bodies.Clear();
			return true;
		}

		// takes every body out of the world
		public virtual bool Reset()
		{
			// Iterates a copy because RemoveBody removes from the list, and changing a list during
			// foreach throws.
			foreach (RigidBody body in new List<RigidBody>(bodies))
			{
				RemoveBody(body);
			}
			return true;
		}

		// one step of the clock
		public virtual void Step()
		{
			StepCount++;
		}

		// before a step: the bodies take the states set on them
		protected virtual void CommitBodies()
		{
			foreach (RigidBody body in bodies)
			{
				body.Commit();
			}
		}

		// after a step: the bodies' states take their new places
		protected virtual void SyncBodies()
		{
			foreach (RigidBody body in bodies)
			{
				body.Sync();
			}
		}

		// nearest hit on the segment from..to
		public bool CastRay(out CollisionResult result, Vector3F from, Vector3F to)
		{
			// All layers and no filter.
			return CastRay(out result, from, to, uint.MaxValue, null);
		}

		public abstract bool CastRay(out CollisionResult result, Vector3F from, Vector3F to, uint layerMask, RayFilter filter);

		// whether a hit counts: sleeping bodies are passed over, then the query's filter decides
		protected virtual bool AcceptsHit(RigidBody body, Vector3F normal, float fraction)
		{
			// Uses the HitFilter field. A sleeping body is rejected before the filter is ever
			// called.
			return !body.GetSleeping() && (HitFilter == null || HitFilter(body, normal, fraction));
		}
	}
}
