/*
 * Integrates bodies with semi-implicit Euler. Step turns each body's accumulated force and torque
 * into velocity and angular velocity, damps them by the body's mode, then moves position and
 * orientation and clears force and torque. AddBody and RemoveBody update this list and the
 * collision system together, so bodies should go through them to keep both matched. Immovable,
 * disabled or sleeping bodies are skipped and keep their force and torque. wakeAll wakes every
 * body before that check.
 */
using System.Collections.Generic;
using B;

namespace b
{
	// The space the bodies move in: steps the movable ones and keeps the collision system's body list.
	public class PhysicsSpace
	{
		private readonly CollisionSystem collision;
		private readonly List<ShapeBody> bodies = new List<ShapeBody>();
		private float angularDamping;
		private float linearDamping;

		public PhysicsSpace(CollisionSystem collision)
		{
			this.collision = collision;
		}

		public CollisionSystem GetCollisionSystem() { return collision; }

		public void AddBody(ShapeBody body)
		{
			bodies.Add(body);
			collision.AddBody(body);
		}

		public void RemoveBody(ShapeBody body)
		{
			bodies.Remove(body);
			collision.RemoveBody(body);
		}

		public void SetDamping(float angular, float linear)
		{
			angularDamping = angular;
			linearDamping = linear;
		}

		// one step of dt seconds: forces into velocities, damping, velocities into place and orientation
		public void Step(float dt, bool wakeAll)
		{
			foreach (ShapeBody body in bodies)
			{
				if (wakeAll)
				{
					body.Sleeping = false;
				}
				if (body.Immovable || !body.Enabled || body.Sleeping)
				{
					continue;
				}
				// Example: force 10 on mass 2 with dt 0.1 adds 0.5 to velocity.
				body.Velocity += body.Force * (dt / body.Mass);
				// Torque is divided per axis by the diagonal inertia, in the same frame as the
				// torque.
				body.AngularVelocity += new Vector3d(body.Torque.X / body.Inertia.X, body.Torque.Y / body.Inertia.Y, body.Torque.Z / body.Inertia.Z) * dt;
				if (body.Damping != ShapeBody.DampingMode.None)
				{
					// The factor is clamped at zero: damping 2 with dt 0.1 gives 0.8, and with dt
					// 1 it gives 0 instead of reversing. Both damped modes get linear damping.
					body.Velocity = body.Velocity * System.MathF.Max(0f, 1f - linearDamping * dt);
				}
				if (body.Damping == ShapeBody.DampingMode.LinearAndAngular)
				{
					body.AngularVelocity = body.AngularVelocity * System.MathF.Max(0f, 1f - angularDamping * dt);
				}
				// Uses the velocity just updated.
				body.Position += body.Velocity * dt;
				float spin = System.MathF.Sqrt(Vector3d.Dot(body.AngularVelocity, body.AngularVelocity));
				if (spin > 0f)
				{
					// Rotates by spin*dt about the angular velocity's axis, multiplied on the
					// left, in the world frame.
					body.Orientation = (Quaternion4.AxisAngle(body.AngularVelocity, spin * dt) * body.Orientation).Normalized();
				}
				body.Force = new Vector3d(0f, 0f, 0f);
				body.Torque = new Vector3d(0f, 0f, 0f);
			}
		}
	}
}
