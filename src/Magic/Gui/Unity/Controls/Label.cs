/*
 * Draws the localised text with one GUI.Label call in the control's LabelStyle, left-aligned and
 * centred vertically.
 */
using System.Xml;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A one-line text ("mx:Label").
	public class Label : TextControl
	{
		protected Label(State state, XmlNode node)
			: base(state, node, "label")
		{
			LabelStyle.alignment = TextAnchor.MiddleLeft;
		}

		/// <summary>
		/// Reads and writes the style's normal text color, which is the same value the "color"
		/// attribute sets in TextControl.
		/// </summary>
		public Color TextColor
		{
			get { return LabelStyle.normal.textColor; }
			set { LabelStyle.normal.textColor = value; }
		}

		public void SetTextColor(Color color) { TextColor = color; }
		public Color GetTextColor() { return TextColor; }

		public override void Draw()
		{
			base.Draw();
			GUI.Label(Source, Text, LabelStyle);
		}

		public static Control Create(State state, XmlNode node)
		{
			return node == null || node.Name != "mx:Label" ? null : new Label(state, node);
		}
	}
}
