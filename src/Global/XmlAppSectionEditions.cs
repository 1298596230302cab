/*
 * Maps edition ids to their settings and resolves each edition's comma-separated track list
 * against the project's track definitions. GetTracks builds the list once and caches it in
 * TrackCache, and GetTrack searches that cache. Premium and bonus flags come from the game
 * settings of the current EditionState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Magic.Game.Common.User;

[XmlType("AppSectionEditions")]
public class XmlAppSectionEditions : XmlSection
{
	[XmlArray]
	public XmlAppEdition[] Editions;

    public XmlAppEdition GetEdition (string editionId)
    {
        // Exact, case-sensitive id match; returns null when absent.
        return Editions.Where ((g) => g.Id.Equals(editionId)).FirstOrDefault ();
    }
}

[XmlType("Location")]
public class XmlAppLocation
{
	[XmlAttribute]
	public int Id;


	[XmlAttribute]
	public string Flag;
}
///<summary>
/// Editions contain the tracks eligble for different tournament types.
///
/// A configured track is only used if it has no game id or its game id matches the running game.
///
/// Within an edition, there can be multiple 'Locations', each assigning a country flag.
/// </summary>
[XmlType("Edition")]
public class XmlAppEdition
{
	[XmlAttribute]
	public string Id;

	[XmlAttribute]
	public string Culture;

	[XmlAttribute]
	public int Country;

	[XmlAttribute]
	public string Flag = string.Empty;

	[XmlArrayItem("Language")]
	[XmlArray]
	public string[] Languages;

	[XmlAttribute]
	public string Tracks;

    public XmlAppLocation[] Locations = new XmlAppLocation[0];

    public string GetLocationFlag(int id)
    {
        // Returns the first matching location's flag, or an empty string.
        foreach (XmlAppLocation l in Locations.Where((loc) => id == loc.Id))
        {
            return l.Flag;
        }
        return string.Empty;
    }

    protected List<XmlAppTrack> TrackCache;

    public XmlAppTrack GetTrack(string trackName)
    {
        return (TrackCache ?? (TrackCache = GetTracks())).FirstOrDefault((t) => t.Name.Equals(trackName));
    }

    public XmlTrackActivatorContainer TrackActivation;

	public List<XmlAppTrack> GetTracks ()
	{
	    if (TrackCache != null)
	    {
	        return TrackCache;
	    }

	    // The cache is set before it is filled, so an empty list is cached too and later changes
	    // to Tracks are not seen.
	    TrackCache = new List<XmlAppTrack>();

		if (!string.IsNullOrEmpty(Tracks))
		{
		    var projectTracks = ConfigApp.Get<XmlAppSectionTracks>();
		    var gameId = State.GetState<b.AppConfigLoader>().GameId;
			var gameSettings = (XmlGameSettings) State.GetState<App.Services.EditionState>().GameSettings;
		    foreach (string trackName in Tracks.Split(new[]{','}))
			{
			    var tn = trackName.Trim();
			    var tracks = projectTracks.Tracks.Where ( t => t.Name == tn && (string.IsNullOrEmpty ( t.GameId ) || t.GameId == gameId) ).ToList();
                int i = 0;
                // The loop skips candidates without a GameId but never goes past the last one, so
                // a game-specific entry wins and otherwise the last candidate is used. Example:
                // [generic, specific] picks index 1, and [generic] picks index 0.
                for ( ;i<tracks.Count-1 && string.IsNullOrEmpty(tracks[i].GameId); i++){}
			    // Names without any candidate are skipped silently.
			    if (i<tracks.Count)
			    {
			        XmlAppTrack t = tracks[i];
                    // Premium uses a substring test on the raw PremiumTracks string, while bonus
                    // compares trimmed comma-separated entries exactly.
                    t.IsPremium = gameSettings.PremiumTracks.Contains(tn);
                    t.IsBonus = gameSettings.BonusTracks.Split(',').Any(s => s.Trim() == tn);
                    TrackCache.Add(t);
			    }
			}
		}
		else
		{
			AppCore.GameLog.LogWarning("No tracks configured in Editions.xml", null);
		}
		return TrackCache;
	}
}
