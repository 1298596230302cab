using System.IO;
using App.Menu;
using App.Menus;
using App.Services;
using Audio;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The avatar screen (the state the main menu's Avatar button opens), with its scene node OptionsAvatar made here and
	// the skier model of RaceScene: the stored appearance on the model, a dress tapped in the chooser, Ok and Cancel,
	// the choice kept in the profile's file and shown again at the next opening.
	public class AvatarTests
	{
		/// <summary>
		/// The avatar state is added only once its scene node exists under the name OptionsAvatar,
		/// with the camera and SkierPosition as its children. Five frames then pass before the
		/// model is looked up.
		/// </summary>
		private static AvatarCustomizationState Open()
		{
			GameObject root = new GameObject("OptionsAvatar");
			new GameObject("OptionsAvatarCamera").AddComponent<Camera>().transform.parent = root.transform;
			new GameObject("SkierPosition").transform.parent = root.transform;
			AvatarCustomizationState avatar = AppHost.Get().AddChild<AvatarCustomizationState>();
			RaceScene.Frames(5);
			return avatar;
		}

		private static DressCustomizer Model()
		{
			// This is the model the avatar state puts in the scene. If that object is absent, Find
			// returns null and the lookup throws.
			return GameObject.Find("OptionsAvatarSkierModel").GetComponentInChildren<DressCustomizer>();
		}

		private static void Tap(Control control)
		{
			Rect rect = control.GetRect();
			// GUI rects count y from the top and the mouse counts from the bottom, so y is
			// flipped. With Screen.height 480 and a rect at y 100 with height 40, the point is at
			// 480 - 100 - 20 = 360. The press and the release each get a frame of their own.
			Vector3 point = new Vector3(rect.x + rect.width / 2f, Screen.height - rect.y - rect.height / 2f, 0f);
			Input.SetMouse(point, true);
			RaceScene.Frames(1);
			Input.SetMouse(point, false);
			RaceScene.Frames(1);
		}

		[Fact]
		public void TheModelShowsTheStoredDressAndTheChooserKeepsOrUndoesATappedOne()
		{
			// The tests under this lock share one scene and one profile, so they run one at a
			// time.
			lock (RaceScene.Lock) {
				if (AppHost.Get() == null) {
					new GameObject("Game").AddComponent<AppHost>().OnEnable();
				}
				XmlProfile player = RaceScene.Player();
				// The stored appearance is set before the scene is built, so the model must take
				// it from the profile.
				player.Settings["Dress"] = "2";
				player.Settings["DressColor1"] = XmlProfile.ColorToString(new Color(0.1f, 0.2f, 0.3f));
				RaceScene.BuildScene();
				ControlNode.GetNode().AddChild(State.GetState<AssetReplacementManager>());
				AvatarCustomizationState avatar = Open();
				// The main menu bar stays hidden while the avatar screen is open.
				Assert.False(avatar.CanvasMenuBar.Active);
				Assert.Equal(2, Model().ColorblendTexture);
				Assert.Equal(player.Settings["DressColor1"], XmlProfile.ColorToString(Model().Color0));
				// DressColor2 is not stored: its swatch shows the colour the model is given
				Assert.Equal(XmlProfile.ColorToString(Model().Color1), XmlProfile.ColorToString(avatar.ImageColor2.Color));

				avatar.ButtonDress.Clicked(avatar.ButtonDress);
				Tap(avatar.CanvasDressChooser.GetControlById<Image>("ImageDress4"));
				Assert.Equal(4, Model().ColorblendTexture);
				// A tapped dress reaches the settings at once, before Ok is pressed.
				Assert.Equal("4", player.Settings["Dress"]);
				avatar.ButtonOkay.Clicked(avatar.ButtonOkay);
				avatar.ButtonDress.Clicked(avatar.ButtonDress);
				Tap(avatar.CanvasDressChooser.GetControlById<Image>("ImageDress5"));
				avatar.ButtonCancel.Clicked(avatar.ButtonCancel);
				// Cancel after tapping dress 5 puts back the dress last confirmed with Ok.
				Assert.Equal(4, Model().ColorblendTexture);
				avatar.Close();
				// Closing writes the profile file, and the kept dress shows there as Dress:4.
				Assert.Contains("Dress:4", File.ReadAllText(Path.Combine(Application.persistentDataPath, "Profiles.xml")));

				avatar = Open();
				Assert.Equal(4, Model().ColorblendTexture);
				avatar.Close();
			}
		}

		// an edition with more locations than the flag chooser has flags: a tap on a flag chooses its location
		[Fact]
		public void TheFlagChooserOfAnEditionWithMoreLocationsThanFlagsTakesATappedFlag()
		{
			lock (RaceScene.Lock) {
				if (AppHost.Get() == null) {
					new GameObject("Game").AddComponent<AppHost>().OnEnable();
				}
				XmlProfile player = RaceScene.Player();
				RaceScene.BuildScene();
				ControlNode.GetNode().AddChild(State.GetState<AssetReplacementManager>());
				XmlAppEdition edition = State.GetState<EditionState>().Edition;
				XmlAppLocation[] shipped = edition.Locations;
				// Nine locations, all with the same flag, stand in for the edition's own. The
				// finally block restores them because the edition is shared state.
				edition.Locations = new XmlAppLocation[9];
				for (int i = 0; i < edition.Locations.Length; i++) {
					edition.Locations[i] = new XmlAppLocation { Id = i + 1, Flag = "AT" };
				}
				try {
					AvatarCustomizationState avatar = Open();
					avatar.ButtonFlag.Clicked(avatar.ButtonFlag);
					// Ids run from i + 1, so ImageFlag1, the second flag, is the location with Id
					// 2.
					Tap(avatar.CanvasFlagChooser.GetControlById<Image>("ImageFlag1"));
					Assert.Equal(2, player.Player.Location);
					avatar.Close();
				} finally {
					edition.Locations = shipped;
				}
			}
		}
	}
}
