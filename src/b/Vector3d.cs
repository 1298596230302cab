using ProtoBuf;

namespace b
{
	// 3-vector of the collision core.
	[ProtoContract]
	public struct Vector3d
	{
		[ProtoMember(1)]
		public float lN;
		[ProtoMember(2)]
		public float ln;
		[ProtoMember(3)]
		public float lO;

		public Vector3d(float x, float y, float z)
		{
			lN = x;
			ln = y;
			lO = z;
		}

		// cross product
		public static Vector3d c(Vector3d a, Vector3d b)
		{
			return new Vector3d(a.ln * b.lO - a.lO * b.ln, a.lO * b.lN - a.lN * b.lO, a.lN * b.ln - a.ln * b.lN);
		}

		internal static float Dot(Vector3d a, Vector3d b)
		{
			return a.lN * b.lN + a.ln * b.ln + a.lO * b.lO;
		}

		internal Vector3d Normalized()
		{
			float length = System.MathF.Sqrt(Dot(this, this));
			return length > 0f ? this * (1f / length) : this;
		}

		public static Vector3d operator +(Vector3d a, Vector3d b)
		{
			return new Vector3d(a.lN + b.lN, a.ln + b.ln, a.lO + b.lO);
		}

		public static Vector3d operator -(Vector3d a, Vector3d b)
		{
			return new Vector3d(a.lN - b.lN, a.ln - b.ln, a.lO - b.lO);
		}

		public static Vector3d operator *(Vector3d v, float f)
		{
			return new Vector3d(v.lN * f, v.ln * f, v.lO * f);
		}
	}
}
