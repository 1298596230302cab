using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlTypeAttribute("Texture")]
public class XmlAppReplacementTexture : XmlSection
{
	[XmlAttributeAttribute]
	public string Id;

	[XmlAttributeAttribute]
	public string NewId;

	public XmlAppReplacementTexture()
	{
	}
}
