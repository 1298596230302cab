using System.Collections.Generic;
using AppCore;
using Client;
using Magic.Game.Common.Profile;

namespace App.Services
{
	// The player's achievements as the server last reported them (best level per id, and the levels reached per
	// weather), plus the triggered ones the profile adds for display.
	public class AchievementManager : State
	{
		public List<PairEntry> AchievementDefinitions = new List<PairEntry>();
		public List<LevelEntry> Levels = new List<LevelEntry>();
		public List<WeatherEntry> Weathers = new List<WeatherEntry>();
		private string reportedNick;

		// the achievements of the current online player were not fetched yet
		public bool ShouldReport()
		{
			XmlProfile profile = GetState<ProfileManager>().GetConfig();
			return !profile.IsDefaultProfile && profile.Player.Nickname != reportedNick;
		}

		public void SetAchievements(List<PairEntry> pairs, List<LevelEntry> levels, List<WeatherEntry> weathers)
		{
			reportedNick = GetState<ProfileManager>().GetConfig().Player.Nickname;
			AchievementDefinitions = pairs;
			Levels = levels;
			Weathers = weathers;
			GetState<ProfileManager>().GetConfig().Achievements.ApplyTriggeredAchievements();
		}

		public void Refresh()
		{
			foreach (PairEntry entry in AchievementDefinitions) {
				GameLog.A(LogCat.ACHIEVEMENTS, "achievement " + entry.Id + " level " + entry.Level);
			}
		}
	}
}
