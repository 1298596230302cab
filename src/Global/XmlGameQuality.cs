using System.Xml.Serialization;

// A device quality of this game: the common quality and whether races use the low materials (1 yes, 0 no,
// -1 as the quality level decides).
[XmlType("GameQuality")]
[XmlDynamicType]
public class XmlGameQuality : XmlAppQuality
{
	[XmlAttribute]
	public int UseLowMaterial = -1;
}
