/*
 * Shows a loading screen driven by the loader's phase and by the progress counts from
 * TextureLoader. On enable it blocks input and builds the layout at once, or half a second later
 * when ResourcesReady is false. UpdateMenu also forces the layout once POSTACTIONS begins, and at
 * FINISHED it closes the state and, when nested, its parent. A LoadCompleteEvent marks the state
 * as closing and then either switches to NextState or closes every State below the loader's root
 * node. Cancelling, by click or by per-frame polling, calls the loader's Cancel.
 */
using UnityEngine;

using Magic.Game.Common;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using AppCore;
using Audio;
using App.Ipc;
using b;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client
{
	public class LoadingState : State
	{

		public State NextState = null;

		public bool ResourcesReady = false;
		public bool IsNested;

		public Button ButtonCancelLoading;
		public Canvas CanvasCancelLoading;

		public Image ImageBackground;

		public Image ImageLoading;

		public Label LabelPercentage;
		public Label LabelTitel;

		/// <summary>
		/// Static caches of the localized titles. UpdateLoadingText fills them when empty, and
		/// OnDisable2 empties them, so they are looked up again the next time the screen is shown.
		/// </summary>
		private static string LabelTitelText;
		private static string LabelTitelPreparingTable;

		private bool Closing = false;

		public bool IsCancelRequested(){
			return Closing;
		}

		public LoadingState() : base ()
		{
		}

		public override void OnDisable2 ()
		{
			ResourcesReady = false;
			NextState = null;
			Scheduler.ClearAll ();
			LabelTitelText = string.Empty;
			LabelTitelPreparingTable = string.Empty;

			base.OnDisable2 ();
		}

		public override void OnEnable2 ()
		{
			base.OnEnable2 ();
			Activate (true);

			Modal = false;
			// Set to true on every enable, so OnEvent only takes the ChangeState branch if
			// IsNested is reset after enabling.
			IsNested = true;
			Closing = false;

			BlockInput (true);

			if (ResourcesReady) {
				StartLoading ();
			} else {
				Scheduler.ScheduleSeconds (delegate { StartLoading (); }, 0.5);
			}

		}

		public override void OnEvent (object nEvent, ref bool rExclusive)
		{
			base.OnEvent (nEvent, ref rExclusive);

			if (nEvent is LoadCompleteEvent) {
				Closing = true;
				if (NextState != null && !IsNested) {
					ChangeState (NextState);
				} else {
					ControlNode.GetNode ().DoForAllDescendants (CloseRootInstances);
				}
			}
		}

		 

		public override void Update (ref bool rUpdateChildren)
		{
			rUpdateChildren = true;

			// Polling only happens while the cancel canvas is active, and UpdateLoadingText limits
			// that to a running bundle download off the web player.
			if (CanvasCancelLoading.Active && ButtonCancelLoading != null && ButtonCancelLoading.Active && ButtonCancelLoading.Feedback ()) {
				Cancel ();
			}
		}

		public override void UpdateMenu ()
		{
			base.UpdateMenu ();

			if (Closing) {
				return;
			}

			switch (ControlNode.GetNode ().GetPhase ()) {
			case LoadingPhase.BUNDLES:
				break;
			case LoadingPhase.POSTACTIONS:
				// Builds the layout if the delayed start has not yet done it, then clears the
				// scheduler so the start queued in OnEnable2 does not run afterwards.
				if (GetLayout () == null) {
					StartLoading ();
					Scheduler.ClearAll ();
				}
				break;
			case LoadingPhase.FINISHED:
				if (IsNested) {
					((State)GetParent ()).Close ();
					Close ();
				} else {
					Close ();
				}
				break;
			// Any phase other than BUNDLES, POSTACTIONS and FINISHED quits the application.
			default:
				GameLog.Quit ();
				break;
			}

			if (GetLayout () != null) {
				UpdateLoadingText ();
			}
		}

		protected virtual void OnLoadingTick ()
		{
			UpdateLoadingText ();
		}

		protected virtual void StartLoading ()
		{
			// Needs a ready state and builds the layout only once; repeated calls return here.
			if (!IsReady () || GetLayout () != null) {
				return;
			}

			SetXml (GuiReader.GetFeedbackXml (this, "StateLoading"));

			if (GetLayout () != null) {
				GetLayout ().OnUpdate = OnLoadingTick;
				GetLayout ().Show ();
			}

			ButtonCancelLoading.Clicked = ButtonCancelClickedHandler;

			BlockInput (false);

			Modal = true;

			UpdateLoadingText ();
		}

		private void Cancel()
		{
			ControlNode.Loader.Cancel ();
		}

		/// <summary>
		/// Closes every State at or below the given node that is not already closing. It recurses
		/// into all children whether or not the node itself is a State.
		/// </summary>
		private void CloseRootInstances(ControlNode nControl){

			State state = nControl as State;
			if (state != null) {
				if (!state.IsClosing ()) {
					state.Close ();
				}
			}
			nControl.DoForAllDescendants (CloseRootInstances);
		}

		private void UpdateLoadingText()
		{
			if (string.IsNullOrEmpty (LabelTitelText)) {
				LabelTitelText = Localizer.Text (LabelTitel.GetTextKey ());
			}

			if (string.IsNullOrEmpty (LabelTitelPreparingTable)) {
				LabelTitelPreparingTable = Localizer.Text (LabelTitel.GetTextKey () + ".Preparing");
			}

			int lBundleDownloadProgress;
			int lBundleDownloadSize;
			int lPostActionProgress;
			int lPostActionSize;
			GetState<TextureLoader> ().GetProgress (out lBundleDownloadProgress , out lBundleDownloadSize , out lPostActionProgress , out lPostActionSize);

			// Download counts take priority while a download is running; otherwise the post-action
			// counts are used. For example, 30 of 120 bytes gives 0.25, and a post-action size of
			// 0 gives a full bar of 1.
			bool lDownloadActive = (lBundleDownloadSize > 0) && (lBundleDownloadProgress < lBundleDownloadSize);

			float lLoaded = 
				lDownloadActive 
				? Mathf.Clamp01 (lBundleDownloadProgress / (float)lBundleDownloadSize) 
				: lPostActionSize <= 0 
					? 1 
					: Mathf.Clamp01 (lPostActionProgress / (float)lPostActionSize)
			;

			LabelPercentage.Active = lDownloadActive;
			CanvasCancelLoading.Active = lDownloadActive && GameLog.GetPlatform () != MagicPlatform.WEBPLAYER;

			//Text

			LabelPercentage.Set ( lDownloadActive ? SplashScreenState.FormatProgress (lBundleDownloadProgress, lBundleDownloadSize)  : string.Empty );

			// Appends 0 to 3 dots, one more each second, in a four-second cycle; at Time.time 6.7
			// the floor is 6, and 6 % 4 gives 2 dots.
			int lTextDotAnimation = (Mathf.FloorToInt (Time.time) % 4);

			string lWorkingText = 
				ControlNode.GetNode ().GetPhase () == LoadingPhase.POSTACTIONS 
				? LabelTitelPreparingTable 
				: LabelTitelText;

			LabelTitel.Set ( lWorkingText.PadRight ( lTextDotAnimation + lWorkingText.Length , '.' ));

			//Bar
			ImageLoading.SetWidth (ImageBackground.GetBounds ().width * lLoaded);
			// The bar is hidden on mobile while a download runs, and whenever its width comes out
			// as zero.
			ImageLoading.Active = 
				(!lDownloadActive || GameLog.GetPlatform () != MagicPlatform.MOBILE) 
				&& ImageLoading.GetBounds ().width > 0;
		}

		private void ButtonCancelClickedHandler (Button nControl)
		{
			Cancel ();
		}
	}
}
