using System.Collections.Generic;
using App.Menu;
using App.Skiing;
using Xunit;

namespace Game.Tests
{
	// Whole training races through RaceManager (RaceScene): the replay of a race's key stream, and the race events of
	// a crash and of a missed gate.
	public class RaceTests
	{
		private static App.Menu.RaceData Recorded(params float[] steering)
		{
			App.Menu.RaceData race = RaceScene.NewRace("Kiz");
			race.KeyEvents.AddKey(0, (int)InputController.Controls.THROTTLE, 1f);
			for (int i = 0; i + 1 < steering.Length; i += 2) {
				race.KeyEvents.AddKey((int)steering[i], (int)InputController.Controls.STEERING_DIGITAL, steering[i + 1]);
			}
			return race;
		}

		[Fact]
		public void TrainingRaceGivesTheSameFinalTimeWhenReplayedFromItsKeyStream()
		{
			lock (RaceScene.Lock) {
				RaceManager course = RaceScene.Course("Kiz");
				App.Menu.RaceData race = Recorded(400f, 1f, 401f, 0f, 500f, -1f, 501f, 0f);
				RaceScene.Run(course, race, 120f, new List<NullPhysics>());
				Assert.True(race.FinalTime > 20000);
				Assert.Equal(4, race.CheckpointTimes.Count);
				Assert.Equal(0, race.CheckpointCount);

				App.Menu.RaceData replay;
				Assert.True(App.Menu.RaceData.TryLoad(race.Serialize(), out replay));
				Assert.NotEmpty(replay.KeyEvents.GetStateEvents());
				RaceScene.Run(course, replay, 120f, new List<NullPhysics>());
				Assert.Equal(race.FinalTime, replay.FinalTime);
				Assert.Equal(race.CheckpointTimes, replay.CheckpointTimes);
			}
		}

		[Fact]
		public void CrashAndMissedGateGiveTheirRaceEvents()
		{
			lock (RaceScene.Lock) {
				RaceManager course = RaceScene.Course("Kiz");
				List<NullPhysics> missed = new List<NullPhysics>();
				App.Menu.RaceData race = Recorded(95f, 1f, 98f, 0f);
				RaceScene.Run(course, race, 12f, missed);
				RaceEvent2 flag = Assert.IsType<RaceEvent2>(Assert.Single(missed, e => !(e is RaceEvent)));
				Assert.Equal(0, flag.Index);
				Assert.Equal(0, race.CheckpointCount);

				List<NullPhysics> crashed = new List<NullPhysics>();
				race = Recorded(95f, 1f, 103f, 0f);
				RaceScene.Run(course, race, 12f, crashed);
				Assert.IsType<EmptyEvent>(Assert.Single(crashed, e => !(e is RaceEvent)));
				Assert.Equal(1, race.CheckpointCount);
			}
		}
	}
}
