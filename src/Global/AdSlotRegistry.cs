using App.Menus;
using App.Services;
using AppCore;
using Client;
using Magic.Game.Common.User;

// The ad slots of the screens and the statistics of the session. The ad bundles (Ads_<edition>) are not part of
// this build (AdBundleLoader refuses them), so filling the slots of a newly opened screen finds no banners. The races'
// statistics are kept in the user config until the start sends them to the server as the edition statistics.
public class AdSlotRegistry : State
{
	// the statistics of the session's races
	public class Tracker
	{
		public int Races;

		/// <summary>
		/// Laps, attempts and bonus are not written into the line. Races counts only this session's
		/// races.
		/// </summary>
		public void ReportRace(int laps, int trackId, int weather, GameMode gameMode, RaceType raceType, int time, int distance, int attempts, int finished, int bonus, int topSpeed, int checkpoint, int checkpointCount)
		{
			Races++;
			string stats = string.Format("track {0} weather {1} {2} {3} time {4} ms distance {5} finished {6} top speed {7} checkpoint {8}/{9}", trackId, weather, gameMode, raceType, time, distance, finished, topSpeed, checkpoint, checkpointCount);
			GameLog.Log(LogCat.STATE, "race " + Races + ": " + stats);
			// Lines are appended to the user config and stay there until OnStatsSent clears them.
			State.GetState<UserConfigState>().GetConfig().ProfileStats.Add(stats);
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
	public void Refresh()
	{
		GameLog.Log(LogCat.STATE, "ad slots: no ad bundle loaded, no banners");
	}

	// at the start: the statistics kept since the last start go to the server (a guest's without a session)
	public override void OnEnable2()
	{
		base.OnEnable2();
		// All kept lines are sent as one newline-joined request.
		EditionStatsRequest stats = new EditionStatsRequest(null, string.Join("\n", GetState<UserConfigState>().GetConfig().ProfileStats), GetState<EditionState>().Edition.Id);
		// The default profile has no session, so the request is queued as an offline command.
		if (GetState<ProfileManager>().GetConfig().IsDefaultProfile) {
			GetState<NetworkTransferState>().AddOfflineCommand(stats);
		} else {
			GetState<NetworkTransferState>().AddCommand(stats);
		}
		AddChild<NetworkTransferState>();
	}

	// the edition statistics reached the server
	public void OnStatsSent()
	{
		GameLog.Log(LogCat.STATE, "edition statistics sent");
		// Lines are cleared only after the server has them, then saved, so unsent lines survive a
		// restart.
		GetState<UserConfigState>().GetConfig().ProfileStats.Clear();
		GetState<UserConfigState>().Save();
	}
}
