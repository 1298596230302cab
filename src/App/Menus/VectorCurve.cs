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
			zy = 3;
			zZ = new List<CurveBase.CurveKey>();
		}

		public override float MeasureError(int startIndex, int endIndex, int index)
		{
			Vector3F expected = Get(startIndex) + (Get(endIndex) - Get(startIndex)) * ((float)(index - startIndex) / (float)(endIndex - startIndex));
			float error = (Get(index) - expected).Magnitude();
			return error;
		}

		public override void FindMaxError(int startFrame, int endFrame, out int maxFrame, out float maxError)
		{
			int startIndex = FindKeyIndex(startFrame);
			int endIndex = FindKeyIndex(endFrame);
			maxFrame = -1;
			maxError = -1f;
			if (startIndex < 0 || endIndex < 0)
			{
				return;
			}
			maxError = 0f;
			for (int i = startIndex + 1; i < endIndex; i++)
			{
				float error = ProjectionRatio(Get(startIndex), Get(endIndex), Get(i));
				if (error > maxError)
				{
					maxError = error;
					maxFrame = zZ[i].aAA;
				}
			}
		}

		public override void ReadKeys(byte[] data, int deltaOffset, int valueOffset, int count, CurveBase.StreamType type)
		{
			int size = CurveBase.zx[(int)type];
			int frame = 0;
			Vector3F value = Vector3F.ZeroVector;
			for (int i = 0; i < count; i++)
			{
				frame += data[deltaOffset + i];
				switch (type)
				{
				case StreamType.ST_HALF:
					value.X = A(data, valueOffset + i * size * 3);
					value.Y = A(data, valueOffset + i * size * 3 + 2);
					value.Z = A(data, valueOffset + i * size * 3 + 4);
					break;
				case StreamType.ST_FLOAT:
					value.X = BitConverter.ToSingle(data, valueOffset + i * size * 3);
					value.Y = BitConverter.ToSingle(data, valueOffset + i * size * 3 + 4);
					value.Z = BitConverter.ToSingle(data, valueOffset + i * size * 3 + 8);
					break;
				}
				VectorKey key = new VectorKey(frame, value);
				zZ.Add(key);
			}
		}

		public override void Simplify(float tolerance)
		{
			if (zZ.Count < 2)
			{
				return;
			}
			int anchor = 0;
			int current = 1;
			float toleranceSq = tolerance * tolerance;
			Vector3F slope = (Get(current) - Get(anchor)) * (1f / (current - anchor));
			while (current < zZ.Count)
			{
				current++;
				Vector3F predicted = Get(anchor) + slope * (float)(current - anchor);
				while (current < zZ.Count && (Get(current) - predicted).SqrMagnitude() < toleranceSq)
				{
					current++;
					predicted += slope;
				}
				if (current >= zZ.Count)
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
					current--;
					for (int i = anchor + 1; i < current; i++)
					{
						zZ[i].zz = true;
					}
					anchor = current;
					current++;
					if (current >= zZ.Count)
					{
						break;
					}
					slope = (Get(current) - Get(anchor)) * (1f / (current - anchor));
				}
			}
			for (int i = anchor + 1; i < zZ.Count - 1; i++)
			{
				zZ[i].zz = true;
			}
		}

		public override string ToString()
		{
			string text = string.Empty;
			for (int i = 0; i < zZ.Count; i++)
			{
				text = text + FormatKey(i) + "\n";
			}
			return text;
		}

		public override void WriteKeys(ref byte[] buffer, ref int offset, CurveBase.StreamType type)
		{
			int size = CurveBase.zx[(int)type];
			byte[] xBytes = new byte[size];
			byte[] yBytes = new byte[size];
			byte[] zBytes = new byte[size];
			for (int i = 0; i < zZ.Count; i++)
			{
				VectorKey key = (VectorKey)zZ[i];
				switch (type)
				{
				case StreamType.ST_HALF:
					xBytes = base.a(key.Value.X);
					yBytes = base.a(key.Value.Y);
					zBytes = base.a(key.Value.Z);
					break;
				case StreamType.ST_FLOAT:
					xBytes = BitConverter.GetBytes(key.Value.X);
					yBytes = BitConverter.GetBytes(key.Value.Y);
					zBytes = BitConverter.GetBytes(key.Value.Z);
					break;
				}
				for (int b = 0; b < size; b++)
				{
					buffer[offset + i * size * 3 + b + size * 0] = xBytes[b];
					buffer[offset + i * size * 3 + b + size * 1] = yBytes[b];
					buffer[offset + i * size * 3 + b + size * 2] = zBytes[b];
				}
			}
			offset = offset + zZ.Count * size * 3;
		}

		public override void WriteDeltaKeys(ref byte[] buffer, ref int offset)
		{
			buffer[offset] = (byte)zZ[0].aAA;
			for (int i = 1; i < zZ.Count; i++)
			{
				int delta = zZ[i].aAA - zZ[i - 1].aAA;
				if (delta > 255)
				{
					GameLog.a("delta > 255 : " + delta, null);
				}
				buffer[offset + i] = (byte)delta;
			}
			offset = offset + zZ.Count;
		}

		public void AddKey(int frame, Vector3F value)
		{
			VectorKey key = new VectorKey(frame, value);
			if ((zZ.Count > 0 && zZ[zZ.Count - 1].aAA < frame) || zZ.Count == 0)
			{
				zZ.Add(key);
			}
			else
			{
				int index = 0;
				for (; index < zZ.Count; index++)
				{
					if (zZ[index].aAA > frame)
					{
						break;
					}
				}
				zZ.Insert(index, key);
			}
		}

		protected float ProjectionRatio(Vector3F start, Vector3F end, Vector3F point)
		{
			Vector3F direction = end - start;
			float distance = Vector3F.Cross(point - start, direction).Magnitude();
			float length = direction.Magnitude();
			return distance / length;
		}

		public Vector3F Get(int index)
		{
			return ((VectorKey)zZ[index]).Value;
		}

		public Vector3F Evaluate(int frame)
		{
			int before = 0;
			int after = zZ.Count - 1;
			int exact = -1;
			for (int i = 0; i < zZ.Count; i++)
			{
				if (zZ[i].aAA == frame)
				{
					exact = i;
					break;
				}
				if (zZ[i].aAA < frame)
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
			Vector3F value = Get(before) + (Get(after) - Get(before)) * ((float)(frame - zZ[before].aAA) / (float)(zZ[after].aAA - zZ[before].aAA));
			return value;
		}

		public int FindKeyIndex(int frame)
		{
			int low = 0;
			int high = zZ.Count;
			while (low < high)
			{
				int mid = (low + high) / 2;
				if (zZ[mid].aAA >= frame)
				{
					high = mid;
				}
				else
				{
					low = mid + 1;
				}
			}
			if (low < zZ.Count && zZ[low].aAA == frame)
			{
				return low;
			}
			return -1;
		}

		public string FormatKey(int index)
		{
			VectorKey key = (VectorKey)zZ[index];
			string text = zZ[index].aAA + " " + key.Value.X.ToString("F5") + " " + key.Value.Y.ToString("F5") + " " + key.Value.Z.ToString("F5");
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
