/*
 * A protobuf-serialized three-float vector with the cross, dot, add, subtract and scale operations
 * used by the physics step and the quaternions.
 */
using ProtoBuf;

namespace b
{
	// 3-vector of the collision core.
	[ProtoContract]
	public struct Vector3d
	{
		/// <summary>
		/// The field numbers 1 to 3 fix the wire format, so renumbering them stops old data from
		/// reading correctly.
		/// </summary>
		[ProtoMember(1)]
		public float X;
		[ProtoMember(2)]
		public float Y;
		[ProtoMember(3)]
		public float Z;

		public Vector3d(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		// cross product
		public static Vector3d Cross(Vector3d a, Vector3d b)
		{
			return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		internal static float Dot(Vector3d a, Vector3d b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		internal Vector3d Normalized()
		{
			float length = System.MathF.Sqrt(Dot(this, this));
			// A zero vector is returned unchanged instead of being divided by zero length.
			return length > 0f ? this * (1f / length) : this;
		}

		public static Vector3d operator +(Vector3d a, Vector3d b)
		{
			return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3d operator -(Vector3d a, Vector3d b)
		{
			return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3d operator *(Vector3d v, float f)
		{
			return new Vector3d(v.X * f, v.Y * f, v.Z * f);
		}
	}
}
