/*
 * Converts between Unity colours and hue/saturation/brightness. GetColor splits the hue into six
 * sectors of the colour wheel and blends two channels within the sector. From goes back through
 * the largest and smallest channel.
 */
using UnityEngine;

namespace AdLoading
{
	// A colour as hue (ang), saturation (sat) and brightness (br), each 0..1.
	public struct HsvColor
	{
		public float ang;
		public float sat;
		public float br;

		public HsvColor(float ang, float sat, float br)
		{
			this.ang = ang;
			this.sat = sat;
			this.br = br;
		}

		public Color GetColor()
		{
			// Wraps any hue, negative too, into 0..1 before scaling to sectors: ang −0.25 gives
			// (−0.25 + 1) % 1 = 0.75, so sector 4.5.
			float sector = (ang % 1f + 1f) % 1f * 6f;
			int i = (int)sector % 6;
			float f = sector - (int)sector;
			float p = br * (1f - sat);
			float q = br * (1f - sat * f);
			float t = br * (1f - sat * (1f - f));
			switch (i) {
				case 0: return new Color(br, t, p);
				case 1: return new Color(q, br, p);
				case 2: return new Color(p, br, t);
				case 3: return new Color(p, q, br);
				case 4: return new Color(t, p, br);
				default: return new Color(br, p, q);
			}
		}

		public static HsvColor From(Color color)
		{
			float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
			float delta = max - Mathf.Min(color.r, Mathf.Min(color.g, color.b));
			float hue = 0f;
			if (delta > 0f) {
				hue = max == color.r ? (color.g - color.b) / delta : max == color.g ? 2f + (color.b - color.r) / delta : 4f + (color.r - color.g) / delta;
				hue = (hue / 6f + 1f) % 1f;
			}
			// Black (max 0) gets saturation 0 instead of dividing by zero; greys (delta 0) keep
			// hue 0.
			return new HsvColor(hue, max > 0f ? delta / max : 0f, max);
		}
	}
}
