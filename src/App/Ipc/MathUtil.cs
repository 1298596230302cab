/*
 * Gives the simulation one place for its float maths, each method a direct pass to MathF or Math,
 * plus a sign test of two values.
 */
using System;

namespace App.Ipc
{
	// Float maths of the simulation.
	public static class MathUtil
	{
		public static float Abs(float x) { return MathF.Abs(x); }
		/// <summary>
		/// Math.Sign throws ArithmeticException for NaN; zero gives 0.
		/// </summary>
		public static int Sign(float x) { return Math.Sign(x); }
		/// <summary>
		/// Argument order is min, value, max; Clamp(0, 5, 3) gives 3.
		/// </summary>
		public static float Clamp(float min, float x, float max) { return x < min ? min : (x > max ? max : x); }
		public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
		public static float Acos(float x) { return MathF.Acos(x); }
		/// <summary>
		/// The C# remainder keeps the dividend's sign: Mod(-5, 3) is -2, not 1.
		/// </summary>
		public static float Mod(float x, float y) { return x % y; }
		public static float Atan(float x) { return MathF.Atan(x); }
		public static float Max(float a, float x) { return MathF.Max(a, x); }
		public static float Min(float a, float x) { return MathF.Min(a, x); }
		public static float Cos(float x) { return MathF.Cos(x); }
		public static float Pow(float x, float p) { return MathF.Pow(x, p); }
		public static float Sin(float x) { return MathF.Sin(x); }
		public static float Tan(float x) { return MathF.Tan(x); }
		public static float Exp(float x) { return MathF.Exp(x); }
		public static float Floor(float x) { return MathF.Floor(x); }
		public static float Sqrt(float x) { return MathF.Sqrt(x); }
		/// <summary>
		/// Zero gives positive infinity.
		/// </summary>
		public static float InverseSqrt(float x) { return 1f / MathF.Sqrt(x); }

		// true when x and y lie on different sides of zero
		public static bool OppositeSigns(float x, float y) { return x * y < 0f; }
	}
}
