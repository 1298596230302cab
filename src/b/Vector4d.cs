namespace b
{
	// 4-vector of the collision core (a quaternion's x, y, z, w).
	public struct Vector4d
	{
		public float lj;
		public float lK;
		public float lk;
		public float lL;

		public Vector4d(float x, float y, float z, float w)
		{
			lj = x;
			lK = y;
			lk = z;
			lL = w;
		}

		public static Vector4d A(Quaternion4 q)
		{
			return new Vector4d(q.LQ, q.LS, q.LU, q.LW);
		}
	}
}
