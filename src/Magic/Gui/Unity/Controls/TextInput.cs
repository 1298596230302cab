/*
 * An editable text field. Each draw pass shows the current text in a GUI text or password field
 * and stores what the user typed back into Text, filtered when restrict is "digits".
 */
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A text field ("mx:TextInput", attributes displayAsPassword, maxChars, minChars, restrict="digits"); a password field is masked.
	public class TextInput : TextControl
	{
		public string CharacterFilter = string.Empty;
		public int MaxLength = int.MaxValue;
		public int MinLength = 1;
		public bool DisplayAsPassword;

		protected TextInput(State state, XmlNode node)
			: base(state, node, "textfield")
		{
			if (node != null) {
				GuiReader.GetOrSetAttribute(node, "displayAsPassword", out DisplayAsPassword, false);
				GuiReader.GetOrSetAttribute(node, "maxChars", out MaxLength, int.MaxValue);
				GuiReader.GetOrSetAttribute(node, "minChars", out MinLength, 1);
				GuiReader.GetOrSetAttribute(node, "restrict", out CharacterFilter, string.Empty);
			}
		}

		public string GetText() { return Text; }

		// filled: at least MinLength characters
		public bool HasText() { return Text.Length >= MinLength; }

		public override void Draw()
		{
			base.Draw();
			// MaxLength caps typing in the GUI field, and the password field masks each character
			// with '*'.
			string typed = DisplayAsPassword ? GUI.PasswordField(Source, Text, '*', MaxLength, LabelStyle) : GUI.TextField(Source, Text, MaxLength, LabelStyle);
			// Assigning only on a change keeps OnTextChanged from firing every frame. With the
			// filter, "a1b2" becomes "12"; any other restrict value is ignored.
			if (typed != Text) {
				Text = CharacterFilter == "digits" ? new string(typed.Where(char.IsDigit).ToArray()) : typed;
			}
		}

		public static Control Create(State state, XmlNode node)
		{
			return node == null || node.Name != "mx:TextInput" ? null : new TextInput(state, node);
		}
	}
}
