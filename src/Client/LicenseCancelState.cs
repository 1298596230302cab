/*
 * Shows a modal license dialog built from the "StateNetworkTransfer" feedback XML. It shows either
 * the plain cancel canvas or the retry canvas, depending on RetryAvailable. The ok and cancel
 * buttons quit through GameLog.Quit. Retry swaps to the cancel canvas with an in-progress text and
 * starts a new LicensePluginManager check. A LicensedEvent closes the dialog.
 */
using Magic.Game.Common;

using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;

using AppCore;
using Audio;

namespace Client
{
	public class LicenseCancelState : State
	{

		/// <summary>
		/// Must be set before the state is enabled, because OnEnable2 reads it to pick the retry
		/// canvas over the cancel canvas.
		/// </summary>
		public bool RetryAvailable;

		public Canvas CanvasCancel;

		public Canvas CanvasCancelRetry;

		public Canvas CanvasOk;

		public Text Text;

		public LicenseCancelState() : base ()
		{

		}

		public override void OnEnable2 ()
		{
			base.OnEnable2 ();

			Modal = true;

			SetXml (GuiReader.GetFeedbackXml (this as State, "StateNetworkTransfer"));

			Text.Set (Localizer.Text ("StateLicenseFeedback.Text"));

			SetActiveCanvas (!RetryAvailable ? CanvasCancel : CanvasCancelRetry);
		}

		public override void OnEvent (object nEvent, ref bool rExclusive)
		{
			base.OnEvent (nEvent, ref rExclusive);

			if (nEvent is LicensePluginManager.LicensedEvent) {
				Close ();
			}
		}


		private void TextEntry ()
		{
			GameLog.Quit ();
		}

		private void Restart(){
			Text.Set( Localizer.Text("StateLicenseFeedback.Inprogress.Text")); 
			SetActiveCanvas (CanvasCancel);

			GetState<LicensePluginManager> ().BeginLicenseCheck (false);
		}


		/// <summary>
		/// Deactivates all three canvases first, so only the chosen one stays visible. It then
		/// binds whichever ok, cancel and retry buttons that canvas contains and skips the ones it
		/// lacks.
		/// </summary>
		private void SetActiveCanvas (Canvas nCanvas)
		{
			CanvasOk.Active = 
				CanvasCancel.Active = 
				CanvasCancelRetry.Active = false;

			nCanvas.Active = true;

			Button lButtonOk = nCanvas.GetControlById<Button> ("ButtonOk");
			if (lButtonOk != null) {
				lButtonOk.Clicked = ButtonClickedHandler;
			}

			Button lButtonCancel = nCanvas.GetControlById<Button> ("ButtonCancel");
			if (lButtonCancel != null) {
				lButtonCancel.Clicked = ButtonClickedCancelHandler;
			}

			Button lButtonRetry = nCanvas.GetControlById<Button> ("ButtonRetry");
			if (lButtonRetry != null) {

				lButtonRetry.Clicked = ButtonClickedRetryHandler;
			}
		}
			

		private void ButtonClickedHandler (Button nButton)
		{
			TextEntry ();
		}

		private void ButtonClickedCancelHandler (Button nButton)
		{
			TextEntry ();
		}

		private void ButtonClickedRetryHandler (Button nButton)
		{
			Restart();
		}
		
	}
}
