using System.Xml;

namespace Magic.Gui.Unity.Controls
{
	// The root of a state's layout ("mx:Application"): a canvas over the screen, named after the layout.
	public class UiLayout : Canvas
	{
		public UiLayout(State state, XmlNode node)
			: base(state, node)
		{
		}

		/// <summary>
		/// Only makes the layout visible; it does not lay it out again.
		/// </summary>
		public void Show() { Visible = true; }
	}
}
