using System.Xml.Serialization;

// An edition of this game: the common edition with the skier's dress settings.
[XmlType("GameEdition")]
[XmlDynamicType]
public class XmlGameEdition : XmlAppEdition
{
	[XmlType("DressConfiguration")]
	public class XmlGameDressConfiguration
	{
		[XmlAttribute]
		public int DefaultDressId = -1;

		[XmlAttribute]
		public string DefaultShirtTextureId;

		[XmlArray, XmlArrayItem("Shirt")]
		public XmlGameShirt[] Shirts = new XmlGameShirt[0];
	}

	[XmlAttribute]
	public bool DressCustomization;

	public XmlGameDressConfiguration DressConfiguration;
}
