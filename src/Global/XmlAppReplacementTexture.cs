/*
 * Pairs a texture Id with a NewId, both XML attributes.
 */
using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlType("Texture")]
public class XmlAppReplacementTexture : XmlSection
{
	[XmlAttribute]
	public string Id;

	[XmlAttribute]
	public string NewId;
}
