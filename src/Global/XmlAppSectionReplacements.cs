/*
 * Root XML section holding the replacement groups as a Groups array.
 */
using Magic.Gui.Unity;
using Magic.Game.Common;
using System.Xml.Serialization;

[XmlType("AppSectionReplacements")]
public class XmlAppSectionReplacements : XmlSection
{
	[XmlArray]
	public XmlAppReplacementGroup[] Groups;
}
