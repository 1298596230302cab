using B;

namespace b
{
	// A body of the physics space: geometry, place, motion, mass, material and its flags.
	public class ShapeBody
	{
		// which of the space's damping applies: none, linear and angular, linear only
		public enum DampingMode
		{
			/// <summary>
			/// Default of the field, so a body is not damped until SetDamping is called.
			/// </summary>
			None,
			LinearAndAngular,
			LinearOnly
		}

		internal readonly ShapeGeometry Geometry;
		/// <summary>
		/// These fields are read and advanced by PhysicsSpace.Step.
		/// </summary>
		internal bool Immovable;
		internal bool Enabled = true;
		internal bool Sleeping;
		internal DampingMode Damping;
		internal Vector3d Position;
		internal Quaternion4 Orientation = Quaternion4.Identity;
		internal Vector3d Velocity;
		internal Vector3d AngularVelocity;
		internal Vector3d Force;
		internal Vector3d Torque;
		/// <summary>
		/// Mass and inertia default to 1 so that Step's divisions stay finite. A zero set later
		/// divides by zero.
		/// </summary>
		internal float Mass = 1f;
		internal Vector3d Inertia = new Vector3d(1f, 1f, 1f);
		private readonly Material material = new Material();

		public ShapeBody(ShapeGeometry geometry)
		{
			Geometry = geometry;
		}

		public void SetImmovable(bool immovable) { Immovable = immovable; }
		public void SetDamping(DampingMode damping) { Damping = damping; }
		public Material GetMaterial() { return material; }
		/// <summary>
		/// SetAwake and SetSleeping are the two sides of the one Sleeping flag.
		/// </summary>
		public void SetAwake(bool awake) { Sleeping = !awake; }
		public void SetSleeping(bool sleeping) { Sleeping = sleeping; }
		public bool IsAwake() { return !Sleeping; }
		public void SetEnabled(bool enabled) { Enabled = enabled; }
		/// <summary>
		/// Force and torque accumulate until the next Step on this body clears them.
		/// </summary>
		public void AddForce(Vector3d force) { Force += force; }
		public void AddTorque(Vector3d torque) { Torque += torque; }
		public Vector3d GetPosition() { return Position; }
		public void SetPosition(Vector3d position) { Position = position; }
		public Vector3d GetVelocity() { return Velocity; }
		public void SetVelocity(Vector3d velocity) { Velocity = velocity; }
		public Vector3d GetAngularVelocity() { return AngularVelocity; }
		public void SetAngularVelocity(Vector3d angularVelocity) { AngularVelocity = angularVelocity; }
		public Quaternion4 GetOrientation() { return Orientation; }
		public void SetOrientation(Quaternion4 orientation) { Orientation = orientation; }
		public void SetMass(float mass) { Mass = mass; }
		public void SetInertia(Vector3d inertia) { Inertia = inertia; }

		// turns the body by angle (radians) about the axis held in the quaternion's x, y, z; in its own frame if local
		public void Rotate(Quaternion4 axis, float angle, bool local)
		{
			// Only x, y and z of axis are read; W is ignored.
			Quaternion4 turn = Quaternion4.AxisAngle(new Vector3d(axis.X, axis.Y, axis.Z), angle);
			// Multiplying on the right turns about the body's own axes; multiplying on the left
			// turns about world axes.
			Orientation = (local ? Orientation * turn : turn * Orientation).Normalized();
		}

		// surface values of a body
		public class Material
		{
			internal float StaticFriction;
			internal float DynamicFriction;
			internal float Restitution;

			public void SetStaticFriction(float friction) { StaticFriction = friction; }
			public void SetDynamicFriction(float friction) { DynamicFriction = friction; }
			public void SetRestitution(float restitution) { Restitution = restitution; }
		}
	}
}
