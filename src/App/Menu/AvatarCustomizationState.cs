/*
 * Runs the avatar customization menu: it brings up a dedicated scene node with its own camera,
 * switches off the scene's cameras and lights that sit on other layers, and spawns a skier copy
 * under that node. The player can then pick two dress colors, a dress texture and a location flag.
 * Every choice is read from and written to the active profile's settings, and ApplyDressSettings,
 * SetDressColor and OptionsDressParameterSet keep the 3D model, the GUI swatches and the profile
 * in step. OnEnable2 queues LoadOptionsScene as a loading stage and OnLateEnable builds the GUI.
 * HandleInput drives whichever chooser is open each frame, and OnDisable2 saves the profile and
 * restores the recorded camera and light states.
 */
using AdLoading;
using App.Menus;
using App.Services;
using App.Skiing;
using AppCore;
using b;
using Client;
using G;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Menu
{
	public class AvatarCustomizationState : State
	{
		/// <summary>
		/// Profile settings keys. The methods below use the same strings as literals, so a change
		/// here must be matched there.
		/// </summary>
		public const string DressSettingKey = "Dress";

		public const string DressColor1SettingKey = "DressColor1";

		public const string DressColor2SettingKey = "DressColor2";

		/// <summary>
		/// A value of -1 means the edition gave no default dress, so OptionsDressParameterGet falls
		/// back to a random dress.
		/// </summary>
		private int defaultDressId = -1;

		private AssetReplacementManager assetReplacement;

		private Camera avatarCamera;

		/// <summary>
		/// Paired by index with cameraStates. Each entry holds the enabled flag a camera had before
		/// LoadOptionsScene switched it off.
		/// </summary>
		private List<Camera> disabledCameras = new List<Camera>();

		private List<bool> cameraStates = new List<bool>();

		/// <summary>
		/// Paired by index with lightStates in the same way as the camera lists, and restored and
		/// cleared by OnDisable2.
		/// </summary>
		private List<Light> disabledLights = new List<Light>();

		private List<bool> lightStates = new List<bool>();

		private DialPicker colorPicker;

		/// <summary>
		/// The last color read from the dial. HandleInput compares against it, so the dress is
		/// recolored and saved only when the dial actually moves.
		/// </summary>
		private Color pickedColor;

		/// <summary>
		/// The chooser opened by ShowCanvas. CloseColorChooser uses it to decide which snapshot to
		/// roll back.
		/// </summary>
		private Canvas openCanvas;

		/// <summary>
		/// Either "DressColor1" or "DressColor2", as set by ShowCanvas from the button that was
		/// clicked.
		/// </summary>
		private string editedColorName;

		/// <summary>
		/// Null until LoadOptionsScene collects them, and the dress methods check for that null.
		/// </summary>
		private DressCustomizer[] dressCustomizers;

		private int dressIndex;

		private List<LocationFlagEntry> flagEntries;

		/// <summary>
		/// Set once per enable by PrepareAvatarModel. HandleInput ignores all chooser input until
		/// this is true.
		/// </summary>
		private bool renderingPrepared;

		/// <summary>
		/// Snapshots taken when a chooser opens, so Cancel can restore the dress, color and
		/// location.
		/// </summary>
		private int savedDressIndex;

		private Color savedColor;

		private int savedLocation;

		private ProfileManager profileManager;

		private System.Random random = new System.Random();

		private GameObject sceneRoot;

		private bool sceneLoaded;

		public Button ButtonCancel;

		public Button ButtonColor1;

		public Button ButtonColor2;

		public Button ButtonDress;

		public Button ButtonFlag;

		public Button ButtonOkay;

		public Canvas CanvasColorChooser;

		public Canvas CanvasColorInput;

		public Canvas CanvasDressChooser;

		public Canvas CanvasFlag;

		public Canvas CanvasFlagChooser;

		public Canvas CanvasMain;

		public Canvas CanvasMenuBar;

		public Image ImageColor1;

		public Image ImageColor2;

		public Image ImageColorPicker;

		public Image ImageColorWheel;

		public Image ImageDress;

		public Image ImageFlag;

		public GameObject SkierInstance;

		public Slider SliderBrightness;

		/// <summary>
		/// Runs only after the scene is loaded, and only once until OnDisable2 clears the flag. It
		/// moves the spawned skier onto the scene root's layer so that the avatar camera renders
		/// it. It then stops level-of-detail switching and turns off the ghost blender and feature
		/// modulator when they are present.
		/// </summary>
		public override void PrepareAvatarModel()
		{
			base.PrepareAvatarModel();
			if (this.sceneLoaded && !this.renderingPrepared)
			{
				this.SetRenderingLayerRecursively(this.SkierInstance, this.sceneRoot.layer);
				LevelOfDetail componentInChildren = this.sceneRoot.GetComponentInChildren<LevelOfDetail>();
				List<Renderer> lods = componentInChildren.Lods;
				componentInChildren.enabled = false;
				// Starting at 1 leaves lods[0] enabled and switches off every other LOD renderer.
				// With three LODs, only lods[0] stays on.
				for (int i = 1; i < lods.Count; i++)
				{
					lods[i].enabled = false;
				}
				GhostAlphaBlender componentInChildren2 = this.sceneRoot.GetComponentInChildren<GhostAlphaBlender>();
				if (componentInChildren2 != null)
				{
					componentInChildren2.enabled = false;
				}
				FeatureMapModulator componentInChildren3 = this.sceneRoot.GetComponentInChildren<FeatureMapModulator>();
				if (componentInChildren3 != null)
				{
					componentInChildren3.enabled = false;
				}
				this.renderingPrepared = true;
			}
		}

		/// <summary>
		/// Saves the profile first, then undoes LoadOptionsScene. It destroys the scene root and
		/// clears sceneLoaded and renderingPrepared, so the next enable loads the scene and
		/// prepares the model again.
		/// </summary>
		public override void OnDisable2()
		{
			((ConfigStore<XmlProfiles>)State.GetState<ProfileManager>()).Save();
			if (this.avatarCamera != null)
			{
				this.avatarCamera.enabled = false;
			}
			// Index i matches cameraStates[i] because LoadOptionsScene appended to both lists
			// together.
			for (int i = 0; i < this.disabledCameras.Count; i++)
			{
				this.disabledCameras[i].enabled = this.cameraStates[i];
			}
			this.disabledCameras.Clear();
			this.cameraStates.Clear();
			for (int j = 0; j < this.disabledLights.Count; j++)
			{
				this.disabledLights[j].enabled = this.lightStates[j];
			}
			this.disabledLights.Clear();
			this.lightStates.Clear();
			if (this.sceneRoot != null)
			{
				UnityEngine.Object.Destroy(this.sceneRoot);
				this.sceneRoot = null;
			}
			this.avatarCamera = null;
			this.sceneLoaded = false;
			this.renderingPrepared = false;
			base.OnDisable2();
		}

		/// <summary>
		/// Caches the managers and takes the edition's default dress when a dress configuration
		/// exists. It then queues LoadOptionsScene under the "InitScene" loading stage, after
		/// adding the "OptionsAvatar" loose node.
		/// </summary>
		public override void OnEnable2()
		{
			base.OnEnable2();
			this.profileManager = State.GetState<ProfileManager>();
			this.assetReplacement = State.GetState<AssetReplacementManager>();
			XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().Edition;
			if (xmlGameEdition.DressConfiguration != null)
			{
				this.defaultDressId = xmlGameEdition.DressConfiguration.DefaultDressId;
			}
			base.AddLooseNode("OptionsAvatar", true);
			this.AddLoadingStage("InitScene", new BoolCallback(this.LoadOptionsScene));
		}

		/// <summary>
		/// Reapplies the dress when switching to an existing profile or when the appearance
		/// property changes. A new-profile change is skipped, and every event is still passed on to
		/// the base.
		/// </summary>
		public override void OnEvent(object pEvent, ref bool pHandled)
		{
			ProfileManager.ProfileChange ep = pEvent as ProfileManager.ProfileChange;
			ProfilePropertyEvent ed = pEvent as ProfilePropertyEvent;
			if (ep != null && !ep.IsNewProfile)
			{
				this.ApplyDressSettings();
			}
			else if (ed != null && ed.Property == Property.APPEARANCE)
			{
				this.ApplyDressSettings();
			}
			base.OnEvent(pEvent, ref pHandled);
		}

		/// <summary>
		/// Builds the GUI from "StateAvatar" and shows only the main canvas. The DialPicker
		/// geometry is recached whenever the root control is deactivated. Both color buttons share
		/// one handler, and so do Okay and Cancel, which are told apart by the button that was
		/// clicked.
		/// </summary>
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			base.InitGui(GuiReader.ReadGui(this, "StateAvatar"));
			this.GetRootControl().OnDeactivated = new Action(this.ResetColorPicker);
			this.GetRootControl().RunUpdates();
			this.colorPicker = new DialPicker(this.ImageColorWheel, this.ImageColorPicker, this.SliderBrightness, this.CanvasColorInput);
			this.CanvasMain.Active = true;
			this.CanvasColorChooser.Active = false;
			this.CanvasFlagChooser.Active = false;
			this.CanvasDressChooser.Active = false;
			this.ButtonColor1.Clicked = (this.ButtonColor2.Clicked = new Action<Button>(this.OnButtonColorClick));
			this.ButtonCancel.Clicked = (this.ButtonOkay.Clicked = new Action<Button>(this.OnButtonOkayClick));
			this.ButtonDress.Clicked = new Action<Button>(this.OnButtonDressClick);
			this.ButtonFlag.Clicked = new Action<Button>(this.OnButtonFlagClick);
			this.OptionsFlagInit();
			this.ApplyDressSettings();
		}

		public override void HandleInput()
		{
			if (this.GetRootControl() != null && this.renderingPrepared)
			{
				if (this.CanvasColorChooser.Active)
				{
					// The dress color updates live while the dial moves. Each change is also
					// saved, which is why Cancel must restore savedColor.
					this.colorPicker.Update();
					Color color = this.colorPicker.Color;
					if (this.pickedColor != color)
					{
						this.pickedColor = color;
						this.SetDressColor(this.editedColorName, this.pickedColor);
					}
				}
				else if (this.CanvasFlagChooser.Active && Input.GetMouseButton(0))
				{
					bool flag = false;
					// Tracks the flag that matches the current location, defaulting to the first
					// entry. If the press hits no flag, this entry is set back to opaque. If no
					// entry matches the location, it stays the first entry and is left at 0.5.
					LocationFlagEntry selectedEntry = this.flagEntries[0];
					foreach (LocationFlagEntry current in this.flagEntries)
					{
						if (current.Location.Id == this.profileManager.GetConfig().Player.Location)
						{
							selectedEntry = current;
						}
						if (current.Image.IsHitTest(Control.MousePosition()))
						{
							flag = true;
							current.Image.Color.a = 1f;
							this.profileManager.GetConfig().Player.Location = current.Location.Id;
							this.profileManager.GetConfig().Player.OnlineSaved = false;
						}
						else
						{
							current.Image.Color.a = 0.5f;
						}
					}
					if (!flag)
					{
						selectedEntry.Image.Color.a = ((selectedEntry.Location.Id != this.profileManager.GetConfig().Player.Location) ? 0.5f : 1f);
					}
				}
				else if (this.CanvasDressChooser.Active && Input.GetMouseButton(0))
				{
					bool flag2 = false;
					// There is one thumbnail, "ImageDress0" upward, for each blend texture of the
					// first customizer. A hit selects and applies that dress immediately.
					for (int i = 0; i < this.dressCustomizers[0].ColorblendTextures.Count; i++)
					{
						Image controlById = this.CanvasDressChooser.GetControlById<Image>("ImageDress" + i);
						if (controlById.IsHitTest(Control.MousePosition()))
						{
							flag2 = true;
							this.dressIndex = i;
							controlById.Color.a = 1f;
							this.OptionsDressParameterSet(this.dressIndex);
						}
						else
						{
							controlById.Color.a = 0.5f;
						}
					}
					// When the press misses every thumbnail, the current dress's thumbnail is kept
					// opaque while the others stay dimmed.
					if (!flag2)
					{
						Image controlById2 = this.CanvasDressChooser.GetControlById<Image>("ImageDress" + this.dressIndex);
						controlById2.Color.a = 1f;
					}
				}
			}
			base.HandleInput();
		}

		/// <summary>
		/// This is the loading-stage callback. It returns false after logging when the root node or
		/// the camera cannot be found. Setting sceneLoaded at the end is what allows
		/// PrepareAvatarModel to proceed.
		/// </summary>
		protected bool LoadOptionsScene()
		{
			this.sceneRoot = GameObject.Find("OptionsAvatar");
			if (this.sceneRoot == null)
			{
				GameLog.Error("Root Scene Node not found.", null);
				return false;
			}
			this.sceneRoot.SetActive(true);
			Transform transform = this.sceneRoot.transform.Find("OptionsAvatarCamera");
			this.avatarCamera = transform.gameObject.GetComponent<Camera>();
			if (this.avatarCamera == null)
			{
				GameLog.Error("OptionsAvatarCamera not found.", null);
				return false;
			}
			object[] array = UnityEngine.Object.FindSceneObjectsOfType(typeof(Camera));
			for (int i = 0; i < array.Length; i++)
			{
				Camera camera = array[i] as Camera;
				// Cameras that share the avatar camera's layer are left as they were. All others
				// are recorded and then switched off.
				if (camera != null && camera.gameObject.layer != this.avatarCamera.gameObject.layer)
				{
					this.disabledCameras.Add(camera);
					this.cameraStates.Add(camera.enabled);
					camera.enabled = false;
				}
			}
			this.avatarCamera.enabled = true;
			object[] array3 = UnityEngine.Object.FindSceneObjectsOfType(typeof(Light));
			for (int j = 0; j < array3.Length; j++)
			{
				Light light = array3[j] as Light;
				if (light != null && light.gameObject.layer != this.avatarCamera.gameObject.layer)
				{
					this.disabledLights.Add(light);
					this.lightStates.Add(light.enabled);
					light.enabled = false;
				}
			}
			this.SpawnSkierModel();
			// Collected after SpawnSkierModel so that customizers on the skier, which is parented
			// under the scene root, are included.
			this.dressCustomizers = this.sceneRoot.GetComponentsInChildren<DressCustomizer>();
			this.ApplyDressSettings();
			this.sceneLoaded = true;
			return true;
		}

		/// <summary>
		/// Does nothing before OnLateEnable has created the picker.
		/// </summary>
		protected void ResetColorPicker()
		{
			if (this.colorPicker != null)
			{
				this.colorPicker.CacheGeometry();
			}
		}

		/// <summary>
		/// Hides the main canvas, shows the chooser and remembers it for CloseColorChooser. Any
		/// canvas other than the main one swaps in this state's menu bar. Each chooser snapshots
		/// its current value so it can be cancelled.
		/// </summary>
		protected void ShowCanvas(Canvas pCanvas, Button pButton)
		{
			this.CanvasMain.Active = false;
			pCanvas.Active = true;
			this.openCanvas = pCanvas;
			if (pCanvas != this.CanvasMain)
			{
				this.ShowMenuBar(true);
			}
			if (pCanvas == this.CanvasColorChooser)
			{
				// ButtonColor1 edits the first color, and any other button edits the second.
				this.editedColorName = ((pButton != this.ButtonColor1) ? "DressColor2" : "DressColor1");
				Color color = this.OptionsDressColorLoad(this.editedColorName);
				this.savedColor = color;
				this.pickedColor = color;
				this.colorPicker.Color = color;
			}
			else if (pCanvas == this.CanvasFlagChooser)
			{
				XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
				this.savedLocation = xmlProfile.Player.Location;
				foreach (LocationFlagEntry current in this.flagEntries)
				{
					current.Image.Color.a = ((current.Location.Id != xmlProfile.Player.Location) ? 0.5f : 1f);
				}
			}
			else if (pCanvas == this.CanvasDressChooser)
			{
				this.savedDressIndex = this.dressIndex;
				for (int i = 0; i < this.dressCustomizers[0].ColorblendTextures.Count; i++)
				{
					Image controlById = this.CanvasDressChooser.GetControlById<Image>("ImageDress" + i);
					controlById.Color.a = ((i != this.dressIndex) ? 0.5f : 1f);
					// Each thumbnail's path goes through asset replacement before it is loaded.
					// The current dress is drawn opaque and the rest at 0.5.
					string path = this.assetReplacement.GetReplacedText("Gui/Textures/Dress" + i + ".png");
					controlById.SetTexture(TextureLoader.Load(this, path) as Texture2D);
				}
			}
		}

		/// <summary>
		/// When the customizers are not yet loaded, nothing is saved or applied. "DressColor1" sets
		/// Color0 on every customizer, and any other name sets Color1.
		/// </summary>
		public void SetDressColor(string pColorName, Color pColor)
		{
			if (this.dressCustomizers != null)
			{
				this.OptionsDressColorSave(pColorName, pColor);
				for (int i = 0; i < this.dressCustomizers.Length; i++)
				{
					DressCustomizer dressCustomizer = this.dressCustomizers[i];
					if (pColorName.Equals("DressColor1"))
					{
						dressCustomizer.Color0 = pColor;
					}
					else
					{
						dressCustomizer.Color1 = pColor;
					}
				}
			}
		}

		/// <summary>
		/// Loads both colors, creating random ones if they are missing, and reads the dress index.
		/// The upper bound for a random dress is the first customizer's last texture index, or 0
		/// before the scene loads. With four blend textures the bound is 3, so a random pick falls
		/// in 0..3. The index is applied to the customizers but not saved here.
		/// </summary>
		public void ApplyDressSettings()
		{
			Color c = this.OptionsDressColorLoad("DressColor1");
			Color c2 = this.OptionsDressColorLoad("DressColor2");
			int num = (this.dressCustomizers != null) ? (this.dressCustomizers[0].ColorblendTextures.Count - 1) : 0;
			this.dressIndex = this.OptionsDressParameterGet("Dress", num);
			if (this.dressCustomizers != null)
			{
				for (int i = 0; i < this.dressCustomizers.Length; i++)
				{
					DressCustomizer dressCustomizer = this.dressCustomizers[i];
					dressCustomizer.Color0 = c;
					dressCustomizer.Color1 = c2;
					dressCustomizer.ColorblendTexture = this.dressIndex;
				}
			}
			this.OptionsDressGuiUpload();
		}

		/// <summary>
		/// Does nothing while the main canvas is showing. Cancel restores the snapshot for the open
		/// chooser. The main canvas is activated before OptionsDressGuiUpload, because that method
		/// acts only while the main canvas is active.
		/// </summary>
		private void CloseColorChooser(bool discardChanges)
		{
			if (this.openCanvas != this.CanvasMain)
			{
				if (discardChanges)
				{
					if (this.openCanvas == this.CanvasColorChooser)
					{
						this.SetDressColor(this.editedColorName, this.savedColor);
					}
					else if (this.openCanvas == this.CanvasFlagChooser)
					{
						XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
						xmlProfile.Player.Location = this.savedLocation;
					}
					else if (this.openCanvas == this.CanvasDressChooser)
					{
						this.OptionsDressParameterSet(this.savedDressIndex);
					}
				}
				this.openCanvas.Active = false;
				this.CanvasMain.Active = true;
				this.ShowMenuBar(false);
				this.OptionsDressGuiUpload();
			}
		}

		/// <summary>
		/// Clones the scene's "SkierModel" and places it at zero local position and rotation under
		/// "SkierPosition". It then plays "finish_win" at full weight on the "Skier" child. Each
		/// missing piece is logged and ends the method early, so the later steps are skipped.
		/// </summary>
		private void SpawnSkierModel()
		{
			string name = "SkierModel";
			string text = "OptionsAvatarSkier";
			GameObject gameObject = GameObject.Find(name);
			if (gameObject == null)
			{
				GameLog.Error("Could not find skier model", null);
				return;
			}
			this.SkierInstance = UnityEngine.Object.Instantiate(gameObject) as GameObject;
			if (this.SkierInstance == null)
			{
				GameLog.Error("Could not instantiate skier '" + name + "'", null);
				return;
			}
			Transform transform = this.sceneRoot.transform.Find("SkierPosition");
			if (transform == null)
			{
				GameLog.Error("SkierPositions not found", null);
				return;
			}
			GameObject gameObject2 = transform.gameObject;
			this.SkierInstance.name = text + "Model";
			this.SkierInstance.transform.parent = gameObject2.transform;
			this.SkierInstance.transform.localPosition = Vector3.zero;
			this.SkierInstance.transform.localRotation = Quaternion.identity;
			GameObject gameObject3 = this.SkierInstance.transform.FindChild("Skier").gameObject;
			gameObject3.animation["finish_win"].enabled = true;
			gameObject3.animation["finish_win"].weight = 1f;
			gameObject3.animation.Play("finish_win");
			MaterialSwitcher[] componentsInChildren = this.SkierInstance.GetComponentsInChildren<MaterialSwitcher>();
			if (componentsInChildren != null)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					MaterialSwitcher materialSwitcher = componentsInChildren[i];
					XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().Edition;
					// The customizer material is used only when the edition enables dress
					// customization and the switcher has more than three materials.
					if (xmlGameEdition.DressCustomization && materialSwitcher.Materials.Length > 3)
					{
						materialSwitcher.ApplyMaterial(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
					}
				}
			}
		}

		/// <summary>
		/// A stored string is parsed, and a format or overflow error leaves white. A missing key
		/// produces a random color, built with a final component of 1, which is saved at once so
		/// later loads return the same color.
		/// </summary>
		private Color OptionsDressColorLoad(string pColorName)
		{
			XmlDictionary settings = State.GetState<ProfileManager>().GetConfig().Settings;
			Color result = Color.white;
			string text;
			if (settings.TryGetValue(pColorName, out text))
			{
				try
				{
					result = XmlProfile.ColorFromString(text);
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
				float s = (float)this.random.NextDouble();
				float h = (float)this.random.NextDouble();
				HsvColor hsv = new HsvColor(s, h, 1f);
				result = hsv.GetColor();
				this.OptionsDressColorSave(pColorName, result);
			}
			return result;
		}

		/// <summary>
		/// An unparseable stored value yields 0 with no range check. A missing key uses the edition
		/// default when it is non-negative, or otherwise a rounded random value in 0..pParameter.
		/// With pParameter 3 and a draw of 0.6, 1.8 rounds to 2.
		/// </summary>
		private int OptionsDressParameterGet(string pSettingName, int pParameter)
		{
			XmlDictionary settings = State.GetState<ProfileManager>().GetConfig().Settings;
			int num = 0;
			string text;
			if (settings.TryGetValue(pSettingName, out text))
			{
				try
				{
					num = int.Parse(text);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			else if (this.defaultDressId >= 0)
			{
				num = this.defaultDressId;
			}
			else
			{
				num = (int)Mathf.Round((float)this.random.NextDouble() * (float)pParameter);
			}
			return num;
		}

		private void OptionsFlagInit()
		{
			// The flag area is shown only when the edition lists locations.
			this.CanvasFlag.Active = (State.GetState<EditionState>().Edition.Locations.Length > 0);
			if (this.CanvasFlag.Active)
			{
				using (LinkedList<Image>.Enumerator enumerator = this.CanvasFlagChooser.GetAllControlsByType<Image>().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Image current = enumerator.Current;
						current.Active = false;
					}
				}
				// Location i is bound to "ImageFlag"+i. A location whose image is missing is
				// skipped, so flagEntries can be shorter than the locations list.
				this.flagEntries = new List<LocationFlagEntry>();
				XmlAppLocation[] locations = State.GetState<EditionState>().Edition.Locations;
				for (int i = 0; i < locations.Length; i++)
				{
					LocationFlagEntry item = default(LocationFlagEntry);
					item.Image = this.CanvasFlagChooser.GetControlById<Image>("ImageFlag" + i);
					item.Location = locations[i];
					if (item.Image != null)
					{
						item.Image.Active = true;
						item.Image.SetTexture(TextureLoader.Load(this, "Gui/Textures/Flag" + locations[i].Flag + ".png") as Texture2D);
						this.flagEntries.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Sets the layer on the object, then depth-first on every descendant.
		/// </summary>
		private void SetRenderingLayerRecursively(GameObject pGameObject, int pLayer)
		{
			pGameObject.layer = pLayer;
			for (int i = 0; i < pGameObject.transform.GetChildCount(); i++)
			{
				this.SetRenderingLayerRecursively(pGameObject.transform.GetChild(i).gameObject, pLayer);
			}
		}

		/// <summary>
		/// Shows or hides this menu bar and gives the opposite state to the first active menu among
		/// main menu, track selection and race start. Only one of them is toggled.
		/// </summary>
		private void ShowMenuBar(bool pActive = true)
		{
			this.CanvasMenuBar.Active = pActive;
			MainMenuState mainMenu = State.GetState<MainMenuState>();
			RaceStartMenu raceStartMenu = State.GetState<RaceStartMenu>();
			TrackSelectionState trackSelection = State.GetState<TrackSelectionState>();
			if (mainMenu.IsActive())
			{
				mainMenu.CanvasMenuBar.Active = !pActive;
			}
			else if (trackSelection.IsActive())
			{
				trackSelection.CanvasMenuBar.Active = !pActive;
			}
			else if (raceStartMenu.IsActive())
			{
				raceStartMenu.CanvasMenuBar.Active = !pActive;
			}
		}

		/// <summary>
		/// Saves and applies the dress only once the customizers exist, but refreshes the GUI
		/// either way.
		/// </summary>
		private void OptionsDressParameterSet(int pDress)
		{
			if (this.dressCustomizers != null)
			{
				this.dressIndex = pDress;
				this.OptionsDressParameterSave("Dress", pDress);
				for (int i = 0; i < this.dressCustomizers.Length; i++)
				{
					DressCustomizer dressCustomizer = this.dressCustomizers[i];
					dressCustomizer.ColorblendTexture = pDress;
				}
			}
			this.OptionsDressGuiUpload();
		}

		/// <summary>
		/// Acts only while the main canvas is showing. The flag comes from the player's location
		/// when the edition has locations, and from the edition flag otherwise. An empty flag falls
		/// back to "INT".
		/// </summary>
		private void OptionsDressGuiUpload()
		{
			if (this.CanvasMain.Active)
			{
				Color color = this.OptionsDressColorLoad("DressColor1");
				Color color2 = this.OptionsDressColorLoad("DressColor2");
				this.ImageColor1.Color = color;
				this.ImageColor2.Color = color2;
				string path = this.assetReplacement.GetReplacedText("Gui/Textures/Dress" + this.dressIndex + ".png");
				this.ImageDress.SetTexture(TextureLoader.Load(this, path) as Texture2D);
				if (this.CanvasFlag.Active)
				{
					XmlAppEdition edition = State.GetState<EditionState>().Edition;
					int location = State.GetState<ProfileManager>().GetConfig().Player.Location;
					string text;
					if (edition.Locations.Length > 0)
					{
						text = edition.GetLocationFlag(location);
					}
					else
					{
						text = edition.Flag;
					}
					this.ImageFlag.SetTexture(TextureLoader.Load(this, "Gui/Textures/Flag" + ((text.Length <= 0) ? "INT" : text) + ".png") as Texture2D);
				}
			}
		}

		/// <summary>
		/// Writes only when the key is missing or its stored text differs. Setting
		/// Settings.OnlineSaved to false is what makes OnlineProfileSaver upload the appearance.
		/// </summary>
		private void OptionsDressColorSave(string pColorName, Color pColor)
		{
			XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
			string b;
			string text = XmlProfile.ColorToString(pColor);
			if (!xmlProfile.Settings.TryGetValue(pColorName, out b) || !b.Equals(text))
			{
				xmlProfile.Settings[pColorName] = text;
				xmlProfile.Settings.OnlineSaved = new bool?(false);
			}
		}

		private void OptionsDressParameterSave(string pColorName, int pParameter)
		{
			XmlProfile xmlProfile = State.GetState<ProfileManager>().GetConfig();
			string b;
			if (!xmlProfile.Settings.TryGetValue(pColorName, out b) || !b.Equals(pParameter.ToString()))
			{
				xmlProfile.Settings[pColorName] = pParameter.ToString();
				xmlProfile.Settings.OnlineSaved = new bool?(false);
			}
		}

		private void OnButtonColorClick(Button pButton)
		{
			this.ShowCanvas(this.CanvasColorChooser, pButton);
		}

		/// <summary>
		/// Okay and Cancel both land here, but only Cancel discards the changes.
		/// </summary>
		private void OnButtonOkayClick(Button pButton)
		{
			this.CloseColorChooser(pButton == this.ButtonCancel);
		}

		private void OnButtonDressClick(Button pButton)
		{
			this.ShowCanvas(this.CanvasDressChooser, pButton);
		}

		private void OnButtonFlagClick(Button pButton)
		{
			this.ShowCanvas(this.CanvasFlagChooser, pButton);
		}

		/// <summary>
		/// Pairs a flag-chooser image with its location. Only entries whose image was found are
		/// stored.
		/// </summary>
		private struct LocationFlagEntry
		{
			public Image Image;

			public XmlAppLocation Location;
		}
	}
}
