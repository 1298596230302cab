namespace b
{
	// Orientation quaternion of the collision core: x, y, z, w, and the identity.
	public struct Quaternion4
	{
		public float LQ;
		public float LS;
		public float LU;
		public float LW;

		public static readonly Quaternion4 LV = new Quaternion4(0f, 0f, 0f, 1f);

		private Quaternion4(float x, float y, float z, float w)
		{
			LQ = x;
			LS = y;
			LU = z;
			LW = w;
		}

		public static Quaternion4 A(Vector4d v)
		{
			return new Quaternion4(v.lj, v.lK, v.lk, v.lL);
		}

		internal static Quaternion4 AxisAngle(Vector3d axis, float angle)
		{
			Vector3d n = axis.Normalized() * System.MathF.Sin(angle * 0.5f);
			return new Quaternion4(n.lN, n.ln, n.lO, System.MathF.Cos(angle * 0.5f));
		}

		internal Quaternion4 Conjugate()
		{
			return new Quaternion4(-LQ, -LS, -LU, LW);
		}

		internal Quaternion4 Normalized()
		{
			float length = System.MathF.Sqrt(LQ * LQ + LS * LS + LU * LU + LW * LW);
			return length > 0f ? new Quaternion4(LQ / length, LS / length, LU / length, LW / length) : LV;
		}

		internal Vector3d Rotate(Vector3d v)
		{
			Vector3d u = new Vector3d(LQ, LS, LU);
			Vector3d t = Vector3d.c(u, v) * 2f;
			return v + t * LW + Vector3d.c(u, t);
		}

		public static Quaternion4 operator *(Quaternion4 a, Quaternion4 b)
		{
			return new Quaternion4(
				a.LW * b.LQ + a.LQ * b.LW + a.LS * b.LU - a.LU * b.LS,
				a.LW * b.LS - a.LQ * b.LU + a.LS * b.LW + a.LU * b.LQ,
				a.LW * b.LU + a.LQ * b.LS - a.LS * b.LQ + a.LU * b.LW,
				a.LW * b.LW - a.LQ * b.LQ - a.LS * b.LS - a.LU * b.LU);
		}
	}
}
