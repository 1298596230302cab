/*
 * Parsed five-number achievement tuple from field 2 of GetAchievementsRequest: the inherited Id
 * and Level plus Weather, From and To, in tuple order.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class LevelEntry : EntryBase
	{
	   public int Weather;
	
	   public int From;
	
	   public int To;
	
	   public LevelEntry()
	   {
	   }
	
	   public LevelEntry(int id, int level, int weather, int from, int to)
	   {
	      Id = id;
	      Level = level;
	      Weather = weather;
	      From = from;
	      To = to;
	   }
	}
}
