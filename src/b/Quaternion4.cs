/*
 * Holds an orientation quaternion with vector part X, Y, Z and scalar W. AxisAngle builds a
 * rotation, * composes two rotations so that the right operand acts first, Normalized returns the
 * rotation to unit length, and Rotate applies the rotation to a vector.
 */
namespace b
{
	// Orientation quaternion of the collision core: x, y, z, w, and the identity.
	public struct Quaternion4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quaternion4 Identity = new Quaternion4(0f, 0f, 0f, 1f);

		private Quaternion4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static Quaternion4 FromVector(Vector4d v)
		{
			return new Quaternion4(v.X, v.Y, v.Z, v.W);
		}

		internal static Quaternion4 AxisAngle(Vector3d axis, float angle)
		{
			// Uses the half angle: a turn of pi gives w = cos(pi/2) = 0.
			Vector3d n = axis.Normalized() * System.MathF.Sin(angle * 0.5f);
			return new Quaternion4(n.X, n.Y, n.Z, System.MathF.Cos(angle * 0.5f));
		}

		internal Quaternion4 Conjugate()
		{
			return new Quaternion4(-X, -Y, -Z, W);
		}

		internal Quaternion4 Normalized()
		{
			float length = System.MathF.Sqrt(X * X + Y * Y + Z * Z + W * W);
			// A zero quaternion falls back to Identity instead of dividing by zero.
			return length > 0f ? new Quaternion4(X / length, Y / length, Z / length, W / length) : Identity;
		}

		internal Vector3d Rotate(Vector3d v)
		{
			Vector3d u = new Vector3d(X, Y, Z);
			Vector3d t = Vector3d.Cross(u, v) * 2f;
			// Computes v + w·t + u×t with t = 2(u×v). This equals q v q* only for a unit
			// quaternion.
			return v + t * W + Vector3d.Cross(u, t);
		}

		public static Quaternion4 operator *(Quaternion4 a, Quaternion4 b)
		{
			// This is the Hamilton product.
			return new Quaternion4(
				a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
				a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
				a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
				a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
		}
	}
}
