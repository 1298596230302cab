/*
 * Plain data holder for one achievement-configuration tuple of id, level, weather, from and to,
 * which GetAchievementConfigRequest fills from the server's list; ToString prints all five fields
 * for logging.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class AchievementConfigEntry
	{
	   public int Level;
	
	   public int To;
	
	   public int Id;
	
	   public int Weather;
	
	   public int From;
	
	   public AchievementConfigEntry()
	   {
	   }
	
	   public AchievementConfigEntry(int id, int level, int weather, int from, int to)
	   {
	      Id = id;
	      Level = level;
	      Weather = weather;
	      From = from;
	      To = to;
	   }
	
	   public override string ToString()
	   {
	      return "Id: " + Id + " Level: " + Level + " Weather: " + Weather + " From: " + From + " To: " + To;
	   }
	}
}
