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
		public ShapeFactoryBase aDq;
		protected uint aDs = uint.MaxValue;
		protected ff aDT;
		private readonly List<RigidBody> bodies = new List<RigidBody>();

		public float aDr { get { return TimeStep; } }
		public int aDR { get { return StepCount; } }

		public float GetSimulatedTime()
		{
			return StepCount * TimeStep;
		}

		public float b()
		{
			return GetSimulatedTime();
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

		public void A(RigidBody body)
		{
			AddBody(body);
		}

		public virtual void RemoveBody(RigidBody body)
		{
			bodies.Remove(body);
		}

		public abstract RigidBody A(Shape shape, bool enabled);

		// start up
		public virtual bool a()
		{
			return true;
		}

		// shut down
		public virtual bool A()
		{
			bodies.Clear();
			return true;
		}

		// takes every body out of the world
		public virtual bool Reset()
		{
			foreach (RigidBody body in new List<RigidBody>(bodies))
			{
				RemoveBody(body);
			}
			return true;
		}

		// one step of the clock
		public virtual void B()
		{
			StepCount++;
		}

		// before a step: the bodies take the states set on them
		protected virtual void c()
		{
			foreach (RigidBody body in bodies)
			{
				body.Commit();
			}
		}

		// after a step: the bodies' states take their new places
		protected virtual void C()
		{
			foreach (RigidBody body in bodies)
			{
				body.Sync();
			}
		}

		// nearest hit on the segment from..to
		public bool A(out CollisionResult result, Vector3F from, Vector3F to)
		{
			return A(out result, from, to, uint.MaxValue, null);
		}

		public abstract bool A(out CollisionResult result, Vector3F from, Vector3F to, uint layerMask, ff filter);

		// whether a hit counts: sleeping bodies are passed over, then the query's filter decides
		protected virtual bool A(RigidBody body, Vector3F normal, float fraction)
		{
			return !body.GetSleeping() && (aDT == null || aDT(body, normal, fraction));
		}
	}
}
