/*
 * Holds a curve of three-component vectors keyed by frame, with FloatCurve's stream layout: a
 * byte-delta frame stream plus a value stream, here with X, Y and Z packed per key. Simplify marks
 * keys dropped by fitting straight segments within a distance tolerance. FindMaxError finds the
 * key that strays furthest from the straight line between two exactly keyed frames, locating them
 * with FindKeyIndex's binary search, which assumes ascending frames as AddKey keeps them.
 */
namespace App.Menus
{
	using UnityEngine;

	using System;
	using Magic.Gui.Unity;
	using Magic.Game.Common;
	using System.Xml.Serialization;
	using Magic.Game.Common.User;
	using System.Collections.Generic;
	using AppCore;
	using App.Ipc;

	public class VectorCurve : CurveBase
	{
		public VectorCurve()
		{
			ValuesPerKey = 3;
			CurveKeys = new List<CurveBase.CurveKey>();
		}

		public override float MeasureError(int startIndex, int endIndex, int index)
		{
			// Error is the length of the difference between the key and the point linearly
			// interpolated by index between the start and end keys.
			Vector3F expected = Get(startIndex) + (Get(endIndex) - Get(startIndex)) * ((float)(index - startIndex) / (float)(endIndex - startIndex));
			float error = (Get(index) - expected).Magnitude();
			return error;
		}

		public override void FindMaxError(int startFrame, int endFrame, out int maxFrame, out float maxError)
		{
			// Both frames must match keys exactly; otherwise both outputs stay -1.
			int startIndex = FindKeyIndex(startFrame);
			int endIndex = FindKeyIndex(endFrame);
			maxFrame = -1;
			maxError = -1f;
			if (startIndex < 0 || endIndex < 0)
			{
				return;
			}
			maxError = 0f;
			// Only keys strictly between the two ends are scored; if none scores above 0, maxFrame
			// stays -1 while maxError is 0.
			for (int i = startIndex + 1; i < endIndex; i++)
			{
				float error = ProjectionRatio(Get(startIndex), Get(endIndex), Get(i));
				if (error > maxError)
				{
					maxError = error;
					maxFrame = CurveKeys[i].Frame;
				}
			}
		}

		public override void ReadKeys(byte[] data, int deltaOffset, int valueOffset, int count, CurveBase.StreamType type)
		{
			int size = CurveBase.BytesPerValue[(int)type];
			int frame = 0;
			Vector3F value = Vector3F.ZeroVector;
			for (int i = 0; i < count; i++)
			{
				frame += data[deltaOffset + i];
				switch (type)
				{
				case StreamType.ST_HALF:
					// Components are packed X, Y, Z per key, so with 2-byte half values key i
					// starts at valueOffset + 6i.
					value.X = ReadHalf(data, valueOffset + i * size * 3);
					value.Y = ReadHalf(data, valueOffset + i * size * 3 + 2);
					value.Z = ReadHalf(data, valueOffset + i * size * 3 + 4);
					break;
				case StreamType.ST_FLOAT:
					value.X = BitConverter.ToSingle(data, valueOffset + i * size * 3);
					value.Y = BitConverter.ToSingle(data, valueOffset + i * size * 3 + 4);
					value.Z = BitConverter.ToSingle(data, valueOffset + i * size * 3 + 8);
					break;
				}
				VectorKey key = new VectorKey(frame, value);
				CurveKeys.Add(key);
			}
		}

		public override void Simplify(float tolerance)
		{
			if (CurveKeys.Count < 2)
			{
				return;
			}
			int anchor = 0;
			int current = 1;
			// Comparing squared lengths against the squared tolerance avoids square roots while
			// keeping the same threshold.
			float toleranceSq = tolerance * tolerance;
			Vector3F slope = (Get(current) - Get(anchor)) * (1f / (current - anchor));
			while (current < CurveKeys.Count)
			{
				current++;
				Vector3F predicted = Get(anchor) + slope * (float)(current - anchor);
				while (current < CurveKeys.Count && (Get(current) - predicted).SqrMagnitude() < toleranceSq)
				{
					current++;
					predicted += slope;
				}
				if (current >= CurveKeys.Count)
				{
					break;
				}
				Vector3F newSlope = (Get(current) - Get(anchor)) * (1f / (current - anchor));
				bool fits = true;
				for (int i = anchor + 1; i < current; i++)
				{
					Vector3F expected = Get(anchor) + newSlope * (float)(i - anchor);
					if ((Get(i) - expected).SqrMagnitude() >= toleranceSq)
					{
						fits = false;
					}
				}
				if (fits)
				{
					slope = newSlope;
				}
				else
				{
					// Steps back to the last key that fit; keys between the anchor and it are
					// dropped, it becomes the new anchor, and the slope is refit toward the key
					// that missed.
					current--;
					for (int i = anchor + 1; i < current; i++)
					{
						CurveKeys[i].IsDropped = true;
					}
					anchor = current;
					current++;
					if (current >= CurveKeys.Count)
					{
						break;
					}
					slope = (Get(current) - Get(anchor)) * (1f / (current - anchor));
				}
			}
			// Trailing keys after the final anchor are dropped except the last key, which Simplify
			// never drops.
			for (int i = anchor + 1; i < CurveKeys.Count - 1; i++)
			{
				CurveKeys[i].IsDropped = true;
			}
		}

		public override string ToString()
		{
			string text = string.Empty;
			for (int i = 0; i < CurveKeys.Count; i++)
			{
				text = text + FormatKey(i) + "\n";
			}
			return text;
		}

		public override void WriteKeys(ref byte[] buffer, ref int offset, CurveBase.StreamType type)
		{
			int size = CurveBase.BytesPerValue[(int)type];
			byte[] xBytes = new byte[size];
			byte[] yBytes = new byte[size];
			byte[] zBytes = new byte[size];
			for (int i = 0; i < CurveKeys.Count; i++)
			{
				VectorKey key = (VectorKey)CurveKeys[i];
				switch (type)
				{
				case StreamType.ST_HALF:
					xBytes = base.ToHalfBytes(key.Value.X);
					yBytes = base.ToHalfBytes(key.Value.Y);
					zBytes = base.ToHalfBytes(key.Value.Z);
					break;
				case StreamType.ST_FLOAT:
					xBytes = BitConverter.GetBytes(key.Value.X);
					yBytes = BitConverter.GetBytes(key.Value.Y);
					zBytes = BitConverter.GetBytes(key.Value.Z);
					break;
				}
				for (int b = 0; b < size; b++)
				{
					// Each key occupies three value slots, X then Y then Z; e.g. with 4-byte
					// floats, key 1's Y starts at offset + 16.
					buffer[offset + i * size * 3 + b + size * 0] = xBytes[b];
					buffer[offset + i * size * 3 + b + size * 1] = yBytes[b];
					buffer[offset + i * size * 3 + b + size * 2] = zBytes[b];
				}
			}
			offset = offset + CurveKeys.Count * size * 3;
		}

		public override void WriteDeltaKeys(ref byte[] buffer, ref int offset)
		{
			// The frame stream matches FloatCurve's: the first byte is an absolute frame, and
			// later bytes are differences truncated to their low eight bits.
			buffer[offset] = (byte)CurveKeys[0].Frame;
			for (int i = 1; i < CurveKeys.Count; i++)
			{
				int delta = CurveKeys[i].Frame - CurveKeys[i - 1].Frame;
				if (delta > 255)
				{
					GameLog.LogWarning("delta > 255 : " + delta, null);
				}
				buffer[offset + i] = (byte)delta;
			}
			offset = offset + CurveKeys.Count;
		}

		public void AddKey(int frame, Vector3F value)
		{
			VectorKey key = new VectorKey(frame, value);
			// Keeps frame order, which FindKeyIndex needs: later frames are appended, and others
			// go before the first larger frame, so a duplicate follows the existing equal frame.
			if ((CurveKeys.Count > 0 && CurveKeys[CurveKeys.Count - 1].Frame < frame) || CurveKeys.Count == 0)
			{
				CurveKeys.Add(key);
			}
			else
			{
				int index = 0;
				for (; index < CurveKeys.Count; index++)
				{
					if (CurveKeys[index].Frame > frame)
					{
						break;
					}
				}
				CurveKeys.Insert(index, key);
			}
		}

		/// <summary>
		/// Returns the perpendicular distance from point to the line through start and end,
		/// |(point−start)×dir|/|dir|; e.g. start (0,0,0), end (2,0,0) and point (1,1,0) give 2/2 =
		/// 1.
		/// </summary>
		protected float ProjectionRatio(Vector3F start, Vector3F end, Vector3F point)
		{
			Vector3F direction = end - start;
			float distance = Vector3F.Cross(point - start, direction).Magnitude();
			float length = direction.Magnitude();
			return distance / length;
		}

		public Vector3F Get(int index)
		{
			return ((VectorKey)CurveKeys[index]).Value;
		}

		/// <summary>
		/// Outside the keyed range the first or last key's value is returned; inside it, each
		/// component is interpolated linearly between the bracketing keys.
		/// </summary>
		public Vector3F Evaluate(int frame)
		{
			int before = 0;
			int after = CurveKeys.Count - 1;
			int exact = -1;
			for (int i = 0; i < CurveKeys.Count; i++)
			{
				if (CurveKeys[i].Frame == frame)
				{
					exact = i;
					break;
				}
				if (CurveKeys[i].Frame < frame)
				{
					before = i;
				}
				else
				{
					after = i;
					break;
				}
			}
			if (exact > -1)
			{
				return Get(exact);
			}
			if (before == after)
			{
				return Get(before);
			}
			Vector3F value = Get(before) + (Get(after) - Get(before)) * ((float)(frame - CurveKeys[before].Frame) / (float)(CurveKeys[after].Frame - CurveKeys[before].Frame));
			return value;
		}

		/// <summary>
		/// Lower-bound search for the first key with a frame at or after the target, returning it
		/// only on an exact match; e.g. frames 0,4,8 give 1 for 4 and -1 for 5.
		/// </summary>
		public int FindKeyIndex(int frame)
		{
			int low = 0;
			int high = CurveKeys.Count;
			while (low < high)
			{
				int mid = (low + high) / 2;
				if (CurveKeys[mid].Frame >= frame)
				{
					high = mid;
				}
				else
				{
					low = mid + 1;
				}
			}
			if (low < CurveKeys.Count && CurveKeys[low].Frame == frame)
			{
				return low;
			}
			return -1;
		}

		public string FormatKey(int index)
		{
			VectorKey key = (VectorKey)CurveKeys[index];
			string text = CurveKeys[index].Frame + " " + key.Value.X.ToString("F5") + " " + key.Value.Y.ToString("F5") + " " + key.Value.Z.ToString("F5");
			text = text.Replace('.', ',');
			return text;
		}

		protected class VectorKey : CurveBase.CurveKey
		{
			public Vector3F Value;

			public VectorKey(int frame, Vector3F value) : base(frame)
			{
				Value = value;
			}
		}
	}
}
