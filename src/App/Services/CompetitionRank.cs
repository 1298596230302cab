namespace App.Services
{
	// The player's standing in a competition (tournament): qualified, best time (ms) and rank.
	public class CompetitionRank
	{
		/// <summary>
		/// CompetitionRanksMessage keys its Ranks by this value, so a repeated edition replaces the
		/// earlier row.
		/// </summary>
		public int Edition;
		public bool IsAvailable;
		public int Time;
		public int Position;
		public bool HideTime;
	}
}
