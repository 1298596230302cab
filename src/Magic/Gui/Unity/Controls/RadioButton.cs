/*
 * Draws a toggle and keeps at most one button selected for each group name across the whole layout
 * tree, searching from the root each time a button is selected.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A radio button ("mx:RadioButton", attributes groupName, selected): selecting it clears the others of its group.
	public class RadioButton : TextControl
	{
		private bool selected;
		private string group = string.Empty;

		protected RadioButton(State state, XmlNode node)
			: base(state, node, "toggle")
		{
			if (node != null) {
				GuiReader.GetOrSetAttribute(node, "groupName", out group, string.Empty);
				GuiReader.GetOrSetAttribute(node, "selected", out selected, false);
			}
		}

		public bool IsSelected() { return selected; }

		/// <summary>
		/// Selecting clears every RadioButton under the root that has the same group, this one
		/// included, and then sets the flag. Buttons with no groupName all share the empty group.
		/// </summary>
		public void SetSelected(bool value)
		{
			if (value) {
				foreach (RadioButton other in GetRoot().GetAllControlsByType<RadioButton>()) {
					if (other.group == group) {
						other.selected = false;
					}
				}
			}
			selected = value;
		}

		public override void Draw()
		{
			base.Draw();
			// GUI.Toggle returns true while the box shows checked, so only a click on an
			// unselected button selects it. Clicking a selected button leaves it on.
			if (GUI.Toggle(Source, selected, Text, LabelStyle) && !selected) {
				SetSelected(true);
			}
		}

		public static Control Create(State state, XmlNode node)
		{
			return node == null || node.Name != "mx:RadioButton" ? null : new RadioButton(state, node);
		}
	}
}
