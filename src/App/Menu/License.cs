/*
 * Presents the license text as a modal screen that hides the menu bar, unless the localized
 * license entry is missing or empty. Layout updates activate an inertial vertical dragger over the
 * text canvas, and each tick advances it while its guard conditions hold. Pressing OK sets
 * AcceptedLicense in the user config and then runs the follow-up calls.
 */
using System;
using App.Menus;
using AppCore;
using Audio;
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Menu
{
	public class License : State
	{
		public Button ButtonOk;

		public Canvas CanvasContent;

		public Canvas CanvasText;

		private InertialDragger dragger;

		public License()
		{
		}

		public override void OnDisable2()
		{
			MenuBarState.SetMenuBarVisible((State)this.c(), true);
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			string text = Localizer.GetOrDefault("StateGameMenuLicense.TextLicense", string.Empty);
			// An empty license string returns before any setup, so the dragger stays null and the
			// null check in C() keeps it from being used.
			if (string.IsNullOrEmpty(text))
			{
				this.j();
				return;
			}
			this.Modal = true;
			MenuBarState.SetMenuBarVisible((State)this.c(), false);
			this.SetLayout((UiLayout)GuiReader.Read(this, "StateGameMenuLicense"));
			this.GetLayout().OnUpdate = new Action(this.ActivateDragger);
			this.dragger = new InertialDragger(this.CanvasText, AnimatorBase.SwipeAxis.Vertical);
			this.ButtonOk.Clicked = new Action<Button>(this.OnOkClicked);
		}

		public override void C()
		{
			base.C();
			if (this.dragger != null && this.CanvasContent != null && this.CanvasContent.aAZ && !this.IsBlocked())
			{
				this.dragger.Update();
			}
		}

		private void AcceptLicense()
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().b();
			xmlGameUserConfig.AcceptedLicense = true;
			State.GetState<UserConfigState>().d();
			this.j();
		}

		private void ActivateDragger()
		{
			this.dragger.Activate();
		}

		private void OnOkClicked(Button button)
		{
			this.AcceptLicense();
		}
	}
}
