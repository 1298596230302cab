/*
 * Groups one edition's material and texture replacement entries, read from XML as Group.
 */
using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlType("Group")]
public class XmlAppReplacementGroup : XmlSection
{
	[XmlAttribute]
	public string Edition;

	[XmlArray]
	public XmlAppReplacementMaterial[] Materials;

	[XmlArray]
	public XmlAppReplacementTexture[] Textures;
}
