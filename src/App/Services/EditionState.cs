using System.Linq;
using AppCore;

namespace App.Services
{
	// The edition the game runs as (tracks, locations, languages), the package's game settings, and whether the
	// launcher found a newer main bundle.
	public class EditionState : b.AppConfigLoader
	{
		private XmlAppEdition edition;
		public bool UpdateRequired;

		public XmlAppEdition Edition
		{
			get { return edition; }
		}

		public XmlGameSettingsBase GameSettings
		{
			get { return Package.GameSettings; }
		}

		// selects the edition
		public void SelectEdition(string id)
		{
			// Must run before the track lookups, which read edition without a null check.
			edition = ConfigApp.Get<XmlAppSectionEditions>().GetEdition(id);
			GameLog.Log(LogCat.STATE, "edition: " + id);
		}

		// a newer main bundle is out (the launcher's version hash)
		public void SetUpdateRequired(bool updateRequired)
		{
			UpdateRequired = updateRequired;
		}

		// the package id
		public string GetTemplateId()
		{
			return Package.TemplateId;
		}

		// the client version told to the game server
		public string GetClientVersion()
		{
			return BuildInfo.MainBundleVersion.ToString();
		}

		// the id of the edition's track; -1 for none
		public int GetTrackId(string trackName)
		{
			// -1 when the edition has no track of that name.
			XmlAppTrack track = edition.GetTrack(trackName);
			return track != null ? track.Id : -1;
		}

		// the name of the edition's track with the id
		public string GetTrackName(int trackId)
		{
			// Null when no track has the id; with duplicate ids the first one wins.
			return edition.GetTracks().Where(t => t.Id == trackId).Select(t => t.Name).FirstOrDefault();
		}
	}
}
