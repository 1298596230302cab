/*
 * Per-game settings attributes. XmlAppEdition.GetTracks reads BonusTracks as a comma-separated
 * list and searches PremiumTracks as plain text.
 */
using System.Xml.Serialization;
using Magic.Game.Common.User;

[XmlType("GameSettings")]
[XmlDynamicType]
public class XmlGameSettings : XmlGameSettingsBase
{
    [XmlAttribute]
    public string GameId;

    [XmlAttribute]
    public string AdMobId = string.Empty;

    [XmlAttribute]
    public string BonusTracks = string.Empty;

    [XmlAttribute]
    public string FbAppId = string.Empty;

    [XmlAttribute]
    public string FlurryId = string.Empty;

    [XmlAttribute]
    public string PremiumTracks = string.Empty;
}
