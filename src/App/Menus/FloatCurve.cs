/*
 * Holds a curve of single float values keyed by frame, which AddKey keeps in ascending frame
 * order. Keys are serialized as two streams: one byte of frame delta per key, and one value per
 * key encoded as byte, half or float. Simplify only marks redundant keys as dropped, and Evaluate
 * interpolates linearly between neighboring keys.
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

	public class FloatCurve : CurveBase
	{
		public FloatCurve()
		{
			ValuesPerKey = 1;
			CurveKeys = new List<CurveBase.CurveKey>();
		}

		public override float MeasureError(int startIndex, int endIndex, int index)
		{
			if (index < startIndex || index > endIndex)
			{
				GameLog.Error("position out of range");
				return 0f;
			}
			if (endIndex >= CurveKeys.Count)
			{
				GameLog.Error("end " + endIndex + "> framecount " + CurveKeys.Count);
				return 0f;
			}
			// Linear interpolation by index between the start and end keys; e.g. values 0 and 10
			// over indices 0..4 give 2.5 at index 1, so a stored 3 has error 0.5.
			float expected = Get(startIndex) + (Get(endIndex) - Get(startIndex)) * ((float)(index - startIndex) / (float)(endIndex - startIndex));
			float error = Math.Abs(Get(index) - expected);
			return error;
		}

		public override void FindMaxError(int startFrame, int endFrame, out int maxFrame, out float maxError)
		{
			maxFrame = 0;
			maxError = 0f;
		}

		public override void ReadKeys(byte[] data, int deltaOffset, int valueOffset, int count, CurveBase.StreamType type)
		{
			int size = CurveBase.BytesPerValue[(int)type];
			int frame = 0;
			float value = 0f;
			for (int i = 0; i < count; i++)
			{
				// Frames are rebuilt by summing byte deltas from zero, so the first delta is the
				// first frame itself.
				frame += data[deltaOffset + i];
				switch (type)
				{
				case StreamType.ST_BYTE:
					value = data[valueOffset + i] / 255f;
					break;
				case StreamType.ST_HALF:
					value = ReadHalf(data, valueOffset + i * size);
					break;
				case StreamType.ST_FLOAT:
					value = BitConverter.ToSingle(data, valueOffset + i * size);
					break;
				}
				FloatKey key = new FloatKey(frame, value);
				CurveKeys.Add(key);
			}
		}

		/// <summary>
		/// Greedy line fitting: a segment grows from the anchor while keys stay within tolerance of
		/// its line. At a miss the slope is refit through the missed key, and if an earlier key
		/// then misses, the key before the miss becomes the new anchor and the keys skipped are
		/// dropped. E.g. values 0,1,2,3,10 with tolerance 0.5 keep keys 0, 3 and 4.
		/// </summary>
		public override void Simplify(float tolerance)
		{
			if (CurveKeys.Count < 2)
			{
				return;
			}
			int anchor = 0;
			int current = 1;
			float slope = (Get(current) - Get(anchor)) / (current - anchor);
			while (current < CurveKeys.Count)
			{
				current++;
				float predicted = Get(anchor) + slope * (current - anchor);
				while (current < CurveKeys.Count && Mathf.Abs(Get(current) - predicted) < tolerance)
				{
					current++;
					predicted += slope;
				}
				if (current >= CurveKeys.Count)
				{
					break;
				}
				float newSlope = (Get(current) - Get(anchor)) / (current - anchor);
				bool fits = true;
				for (int i = anchor + 1; i < current; i++)
				{
					float expected = Get(anchor) + newSlope * (i - anchor);
					if (Mathf.Abs(Get(i) - expected) >= tolerance)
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
					slope = (Get(current) - Get(anchor)) / (current - anchor);
				}
			}
			// Keys after the last anchor are dropped except the final one, so this method never
			// drops the first or last key.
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
			byte[] bytes = new byte[size];
			for (int i = 0; i < CurveKeys.Count; i++)
			{
				switch (type)
				{
				case StreamType.ST_BYTE:
					// Values are scaled by 255, clamped, then truncated by the cast; e.g. 0.5
					// becomes 127. Dropped keys are written too.
					bytes[0] = (byte)Mathf.Clamp(Get(i) * 255f, 0f, 255f);
					break;
				case StreamType.ST_HALF:
					bytes = base.ToHalfBytes(Get(i));
					break;
				case StreamType.ST_FLOAT:
					bytes = BitConverter.GetBytes(Get(i));
					break;
				}
				for (int b = 0; b < size; b++)
				{
					buffer[offset + i * size + b] = bytes[b];
				}
			}
			offset = offset + CurveKeys.Count * size;
		}

		public override void WriteDeltaKeys(ref byte[] buffer, ref int offset)
		{
			// The first byte holds the first key's absolute frame, matching ReadKeys, which sums
			// deltas from zero.
			buffer[offset] = (byte)CurveKeys[0].Frame;
			for (int i = 1; i < CurveKeys.Count; i++)
			{
				int delta = CurveKeys[i].Frame - CurveKeys[i - 1].Frame;
				if (delta > 255)
				{
					GameLog.LogWarning("delta[" + i + "] > 255 : " + delta, null);
				}
				// A delta over 255 only triggers a warning; the cast keeps the low eight bits, so
				// 300 is stored as 44.
				buffer[offset + i] = (byte)delta;
			}
			offset = offset + CurveKeys.Count;
		}

		public void AddKey(int frame, float value)
		{
			FloatKey key = new FloatKey(frame, value);
			// Later frames are appended; otherwise the key goes before the first key with a larger
			// frame, so a duplicate frame lands after the existing one, e.g. adding 5 to frames
			// 0,5,10 inserts at index 2.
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

		public void ToDeltas()
		{
			// Walking backward lets each subtraction use the previous key's original value; e.g.
			// 2,5,9 becomes 0,3,4.
			for (int i = CurveKeys.Count - 1; i > 0; i--)
			{
				((FloatKey)CurveKeys[i]).Value = ((FloatKey)CurveKeys[i]).Value - ((FloatKey)CurveKeys[i - 1]).Value;
			}
			((FloatKey)CurveKeys[0]).Value = 0f;
		}

		public float Get(int index)
		{
			return ((FloatKey)CurveKeys[index]).Value;
		}

		/// <summary>
		/// Frames before the first key or after the last return that end key's value; otherwise the
		/// result is interpolated, e.g. keys (0,0) and (10,5) give 2 at frame 4.
		/// </summary>
		public float Evaluate(int frame)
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
			float value = Get(before) + (Get(after) - Get(before)) * ((float)(frame - CurveKeys[before].Frame) / (float)(CurveKeys[after].Frame - CurveKeys[before].Frame));
			return value;
		}

		public void InvertValues()
		{
			foreach (CurveBase.CurveKey entry in CurveKeys)
			{
				FloatKey key = (FloatKey)entry;
				// Magnitudes under 0.1 become 0.1 before 10 is divided by them, capping results at
				// 100; e.g. 0 and -0.05 both become 100, and 2 becomes 5.
				if (Math.Abs(key.Value) < 0.1f)
				{
					key.Value = 0.1f;
				}
				key.Value = 10f / key.Value;
			}
		}

		public string FormatKey(int index)
		{
			string text = CurveKeys[index].Frame + " " + Get(index).ToString("F5");
			text = text.Replace('.', ',');
			return text;
		}

		protected class FloatKey : CurveBase.CurveKey
		{
			public float Value;

			public FloatKey(int frame, float value) : base(frame)
			{
				Value = value;
			}
		}
	}
}
