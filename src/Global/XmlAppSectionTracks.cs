/*
 * XML definitions of the project's tracks; XmlAppEdition.GetTracks selects among them by name and
 * GameId.
 */
using System.Xml.Serialization;

[XmlType("AppSectionTracks")]
public class XmlAppSectionTracks : XmlSection
{
	[XmlArray]
	public XmlAppTrack[] Tracks;
}

[XmlType("Airfriction")]
public class XmlAppTrackAirfriction
{
	[XmlAttribute]
	public int Position;

	/// <summary>
	/// The friction value is the element's text, while Position is an attribute.
	/// </summary>
	[XmlText]
	public float Friction;
}

[XmlType("Track")]
public class XmlAppTrack
{
	[XmlAttribute]
	public int Id;

	[XmlAttribute]
	public string Name;

	[XmlAttribute]
	public string GameId;

	[XmlAttribute]
	public float SplineStartPos;

    [XmlArrayItem("Checkpoint")]
    [XmlArray]
    public int[] Checkpoints = null;

    [XmlArray]
	public XmlAppTrackAirfriction[] Airfrictions = null;

    /// <summary>
    /// Set by XmlAppEdition.GetTracks from XmlGameSettings.
    /// </summary>
    public bool IsPremium;

    public bool IsBonus;
}
