/*
 * Runs a polling state machine over games fetched from the server. In batch mode, OnEnable2 reads
 * the track and mode settings from launch arguments. UpdateStateMachine runs the entry action of
 * each step. A NetworkTransferState child carries each request, and OnChildClosed reads its
 * replies to pick the next step. Subclasses supply the login, per-game validation and finish work
 * through the abstract methods.
 */
using UnityEngine;
using System;

using AppCore;
using Client;
using App.Services;
using App.Skiing;
using AdLoading;
using Magic.Game.Common.User;
using Magic.Game.Common;

namespace App.Menus
{
	public abstract class BatchValidationState : State
	{
		/// <summary>
		/// Requesting, LoggingIn and Validating act only on the frame they are entered. Sleeping
		/// counts down SleepRemaining, and Finished calls Finish on every update while it stays
		/// current.
		/// </summary>
		protected enum ValidationStep
		{
			Sleeping,
			Requesting,
			Finished,
			LoggingIn,
			Validating
		}

		public const int DefaultVersion = 1;
		public const int MaxGames = 10000;
		public const float RetrySeconds = 10f;
		public string TrackDisplayName;
		public string TrackLabel;
		public GameMode GameMode;
		public int TournamentId;
		public string TrackName;
		public Weather Weather;
		public bool IsLocalRun;
		public bool IsTestMode;
		/// <summary>
		/// Position in UncheckedGames.Games. After each checked-game reply it is compared with
		/// Games.Count to choose between validating the next game and fetching a new batch.
		/// </summary>
		protected int CurrentGameIndex;
		protected GetUncheckedGamesCommand UncheckedGames;
		/// <summary>
		/// The step seen on the previous update, used to detect the frame on which a step is
		/// entered.
		/// </summary>
		protected ValidationStep PreviousStep;
		protected int PlayerPosition;
		protected float SleepRemaining;
		protected ValidationStep CurrentStep;
		private int progress;
		private int attempts;

		public abstract void Prepare();

		public abstract void Validate();

		public abstract void ValidateGame(CheckedGameRecord game);

		public abstract void SetupTournament(int tournamentId);

		public abstract void Finish();

		protected virtual void SendLogin()
		{
		}

		#region ports
		public int GetProgress()
		{
			return this.progress;
		}

		protected void SetProgress(int value)
		{
			this.progress = value;
		}

		public int GetAttempts()
		{
			return this.attempts;
		}

		protected void SetAttempts(int value)
		{
			this.attempts = value;
		}
		#endregion

		/// <summary>
		/// Only closed NetworkTransferState children matter here. One that closes while still
		/// connecting is treated as a network failure, and one that finished is inspected for
		/// replies.
		/// </summary>
		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			NetworkTransferState transferState = child as NetworkTransferState;
			if (transferState != null && !transferState.IsConnecting())
			{
				// A finished transfer with no commands is taken to be the login round-trip, so the
				// machine moves on to requesting games.
				if (transferState.Commands.GetCommandCount() == 0)
				{
					GameLog.Log("login successful", null);
					this.CurrentStep = ValidationStep.Requesting;
				}
				else
				{
					GetUncheckedGamesCommand uncheckedGames = transferState.GetCommand<GetUncheckedGamesCommand>();
					if (uncheckedGames != null)
					{
						// An error is only logged, and the Games count still decides the next
						// step.
						if (uncheckedGames.HasError())
						{
							GameLog.Log("getuncheckedgames returned an error", null);
						}
						if (uncheckedGames.Games.Count > 0)
						{
							this.CurrentGameIndex = 0;
							this.UncheckedGames = uncheckedGames;
							this.CurrentStep = ValidationStep.Validating;
						}
						else
						{
							GameLog.Log("no unchecked games returned, sleeping for " + RetrySeconds + " seconds", null);
							this.CurrentStep = ValidationStep.Sleeping;
							this.SleepRemaining = RetrySeconds;
						}
					}
					// A reply to a checked game means the current job is done. The remaining games
					// in the batch decide whether to validate again or request more.
					CheckedGameMessage checkedGame = transferState.GetCommand<CheckedGameMessage>();
					if (checkedGame != null)
					{
						if (checkedGame.HasError())
						{
							GameLog.LogWarning("commandsetcheckedgame failed", null);
						}
						if (this.UncheckedGames != null && this.CurrentGameIndex < this.UncheckedGames.Games.Count)
						{
							GameLog.Log("starting next validation job", null);
							this.CurrentStep = ValidationStep.Validating;
						}
						else
						{
							GameLog.Log("requesting new unchecked games", null);
							this.CurrentStep = ValidationStep.Requesting;
						}
					}
				}
			}
			else if (transferState != null && transferState.IsConnecting())
			{
				// A failed transfer waits RetrySeconds (10 s) before the Sleeping step moves to
				// Requesting again.
				GameLog.LogWarning("a network error occured", null);
				this.CurrentStep = ValidationStep.Sleeping;
				this.SleepRemaining = RetrySeconds;
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.SetProgress(0);
			// Outside batch mode the public fields keep whatever values they already hold. In
			// batch mode, trackname and armed are required, and the application quits without
			// either.
			if (GameLog.IsBatchMode())
			{
				this.IsLocalRun = false;
				this.TrackName = GameLog.GetLaunchArgument("trackname");
				if (this.TrackName == null)
				{
					GameLog.LogWarning("argument 'trackname' missing", null);
					Application.Quit();
					return;
				}
				int weath;
				// TryParse also fails on a missing argument, which gives null, so absent values
				// fall back to DEFAULT.
				if (int.TryParse(GameLog.GetLaunchArgument("weather"), out weath))
				{
					this.Weather = (Weather)weath;
				}
				else
				{
					this.Weather = Weather.DEFAULT;
				}
				int mode;
				if (int.TryParse(GameLog.GetLaunchArgument("gamemode"), out mode))
				{
					this.GameMode = (GameMode)mode;
				}
				else
				{
					this.GameMode = GameMode.DEFAULT;
				}
				int tourneyId;
				if (int.TryParse(GameLog.GetLaunchArgument("tournamentid"), out tourneyId))
				{
					this.TournamentId = tourneyId;
				}
				else
				{
					// -1 selects the track-based request in RequestUncheckedGames, which treats
					// any id of -1 or below as no tournament.
					this.TournamentId = -1;
				}
				string log = GameLog.GetLaunchArgument("log");
				if (!string.IsNullOrEmpty(log))
				{
					Audio.LogFile.Open(log, true);
				}
				// "0" turns on test mode and "1" turns it off. Any other value, including a
				// missing one, quits.
				string armed = GameLog.GetLaunchArgument("armed");
				if (armed != null && armed.Equals("0"))
				{
					this.IsTestMode = true;
				}
				else if (armed != null && armed.Equals("1"))
				{
					this.IsTestMode = false;
				}
				else
				{
					GameLog.LogWarning("argument 'armed=[0/1]' missing", null);
					Application.Quit();
					return;
				}
			}
			this.SetAttempts(State.GetState<EditionState>().GetTrackId(this.TrackName));
			this.PlayerPosition = 0;
			string msgComplete = string.Concat(new object[]
			{
				"loading track ",
				this.TrackName,
				" weather=",
				this.Weather,
				" tournamentid=",
				this.TournamentId,
				" testmode=",
				this.IsTestMode
			});
			GameLog.Log(msgComplete, null);
		}

		public override void UpdateStateMachine()
		{
			base.UpdateStateMachine();
			// The old value is captured before PreviousStep is overwritten, so a step entered
			// since the last update fires its entry action exactly once.
			ValidationStep previousStep = this.PreviousStep;
			this.PreviousStep = this.CurrentStep;
			switch (this.CurrentStep)
			{
			case ValidationStep.Sleeping:
				if (this.SleepRemaining > 0f)
				{
					// At 60 fps, a 10 s sleep takes about 600 updates before Requesting is set.
					this.SleepRemaining -= Time.deltaTime;
					if (this.SleepRemaining <= 0f)
					{
						this.CurrentStep = ValidationStep.Requesting;
					}
				}
				break;
			case ValidationStep.Requesting:
				if (this.CurrentStep != previousStep)
				{
					this.RequestUncheckedGames();
				}
				break;
			case ValidationStep.Finished:
				this.Finish();
				break;
			case ValidationStep.LoggingIn:
				if (this.CurrentStep != previousStep)
				{
					this.Prepare();
				}
				break;
			case ValidationStep.Validating:
				if (this.CurrentStep != previousStep)
				{
					this.ValidateGame(this.UncheckedGames.Games[this.CurrentGameIndex]);
				}
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		public virtual void RequestUncheckedGames()
		{
			// With no tournament, the request is built from attempts, weather and game mode.
			// Otherwise it is built from the tournament id. Adding the transfer state as a child
			// makes its close come back through OnChildClosed.
			State.GetState<NetworkTransferState>().AddCommand((this.TournamentId <= -1) ? new GetUncheckedGamesCommand(this, this.GetAttempts(), (int)this.Weather, MaxGames, this.PlayerPosition, 1, 1, this.GameMode) : new GetUncheckedGamesCommand(this, this.TournamentId, MaxGames, this.PlayerPosition, 1, 1));
			base.AddChild<NetworkTransferState>();
		}
	}
}
