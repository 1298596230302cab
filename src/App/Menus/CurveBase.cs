using System;
using System.Collections.Generic;

namespace App.Menus
{
	// Base of a ghost curve: frame-keyed values (one or more floats each), stored as frame deltas and
	// byte, half or float values (with the bytes per value of each stream type).
	public abstract class CurveBase
	{
		public enum StreamType
		{
			ST_BYTE,
			ST_HALF,
			ST_FLOAT
		}

		/// <summary>
		/// This table is indexed by (int)StreamType, so it must follow the enum order: byte 1, half
		/// 2, float 4.
		/// </summary>
		public static readonly int[] BytesPerValue = { 1, 2, 4 };
		/// <summary>
		/// ValuesPerKey is set by each subclass constructor.
		/// </summary>
		protected int ValuesPerKey;
		protected List<CurveKey> CurveKeys;

		public abstract float MeasureError(int startIndex, int endIndex, int index);
		public abstract void FindMaxError(int startFrame, int endFrame, out int maxFrame, out float maxError);
		public abstract void ReadKeys(byte[] data, int deltaOffset, int valueOffset, int count, StreamType type);
		public abstract void Simplify(float tolerance);
		public abstract void WriteKeys(ref byte[] buffer, ref int offset, StreamType type);
		public abstract void WriteDeltaKeys(ref byte[] buffer, ref int offset);

		// a value as a half float's two bytes
		protected byte[] ToHalfBytes(float value)
		{
			// The byte order follows BitConverter, so writer and reader must run with the same
			// endianness.
			return BitConverter.GetBytes((Half)value);
		}

		// the half float at offset
		protected static float ReadHalf(byte[] data, int offset)
		{
			return (float)BitConverter.ToHalf(data, offset);
		}

		// a key: its frame and whether simplifying dropped it
		public class CurveKey
		{
			public int Frame;
			public bool IsDropped;

			public CurveKey(int frame)
			{
				Frame = frame;
			}
		}
	}
}
