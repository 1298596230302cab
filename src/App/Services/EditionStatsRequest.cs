/*
 * Network command that sends a data string and an edition name; Execute succeeds when no error is
 * set.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class EditionStatsRequest : NetworkCommand
	{
	   public EditionStatsRequest(State state, string data, string edition)
	   : base(state, "stats_diga")
	   {
	      A("data", data);
	      A("edition", edition);
	   }
	
	   public override bool Execute()
	   {
	      return !HasError();
	   }
	}
}
