using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlTypeAttribute("AppSectionReplacements")]
public class XmlAppSectionReplacements : XmlSection
{
	[XmlArrayAttribute]
	public XmlAppReplacementGroup[] Groups;
}
