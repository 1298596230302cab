using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlTypeAttribute("Material")]
public class XmlAppReplacementMaterial : XmlSection
{
	[XmlAttributeAttribute]
	public string Id;

	[XmlAttributeAttribute]
	public string NewId;

	public XmlAppReplacementMaterial()
	{
	}
}
