using System;

namespace App.Ipc
{
	// Float maths of the simulation.
	public static class MathUtil
	{
		public static float Abs(float x) { return MathF.Abs(x); }
		public static float A(float x) { return Abs(x); }
		public static float d(float x) { return Abs(x); }
		public static int Sign(float x) { return Math.Sign(x); }
		public static float A(float min, float x, float max) { return x < min ? min : (x > max ? max : x); }
		public static float A(float y, float x) { return MathF.Atan2(y, x); }
		public static float a(float x) { return MathF.Acos(x); }
		public static float a(float x, float y) { return x % y; }
		public static float b(float x) { return MathF.Atan(x); }
		public static float b(float a, float x) { return MathF.Max(a, x); }
		public static float C(float a, float x) { return MathF.Min(a, x); }
		public static float c(float x) { return MathF.Cos(x); }
		public static float c(float x, float p) { return MathF.Pow(x, p); }
		public static float g(float x) { return MathF.Sin(x); }
		public static float h(float x) { return MathF.Tan(x); }
		public static float D(float x) { return MathF.Exp(x); }
		public static float E(float x) { return MathF.Floor(x); }
		public static float H(float x) { return MathF.Sqrt(x); }
		public static float e(float x) { return 1f / MathF.Sqrt(x); }

		// true when x and y lie on different sides of zero
		public static bool B(float x, float y) { return x * y < 0f; }
	}
}
