/*
 * Tests the user configuration store and the options screen. StartStore loads the app config,
 * points the persistent data path at a new temporary folder, selects the SC13 edition and attaches
 * the UserConfigState with its config reset. OpenOptions makes sure an AppHost exists and opens
 * the options screen under it. The tests click option buttons and check the config, the music
 * volume and the labels, read the saved file back through a new store, cycle the language button,
 * and check a French system language.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using App.Menu;
using App.Menus;
using App.Services;
using Audio;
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
			// A fresh random folder per call keeps a file saved by an earlier test from being read
			// back.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "UserConfigTests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(Application.persistentDataPath);
			State.GetState<EditionState>().SelectEdition("SC13");
			UserConfigState store = State.GetState<UserConfigState>();
			// The store is the shared instance from GetState, so a config it held from an earlier
			// test is cleared before it is attached.
			store.SetConfig(null);
			ControlNode.GetNode().AddChild(store);
			return store;
		}

		// the options screen, its layout read, under the game's root state
		private static GameOptionsState OpenOptions()
		{
			// Only the first call makes a host; later calls reuse it.
			if (AppHost.Get() == null) {
				new GameObject("Game").AddComponent<AppHost>().OnEnable();
			}
			return AppHost.Get().AddChild<GameOptionsState>();
		}

		[Fact]
		public void OptionsAreSavedAndReadBackThroughUserConfigState()
		{
			UserConfigState store = StartStore();
			SoundGroupManager sounds = State.GetState<SoundGroupManager>();
			// The sound manager is detached while the music AudioSource is made and attached again
			// after it, so the source exists when the manager rejoins the tree.
			ControlNode.GetNode().RemoveChild(sounds);
			GameObject speaker = new GameObject("Music");
			AudioSource source = speaker.AddComponent<AudioSource>();
			speaker.AddComponent<ScriptSoundGroup>().SoundGroup = SoundGroupManager.SoundGroup.MUSIC;
			ControlNode.GetNode().AddChild(sounds);
			GameOptionsState options = OpenOptions();
			XmlGameUserConfig config = (XmlGameUserConfig)store.GetConfig();
			// One click each: the language moves on from its first value, vibration turns off and
			// music is turned off, which sets the source's volume to 0.
			options.ButtonLanguage.Clicked(options.ButtonLanguage);
			options.ButtonVibration.Clicked(options.ButtonVibration);
			options.ButtonMusic.Clicked(options.ButtonMusic);
			Assert.Equal(0f, source.volume);
			Assert.Equal(Localizer.B("Off"), options.LabelMusicValue.GetLabel());
			options.Close();

			// the next start: a new store reads the file and merges the defaults in
			ControlNode.GetNode().RemoveChild(store);
			// A new component rather than GetState, so it holds no config yet and must read the
			// saved one; the NotSame check below confirms that.
			UserConfigState next = new GameObject("UserConfigState").AddComponent<UserConfigState>();
			ControlNode.GetNode().AddChild(next);
			XmlGameUserConfig read = (XmlGameUserConfig)next.GetConfig();

			Assert.NotSame(config, read);
			Assert.Equal(config.Language, read.Language);
			Assert.NotEqual("en", read.Language);
			Assert.False(read.Vibration);
			Assert.Equal(0f, read.SoundVolumes.Find(pair => pair.Id == "MUSIC").Value);
			// AMBIENCE was never changed, so its 1 comes from the defaults.
			Assert.Equal(1f, read.SoundVolumes.Find(pair => pair.Id == "AMBIENCE").Value);
			ControlNode.GetNode().RemoveChild(next);
		}

		[Fact]
		public void TheLanguageButtonCyclesThroughTheEditionsLanguagesOnly()
		{
			UserConfigState store = StartStore();
			string[] languages = State.GetState<EditionState>().Edition.Languages;
			string first = store.GetConfig().Language = languages[0];
			GameOptionsState options = OpenOptions();
			// One click per language brings the config back to the first one; each click must give
			// a new label and a value from the edition's list.
			for (int i = 0; i < languages.Length; i++) {
				string label = options.LabelLanguageValue.GetLabel();
				options.ButtonLanguage.Clicked(options.ButtonLanguage);
				Assert.Contains(store.GetConfig().Language, languages);
				Assert.NotEqual(label, options.LabelLanguageValue.GetLabel());
			}
			Assert.Equal(first, store.GetConfig().Language);
			options.Close();
			ControlNode.GetNode().RemoveChild(store);
		}

		[Fact]
		public void TheDetectedLanguageIsOneOfTheEditionsLanguages()
		{
			// The culture and system language are process-wide, so they are saved here and
			// restored in finally for the tests that follow.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
			SystemLanguage systemLanguage = Application.systemLanguage;
			UserConfigState store = StartStore();
			try {
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
				Application.systemLanguage = SystemLanguage.French;
				// Tells LocalizationController the edition selection screen has closed, after
				// which the language it set is checked against the edition's list.
				State.GetState<LocalizationController>().OnChildClosed(State.GetState<EditionSelectState>());

				Assert.Contains(store.GetConfig().Language, State.GetState<EditionState>().Edition.Languages);
			} finally {
				Application.systemLanguage = systemLanguage;
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = uiCulture;
				ControlNode.GetNode().RemoveChild(store);
			}
		}
	}
}
