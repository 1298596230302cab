/*
 * Exercises the account side of the menus: the profile manager's list of profiles and its save
 * file, a login that takes appearance and controls from a profile-sync answer, the quick
 * registration form's validation and info button, and an appearance upload whose connection fails.
 * xUnit builds the class once per test, so the constructor's config load, SC13 edition choice and
 * AppHost setup run before every test. Tests that touch profiles first call Profiles, which points
 * Application.persistentDataPath at a new temporary folder and installs a fresh profile list, so
 * each test reads and writes its own Profiles.xml.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AdLoading;
using App.Menu;
using App.Menus;
using App.Services;
using AppCore;
using Audio;
using Client;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// An empty State subclass that serves as the parent in the tree under which the
		/// registration form is opened.
		/// </summary>
		private class Host : State
		{
		}

		/// <summary>
		/// An empty subclass, so the test can get an OnlineProfileSaver through State.GetState and
		/// call its OnChildClosed.
		/// </summary>
		private class Saver : OnlineProfileSaver
		{
		}

		/// <summary>
		/// When no AppHost is found, one is added to a new GameObject and its OnEnable is called
		/// directly.
		/// </summary>
		public AccountTests()
		{
			ConfigApp.Load();
			State.GetState<EditionState>().SelectEdition("SC13");
			if (Audio.AppHost.Get() == null) {
				new GameObject("Game").AddComponent<Audio.AppHost>().OnEnable();
			}
		}

		/// <summary>
		/// Each call creates a new random temporary folder as the data path, so a Profiles.xml
		/// saved by an earlier test is never found. Every nickname gets the password "secret"
		/// passed through GameLog.EncodePassword, and the new list replaces the manager's config.
		/// </summary>
		private static ProfileManager Profiles(params string[] nicknames)
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "menus-tests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(Application.persistentDataPath);
			List<XmlProfile> list = new List<XmlProfile>();
			foreach (string nickname in nicknames) {
				list.Add(new XmlProfile(nickname, GameLog.EncodePassword("secret")));
			}
			ProfileManager profiles = State.GetState<ProfileManager>();
			profiles.SetConfig(new XmlProfiles { ProfilList = list });
			return profiles;
		}

		[Fact]
		public void ProfileManagerSelectsRemovesAndSavesProfiles()
		{
			ProfileManager profiles = Profiles("DefaultUser");
			// This is the config's own list, so the later assertions on it see what SelectProfile
			// does to it.
			List<XmlProfile> list = ((ConfigStore<XmlProfiles>)profiles).GetConfig().ProfilList;
			// The list starts with only DefaultUser; after anna is selected it holds just
			// ["anna"], so the default entry does not stay beside a real one.
			XmlProfile anna = profiles.SelectProfile("anna", "a1");
			Assert.Equal(new[] { "anna" }, list.ConvertAll(p => p.Player.Nickname));
			profiles.SelectProfile("bert", "b1");
			Assert.Equal("bert", profiles.GetConfig().Player.Nickname);
			// Selecting an existing nickname returns the same profile object and takes the new
			// password (a1 becomes a2).
			Assert.Same(anna, profiles.SelectProfile("anna", "a2"));
			Assert.Equal("a2", profiles.GetConfig().Player.Password);
			// anna is current, so she is removed and bert becomes current; the save that follows
			// must write only bert, and removing bert then leaves the default profile.
			profiles.RemoveCurrentProfile();
			Assert.Equal("bert", profiles.GetConfig().Player.Nickname);
			((ConfigStore<XmlProfiles>)profiles).Save();
			XmlProfiles saved = (XmlProfiles)Magic.Game.Common.Profile.ContentTools.XmlTools.LoadXml(Path.Combine(Application.persistentDataPath, "Profiles.xml"));
			Assert.Equal(new[] { "bert" }, saved.ProfilList.ConvertAll(p => p.Player.Nickname));
			profiles.RemoveCurrentProfile();
			Assert.True(profiles.GetConfig().IsDefaultProfile);
		}

		[Fact]
		public void LoginTakesTheProfilePartsFromTheProfileSyncAnswer()
		{
			ProfileManager profiles = Profiles("anna");
			XmlDictionary appearance = new XmlDictionary();
			appearance["Dress"] = "3";
			XmlDictionary controls = new XmlDictionary();
			controls["Tilt"] = "1";
			NetworkTransferState session = State.GetState<NetworkTransferState>();
			ProfileSyncCommand sync = new ProfileSyncCommand();
			// The answer the server would give: each dictionary is serialised with ToString under
			// its property.
			sync.Properties = new Dictionary<Property, string> { { Property.APPEARANCE, appearance.ToString() }, { Property.CONTROLS, controls.ToString() } };
			session.AddCommand(sync);
			// Closing the transfer state under the login state is what hands the sync answer on;
			// afterwards both parts must be in the profile, marked as saved online, and
			// Profiles.xml must have been written.
			State.GetState<LoginState>().OnChildClosed(session);
			XmlProfile profile = profiles.GetConfig();
			Assert.Equal("3", profile.Settings["Dress"]);
			Assert.Equal("1", profile.Controls["Tilt"]);
			Assert.True(profile.Settings.OnlineSaved);
			Assert.True(profile.Controls.OnlineSaved);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Profiles.xml")));
		}

		/// <summary>
		/// Cases: all fields valid, an empty nickname, a confirmation that differs from the
		/// password, and an email with no dot after the @; only the first must enable Next.
		/// </summary>
		[Theory]
		[InlineData("anna", "secret", "secret", "anna@example.com", true)]
		[InlineData("", "secret", "secret", "anna@example.com", false)]
		[InlineData("anna", "secret", "secrets", "anna@example.com", false)]
		[InlineData("anna", "secret", "secret", "anna@example", false)]
		public void RegistrationFormIsSentOnlyWhenValid(string nickname, string password, string confirm, string email, bool valid)
		{
			Host host = State.GetState<Host>();
			ControlNode.GetNode().AddChild(host);
			RegisterQuickState register = State.GetState<RegisterQuickState>();
			register.IsEditing = true;
			host.AddChild(register);
			register.TextInputNickname.A(nickname);
			register.TextInputPassword.A(password);
			register.TextInputConfirm.A(confirm);
			register.TextInputEmail.A(email);
			register.C();
			// The Next button's Enabled state must equal the expected validity once the four
			// fields are filled.
			Assert.Equal(valid, ((Control)register.ButtonNext).Enabled());
			register.Close();
		}

		// the first info text of the form left empty: its box is hidden, the second box's button answers for the second
		[Fact]
		public void RegistrationInfoButtonWorksBehindAnEmptyInfoText()
		{
			// The lookup comes before the private texts dictionary is fetched by reflection and
			// the first info text is overwritten with an empty string; Localizer.Reload in the
			// finally block restores the texts for the other tests.
			Localizer.GetOrDefault("RegistrationInfoText1", null);
			Dictionary<string, string> texts = (Dictionary<string, string>)typeof(Localizer).GetField("texts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			texts["RegistrationInfoText1"] = string.Empty;
			Host host = State.GetState<Host>();
			ControlNode.GetNode().AddChild(host);
			RegisterQuickState register = State.GetState<RegisterQuickState>();
			register.IsEditing = true;
			try {
				host.AddChild(register);
				Canvas info = register.GetLayout().GetControlById<Canvas>("CanvasInfo2");
				Button button = info.GetControlById<Button>("ButtonInfo");
				// The Info button of the second info box is clicked directly through its Clicked
				// handler.
				button.Clicked(button);
				Assert.False(info.GetControlById<Image>("ImageAccepted").aAZ);
			} finally {
				register.Close();
				Localizer.Reload();
			}
		}

		// an upload of the appearance whose connection failed leaves it to be uploaded at the next menu action
		[Fact]
		public void AFailedUploadKeepsTheAppearanceToUpload()
		{
			XmlProfile profile = Profiles("anna").GetConfig();
			// The appearance is marked as not yet saved online before the upload command for it is
			// queued.
			profile.Settings.OnlineSaved = false;
			NetworkTransferState session = State.GetState<NetworkTransferState>();
			session.AddCommand(new ProfileDataCommand(Property.APPEARANCE, profile.Settings.ToString()));
			session.HandlesConnectionEvents = true;
			bool handled = false;
			try {
				// With HandlesConnectionEvents set, the connection error is delivered straight to
				// the transfer state before the saver is told that it closed.
				session.OnEvent(new ConnectionErrorEvent(), ref handled);
				State.GetState<Saver>().OnChildClosed(session);
				Assert.False(profile.Settings.OnlineSaved);
			} finally {
				// as the transfer's next opening does
				typeof(NetworkTransferState).GetField("isConnecting", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(session, false);
			}
		}
	}
}
