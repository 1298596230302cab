/*
 * Parsed six-number achievement tuple from field 3 of GetAchievementsRequest. The constructor
 * takes Id, Level, Weather, From, To and Rank in tuple order, though the fields are declared in
 * another order.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class WeatherEntry : EntryBase
	{
	   public int Weather;
	
	   public int To;
	
	   public int Rank;
	
	   public int From;
	
	   public WeatherEntry()
	   {
	   }
	
	   public WeatherEntry(int id, int level, int weather, int from, int to, int rank)
	   {
	      Id = id;
	      Level = level;
	      Weather = weather;
	      From = from;
	      To = to;
	      Rank = rank;
	   }
	}
}
