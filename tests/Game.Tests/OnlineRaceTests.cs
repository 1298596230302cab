using App.Menu;
using App.Skiing;
using Client;
using Audio;
using Magic.Game.Common.User;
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
			ControlNode.f().AddChild(host);
			foreach (bool crash in new[] { true, false }) {
				host.AddChild<RaceRacingState>();
				RaceRules rules = RaceRules.Create(mode, raceType);
				if (crash) {
					rules.DisqualifyOnCrash();
				} else {
					rules.DisqualifyOnMissedFlag(null);
				}
				DisqualifiedState disqualified = State.GetState<DisqualifiedState>();
				Assert.Equal(disqualifies, disqualified.i());
				if (disqualifies) {
					Assert.Equal(crash ? DisqualifiedState.DisqualifiedReason.REASON_CRASH : DisqualifiedState.DisqualifiedReason.REASON_FLAGMISSED, disqualified.Reason);
				}
				host.CloseChildren();
			}
			ControlNode.f().RemoveChild(host);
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
			popup.PendingAchievementIds.Enqueue(1);
			AppHost.Get().AddChild(popup);
			Assert.Contains(Localizer.B("AchievementTri1"), popup.LabelTitle.D());
			Assert.Equal(Localizer.B("AchievementTriDesc1"), popup.TextDesc.D());
			for (int frame = 0; frame < 160; frame++) {
				Time.Advance(1f / 30f);
				popup.Update();
			}
			Assert.False(popup.i());
		}
	}
}
