using System;

namespace App.Ipc
{
	// 3x3 rotation matrix (row-major); its columns are the rotated x, y and z axes.
	public class Basis3
	{
		private readonly float[] m = new float[9];

		// from the three axes (the columns); orthonormalize re-squares them onto z and writes them back
		public Basis3(ref Vector3F x, ref Vector3F y, ref Vector3F z, bool orthonormalize)
		{
			if (orthonormalize)
			{
				z.Normalize();
				x = Vector3F.Cross(y, z);
				x.Normalize();
				y = Vector3F.Cross(z, x);
			}
			// Each axis fills a column: row r holds x[r], y[r], z[r].
			for (int row = 0; row < 3; row++)
			{
				m[row * 3] = Component(x, row);
				m[row * 3 + 1] = Component(y, row);
				m[row * 3 + 2] = Component(z, row);
			}
		}

		public Basis3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
		{
			m[0] = m00; m[1] = m01; m[2] = m02;
			m[3] = m10; m[4] = m11; m[5] = m12;
			m[6] = m20; m[7] = m21; m[8] = m22;
		}

		// the rotation of a unit quaternion
		public static Basis3 FromQuaternion(Quaternion2 q)
		{
			// Assumes a unit quaternion; q = (0,0,0,1) gives the identity matrix.
			float x = q.X, y = q.Y, z = q.Z, w = q.W;
			return new Basis3(
				1f - 2f * (y * y + z * z), 2f * (x * y - z * w), 2f * (x * z + y * w),
				2f * (x * y + z * w), 1f - 2f * (x * x + z * z), 2f * (y * z - x * w),
				2f * (x * z - y * w), 2f * (y * z + x * w), 1f - 2f * (x * x + y * y));
		}

		// the rotation by angle (radians) about a unit axis
		public static Basis3 FromAxisAngle(Vector3F axis, float angle)
		{
			// angle 0 gives c = 1, s = 0, t = 0, which is the identity.
			float c = MathF.Cos(angle), s = MathF.Sin(angle), t = 1f - c;
			float x = axis.X, y = axis.Y, z = axis.Z;
			return new Basis3(
				t * x * x + c, t * x * y - s * z, t * x * z + s * y,
				t * x * y + s * z, t * y * y + c, t * y * z - s * x,
				t * x * z - s * y, t * y * z + s * x, t * z * z + c);
		}

		internal float Get(int row, int column)
		{
			return m[row * 3 + column];
		}

		// row i
		public Vector3F GetRow(int i)
		{
			return new Vector3F(m[i * 3], m[i * 3 + 1], m[i * 3 + 2]);
		}

		// column i: the rotated axis i
		public Vector3F GetColumn(int i)
		{
			return new Vector3F(m[i], m[i + 3], m[i + 6]);
		}

		private static float Component(Vector3F v, int i)
		{
			return i == 0 ? v.X : (i == 1 ? v.Y : v.Z);
		}

		public static Basis3 operator *(Basis3 l, Basis3 r)
		{
			float[] p = new float[9];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					// Entry (i,j) is row i of l dot column j of r. Applied to a vector, the
					// product rotates by r first, then by l.
					p[i * 3 + j] = l.m[i * 3] * r.m[j] + l.m[i * 3 + 1] * r.m[3 + j] + l.m[i * 3 + 2] * r.m[6 + j];
				}
			}
			return new Basis3(p[0], p[1], p[2], p[3], p[4], p[5], p[6], p[7], p[8]);
		}
	}
}
