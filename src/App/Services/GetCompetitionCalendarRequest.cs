/*
 * Network command that reads the competition calendar for an edition. When there are more than two
 * response fields, it turns field 0 from milliseconds since 1970-01-01 UTC into a local StartDate
 * and reads EditionName from field 1.
 */
namespace App.Services
{
	using System;
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class GetCompetitionCalendarRequest : NetworkCommand
	{
	   public DateTime StartDate;
	
	   public string EditionName;
	
	   public double ClientTime;
	
	   public GetCompetitionCalendarRequest(State state, string edition)
	   : base(state, "getcompetitioncalendar")
	   {
	      A("edition", edition);
	   }
	
	   public override bool Execute()
	   {
	      if (!HasError())
	      {
	         int count = GetFieldCount();
	         // With two fields or fewer, Execute still succeeds but leaves StartDate, EditionName
	         // and ClientTime at their defaults. A non-numeric field 0 makes long.Parse throw.
	         if (count > 2)
	         {
	            string startText;
	            GetField(0, out startText);
	            long startMillis = long.Parse(startText);
	            GetCompetitionCalendarRequest self = this;
	            System.DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
	            self.StartDate = epoch.AddMilliseconds((double)startMillis).ToLocalTime();
	            ClientTime = GameLog.g();
	            GetField(1, out EditionName);
	         }
	
	         return true;
	      }
	
	      return false;
	   }
	}
}
