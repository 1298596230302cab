/*
 * Runs the network exchange that follows a race and picks the next state from its outcome. On
 * enable it resets the track request on RaceState, queues a TrackRecordCommand and a GhostSettings
 * command on NetworkTransferState for qualifying, tournament or private tournament races, then
 * opens that transfer as a child. When the transfer closes and is no longer connecting, returned
 * ghost data and entries go to RaceState, and a returned track record initializes the race and
 * switches to RaceRacingState.
 */
using App.Services;
using Client;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;

namespace App.Skiing
{
	public class PostRaceState : State
	{
		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			NetworkTransferState networkTransfer = child as NetworkTransferState;
			// Any other child closing, or a transfer that is still connecting, falls through to
			// the race start menu.
			if (networkTransfer != null && !networkTransfer.IsConnecting())
			{
				RaceState raceState = State.GetState<RaceState>();
				GhostSettings command = networkTransfer.GetCommand<GhostSettings>();
				if (command != null)
				{
					raceState.RequestTrack(command.GhostData);
					raceState.GetTrackName();
					raceState.PendingEntries = command.Entries;
				}
				TrackRecordCommand command2 = networkTransfer.GetCommand<TrackRecordCommand>();
				// Only a returned track record moves on to racing; without one no state change
				// happens here.
				if (command2 != null)
				{
					raceState.Initialize(command2.EntryId, command2.TimeLimit);
					ProceedWithAssetsReallocation();
					return;
				}
			}
			else
			{
				ProceedWithController();
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			RaceState raceState = State.GetState<RaceState>();
			raceState.RequestTrack(null);
			raceState.GetTrackName();
			if (((App.Menus.RaceState)raceState).GetRaceType() == RaceType.QUALIFYING)
			{
				State.GetState<NetworkTransferState>().AddCommand(new TrackRecordCommand(null, raceState.Laps, (int)raceState.GetWeather(), ((App.Menus.RaceState)raceState).GetGameMode()));
				State.GetState<NetworkTransferState>().AddCommand(new GhostSettings(null, raceState.GhostMode, raceState.GhostParam, raceState.Laps, (int)raceState.GetWeather(), ((App.Menus.RaceState)raceState).GetGameMode()));
			}
			else if (((App.Menus.RaceState)raceState).GetRaceType() == RaceType.TOURNAMENT || ((App.Menus.RaceState)raceState).GetRaceType() == RaceType.PRIVATETOURNAMENT)
			{
				// The private flag tells the two tournament kinds apart in both commands.
				bool type = ((App.Menus.RaceState)raceState).GetRaceType() == RaceType.PRIVATETOURNAMENT;
				State.GetState<NetworkTransferState>().AddCommand(new TrackRecordCommand(null, ((App.Menus.RaceState)raceState).GetTrackId(), type));
				State.GetState<NetworkTransferState>().AddCommand(new GhostSettings(null, raceState.GhostMode, raceState.GhostParam, ((App.Menus.RaceState)raceState).GetTrackId(), type));
			}
			// Other race types queue no commands but still open the transfer child.
			AddChild<NetworkTransferState>();
		}

		protected virtual void ProceedWithController()
		{
			ChangeState(State.GetState<RaceStartMenu>());
		}

		protected virtual void ProceedWithAssetsReallocation()
		{
			ChangeState(State.GetState<RaceRacingState>());
		}
	}
}
