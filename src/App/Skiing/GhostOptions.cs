/*
 * Ghost-options screen for a race. In training races it offers the player's own stored ghost for
 * the current track, weather and game mode, with replay and delete. In other races it lets the
 * player pick a ghost mode and, for NAME, RANK or TIME, a text parameter, then requests that ghost
 * through Client.NetworkTransferState. Both paths end in LoadGhost, which either hands parsed race
 * data to RaceLoadState2 or shows an error message. OnDisable2 writes the show-ghost flag to the
 * user config and RaceState, adds the mode and parameter outside training, and saves the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Services;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Skiing
{
	public class GhostOptions : State
	{
		public Button ButtonDelete;
		public Button ButtonGhostType;
		public Button ButtonReplay;
		public Button ButtonReplayOwnGhost;
		public Button ButtonShowGhost;
		public Canvas CanvasOnline;
		public Canvas CanvasTraining;
		public Label LabelGhostTypeValue;
		public Label LabelShowGhostValue;
		public TextInput TextInput;
		/// <summary>
		/// Modes the type button cycles through, in this order; a mode outside this list is never
		/// selected.
		/// </summary>
		private List<GhostSettings.GhostModes> ghostModes;
		private RaceState raceState;
		private bool showGhost = false;
		private GhostSettings.GhostModes ghostMode;
		/// <summary>
		/// Last text seen by Tick, so the replay button is checked again only when the input
		/// changes.
		/// </summary>
		private string lastInput;

		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			var transfer = child as Client.NetworkTransferState;

			// A finished transfer carries the GhostSettings command whose GhostData is loaded.
			if (transfer != null && !transfer.IsConnecting())
			{
				var command = transfer.GetCommand<GhostSettings>();
				
				if (command != null)
				{
					this.LoadGhost(command.GhostData);
				}
			}
			else if (child is Client.MessageState)
			{
				// Closing the error message shows the menu bar again, which LoadGhost hid.
				var startMenu = State.GetState<RaceStartMenu>();
				Client.MenuBarState.SetMenuBarVisible(startMenu, true);
			}
		}

		public override void OnDisable2()
		{
			var config = State.GetState<global::App.Menus.UserConfigState>().GetConfig() as XmlGameUserConfig;

			if (config != null)
			{
				config.ShowGhost = this.showGhost;

				// Mode and parameter are written only outside training, where CanvasOnline is
				// shown; a hidden input stores an empty parameter.
				if (this.CanvasOnline.Visible)
				{
					config.GhostMode = this.ghostMode.ToString();
					config.GhostParam = !this.TextInput.Visible ? string.Empty : this.TextInput.GetText();
					this.raceState.GhostMode = this.ghostMode;
					this.raceState.GhostParam = !this.TextInput.Visible ? string.Empty : this.TextInput.GetText();
				}

				this.raceState.ShowGhost = this.showGhost;
				State.GetState<global::App.Menus.UserConfigState>().Save();
			}

			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			State.GetState<RaceStartMenu>().IsRestartRequested = true;
			this.raceState = State.GetState<RaceState>();

			this.ghostModes = new System.Collections.Generic.List<GhostSettings.GhostModes>()
			{
				GhostSettings.GhostModes.NEXT, 
				GhostSettings.GhostModes.BEST,
				GhostSettings.GhostModes.RANK, 
				GhostSettings.GhostModes.NAME, 
				GhostSettings.GhostModes.TIME
			};

			this.SetLayout((global::Magic.Gui.Unity.Reader.GuiReader.Read(this, "StateGameRaceOptionsGhost")));
			this.ButtonShowGhost.Clicked = this.OnShowGhostClicked;
			this.ButtonGhostType.Clicked = this.OnGhostTypeClicked;
			this.ButtonReplayOwnGhost.Clicked = this.ButtonReplay.Clicked = this.OnReplayClicked;
			this.ButtonDelete.Clicked = this.OnDeleteClicked;
			// Delete and replay-own-ghost appear only in training races, and the two canvases are
			// never shown together.
			this.ButtonDelete.Visible = this.ButtonReplayOwnGhost.Visible = ((App.Menus.RaceState)this.raceState).GetRaceType() == global::Magic.Game.Common.User.RaceType.TRAINING;
			this.CanvasTraining.Visible = ((App.Menus.RaceState)this.raceState).GetRaceType() == global::Magic.Game.Common.User.RaceType.TRAINING;
			this.CanvasOnline.Visible = !this.CanvasTraining.Visible;
			var config = State.GetState<global::App.Menus.UserConfigState>().GetConfig() as XmlGameUserConfig;
			this.showGhost = config.ShowGhost;
			this.UpdateShowGhostLabel();

			if (((App.Menus.RaceState)this.raceState).GetRaceType() != global::Magic.Game.Common.User.RaceType.TRAINING)
			{
				// Mode priority: the RaceState's mode if it is synced and in ghostModes, else the
				// config's saved string if it parses to a listed mode, else NEXT.
				if (this.raceState.GhostMode != GhostSettings.GhostModes.NOT_SYNCED && this.ghostModes.Contains(this.raceState.GhostMode))
				{
					this.ghostMode = this.raceState.GhostMode;
				}
				else
				{
					bool parsed = global::AppCore.GameLog.ParseEnum<GhostSettings.GhostModes>(config.GhostMode, ref this.ghostMode);
					parsed = parsed && this.ghostModes.Contains(this.ghostMode);

					if (!parsed)
					{
						this.ghostMode = GhostSettings.GhostModes.NEXT;
					}
				}
				
				this.LabelGhostTypeValue.SetText(global::Audio.Localizer.Translate(this.LabelGhostTypeValue.GetTextKey() + "." + this.ghostMode));
				this.TextInput.SetText(config.GhostParam);
				// NAME, RANK and TIME need a parameter; RANK accepts digits only, and TIME text is
				// 3 to 7 characters, which fits the 7-character default "01:00.0" from
				// NextGhostMode.
				this.TextInput.Visible = this.ghostMode == GhostSettings.GhostModes.NAME
						|| this.ghostMode == GhostSettings.GhostModes.RANK
						|| this.ghostMode == GhostSettings.GhostModes.TIME;
				this.TextInput.CharacterFilter = this.ghostMode == GhostSettings.GhostModes.RANK ? "digits" : string.Empty;
				this.TextInput.MaxLength = this.ghostMode == GhostSettings.GhostModes.TIME ? 7 : int.MaxValue;
				this.TextInput.MinLength = this.ghostMode == GhostSettings.GhostModes.TIME ? 3 : 1;
			}
			else
			{
				// The first stored training ghost for this track, weather and game mode decides
				// the buttons; missing or empty Data disables all three.
				var ghosts = config
						.TrainingGhosts
						.Where(this.MatchesTrainingGhost);
				var ghostData = ghosts
						.Select(ghost =>
						{
							return ghost.Data;
						})
						.FirstOrDefault();
				bool hasGhost = !string.IsNullOrEmpty(ghostData);
				this.ButtonShowGhost.SetEnabled(hasGhost);
				this.ButtonDelete.SetEnabled(hasGhost);
				this.ButtonReplayOwnGhost.SetEnabled(hasGhost);
			}
		}

		public override void Tick()
		{
			base.Tick();

			if (this.lastInput != this.TextInput.GetText())
			{
				this.lastInput = this.TextInput.GetText();
				// Replay is enabled when no parameter is needed or when the parameter passes
				// IsInputValid.
				this.ButtonReplay.SetEnabled(!this.TextInput.Visible || this.IsInputValid());
			}
		}

		private void NextGhostMode()
		{
			int count = this.ghostModes.Count;
			// Moves to the next listed mode and wraps around: from TIME at index 4 the index
			// becomes 5, equal to the count, so it returns to NEXT at 0. If the current mode is
			// not listed, FindIndex gives -1, which also lands on 0.
			int index = this.ghostModes.FindIndex(this.IsCurrentMode) + 1;
			index = index == count ? 0 : index;
			this.ghostMode = this.ghostModes[index];
			this.LabelGhostTypeValue.SetText(global::Audio.Localizer.Translate(this.LabelGhostTypeValue.GetTextKey() + "." + this.ghostMode));
			// Switching mode discards the old parameter; TIME gets the default "01:00.0".
			this.TextInput.SetText(this.ghostMode == GhostSettings.GhostModes.TIME ? "01:00.0" : string.Empty);
			this.TextInput.Visible = this.ghostMode == GhostSettings.GhostModes.NAME
					|| this.ghostMode == GhostSettings.GhostModes.RANK
					|| this.ghostMode == GhostSettings.GhostModes.TIME;
			this.TextInput.CharacterFilter = this.ghostMode == GhostSettings.GhostModes.RANK ? "digits" : string.Empty;
			this.TextInput.MaxLength = this.ghostMode == GhostSettings.GhostModes.TIME ? 7 : int.MaxValue;
			this.TextInput.MinLength = this.ghostMode == GhostSettings.GhostModes.TIME ? 3 : 1;
		}

		private void DeleteTrainingGhost()
		{
			if (((App.Menus.RaceState)this.raceState).GetRaceType() == global::Magic.Game.Common.User.RaceType.TRAINING)
			{
				var ghosts = (State.GetState<global::App.Menus.UserConfigState>().GetConfig() as XmlGameUserConfig).TrainingGhosts;
				// Removes the first stored ghost for this track, weather and game mode, then
				// disables the buttons that need it.
				var ghost = ghosts
					.Where(this.IsCurrentTrainingGhost)
					.FirstOrDefault();
				ghosts.Remove(ghost);
				this.ButtonDelete.SetEnabled(false);
				this.ButtonShowGhost.SetEnabled(false);
				this.ButtonReplayOwnGhost.SetEnabled(false);
			}
		}

		private void OnReplayClicked(Button button)
		{
			if (button == this.ButtonReplay)
			{
				int trackId = ((App.Menus.RaceState)this.raceState).GetTrackId();

				// A track id of -1 requests the ghost by laps, weather and game mode, otherwise by
				// track id; in both cases OnChildClosed handles the transfer child when it closes.
				if (trackId == -1)
				{
					State.GetState<Client.NetworkTransferState>().AddCommand(new GhostSettings(null, this.ghostMode, this.TextInput.GetText(), this.raceState.Laps, (int) this.raceState.GetWeather(), ((App.Menus.RaceState)this.raceState).GetGameMode()));
				}
				else
				{
					State.GetState<Client.NetworkTransferState>().AddCommand(new GhostSettings(null, this.ghostMode, this.TextInput.GetText(), trackId, false));
				}

				this.AddChild<Client.NetworkTransferState>();
			}
			else if (button == this.ButtonReplayOwnGhost)
			{
				// Replays the player's own stored ghost directly, with no network request.
				var config = State.GetState<global::App.Menus.UserConfigState>().GetConfig() as XmlGameUserConfig;
				var ghosts = config
					.TrainingGhosts
					.Where(this.MatchesTrainingGhost);
				var ghostData = ghosts
					.Select(ghost =>
					{
						return ghost.Data;
					})
					.FirstOrDefault();
				this.LoadGhost(ghostData);
			}
		}

		private void ToggleShowGhost()
		{
			this.showGhost = !this.showGhost;
			this.UpdateShowGhostLabel();
		}

		private void LoadGhost(string ghostData)
		{
			var loadState = State.GetState<RaceLoadState2>();

			// On success RaceState's children are replaced by the load state, which resumes the
			// loaded race. On failure the menu bar is hidden and an InvalidGhost message opens;
			// closing it shows the bar again in OnChildClosed.
			if (global::App.Menu.RaceData.TryLoad(ghostData, out loadState.LoadedRace))
			{
				loadState.ResumeLastRace = true;
				this.raceState.CloseChildren();
				this.raceState.AddChild(loadState);
			}
			else
			{
				var startMenu = State.GetState<RaceStartMenu>();
				Client.MenuBarState.SetMenuBarVisible(startMenu, false);
				var message = this.AddChild<Client.MessageState>();
				message.Text.SetText(global::Audio.Localizer.Translate("StateGameRaceOptionsGhost.InvalidGhost"));
			}
		}

		private bool IsInputValid()
		{
			// TIME text must be up to two digits, a colon, up to two digits, a dot and at most one
			// digit, e.g. "01:00.0" or "1:5."; other modes only need some text.
			return this.TextInput.HasText() && (this.ghostMode != GhostSettings.GhostModes.TIME
					|| System.Text.RegularExpressions.Regex.IsMatch(this.TextInput.GetText(), @"^\d{0,2}:\d{0,2}\.\d{0,1}$"));
		}

		private void UpdateShowGhostLabel()
		{
			this.LabelShowGhostValue.SetText(global::Audio.Localizer.Translate(this.showGhost ? "Yes" : "No"));
		}

		private void OnShowGhostClicked(Button button)
		{
			this.ToggleShowGhost();
		}

		private void OnGhostTypeClicked(Button button)
		{
			this.NextGhostMode();
		}

		private void OnDeleteClicked(Button button)
		{
			this.DeleteTrainingGhost();
		}

		private bool MatchesTrainingGhost(XmlGameUserConfig.GhostDataPair ghost)
		{
			// A ghost is identified by track name, weather and game mode; IsCurrentTrainingGhost
			// applies the same test.
			return ghost.Track == ((App.Menus.RaceState)this.raceState).GetTrackName() && ghost.Weather == this.raceState.GetWeather() && ghost.GameMode == ((App.Menus.RaceState)this.raceState).GetGameMode();
		}

		private bool IsCurrentMode(GhostSettings.GhostModes mode)
		{
			return mode.Equals(this.ghostMode);
		}

		private bool IsCurrentTrainingGhost(XmlGameUserConfig.GhostDataPair ghost)
		{
			return ghost.Track == ((App.Menus.RaceState)this.raceState).GetTrackName() && ghost.Weather == this.raceState.GetWeather() && ghost.GameMode == ((App.Menus.RaceState)this.raceState).GetGameMode();
		}
	}
}
