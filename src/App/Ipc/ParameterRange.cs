namespace App.Ipc
{
	// 2-D float vector (x, z of the track plane, spline ease in/out).
	public struct ParameterRange
	{
		private float x;
		private float y;

		public ParameterRange(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float Get(int i)
		{
			// Any index other than 0 reads y; Set likewise writes y.
			return i == 0 ? x : y;
		}

		public void Set(int i, float value)
		{
			if (i == 0)
			{
				x = value;
			}
			else
			{
				y = value;
			}
		}

		public static float Dot(ParameterRange p, ParameterRange q)
		{
			return p.x * q.x + p.y * q.y;
		}
	}
}
