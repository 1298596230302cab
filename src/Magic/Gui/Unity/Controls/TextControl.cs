/*
 * Keeps a localisation key and the text that is shown, fills the text from the key in the
 * constructor and on each Localize pass, and scales the style's font with the layout on every
 * resize. Text is always set through the property, so subclasses learn of each change through
 * OnTextChanged.
 */
using System.Xml;
using AppCore;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A control showing a text: the layout's "text" attribute is a localisation key, shown localised; the style is a
	// copy of the named style of the game's skin, with the font size scaled with the layout.
	public class TextControl : Control
	{
		public string FontWeight = "normal";
		public string FontStyle = "normal";
		public string FontFamily = GuiHelper.DefaultFontName;
		public int FontSize = 14;
		public GUIStyle LabelStyle;
		public bool Flash;
		public string ToolTip = string.Empty;
		private string textKey = string.Empty;
		private string text = string.Empty;

		public TextControl(State state, XmlNode node, string styleName)
			: base(state, node)
		{
			LabelStyle = GuiHelper.GetStyle(styleName);
			if (node == null) {
				return;
			}
			string color;
			GuiReader.GetOrSetAttribute(node, "text", out textKey, string.Empty);
			GuiReader.GetOrSetAttribute(node, "toolTip", out ToolTip, string.Empty);
			GuiReader.GetOrSetAttribute(node, "fontSize", out FontSize, 14);
			// A hex "color" attribute overrides the style's normal text color.
			if (GuiReader.GetOrSetAttribute(node, "color", out color, string.Empty)) {
				LabelStyle.normal.textColor = GuiHelper.ParseHexColor(color);
			}
			// Localises now, so the text is there before any later LocalizeAll pass.
			Localize();
		}

		public TextControl(TextControl clone)
			: base(clone)
		{
			FontWeight = clone.FontWeight;
			FontStyle = clone.FontStyle;
			FontFamily = clone.FontFamily;
			FontSize = clone.FontSize;
			LabelStyle = new GUIStyle(clone.LabelStyle);
			Flash = clone.Flash;
			ToolTip = clone.ToolTip;
			textKey = clone.textKey;
			text = clone.text;
		}

		public string Text
		{
			get { return text; }
			set {
				// Null becomes empty, so length checks such as TextInput.HasText never see null.
				text = value ?? string.Empty;
				OnTextChanged();
			}
		}

		public void SetText(string value) { Text = value; }
		public void Set(string value) { Text = value; }
		public void A(string value) { Text = value; }
		public string GetLabel() { return text; }
		public string GetTextKey() { return textKey; }

		protected virtual void OnTextChanged()
		{
		}

		protected override void Localize()
		{
			// With no key the text stays as code set it. A key the localiser lacks is shown as the
			// key itself.
			if (textKey.Length > 0) {
				Text = Audio.Localizer.GetOrDefault(textKey, textKey);
			}
			base.Localize();
		}

		protected override void OnCloned()
		{
			// MemberwiseClone leaves the copy pointing at the original's GUIStyle. A fresh copy
			// keeps font or color changes on one control from reaching the other.
			LabelStyle = new GUIStyle(LabelStyle);
		}

		protected override void OnResize(int maxWidth, int maxHeight)
		{
			base.OnResize(maxWidth, maxHeight);
			// For example, FontSize 14 in a layout scaled by 1.5 gives 21. Off mobile the style's
			// fontSize is set; on mobile a font of that size is loaded instead.
			int size = Mathf.RoundToInt(FontSize * Scale.y);
			if (GameLog.GetPlatform() != MagicPlatform.MOBILE) {
				LabelStyle.fontSize = size;
			} else {
				LabelStyle.font = GuiHelper.LoadFontBySize(GetState(), FontFamily, size, FontWeight, FontStyle);
			}
		}
	}
}
