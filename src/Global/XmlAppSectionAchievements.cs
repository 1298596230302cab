/*
 * XML section listing achievement definitions by kind. Each kind is an array of elements whose
 * values are attributes.
 */
using UnityEngine;
using System.Linq;
using System.Xml.Serialization;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;

/** 
 * "Type definitions" describing different achievements.
 */

[XmlType("AppSectionAchievements")]
public class XmlAppSectionAchievements : XmlSection {

    [XmlArray]
    public XmlAppCollectibleAchievement[] Collectibles;

    [XmlArray]
    public XmlAppTournamentAchievement[] Tournaments;

    [XmlArray]
    public XmlAppTriggeredAchievement[] Triggereds;

    [XmlArray]
    public XmlAppAchievementLevel[] Levels;

    [XmlArray]
    public XmlAppAchievementTrack[] Tracks;

    public XmlAppTriggeredAchievement GetTriggered(int id) {
        // Ids are strings compared with id.ToString(), so 7 matches "7" but not "07". Returns null
        // when nothing matches, and throws if Triggereds was never populated.
        return Triggereds.Where((g) => g.Id.Equals(id.ToString())).FirstOrDefault();
    }
}

[XmlType("Collectible")]
public class XmlAppCollectibleAchievement {
    [XmlAttribute]
    public string Icon;

    [XmlAttribute]
    public string Id;

    [XmlAttribute]
    public int Weather;
}

[XmlType("Triggered")]
public class XmlAppTriggeredAchievement {
    [XmlAttribute]
    public string Icon;

    [XmlAttribute]
    public string Id;

    [XmlAttribute]
    public int Rating;
}

[XmlType("Tournament")]
public class XmlAppTournamentAchievement {
    [XmlAttribute]
    public string Icon;

    [XmlAttribute]
    public string Id;

    [XmlAttribute]
    public int Rating;

    [XmlAttribute]
    public int Ranking;
}

[XmlType("Level")]
public class XmlAppAchievementLevel {
    [XmlAttribute]
    public string Icon;

    [XmlAttribute]
    public string Id;

    [XmlAttribute]
    public int Index;

    [XmlAttribute]
    public int Rating;
}

[XmlType("Track")]
public class XmlAppAchievementTrack {
    [XmlAttribute]
    public string Name;
}
