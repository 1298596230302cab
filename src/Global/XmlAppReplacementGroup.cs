using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlTypeAttribute("Group")]
public class XmlAppReplacementGroup : XmlSection
{
	[XmlAttributeAttribute]
	public string Edition;

	[XmlArrayAttribute]
	public XmlAppReplacementMaterial[] Materials;

	[XmlArrayAttribute]
	public XmlAppReplacementTexture[] Textures;

	public XmlAppReplacementGroup()
	{
	}
}
