using System;
using System.Collections.Generic;
using App.Menu;
using App.Menus;
using App.Services;
using App.Skiing;
using Client;
using Audio;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class OnlineRaceTests
	{
		private class Host : State
		{
		}

		// a crash and a missed flag disqualify in qualification and tournament races of the default mode only
		[Theory]
		[InlineData(GameMode.DEFAULT, RaceType.QUALIFYING, true)]
		[InlineData(GameMode.DEFAULT, RaceType.TOURNAMENT, true)]
		[InlineData(GameMode.DEFAULT, RaceType.TRAINING, false)]
		[InlineData(GameMode.MINIMODE_ROWDY, RaceType.QUALIFYING, false)]
		public void CrashAndMissedFlagDisqualifyPerRaceType(GameMode mode, RaceType raceType, bool disqualifies)
		{
			if (AppHost.Get() == null) {
				new GameObject("Game").AddComponent<AppHost>().OnEnable();
			}
			Host host = State.GetState<Host>();
			ControlNode.GetNode().AddChild(host);
			// Both reasons are tried in each case. Closing the children between rounds leaves no
			// disqualified state open for the next round.
			foreach (bool crash in new[] { true, false }) {
				host.AddChild<RaceRacingState>();
				RaceRules rules = RaceRules.Create(mode, raceType);
				if (crash) {
					rules.DisqualifyOnCrash();
				} else {
					rules.DisqualifyOnMissedFlag(null);
				}
				DisqualifiedState disqualified = State.GetState<DisqualifiedState>();
				Assert.Equal(disqualifies, disqualified.IsOpen());
				if (disqualifies) {
					Assert.Equal(crash ? DisqualifiedState.DisqualifiedReason.REASON_CRASH : DisqualifiedState.DisqualifiedReason.REASON_FLAGMISSED, disqualified.Reason);
				}
				host.CloseChildren();
			}
			ControlNode.GetNode().RemoveChild(host);
		}

		// a triggered achievement pops up with its title for five seconds
		[Fact]
		public void ATriggeredAchievementPopsUp()
		{
			if (AppHost.Get() == null) {
				new GameObject("Game").AddComponent<AppHost>().OnEnable();
			}
			ConfigApp.Load();
			AchievementPopupState popup = State.GetState<AchievementPopupState>();
			// The id is queued before the popup opens so that it shows at once.
			popup.PendingAchievementIds.Enqueue(1);
			AppHost.Get().AddChild(popup);
			Assert.Contains(Localizer.B("AchievementTri1"), popup.LabelTitle.GetLabel());
			Assert.Equal(Localizer.B("AchievementTriDesc1"), popup.TextDesc.GetLabel());
			// 160 frames of 1/30 s make about 5.33 s, just past the five seconds.
			for (int frame = 0; frame < 160; frame++) {
				Time.Advance(1f / 30f);
				popup.Update();
			}
			Assert.False(popup.IsOpen());
		}

		// the track selection with the race calendar already at hand (none is asked for), given by the test's own call
		// as nobody here has a signed one: Kiz open for qualification, its tournament running now; a player qualified
		// for it can start the tournament
		[Fact]
		public void TrackSelectionOffersTheRunningTournamentToAQualifiedPlayer()
		{
			lock (RaceScene.Lock) {
				if (AppHost.Get() == null) {
					new GameObject("Game").AddComponent<AppHost>().OnEnable();
				}
				RaceScene.Player();
				State.GetState<ProfileManager>().SelectProfile("anna", "secret");
				UserConfigState store = State.GetState<UserConfigState>();
				store.SetConfig(null);
				ControlNode.GetNode().AddChild(store);
				// now is in Unix milliseconds. 86400000 is a day and 3600000 an hour, so the
				// qualifier spans two days and the tournament two hours, both around now.
				long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
				RaceScene.Calendar(
					new XmlTrackActivatorEntry { Id = 1, TrackId = 1, WeatherId = 3, Enabled = true, StartTime = now - 86400000L, EndTime = now + 86400000L, IsQualifier = true },
					new XmlTrackActivatorEntry { Id = 2, TrackId = 1, WeatherId = 3, Enabled = true, StartTime = now - 3600000L, EndTime = now + 3600000L });
				// The key 2 is the tournament entry's id, and IsAvailable marks anna as qualified
				// for it.
				State.GetState<ModeGameMenu>().CompetitionRanks = new Dictionary<int, CompetitionRank> { { 2, new CompetitionRank { IsAvailable = true } } };
				TrackSelectionState selection = State.GetState<TrackSelectionState>();
				try {
					AppHost.Get().AddChild(selection);
					RaceScene.Frames(60);
					Assert.Equal("Kiz", selection.selectedTrack.TrackName);
					Assert.True(((Control)selection.ButtonTournament).Enabled());
				} finally {
					selection.Close();
					RaceScene.Calendar(null);
					State.GetState<ModeGameMenu>().CompetitionRanks = null;
				}
			}
		}

		// the results page of a qualification, as RaceResultsState opens it with the rankings the server sent: Ranking
		// switches between the regional and the national ranking, each shown in the same rows. The page reads the
		// selected track and the calendar, which the test supplies by its own call (Kiz, a decoded empty calendar).
		[Fact]
		public void RankingSwitchShowsEachRankingInTheSameRows()
		{
			lock (RaceScene.Lock) {
				App.Skiing.RaceState race = RaceScene.OpenStartMenu(() => RaceScene.Frames(1), RaceType.QUALIFYING);
				TrackSelectionState selection = State.GetState<TrackSelectionState>();
				selection.selectedTrack = new TrackSelectionState.TrackEntry { TrackName = "Kiz", TrackId = 1 };
				RaceScene.Calendar();
				try {
					RaceResultsPage page = State.GetState<RaceResultsPage>();
					// Both rankings are the same three-row list, so only the rows the page adds
					// are counted.
					page.OnlineRanks = page.OtherRanks = new List<VehicleSettingsGroup.ParticipantEntry> {
						new VehicleSettingsGroup.ParticipantEntry { Position = 1, Nickname = "bert", Time = 30000 },
						new VehicleSettingsGroup.ParticipantEntry { Position = 2, Nickname = "carl", Time = 31000 },
						new VehicleSettingsGroup.ParticipantEntry { Position = 3, Nickname = "dora", Time = 32000 }
					};
					State.GetState<RaceStartMenu>().ChangeState(page);
					// The rows are CanvasRank and its siblings. Switching twice, to the other
					// ranking and back, must not add any.
					List<Control> rows = page.CanvasRank.GetParent().GetChildren();
					int shown = rows.Count;
					page.ButtonRanking.Clicked(page.ButtonRanking);
					page.ButtonRanking.Clicked(page.ButtonRanking);
					Assert.Equal(shown, rows.Count);
				} finally {
					selection.selectedTrack = null;
					RaceScene.Calendar(null);
					race.Close();
				}
			}
		}
	}
}
