/*
 * Drives the main menu: it loads the layout, wires every button, chains the required and follow-up
 * dialogs, and shows a scrollable news ticker. OnLateEnable adds a NewsFeed child and starts its
 * download. When the feed finishes, it calls BuildNewsTicker, which records a clickable rectangle
 * per entry and creates an InertialDragger whose callback opens the matching link. Settings, help
 * and avatar open as substates: ButtonBack.aAZ is set, ButtonExit.aAZ is cleared and
 * CanvasContent.aAZ is cleared, and GoBack reverses these. Closing a child dialog can open the
 * next one, for example license, then location, or register, then Facebook connect, then Facebook
 * invite.
 */
namespace App.Menu
{
	using System;
	using System.Collections.Generic;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using UnityEngine;
	using Magic.Game.Common.Profile;
	using Magic.Game.Common.User;
	using AppCore;

	/// <summary>
	/// Clickable area of one news entry, in the coordinates of TextNews's rect, and the URL it
	/// opens.
	/// </summary>
	public class NewsLink
	{
		public Rect Bounds;
		public string Url;
	}

	public class MainMenuState : OnlineProfileSaver
	{
		public Magic.Gui.Unity.Controls.Button ButtonAvatar;
		public Magic.Gui.Unity.Controls.Button ButtonAvatarClick;
		public Magic.Gui.Unity.Controls.Button ButtonBack;
		public Magic.Gui.Unity.Controls.Button ButtonCredits;
		public Magic.Gui.Unity.Controls.Button ButtonEdit;
		public Magic.Gui.Unity.Controls.Button ButtonExit;
		public Magic.Gui.Unity.Controls.Button ButtonFbConnect;
		public Magic.Gui.Unity.Controls.Button ButtonFbInvite;
		public Magic.Gui.Unity.Controls.Button ButtonFeedback;
		public Magic.Gui.Unity.Controls.Button ButtonHelp;
		public Magic.Gui.Unity.Controls.Button ButtonLogin;
		public Magic.Gui.Unity.Controls.Button ButtonLogout;
		public Magic.Gui.Unity.Controls.Button ButtonModeDefault;
		public Magic.Gui.Unity.Controls.Button ButtonModeRowdy;
		public Magic.Gui.Unity.Controls.Button ButtonSettings;
		public Magic.Gui.Unity.Controls.Button ButtonToggleUserMenu;
		public Magic.Gui.Unity.Controls.Canvas CanvasContent;
		public Magic.Gui.Unity.Controls.Canvas CanvasLoggedIn;
		public Magic.Gui.Unity.Controls.Canvas CanvasLoggedOut;
		public Magic.Gui.Unity.Controls.Canvas CanvasNewsText;
		public Magic.Gui.Unity.Controls.Canvas CanvasSubUserMenu;
		public Magic.Gui.Unity.Controls.Image ImageUserUp;
		public Magic.Gui.Unity.Controls.Label LabelUsername;
		public Magic.Gui.Unity.Controls.Text TextNews;
		/// <summary>
		/// Set only when the feedback hint was actually displayed, so OnDisable2 knows it must
		/// dismiss it.
		/// </summary>
		private bool feedbackHintShown;
		private global::App.Menus.InertialDragger newsDragger;
		/// <summary>
		/// True only on Android. ButtonExit.aAZ takes this value on enable and again in GoBack.
		/// </summary>
		private bool exitAvailable;
		/// <summary>
		/// Rebuilt by BuildNewsTicker and searched by OnNewsClicked.
		/// </summary>
		private List<NewsLink> newsLinks = new List<NewsLink>();
		protected override void UpdateMenuAnimators()
		{
			base.UpdateMenuAnimators();
			ActivateNewsDragger();
		}
		public override void OnChildClosed(ControlNode child)
		{
			if(child is License)
			{
				// Forcing skips the license check, so the next required step, the location menu,
				// is opened if still needed.
				ShowRequiredDialogs(true);
			}
			else if(IsOverlayChild(child))
			{
				RefreshUserInfo();
				// A registration closed without submitting is followed by the Facebook connect
				// dialog. A successful connect is in turn followed by the invite dialog.
				if(child is global::App.Menus.RegisterState && !((global::App.Menus.RegisterState)child).IsSubmitting())
				{
					AddChild<global::App.Menus.FacebookConnectState>();
				}
			}
			else if(child is global::App.Menus.FacebookConnectState)
			{
				RefreshUserInfo();
				if(((global::App.Menus.FacebookConnectState)child).HasSucceeded())
				{
					AddChild<global::App.Menus.FacebookInviteState>();
				}
			}
			base.OnChildClosed(child);
		}
		public override void OnDisable2()
		{
			if(feedbackHintShown)
			{
				DismissHintForControl(ButtonFeedback);
			}
			base.OnDisable2();
			State.GetState<ModeGameMenu>().SetControlEnabled(false);
			State.GetState<ModeGameMenu>().EnabledCameraAds = false;
			newsDragger = null;
		}
		public override void OnEvent(object eventObject, ref bool handled)
		{
			global::Client.ProfilePropertyEvent profileEvent = eventObject as global::Client.ProfilePropertyEvent;
			// Profile property 0 reloads the dress customization. Any other profile change, or a
			// language change, only refreshes the user labels.
			if(profileEvent != null && profileEvent.Property == 0)
			{
				State.GetState<ModeGameMenu>().LoadDressCustomization();
			}
			else if(eventObject is global::Client.ProfileManager.ProfileChange || eventObject is LocalizationInfo.LanguageChangedEvent)
			{
				RefreshUserInfo();
			}
			base.OnEvent(eventObject, ref handled);
		}
		public override void HandleBackKey(ref bool handled)
		{
			// ButtonBack.aAZ is false unless a substate was opened through HandleMenuButton. In
			// that case the key is consumed and leads to the exit dialog; otherwise handled is
			// left untouched for the base handling.
			if(!ButtonBack.aAZ)
			{
				handled = true;
				InvokeAfterClose(ShowExitDialog, true);
			}
		}
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			SetLayout(GuiReader.Read(this, "StateMenuMain"));
			InitializeMenu();
			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<global::App.Menus.UserConfigState>().GetConfig();
			// The visit counter runs only while it is not -1. SetHintVisible sets it to -1 once
			// the feedback hint has been shown, which stops the counting.
			if(config.MainMenuVisits > -1)
			{
				config.MainMenuVisits++;
				State.GetState<global::App.Menus.UserConfigState>().Save();
			}
			// The user sub-menu toggles CanvasSubUserMenu. Its buttons run their action only after
			// userMenu.ShowThen.
			global::App.Services.PanelToggle userMenu = AddMenuAnimator(ButtonToggleUserMenu, CanvasSubUserMenu, ImageUserUp, null, null);
			AddChild<NewsFeed>();
			NewsFeed newsFeed = State.GetState<NewsFeed>();
			// The NewsFeed child calls BuildNewsTicker on this state once its download has been
			// parsed.
			newsFeed.StartLoad(global::Audio.Localizer.B("StateMenuMain.NewsUrl"));
			XmlGameEdition edition = (XmlGameEdition)State.GetState<global::App.Services.EditionState>().Edition;
			if(!edition.DressCustomization)
			{
				ButtonAvatar.aAZ = false;
				ButtonAvatarClick.aAZ = false;
			}
			State.GetState<ModeGameMenu>().SetControlEnabled(true);
			State.GetState<ModeGameMenu>().EnabledCameraAds = true;
			GetLayout().Show();
			exitAvailable = Application.platform == RuntimePlatform.Android;
			ButtonBack.aAZ = false;
			ButtonModeDefault.Clicked = (Button button)=>
			{
				SetGameMode(GameMode.DEFAULT);
			};
			ButtonModeRowdy.Clicked = (Button button)=>
			{
				SetGameMode(GameMode.MINIMODE_ROWDY);
			};
			ButtonSettings.Clicked = (Button button)=>
			{
				MenuAnimator.ShowThen(this, ()=>
				{
					HandleMenuButton(button);
				});
			};
			ButtonCredits.Clicked = (Button button)=>
			{
				MenuAnimator.ShowThen(this, ()=>
				{
					HandleMenuButton(button);
				});
			};
			// Help reuses the credits handler; HandleMenuButton tells the two apart by the button
			// argument.
			ButtonHelp.Clicked = ButtonCredits.Clicked;
			ButtonFeedback.Clicked = (Button button)=>
			{
				SendFeedback();
			};
			ButtonEdit.Clicked = (Button button)=>
			{
				userMenu.ShowThen(this, ()=>
				{
					InvokeAfterClose(()=>
					{
						AddChild<global::App.Menus.LoginState>();
					}, false);
				});
			};
			ButtonLogout.Clicked = (Button button)=>
			{
				userMenu.ShowThen(this, ()=>
				{
					InvokeAfterClose(()=>
					{
						AddChild<global::App.Menus.ProfileDeleteState>();
					}, false);
				});
			};
			ButtonBack.Clicked = (Button button)=>
			{
				GoBack();
			};
			ButtonLogin.Clicked = (Button button)=>
			{
				InvokeAfterClose(()=>
				{
					AddChild<global::App.Menus.SignupState>();
				}, false);
			};
			ButtonAvatar.Clicked = (Button button)=>
			{
				HandleMenuButton(button);
			};
			ButtonAvatarClick.Clicked = (Button button)=>
			{
				HandleMenuButton(button);
			};
			ButtonExit.Clicked = (Button button)=>
			{
				InvokeAfterClose(ShowExitDialog, false);
			};
			ButtonExit.aAZ = exitAvailable;
			ButtonFbConnect.Clicked = (Button button)=>
			{
				userMenu.ShowThen(this, ()=>
				{
					InvokeAfterClose(()=>
					{
						AddChild<global::App.Menus.FacebookConnectState>();
					}, false);
				});
			};
			ButtonFbInvite.Clicked = (Button button)=>
			{
				userMenu.ShowThen(this, ()=>
				{
					InvokeAfterClose(()=>
					{
						AddChild<global::App.Menus.FacebookInviteState>();
					}, false);
				});
			};
			RefreshUserInfo();
			// Passing false still skips the license on iPhone, because ShowRequiredDialogs forces
			// itself there.
			ShowRequiredDialogs(false);
		}
		protected override bool CloseSubState()
		{
			// The substate is captured before the base call replaces it. This lets an avatar
			// customization close be followed by InvokeAfterClose.
			State previous = CurrentSubState;
			if(base.CloseSubState())
			{
				if(previous is AvatarCustomizationState)
				{
					InvokeAfterClose(null, false);
				}
				return true;
			}
			return false;
		}
		protected override void SetHintVisible(global::Client.UiHintEntry hint, bool visible)
		{
			// The feedback hint shows only from the fourth counted visit. For example, with
			// MainMenuVisits at 1 to 3 a visible request does nothing, and at 4 the hint is shown
			// and the counter becomes -1, so it never shows again. Hiding, and all other hints, go
			// to the base handling.
			if(visible && hint.TargetControl == ButtonFeedback)
			{
				XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<global::App.Menus.UserConfigState>().GetConfig();
				if(config.MainMenuVisits >= 4)
				{
					config.MainMenuVisits = -1;
					State.GetState<global::App.Menus.UserConfigState>().Save();
					hint.Canvas.aAZ = visible;
					feedbackHintShown = true;
				}
			}
			else
			{
				base.SetHintVisible(hint, visible);
			}
		}
		public override void UpdateMenu()
		{
			base.UpdateMenu();
			// News dragging is updated only while the content canvas has aAZ set, the menu
			// animator is hidden and the state is not blocked.
			if(newsDragger != null)
			{
				if(CanvasContent != null)
				{
					if(CanvasContent.aAZ && MenuAnimator.IsHidden())
					{
						if(!IsBlocked())
						{
							newsDragger.Update();
						}
					}
				}
			}
		}
		protected virtual bool IsOverlayChild(ControlNode child)
		{
			return child is global::App.Menus.SignupState || child is global::App.Menus.LoginState || child is global::App.Menus.RegisterState || child is global::App.Menus.ProfileDeleteState;
		}
		protected void SetGameMode(GameMode mode)
		{
			XmlGameUserConfig config = State.GetState<global::App.Menus.UserConfigState>().GetConfig() as XmlGameUserConfig;
			if(config == null)
			{
				// Without a typed config, no mode is stored and no game is started.
				GameLog.Error("XmlGameUserConfig is null");
				return;
			}
			config.GameMode = mode;
			State.GetState<global::App.Menus.UserConfigState>().Save();
			InvokeAfterClose(StartGame, true);
		}
		public void BuildNewsTicker()
		{
			NewsFeed newsFeed = State.GetState<NewsFeed>();
			string text = string.Empty;
			newsLinks.Clear();
			Rect bounds;
			bounds = default(Rect);
			// Each pass appends one title and measures how much the rect of TextNews grew after
			// the accumulated text is handed to it. That growth becomes the height of the entry's
			// link area.
			for(int i = 0; i < newsFeed.Entries().Count; i = i + 1)
			{
				float heightBefore = TextNews.GetRect().height;
				if(i > 0)
				{
					text = text + "\n";
				}
				text = text + newsFeed.Entries()[i].Title + "\n\n";
				TextNews.A(text);
				float heightAfter = TextNews.GetRect().height;
				float entryHeight = heightAfter - heightBefore;
				if(i == 0)
				{
					bounds = TextNews.GetRect();
				}
				// Link areas are stacked downward. For example, if the height grows by 40 and then
				// by 30, entry 0 spans y to y+40 and entry 1 spans y+40 to y+70.
				bounds.y = bounds.y + (i != 0 ? bounds.height : 0);
				bounds.height = entryHeight;
				NewsLink link = new NewsLink();
				link.Url = newsFeed.Entries()[i].Link;
				link.Bounds = bounds;
				newsLinks.Add(link);
			}
			newsDragger = new global::App.Menus.InertialDragger(CanvasNewsText, global::App.Menus.AnimatorBase.SwipeAxis.Vertical);
			// Positions reported by the dragger are treated as clicks and matched against
			// newsLinks.
			newsDragger.PositionChanged = OnNewsClicked;
			CanvasNewsText.UpdateLayout();
			ActivateNewsDragger();
		}
		private void OnNewsClicked(Vector2 position)
		{
			for(int i = 0; i < newsLinks.Count; i = i + 1)
			{
				// The first link whose bounds contain the position wins.
				if(newsLinks[i].Bounds.Contains(position))
				{
					AddChild<WebViewPluginManager>().Call("Open", new string[] { newsLinks[i].Url });
					return;
				}
			}
		}
		private void StartGame()
		{
			AddChild<global::Client.LoadingState>();
			c().AddChild(State.GetState<TrackSelectionState>());
		}
		private bool ShowRequiredDialogs(bool force = false)
		{
			XmlGameUserConfig config = (XmlGameUserConfig)(object)State.GetState<global::App.Menus.UserConfigState>().GetConfig();
			// The force flag only bypasses the license check; a missing location choice always
			// opens LocationMenu.
			force = force || Application.platform == RuntimePlatform.IPhonePlayer;
			if(!force && !config.AcceptedLicense)
			{
				AddChild<License>();
				return true;
			}
			if(!config.LocationChosen)
			{
				AddChild<LocationMenu>();
				return true;
			}
			return false;
		}
		private void GoBack()
		{
			// The content is restored only when a substate was actually closed. Models and
			// controls are reloaded only if the skier is no longer visible.
			if(CloseSubState())
			{
				CanvasContent.aAZ = true;
				if(!State.GetState<ModeGameMenu>().IsSkierVisible)
				{
					State.GetState<ModeGameMenu>().LoadDressCustomization();
					State.GetState<ModeGameMenu>().SetControlEnabled(true);
					State.GetState<ModeGameMenu>().EnabledCameraAds = true;
				}
				ButtonBack.aAZ = false;
				ButtonExit.aAZ = exitAvailable;
			}
		}
		/// <summary>
		/// Credits leave the menu as a state change after closing. Settings and avatar also disable
		/// ModeGameMenu control and camera ads, while help leaves them on.
		/// </summary>
		private void HandleMenuButton(Magic.Gui.Unity.Controls.Button button)
		{
			if(button == ButtonCredits)
			{
				InvokeAfterClose(ShowCredits, true);
			}
			else if(button == ButtonSettings)
			{
				ButtonBack.aAZ = true;
				ButtonExit.aAZ = false;
				CanvasContent.aAZ = false;
				State.GetState<ModeGameMenu>().SetControlEnabled(false);
				State.GetState<ModeGameMenu>().EnabledCameraAds = false;
				SwitchSubState(State.GetState<GameOptionsState>());
			}
			else if(button == ButtonHelp)
			{
				ButtonBack.aAZ = true;
				ButtonExit.aAZ = false;
				CanvasContent.aAZ = false;
				SwitchSubState(State.GetState<HelpPages>());
			}
			else if(button == ButtonAvatar || button == ButtonAvatarClick)
			{
				ButtonBack.aAZ = true;
				ButtonExit.aAZ = false;
				CanvasContent.aAZ = false;
				State.GetState<ModeGameMenu>().SetControlEnabled(false);
				State.GetState<ModeGameMenu>().EnabledCameraAds = false;
				SwitchSubState(State.GetState<AvatarCustomizationState>());
			}
		}
		private void SendFeedback()
		{
			DismissHintForControl(ButtonFeedback);
			string mailAddress = global::Audio.Localizer.B("FeedbackMail");
			string subject = global::Audio.Localizer.B("FeedbackSubject");
			string body = global::Audio.Localizer.GetOrDefault("FeedbackBody", string.Empty);
			// Replaces the placeholders in the localized body with the product, build target,
			// device model and bundle version.
			body = body.Replace("%product%", State.GetState<global::b.AppConfigLoader>().Package.ProductIdentifier);
			body = body.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), GameLog.b()));
			body = body.Replace("%device%", DeviceInfo.GetDeviceModel());
			body = body.Replace("%version%", State.GetState<global::App.Ipc.UpdateManager>().GetMainBundleVersion().ToString());
			body = WWW.EscapeURL(body);
			subject = WWW.EscapeURL(subject);
			body = body.Replace("+", "%20");
			subject = subject.Replace("+", "%20");
			string url = "mailto:" + mailAddress + "?subject=" + subject + "&body=" + body;
			GameLog.Log(LogCat.WEB, "triggering send mail " + url, null);
			Application.OpenURL(url);
		}
		private void ActivateNewsDragger()
		{
			if(newsDragger != null)
			{
				newsDragger.Activate();
			}
		}
		private void RefreshUserInfo()
		{
			XmlProfile profile = State.GetState<global::Client.ProfileManager>().GetConfig();
			// A default profile's nickname is used as a localization key that falls back to the
			// nickname itself.
			bool loggedIn = !profile.IsDefaultProfile;
			CanvasLoggedIn.aAZ = loggedIn;
			CanvasLoggedOut.aAZ = !loggedIn;
			LabelUsername.A(loggedIn ? profile.Player.Nickname : global::Audio.Localizer.GetOrDefault(profile.Player.Nickname, profile.Player.Nickname));
			// Exactly one Facebook button gets aAZ set: connect when the profile has no SocialId,
			// invite otherwise.
			ButtonFbConnect.aAZ = string.IsNullOrEmpty(State.GetState<global::Client.ProfileManager>().GetConfig().Player.SocialId);
			ButtonFbInvite.aAZ = !ButtonFbConnect.aAZ;
		}
		private void ShowExitDialog()
		{
			AddChild<global::App.Menus.ExitState>();
		}
		private void ShowCredits()
		{
			ChangeState<global::App.Menus.CreditsState>();
		}
	}
}
