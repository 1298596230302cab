/*
 * Network command that schedules a private tournament from a start time, a fixed duration, a
 * tournament id and optional properties; properties are passed on only when non-empty.
 */
namespace App.Services
{
	using System;
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class CreatePrivateTournamentRequest : NetworkCommand
	{
	   /// <summary>
	   /// Values are seconds, e.g. Minutes15 = 15 × 60 = 900, and are sent as that integer.
	   /// </summary>
	   public enum Duration
	   {
	      Minutes15 = 900,
	
	      Minutes30 = 1800,
	
	      Minutes60 = 3600,
	
	      Minutes120 = 7200,
	
	      Minutes240 = 14400
	   }
	
	   public CreatePrivateTournamentRequest(State state, DateTime startTime, Duration duration, int tournamentId, string properties)
	   : base(state, "createprivatetournament")
	   {
	      DateTime utcStart = startTime.ToUniversalTime();
	      System.DateTime epoch = new DateTime(1970, 1, 1);
	      // Ticks are 100 ns, so dividing the tick difference by 10000 gives milliseconds since
	      // 1970-01-01 UTC; 00:00:01 UTC on that day yields 1000. ToUniversalTime treats an
	      // Unspecified kind as local time.
	      long startMillis = (utcStart.Ticks - epoch.Ticks) / 10000L;
	      A("starttime", startMillis);
	      A("duration", (int)duration);
	      A("tournamentid", tournamentId);
	      if (!string.IsNullOrEmpty(properties))
	      {
	         A("properties", properties);
	      }
	   }
	
	   public override bool Execute()
	   {
	      return !HasError();
	   }
	}
}
