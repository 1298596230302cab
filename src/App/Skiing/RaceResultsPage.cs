/*
 * Drives the post-race results screen: it poses the skier and camera at the finish marks, builds
 * ranking pages, then holds the content back behind an ad and a queue of messages. OnEnable2 wires
 * the buttons and fills either a two-row training comparison, storing a new best as a ghost, or up
 * to three online pages that SwitchGetRank cycles, the third filled lazily from a
 * FriendsRankingState child handled in OnChildClosed. UpdateMenu runs each frame: after five
 * seconds or a fresh key press it keeps calling OnAdDismissed, which shows the ad, then one
 * pending message per call from CheckSocialShare, and finally the content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Ipc;
using App.Menu;
using App.Menus;
using App.Services;
using AppCore;
using Audio;
using b;
using Client;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using ParticipantEntry = App.Services.VehicleSettingsGroup.ParticipantEntry;

namespace App.Skiing
{
	public class RaceResultsPage : OnlineProfileSaver
	{
		/// <summary>
		/// One ranking page: the rows to show and which row to highlight, with -1 highlighting
		/// none.
		/// </summary>
		private class RankPage
		{
			public List<ParticipantEntry> Ranks;
			public int HighlightIndex;

			public RankPage()
			{
				Ranks = null;
				HighlightIndex = -1;
			}

			public RankPage(List<ParticipantEntry> newRanks, int newHighlightIndex)
			{
				Ranks = newRanks;
				HighlightIndex = newHighlightIndex;
			}
		}

		private const float SOCIALNAME_CHANGE_DURATION = 0.5f;

		private const float SOCIALNAME_CHANGE_INTERVAL = 3f;

		/// <summary>
		/// Indexes into playerHighScoreList; the friends page is added only for a profile with
		/// social network type 2 and a social id.
		/// </summary>
		private const int RANK_INDEX_FACEBOOK = 2;

		private const int RANK_INDEX_REGIONAL = 0;

		private const int RANK_INDEX_NATIONAL = 1;

		public string PendingBestTimeMessage;

		public string BonusCode;

		public Button ButtonBack;

		public Button ButtonControls;

		public Button ButtonRanking;

		public Button ButtonReplay;

		public Button ButtonRestart;

		public Button ButtonSettings;

		public Button ButtonWebRanking;

		public Canvas CanvasContent;

		public Canvas CanvasRank;

		public Canvas CanvasRanking;

		public Canvas CanvasRankingSwitch;

		public App.Menu.RaceData BestResult;

		public Image ImageFb;

		public Image ImageRanking;

		public Label LabelRankTitle;

		public Label LabelRankTitleSub;

		public List<ParticipantEntry> OtherRanks;

		public List<ParticipantEntry> OnlineRanks;

		public List<int> RankIds;

		private AdMobPluginManager admobPluginManager;

		private bool isNewBest;

		private bool adWaiting;

		private bool inputReleased;

		private bool socialNameVisible;

		private bool isOnline;

		private bool isTournament;

		private bool isTraining;

		private string playerNickname;

		private int rankingContext;

		private List<RankPage> playerHighScoreList;

		private bool socialNameIndicatorPol;

		private float socialNameTimer;

		public List<string> BonusMessages = new List<string>();

		public List<int> CompetitionIds = new List<int>();

		private List<Canvas> rankCanvasList = new List<Canvas>();

		/// <summary>
		/// Seconds left before OnAdDismissed starts being called every frame; OnDisable2 restores
		/// 5.
		/// </summary>
		private float userInactivityTimer = 5f;

		protected override void UpdateMenuAnimators()
		{
			base.UpdateMenuAnimators();
			// Makes UpdateMenu grow CanvasContent by the ad height once an ad result with a
			// positive height arrives.
			adWaiting = true;
		}

		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			if (child is FriendsRankingState)
			{
				FriendsRankingState friendsRanking = child as FriendsRankingState;
				if (friendsRanking.FriendList != null)
				{
					// Rows get positions 1..n in list order; num ends as the player's last
					// matching index, or 0 when the nickname is absent.
					int num = 0;
					for (int i = 0; i < friendsRanking.FriendList.Count; i++)
					{
						friendsRanking.FriendList[i].Position = i + 1;
						if (friendsRanking.FriendList[i].Nickname.Equals(playerNickname))
						{
							num = i;
						}
					}
					// Row limit is 7 when an ad result exists, else 9.
					int num2 = !admobPluginManager.HasResult() ? 9 : 7;
					if (friendsRanking.FriendList.Count > num2)
					{
						// Example with 12 friends, player at index 10, limit 9: the first 9 rows
						// are kept and the last is replaced by the player's row, which keeps
						// Position 11, so the highlight lands on index 8. FindIndex gives -1 if
						// the player is not in the trimmed list.
						ParticipantEntry item = friendsRanking.FriendList[num];
						friendsRanking.FriendList = friendsRanking.FriendList.GetRange(0, num2);
						if (num >= num2)
						{
							friendsRanking.FriendList[friendsRanking.FriendList.Count - 1] = item;
						}
						num = friendsRanking.FriendList.FindIndex(IsCurrentPlayer);
					}
					// Storing the rows in the friends page lets later SwitchGetRank calls show it
					// without opening another child.
					playerHighScoreList[2].Ranks = friendsRanking.FriendList;
					playerHighScoreList[2].HighlightIndex = num;
				}
				// A failed fetch falls back to the regional page.
				if (friendsRanking.HasSucceeded())
				{
					SwitchGetRank(RANK_INDEX_FACEBOOK);
				}
				else
				{
					SwitchGetRank(RANK_INDEX_REGIONAL);
				}
			}
		}

		public override void OnDisable2()
		{
			base.OnDisable2();
			// Clears per-visit state so the next enable starts with a fresh inactivity wait and an
			// empty message queue.
			BonusMessages.Clear();
			BonusCode = string.Empty;
			userInactivityTimer = 5f;
			inputReleased = false;
			rankCanvasList.Clear();
			BestResult = null;
			PendingBestTimeMessage = null;
			adWaiting = false;
			State.GetState<AdMobPluginManager>().SetVisible(false);
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			admobPluginManager = State.GetState<AdMobPluginManager>();
			SetLayout((UiLayout)GuiReader.Read(this, "StateGameRaceFinished"));
			InitializeMenu();
			RaceState raceState = State.GetState<RaceState>();
			isTournament = ((App.Menus.RaceState)raceState).GetRaceType() == RaceType.TOURNAMENT;
			isTraining = ((App.Menus.RaceState)raceState).GetRaceType() == RaceType.TRAINING;
			// Restart and replay are deferred through InvokeAfterClose; replay passes true so the
			// finished race is handed to RaceLoadState2.
			ButtonRestart.Clicked = delegate
			{
				InvokeAfterClose(OnRestartButtonPressed, true);
			};
			ButtonReplay.Clicked = delegate
			{
				InvokeAfterClose(delegate
				{
					OnContinueButtonPressed(true);
				}, true);
			};
			ButtonBack.Clicked = delegate
			{
				OnPlayButtonPressed();
			};
			ButtonRanking.Clicked = delegate
			{
				SwitchGetRank();
			};
			// Settings and controls play the menu animation first, then open their sub-state.
			ButtonSettings.Clicked = delegate(Button button)
			{
				MenuAnimator.ShowThen(this, delegate
				{
					HandleMenuStart(button);
				});
			};
			ButtonControls.Clicked = delegate(Button button)
			{
				MenuAnimator.ShowThen(this, delegate
				{
					HandleMenuStart(button);
				});
			};
			// Controls are offered only when the race has an input controller.
			ButtonControls.SetActive(raceState.GetInputController() != null);
			TrackSelectionState trackSelection = State.GetState<TrackSelectionState>();
			isOnline = trackSelection.selectedTrack.IsBonus;
			string rankingUrl = Localizer.GetOrDefault("EditionRankingUrl", string.Empty);
			// The web ranking button shows outside training whenever a ranking URL is configured,
			// but gets a click handler only when GetTrackId finds an id; %nick%, %id% and %lang%
			// are filled from the profile nickname, that id and the configured language.
			ButtonWebRanking.Visible = !isTraining && !string.IsNullOrEmpty(rankingUrl);
			if (!string.IsNullOrEmpty(rankingUrl))
			{
				string text = State.GetState<ProfileManager>().GetConfig().Player.Nickname;
				string text2 = GetTrackId();
				if (text2 != string.Empty)
				{
					rankingUrl = rankingUrl.Replace("%nick%", text);
					rankingUrl = rankingUrl.Replace("%id%", text2);
					rankingUrl = rankingUrl.Replace("%lang%", State.GetState<UserConfigState>().GetConfig().Language);
					ButtonWebRanking.Clicked = delegate
					{
						AddChild<WebViewPluginManager>().Call("Open", new string[] { rankingUrl });
					};
				}
			}
			CanvasMenuBar.Visible = false;
			playerNickname = raceState.GetController().GetSkier().Race.Player.Nickname;
			// -1 keeps the social-name crossfade off until the friends page is chosen.
			socialNameTimer = -1f;
			// The win clip plays when there is no stored best or the race beat it strictly.
			bool flag = true;
			if (BestResult != null)
			{
				flag = (raceState.GetController().GetSkier().Race.FinalTime < BestResult.FinalTime);
			}
			// With an EndPosition object the skier is shown there in its finish animation; with an
			// EndCamera too, the follow camera is paused and the rig is reparented with an
			// identity local transform so it takes that object's pose.
			GameObject gameObject = GameObject.Find("EndPosition");
			if (gameObject != null)
			{
				raceState.GetController().GetSkier().ShowModel();
				raceState.GetController().GetSkier().ApplyPose(new Vector3F(gameObject.transform.position), new Quaternion2(gameObject.transform.rotation));
				raceState.GetController().GetSkier().Animator.UseWinClip = flag;
				raceState.GetController().GetSkier().SetStatus(SkierBase.SkierStatus.FINISHANIMATION);
				GameObject gameObject2 = GameObject.Find("EndCamera");
				if (gameObject2 != null)
				{
					raceState.GetController().CameraRig.GetComponent<SmoothFollowGame>().Pause = true;
					Transform transform = raceState.GetController().CameraRig.transform;
					transform.parent = gameObject2.transform;
					transform.localPosition = Vector3.zero;
					transform.localRotation = Quaternion.identity;
					transform.localScale = Vector3.one;
				}
			}
			// Content stays hidden until OnAdDismissed reveals it.
			CanvasContent.Visible = false;
			State.GetState<AdSlotRegistry>().Refresh();
			// When IsLoaded is true no ranking or title is built; OnAdDismissed then only shows
			// the menu bar.
			if (raceState.IsLoaded())
			{
				return;
			}
			if (isTraining)
			{
				LabelRankTitle.Text = Localizer.Get("Training");
				CanvasRankingSwitch.Visible = false;
				App.Menus.RaceData race = raceState.GetController().GetSkier().Race;
				// A tie counts as a new best here, though the win clip needed a strictly faster
				// time. Example: 62000 against a best of 60000 is not a new best, so rows become
				// the best at position 1 and this race at position 2, highlight index 1; a new
				// best lists this race first at position 1.
				isNewBest = (BestResult == null || !(race.FinalTime > BestResult.FinalTime));
				ParticipantEntry highscoreEntry = new ParticipantEntry();
				highscoreEntry.Nickname = race.Player.Nickname;
				highscoreEntry.Edition = race.Player.Edition;
				highscoreEntry.Location = race.Player.Location;
				highscoreEntry.Time = race.FinalTime;
				highscoreEntry.Position = ((!isNewBest) ? 2 : 1);
				// -1 hides the percentage column for these rows.
				highscoreEntry.Percentage = -1f;
				ParticipantEntry item = highscoreEntry;
				List<ParticipantEntry> list = new List<ParticipantEntry>
				{
					item
				};
				List<ParticipantEntry> list2 = list;
				ParticipantEntry highscoreEntry2 = new ParticipantEntry();
				int num = 0;
				if (BestResult != null)
				{
					highscoreEntry2.Nickname = BestResult.Player.Nickname;
					highscoreEntry2.Edition = BestResult.Player.Edition;
					highscoreEntry2.Location = BestResult.Player.Location;
					highscoreEntry2.Time = BestResult.FinalTime;
					highscoreEntry2.Position = ((!isNewBest) ? 1 : 2);
					highscoreEntry2.Percentage = -1f;
					if (isNewBest)
					{
						list2.Add(highscoreEntry2);
					}
					else
					{
						list2.Insert(0, highscoreEntry2);
						num++;
					}
				}
				DisplayHighscoreEntries(new RankPage(list2, num));
				// A new best overwrites or adds the training ghost matching this track name,
				// weather and game mode, then saves the user config.
				if (isNewBest)
				{
					XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
					XmlGameUserConfig.GhostDataPair ghostDataPair = xmlGameUserConfig.TrainingGhosts.FirstOrDefault((XmlGameUserConfig.GhostDataPair n) => n.Track == ((App.Menus.RaceState)raceState).GetTrackName() && n.Weather == raceState.GetWeather() && n.GameMode == ((App.Menus.RaceState)raceState).GetGameMode());
					if (ghostDataPair != null)
					{
						ghostDataPair.Data = race.Serialize();
					}
					else
					{
						List<XmlGameUserConfig.GhostDataPair> trainingGhosts = xmlGameUserConfig.TrainingGhosts;
						XmlGameUserConfig.GhostDataPair ghostDataPair3 = new XmlGameUserConfig.GhostDataPair();
						ghostDataPair3.Data = race.Serialize();
						ghostDataPair3.Track = ((App.Menus.RaceState)raceState).GetTrackName();
						ghostDataPair3.Weather = raceState.GetWeather();
						ghostDataPair3.GameMode = ((App.Menus.RaceState)raceState).GetGameMode();
						trainingGhosts.Add(ghostDataPair3);
					}
					State.GetState<UserConfigState>().Save();
				}
			}
			else
			{
				// Page 0 holds OnlineRanks and page 1 OtherRanks, each highlighting the player's
				// first row by nickname; the optional third page starts empty and is filled on its
				// first visit.
				playerHighScoreList = new List<RankPage>();
				playerHighScoreList.Add(new RankPage(OnlineRanks, GetCurrentPosition(OnlineRanks)));
				playerHighScoreList.Add(new RankPage(OtherRanks, GetCurrentPosition(OtherRanks)));
				XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
				if (xmlProfile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(xmlProfile.Player.SocialId))
				{
					playerHighScoreList.Add(new RankPage());
				}
				SwitchGetRank(RANK_INDEX_REGIONAL);
				if (isOnline || ((App.Menus.RaceState)raceState).GetGameMode() == GameMode.MINIMODE_ROWDY)
				{
					LabelRankTitle.Text = Localizer.Get("Online");
				}
				else
				{
					LabelRankTitle.Text = ((!isTournament) ? Localizer.Get("Qualification") : Localizer.Get("Tournament"));
				}
				StartHighscoresAggregation();
			}
			// The subtitle is the localised track name on both the training and the online path.
			LabelRankTitleSub.Text = Localizer.Get(((App.Menus.RaceState)raceState).GetTrackName());
		}

		public override void UpdateMenu()
		{
			base.UpdateMenu();
			// The content grows by the ad height only once per animator update, and only after the
			// ad reports a positive height.
			if (adWaiting && admobPluginManager != null && admobPluginManager.HasResult() && GetContainer() != null && admobPluginManager.AdHeight > 0)
			{
				CanvasContent.SetHeight(CanvasContent.GetSize().y + admobPluginManager.AdHeight);
				adWaiting = false;
			}
			// A key press counts only after all keys have been released once since enable, so a
			// key still held from the race does not cut the wait short; then the timer drops to 0.
			if (!Input.anyKey)
			{
				inputReleased = true;
			}
			else if (inputReleased)
			{
				userInactivityTimer = 0f;
			}
			// Once the timer reaches 0 OnAdDismissed is called every frame; it decides itself
			// whether anything is left to do.
			if (userInactivityTimer > 0f)
			{
				userInactivityTimer -= Time.deltaTime;
			}
			else
			{
				OnAdDismissed();
			}
			// A negative timer disables the crossfade. Every 3 seconds the timer restarts and the
			// direction flips by reading whether CanvasRank's name label is fully opaque;
			// socialNameVisible stays false after the first cycle, so the first 3 seconds show
			// names only and the fade runs each frame after that.
			if (socialNameTimer >= 0f)
			{
				socialNameTimer += Time.deltaTime;
				if (socialNameTimer >= 3f)
				{
					socialNameVisible = false;
					socialNameTimer = 0f;
					socialNameIndicatorPol = CanvasRank.GetControlById<Label>("LabelName").TextColor.a == 1f;
				}
				if (!socialNameVisible)
				{
					foreach (Canvas current in rankCanvasList)
					{
						SwitchNameLabelSocial(current);
					}
					SwitchNameLabelSocial(CanvasRank);
				}
			}
			else
			{
				socialNameIndicatorPol = true;
			}
		}

		protected virtual void ShowMessage(string result)
		{
			AddChild<MessageState>().Text.Text = result;
		}

		/// <summary>
		/// Returns the first row index whose nickname equals the player's, or -1 when none matches
		/// or the list is null.
		/// </summary>
		private int GetCurrentPosition(List<ParticipantEntry> fullList)
		{
			if (fullList == null)
			{
				return -1;
			}
			int result = -1;
			for (int i = 0; i < fullList.Count; i++)
			{
				if (fullList[i].Nickname == playerNickname)
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// When a sub-state was open this only closes it and shows the content again; otherwise
		/// OnContinueButtonPressed(false) is deferred through InvokeAfterClose and leads to the
		/// race start menu.
		/// </summary>
		private void OnPlayButtonPressed()
		{
			if (CloseSubState())
			{
				if (CanvasContent != null && !State.GetState<RaceState>().IsLoaded())
				{
					CanvasContent.Visible = true;
				}
			}
			else
			{
				InvokeAfterClose(delegate
				{
					OnContinueButtonPressed(false);
				}, true);
			}
		}

		private void HandleMenuStart(Button b)
		{
			if (CanvasContent != null)
			{
				CanvasContent.Visible = false;
			}
			if (b == ButtonSettings)
			{
				SwitchSubState(State.GetState<GameOptionsState>());
			}
			else if (b == ButtonControls)
			{
				SwitchSubState(State.GetState<ControlsOptions>());
			}
		}

		/// <summary>
		/// Fades the social name in (polarity true) or out over 0.5 s while the real name takes the
		/// complementary alpha. Example: timer 0.25 with polarity true gives both labels alpha 0.5;
		/// from 0.5 s on they are 1 and 0.
		/// </summary>
		private void SwitchNameLabelSocial(Canvas canvas)
		{
			Label controlById = canvas.GetControlById<Label>("LabelSocialname");
			Label controlById2 = canvas.GetControlById<Label>("LabelName");
			if (controlById != null && controlById2 != null)
			{
				Color val = controlById.TextColor;
				val.a = Mathf.Clamp01((!socialNameIndicatorPol) ? (1f - socialNameTimer / 0.5f) : (socialNameTimer / 0.5f));
				controlById.TextColor = val;
				controlById.Visible = true;
				Color val2 = controlById2.TextColor;
				val2.a = 1f - val.a;
				controlById2.TextColor = val2;
			}
		}

		/// <summary>
		/// Row 0 reuses CanvasRank itself; every other row is a clone placed one spacing below the
		/// previous one, after the clones of the previous page are removed. A null page or null
		/// rows leave the display unchanged.
		/// </summary>
		private void DisplayHighscoreEntries(RankPage scoreData)
		{
			if (scoreData == null || scoreData.Ranks == null)
			{
				return;
			}
			foreach (Canvas current in rankCanvasList)
			{
				current.GetParent().GetChildren().Remove(current);
			}
			rankCanvasList.Clear();
			int count = scoreData.Ranks.Count;
			CanvasRank.Visible = (count > 0);
			// Nullable top: if CanvasRank has none, every clone's top stays null.
			float? height = CanvasRank.GetTop();
			for (int i = 1; i < count; i++)
			{
				Canvas canvas = CanvasRank.Clone(true) as Canvas;
				if (canvas != null)
				{
					height = height + CanvasRank.GetSpacing();
					canvas.SetTop(height);
					canvas.SetActive(i < count);
					if (canvas.IsActive())
					{
						PopulateHighscoreColumnData(canvas, scoreData.Ranks[i], i, scoreData.HighlightIndex == i);
					}
					CanvasRank.GetParent().AddChild(canvas);
					rankCanvasList.Add(canvas);
				}
			}
			if (count > 0)
			{
				PopulateHighscoreColumnData(CanvasRank, scoreData.Ranks[0], 0, scoreData.HighlightIndex == 0);
			}
		}

		/// <summary>
		/// Fills one row from an entry. In training the highlight is limited to the row of this
		/// race: row 0 after a new best, otherwise row 1.
		/// </summary>
		private void PopulateHighscoreColumnData(Control rankCanvas, ParticipantEntry entry, int currentEntry, bool currentPlayer)
		{
			RaceState raceState = State.GetState<RaceState>();
			Image controlById = rankCanvas.GetControlById<Image>("ImageBg");
			Image controlById2 = rankCanvas.GetControlById<Image>("ImageBgHl");
			if (controlById != null && controlById2 != null)
			{
				if (((App.Menus.RaceState)raceState).GetRaceType() == RaceType.TRAINING)
				{
					currentPlayer &= ((!isNewBest) ? (currentEntry == 1) : (currentEntry == 0));
				}
				controlById.Visible = !currentPlayer;
				controlById2.Visible = currentPlayer;
			}
			Label controlById3 = rankCanvas.GetControlById<Label>("LabelRank");
			if (controlById3 != null)
			{
				// Positions of 0 or less show as dashes.
				if (entry.Position > 0)
				{
					controlById3.Text = entry.Position.ToString();
				}
				else
				{
					controlById3.Text = "--";
				}
			}
			Image controlById4 = rankCanvas.GetControlById<Image>("ImageFlag");
			if (controlById4 != null)
			{
				controlById4.SetTexture(GetFlagTexture(entry));
			}
			controlById3 = rankCanvas.GetControlById<Label>("LabelName");
			if (controlById3 != null)
			{
				// The name starts fully opaque and the social name hidden so each crossfade starts
				// from the name; a nickname that is a localisation key is shown translated.
				Color textColor = controlById3.TextColor;
				textColor.a = 1f;
				controlById3.TextColor = textColor;
				controlById3.Text = Localizer.GetOrDefault(entry.Nickname, entry.Nickname);
			}
			controlById3 = rankCanvas.GetControlById<Label>("LabelSocialname");
			if (controlById3 != null)
			{
				controlById3.Text = entry.SocialNick;
				controlById3.Visible = false;
			}
			controlById3 = rankCanvas.GetControlById<Label>("LabelPercent");
			if (controlById3 != null && entry.Percentage >= 0f)
			{
				controlById3.Text = entry.Percentage + "%";
			}
			controlById3 = rankCanvas.GetControlById<Label>("LabelResult");
			if (controlById3 != null)
			{
				// Times are in milliseconds; 0 or less shows a blank time.
				if (entry.Time > 0)
				{
					controlById3.Text = FormatTime(entry.Time / 1000f);
				}
				else
				{
					controlById3.Text = "-:--.---";
				}
			}
		}

		/// <summary>
		/// Tournaments use the race's track id. Other races look up the decoded track activation
		/// entry whose TrackId equals raceState.Laps and whose weather and race class match,
		/// returning its Id or an empty string when none matches.
		/// </summary>
		private string GetTrackId()
		{
			RaceState raceState = State.GetState<RaceState>();
			if (((App.Menus.RaceState)raceState).GetRaceType() == RaceType.TOURNAMENT)
			{
				return ((App.Menus.RaceState)raceState).GetTrackId().ToString();
			}
			XmlTrackActivatorEntry[] tracks = State.GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
			XmlTrackActivatorEntry xmlTrackActivatorEntry = tracks.FirstOrDefault((XmlTrackActivatorEntry t) => t.TrackId == raceState.Laps && t.WeatherId == (int)raceState.GetWeather() && t.RaceClass == (int)((App.Menus.RaceState)raceState).GetGameMode());
			return (xmlTrackActivatorEntry != null) ? xmlTrackActivatorEntry.Id.ToString() : string.Empty;
		}

		/// <summary>
		/// Unknown editions fall back to the international flag.
		/// </summary>
		private Texture2D GetFlagTexture(ParticipantEntry scoreData)
		{
			XmlAppEdition edition = ConfigApp.Get<XmlAppSectionEditions>().GetEdition(scoreData.Edition);
			int location = scoreData.Location;
			if (edition != null)
			{
				return GetFlagTexture(edition, location);
			}
			return TextureLoader.Load(this, "Gui/Textures/FlagINT.png") as Texture2D;
		}

		/// <summary>
		/// Editions with locations use the flag of the given location, otherwise the edition flag;
		/// an empty flag name loads FlagINT.png.
		/// </summary>
		private Texture2D GetFlagTexture(XmlAppEdition edition, int location)
		{
			string flag = string.Empty;
			if (edition != null)
			{
				if (edition.Locations.Length > 0)
				{
					flag = edition.GetLocationFlag(location);
				}
				else
				{
					flag = edition.Flag;
				}
			}
			return TextureLoader.Load(this, "Gui/Textures/Flag" + ((flag.Length <= 0) ? "INT" : flag) + ".png") as Texture2D;
		}

		/// <summary>
		/// ghost true hands the finished race to RaceLoadState2 before switching; false returns to
		/// the race start menu.
		/// </summary>
		private void OnContinueButtonPressed(bool ghost)
		{
			CloseSubState();
			if (ghost)
			{
				RaceState raceState = State.GetState<RaceState>();
				RaceLoadState2 state = State.GetState<RaceLoadState2>();
				state.LoadedRace = raceState.GetController().GetSkier().Race;
				ChangeState<RaceLoadState2>();
			}
			else
			{
				ChangeState<RaceStartMenu>();
			}
		}

		private void OnRestartButtonPressed()
		{
			CloseSubState();
			ChangeState<RaceLoadState>();
		}

		/// <summary>
		/// Shows at most one pending message per call, in this order: bonus code, first bonus
		/// message (not on online tracks), best-time message. Each shown item is cleared, so true
		/// makes OnAdDismissed wait for that message to close and try again on a later frame; false
		/// means nothing is left.
		/// </summary>
		private bool CheckSocialShare()
		{
			if (!string.IsNullOrEmpty(BonusCode))
			{
				// Without a localised template the bare bonus code is shown.
				string text = Localizer.GetOrDefault("LabelBonuscodeMessage", null);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("[bonuscode]", BonusCode);
				}
				else
				{
					text = BonusCode;
				}
				ShowMessage(text);
				BonusCode = string.Empty;
				return true;
			}
			if (BonusMessages.Count > 0 && !isOnline)
			{
				ShowMessage(BonusMessages[0]);
				BonusMessages.RemoveAt(0);
				return true;
			}
			if (!string.IsNullOrEmpty(PendingBestTimeMessage))
			{
				// With social network type 2 outside training the best time goes through a
				// FacebookPostState prompt whose texts get the track name (%t%), weather (%w%) and
				// formatted time (%time%); otherwise it is a plain message.
				bool flag = State.GetState<ProfileManager>().GetConfig().Player.SocialNetworkType == 2 && !(((App.Menus.RaceState)State.GetState<RaceState>()).GetRaceType() == RaceType.TRAINING);
				if (flag)
				{
					string text2 = PendingBestTimeMessage + " ";
					FacebookPostState et = State.GetState<FacebookPostState>();
					RaceState raceState = State.GetState<RaceState>();
					if (((App.Menus.RaceState)raceState).GetRaceType() == RaceType.TOURNAMENT)
					{
						text2 += Localizer.Get("StateGameRaceFinished.ConfirmBestTimeT");
						et.PostMessageTemplate = Localizer.Get("StateGameRaceFinished.PostBestTimeT");
					}
					else
					{
						text2 += Localizer.Get("StateGameRaceFinished.ConfirmBestTimeQ");
						et.PostMessageTemplate = Localizer.Get("StateGameRaceFinished.PostBestTimeQ." + ((App.Menus.RaceState)raceState).GetGameMode());
					}
					string text3 = Localizer.Get(((App.Menus.RaceState)raceState).GetTrackName());
					string text4 = Localizer.Get(Enum.GetName(typeof(Weather), raceState.GetWeather()));
					et.LoginMessage = text2.Replace("%t%", text3);
					et.PostMessageTemplate = et.PostMessageTemplate.Replace("%t%", text3);
					et.PostMessageTemplate = et.PostMessageTemplate.Replace("%w%", text4);
					et.PostMessageTemplate = et.PostMessageTemplate.Replace("%time%", FormatTime(raceState.GetController().GetSkier().Race.FinalTime / 1000f));
					AddChild<FacebookPostState>();
				}
				else
				{
					ShowMessage(PendingBestTimeMessage);
				}
				PendingBestTimeMessage = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A negative rankCase cycles to the next page, e.g. with three pages 0, 1, 2, 0. Choosing
		/// the friends page before its rows are loaded opens a FriendsRankingState and returns; its
		/// close calls back here with a fixed index.
		/// </summary>
		private void SwitchGetRank(int rankCase = -1)
		{
			if (rankCase < 0)
			{
				rankingContext = (rankingContext + 1) % playerHighScoreList.Count;
			}
			else
			{
				rankingContext = rankCase;
			}
			if (rankingContext == RANK_INDEX_FACEBOOK && playerHighScoreList.Count >= 2 && playerHighScoreList[RANK_INDEX_FACEBOOK].Ranks == null)
			{
				AddChild<FriendsRankingState>();
				return;
			}
			// Regional shows the international flag and national the player's location flag within
			// the current edition; both stop the crossfade, while the friends page starts it.
			switch (rankingContext)
			{
			case RANK_INDEX_REGIONAL:
				ImageRanking.SetTexture(TextureLoader.Load(this, "Gui/Textures/FlagINT.png") as Texture2D);
				ImageRanking.Visible = true;
				ImageFb.Visible = false;
				socialNameTimer = -1f;
				break;
			case RANK_INDEX_NATIONAL:
			{
				int location = State.GetState<ProfileManager>().GetConfig().Player.Location;
				ImageRanking.SetTexture(GetFlagTexture(State.GetState<EditionState>().Edition, location));
				ImageRanking.Visible = true;
				ImageFb.Visible = false;
				socialNameTimer = -1f;
				break;
			}
			case RANK_INDEX_FACEBOOK:
				ImageFb.Visible = true;
				ImageRanking.Visible = false;
				socialNameTimer = 0f;
				socialNameVisible = true;
				break;
			}
			foreach (Canvas current in rankCanvasList)
			{
				current.ResetBorders();
			}
			DisplayHighscoreEntries(playerHighScoreList[rankingContext]);
			// The ranking canvas animates only while the container is not outgoing.
			if (!((Control)GetContainer()).IsOutgoing())
			{
				CanvasRanking.Actuate();
			}
		}

		/// <summary>
		/// Splits seconds into whole minutes and a zero-padded remainder, e.g. 83.5 gives 1:23.500.
		/// </summary>
		private string FormatTime(float time)
		{
			int num = (int)(time / 60f);
			time -= num * 60;
			return num + ":" + time.ToString("00.000");
		}

		/// <summary>
		/// Nothing happens while the content or a sub-state is open; otherwise the ad is shown, and
		/// an open message or Facebook prompt blocks the rest. Then IsLoaded shows only the menu
		/// bar, while training, or CheckSocialShare having nothing left, hides the HUD and shows
		/// content and menu bar.
		/// </summary>
		private void OnAdDismissed()
		{
			if (CanvasContent.Visible || CurrentSubState != null)
			{
				return;
			}
			if (!admobPluginManager.IsAdVisible())
			{
				admobPluginManager.SetVisible(true);
			}
			if (FindChild((ControlNode c) => c is MessageState || c is FacebookPostState) != null)
			{
				return;
			}
			if (State.GetState<RaceState>().IsLoaded())
			{
				CanvasMenuBar.Visible = true;
			}
			else if (isTraining || !CheckSocialShare())
			{
				State.GetState<RaceState>().Physics.HideHud();
				CanvasContent.Visible = true;
				CanvasMenuBar.Visible = true;
			}
		}

		/// <summary>
		/// Copies the player's online result into ModeGameMenu's competition ranks, doing nothing
		/// if those ranks or OnlineRanks are null. For each online row with the player's nickname,
		/// tournament races set time and position for the track id, adding a hidden-time, available
		/// entry when missing; other races mark every id in CompetitionIds as hidden-time, adding
		/// missing ones.
		/// </summary>
		private void StartHighscoresAggregation()
		{
			Dictionary<int, CompetitionRank> dictionary = State.GetState<ModeGameMenu>().CompetitionRanks;
			if (dictionary == null)
			{
				return;
			}
			App.Menu.RaceData raceData = State.GetState<RaceState>().GetController().GetSkier().Race;
			string nick = raceData.Player.Nickname;
			if (OnlineRanks == null)
			{
				return;
			}
			for (int i = 0; i < OnlineRanks.Count; i++)
			{
				if (!OnlineRanks[i].Nickname.Equals(nick))
				{
					continue;
				}
				if (((App.Menus.RaceState)State.GetState<RaceState>()).GetRaceType() == RaceType.TOURNAMENT || ((App.Menus.RaceState)State.GetState<RaceState>()).GetRaceType() == RaceType.TOURNAMENT_CLOSED)
				{
					int trackId = ((App.Menus.RaceState)State.GetState<RaceState>()).GetTrackId();
					if (dictionary.TryGetValue(trackId, out CompetitionRank value))
					{
						value.Time = OnlineRanks[i].Time;
						value.Position = OnlineRanks[i].Position;
					}
					else
					{
						Dictionary<int, CompetitionRank> dictionary2 = dictionary;
						int edition = trackId;
						CompetitionRank competitionEntry = new CompetitionRank();
						competitionEntry.Edition = trackId;
						competitionEntry.HideTime = true;
						competitionEntry.IsAvailable = true;
						competitionEntry.Time = OnlineRanks[i].Time;
						competitionEntry.Position = OnlineRanks[i].Position;
						dictionary2.Add(edition, competitionEntry);
					}
				}
				else
				{
					foreach (int current in CompetitionIds)
					{
						if (dictionary.TryGetValue(current, out CompetitionRank value2))
						{
							value2.HideTime = true;
						}
						else
						{
							Dictionary<int, CompetitionRank> dictionary3 = dictionary;
							int edition2 = current;
							CompetitionRank competitionEntry2 = new CompetitionRank();
							competitionEntry2.Edition = current;
							competitionEntry2.HideTime = true;
							competitionEntry2.IsAvailable = true;
							dictionary3.Add(edition2, competitionEntry2);
						}
					}
				}
			}
		}

		/// <summary>
		/// Used by FindIndex in OnChildClosed to find the player again after the friends list is
		/// trimmed; rows match by nickname alone.
		/// </summary>
		private bool IsCurrentPlayer(ParticipantEntry x)
		{
			return x.Nickname.Equals(playerNickname);
		}
	}
}
