/*
 * Adds the edition selector as a child on enable, attaches the native tools plugin manager, and
 * requests the edition's and the tracks' ad bundles. Once the edition selector closes, it fills in
 * the user's language if none is set and then applies the thread culture.
 */
namespace App.Menus
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using UnityEngine;
	using Magic.Gui.Unity;
	using Magic.Game.Common;
	using Magic.Game.Common.User;
	using AppCore;
	using App.Ipc;
	using App.Services;

	public class LocalizationController : LoadCompleteState
	{
		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			if (child is EditionSelectState)
			{
				this.DetectLanguage();
				this.ApplyCulture();
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.AddChild<EditionSelectState>();
			ControlNode.GetNode().AddChild(State.GetState<NativeToolsPluginManager>());
			this.RequestBundle("Ads_" + State.GetState<EditionState>().Edition.Id);
			this.RequestBundle("Ads_Tracks");
		}

		private void ApplyCulture()
		{
			// On mobile devices outside the editor the thread culture is left as it is.
			if (GameLog.GetPlatform() == MagicPlatform.MOBILE && !UnityEngine.Application.isEditor)
			{
				return;
			}
			// Numbers and text use en-GB; only the date format is taken from the edition's
			// culture, and an unknown culture name just logs a warning.
			CultureInfo cultureInfo = new CultureInfo("en-GB");
			CultureInfo cultureInfo2 = null;
			string culture = State.GetState<EditionState>().Edition.Culture;
			if (!string.IsNullOrEmpty(culture))
			{
				try
				{
					cultureInfo2 = new CultureInfo(culture);
				}
				catch (Exception)
				{
					GameLog.LogWarning("Error: could not set culture info: " + culture, null);
				}
			}
			if (cultureInfo2 != null)
			{
				cultureInfo.DateTimeFormat = cultureInfo2.DateTimeFormat;
			}
			Thread.CurrentThread.CurrentUICulture = cultureInfo;
			Thread.CurrentThread.CurrentCulture = cultureInfo;
		}

		private void DetectLanguage()
		{
			XmlUserConfig xmlUserConfig = State.GetState<UserConfigState>().GetConfig();
			// A language already stored in the user config is kept.
			if (!string.IsNullOrEmpty(xmlUserConfig.Language))
			{
				return;
			}
			string systemCulture = LocalizationInfo.GetSystemLanguage();
			string[] languages = State.GetState<EditionState>().Edition.Languages;
			if (languages.Length == 0)
			{
				GameLog.LogWarning("UserConfigManager: no languages defined for edition " + State.GetState<EditionState>().Edition, null);
				return;
			}
			SystemLanguage systemLanguage = UnityEngine.Application.systemLanguage;
			string text;
			if (LocalizationInfo.GetLanguageCodes().TryGetValue(systemLanguage, out text))
			{
				xmlUserConfig.Language = text;
			}
			else
			{
				xmlUserConfig.Language = systemCulture;
			}
			// A detected language the edition doesn't offer falls back to its first language; e.g.
			// French detected with languages de and en gives de.
			if (!Enumerable.Any<string>(languages, (string language) => language.Equals(xmlUserConfig.Language)))
			{
				xmlUserConfig.Language = languages[0];
			}
		}
	}
}
