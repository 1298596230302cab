/*
 * Holds a rotation as x, y, z, w for the simulation, converting to and from Unity's quaternion,
 * building one from a Basis3 rotation matrix and blending two by spherical interpolation.
 */
using System;

namespace App.Ipc
{
	// Rotation quaternion of the simulation (x, y, z, w).
	public struct Quaternion2
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion2(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Quaternion2(UnityEngine.Quaternion q) : this(q.x, q.y, q.z, q.w)
		{
		}

		// the rotation that turns the unit axes into the basis' axes (its columns)
		public static Quaternion2 FromBasis(Basis3 basis)
		{
			float m00 = basis.Get(0, 0), m11 = basis.Get(1, 1), m22 = basis.Get(2, 2);
			float trace = m00 + m11 + m22;
			// With a positive trace, w is the largest component and s equals 4w; for the identity,
			// trace 3 gives s 4, w 1 and x, y, z 0.
			if (trace > 0f)
			{
				float s = MathF.Sqrt(trace + 1f) * 2f;
				return new Quaternion2((basis.Get(2, 1) - basis.Get(1, 2)) / s, (basis.Get(0, 2) - basis.Get(2, 0)) / s, (basis.Get(1, 0) - basis.Get(0, 1)) / s, 0.25f * s);
			}
			// Otherwise the branch takes the largest diagonal element, so the square root stays
			// well above zero before dividing by s.
			if (m00 > m11 && m00 > m22)
			{
				float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
				return new Quaternion2(0.25f * s, (basis.Get(0, 1) + basis.Get(1, 0)) / s, (basis.Get(0, 2) + basis.Get(2, 0)) / s, (basis.Get(2, 1) - basis.Get(1, 2)) / s);
			}
			if (m11 > m22)
			{
				float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
				return new Quaternion2((basis.Get(0, 1) + basis.Get(1, 0)) / s, 0.25f * s, (basis.Get(1, 2) + basis.Get(2, 1)) / s, (basis.Get(0, 2) - basis.Get(2, 0)) / s);
			}
			float t = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
			return new Quaternion2((basis.Get(0, 2) + basis.Get(2, 0)) / t, (basis.Get(1, 2) + basis.Get(2, 1)) / t, 0.25f * t, (basis.Get(1, 0) - basis.Get(0, 1)) / t);
		}

		// spherical interpolation from a to b, the short way round
		public static Quaternion2 Slerp(Quaternion2 a, Quaternion2 b, float t)
		{
			float dot = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
			// q and -q give the same rotation; flipping b keeps the blend on the shorter arc.
			if (dot < 0f)
			{
				dot = -dot;
				b = new Quaternion2(-b.X, -b.Y, -b.Z, -b.W);
			}
			float wa = 1f - t, wb = t;
			// Near-equal rotations use the linear weights 1 - t and t, as sin(angle) would be
			// close to zero.
			if (dot < 0.9995f)
			{
				float angle = MathF.Acos(dot);
				float sin = MathF.Sin(angle);
				wa = MathF.Sin(wa * angle) / sin;
				wb = MathF.Sin(wb * angle) / sin;
			}
			return new Quaternion2(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb);
		}

		public UnityEngine.Quaternion ToQuaternion()
		{
			return new UnityEngine.Quaternion(X, Y, Z, W);
		}
	}
}
