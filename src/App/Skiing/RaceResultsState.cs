/*
 * Uploads a finished online race and waits for the reply before showing results. OnEnable2 queues
 * a result submission, and for qualifying or tournament races also rank, entry and ghost requests,
 * on the shared NetworkTransferState, adds it as a child and clears the RaceState entry and
 * pending track. When the transfer child closes, OnChildClosed copies the returned ranks, ghost,
 * entry and bonus data into RaceState and RaceResultsPage and opens that page. If the transfer is
 * still connecting, or another child closes, it goes back to RaceStartMenu.
 */
using App.Menu;
using AppCore;
using Client;
using Magic.Game.Common.User;
using UnityEngine;
using App.Services;
using App.Menus;

namespace App.Skiing
{
    public class RaceResultsState : State
    {
        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            NetworkTransferState transfer = child as NetworkTransferState;
            // A transfer that is still connecting is handled like any other closing child.
            if ((transfer != null) && !transfer.IsConnecting())
            {
                var state = State.GetState<RaceState>();
                var state2 = State.GetState<RaceResultsPage>();
                VehicleSettingsGroup rankCommand = transfer.GetCommand<VehicleSettingsGroup>();
                // Each reply is optional; only commands that came back update state.
                if (rankCommand != null)
                {
                    state2.OtherRanks = rankCommand.OtherRanks;
                    state2.OnlineRanks = rankCommand.OnlineRanks;
                }
                GhostSettings ghostCommand = transfer.GetCommand<GhostSettings>();
                if (ghostCommand != null)
                {
                    // The ghost and entries for the next race are stored on RaceState, where
                    // UpdateHud reads entries 0 and 1.
                    state.RequestTrack(ghostCommand.GhostData);
                    state.PendingEntries = ghostCommand.Entries;
                }
                EntryCommand entryCommand = transfer.GetCommand<EntryCommand>();
                if (entryCommand != null)
                {
                    // A new entry id and time limit replace the ones cleared in OnEnable2.
                    state.Initialize(entryCommand.EntryId, entryCommand.TimeLimit);
                }
                SubmitResultCommand resultCommand = transfer.GetCommand<SubmitResultCommand>();
                if (resultCommand != null)
                {
                    state2.BonusCode = resultCommand.BonusCode;
                    state2.BonusMessages = resultCommand.BonusMessages;
                    state2.PendingBestTimeMessage = resultCommand.BestTimeMessage;
                    state2.CompetitionIds = resultCommand.CompetitionIds;
                    state2.RankIds = resultCommand.RankIds;
                    ChangeState(State.GetState<RaceResultsPage>());
                    return;
                }
                ChangeState(State.GetState<RaceResultsPage>());
            }
            else
            {
                ChangeState(State.GetState<RaceStartMenu>());
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            RaceState race = State.GetState<RaceState>();
            SubmitResultCommand.ResultPayload payload;
            payload = default(SubmitResultCommand.ResultPayload);
            App.Menus.RaceData raceData = race.GetController().GetSkier().Race;
            // A zero credit is only logged; the submission still goes out.
            if (raceData.Credit == 0)
            {
                GameLog.LogWarning("Credit in race data is 0", null);
            }
            payload.Credit = raceData.Credit;
            payload.Data = raceData.Serialize();
            payload.Time = raceData.FinalTime;
            XmlAppEdition edition = State.GetState<EditionState>().Edition;
            // Available when the edition lists at least one location, else None.
            VehicleSettingsGroup.LocationMode locationMode = (edition.Locations.Length <= 0) ? VehicleSettingsGroup.LocationMode.None : VehicleSettingsGroup.LocationMode.Available;
            State.GetState<NetworkTransferState>().AddCommand(new SubmitResultCommand(null, payload));
            // Qualifying requests are keyed by laps, weather and game mode; tournament ones by
            // track id and whether the tournament is private.
            if (((App.Menus.RaceState)race).GetRaceType() == Magic.Game.Common.User.RaceType.QUALIFYING)
            {
                State.GetState<NetworkTransferState>().AddCommand(new VehicleSettingsGroup(null, race.Laps, (int) race.GetWeather(), this.GetAdSlot(), ((App.Menus.RaceState)race).GetGameMode(), locationMode));
                State.GetState<NetworkTransferState>().AddCommand(new EntryCommand(null, race.Laps, (int) race.GetWeather(), ((App.Menus.RaceState)race).GetGameMode()));
                State.GetState<NetworkTransferState>().AddCommand(new GhostSettings(null, race.GhostMode, race.GhostParam, race.Laps, (int) race.GetWeather(), ((App.Menus.RaceState)race).GetGameMode()));
            }
            else if ((((App.Menus.RaceState)race).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT) || (((App.Menus.RaceState)race).GetRaceType() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT))
            {
                bool isPrivate = ((App.Menus.RaceState)race).GetRaceType() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT;
                State.GetState<NetworkTransferState>().AddCommand(new VehicleSettingsGroup(null, ((App.Menus.RaceState)race).GetTrackId(), this.GetAdSlot(), locationMode));
                State.GetState<NetworkTransferState>().AddCommand(new EntryCommand(null, ((App.Menus.RaceState)race).GetTrackId(), isPrivate));
                State.GetState<NetworkTransferState>().AddCommand(new GhostSettings(null, race.GhostMode, race.GhostParam, ((App.Menus.RaceState)race).GetTrackId(), isPrivate));
            }
            this.AddChild<NetworkTransferState>();
            // The entry and pending track are cleared once the commands are built, so only a reply
            // in OnChildClosed sets them again.
            race.Initialize(0, 0f);
            race.RequestTrack(null);
        }

        private int GetAdSlot()
        {
            // Returns 7 when the ad manager reports a result, else 9.
            if (State.GetState<AdMobPluginManager>().HasResult())
            {
                return 7;
            }
            return 9;
        }
    }
}
