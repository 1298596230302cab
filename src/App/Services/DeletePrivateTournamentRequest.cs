/*
 * Network command that deletes a private tournament by id, sent under the key ptid; Execute
 * succeeds when no error is set.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class DeletePrivateTournamentRequest : NetworkCommand
	{
	   public DeletePrivateTournamentRequest(State state, int tournamentId)
	   : base(state, "deleteprivatetournament")
	   {
	      A("ptid", tournamentId);
	   }
	
	   public override bool Execute()
	   {
	      return !HasError();
	   }
	}
}
