/*
 * Network command that fetches the achievement configuration and turns response field "0" into
 * AchievementConfigEntry items, one for each parenthesized tuple of five numbers.
 */
namespace App.Services
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class GetAchievementConfigRequest : NetworkCommand
	{
	   public List<AchievementConfigEntry> Achievements;
	
	   public GetAchievementConfigRequest()
	   : base(null, "getachievementconfig")
	   {
	   }
	
	   public override bool Execute()
	   {
	      if (!HasError())
	      {
	         Achievements = new List<AchievementConfigEntry>();
	         string values;
	         GetField("0", out values);
	         GameLog.Print("values: " + values);
	         // Each group matches a possibly empty run of digits, '-' or '?', so
	         // "(3,1,0,10,20)(4,2,1,-1,5)" yields two entries. Text between tuples and tuples with
	         // another count do not match and are skipped silently. Each value goes to
	         // GameLog.ParseInt with -1 and 10 as its other arguments.
	         System.Text.RegularExpressions.MatchCollection matches = Regex.Matches(values, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)");
	         foreach (System.Text.RegularExpressions.GroupCollection groups in matches.Cast<Match>().Select(delegate(Match match)
	         {
	            return match.Groups;
	         }))
	         {
	            AchievementConfigEntry entry = new AchievementConfigEntry();
	            entry.Id = GameLog.ParseInt(groups[1].Value, -1, 10);
	            entry.Level = GameLog.ParseInt(groups[2].Value, -1, 10);
	            entry.Weather = GameLog.ParseInt(groups[3].Value, -1, 10);
	            entry.From = GameLog.ParseInt(groups[4].Value, -1, 10);
	            entry.To = GameLog.ParseInt(groups[5].Value, -1, 10);
	            Achievements.Add(entry);
	         }
	
	         return true;
	      }
	
	      return false;
	   }
	}
}
