using B;

namespace b
{
	// A body of the physics space: geometry, place, motion, mass, material and its flags.
	public class ShapeBody
	{
		// which of the space's damping applies: none, linear and angular, linear only
		public enum bD
		{
			kW,
			kw,
			kX
		}

		internal readonly Bn Geometry;
		internal bool Immovable;
		internal bool Enabled = true;
		internal bool Sleeping;
		internal bD Damping;
		internal Vector3d Position;
		internal Quaternion4 Orientation = Quaternion4.LV;
		internal Vector3d Velocity;
		internal Vector3d AngularVelocity;
		internal Vector3d Force;
		internal Vector3d Torque;
		internal float Mass = 1f;
		internal Vector3d Inertia = new Vector3d(1f, 1f, 1f);
		private readonly Material material = new Material();

		public ShapeBody(Bn geometry)
		{
			Geometry = geometry;
		}

		public void B(bool immovable) { Immovable = immovable; }
		public void A(bD damping) { Damping = damping; }
		public Material e() { return material; }
		public void a(bool awake) { Sleeping = !awake; }
		public void b(bool sleeping) { Sleeping = sleeping; }
		public bool b() { return !Sleeping; }
		public void c(bool enabled) { Enabled = enabled; }
		public void a(Vector3d force) { Force += force; }
		public void B(Vector3d torque) { Torque += torque; }
		public Vector3d H() { return Position; }
		public void c(Vector3d position) { Position = position; }
		public Vector3d G() { return Velocity; }
		public void C(Vector3d velocity) { Velocity = velocity; }
		public Vector3d g() { return AngularVelocity; }
		public void D(Vector3d angularVelocity) { AngularVelocity = angularVelocity; }
		public Quaternion4 h() { return Orientation; }
		public void A(Quaternion4 orientation) { Orientation = orientation; }
		public void A(float mass) { Mass = mass; }
		public void b(Vector3d inertia) { Inertia = inertia; }

		// turns the body by angle (radians) about the axis held in the quaternion's x, y, z; in its own frame if local
		public void A(Quaternion4 axis, float angle, bool local)
		{
			Quaternion4 turn = Quaternion4.AxisAngle(new Vector3d(axis.LQ, axis.LS, axis.LU), angle);
			Orientation = (local ? Orientation * turn : turn * Orientation).Normalized();
		}

		// surface values of a body
		public class Material
		{
			internal float StaticFriction;
			internal float DynamicFriction;
			internal float Restitution;

			public void a(float friction) { StaticFriction = friction; }
			public void B(float friction) { DynamicFriction = friction; }
			public void A(float restitution) { Restitution = restitution; }
		}
	}
}
