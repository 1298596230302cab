/*
 * Replays uploaded races one at a time to check them, then reports each verdict to the server.
 * OnEnable2 queues the track, its physics bundle and the skier for loading. Once the world is
 * initialised, OnInitWorld applies the weather and sends a login. ValidateGame parses a replay and
 * starts a fresh RaceManager from it. Finish steps that simulation at high time scale until an end
 * condition holds. Prepare compares the outcome with the recorded result, queues a checked-game
 * message and advances to the next record. These steps share state through CurrentStep, RaceData
 * and Simulation.
 */
using System;
using UnityEngine;
using Magic.Game.Common.User;
using App.Skiing;
using AppCore;
using Client;
using AdLoading;
using G;
using App.Menus;

namespace App.Menu
{
	public class RaceState : BatchValidationState
	{
		public override void Prepare()
		{
			// Undoes the 99x time scale that Finish sets while stepping the replay.
			Time.timeScale = 1f;
			CheckedGameRecord game = this.UncheckedGames.Games[this.CurrentGameIndex];
			// A failed parse in ValidateGame leaves RaceData null. Every check below is then
			// skipped, and the game is reported with -1.
			bool flag = this.RaceData != null;
			bool parsed = flag;
			if (parsed && game.FinalTime != this.Simulation.GetPlayerSkier().Race.FinalTime)
			{
				GameLog.LogError("validation failed, nick=" + this.Simulation.GetPlayerSkier().Race.Player.Nickname + ", final time does not match", null);
				flag = false;
			}
			// The simulation may not run longer than the recorded time. Example: with FinalTime
			// 65432 ms, 65.5 s of simulated time fails.
			if (parsed && (float)this.Simulation.AccumulatedTime > (float)this.RaceData.FinalTime / 1000f)
			{
				GameLog.LogError("validation failed, nick=" + this.Simulation.GetPlayerSkier().Race.Player.Nickname + ", final time is wrong", null);
				flag = false;
			}
			if (parsed && ((SkierBase)this.Simulation.GetPlayerSkier()).GetStatus() == SkierBase.SkierStatus.CRASHING)
			{
				GameLog.LogError("validation failed, nick=" + this.Simulation.GetPlayerSkier().Race.Player.Nickname + ", skier crashed", null);
				flag = false;
			}
			if (parsed && this.Simulation.GetPlayerSkier().GetStatus())
			{
				GameLog.LogError("validation failed, nick=" + this.Simulation.GetPlayerSkier().Race.Player.Nickname + ", skier missed flag", null);
				flag = false;
			}
			// 2 is sent for a game that passes every check, -1 for one that fails any.
			int result = 2;
			if (!flag)
			{
				result = -1;
			}
			else
			{
				GameLog.Log("validation succeeded, nick=" + this.Simulation.GetPlayerSkier().Race.Player.Nickname, null);
			}
			// Test mode records the player's place and returns before marking the record, building
			// a message or advancing the index.
			if (this.IsTestMode)
			{
				this.PlayerPosition = game.Position + 1;
				this.CurrentStep = ValidationStep.Requesting;
				return;
			}
			game.IsValid = flag;
			CheckedGameMessage checkedGameMessage;
			// A tournament id of -1 or below selects the non-tournament message, which carries
			// attempts, weather and game mode instead of the tournament id.
			if (this.TournamentId > -1)
			{
				checkedGameMessage = new CheckedGameMessage(this, this.TournamentId, game.GameId, result, string.Empty, game.Nick);
			}
			else
			{
				checkedGameMessage = new CheckedGameMessage(this, this.GetAttempts(), (int)this.Weather, game.GameId, result, string.Empty, game.Nick, this.GameMode);
			}
			// Advances to the next record before the message is handed to the network state.
			this.CurrentGameIndex++;
			GameLog.Log("sending setcheckedgame " + flag, null);
			State.GetState<NetworkTransferState>().AddCommand(checkedGameMessage);
			base.AddChild<NetworkTransferState>();
		}

		public override void Validate()
		{
			GameObject sceneRoot = GameObject.Find("Track");
			this.Simulation = new RaceManager(this.TrackName);
			this.Simulation.InitializeSystems();
			this.Simulation.AttachCamera(sceneRoot);
			this.Simulation.Reset();
			this.Simulation.MaxFrameDelta = 5f;
			this.Simulation.SpawnSkier(this.RaceData, false);
		}

		public override void ValidateGame(CheckedGameRecord game)
		{
			if (RaceData.TryLoad(game.ReplayData, out this.RaceData))
			{
				// Allows one second beyond the recorded time. Example: FinalTime 65432 ms gives a
				// limit of 66.432 s.
				this.TimeLimit = (float)this.RaceData.FinalTime / 1000f + 1f;
				// Any previous simulation is restarted and dropped before Validate builds a new
				// one for this replay.
				this.DisposeSimulation();
				this.Validate();
				this.Simulation.StartSkiers();
				this.CurrentStep = ValidationStep.Finished;
			}
			else
			{
				GameLog.LogWarning("could not parse racedata '" + game.ReplayData + "', disqualifying", null);
				this.DisposeSimulation();
				// An unparsed replay skips simulation, and RaceData is left null for Prepare.
				this.CurrentStep = ValidationStep.LoggingIn;
			}
		}

		public override void OnDisable2()
		{
			this.DisposeSimulation();
			UnityEngine.Object.Destroy(GameObject.Find("Track"));
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.SetProgress(0);
			GameLog.Log(LogCat.PHYSICS, "start loading track " + this.TrackName, null);
			this.AddLooseNode(this.TrackName, false);
			this.RequestBundle("Physic" + this.TrackName);
			GameObject gameObject = GameObject.Find("SkierScene");
			if (!gameObject)
			{
				this.AddLooseNode("Skier", true);
			}
			LoadingState state = State.GetState<LoadingState>();
			if (!state.IsOpen())
			{
				base.AddChild(state);
				state.IsNested = false;
			}
			this.AddLoadingStage("InitWorld", new BoolCallback(this.OnInitWorld));
		}

		protected override void SendLogin()
		{
			base.SendLogin();
			GameLog.Log("sending login", null);
			// The login data is the track display name passed through GameLog.EncodePassword;
			// TrackLabel is sent alongside it.
			string loginData = GameLog.EncodePassword(this.TrackDisplayName);
			State.GetState<NetworkTransferState>().Login(this.TrackLabel, loginData);
			base.AddChild<NetworkTransferState>();
		}

		public override void Finish()
		{
			if (this.Simulation != null)
			{
				// Runs at 99x speed, and each call performs one simulation update.
				Time.timeScale = 99f;
				this.Simulation.Update();
				// Any of four conditions moves the step on: IsLoaded, a crashing status, GetStatus
				// returning true, or simulated time past TimeLimit.
				if (((SkierBase)this.Simulation.GetPlayerSkier()).IsLoaded())
				{
					this.CurrentStep = ValidationStep.LoggingIn;
				}
				if (((SkierBase)this.Simulation.GetPlayerSkier()).GetStatus() == SkierBase.SkierStatus.CRASHING)
				{
					this.CurrentStep = ValidationStep.LoggingIn;
				}
				if (this.Simulation.GetPlayerSkier().GetStatus())
				{
					this.CurrentStep = ValidationStep.LoggingIn;
				}
				if ((float)this.Simulation.AccumulatedTime > this.TimeLimit)
				{
					this.CurrentStep = ValidationStep.LoggingIn;
				}
			}
		}

		protected void DisposeSimulation()
		{
			if (this.Simulation != null)
			{
				// Restart is called before the reference is dropped, and Validate always creates a
				// new RaceManager.
				this.Simulation.Restart();
				this.Simulation = null;
			}
		}

		private bool OnInitWorld()
		{
			AudioListener audioListener = GameLog.SetAudioListenerEnabled("Track", true);
			if (audioListener == null)
			{
				GameLog.LogWarning("EnableAudioListener: listener not found in Track.", null);
			}
			GameObject gameObject = GameObject.Find("Track");
			if (gameObject == null)
			{
				GameLog.LogWarning("track root is missing", null);
				// Without a Track root, the stage reports failure and no login is sent.
				return false;
			}
			GameObject gameObject2 = GameObject.Find("Weather");
			if (gameObject2 != null)
			{
				WeatherSwitcher component = gameObject2.GetComponent<WeatherSwitcher>();
				if (component != null)
				{
					component.SetWeather(this.Weather, default(App.Skiing.RaceState.GameQuality?), false);
				}
			}
			this.SendLogin();
			return true;
		}

		public override void SetupTournament(int tournamentId)
		{
			this.TournamentId = tournamentId;
		}

		public RaceManager Simulation;

		protected RaceData RaceData;

		protected float TimeLimit;
	}
}
