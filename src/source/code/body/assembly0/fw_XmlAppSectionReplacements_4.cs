using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;
using Magic.Game.Common.Protocol;

[XmlTypeAttribute("AppSectionReplacements")]
public class XmlAppSectionReplacements : XmlSection
{
	[XmlArrayAttribute]
	public XmlAppReplacementGroup[] Groups;
}
