using System.Globalization;
using System.IO;
using System.Threading;
using App.Menus;
using App.Services;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class UserConfigTests
	{
		private static UserConfigState StartStore()
		{
			ConfigApp.Load();
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "UserConfigTests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(Application.persistentDataPath);
			State.GetState<EditionState>().C("SC13");
			UserConfigState store = State.GetState<UserConfigState>();
			store.SetConfig(null);
			ControlNode.f().AddChild(store);
			return store;
		}

		[Fact]
		public void OptionsAreSavedAndReadBackThroughUserConfigState()
		{
			UserConfigState store = StartStore();
			XmlGameUserConfig config = (XmlGameUserConfig)store.GetConfig();
			config.Language = "de";
			config.Vibration = false;
			config.SoundVolumes.Find(pair => pair.Id == "MUSIC").Value = 0f;
			store.Save();

			// the next start: a new store reads the file and merges the defaults in
			ControlNode.f().RemoveChild(store);
			UserConfigState next = new GameObject("UserConfigState").AddComponent<UserConfigState>();
			ControlNode.f().AddChild(next);
			XmlGameUserConfig read = (XmlGameUserConfig)next.GetConfig();

			Assert.NotSame(config, read);
			Assert.Equal("de", read.Language);
			Assert.False(read.Vibration);
			Assert.Equal(0f, read.SoundVolumes.Find(pair => pair.Id == "MUSIC").Value);
			Assert.Equal(1f, read.SoundVolumes.Find(pair => pair.Id == "AMBIENCE").Value);
			ControlNode.f().RemoveChild(next);
		}

		[Fact]
		public void TheDetectedLanguageIsOneOfTheEditionsLanguages()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
			SystemLanguage systemLanguage = Application.systemLanguage;
			UserConfigState store = StartStore();
			try {
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
				Application.systemLanguage = SystemLanguage.French;
				State.GetState<LocalizationController>().OnChildClosed(State.GetState<EditionSelectState>());

				Assert.Contains(store.GetConfig().Language, State.GetState<EditionState>().VX.Languages);
			} finally {
				Application.systemLanguage = systemLanguage;
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = uiCulture;
				ControlNode.f().RemoveChild(store);
			}
		}
	}
}
