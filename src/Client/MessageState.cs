/*
 * Shows a modal message whose layout comes from the feedback XML named by GetMessageKey. The
 * parent's menu bar is hidden while the message is open and shown again on disable. The ok button
 * calls Dismiss, which closes the state; subclasses can override both the key and the dismissal.
 */
using Magic.Game.Common;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using AppCore;

namespace Client
{
	public class MessageState : State
	{
		public Button ButtonOk;

		[SupportedPlatforms (new MagicPlatform[]{ })]
		public Canvas CanvasMenuBar = null;

		public Text Text;

		public MessageState() : base ()
		{

		}

		public override void OnDisable2 ()
		{
			MenuBarState.SetMenuBarVisible ( GetParent () as State );
			base.OnDisable2 ();
		}

		public override void OnEnable2 ()
		{
			Modal = true;

			// The layout must exist before the button lookup and binding below.
			SetXml (GuiReader.GetFeedbackXml (this , GetMessageKey ()));

			MenuBarState.SetMenuBarVisible ( GetParent () as State , false );

			ButtonOk.Clicked = ButtonClickedHandler;
			base.OnEnable2 ();
		}


		public override void Update (ref bool rUpdateChildren)
		{
			rUpdateChildren = true;
		}


		protected virtual void Dismiss ()
		{
			Close ();
		}

		protected virtual string GetMessageKey ()
		{
			return "StateMessage";
		}


		private void ButtonClickedHandler (Button nButton)
		{
			Dismiss ();
		}
	}
}
