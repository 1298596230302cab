/*
 * Feeds a recorded race replay with a claimed final time to a validator state machine and steps it
 * frame by frame. It then checks both the verdict and the "result" parameter of the last
 * CheckedGameMessage queued in NetworkTransferState. The test expects a recorded run on "Kiz" to
 * pass with its own time and to fail when claimed 2000 shorter, and a crashed run to fail.
 */
using System.Collections.Generic;
using App.Menu;
using App.Menus;
using App.Skiing;
using Client;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ValidatorTests
	{
		private class Validator : App.Menu.RaceState
		{
			// the validator's steps, frame by frame, from the submitted result to the verdict: its re-simulation of the
			// replay on the track (RaceScene) until the run ends, then its checks
			public bool Check(CheckedGameRecord game)
			{
				TrackName = "Kiz";
				Weather = Weather.SUN;
				UncheckedGames = new GetUncheckedGamesCommand(this, 1, (int)Weather.SUN, MaxGames, 0, 1, 1, GameMode.DEFAULT);
				UncheckedGames.Games.Add(game);
				CurrentGameIndex = 0;
				CurrentStep = ValidationStep.Validating;
				// Up to 3000 frames of 1/30 s, which is 100 simulated seconds, stopping as soon as
				// PreviousStep is LoggingIn.
				for (int frame = 0; frame < 3000 && PreviousStep != ValidationStep.LoggingIn; frame++) {
					Time.Advance(1f / 30f);
					UpdateStateMachine();
				}
				Assert.Equal(1f, Time.timeScale);
				return game.IsValid;
			}
		}

		private static bool Verdict(App.Menu.RaceData race, int storedTime)
		{
			Validator validator = new GameObject("Validator").AddComponent<Validator>();
			CheckedGameRecord game = new CheckedGameRecord { GameId = 1, Position = 1, FinalTime = storedTime, Nick = "anna", ReplayData = race.Serialize() };
			bool valid = validator.Check(game);
			List<CheckedGameMessage> queued = State.GetState<NetworkTransferState>().GetCommands<CheckedGameMessage>();
			CheckedGameMessage sent = queued[queued.Count - 1];
			// The "result" parameter is "2" for a valid verdict and "-1" otherwise, read from the
			// newest queued message.
			Assert.Equal(valid ? "2" : "-1", sent.GetParameters()[sent.GetParameterNames().IndexOf("result")]);
			return valid;
		}

		[Fact]
		public void AReplayedRunPassesWithItsTimeAndFailsWithAnAlteredTimeOrACrash()
		{
			// Holds RaceScene.Lock so that no other code locking it uses the shared scene
			// meanwhile.
			lock (RaceScene.Lock) {
				RaceManager course = RaceScene.Course("Kiz");
				App.Menu.RaceData finished = RaceScene.Recorded();
				RaceScene.Run(course, finished, 120f, new List<NullPhysics>());
				Assert.True(finished.FinalTime > 20000);
				Assert.True(Verdict(finished, finished.FinalTime));
				// The altered claim stays above 18000 because the run was just required to exceed
				// 20000.
				Assert.False(Verdict(finished, finished.FinalTime - 2000));
				App.Menu.RaceData crashed = RaceScene.Recorded(95f, 1f, 103f, 0f);
				RaceScene.Run(course, crashed, 12f, new List<NullPhysics>());
				Assert.False(Verdict(crashed, 30000));
			}
		}
	}
}
