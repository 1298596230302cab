/*
 * Network command that fetches a player's achievements by nick. Response field 0 is kept as
 * RawVersion, and fields 1, 2 and 3 hold parenthesized tuples of two, five and six numbers. Each
 * tuple becomes a PairEntry, LevelEntry or WeatherEntry through the same regex-and-ParseInt
 * pattern, and a successful Execute builds all three lists anew.
 */
namespace App.Services
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class GetAchievementsRequest : NetworkCommand
	{
	   public List<WeatherEntry> WeatherEntries;
	
	   public string RawVersion;
	
	   public List<LevelEntry> LevelEntries;
	
	   public List<PairEntry> PairEntries;
	
	   public GetAchievementsRequest(string nick)
	   : base(null, "getachievements")
	   {
	      A("nick", nick);
	   }
	
	   public override bool Execute()
	   {
	      if (!HasError())
	      {
	         GetField("0", out RawVersion);
	         string pairData;
	         GetField("1", out pairData);
	         string levelData;
	         GetField("2", out levelData);
	         string weatherData;
	         GetField("3", out weatherData);
	         PairEntries = new List<PairEntry>();
	         LevelEntries = new List<LevelEntry>();
	         WeatherEntries = new List<WeatherEntry>();
	         // Two groups of digits, '-' or '?': "(5,2)(6,3)" gives pairs with Id 5, Level 2 and
	         // Id 6, Level 3. Tuples of another size in this field do not match and are dropped.
	         MatchCollection pairMatches = Regex.Matches(pairData, "\\(([-?\\d]*),([-?\\d]*)\\)");
	         foreach (System.Text.RegularExpressions.GroupCollection pairGroups in pairMatches.Cast<Match>().Select(delegate(Match match)
	         {
	            return match.Groups;
	         }))
	         {
	            PairEntry pairEntry = new PairEntry();
	            pairEntry.Id = GameLog.ParseInt(pairGroups[1].Value, -1, 10);
	            pairEntry.Level = GameLog.ParseInt(pairGroups[2].Value, -1, 10);
	            PairEntries.Add(pairEntry);
	         }
	
	         // Five groups, read in the order Id, Level, Weather, From, To, which is the same
	         // layout AchievementConfigEntry uses.
	         MatchCollection levelMatches = Regex.Matches(levelData, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)");
	         foreach (System.Text.RegularExpressions.GroupCollection levelGroups in levelMatches.Cast<Match>().Select(delegate(Match match)
	         {
	            return match.Groups;
	         }))
	         {
	            LevelEntry levelEntry = new LevelEntry();
	            levelEntry.Id = GameLog.ParseInt(levelGroups[1].Value, -1, 10);
	            levelEntry.Level = GameLog.ParseInt(levelGroups[2].Value, -1, 10);
	            levelEntry.Weather = GameLog.ParseInt(levelGroups[3].Value, -1, 10);
	            levelEntry.From = GameLog.ParseInt(levelGroups[4].Value, -1, 10);
	            levelEntry.To = GameLog.ParseInt(levelGroups[5].Value, -1, 10);
	            LevelEntries.Add(levelEntry);
	         }
	
	         // Six groups; the sixth is Rank, so "(1,2,0,10,20,3)" gives Rank 3.
	         MatchCollection weatherMatches = Regex.Matches(weatherData, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)");
	         foreach (System.Text.RegularExpressions.GroupCollection weatherGroups in weatherMatches.Cast<Match>().Select(delegate(Match match)
	         {
	            return match.Groups;
	         }))
	         {
	            WeatherEntry weatherEntry = new WeatherEntry();
	            weatherEntry.Id = GameLog.ParseInt(weatherGroups[1].Value, -1, 10);
	            weatherEntry.Level = GameLog.ParseInt(weatherGroups[2].Value, -1, 10);
	            weatherEntry.Weather = GameLog.ParseInt(weatherGroups[3].Value, -1, 10);
	            weatherEntry.From = GameLog.ParseInt(weatherGroups[4].Value, -1, 10);
	            weatherEntry.To = GameLog.ParseInt(weatherGroups[5].Value, -1, 10);
	            weatherEntry.Rank = GameLog.ParseInt(weatherGroups[6].Value, -1, 10);
	            WeatherEntries.Add(weatherEntry);
	         }
	
	         return true;
	      }
	
	      // On error the lists are left as they were, which is null if no Execute has succeeded
	      // yet.
	      return false;
	   }
	}
}
