/*
 * A multi-line label. The constructor turns on word wrap, and each text change or resize
 * recomputes the height the wrapped text needs at the current width.
 */
using System.Xml;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A wrapped text of several lines ("mx:Text"); its height follows its text.
	public class Text : TextControl
	{
		protected Text(State state, XmlNode node)
			: base(state, node, "label")
		{
			LabelStyle.wordWrap = true;
			LabelStyle.alignment = TextAnchor.UpperLeft;
		}

		protected override void OnTextChanged()
		{
			// Until the control has a width, its height is left as it is.
			if (Source.width > 0f) {
				Source.height = LabelStyle.CalcHeight(new GUIContent(Text), Source.width);
			}
		}

		protected override void OnResize(int maxWidth, int maxHeight)
		{
			base.OnResize(maxWidth, maxHeight);
			// A resize can change the width, so the wrapped height is measured again.
			OnTextChanged();
		}

		public override void Draw()
		{
			base.Draw();
			GUI.Label(Source, Text, LabelStyle);
		}

		public static Control Create(State state, XmlNode node)
		{
			return node == null || node.Name != "mx:Text" ? null : new Text(state, node);
		}
	}
}
