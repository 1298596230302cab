using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;

// The user config of this game: first-run dialogs, options, loading hints, ghost options and the own training
// ghosts, over the common user config. The AppConfig section GameUserConfig holds its defaults.
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
	// the race types as the loading screen tells them apart
	public static class RaceTypeId
	{
		public const int TRAINING = (int)Magic.Game.Common.User.RaceType.TRAINING;
		public const int QUALIFICATION = (int)Magic.Game.Common.User.RaceType.QUALIFYING;
	}

	// the ghost of the user's best training race on a track, in a weather and game mode
	[XmlType("GhostData")]
	public class GhostDataPair
	{
		[XmlAttribute]
		public string Track;

		[XmlAttribute]
		public Weather Weather;

		[XmlAttribute]
		public GameMode GameMode;

		public string Data;
	}

	[XmlAttribute]
	public bool AcceptedLicense;

	[XmlAttribute]
	public bool LocationChosen;

	[XmlAttribute]
	public int MainMenuVisits;

	[XmlAttribute]
	public bool Vibration = true;

	[XmlAttribute]
	public bool ShowControlHint = true;

	[XmlAttribute]
	public bool FirstPerson;

	[XmlAttribute]
	public bool ShowGhost = true;

	[XmlAttribute]
	public string GhostMode;

	[XmlAttribute]
	public string GhostParam;

	[XmlAttribute]
	public string LastActivatedTrack;

	[XmlAttribute]
	public string LastLoadingHint;

	public List<string> SeenLoadingHints = new List<string>();

	public List<GhostDataPair> TrainingGhosts = new List<GhostDataPair>();
}
