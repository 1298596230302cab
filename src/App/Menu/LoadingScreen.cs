/*
 * Drives a loading screen. Starting a load shows an ad in the top-right corner, picks mode and
 * race-type text keys from the user config, loads track-specific background and pointer textures,
 * and builds a pool of hints. After a loading tick, the next tick shifts the hint and mode
 * canvases down by the ad's height once, and while loading a new random hint is drawn every ten
 * seconds. Each shown hint is removed from the pool and stored as the last hint, so the next build
 * leaves it out. Disabling hides the ad and stops hint rotation.
 */
using System;
using System.Collections.Generic;
using App.Menus;
using App.Services;
using AppCore;
using Audio;
using b;
using Client;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Menu
{
	public class LoadingScreen : LoadingState
	{
		public Canvas CanvasHint;

		public Canvas CanvasMode;

		public Image ImageDiscipline;

		public Image ImageLoadingscreen;

		public Image ImagePointer;

		public Label LabelMode;

		public Label LabelTrack;

		public Text TextHint;

		public Text TextMode;

		private AdMobPluginManager adManager;

		/// <summary>
		/// Set by each loading tick and cleared once the canvases have been shifted, so the ad
		/// offset is applied once each time it is set rather than on every frame.
		/// </summary>
		private bool adjustForAd;

		private XmlGameUserConfig userConfig;

		private string modeKey;

		/// <summary>
		/// Pool of hints not yet shown during this load; ShowNextHint removes each hint it
		/// displays.
		/// </summary>
		private List<LoadingHint> hints;

		private string raceTypeKey;

		/// <summary>
		/// Seconds accumulated since the last hint change; reset when loading starts and whenever a
		/// hint rotates.
		/// </summary>
		private float hintTimer;

		private bool isLoading;

		public const float HintIntervalSeconds = 10f;

		private System.Random random = new System.Random();

		public LoadingScreen()
		{
		}

		protected override void OnLoadingTick()
		{
			base.OnLoadingTick();
			this.adjustForAd = true;
		}

		public override void OnDisable2()
		{
			base.OnDisable2();
			TextureLoader.UnloadUnusedAssets();
			State.GetState<AdMobPluginManager>().SetVisible(false);
			this.adjustForAd = false;
			this.isLoading = false;
		}

		protected override void StartLoading()
		{
			base.StartLoading();
			this.isLoading = true;
			this.adManager = State.GetState<AdMobPluginManager>();
			this.adManager.SetPosition(AdMobPluginManager.VerticalAlignment.Top, AdMobPluginManager.HorizontalAlignment.Right);
			this.adManager.SetVisible(true);
			this.hintTimer = 0f;
			this.userConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().b();
			this.modeKey = ((this.userConfig.GameMode == Magic.Game.Common.User.GameMode.DEFAULT) ? "ModeDefault" : "ModeRowdy");
			// TRAINING maps to Training, QUALIFICATION to Qualification, and every other race type
			// to Tournament.
			this.raceTypeKey = ((this.userConfig.RaceType == XmlGameUserConfig.RaceTypeId.TRAINING) ? "Training" : ((this.userConfig.RaceType != XmlGameUserConfig.RaceTypeId.QUALIFICATION) ? "Tournament" : "Qualification"));
			// Track textures load only when the layout provides a loading image. A texture that
			// fails to load leaves the current image unchanged.
			if (this.ImageLoadingscreen != null)
			{
				string trackName = this.userConfig.TrackName;
				Texture2D texture2D = TextureLoader.Load(this, "Gui/Textures/Loading" + trackName + ".jpg") as Texture2D;
				if (texture2D != null)
				{
					this.ImageLoadingscreen.SetTexture(texture2D);
				}
				this.LabelTrack.A(Localizer.B(this.LabelTrack.GetTextKey() + "." + trackName));
				this.ImageDiscipline.aAZ = !this.CanvasCancelLoading.aAZ;
				texture2D = (TextureLoader.Load(this, "Gui/Textures/Pointer" + trackName + ".png") as Texture2D);
				if (texture2D != null)
				{
					this.ImagePointer.SetTexture(texture2D);
				}
			}
			this.BuildHints();
		}

		public override void C()
		{
			base.C();
			if (this.GetLayout() != null)
			{
				this.ImageDiscipline.aAZ = !this.CanvasCancelLoading.aAZ;
			}
			// The offset is applied only after the ad manager reports a result with a positive
			// height. A zero height leaves the flag set, so the check repeats on each tick.
			if (this.adjustForAd && this.adManager != null && this.adManager.HasResult() && this.GetLayout() != null && this.adManager.AdHeight > 0)
			{
				this.CanvasHint.SetY(this.CanvasHint.GetRect().y + this.adManager.AdHeight);
				this.CanvasMode.SetY(this.CanvasMode.GetRect().y + this.adManager.AdHeight);
				this.adjustForAd = false;
			}
			if (this.isLoading)
			{
				// Time.deltaTime makes the interval real time: at 60 fps about 600 ticks pass
				// before hintTimer reaches 10 and a random hint is shown.
				this.hintTimer += Time.deltaTime;
				if (this.hintTimer >= HintIntervalSeconds)
				{
					this.hintTimer = 0f;
					this.ShowNextHint(-1);
				}
			}
		}

		/// <summary>
		/// Formats the date in the culture's short date-and-time pattern ('g'), using a CultureInfo
		/// built from the edition culture and the user's language.
		/// </summary>
		private string FormatDate(DateTime date)
		{
			string language = State.GetState<UserConfigState>().b().Language;
			string culture = State.GetState<EditionState>().Edition.Culture;
			System.Globalization.CultureInfo formatProvider = LocalizationInfo.A(culture, language);
			return date.ToString("g", formatProvider);
		}

		/// <summary>
		/// Collects three groups of hints: general hints whose key is the hint text key followed by
		/// digits, mode hints for the current mode and race type, and tournament hints, which are
		/// added only when an upcoming track has a tournament entry. Each group skips the
		/// last-shown key. The first hint displayed is the last included mode hint not yet seen, or
		/// a random one if every mode hint has been seen.
		/// </summary>
		private void BuildHints()
		{
			if (this.TextHint == null)
			{
				return;
			}
			this.hints = new List<LoadingHint>();
			string lastLoadingHint = this.userConfig.LastLoadingHint;
			TrackSelectionState.TrackEntry selectedTrack = State.GetState<TrackSelectionState>().selectedTrack;
			int unseenIndex = -1;
			foreach (KeyValuePair<string, string> current in Localizer.FindLocalisationsByKeyPattern("^" + this.TextHint.GetTextKey() + ".\\d+"))
			{
				if (!(lastLoadingHint == current.Key))
				{
					LoadingHint item = new LoadingHint(current, false);
					this.hints.Add(item);
				}
			}
			foreach (KeyValuePair<string, string> current2 in Localizer.FindLocalisationsByKeyPattern("^StateLoading." + this.modeKey + "." + this.raceTypeKey))
			{
				if (!(lastLoadingHint == current2.Key))
				{
					LoadingHint hint = new LoadingHint(current2, true);
					bool include = true;
					// The suffix is the text after the last dot, so
					// 'StateLoading.ModeDefault.Tournament.Bonus' yields 'Bonus'. Bonus hints are
					// dropped for tracks with a tournament entry, and NonBonus hints in every
					// other case.
					int dotIndex = hint.HintKey.LastIndexOf(".");
					string suffix = hint.HintKey.Substring(dotIndex + 1, hint.HintKey.Length - dotIndex - 1);
					if (selectedTrack != null && selectedTrack.TournamentEntry != null)
					{
						if (suffix.Equals("Bonus"))
						{
							include = false;
						}
						// The threshold is in milliseconds: 83456 gives 83.456 s, which is 1
						// minute with 23.456 left over, so '%time%' becomes '1:23.456'.
						int qualificationThreshold = selectedTrack.TournamentEntry.QualificationThreshold;
						float seconds = (float)qualificationThreshold / 1000f;
						int minutes = (int)(seconds / 60f);
						seconds -= (float)minutes * 60f;
						string timeText = minutes + ":" + seconds.ToString("00.000");
						hint.Text = hint.Text.Replace("%time%", timeText);
					}
					else if (suffix.Equals("NonBonus"))
					{
						include = false;
					}
					if (include)
					{
						this.hints.Add(hint);
						bool seen = this.userConfig.SeenLoadingHints.Contains(current2.Key);
						if (!seen)
						{
							// Overwritten by each unseen hint, so the last unseen mode hint in
							// pool order is the one chosen.
							unseenIndex = this.hints.Count - 1;
						}
					}
				}
			}
			List<KeyValuePair<string, string>> tournamentHints = Localizer.FindLocalisationsByKeyPattern("StateLoading.TournamentHint." + this.modeKey);
			TrackSelectionState.TrackEntry upcomingTrack = State.GetState<TrackSelectionState>().FindFirstUpcomingTrack();
			if (upcomingTrack != null && upcomingTrack.TournamentEntry != null)
			{
				foreach (KeyValuePair<string, string> current3 in tournamentHints)
				{
					if (!(lastLoadingHint == current3.Key))
					{
						LoadingHint tournamentHint = new LoadingHint(current3, false);
						tournamentHint.Text = tournamentHint.Text.Replace("%track%", Localizer.B(upcomingTrack.TrackName));
						tournamentHint.Text = tournamentHint.Text.Replace("%date%", this.FormatDate(upcomingTrack.TournamentEntry.LocalStartDate));
						this.hints.Add(tournamentHint);
					}
				}
			}
			this.ShowNextHint(unseenIndex);
		}

		/// <summary>
		/// A negative index picks a hint at random. Mode hints go to the mode canvas, record their
		/// key as seen, and label the mode with the race-type text, or with the 'Online' text for
		/// bonus tracks or rowdy mini-mode outside training. Other hints go to the hint canvas.
		/// </summary>
		private void ShowNextHint(int index = -1)
		{
			// An empty pool leaves the current hint in place, so once every hint has been shown,
			// rotation stops until the next load.
			if (this.hints == null || this.hints.Count == 0)
			{
				return;
			}
			if (index < 0)
			{
				index = this.random.Next(0, this.hints.Count);
			}
			LoadingHint hint = this.hints[index];
			this.CanvasMode.aAZ = hint.ShowsInMode;
			this.CanvasHint.aAZ = !this.CanvasMode.aAZ;
			if (hint.ShowsInMode)
			{
				if (!this.userConfig.SeenLoadingHints.Contains(hint.HintKey))
				{
					this.userConfig.SeenLoadingHints.Add(hint.HintKey);
				}
				string text = Localizer.B(this.raceTypeKey);
				TrackSelectionState trackSelection = State.GetState<TrackSelectionState>();
				bool isBonus = trackSelection.selectedTrack != null && trackSelection.selectedTrack.IsBonus;
				if (isBonus || this.userConfig.GameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
				{
					if (this.userConfig.RaceType != XmlGameUserConfig.RaceTypeId.TRAINING)
					{
						text = Localizer.B("Online");
					}
				}
				this.LabelMode.A(Localizer.B(this.modeKey) + " - " + text);
				this.TextMode.A(hint.Text);
			}
			else
			{
				this.TextHint.A(hint.Text);
			}
			// Removing the shown hint prevents repeats within one load, and LastLoadingHint makes
			// the next BuildHints skip it as well.
			this.userConfig.LastLoadingHint = this.hints[index].HintKey;
			this.hints.RemoveAt(index);
		}

		/// <summary>
		/// ShowsInMode marks mode hints, which appear on the mode canvas and are tracked in
		/// SeenLoadingHints.
		/// </summary>
		private struct LoadingHint
		{
			public string HintKey;

			public bool ShowsInMode;

			public string Text;

			public LoadingHint(KeyValuePair<string, string> entry, bool showsInMode)
			{
				this.HintKey = entry.Key;
				this.Text = entry.Value;
				this.ShowsInMode = showsInMode;
			}
		}
	}
}
