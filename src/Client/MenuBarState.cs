/*
 * Runs a menu bar with three jobs. Toggle buttons animate panels through PanelToggle. One
 * sub-state at a time is hosted next to this state in the parent. Level-based UI hints are read
 * from localization keys. Hints are found once per enable, in the first layout update: keys named
 * after the root, level and control are grouped by level, and only the current level's unseen
 * hints on active targets get a cloned hint canvas. Dismissed hints are recorded in the user
 * config; when a level's last hint goes, the level advances and the config is saved.
 */
using UnityEngine;
using System.Collections.Generic;

using Magic.Game.Common;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using AppCore;
using Audio;
using App.Services;
using App.Menus;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client
{
	/// <summary>
	/// One hint: its localization key, the control it points at, and the cloned canvas that
	/// displays it, which stays null until the hint is shown.
	/// </summary>
	public class UiHintEntry
	{
		public Control Canvas;
		public string HintKey;
		public Control TargetControl;

		public UiHintEntry ()
		{
		}
	}

	public class MenuBarState : State
	{
		//canvases
		[SupportedPlatforms (new MagicPlatform[]{ })]
		public Button ButtonToggleMenu = null;
		[SupportedPlatforms (new MagicPlatform[]{ })]
		public Canvas CanvasMenuBar = null;
		[SupportedPlatforms (new MagicPlatform[]{ })]
		public Canvas CanvasSubMenu = null;
		[SupportedPlatforms (new MagicPlatform[]{ })]
		public Canvas CanvasUiHint = null;

		//images
		[SupportedPlatforms (new MagicPlatform[]{ })]
		public Image ImageUp = null;

		//logic members
		private UiHintPair UiHintBundle;
		/// <summary>
		/// All hints grouped by level, rebuilt by FindAllHints. UiHintsThisLevel holds only the
		/// hints on screen and shrinks as they are dismissed.
		/// </summary>
		private Dictionary<int , List<UiHintEntry>> UiHintsAllLevels;
		private List<UiHintEntry> UiHintsThisLevel;

		protected PanelToggle MenuAnimator;
		protected List <PanelToggle> MenuAnimators;

		protected bool IsInitialized = false;
		protected State CurrentSubState = null;

		public MenuBarState() : base ()
		{

		}

		/// <summary>
		/// Setting UiHintsAllLevels to null here makes the first layout update after re-enabling
		/// run hint discovery again.
		/// </summary>
		public override void OnDisable2 ()
		{
			CurrentSubState = null;

			if (UiHintsAllLevels != null) {
				UiHintsAllLevels.Clear ();	
			}
			UiHintsAllLevels = null;

			MenuAnimators = null;

			base.OnDisable2 ();
		}

		public override void OnEvent (object nEvent, ref bool rExclusive)
		{
			base.OnEvent (nEvent, ref rExclusive);

			// Re-localizes every hint that has a canvas, at any level, including hints already
			// dismissed.
			if (nEvent is LocalizationInfo.LanguageChangedEvent) {
				//menu items
				if (UiHintsAllLevels != null) {
					foreach (int lLevel in UiHintsAllLevels.Keys) {
						List< UiHintEntry > lHints = UiHintsAllLevels [lLevel];
						foreach (UiHintEntry lHint in lHints) {
							if (lHint.Canvas != null) {
								Magic.Gui.Unity.Controls.Text lText = lHint.Canvas.GetControlById<Magic.Gui.Unity.Controls.Text> ("Text");
								if (lText != null) {
									lText.Set (Localizer.Text (lHint.HintKey));
								}
							}
						}
					}
				}
			}
		}

		public override void UpdateMenu ()
		{
			// Animators are updated with false here and with true from the layout callback
			// UpdateMenuAnimators.
			if (MenuAnimators != null) {
				foreach (PanelToggle lMenu in MenuAnimators) {
					if (lMenu != null) {
						lMenu.Update (false);
					}
				}
			}

		
			base.UpdateMenu ();
		}

		/// <summary>
		/// Add menu animator for a control
		/// </summary>
		/// <param name="nMenuToggle">Toggle button, may not be null</param>
		/// <param name="nCanvas">Canvas, may not be null</param>
		public PanelToggle AddMenuAnimator (Button nMenuToggle , Canvas nCanvas , Control nBackupControl = null , System.Action nSwitchButtonCallback = null , System.Action<float> nUpdateCallback = null )
		{
			// Registers nothing and returns null when the button or canvas is missing, so callers
			// such as InitializeMenu can receive null.
			if (nMenuToggle == null || nCanvas == null) {
				GameLog.LogError ("StateMenuBar: can't add menuanimator, button or canvas is null");
				return null;
			} else {
				if (MenuAnimators == null) {
					MenuAnimators = new List<PanelToggle> ();
				}

				PanelToggle lMenu = new PanelToggle (nMenuToggle , nCanvas , nBackupControl , nSwitchButtonCallback , nUpdateCallback);

				MenuAnimators.Add (lMenu);

				return lMenu;
			}
		}

		protected virtual void OnAnimationStep (float nFactor)
		{
		}

		protected void OnToggleMenuPressed ()
		{
			DismissHintForControl (ButtonToggleMenu);
		}

		protected virtual void SwitchSubState(State nState)
		{
			// Selecting the current sub-state again does nothing. Otherwise the old sub-state is
			// removed first; without a parent, the new one is never added even though the old one
			// is gone.
			if (nState == CurrentSubState) {
				return;
			}

			CloseSubState ();

			if (GetParent () != null) {
				GetParent ().AddChildBefore (nState , this);
				CurrentSubState = nState;

				SetHintsVisible (false);
			}
		}

		protected virtual void DismissAllHints()
		{
			if (UiHintsThisLevel == null) {
			return;
			}

			// Always closes the first entry, because CloseHint removes it from the list; the level
			// advances once, when the list empties.
			while (UiHintsThisLevel.Count > 0) {
				this.CloseHint (UiHintsThisLevel [0]);
			}
		}

		protected virtual void DismissHintForControl (Control nControl)
		{
			if (UiHintsThisLevel == null) {
				return;
			}
				
			// FindHintForControl gives null when no shown hint targets the control, and CloseHint
			// ignores null.
			CloseHint (FindHintForControl (nControl));
		}

		/// <summary>
		/// Matches the target by reference and returns the first hit or null. UiHintsThisLevel must
		/// not be null here.
		/// </summary>
		protected UiHintEntry FindHintForControl(Control nControl){
			UiHintEntry lHintSigned = null;
			lHintSigned = UiHintsThisLevel.Find (delegate(UiHintEntry nHint) {
				return nHint.TargetControl == nControl;
			});

			return lHintSigned;
		}

		protected PanelToggle GetMenuAnimator(int nId)
		{
			// A negative or out-of-range id, or an empty animator list, gives null; the ids follow
			// the order in which animators were added.
			if (MenuAnimators != null && nId >= 0 && nId < MenuAnimators.Count) {
				return MenuAnimators [nId];
			}

			return null;
		}

		protected virtual void InitializeMenu ()
		{
			if (ButtonToggleMenu != null && CanvasSubMenu != null) {
				MenuAnimator = AddMenuAnimator (ButtonToggleMenu, CanvasSubMenu, ImageUp, OnToggleMenuPressed, OnAnimationStep);
			}

			// Requires a built layout. Its per-update callback drives the animators, hint
			// discovery and hint positioning.
			GetLayout ().OnUpdate = UpdateMenuAnimators;
		}

		protected virtual void UpdateMenuAnimators ()
		{
			if (MenuAnimators != null) {
				foreach (PanelToggle lMenu in MenuAnimators) {
					lMenu.Update (true);
				}
			}

			// UpdateHints always creates the hint table, so discovery runs once until OnDisable2
			// clears it.
			if(!IsInitialized && UiHintsAllLevels == null) {
				//hints
				this.UpdateHints ();
			}
			this.PositionHints ();
		}

		
		protected virtual void InvokeAfterClose(System.Action nAction, bool nClose = true)
		{
			if (nClose) {
				this.CloseSubState();
			}
			// The action runs whether or not a sub-state was open.
			nAction ();
		}

		protected virtual bool CloseSubState()
		{
			// Returns true only when a sub-state was removed; the hints hidden by SwitchSubState
			// are shown again.
			if (CurrentSubState != null) {
				GetParent ().RemoveChild (CurrentSubState);
				CurrentSubState = null;
				SetHintsVisible (true);
				return true;
			}

			return false;
		}

		protected virtual void SetHintVisible(UiHintEntry nHint, bool nVisible)
		{
			if (nHint != null && nHint.Canvas != null) {
				nHint.Canvas.Active = nVisible;
			}
		}

		/// <summary>
		/// Silently does nothing when the state, its layout or the "CanvasMenuBar" canvas is
		/// missing.
		/// </summary>
		public static void SetMenuBarVisible (State nState , bool nVisible = true)
		{
			if (nState != null && nState.GetLayout () != null) {
				Canvas lCanvas = nState.GetLayout ().GetControlById<Canvas> ("CanvasMenuBar");
				if (lCanvas != null) {
					lCanvas.Active = nVisible;
				}
			}
		}

		private void CloseHint (UiHintEntry nHint)
		{
			if (nHint != null) {
				this.SetHintVisible (nHint, false);
		
				UiHintsThisLevel.Remove (nHint);

				// Example: a level has two hints. Closing the first adds its key to SeenHints.
				// Closing the second raises Level to 2, clears SeenHints and saves the config.
				// Single dismissals change only the in-memory config.
				UiHintBundle.SeenHints.Add (nHint.HintKey);

				if (UiHintsThisLevel.Count == 0) {
					UiHintBundle.Level += 1;

					UiHintBundle.SeenHints.Clear ();

					GetState<UserConfigState> ().Save ();
				}
			}
		}

		private void UpdateHints()
		{
			FindAllHints ();

			// Returns before touching the user config, so UiHintsThisLevel stays null and the
			// dismiss and position methods do nothing.
			if (CanvasUiHint == null || UiHintsAllLevels.Count == 0) {
				return;
			}
			XmlUserConfig lConfig = GetState<UserConfigState> ().GetConfig ();
			// Hint progress is stored per state under this state's name; a new record starts at
			// level 1.
			UiHintBundle = lConfig.UiHints.Find (delegate(UiHintPair nHint) {
				return nHint.State == name;
			});

			if (UiHintBundle == null) 
			{
				UiHintBundle = new UiHintPair ();
				UiHintBundle.Level = 1;
				UiHintBundle.State = name;

				lConfig.UiHints.Add (UiHintBundle);
			}
			UiHintsThisLevel = new List<UiHintEntry> ();
			List<UiHintEntry> lLevelHints;
			if (UiHintsAllLevels.TryGetValue(UiHintBundle.Level, out lLevelHints)) {
				foreach (UiHintEntry lUiHint in lLevelHints) {

					// Hints on a missing, inactive or non-responsive target are neither shown nor
					// marked seen, so the next discovery can show them.
					if (lUiHint.TargetControl == null || !lUiHint.TargetControl.Active || !lUiHint.TargetControl.Feedback ()) {
						continue;
					}

					string lHint = UiHintBundle.SeenHints.Find (delegate(string nHint) {
						return nHint.Equals (lUiHint.HintKey);
					});
					if (!string.IsNullOrEmpty (lHint)) {
						continue;
					}

					// Each shown hint gets its own clone of the template canvas, added to the
					// template's container and named after the target's full name plus "UiHint".
					Control lCanvas = CanvasUiHint.Clone (true) ;
					CanvasUiHint.GetContainer ().Add (lCanvas);
					lCanvas.SetName (lUiHint.TargetControl.GetFullName() + "UiHint");

					Magic.Gui.Unity.Controls.Text lLabel = lCanvas.GetControlById<Magic.Gui.Unity.Controls.Text> ("Text");
					lLabel.Set (Localizer.Text (lUiHint.HintKey));
					lUiHint.Canvas = lCanvas;

					SetHintVisible (lUiHint, true);
					UiHintsThisLevel.Add (lUiHint);
				}
			}
		}

		private void FindAllHints()
		{
			//clear old hints, search for correct id, fill uihint object
			UiHintsAllLevels = new Dictionary<int , List<UiHintEntry>> ();

			string lCanvasFullName = string.Empty;
			if (CanvasMenuBar != null) {
				lCanvasFullName = CanvasMenuBar.GetRoot ().GetFullName ();
			}

			// A key counts only when it splits on dots into exactly four parts: root name,
			// "UiHintLevel", level and control. For example, "MenuRoot.UiHintLevel.2.ButtonPlay"
			// gives level 2 and target ButtonPlay.
			List<KeyValuePair<string , string>> lLocs = Localizer.FindLocalisationsByKeyPattern ("^" + lCanvasFullName + ".UiHintLevel.\\d+.\\w+");
			foreach (KeyValuePair<string , string> lLoc in lLocs) {
				string[] lSplitted = lLoc.Key.Split (new char[]{ '.' });
				if (lSplitted.Length == 4) {
					string lControlName = lSplitted [3];
					int lHintLevel = int.Parse (lSplitted [2]);
					List<UiHintEntry> lHints;
					if (!UiHintsAllLevels.TryGetValue (lHintLevel, out lHints))
					{
						lHints = new List<UiHintEntry> ();
						UiHintsAllLevels.Add (lHintLevel, lHints);
					}

					UiHintEntry lHint = new UiHintEntry ();
					lHint.HintKey = lLoc.Key;
					// A target not found in this layout is logged, but its entry is still kept;
					// UpdateHints later skips it.
					lHint.TargetControl = GetLayout ().GetControlById<Control> (lControlName);
					lHint.Canvas = null;

					if (lHint.TargetControl == null)
						GameLog.Log ("Target " + lControlName + " for hint not found in this state", null);

					lHints.Add (lHint);
				}
			}

			if (UiHintsAllLevels.Count > 0 && CanvasUiHint == null) {
				GameLog.Log ("State " + this + " has hints defined but the Canvas is missing", null);
			}
		}

		private void SetHintsVisible (bool nVisible)
		{
			if (UiHintsThisLevel == null) {
				return;
			}
			foreach (UiHintEntry lHint in UiHintsThisLevel) {
				if (lHint.Canvas != null) {
					this.SetHintVisible (lHint, nVisible);
				}
			}
		}

		private void PositionHints()
		{
			if (UiHintsThisLevel == null) {
				return;
			}
			foreach (UiHintEntry lHint in UiHintsThisLevel) {
				Control lCanvas = lHint.Canvas;

				if (lCanvas == null || !lCanvas.Active || lHint.TargetControl == null || !lHint.TargetControl.Active) {
					continue;
				}
				Image lArrow = lCanvas.GetControlById<Image> ("ImageArrow");

				Control lControl = lHint.TargetControl;
				float lPositionX;
				float lPositionXArrow;
				// Places the hint right of the target and above it. If the hint would pass the
				// screen's right edge, it moves to the left side and its arrow is rotated and
				// pinned to the hint's right edge. For example, a target at x 900 with width 100,
				// a hint of width 200 and a 1024 screen give 1200 > 1024, so the hint goes to x
				// 700.
				lPositionX = lPositionXArrow = lControl.GetBounds ().x + lControl.GetBounds ().width;
				if (lPositionX + lCanvas.GetBounds ().width > Screen.width) {
					lPositionX = lControl.GetBounds ().x - lCanvas.GetBounds ().width;
					lArrow.Rotate (-90f, true);
					lPositionXArrow = lPositionX + lCanvas.GetBounds ().width - lArrow.GetBounds ().width;
				}
				lCanvas.SetX (lPositionX);
				lCanvas.SetY (lControl.GetBounds ().y - lCanvas.GetBounds ().height);
				// Aligns the arrow's bottom with the hint canvas's bottom.
				lArrow.SetY (lCanvas.GetBounds ().y + lCanvas.GetBounds ().height - lArrow.GetBounds ().height);
				lArrow.SetX (lPositionXArrow);
			}
		}
	}
}
