/*
 * Runs the game menu mode together with a 3D skier preview. Enabling adds the main menu, or the
 * previously active child, plus the Menu and Skier scene nodes. The late-enable step then
 * instantiates the skier model, collects the dress customizers and the ads camera, and applies the
 * saved dress. SetControlEnabled shows or hides the preview by deactivating or restoring the
 * skier's objects, and dress colors and the dress id are read from and written to the profile
 * settings. Disabling drops the cached references and destroys the Menu object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdLoading;
using App.Menu;
using App.Services;
using AppCore;
using Client;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class ModeGameMenu : ModeMenu
{
	public string MessageOfTheDay = string.Empty;

	public GameObject SkierModelInstance;

	/// <summary>
	/// Objects switched off by SetControlEnabled(false), kept so they can be reactivated; cleared
	/// on disable.
	/// </summary>
	private LinkedList<GameObject> mDeactivatedObjects = new LinkedList<GameObject>();

	/// <summary>
	/// -1 means the edition defines no default dress, which lets LoadDressCustomization fall back
	/// to a random one.
	/// </summary>
	private int mDefaultDressId = -1;

	private System.Random mRandom = new System.Random();

	private Camera mCameraAds;

	private DressCustomizer[] mCustomizerNodes;

	private bool mShowSkier;

	/// <summary>
	/// The getter returns false when no ads camera was found, and the setter then does nothing.
	/// </summary>
	public bool EnabledCameraAds
	{
		get
		{
			return this.mCameraAds != null && this.mCameraAds.enabled;
		}
		set
		{
			if (this.mCameraAds != null)
			{
				this.mCameraAds.enabled = value;
			}
		}
	}

	public bool IsSkierVisible
	{
		get
		{
			return this.mShowSkier;
		}
	}

	public override void EnterMenu()
	{
		State.GetState<LoadingState>().ResourcesReady = true;
		base.EnterMenu();
	}

	public override void OnDisable2()
	{
		this.mDeactivatedObjects.Clear();
		this.SkierModelInstance = null;
		this.mCustomizerNodes = null;
		this.mCameraAds = null;
		UnityEngine.Object.Destroy(GameObject.Find("Menu"));
		base.OnDisable2();
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().Edition;
		if (xmlGameEdition.DressConfiguration != null)
		{
			this.mDefaultDressId = xmlGameEdition.DressConfiguration.DefaultDressId;
		}
		// Reuses the child that was active before, so returning to this mode keeps its submenu;
		// the main menu is added only when ActiveChild is null.
		this.AddChild(this.ActiveChild ?? State.GetState<MainMenuState>());
		base.AddLooseNode("Menu", false);
		GameObject gameObject = GameObject.Find("SkierScene");
		// The Skier node is added only when no SkierScene object exists yet; OnLateEnable keeps
		// that object alive across scene loads with DontDestroyOnLoad.
		if (!gameObject)
		{
			base.AddLooseNode("Skier", true);
		}
	}

	public override void OnEvent(object message, ref bool injectToLowerLevel)
	{
		base.OnEvent(message, ref injectToLowerLevel);
		if (message is ProfileManager.ProfileChange)
		{
			var profileChange = (ProfileManager.ProfileChange)message;
			// New profiles are skipped; switching to an existing profile reapplies its stored
			// dress.
			if (!profileChange.IsNewProfile)
			{
				this.LoadDressCustomization();
			}
		}
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		this.ShowMenuScene();
		GameObject gameObject = GameObject.Find("SkierScene");
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		this.CreateSkierModel();
		GameObject menuObject = GameObject.Find("Menu");
		this.mCustomizerNodes = menuObject.GetComponentsInChildren<DressCustomizer>();
		GameObject cameraAdsObject = GameObject.Find("CameraAds");
		if (cameraAdsObject != null)
		{
			this.mCameraAds = cameraAdsObject.GetComponent<Camera>();
		}
		this.LoadDressCustomization();
		// Reapplies the current visibility so the recreated model's objects and animation match
		// mShowSkier.
		this.SetControlEnabled(this.mShowSkier);
	}

	protected override void OnSceneNodeAdded(string name)
	{
		base.OnSceneNodeAdded(name);
		this.ShowMenuScene();
	}

	public override void SetHelpEnabled(bool enabled)
	{
		if (GameLog.GetPlatform() != MagicPlatform.MOBILE)
		{
			base.SetHelpEnabled(enabled);
		}
	}

	public void SetControlEnabled(bool visible)
	{
		this.mShowSkier = visible;
		GameObject gameObject = GameObject.Find("Menu");
		if (gameObject == null)
		{
			return;
		}
		Transform transform = gameObject.transform.Find("SkierPlane");
		if (transform != null)
		{
			GameObject planeObject = transform.gameObject;
			MeshRenderer component = planeObject.GetComponent<MeshRenderer>();
			component.enabled = visible;
		}
		// Hiding deactivates the Skier object and all its descendants
		// (GetComponentsInChildren<Transform> includes the root) and stacks them. Showing
		// reactivates them in reverse order, skipping destroyed ones, and then replays finish_win.
		if (!visible)
		{
			Transform skierTransform = gameObject.transform.Find("SkierPosition/MenuSkierModel/Skier");
			if (skierTransform != null)
			{
				GameObject skierObject = skierTransform.gameObject;
				Transform[] componentsInChildren = skierObject.GetComponentsInChildren<Transform>();
				foreach (Transform child in componentsInChildren)
				{
					this.mDeactivatedObjects.AddLast(child.gameObject);
					child.gameObject.active = false;
				}
			}
		}
		else
		{
			while (this.mDeactivatedObjects.Count > 0)
			{
				if (this.mDeactivatedObjects.Last.Value != null)
				{
					this.mDeactivatedObjects.Last.Value.active = true;
				}
				this.mDeactivatedObjects.RemoveLast();
			}
			if (this.SkierModelInstance != null)
			{
				Animation[] animations = this.SkierModelInstance.GetComponentsInChildren<Animation>();
				Animation animation = animations.Where((Animation candidate) => candidate.gameObject.name == "Skier").FirstOrDefault<Animation>();
				if (animation != null)
				{
					animation.Play("finish_win");
				}
			}
		}
	}

	public void ApplyDressCustomization(Color color0, Color color1, int dressId)
	{
		if (this.mCustomizerNodes != null)
		{
			XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
			this.SaveColorSetting("DressColor1", color0);
			this.SaveColorSetting("DressColor2", color1);
			string text;
			// The dress id is written, and the settings are flagged as not yet saved online, only
			// when the stored value differs.
			if (!xmlProfile.Settings.TryGetValue("Dress", out text) || text != dressId.ToString())
			{
				xmlProfile.Settings["Dress"] = dressId.ToString();
				xmlProfile.Settings.OnlineSaved = new bool?(false);
			}
			DressCustomizer[] array = this.mCustomizerNodes;
			foreach (DressCustomizer dressCustomizer in array)
			{
				dressCustomizer.Color0 = color0;
				dressCustomizer.Color1 = color1;
				dressCustomizer.ColorblendTexture = dressId;
			}
		}
	}

	public void LoadDressCustomization()
	{
		Color color0 = this.LoadColorSetting("DressColor1");
		Color color1 = this.LoadColorSetting("DressColor2");
		XmlDictionary settings = State.GetState<ProfileManager>().GetConfig().Settings;
		int dressId = 0;
		string text;
		// A stored but unparsable dress id leaves dressId at 0. With no stored value, the edition
		// default is used if set, otherwise a random index.
		if (settings.TryGetValue("Dress", out text))
		{
			try
			{
				dressId = int.Parse(text);
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
		}
		else if (this.mDefaultDressId >= 0)
		{
			dressId = this.mDefaultDressId;
		}
		else
		{
			// Gives a random index from 0 to Count-1 and needs at least one customizer node. With
			// 5 textures, NextDouble 0.6 gives round(2.4) = 2; rounding makes the two end indices
			// half as likely as the inner ones.
			dressId = (int)Mathf.Round((float)this.mRandom.NextDouble() * (float)(this.mCustomizerNodes[0].ColorblendTextures.Count - 1));
		}
		this.ApplyDressCustomization(color0, color1, dressId);
	}

	private void CreateSkierModel()
	{
		string text = "SkierModel";
		string text2 = "MenuSkier";
		GameObject gameObject = GameObject.Find(text);
		if (gameObject == null)
		{
			GameLog.LogWarning("Could not find skier model", null);
			return;
		}
		// Clones the scene's SkierModel object, names it MenuSkierModel, and places it under
		// SkierPosition with zero local offset and rotation; SetControlEnabled finds the skier
		// through this path.
		this.SkierModelInstance = (UnityEngine.Object.Instantiate(gameObject) as GameObject);
		if (this.SkierModelInstance == null)
		{
			GameLog.LogWarning("Could not instantiate skier '" + text + "'", null);
			return;
		}
		GameObject positionObject = GameObject.Find("SkierPosition");
		this.SkierModelInstance.name = text2 + "Model";
		this.SkierModelInstance.transform.parent = positionObject.transform;
		this.SkierModelInstance.transform.localPosition = Vector3.zero;
		this.SkierModelInstance.transform.localRotation = Quaternion.identity;
		GameObject skierObject = this.SkierModelInstance.transform.FindChild("Skier").gameObject;
		skierObject.animation["finish_win"].enabled = true;
		skierObject.animation["finish_win"].weight = 1f;
		skierObject.animation.Play("finish_win");
		MaterialSwitcher[] componentsInChildren = this.SkierModelInstance.GetComponentsInChildren<MaterialSwitcher>();
		if (componentsInChildren != null)
		{
			MaterialSwitcher[] array = componentsInChildren;
			foreach (MaterialSwitcher materialSwitcher in array)
			{
				XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().Edition;
				// Switches to the customizer material only when the edition enables dress
				// customization and the switcher has more than three materials.
				if (xmlGameEdition.DressCustomization && materialSwitcher.Materials.Length > 3)
				{
					materialSwitcher.ApplyMaterial(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
				}
			}
		}
	}

	private Color LoadColorSetting(string key)
	{
		XmlDictionary settings = State.GetState<ProfileManager>().GetConfig().Settings;
		Color white = Color.white;
		string text;
		// A stored but unparsable color stays white; a missing key gets a random hue and
		// saturation at full value.
		if (settings.TryGetValue(key, out text))
		{
			try
			{
				white = XmlProfile.ColorFromString(text);
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
		}
		else
		{
			float hue = (float)this.mRandom.NextDouble();
			float saturation = (float)this.mRandom.NextDouble();
			HsvColor fb = new HsvColor(hue, saturation, 1f);
			white = fb.GetColor();
		}
		return white;
	}

	private void ShowMenuScene()
	{
		// Disables the skier scene's audio listener and enables the menu's, and runs again
		// whenever a scene node is added.
		GameLog.SetAudioListenerEnabled("SkierScene", false);
		GameLog.SetAudioListenerEnabled("Menu", true);
	}

	private void SaveColorSetting(string key, Color color)
	{
		XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
		string text = XmlProfile.ColorToString(color);
		string text2;
		// Writes only when the serialized color differs from the stored one, so an unchanged color
		// does not mark the settings as unsaved.
		if (!xmlProfile.Settings.TryGetValue(key, out text2) || text2 != text)
		{
			xmlProfile.Settings[key] = text;
			xmlProfile.Settings.OnlineSaved = new bool?(false);
		}
	}
}
