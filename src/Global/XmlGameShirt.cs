using System.Xml.Serialization;

// The shirt texture of a dress.
[XmlType("Shirt")]
public class XmlGameShirt
{
	[XmlAttribute]
	public int DressId;

	[XmlAttribute]
	public string TextureId;
}
