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
			string text = Localizer.a("StateGameMenuLicense.TextLicense", string.Empty);
			if (string.IsNullOrEmpty(text))
			{
				this.j();
				return;
			}
			this.qb = true;
			MenuBarState.SetMenuBarVisible((State)this.c(), false);
			this.a((UiLayout)GuiReader.A(this, "StateGameMenuLicense"));
			this.F().aAx = new Action(this.ActivateDragger);
			this.dragger = new InertialDragger(this.CanvasText, AnimatorBase.SwipeAxis.Vertical);
			this.ButtonOk.aAe = new Action<Button>(this.OnOkClicked);
		}

		public override void C()
		{
			base.C();
			if (this.dragger != null && this.CanvasContent != null && this.CanvasContent.aAZ && !this.E())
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
