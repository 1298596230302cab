using System.Xml;
using Magic.Gui.Unity.Controls;

// The layouts' ad banner control. The ad bundles are not part of this build (AdBundleLoader refuses them), so the
// reader makes no control for a layout node.
public static class AdImage
{
	public static Control Create(State owner, XmlNode node)
	{
		return null;
	}
}
