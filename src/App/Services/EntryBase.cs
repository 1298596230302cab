/*
 * Base for the parsed achievement entries, holding the id and level that PairEntry, LevelEntry and
 * WeatherEntry share; both default to 0.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class EntryBase
	{
	   public int Id;
	
	   public int Level;
	
	   public EntryBase()
	   {
	      Id = 0;
	      Level = 0;
	   }
	
	   public EntryBase(int id, int level)
	   {
	      Id = id;
	      Level = level;
	   }
	}
}
