/*
 * Draws one texture over the control's rect. The texture comes from the layout's "source"
 * attribute or from SetTexture, and the tint reaches it through the GUI color that Control.DrawAll
 * sets around Draw.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A texture ("mx:Image", attribute "source"), drawn in the control's tint.
	public class Image : Control
	{
		private Texture2D texture;

		protected Image(State state, XmlNode node)
			: base(state, node)
		{
			string source;
			if (node != null && GuiReader.GetOrSetAttribute(node, "source", out source, string.Empty)) {
				texture = GuiHelper.LoadTexture(state, source);
			}
		}

		/// <summary>
		/// Returns a reference to Tint, so a caller can change one channel in place, such as
		/// Color.a = 0.5f.
		/// </summary>
		public ref Color Color { get { return ref Tint; } }

		public void SetTexture(Texture2D image) { texture = image; }

		public override void Draw()
		{
			base.Draw();
			if (texture != null) {
				GUI.DrawTexture(Source, texture);
			}
		}

		public static Control Create(State state, XmlNode node)
		{
			return node == null || node.Name != "mx:Image" ? null : new Image(state, node);
		}
	}
}
