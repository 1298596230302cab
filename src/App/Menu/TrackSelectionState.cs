/*
 * Drives a menu where the player swipes between track pages, sees each track's lock state,
 * tournament window and rank, and starts training, qualification or tournament races. OnLateEnable
 * builds one cloned page per edition track and may queue network requests for the race calendar
 * and competition ranks. UpdateMenuAnimators positions the pages and sets initialized.
 * ApplyTrackActivation runs only once both initialized and calendarLoaded are true, so whichever
 * of layout setup or calendar arrival finishes last triggers it. Mode buttons record
 * lastSelectedButton and open child states (signup, version check, TrackActivation, network
 * transfer); OnChildClosed reads their results and resumes the flow until StartRace hands off to
 * ModeMenu.
 */
namespace App.Menu
{
	using App.Ipc;
	using App.Menus;
	using App.Services;
	using AdLoading;
	using AppCore;
	using Audio;
	using b;
	using Client;
	using Magic.Game.Common.Profile;
	using Magic.Game.Common.User;
	using Magic.Gui.Unity;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using UnityEngine;

	public class TrackSelectionState : OnlineProfileSaver
	{
		/// <summary>
		/// Status derived in UpdateTrackState: Locked while the page's ImageLocked has aAZ set,
		/// Available otherwise.
		/// </summary>
		public enum TrackStatus
		{
			Locked,
			Available
		}

		public Magic.Gui.Unity.Controls.Button ButtonAvatar;
		public Magic.Gui.Unity.Controls.Button ButtonBack;
		public Magic.Gui.Unity.Controls.Button ButtonCredits;
		public Magic.Gui.Unity.Controls.Button ButtonEdit;
		public Magic.Gui.Unity.Controls.Button ButtonFbConnect;
		public Magic.Gui.Unity.Controls.Button ButtonFbInvite;
		public Magic.Gui.Unity.Controls.Button ButtonFeedback;
		public Magic.Gui.Unity.Controls.Button ButtonLogin;
		public Magic.Gui.Unity.Controls.Button ButtonLogout;
		public Magic.Gui.Unity.Controls.Button ButtonQualification;
		public Magic.Gui.Unity.Controls.Button ButtonRanking;
		public Magic.Gui.Unity.Controls.Button ButtonRankingRowdy;
		public Magic.Gui.Unity.Controls.Button ButtonSettings;
		public Magic.Gui.Unity.Controls.Button ButtonShop;
		public Magic.Gui.Unity.Controls.Button ButtonToggleUserMenu;
		public Magic.Gui.Unity.Controls.Button ButtonTournament;
		public Magic.Gui.Unity.Controls.Button ButtonTraining;
		public Magic.Gui.Unity.Controls.Button ButtonWeather;
		public Magic.Gui.Unity.Controls.Canvas CanvasContent;
		public Magic.Gui.Unity.Controls.Canvas CanvasDataBonusTrack;
		public Magic.Gui.Unity.Controls.Canvas CanvasDataRegular;
		public Magic.Gui.Unity.Controls.Canvas CanvasDataRowdy;
		public Magic.Gui.Unity.Controls.Canvas CanvasLoggedIn;
		public Magic.Gui.Unity.Controls.Canvas CanvasLoggedOut;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingDefault;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingRowdy;
		public Magic.Gui.Unity.Controls.Canvas CanvasSubUserMenu;
		public Magic.Gui.Unity.Controls.Canvas CanvasSwipeContent;
		public Magic.Gui.Unity.Controls.Canvas CanvasTournamentClosed;
		public Magic.Gui.Unity.Controls.Canvas CanvasTournamentNotStarted;
		public Magic.Gui.Unity.Controls.Canvas CanvasTournamentRunning;
		public Magic.Gui.Unity.Controls.Canvas CanvasTrackSwipe;
		public TrackEntry selectedTrack;
		public Magic.Gui.Unity.Controls.Image ImageUserUp;
		public Magic.Gui.Unity.Controls.Image ImageWeather;
		public Magic.Gui.Unity.Controls.Label LabelQualificationTimeValue;
		public Magic.Gui.Unity.Controls.Label LabelUsername;
		public Magic.Gui.Unity.Controls.Text TextPremium;
		public Magic.Gui.Unity.Controls.Text TextTournamentInfo;
		public Magic.Gui.Unity.Controls.Text TextUnlock;
		/// <summary>
		/// Order the weather button cycles through; weatherIndex indexes this array, and
		/// OnLateEnable maps the saved weather to the matching position (SUN 0, SNOW 1, ICE 2).
		/// </summary>
		private readonly Magic.Game.Common.User.Weather[] WeatherLoop = new Magic.Game.Common.User.Weather[]
		{
			Magic.Game.Common.User.Weather.SUN,
			Magic.Game.Common.User.Weather.SNOW,
			Magic.Game.Common.User.Weather.ICE
		};
		
		/// <summary>
		/// Seconds between the periodic UpdateTrackState calls made from UpdateMenu.
		/// </summary>
		private const float updateTime = 1f;
		/// <summary>
		/// Decoded activator entries from the user config's TrackActivation; FindActivatorEntry and
		/// GetLatestTrackName read it, so it has to be assigned before ApplyTrackActivation runs.
		/// </summary>
		private XmlTrackActivatorEntry[] entries;
		/// <summary>
		/// Set by ApplyTrackActivation; until then UpdateTrackState does nothing, so the timer
		/// cannot update pages whose unlock and tournament entries are not yet filled in.
		/// </summary>
		private bool finishedActivation;
		private GameMode gameMode;
		private bool handleRowdyLogic;
		private bool initialized;
		/// <summary>
		/// Mode button that started the current flow; StartSelectedMode and StartRace branch on it,
		/// and null makes StartRace a no-op.
		/// </summary>
		private Magic.Gui.Unity.Controls.Button lastSelectedButton;
		/// <summary>
		/// Cleared in OnLateEnable only when a calendar request is queued, and set again when that
		/// request's NetworkTransferState closes.
		/// </summary>
		private bool calendarLoaded = true;
		/// <summary>
		/// Milliseconds by which the local clock is ahead of the server calendar's StartDate; used
		/// to shift tournament start times before comparing them with DateTime.Now.
		/// </summary>
		private long clockOffsetMilliseconds;
		/// <summary>
		/// Tournament returned by the last StartTournamentModeRequest; StartRace reads it and then
		/// clears it.
		/// </summary>
		private StartTournamentModeRequest.TournamentData tournamentEntry;
		private SwipeAnimator trackSelectionControl;
		/// <summary>
		/// One entry per edition track, in the order GetTracks returns them; this index is also the
		/// swipe page index.
		/// </summary>
		private List<TrackEntry> trackselection;
		/// <summary>
		/// Counts down by frame time; below zero it is reset to updateTime and the selected track
		/// is re-evaluated.
		/// </summary>
		private float updateGuiTimer;
		private int weatherIndex;

		/// <summary>
		/// Per-track page controls plus the activation, tournament and rank data
		/// ApplyTrackActivation and UpdateTrackState keep on it. UnlockEntry is the matching
		/// qualifier entry, TournamentEntry the matching non-qualifier entry, either null when none
		/// exists. IsHighlighted is true only after LockTrack ran for the entry.
		/// </summary>
		public class TrackEntry
		{
			public Magic.Gui.Unity.Controls.Canvas Canvas;
			public int TrackId;
			public Magic.Gui.Unity.Controls.Image ImageLocked;
			public bool IsBonus;
			public bool IsPremium;
			public bool IsQualified;
			public Magic.Gui.Unity.Controls.Label LabelActivationDate;
			public Magic.Gui.Unity.Controls.Label LabelName;
			public Magic.Gui.Unity.Controls.Label LabelNameLocked;
			public string TrackName;
			public bool IsHighlighted;
			public XmlTrackActivatorEntry UnlockEntry;
			public TrackStatus status;
			public XmlTrackActivatorEntry TournamentEntry;
			public CompetitionRank CompetitionRank;
			public StartTournamentModeRequest.TournamentState TournamentState;
		}

		/// <summary>
		/// Returns the first track in list order whose tournament entry starts later than now, or
		/// null when the list is not built or none qualifies.
		/// </summary>
		public TrackEntry FindFirstUpcomingTrack()
		{
			var now = System.DateTime.Now;
			if (trackselection == null)
			{
				return null;
			}

			return trackselection
				.Where(ts => ts.TournamentEntry != null && now < ts.TournamentEntry.LocalStartDate)
				.FirstOrDefault();
		}

		/// <summary>
		/// Lays pages side by side: with a page width of 800, pages land at x 0, 800 and 1600. The
		/// swipe control is activated after positioning so it starts from final coordinates, and
		/// initialized is set before ApplyTrackActivation, which returns early without it.
		/// </summary>
		protected override void UpdateMenuAnimators()
		{
			base.UpdateMenuAnimators();
			for (int i = 0; i < this.trackselection.Count; i++)
			{
				TrackEntry entry = this.trackselection[i];
				entry.Canvas.SetX((float)i * entry.Canvas.GetRect().width);
			}

			this.trackSelectionControl.Activate();
			this.initialized = true;
			this.ApplyTrackActivation();
		}

		/// <summary>
		/// Page indexes map straight into trackselection. selectedTrack is always refreshed, but
		/// the details panel is rebuilt only when the page actually changed.
		/// </summary>
		private void OnTrackChanged(int page, int previousPage)
		{
			this.selectedTrack = this.trackselection[page];
			if (page == previousPage)
			{
				return;
			}

			this.UpdateTrackDetails();
		}

		/// <summary>
		/// Child states after whose closing the user info is refreshed and a pending mode selection
		/// may resume.
		/// </summary>
		protected virtual bool IsOverlayChild(ControlNode node)
		{
			return node is SignupState
				|| node is LoginState
				|| node is RegisterState
				|| node is ProfileDeleteState;
		}

		/// <summary>
		/// Builds the full-version URL from the UpdateFullVersionUrl string by substituting the
		/// product identifier and the build target's enum name, and opens it only for premium
		/// tracks.
		/// </summary>
		private void OpenFullVersionUrl()
		{
			if (this.selectedTrack.IsPremium)
			{
				string key = "UpdateFullVersionUrl";
				string format = Localizer.B(key);
				format = format.Replace("%bundleId%", State.GetState<AppConfigLoader>().Package.ProductIdentifier);
				format = format.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), GameLog.b()));
				GameLog.Log(LogCat.WEB, "opening " + key + " " + format, null);
				Application.OpenURL(format);
			}
		}

		/// <summary>
		/// Result decides whether OnChildClosed drops the pending mode button. Nodes that are none
		/// of the three checked types count as completed, and a ProfileDeleteState counts as
		/// completed only when cancelled.
		/// </summary>
		protected virtual bool IsChildCompleted(ControlNode node)
		{
			LoginState loginState = node as LoginState;
			if (loginState != null)
			{
				return loginState.GetLoginPending();
			}

			RegisterState registerState = node as RegisterState;
			if (registerState != null)
			{
				return registerState.IsSubmitting();
			}

			ProfileDeleteState profileDeleteState = node as ProfileDeleteState;
			return profileDeleteState == null || profileDeleteState.IsCancelled;
		}

		/// <summary>
		/// Central dispatcher for every closed child: overlays and social states resume or abandon
		/// a pending mode selection, network transfers feed calendar, ranks and race starts, and
		/// TrackActivation, MessageState and CheckVersionState continue the start-race chain.
		/// </summary>
		public override void OnChildClosed(ControlNode node)
		{
			base.OnChildClosed(node);
			if (this.IsOverlayChild(node))
			{
				this.UpdateUserInfo();
				// With the default profile still active after the overlay, the pending mode
				// selection is dropped.
				if (State.GetState<ProfileManager>().GetConfig().IsDefaultProfile)
				{
					this.lastSelectedButton = null;
				}

				if (this.IsChildCompleted(node))
				{
					this.lastSelectedButton = null;
				}
				else if (node is RegisterState)
				{
					this.AddChild<FacebookConnectState>();
				}
				else if (this.lastSelectedButton != null)
				{
					this.CheckVersion();
				}
				else if (State.GetState<ModeGameMenu>().CompetitionRanks == null)
				{
					if (!State.GetState<ProfileManager>().GetConfig().IsDefaultProfile)
					{
						State.GetState<NetworkTransferState>().AddCommand(new CompetitionRanksMessage(null));
						State.GetState<NetworkTransferState>().HandlesConnectionEvents = true;
						this.AddChild<NetworkTransferState>();
					}
					this.UpdateTrackDetails();
				}
			}
			else if (node is FacebookConnectState)
			{
				this.UpdateUserInfo();
				if ((node as FacebookConnectState).HasSucceeded())
				{
					this.AddChild<FacebookInviteState>();
				}
				else if (this.lastSelectedButton != null)
				{
					this.CheckVersion();
				}
			}
			else if (node is FacebookInviteState && this.lastSelectedButton != null)
			{
				this.CheckVersion();
			}

			// A transfer can carry several commands at once (OnLateEnable may queue ranks and
			// calendar together), so each command type is checked separately instead of in an else
			// chain.
			NetworkTransferState transfer = node as NetworkTransferState;
			if (transfer != null)
			{
				GetCompetitionCalendarRequest cs = transfer.GetCommand<GetCompetitionCalendarRequest>();

				if (cs != null)
				{
					if (!cs.HasError() && !transfer.IsConnecting() && cs.EditionName != null)
					{
						// Ticks are 100 ns units, so dividing by 10000 gives milliseconds; the
						// offset is also copied to TrackActivation so both share one correction.
						this.clockOffsetMilliseconds = (System.DateTime.Now.Ticks - cs.StartDate.Ticks) / 10000L;
						State.GetState<TrackActivation>().ClockOffsetMilliseconds = this.clockOffsetMilliseconds;
						// Fetch time and date are recorded only when UpdateXml reports a change
						// for this edition.
						if (State.GetState<UserConfigState>().GetConfig().TrackActivation.UpdateXml(cs.EditionName))
						{
							State.GetState<TrackActivation>().CalendarFetchSeconds = cs.ClientTime;
							State.GetState<TrackActivation>().CalendarFetchDate = cs.StartDate;
						}
					}

					// Entries are reloaded and calendarLoaded is set even after an error, so
					// activation runs on whatever calendar XML is stored and the menu does not
					// wait forever.
					this.entries = State.GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
					this.calendarLoaded = true;
					this.ApplyTrackActivation();
				}

				CompetitionRanksMessage cs2 = transfer.GetCommand<CompetitionRanksMessage>();

				// Ranks are stored globally, then copied into every track entry before the details
				// panel is redrawn.
				if (cs2 != null && !cs2.HasError() && !transfer.IsConnecting())
				{
					State.GetState<ModeGameMenu>().CompetitionRanks = cs2.Ranks;

					foreach (TrackEntry current in this.trackselection)
					{
						this.UpdateCompetitionRank(current);
					}

					this.UpdateTrackDetails();
				}

				StartQualifyingModeRequest cs3 = transfer.GetCommand<StartQualifyingModeRequest>();
				if (!transfer.IsConnecting() && cs3 != null && !cs3.HasError())
				{
					// A token that differs from the stored MessageOfTheDay is remembered and shown
					// once; the race starts when that message closes (the MessageState branch
					// below). An empty or already seen token starts the race at once.
					if (!string.IsNullOrEmpty(cs3.QualifyingToken) && !State.GetState<ModeGameMenu>().MessageOfTheDay.Equals(cs3.QualifyingToken))
					{
						State.GetState<ModeGameMenu>().MessageOfTheDay = cs3.QualifyingToken;
						this.AddChild<MessageState>().Text.A(cs3.QualifyingToken);
					}
					else
					{
						this.StartRace();
					}
				}

				StartTournamentModeRequest cs4 = transfer.GetCommand<StartTournamentModeRequest>();
				if (!transfer.IsConnecting() && cs4 != null)
				{
					if (!cs4.HasError() && cs4.Tournament != null)
					{
						this.tournamentEntry = cs4.Tournament;
						State.GetState<UserConfigState>().GetConfig().TournamentId = cs4.Tournament.Prize;
						// A non-empty status means the tournament cannot start now, so it is shown
						// as a message instead of starting the race.
						if (!string.IsNullOrEmpty(this.tournamentEntry.Status))
						{
							string text = this.tournamentEntry.Status;
							// For single-player official tournaments the text is replaced by a
							// start-time hint built from the clock-corrected start.
							if (this.tournamentEntry.MaxPlayers == 1 && this.tournamentEntry.IsOfficial)
							{
								DateTime dt = this.tournamentEntry.StartTime.AddMilliseconds((double)this.clockOffsetMilliseconds);
								long offset = (System.DateTime.Now.Ticks - dt.Ticks) / 10000L;
								// Negating the offset gives time until the start. Example: a start
								// 2 h 30 min ahead gives a span of 2.5 hours, inside the 0 to 6
								// hour window, so the text shows "02:30:00"; past starts or starts
								// more than 6 hours away show the formatted date instead.
								TimeSpan timeSpan = TimeSpan.FromMilliseconds((double)(offset * -1L));
								if (timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 6.0)
								{
									text = Localizer.B("StateMenuTrackSelection.TournamentNotStarted.Span");
									string text1 = string.Concat(new string[]
									{
										timeSpan.Hours.ToString("00"),
										":",
										timeSpan.Minutes.ToString("00"),
										":",
										timeSpan.Seconds.ToString("00")
									});
									text = text.Replace("%timespan%", text1);
								}
								else
								{
									text = Localizer.B("StateMenuTrackSelection.TournamentNotStarted.Date");
									text = text.Replace("%date%", this.FormatDate(dt));
								}
								text = text + " " + Localizer.B("TryAgainLater");
							}
							this.AddChild<MessageState>().Text.A(text);
						}
						else
						{
							this.StartRace();
						}
					}
					else
					{
						// A season-over error disables the tournament button; other errors leave
						// the button as it was.
						if (cs4.GetErrorCode() == NetworkCommand.ErrorCodes.ERROR_SEASONOVER)
						{
							ButtonTournament.SetEnabled(false);
						}
					}
				}

				// Returns here so a closed transfer never falls into the TrackActivation,
				// MessageState or version-check handling below.
				return;
			}

			TrackActivation dts = node as TrackActivation;
			if (dts != null)
			{
				// Both results reload entries and re-run activation so lock states match the new
				// calendar, but only an active track continues to the selected mode.
				if (dts.Result == TrackActivation.ActivationResult.RESULT_TRACK_ACTIVE || dts.Result == TrackActivation.ActivationResult.RESULT_TRACK_INACTIVE)
				{
					this.entries = State.GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
					this.ApplyTrackActivation();
					if (dts.Result == TrackActivation.ActivationResult.RESULT_TRACK_ACTIVE)
					{
						this.StartSelectedMode();
					}
				}
			}
			else
			{
				if (node is MessageState)
				{
					// After a message closes, only qualification or an official tournament with
					// MaxPlayers 0 go on to the race; other messages just close.
					if (this.lastSelectedButton == this.ButtonQualification)
					{
						this.StartRace();
					}
					else
					{
						if (this.lastSelectedButton == this.ButtonTournament && this.tournamentEntry != null && this.tournamentEntry.MaxPlayers == 0 && this.tournamentEntry.IsOfficial)
						{
							this.StartRace();
						}
					}
				}
				else
				{
					CheckVersionState checkVersionState = node as CheckVersionState;
					// Once the version check has finished, a highlighted (locked-path) track first
					// goes through TrackActivation with its name as key; others start the mode
					// directly.
					if (checkVersionState != null && checkVersionState.UpdateFinished)
					{
						if (this.selectedTrack.IsHighlighted)
						{
							State.GetState<TrackActivation>().TrackKey = this.selectedTrack.TrackName;
							this.AddChild<TrackActivation>();
						}
						else
						{
							this.StartSelectedMode();
						}
					}
				}
			}
		}

		/// <summary>
		/// A highlighted track is not left as the saved track name, then the user config is saved
		/// before base teardown.
		/// </summary>
		public override void OnDisable2()
		{
			if (this.selectedTrack != null && this.selectedTrack.IsHighlighted)
			{
				State.GetState<UserConfigState>().GetConfig().TrackName = string.Empty;
			}

			State.GetState<UserConfigState>().Save();
			base.OnDisable2();
		}

		/// <summary>
		/// Profile changes recompute each track's rank and qualification for the new profile;
		/// language changes re-set both name labels from the track name key. Both then redraw
		/// details and user info before base handling.
		/// </summary>
		public override void OnEvent(object message, ref bool handled)
		{
			if (message is ProfileManager.ProfileChange)
			{
				using (List<TrackEntry>.Enumerator enumerator = this.trackselection.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						TrackEntry current = enumerator.Current;
						this.UpdateCompetitionRank(current);
					}
				}

				this.UpdateTrackDetails();
				this.UpdateUserInfo();
			}
			else
			{
				if (message is LocalizationInfo.LanguageChangedEvent)
				{
					using (List<TrackEntry>.Enumerator enumerator = this.trackselection.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							TrackEntry current = enumerator.Current;
							current.LabelNameLocked.A(Localizer.B(current.TrackName));
							current.LabelName.A(Localizer.B(current.TrackName));
						}
					}

					this.UpdateTrackDetails();
					this.UpdateUserInfo();
				}
			}

			base.OnEvent(message, ref handled);
		}

		/// <summary>
		/// Order matters: the layout must be read before CreateTrackEntries, which clones the
		/// CanvasTrack template from it, and the controls must exist before the handlers below are
		/// wired.
		/// </summary>
		protected override void OnLateEnable()
		{
			XmlGameEdition xmlGameEdition;
			XmlGameUserConfig xmlGameUserConfig;
			bool flag;
			bool flag2;

			base.OnLateEnable();
			State.GetState<ModeGameMenu>().EnabledCameraAds = false;
			base.SetLayout(GuiReader.Read(this, "StateMenuTrackSelection"));
			this.InitializeMenu();
			this.CreateTrackEntries();

			// Reset per enable so activation waits for the new UpdateMenuAnimators call;
			// calendarLoaded starts true and is cleared only if a calendar request is queued
			// further down.
			this.initialized = false;
			this.finishedActivation = false;
			this.calendarLoaded = true;
			this.clockOffsetMilliseconds = 0L;

			this.CanvasDataBonusTrack.aAZ = false;
			this.CanvasDataRegular.aAZ = false;
			this.CanvasDataRowdy.aAZ = false;
			this.TextTournamentInfo.aAZ = false;
			this.TextPremium.aAZ = false;
			this.TextUnlock.aAZ = false;

			// The toggle returned here is used by the user-menu buttons, which run their action
			// from its ShowThen callback.
			PanelToggle dialogService = this.AddMenuAnimator(this.ButtonToggleUserMenu, this.CanvasSubUserMenu, this.ImageUserUp, null, null);
			this.trackSelectionControl = new SwipeAnimator(this.CanvasTrackSwipe, AnimatorBase.SwipeAxis.Horizontal);
			this.trackSelectionControl.OnPageChanged = new Action<int, int>(this.OnTrackChanged);
			xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().Edition;
			if (!xmlGameEdition.DressCustomization)
			{
				this.ButtonAvatar.aAZ = false;
			}

			// Mode buttons run SelectMode from InvokeAfterClose, passing the clicked button so
			// SelectMode can tell the three modes apart.
			this.ButtonTraining.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.InvokeAfterClose(delegate { this.SelectMode(button); }, true);
			};
			this.ButtonQualification.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.InvokeAfterClose(delegate { this.SelectMode(button); }, true);
			};
			this.ButtonTournament.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.InvokeAfterClose(delegate { this.SelectMode(button); }, true);
			};
			this.ButtonShop.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.OpenFullVersionUrl();
			};
			this.ButtonShop.aAZ = false;
			this.ButtonWeather.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.CycleWeather();
			};

			this.lastSelectedButton = null;

			this.ButtonBack.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.GoBack();
			};
			this.ButtonSettings.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.MenuAnimator.ShowThen(this, delegate { this.OpenSubMenu(button); });
			};
			this.ButtonCredits.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.MenuAnimator.ShowThen(this, delegate { this.OpenSubMenu(button); });
			};
			this.ButtonFeedback.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.SendFeedback();
			};
			// Login clears any pending mode so closing the signup overlay does not resume a race
			// flow.
			this.ButtonLogin.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.lastSelectedButton = null;
				this.InvokeAfterClose(delegate { this.AddChild<SignupState>(); }, false);
			};
			this.ButtonEdit.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				dialogService.ShowThen(this, delegate
				{
					this.InvokeAfterClose(delegate { this.AddChild<LoginState>(); }, false);
				});
			};
			this.ButtonLogout.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				dialogService.ShowThen(this, delegate
				{
					this.InvokeAfterClose(delegate { this.AddChild<ProfileDeleteState>(); }, false);
				});
			};
			this.ButtonAvatar.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.OpenSubMenu(button);
			};
			this.ButtonFbConnect.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				dialogService.ShowThen(this, delegate
				{
					this.InvokeAfterClose(delegate { this.AddChild<FacebookConnectState>(); }, false);
				});
			};
			this.ButtonFbInvite.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
			{
				dialogService.ShowThen(this, delegate
				{
					this.InvokeAfterClose(delegate { this.AddChild<FacebookInviteState>(); }, false);
				});
			};

			this.UpdateUserInfo();
			// Without the game user config the method stops here, leaving weather, rowdy layout
			// and network requests unset.
			xmlGameUserConfig = State.GetState<UserConfigState>().GetConfig() as XmlGameUserConfig;
			if (xmlGameUserConfig == null)
			{
				GameLog.Error("XmlGameUserConfig is null");
				return;
			}

			// Maps the saved weather to its WeatherLoop index; any unknown value is rewritten to
			// SUN so the config and index agree.
			switch (xmlGameUserConfig.Weather)
			{
			case (int)Magic.Game.Common.User.Weather.SNOW:
				this.weatherIndex = 1;
				break;
			case (int)Magic.Game.Common.User.Weather.ICE:
				this.weatherIndex = 2;
				break;
			case (int)Magic.Game.Common.User.Weather.SUN:
			default:
				xmlGameUserConfig.Weather = (int)Magic.Game.Common.User.Weather.SUN;
				this.weatherIndex = 0;
				break;
			}

			// Rowdy mode shows the rowdy ranking panel, moves Training to the Tournament button's
			// top position and hides Tournament.
			this.handleRowdyLogic = xmlGameUserConfig.GameMode == GameMode.MINIMODE_ROWDY;
			this.CanvasRankingRowdy.aAZ = this.handleRowdyLogic;
			this.CanvasRankingDefault.aAZ = !this.CanvasRankingRowdy.aAZ;
			if (this.handleRowdyLogic)
			{
				this.ButtonTraining.SetTop(this.ButtonTournament.GetTop());
				this.ButtonTournament.aAZ = false;
			}

			this.UpdateWeatherImage();
			this.gameMode = xmlGameUserConfig.GameMode;
			// flag is true when no calendar XML is stored, flag2 when no ranks are loaded; flag3
			// records whether any command was queued so a single transfer child handles all of
			// them.
			flag = !State.GetState<UserConfigState>().GetConfig().TrackActivation.HasXml;
			flag2 = State.GetState<ModeMenu>().CompetitionRanks == null;
			string id = State.GetState<EditionState>().Edition.Id;
			bool flag3 = false;
			// Ranks are requested only for a real profile.
			if (flag2 && !State.GetState<ProfileManager>().GetConfig().IsDefaultProfile)
			{
				State.GetState<NetworkTransferState>().AddCommand(new CompetitionRanksMessage(null));
				flag3 = true;
			}
			if (flag)
			{
				this.calendarLoaded = false;
				GetCompetitionCalendarRequest cs = new GetCompetitionCalendarRequest(null, id);
				// The default profile queues the calendar as an offline command; a real profile
				// queues it as a normal command.
				if (State.GetState<ProfileManager>().GetConfig().IsDefaultProfile)
				{
					State.GetState<NetworkTransferState>().AddOfflineCommand(cs);
				}
				else
				{
					State.GetState<NetworkTransferState>().AddCommand(cs);
				}
				flag3 = true;
			}
			else
			{
				// With stored calendar XML, entries are decoded at once and calendarLoaded stays
				// true, so activation runs as soon as UpdateMenuAnimators sets initialized.
				this.entries = State.GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
			}
			if (flag3)
			{
				State.GetState<NetworkTransferState>().HandlesConnectionEvents = true;
				State.GetState<NetworkTransferState>().CustomMessage = Localizer.B("StateMenuTrackSelection.MessageRaceCalendar");
				this.AddChild<NetworkTransferState>();
			}
		}

		/// <summary>
		/// The current sub-state is captured before the base call so it can still be inspected
		/// after closing; closing the avatar screen also runs InvokeAfterClose with no action.
		/// </summary>
		protected override bool CloseSubState()
		{
			State state = this.CurrentSubState;
			bool result;
			if (base.CloseSubState())
			{
				AvatarCustomizationState avatarState = state as AvatarCustomizationState;
				if (avatarState != null)
				{
					this.InvokeAfterClose(null, false);
				}

				result = true;
			}
			else
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// The swipe control is updated only while CanvasContent exists with aAZ set and the state
		/// is not blocked. The timer runs regardless and re-evaluates the selected track about once
		/// per second.
		/// </summary>
		public override void UpdateMenu()
		{
			base.UpdateMenu();
			if (this.trackSelectionControl != null && this.CanvasContent != null && this.CanvasContent.aAZ && !this.IsBlocked())
			{
				this.trackSelectionControl.Update();
			}

			updateGuiTimer -= Time.deltaTime;
			if (updateGuiTimer < 0f)
			{
				updateGuiTimer = updateTime;
				this.UpdateTrackState(this.selectedTrack);
			}
		}

		/// <summary>
		/// Training needs no login: a highlighted track goes through TrackActivation first,
		/// otherwise the race starts. Qualification and tournament require a non-default profile,
		/// so the default profile is sent to signup, and OnChildClosed resumes the flow afterwards.
		/// </summary>
		private void SelectMode(Magic.Gui.Unity.Controls.Button button)
		{
			this.lastSelectedButton = button;
			if (this.lastSelectedButton == this.ButtonTraining)
			{
				if (this.selectedTrack.IsHighlighted)
				{
					State.GetState<TrackActivation>().TrackKey = this.selectedTrack.TrackName;
					this.AddChild<TrackActivation>();
				}
				else
				{
					StartRace();
				}
			}
			else
			{
				XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
				if (xmlProfile.IsDefaultProfile)
				{
					this.AddChild<SignupState>();
				}
				else
				{
					CheckVersion();
				}
			}
		}

		/// <summary>
		/// Advances and wraps the index: from ICE (index 2) it goes to 3, which equals the length,
		/// so it returns to 0 (SUN). The new value is written to the user config immediately.
		/// </summary>
		private void CycleWeather()
		{
			XmlUserConfig config = State.GetState<UserConfigState>().GetConfig();
			weatherIndex++;
			if (weatherIndex >= WeatherLoop.Length)
			{
				weatherIndex = 0;
			}

			config.Weather = (int)WeatherLoop[weatherIndex];
			this.UpdateWeatherImage();
		}

		private void CheckVersion()
		{
			this.AddChild<CheckVersionState>();
		}

		/// <summary>
		/// If a sub-state such as settings or avatar was open, closing it restores the main content
		/// instead of leaving the menu.
		/// </summary>
		private void GoBack()
		{
			if (this.CloseSubState())
			{
				this.CanvasContent.aAZ = true;
			}
			else
			{
				this.InvokeAfterClose(new Action(this.OpenMainMenu), true);
			}
		}

		/// <summary>
		/// CanvasContent gets aAZ false for every sub-menu; GoBack sets it true again when the
		/// sub-state closes.
		/// </summary>
		private void OpenSubMenu(Magic.Gui.Unity.Controls.Button button)
		{
			CanvasContent.aAZ = false;
			if (button == ButtonCredits)
			{
				this.InvokeAfterClose(new Action(OpenCredits), true);
			}
			else if (button == ButtonSettings)
			{
				this.SwitchSubState(State.GetState<GameOptionsState>());
			}
			else if (button == ButtonAvatar)
			{
				// The avatar screen sets aAZ on ButtonBack and disables ModeGameMenu controls
				// while it is open.
				ButtonBack.aAZ = true;
				State.GetState<ModeGameMenu>().SetControlEnabled(false);

				this.SwitchSubState(State.GetState<AvatarCustomizationState>());
			}
		}

		/// <summary>
		/// Builds a mailto link from the feedback strings with product, platform, device and
		/// version substituted into the body.
		/// </summary>
		private void SendFeedback()
		{
			string text = Localizer.B("FeedbackMail");
			string text2 = Localizer.B("FeedbackSubject");
			string text3 = Localizer.GetOrDefault("FeedbackBody", string.Empty);
			text3 = text3.Replace("%product%", State.GetState<AppConfigLoader>().Package.ProductIdentifier);
			text3 = text3.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), GameLog.b()));
			text3 = text3.Replace("%device%", DeviceInfo.GetDeviceModel());
			text3 = text3.Replace("%version%", State.GetState<UpdateManager>().GetMainBundleVersion().ToString());
			// EscapeURL form-encodes spaces as '+', so those are turned into %20, the space
			// encoding used in mailto query strings.
			text3 = WWW.EscapeURL(text3);
			text2 = WWW.EscapeURL(text2);
			text3 = text3.Replace("+", "%20");
			text2 = text2.Replace("+", "%20");
			string text4 = "mailto:" + text + "?subject=" + text2 + "&body=" + text3;
			GameLog.Log(LogCat.WEB, "triggering send mail " + text4, null);
			Application.OpenURL(text4);
		}

		/// <summary>
		/// Runs only after both the layout (initialized) and the calendar (calendarLoaded) are
		/// ready, whichever arrives last. Each track's entries, rank and lock state are recomputed
		/// from scratch, then the method either announces a newly activated track or scrolls to the
		/// saved one.
		/// </summary>
		private void ApplyTrackActivation()
		{
			if (!this.calendarLoaded || !this.initialized)
			{
				return;
			}

			this.finishedActivation = true;
			foreach (TrackEntry current in this.trackselection)
			{
				// The qualifier entry governs unlocking; the non-qualifier entry governs the
				// tournament window.
				current.UnlockEntry = this.FindActivatorEntry(this.gameMode, current.TrackId, true);
				current.TournamentEntry = this.FindActivatorEntry(this.gameMode, current.TrackId, false);
				current.IsQualified = false;
				current.CompetitionRank = null;
				this.UpdateCompetitionRank(current);
				current.IsHighlighted = false;
				// The debug flag unlocks every track; otherwise a track is unlocked only if one of
				// its entries is enabled and it is not premium.
				if (GameLog.A(DebugFlags.pN))
				{
					this.UnlockTrack(current);
				}
				else
				{
					if ((current.UnlockEntry != null && current.UnlockEntry.IsEnabled) || (current.TournamentEntry != null && current.TournamentEntry.IsEnabled))
					{
						if (current.IsPremium)
						{
							this.LockTrack(current);
						}
						else
						{
							this.UnlockTrack(current);
						}
					}
					else
					{
						this.LockTrack(current);
					}
				}

				// Run per track so status and TournamentState are set before the selection logic
				// below.
				this.UpdateTrackState(current);
			}

			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();

			// Only once a latest track has been recorded: a newer latest track that is neither the
			// recorded one nor the current selection is saved, scrolled to and announced. The
			// return skips the normal scroll below.
			if (!string.IsNullOrEmpty(config.LastActivatedTrack))
			{
				string text = this.GetLatestTrackName();
				if (!text.Equals(config.LastActivatedTrack) && !text.Equals(config.TrackName))
				{
					config.LastActivatedTrack = text;
					config.TrackName = text;
					this.ScrollToTrack(text);
					this.lastSelectedButton = null;
					string format = Localizer.B("StateMessage.NewTrackMessage");
					format = format.Replace("%track%", Localizer.B(text));
					this.AddChild<MessageState>().Text.A(format);
					return;
				}
			}

			// Scrolls to the saved track. If the loop reaches the last page without a match, the
			// latest activated track is used, or the first track when none is active; only in the
			// latter-found case is it also recorded as LastActivatedTrack.
			for (int i = 0; i < this.trackselection.Count; i++)
			{
				if (i == this.trackselection.Count - 1 && config.TrackName != this.trackselection[i].TrackName)
				{
					config.TrackName = this.GetLatestTrackName();
					if (string.IsNullOrEmpty(config.TrackName))
					{
						config.TrackName = this.trackselection.First().TrackName;
					}
					else
					{
						config.LastActivatedTrack = config.TrackName;
					}
					this.trackSelectionControl.GetPosition(this.trackselection.FirstOrDefault(ts => ts.TrackName.Equals(config.TrackName)).Canvas);
					break;
				}
				else if (config.TrackName == this.trackselection[i].TrackName)
				{
					this.trackSelectionControl.GetPosition(this.trackselection[i].Canvas);
					break;
				}
			}
		}

		/// <summary>
		/// Uses the "g" pattern (short date plus short time) of the culture built from the edition
		/// culture and the user language.
		/// </summary>
		private string FormatDate(DateTime dt)
		{
			string language = State.GetState<UserConfigState>().GetConfig().Language;
			string culture = State.GetState<EditionState>().Edition.Culture;
			CultureInfo p = LocalizationInfo.A(culture, language);
			return dt.ToString("g", p);
		}

		/// <summary>
		/// Qualification and tournament go through a server request whose result is handled in
		/// OnChildClosed; any other button starts the race directly.
		/// </summary>
		private void StartSelectedMode()
		{
			if (this.lastSelectedButton == this.ButtonQualification)
			{
				State.GetState<NetworkTransferState>().AddCommand(new StartQualifyingModeRequest(null));
				this.AddChild<NetworkTransferState>();
			}
			else
			{
				if (this.lastSelectedButton == this.ButtonTournament)
				{
					// The track id is resolved from the selected track's name and sent with the
					// configured game mode.
					int seasonId = State.GetState<EditionState>().GetTrackId(this.selectedTrack.TrackName);
					GameMode gameMode = State.GetState<UserConfigState>().GetConfig().GameMode;
					State.GetState<NetworkTransferState>().AddCommand(new StartTournamentModeRequest(null, seasonId, gameMode));
					this.AddChild<NetworkTransferState>();
				}
				else
				{
					this.StartRace();
				}
			}
		}

		/// <summary>
		/// Picks, among entries for the current game mode whose track exists in the edition and is
		/// neither premium nor bonus, the one that is enabled or already started with the latest
		/// LocalStartDate. The scan runs from the end and replaces only on a strictly later date,
		/// so on ties the highest index wins. Returns an empty string when none qualifies.
		/// </summary>
		private string GetLatestTrackName()
		{
			int num = -1;
			for (int i = this.entries.Length - 1; i >= 0; i--)
			{
				XmlTrackActivatorEntry entry = this.entries[i];
				List<XmlAppTrack> tracks = State.GetState<EditionState>().Edition.GetTracks();
				bool flag = tracks.Any((XmlAppTrack t) => t.Id == entry.TrackId && !t.IsPremium && !t.IsBonus);
				if (flag && entry.RaceClass == (int)this.gameMode)
				{
					if (entry.IsEnabled || System.DateTime.Now > entry.LocalStartDate)
					{
						if (num < 0)
						{
							num = i;
						}
						else
						{
							if (entry.LocalStartDate > this.entries[num].LocalStartDate)
							{
								num = i;
							}
						}
					}
				}
			}

			if (num >= 0)
			{
				return State.GetState<EditionState>().GetTrackName(this.entries[num].TrackId);
			}

			return string.Empty;
		}

		/// <summary>
		/// First entry matching mode, track id and qualifier flag, or null; duplicates after the
		/// first are ignored.
		/// </summary>
		private XmlTrackActivatorEntry FindActivatorEntry(GameMode md, int trackId, bool isQualifier)
		{
			XmlTrackActivatorEntry result = this.entries.FirstOrDefault((XmlTrackActivatorEntry a) => a.RaceClass == (int)md && a.TrackId == trackId && a.IsQualifier == isQualifier);
			return result;
		}

		/// <summary>
		/// Writes the race type for the chosen button into the user config; for tournaments it also
		/// copies the tournament's Points into Weather and resolves TrackName from its Entries,
		/// then clears tournamentEntry. Control then passes to ModeMenu with this state set as the
		/// loading state's next state.
		/// </summary>
		private void StartRace()
		{
			if (this.lastSelectedButton == null)
			{
				return;
			}

			XmlUserConfig xmlUserConfig = State.GetState<UserConfigState>().GetConfig();
			if (this.lastSelectedButton == this.ButtonTraining)
			{
				xmlUserConfig.RaceType = (int)RaceType.TRAINING;
			}
			else
			{
				if (this.lastSelectedButton == this.ButtonQualification)
				{
					xmlUserConfig.RaceType = (int)RaceType.QUALIFYING;
				}
				else
				{
					if (this.lastSelectedButton == this.ButtonTournament)
					{
						xmlUserConfig.RaceType = (int)RaceType.TOURNAMENT;
						xmlUserConfig.Weather = this.tournamentEntry.Points;
						xmlUserConfig.TrackName = State.GetState<EditionState>().GetTrackName(this.tournamentEntry.Entries);
						this.tournamentEntry = null;
					}
				}
			}

			State.GetState<LoadingState>().NextState = this;
			State.GetState<ModeMenu>().EnterMenu();
		}

		/// <summary>
		/// Clones the layout's CanvasTrack template once per edition track into the swipe
		/// container, giving each a map texture from "Gui/Textures/Map" plus the track name plus
		/// ".jpg". The template itself gets aAZ false; only the clones get it set. Lock state is
		/// left to ApplyTrackActivation.
		/// </summary>
		private void CreateTrackEntries()
		{
			List<XmlAppTrack> tracks = State.GetState<EditionState>().Edition.GetTracks();
			this.trackselection = new List<TrackEntry>();
			Magic.Gui.Unity.Controls.Control canvas = this.GetLayout();
			Magic.Gui.Unity.Controls.Canvas canvas2 = canvas.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasTrack");
			canvas2.aAZ = false;
			foreach (XmlAppTrack current in tracks)
			{
				Magic.Gui.Unity.Controls.Canvas canvas3 = (Magic.Gui.Unity.Controls.Canvas)canvas2.Clone(true);
				this.CanvasSwipeContent.AddChild(canvas3);
				canvas3.aAZ = true;
				canvas3.SetName("Content" + current.Name);
				Magic.Gui.Unity.Controls.Image controlById = canvas3.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageTrack");
				controlById.SetTexture(global::b.TextureLoader.Load(this, "Gui/Textures/Map" + current.Name + ".jpg") as Texture2D);
				string text = Localizer.B(current.Name);
				Magic.Gui.Unity.Controls.Label controlById2 = canvas3.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
				controlById2.aAZ = false;
				Magic.Gui.Unity.Controls.Label controlById3 = canvas3.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelNameLocked");
				Magic.Gui.Unity.Controls.Label controlById4 = canvas3.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelActivationDate");
				controlById2.A(text);
				controlById3.A(text);
				controlById4.A(string.Empty);
				TrackEntry item = new TrackEntry
				{
					TrackName = current.Name,
					TrackId = current.Id,
					IsPremium = current.IsPremium,
					IsBonus = current.IsBonus,
					Canvas = canvas3,
					ImageLocked = canvas3.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageLocked"),
					LabelActivationDate = controlById4,
					LabelName = controlById2,
					LabelNameLocked = controlById3
				};
				item.Canvas.aAZ = true;

				this.trackselection.Add(item);
			}
		}

		/// <summary>
		/// Marks the entry highlighted even when it ends up unlocked. An entry already Available is
		/// unlocked instead. Otherwise the activation label shows the unlock date for non-premium
		/// tracks with an unlock entry, overwritten by the bonus text for bonus tracks, and the
		/// lock image switches between locked and premium textures.
		/// </summary>
		private void LockTrack(TrackEntry container)
		{
			container.IsHighlighted = true;
			if (container.status == TrackStatus.Available)
			{
				this.UnlockTrack(container);
			}
			else
			{
				if (!container.IsPremium && container.UnlockEntry != null)
				{
					System.DateTime startDate = container.UnlockEntry.LocalStartDate;
					container.LabelActivationDate.A(this.FormatDate(startDate));
				}

				if (container.IsBonus)
				{
					container.LabelActivationDate.A(Localizer.B("BonusTrack"));
				}

				container.ImageLocked.aAZ = true;
				container.ImageLocked.SetTexture(global::b.TextureLoader.Load(this, "Gui/Textures/" + ((!container.IsPremium) ? "MapLocked.png" : "MapPremium.png")) as Texture2D);
				container.LabelNameLocked.aAZ = true;
				container.LabelName.aAZ = false;
			}
		}

		/// <summary>
		/// Positions the swipe control on every page whose name matches; names are expected to be
		/// unique.
		/// </summary>
		private void ScrollToTrack(string trackName)
		{
			foreach (TrackEntry current in this.trackselection)
			{
				if (current.TrackName.Equals(trackName))
				{
					this.trackSelectionControl.GetPosition(current.Canvas);
				}
			}
		}

		/// <summary>
		/// Splits whole seconds into hours, minutes and seconds, with hours unpadded. Example: 3725
		/// s gives 62 minutes, 1 hour, then 2 minutes and 5 seconds, producing "1:02:05".
		/// </summary>
		private string FormatTimeSpan(TimeSpan span)
		{
			int num = (int)span.TotalSeconds;
			int num2 = num / 60;
			int num3 = num2 / 60;
			num2 -= num3 * 60;
			num -= num3 * 3600 + num2 * 60;
			return string.Concat(new object[]
			{
				num3,
				":",
				num2.ToString("00"),
				":",
				num.ToString("00")
			});
		}

		/// <summary>
		/// Reverses LockTrack's control changes, but leaves IsHighlighted as it is.
		/// </summary>
		private void UnlockTrack(TrackEntry container)
		{
			container.ImageLocked.aAZ = false;
			container.LabelNameLocked.aAZ = false;
			container.LabelName.aAZ = true;
			container.LabelActivationDate.aAZ = false;
		}

		/// <summary>
		/// Rebuilds the details panel for the selected track and also saves its name as the
		/// configured track. It shows at most one of the three tournament panels, fills that
		/// panel's labels, sets which mode buttons are enabled and shown, and re-wires the ranking
		/// buttons with a freshly built URL.
		/// </summary>
		private void UpdateTrackDetails()
		{
			if (this.selectedTrack == null)
			{
				return;
			}

			string text = this.selectedTrack.TrackName;
			State.GetState<UserConfigState>().GetConfig().TrackName = text;
			// Placeholder shown when there is no tournament entry; replaced from the qualification
			// threshold otherwise.
			this.LabelQualificationTimeValue.A("--:--.---");
			XmlTrackActivatorEntry tournamentEntry = this.selectedTrack.TournamentEntry;
			if (tournamentEntry != null)
			{
				int qualificationThreshold = tournamentEntry.QualificationThreshold;
				this.LabelQualificationTimeValue.A(App.Skiing.RaceState.SetTrackId(qualificationThreshold));
				DateTime localStartDate = tournamentEntry.LocalStartDate;
				System.DateTime localEndDate = tournamentEntry.LocalEndDate;
				this.CanvasTournamentNotStarted.aAZ = (this.selectedTrack.TournamentState == StartTournamentModeRequest.TournamentState.NOTSTARTED);
				this.CanvasTournamentRunning.aAZ = (this.selectedTrack.TournamentState == StartTournamentModeRequest.TournamentState.ISRUNNING);
				this.CanvasTournamentClosed.aAZ = (this.selectedTrack.TournamentState == StartTournamentModeRequest.TournamentState.ISOVER);
				// canvas starts as the not-started panel and is switched to the running or closed
				// panel, so the label lookups below read from whichever panel is shown.
				Magic.Gui.Unity.Controls.Canvas canvas = this.CanvasTournamentNotStarted;
				if (this.CanvasTournamentNotStarted.aAZ)
				{
					// A track whose lock image has aAZ set gets no qualification hint.
					if (this.selectedTrack.ImageLocked.aAZ)
					{
						this.TextTournamentInfo.A(string.Empty);
					}
					else
					{
						if (this.selectedTrack.IsQualified)
						{
							this.TextTournamentInfo.A(Localizer.B(this.TextTournamentInfo.GetTextKey() + ".Qualified"));
						}
						else
						{
							this.TextTournamentInfo.A(Localizer.B(this.TextTournamentInfo.GetTextKey() + ".NotQualified"));
						}
					}
				}
				else
				{
					if (this.CanvasTournamentRunning.aAZ)
					{
						canvas = this.CanvasTournamentRunning;
						string text2 = string.Empty;
						if (!this.selectedTrack.IsQualified)
						{
							text2 = Localizer.B(this.TextTournamentInfo.GetTextKey() + ".NotQualified");
						}
						this.TextTournamentInfo.A(text2);
					}
					else
					{
						if (this.CanvasTournamentClosed.aAZ)
						{
							canvas = this.CanvasTournamentClosed;
							this.TextTournamentInfo.A(Localizer.B(this.TextTournamentInfo.GetTextKey() + ".Over"));
						}
					}
				}
				// Labels are looked up by id and may be absent from a given panel, hence each null
				// check.
				Magic.Gui.Unity.Controls.Label controlById = canvas.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelTournamentStartValue");
				if (controlById != null)
				{
					controlById.A(this.FormatDate(localStartDate));
				}
				Magic.Gui.Unity.Controls.Label controlById2 = canvas.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelTournamentEndValue");
				if (controlById2 != null)
				{
					controlById2.A(this.FormatDate(localEndDate));
				}
				Magic.Gui.Unity.Controls.Label controlById3 = canvas.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelTimeValue");
				if (controlById3 != null)
				{
					CompetitionRank rank = this.selectedTrack.CompetitionRank;
					// Time is in milliseconds. Example: 83456 gives 83.456 s, 1 whole minute and
					// 23.456 s left, shown with position 3 as "1:23.456 (3.)".
					if (rank != null && rank.Time > 0 && rank.Position > 0)
					{
						int ws = rank.Time;
						float num = (float)ws / 1000f;
						int num2 = (int)(num / 60f);
						num -= (float)(num2 * 60);
						string text3 = string.Concat(new object[]
						{
							num2,
							":",
							num.ToString("00.000")
						});
						string text4 = "(" + rank.Position + ".)";
						controlById3.A(text3 + " " + text4);
					}
					else
					{
						controlById3.A("-:--.---");
					}
				}
				Magic.Gui.Unity.Controls.Label controlById4 = canvas.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelTournamentWeatherValue");
				if (controlById4 != null)
				{
					// Unknown weather ids fall back to the sun label.
					Magic.Game.Common.User.Weather weather = (Magic.Game.Common.User.Weather)tournamentEntry.WeatherId;
					string text5 = "LabelSun";
					if (weather == Magic.Game.Common.User.Weather.SNOW)
					{
						text5 = "LabelSnow";
					}
					else
					{
						if (weather == Magic.Game.Common.User.Weather.ICE)
						{
							text5 = "LabelIce";
						}
					}
					controlById4.A(Localizer.B(text5));
				}
			}
			else
			{
				// No tournament entry: all three tournament panels are turned off.
				Magic.Gui.Unity.Controls.Canvas canvas2 = this.CanvasTournamentNotStarted;
				Magic.Gui.Unity.Controls.Canvas canvas3 = this.CanvasTournamentRunning;
				this.CanvasTournamentClosed.aAZ = (canvas3.aAZ = (canvas2.aAZ = false));
			}

			if (this.selectedTrack.status == TrackStatus.Locked)
			{
				this.ButtonTournament.SetEnabled(false);
				this.ButtonQualification.SetEnabled(false);
				this.ButtonTraining.SetEnabled(false);
			}
			else
			{
				// Available track: qualification needs an unlock entry, training is always
				// enabled, and tournament stays disabled unless the running tournament is inside
				// its local time window, the player has an available rank and the entry belongs to
				// this track.
				this.ButtonQualification.SetEnabled(this.selectedTrack.UnlockEntry != null);
				this.ButtonTraining.SetEnabled(true);
				this.ButtonTournament.SetEnabled(false);
				if (this.selectedTrack.TournamentEntry != null && this.selectedTrack.TournamentState == StartTournamentModeRequest.TournamentState.ISRUNNING)
				{
					bool flag = System.DateTime.Now > this.selectedTrack.TournamentEntry.LocalStartDate && System.DateTime.Now < this.selectedTrack.TournamentEntry.LocalEndDate;
					bool flag2 = this.selectedTrack.CompetitionRank != null && this.selectedTrack.CompetitionRank.IsAvailable;
					bool flag3 = this.selectedTrack.TrackId == this.selectedTrack.TournamentEntry.TrackId;
					if (flag && flag2 && flag3)
					{
						this.ButtonTournament.SetEnabled(true);
					}
				}
			}

			// Premium tracks show only the shop button; rowdy mode also keeps the tournament
			// button hidden.
			this.ButtonShop.aAZ = this.selectedTrack.IsPremium;
			this.ButtonTraining.aAZ = (this.ButtonQualification.aAZ = !this.selectedTrack.IsPremium);
			this.ButtonTournament.aAZ = (!this.selectedTrack.IsPremium && !this.handleRowdyLogic);
			if (this.selectedTrack.UnlockEntry != null)
			{
				text = Localizer.B(this.TextUnlock.GetTextKey());
				text = text.Replace("%date%", this.FormatDate(this.selectedTrack.UnlockEntry.LocalStartDate));
				this.TextUnlock.A(text);
			}

			this.TextPremium.aAZ = this.selectedTrack.IsPremium;
			// The unlock text is shown only for locked non-premium tracks; the tournament hint
			// only for regular, unlocked, non-bonus tracks outside rowdy mode.
			this.TextUnlock.aAZ = (!this.TextPremium.aAZ && this.selectedTrack.status == TrackStatus.Locked);
			this.TextTournamentInfo.aAZ = (!this.handleRowdyLogic && !this.TextUnlock.aAZ && !this.selectedTrack.IsPremium && !this.selectedTrack.IsBonus);
			this.CanvasDataRegular.aAZ = (!this.selectedTrack.IsBonus && !this.handleRowdyLogic);
			this.CanvasDataBonusTrack.aAZ = this.selectedTrack.IsBonus;
			this.CanvasDataRowdy.aAZ = (this.handleRowdyLogic && !this.selectedTrack.IsBonus);
			if (this.selectedTrack.IsBonus || this.handleRowdyLogic)
			{
				this.ButtonQualification.A(Localizer.B("Online"));
			}
			else
			{
				this.ButtonQualification.A(Localizer.B("Qualification"));
			}

			// Without an EditionRankingUrl string both ranking buttons are disabled. Otherwise
			// %nick% (empty for the default profile), %id% (the running tournament's id, else the
			// unlock entry's id, else empty) and %lang% are substituted.
			string text6 = Localizer.GetOrDefault("EditionRankingUrl", string.Empty);
			if (string.IsNullOrEmpty(text6))
			{
				this.ButtonRanking.SetEnabled(false);
				this.ButtonRankingRowdy.SetEnabled(false);
			}
			else
			{
				string text7 = string.Empty;
				if (!State.GetState<ProfileManager>().GetConfig().IsDefaultProfile)
				{
					text7 = State.GetState<ProfileManager>().GetConfig().Player.Nickname;
				}
				string text8 = string.Empty;
				if (this.CanvasTournamentRunning.aAZ && tournamentEntry != null)
				{
					text8 = tournamentEntry.Id.ToString();
				}
				else
				{
					if (this.selectedTrack.UnlockEntry != null)
					{
						text8 = this.selectedTrack.UnlockEntry.Id.ToString();
					}
				}

				text6 = text6.Replace("%nick%", text7);
				text6 = text6.Replace("%id%", text8);
				text6 = text6.Replace("%lang%", State.GetState<UserConfigState>().GetConfig().Language);
				this.ButtonRankingRowdy.SetEnabled(true);
				this.ButtonRanking.SetEnabled(true);
				// The handler captures this call's URL, so it changes each time the details are
				// rebuilt.
				this.ButtonRanking.Clicked = (this.ButtonRankingRowdy.Clicked = delegate(Magic.Gui.Unity.Controls.Button button)
				{
					this.AddChild<WebViewPluginManager>().Call("Open", new string[]
					{
						text6
					});
				});
			}
		}

		/// <summary>
		/// The default profile never has a rank or qualification. For others, a track with a
		/// tournament entry looks up its rank by the entry id; TryGetValue sets the rank to null on
		/// a miss. When no ranks are loaded, the previous rank is kept.
		/// </summary>
		private void UpdateCompetitionRank(TrackEntry container)
		{
			bool isDefaultProfile = State.GetState<ProfileManager>().GetConfig().IsDefaultProfile;

			if (isDefaultProfile)
			{
				container.CompetitionRank = null;
				container.IsQualified = false;
			}
			else
			{
				if (container.TournamentEntry != null)
				{
					Dictionary<int, CompetitionRank> competitionRanks = State.GetState<ModeGameMenu>().CompetitionRanks;
					if (competitionRanks != null)
					{
						competitionRanks.TryGetValue(container.TournamentEntry.Id, out container.CompetitionRank);
					}

					container.IsQualified = (container.CompetitionRank != null && container.CompetitionRank.IsAvailable);
				}
			}
		}

		/// <summary>
		/// Called every second for the selected track and once per track during activation.
		/// Tournament state is NOTSTARTED before the local start, ISRUNNING inside [start, end),
		/// and ISOVER otherwise, including when there is no tournament entry. The details panel is
		/// redrawn only when status or tournament state changed.
		/// </summary>
		private void UpdateTrackState(TrackEntry container)
		{
			if (container == null || !this.finishedActivation)
			{
				return;
			}

			StartTournamentModeRequest.TournamentState tournamentState = StartTournamentModeRequest.TournamentState.ISOVER;
			TrackStatus activationState = (container.ImageLocked.aAZ) ? TrackStatus.Locked : TrackStatus.Available;
			if (container.TournamentEntry != null)
			{
				DateTime date = container.TournamentEntry.LocalStartDate;
				DateTime date2 = container.TournamentEntry.LocalEndDate;
				if (DateTime.Now < date)
				{
					tournamentState = StartTournamentModeRequest.TournamentState.NOTSTARTED;
				}
				else
				{
					if (System.DateTime.Now >= date && System.DateTime.Now < date2)
					{
						tournamentState = StartTournamentModeRequest.TournamentState.ISRUNNING;
						// While running, a qualified player sees a countdown to the end in the
						// tournament hint, refreshed on every call.
						if (container.IsQualified)
						{
							TimeSpan timeSpan = container.TournamentEntry.LocalEndDate - System.DateTime.Now;
							if (timeSpan.TotalSeconds >= 0.0 && this.TextTournamentInfo != null)
							{
								string text = Localizer.B(this.TextTournamentInfo.GetTextKey() + ".Running");
								text = text.Replace("%time%", this.FormatTimeSpan(timeSpan));
								this.TextTournamentInfo.A(text);
							}
						}
					}
				}
			}

			// A locked non-premium track unlocks itself once its unlock date passes, without
			// re-running ApplyTrackActivation.
			if (container.UnlockEntry != null && !container.IsPremium)
			{
				System.DateTime t = container.UnlockEntry.LocalStartDate;
				if (activationState == TrackStatus.Locked && System.DateTime.Now > t)
				{
					activationState = TrackStatus.Available;
					this.UnlockTrack(container);
				}
			}

			bool flag = false;
			flag |= (tournamentState != container.TournamentState);
			flag |= (activationState != container.status);

			container.status = activationState;
			container.TournamentState = tournamentState;
			
			if (flag)
			{
				this.UpdateTrackDetails();
			}
		}

		/// <summary>
		/// Logged-out players see their nickname passed through Localizer.GetOrDefault, with the
		/// nickname itself as fallback. The connect button is shown only without a social id, and
		/// invite is shown only when connect is not.
		/// </summary>
		private void UpdateUserInfo()
		{
			XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
			bool flag = !xmlProfile.IsDefaultProfile;
			CanvasLoggedIn.aAZ = flag;
			CanvasLoggedOut.aAZ = !flag;
			LabelUsername.A(
				(!flag) ? Localizer.GetOrDefault(xmlProfile.Player.Nickname, xmlProfile.Player.Nickname)
				: xmlProfile.Player.Nickname
			);

			ButtonFbConnect.aAZ	= string.IsNullOrEmpty(
				State.GetState<ProfileManager>().GetConfig().Player.SocialId
			);

			ButtonFbInvite.aAZ = !ButtonFbConnect.aAZ;
		}

		/// <summary>
		/// Loads the icon for the current WeatherLoop entry; values outside the three listed leave
		/// the image unchanged.
		/// </summary>
		private void UpdateWeatherImage()
		{
			switch (WeatherLoop[weatherIndex])
			{
				case Magic.Game.Common.User.Weather.SUN:
					ImageWeather.SetTexture(
						global::b.TextureLoader.Load(this, "Gui/Textures/WeatherSun.png") as Texture2D
					);
					break;
				case Magic.Game.Common.User.Weather.ICE:
					ImageWeather.SetTexture(
						global::b.TextureLoader.Load(this, "Gui/Textures/WeatherIce.png") as Texture2D
					);
					break;
				case Magic.Game.Common.User.Weather.SNOW:
					ImageWeather.SetTexture(
						global::b.TextureLoader.Load(this, "Gui/Textures/WeatherSnow.png") as Texture2D
					);
					break;
				default:
				break;
			}
		}

		private void OpenMainMenu()
		{
			ChangeState<MainMenuState>();
		}

		private void OpenCredits()
		{
			ChangeState<CreditsState>();
		}
	}
}
