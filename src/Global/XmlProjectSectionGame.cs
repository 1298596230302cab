/*
 * XML section with the BsStartupEdition and BsToggleOverrideEdition attributes.
 */
using System.Xml.Serialization;
using Magic.Game.Common.User;

[XmlType("ProjectSectionGame")]
public class XmlProjectSectionGame : XmlSection
{
	[XmlAttribute]
	public string BsStartupEdition;

	[XmlAttribute]
	public bool BsToggleOverrideEdition;
}
