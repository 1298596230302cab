/*
 * A GUI slider built from a layout node. The constructor reads the range and start value from the
 * node's attributes. Draw then shows it through Unity's immediate-mode GUI on each pass and
 * reports changes through ValueChanged.
 */
using System;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A horizontal slider ("mx:HSlider", attributes minimum, maximum, value); ValueChanged follows the player's moves.
	public class Slider : Control
	{
		public float Value;
		public Action<Slider> ValueChanged;
		private float minimum;
		private float maximum;

		protected Slider(State state, XmlNode node)
			: base(state, node)
		{
			if (node != null) {
				GuiReader.GetOrSetAttribute(node, "minimum", out minimum, 0f);
				GuiReader.GetOrSetAttribute(node, "maximum", out maximum, 1f);
				// Read after minimum, because a missing value attribute falls back to the minimum.
				GuiReader.GetOrSetAttribute(node, "value", out Value, minimum);
			}
		}

		/// <summary>
		/// Returns a reference to Tint, so assigning through Color changes the control's tint.
		/// </summary>
		public ref Color Color { get { return ref Tint; } }

		public override void Draw()
		{
			base.Draw();
			float moved = GUI.HorizontalSlider(Source, Value, minimum, maximum);
			// Fires only when the drawn slider returns a different value, so setting Value from
			// code does not call ValueChanged.
			if (moved != Value) {
				Value = moved;
				if (ValueChanged != null) {
					ValueChanged(this);
				}
			}
		}

		public static Control Create(State state, XmlNode node)
		{
			return node == null || node.Name != "mx:HSlider" ? null : new Slider(state, node);
		}
	}
}
