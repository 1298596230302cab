/*
 * Turns a layout resource into a control tree. Read loads the XML and makes the root UiLayout from
 * the document element, then ReadChildren walks the elements depth first, asking the factories for
 * a control and recursing into its children. Style elements go into a static table that all
 * layouts share and that is read later by style name. The GetOrSetAttribute overloads read typed
 * attributes with defaults for every control constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using AppCore;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace Magic.Gui.Unity.Reader
{
	// Reads a state's layout, Resources "Gui/Layouts/<name>.xml" (Flex-like MXML: root mx:Application), building each
	// element through the registered control factories; "mx:Style" elements name styles (attributes are properties).
	public static class GuiReader
	{
		/// <summary>
		/// Each factory returns null for elements with other names. The list is tried from the end
		/// and stops at the first control, so a factory added through AddControlFactory wins over
		/// these.
		/// </summary>
		private static readonly List<Func<State, XmlNode, Control>> factories = new List<Func<State, XmlNode, Control>> {
			Button.Create, Canvas.Create, Label.Create, Text.Create, Image.Create, Slider.Create, TextInput.Create, RadioButton.Create
		};
		/// <summary>
		/// Keyed by style id. A later style with the same id replaces the earlier one, and entries
		/// stay across layouts.
		/// </summary>
		private static readonly Dictionary<string, XmlNode> styles = new Dictionary<string, XmlNode>();

		public static void AddControlFactory(Func<State, XmlNode, Control> factory)
		{
			factories.Add(factory);
		}

		public static UiLayout Read(State state, string name)
		{
			TextAsset asset = Resources.Load<TextAsset>("Gui/Layouts/" + name);
			if (asset == null) {
				GameLog.LogWarning(LogCat.GUI, "GuiReader: no layout '" + name + "'", null);
				return null;
			}
			XmlDocument document = new XmlDocument();
			document.LoadXml(asset.text);
			UiLayout layout = new UiLayout(state, document.DocumentElement);
			if (layout.Id.Length == 0) {
				layout.SetName(name);
			}
			ReadChildren(state, document.DocumentElement, layout);
			return layout;
		}

		public static UiLayout Load(State state, string name) { return Read(state, name); }
		public static UiLayout ReadGui(State state, string name) { return Read(state, name); }
		public static UiLayout GetFeedbackXml(State state, string name) { return Read(state, name); }

		private static void ReadChildren(State state, XmlNode node, Control parent)
		{
			foreach (XmlNode child in node.ChildNodes) {
				if (child.NodeType != XmlNodeType.Element) {
					continue;
				}
				string styleName;
				if (child.Name == "mx:Style" && GetOrSetAttribute(child, "id", out styleName, string.Empty)) {
					styles[styleName] = child;
					continue;
				}
				Control control = null;
				for (int i = factories.Count - 1; i >= 0 && control == null; i--) {
					control = factories[i](state, child);
				}
				// An element that no factory knows is logged and skipped together with all of its
				// children.
				if (control == null) {
					GameLog.LogWarning(LogCat.GUI, "GuiReader: no control for '" + child.Name + "'", null);
					continue;
				}
				parent.AddChild(control);
				ReadChildren(state, child, control);
			}
		}

		// the attribute's value, or the default when the node has none (then false)
		public static bool GetOrSetAttribute(XmlNode node, string name, out string value, string defaultValue)
		{
			XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
			value = attribute == null ? defaultValue : attribute.Value;
			return attribute != null;
		}

		public static bool GetOrSetAttribute(XmlNode node, string name, out bool value, bool defaultValue)
		{
			string text;
			bool found = GetOrSetAttribute(node, name, out text, string.Empty);
			// Only the exact text "true" counts as true; "True" or "1" give false.
			value = found ? text == "true" : defaultValue;
			return found;
		}

		public static bool GetOrSetAttribute(XmlNode node, string name, out int value, int defaultValue)
		{
			string text;
			bool found = GetOrSetAttribute(node, name, out text, string.Empty);
			// int.Parse throws FormatException on text that is not a whole number, such as "12px".
			value = found ? int.Parse(text, CultureInfo.InvariantCulture) : defaultValue;
			return found;
		}

		public static bool GetOrSetAttribute(XmlNode node, string name, out float value, float defaultValue)
		{
			string text;
			bool found = GetOrSetAttribute(node, name, out text, string.Empty);
			// The invariant culture reads "1.5" with a dot on any system locale.
			value = found ? float.Parse(text, CultureInfo.InvariantCulture) : defaultValue;
			return found;
		}

		// a property of a named style
		public static bool GetOrSetAttribute(string styleName, string name, out string value)
		{
			XmlNode style;
			value = null;
			// Returns false, with value null, when the style id was never read or the style lacks
			// the property.
			return styles.TryGetValue(styleName, out style) && GetOrSetAttribute(style, name, out value, null);
		}
	}
}
