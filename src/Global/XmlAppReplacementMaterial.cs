/*
 * XML Material entry pairing an Id attribute with a NewId attribute.
 */
using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlType("Material")]
public class XmlAppReplacementMaterial : XmlSection
{
	[XmlAttribute]
	public string Id;

	[XmlAttribute]
	public string NewId;
}
