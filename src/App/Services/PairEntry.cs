/*
 * Two-number achievement tuple from field 1 of GetAchievementsRequest, adding nothing to the
 * inherited Id and Level.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class PairEntry : EntryBase
	{
	   public PairEntry()
	   {
	      Id = 0;
	      Level = 0;
	   }
	
	   public PairEntry(int id, int level)
	   {
	      Id = id;
	      Level = level;
	   }
	}
}
