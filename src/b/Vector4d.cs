namespace b
{
	// 4-vector of the collision core (a quaternion's x, y, z, w).
	public struct Vector4d
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4d(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Copies the components in the same order, with W last.
		/// </summary>
		public static Vector4d FromQuaternion(Quaternion4 q)
		{
			return new Vector4d(q.X, q.Y, q.Z, q.W);
		}
	}
}
