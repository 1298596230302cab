using System.Xml;
using Magic.Gui.Unity.Controls;

namespace Magic.Gui.Unity
{
	// The place of an ad slot in a layout ("mx:AdImage"): an image; StartupController registers its factory.
	public class AdImage : Image
	{
		protected AdImage(State state, XmlNode node)
			: base(state, node)
		{
		}

		public static new Control Create(State state, XmlNode node)
		{
			return node == null || node.Name != "mx:AdImage" ? null : new AdImage(state, node);
		}
	}
}
