/*
 * Shows a full-version prompt that hides the menu bar while enabled and restores it on disable.
 * Its store button builds a URL from a localized template by putting in the product identifier and
 * the build target name, logs it, and opens it through Unity.
 */
using System;
using AppCore;
using Audio;
using b;
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace App.Menu
{
	public class FullVersion : State
	{
		public Button ButtonCancel;

		public Button ButtonStore;

		public FullVersion()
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
			MenuBarState.SetMenuBarVisible((State)this.c(), false);
			this.SetLayout(GuiReader.Read(this, "StateGameMenuFullVersion"));
			this.ButtonCancel.Clicked = new Action<Button>(this.OnCancelClicked);
			this.ButtonStore.Clicked = new Action<Button>(this.OnStoreClicked);
		}

		private void OpenStore()
		{
			string key = "UpdateFullVersionUrl";
			string url = Localizer.B(key);
			// Each substitution is a plain text replace, so a template without that placeholder is
			// opened unchanged.
			url = url.Replace("%bundleId%", State.GetState<AppConfigLoader>().Package.ProductIdentifier);
			url = url.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), GameLog.b()));
			GameLog.Log(LogCat.WEB, "opening " + key + " " + url, null);
			Application.OpenURL(url);
		}

		private void OnCancelClicked(Button button)
		{
			this.j();
		}

		private void OnStoreClicked(Button button)
		{
			this.OpenStore();
		}
	}
}
