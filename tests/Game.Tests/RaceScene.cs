using System;
using System.Collections.Generic;
using System.IO;
using App.Menu;
using App.Menus;
using App.Services;
using App.Skiing;
using Audio;
using Client;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;

namespace Game.Tests
{
	// A training race run headless through RaceManager, as the replay validator runs one: the track's data files, the
	// edition's checkpoints, a skier spawned from a RaceData whose key stream holds the input. The scene objects the
	// race code looks up (the track root and its camera, the crash map, the low collision mesh, the skier prefabs) are
	// made here, as the scenes would hold them. Lock: the race code reaches them by name, one race at a time.
	public static class RaceScene
	{
		public static readonly object Lock = new object();

		// a new user's profile in a folder of its own, with the config and the edition loaded
		public static XmlProfile Player()
		{
			// The config is loaded before the edition is selected.
			ConfigApp.Load();
			// Each call gets its own random folder, so profiles never share files between tests.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "GameTests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(Application.persistentDataPath);
			State.GetState<EditionState>().SelectEdition("SC13");
			ProfileManager profiles = State.GetState<ProfileManager>();
			profiles.SetConfig(new XmlProfiles { ProfilList = new List<XmlProfile> { new XmlProfile("DefaultUser", string.Empty) } });
			return profiles.GetConfig();
		}

		// the race calendar as decoded, which only the real server's key can sign: a test supplies its own (null takes it
		// back)
		public static void Calendar(params XmlTrackActivatorEntry[] tracks)
		{
			// Reflection on the private field "mXml"; renaming that field breaks every test that
			// supplies a calendar.
			typeof(XmlTrackActivatorContainer).GetField("mXml", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(State.GetState<UserConfigState>().GetConfig().TrackActivation, tracks == null ? null : new XmlTrackActivator { Tracks = tracks });
		}

		// a new user's race on Kiz (a training race unless told) opened under the app host, run frame by frame (step)
		// until its start menu shows
		public static App.Skiing.RaceState OpenStartMenu(Action step, RaceType type = RaceType.TRAINING)
		{
			Player();
			UserConfigState store = State.GetState<UserConfigState>();
			store.SetConfig(null);
			ControlNode.GetNode().AddChild(store);
			// The race type is stored as its int value.
			store.GetConfig().RaceType = (int)type;
			BuildScene();
			BuildHud();
			// The app host is made once; later races reuse it.
			if (AppHost.Get() == null) {
				new GameObject("Game").AddComponent<AppHost>().OnEnable();
			}
			App.Skiing.RaceState race = State.GetState<App.Skiing.RaceState>();
			AppHost.Get().AddChild(race);
			RaceStartMenu menu = State.GetState<RaceStartMenu>();
			// At most 100 steps. If the layout never appears, the race is returned anyway and the
			// caller's checks fail.
			for (int i = 0; i < 100 && menu.GetLayout() == null; i++) {
				step();
			}
			return race;
		}
		private static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child;
		}

		public static void BuildScene()
		{
			// These objects are found by name, so they are built once and kept for every later
			// race.
			if (GameObject.Find("Track") != null) {
				return;
			}
			GameObject track = new GameObject("Track");
			GameObject camera = Child(track, "Camera");
			camera.AddComponent<SmoothFollowGame>();
			camera.AddComponent<SmoothLookAtGame>();
			camera.AddComponent<Camera>();

			// the crash map: white (no crash) over the whole track
			GameObject map = new GameObject("posMap0");
			// Inactive while the mesh and bitmap are set: a component added to an inactive object
			// does not wake until it is switched on.
			map.SetActive(false);
			// Two vertices set the map's extent: -5000 to 5000 in x and z.
			map.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-5000f, 0f, -5000f), new Vector3(5000f, 0f, 5000f) } };
			Texture2D white = new Texture2D(4, 4);
			// 16 white pixels fill the 4 × 4 texture.
			white.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white });
			map.AddComponent<FeatureMap>().Bitmap = white;
			map.SetActive(true);
			// Found by the name "trackColl_low".
			new GameObject("trackColl_low").AddComponent<MeshCollider>();

			GameObject skierBase = new GameObject("SkierModel_Base");
			SkierBaseSetup baseSetup = skierBase.AddComponent<SkierBaseSetup>();
			baseSetup.CamTarget = Child(skierBase, "CamTarget").transform;
			baseSetup.SkierMountPoint = Child(skierBase, "SkierMountPoint").transform;
			baseSetup.SoundSki = Child(skierBase, "SoundSki").transform;
			baseSetup.SoundLanding = Child(skierBase, "SoundLanding").transform;
			baseSetup.SoundCrashing = Child(skierBase, "SoundCrashing").transform;
			baseSetup.SoundFlagHit = Child(skierBase, "SoundFlagHit").transform;
			foreach (Transform sound in new[] { baseSetup.SoundSki, baseSetup.SoundLanding, baseSetup.SoundCrashing, baseSetup.SoundFlagHit }) {
				sound.gameObject.AddComponent<AudioSource>();
				sound.gameObject.AddComponent<ScriptSoundGroup>();
			}

			// the skier model the race and the avatar screen clone: the meshes with their levels of detail, the materials
			// (opaque, transparent, legacy, customizer) and the dress customizer with its dresses; the animated "Skier".
			// Inactive while its parts are set: the material switcher's Awake reads its materials.
			GameObject skier = new GameObject("SkierModel");
			skier.SetActive(false);
			SkierSetup setup = skier.AddComponent<SkierSetup>();
			setup.MeshesRoot = Child(skier, "MeshesRoot").transform;
			LevelOfDetail lod = setup.MeshesRoot.gameObject.AddComponent<LevelOfDetail>();
			// Three distances, one for each of the three LOD renderers below.
			lod.Distances = new List<float> { 20f, 60f, 200f };
			for (int i = 0; i < 3; i++) {
				lod.Lods.Add(Child(setup.MeshesRoot.gameObject, "Body_LOD" + i).AddComponent<MeshRenderer>());
			}
			// Four materials, in the order opaque, transparent, legacy, customizer.
			setup.MeshesRoot.gameObject.AddComponent<MaterialSwitcher>().Materials = new[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
			setup.MeshesRoot.gameObject.AddComponent<DressCustomizer>().ColorblendTextures = new List<Texture2D> { new Texture2D(8, 8), new Texture2D(8, 8), new Texture2D(8, 8), new Texture2D(8, 8), new Texture2D(8, 8), new Texture2D(8, 8) };
			setup.SkierRig = Child(skier, "SkierRig").transform;
			setup.SkierAnimationRoot = Child(skier, "Skier").transform;
			setup.SkierAnimationRoot.gameObject.AddComponent<Animation>();
			setup.LeftFoot = Child(skier, "LeftFoot").transform;
			setup.RightFoot = Child(skier, "RightFoot").transform;
			setup.CamTargetRoot = Child(skier, "CamTargetRoot").transform;
			setup.ShadowBlobMaterialSwitcher = Child(skier, "ShadowBlob");
			setup.ShadowBlobMaterial = new Material((Shader)null);
			setup.SkierSnowParticles = new ParticleEmitter[0];
			setup.RenderersToDisableForFirstPersonMode = new Renderer[0];
			skier.SetActive(true);
		}

		// the race HUD's objects and the touch and replay controls' images (under Input, beside Hud: hiding the HUD
		// switches off what lies under Hud, and the controls find Input while it is hidden), in the HUD scene's root
		// that a closed race destroys
		public static void BuildHud()
		{
			// Built once, like the track scene.
			if (GameObject.Find("Hud") != null) {
				return;
			}
			GameObject scene = new GameObject("HudScene");
			GameObject hud = Child(scene, "Hud");
			GameObject input = Child(scene, "Input");
			// Names starting with "Hud" and ButtonCamera go under Hud; all the others go under
			// Input.
			foreach (string name in new[] { "HudSpeed", "HudPlayer", "HudGhost", "HudOnlineTime", "HudReplay", "ButtonCamera", "SpeedText", "InputPad", "InputBrake", "InputThrottle", "InputLeft", "InputRight", "Left", "Right", "Brake", "Throttle", "InputPadBackground", "InputPadThumb", "Replay", "ButtonSlower", "ButtonFaster", "ReplaySpeed", "Slower", "Faster", "Speed" }) {
				// the touch and replay controls lie under Input, which switches them on and off together
				GameObject part = Child(name.StartsWith("Hud") || name == "ButtonCamera" ? hud : input, name);
				part.AddComponent<GUIText>();
				// Each part carries both a GUIText and a GUITexture, so a lookup of either kind
				// finds one.
				part.AddComponent<GUITexture>().texture = new Texture2D(32, 32);
			}
		}

		public static RaceManager Course(string track)
		{
			ConfigApp.Load();
			State.GetState<EditionState>().SelectEdition("SC13");
			// This is App.Menu.RaceState, the validator's state, not the App.Skiing one the game
			// runs.
			App.Menu.RaceState validator = State.GetState<App.Menu.RaceState>();
			validator.TrackName = track;
			validator.Weather = Weather.SUN;
			validator.GameMode = GameMode.DEFAULT;
			BuildScene();
			RaceManager course = new RaceManager(track);
			course.InitializeSystems();
			course.AttachCamera(GameObject.Find("Track"));
			// Reset after the camera is attached, so the course starts from its first checkpoint
			// with the camera in place.
			course.Reset();
			return course;
		}

		public static App.Menu.RaceData NewRace(string track)
		{
			RaceSettings settings = new RaceSettings { Mode = GameMode.DEFAULT, TrackName = track, WeatherKind = Weather.SUN };
			settings.ApplyPreset(RaceSettings.Preset.BALANCED);
			App.Menus.ProfileFields player = new App.Menus.ProfileFields { Nickname = "anna", Edition = "SC13", Location = 1 };
			return new App.Menu.RaceData(App.Menus.RaceData.DataType.DATATYPE_TRAINING, 0, player, new DressData(), settings, GameMode.DEFAULT);
		}

		// a run on Kiz holding the throttle, steering (a value) at the given steps: step, value, step, value…
		public static App.Menu.RaceData Recorded(params float[] steering)
		{
			App.Menu.RaceData race = NewRace("Kiz");
			// Throttle is held at 1 from step 0 to the end.
			race.KeyEvents.AddKey(0, (int)InputController.Controls.THROTTLE, 1f);
			// Values are read in pairs; an odd trailing value is ignored.
			for (int i = 0; i + 1 < steering.Length; i += 2) {
				// The step is truncated to an int.
				race.KeyEvents.AddKey((int)steering[i], (int)InputController.Controls.STEERING_DIGITAL, steering[i + 1]);
			}
			return race;
		}

		// frames of the player's 1/30 s through the app host, the key held down in each
		public static void Frames(int count, KeyCode key = KeyCode.None)
		{
			for (int i = 0; i < count; i++) {
				if (key != KeyCode.None) {
					// The key is set down again each frame, and EndFrame after the update moves
					// the input to the next frame.
					Input.SetKeyDown(key);
				}
				Time.Advance(1f / 30f);
				AppHost.Get().Update();
				Input.EndFrame();
			}
			Input.SetKeyUp(key);
			Input.EndFrame();
		}

		// runs the race until the player's skier finishes or the time is up, frames of the player's 1/30 s; the skier's
		// race events are collected, each step is shown to the observer
		public static SkierController Run(RaceManager course, App.Menu.RaceData race, float seconds, List<NullPhysics> events, Action<SkierController> step = null)
		{
			// Reset first, so one course can run several races in turn.
			course.Reset();
			course.SpawnSkier(race, false);
			SkierController skier = course.GetSkier();
			course.StartSkiers();
			Time.timeScale = 1f;
			// FinalTime stays at or below 0 until the skier finishes. The cap is seconds × 30
			// frames, so 120 s gives 3600.
			for (int frame = 0; frame < seconds * 30f && race.FinalTime <= 0; frame++) {
				Time.Advance(1f / 30f);
				course.Update();
				// Events are moved out and cleared each frame, so none is collected twice.
				events.AddRange(skier.SkierEvents);
				skier.SkierEvents.Clear();
				if (step != null) {
					step(skier);
				}
			}
			course.StopRace();
			return skier;
		}
	}
}
