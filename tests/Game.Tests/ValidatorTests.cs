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
		// the race as the validator's re-simulation leaves it: the replay's skier has crossed the finish at finalTime
		// (the re-simulation itself needs the track scene: camera, crash map, track root)
		private class Replayed : RaceManager
		{
			public Replayed(App.Menu.RaceData race, int finalTime) : base("Kiz")
			{
				SkierController skier = new SkierController("SkierModel", "SkierLive_0", GetClock(), race, Weather.SUN, GameMode.DEFAULT, this, true, null);
				race.FinalTime = finalTime;
				AccumulatedTime = finalTime / 1000f;
				SetPlayerSkier(skier);
			}
		}

		private class Validator : App.Menu.RaceState
		{
			// the verdict on one submitted result whose replay re-simulates to finalTime
			public bool Check(CheckedGameRecord game, int finalTime)
			{
				UncheckedGames = new Ef(this, 1, (int)Weather.SUN, MaxGames, 0, 1, 1, GameMode.DEFAULT);
				UncheckedGames.XA.Add(game);
				CurrentGameIndex = 0;
				Assert.True(App.Menu.RaceData.TryLoad(game.XD, out RaceData));
				Simulation = new Replayed(RaceData, finalTime);
				Prepare();
				return game.XE;
			}
		}

		private static bool Verdict(string replay, int storedTime)
		{
			Validator validator = new GameObject("Validator").AddComponent<Validator>();
			CheckedGameRecord game = new CheckedGameRecord { Xc = 1, Xd = 1, XB = storedTime, Xa = "anna", XD = replay };
			bool valid = validator.Check(game, 61234);
			List<CheckedGameMessage> queued = State.GetState<NetworkTransferState>().GetCommands<CheckedGameMessage>();
			CheckedGameMessage sent = queued[queued.Count - 1];
			Assert.Equal(valid ? "2" : "-1", sent.c()[sent.C().IndexOf("result")]);
			return valid;
		}

		[Fact]
		public void AValidRunPassesAndARunWhoseStoredFinalTimeWasAlteredFails()
		{
			App.Menu.RaceData race = new App.Menu.RaceData(App.Menus.RaceData.DataType.DATATYPE_QUALIFYING, 1, new ProfileFields { Value = "anna" }, new DressData(), new RaceSettings { Mode = GameMode.DEFAULT, TrackName = "Kiz", WeatherKind = Weather.SUN }, GameMode.DEFAULT);
			race.FinalTime = 61234;
			string replay = race.Serialize();
			Assert.True(Verdict(replay, 61234));
			Assert.False(Verdict(replay, 59876));
		}
	}
}
