using AppCore;
using Magic.Game.Common.User;

// The ad slots of the screens and the statistics of the session. The ad bundles (Ads_<edition>) are not part of
// this build (AdBundleLoader refuses them), so filling the slots of a newly opened screen finds no banners.
public class AdSlotRegistry : State
{
	// the statistics of the session's races
	public class Tracker
	{
		public int Races;

		public void ReportRace(int laps, int trackId, int weather, GameMode gameMode, RaceType raceType, int time, int distance, int attempts, int finished, int bonus, int topSpeed, int checkpoint, int checkpointCount)
		{
			Races++;
			GameLog.B(LogCat.STATE, string.Format("race {0}: track {1} weather {2} {3} {4} time {5} ms distance {6} finished {7} top speed {8} checkpoint {9}/{10}", Races, trackId, weather, gameMode, raceType, time, distance, finished, topSpeed, checkpoint, checkpointCount));
		}
	}

	public class Session
	{
		private readonly Tracker tracker = new Tracker();

		public Tracker GetTracker()
		{
			return tracker;
		}
	}

	private readonly Session session = new Session();

	public Session GetSession()
	{
		return session;
	}

	// fills the ad slots of the screens open
	public void f()
	{
		GameLog.B(LogCat.STATE, "ad slots: no ad bundle loaded, no banners");
	}

	public void Refresh()
	{
		f();
	}

	// the edition statistics reached the server
	public void d()
	{
		GameLog.B(LogCat.STATE, "edition statistics sent");
	}
}
