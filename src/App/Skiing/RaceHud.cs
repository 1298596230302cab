/*
 * Builds and drives the race heads-up display. FindHudObjects finds the scene objects by name,
 * loads the time textures, then scales positions and fonts. ChangeState switches which HUD groups
 * are active, and which time texture the player panel shows, for each race phase. CreateLayout
 * picks a touch-control or replay-speed layout, and DrawLayout and UpdateLayout forward per-frame
 * calls to it. GetClickTarget turns a mouse press or a replay-button request into a
 * HudClickTarget. ChangeState, HideHud and ApplyFonts depend on the objects FindHudObjects fills
 * in, and all scaling is relative to a 960x640 reference screen.
 */
namespace App.Skiing
{
	using App.Menu;
	using AppCore;
	using Magic.Gui.Unity.Reader;
	using UnityEngine;
	
	public class RaceHud
	{
		public GameObject ButtonCamera;
		public GUITexture ButtonCameraTexture;
		/// <summary>
		/// ChangeState ignores a request for the state already held; Reset puts this back to
		/// UNINITIALIZED so that the next ChangeState is always applied.
		/// </summary>
		public HudState CurrentHudState = HudState.UNINITIALIZED;
		public GameObject GhostHud;
		public GUIText GhostText;
		public GameObject OnlineTimeHud;
		public GUIText OnlineTimeText;
		public GUITexture OnlineTimeTexture;
		public GameObject PlayerHud;
		public GUIText PlayerText;
		public GUITexture PlayerTexture;
		public GameObject ReplayHud;
		public GUITexture ReplayTexture;
		public GameObject SpeedHud;
		public GUIText SpeedDisplay;
		public GUITexture SpeedTexture;
		public GUIText SpeedLabel;

		public Texture2D TextureHudRacing;
		public Texture2D TextureHudTime;
		public Texture2D TextureHudTimeGreen;
		public Texture2D TextureHudTimeRed;
		public Texture2D TextureHudTimeSingle;

        /// <summary>
        /// Active control layout; null until CreateLayout runs, and cleared again by
        /// FindHudObjects.
        /// </summary>
        private FadeController m_display;
        private RaceState m_raceState;
        /// <summary>
        /// Both tap rectangles stay empty until ApplyScale sizes them; on a 960x640 screen the HUD
        /// area becomes (480, 512, 480, 128) and the camera area (0, 512, 192, 128).
        /// </summary>
        private Rect m_hudTap = new Rect();
        private Rect m_hudCameraTap = new Rect();
        private SpeedButtons m_replayButtons;
		
		/// <summary>
		/// Screen size divided by the 960x640 reference; they start at 0, so the first ApplyScale
		/// on a non-empty screen never takes its early return.
		/// </summary>
		private float MultFactorX;
		private float MultFactorY;

		public bool IsVisible = true;
		/// <summary>
		/// -1 means "not captured yet"; ApplyFonts stores SpeedDisplay's original line spacing once
		/// and derives every later spacing from it, so repeated calls do not compound.
		/// </summary>
		private float m_hudHeight = -1.0f;
		
		public RaceHud() {
			CurrentHudState = HudState.UNINITIALIZED;
			m_raceState = State.GetState<RaceState>();
		}

        public FadeController GetLayout()
		{
			return m_display;
		}

		/// <summary>
		/// Returns null when the current layout is a touch layout, because of the "as" cast.
		/// </summary>
		public ReplaySpeedControls GetReplayLayout()
		{
			return m_display as ReplaySpeedControls;
		}
		
		/// <summary>
		/// Resets any previous layout before replacing it. The replay-speed layout is used when the
		/// race state reports IsLoaded or when there are no controls to wrap; otherwise the input
		/// scheme name chooses the touch layout.
		/// </summary>
		public void CreateLayout(ControlBase controls) {

            if (m_display != null)
            {
                m_display.Reset();
            }

			if (((App.Menus.RaceState)m_raceState).IsLoaded() || controls == null) {
				m_replayButtons = new SpeedButtons("Replay");
				m_display = new ReplaySpeedControls(m_replayButtons);
				m_display.Layout(MultFactorX, MultFactorY);
			} else {
				switch (m_raceState.GetInputController().GetSelectedScheme().ControlName)
				{
				case "TiltAuto": m_display = new PedalTouchControls(controls); break;
				case "TiltMan": m_display = new PedalTouchControls(controls); break;
				case "PadAuto": m_display = new PadTouchControls(controls); break;
				case "PadMan": m_display = new PadTouchControls(controls); break;
				case "Digital": m_display = new SteeringTouchControls(controls); break;
				}
			}
			
			// scale hud to screensize
			if (m_display != null) {
				m_display.Layout(MultFactorX, MultFactorY);
				// Touch layouts draw one frame right after layout; replay layouts are only laid
				// out here.
				if (!((App.Menus.RaceState)m_raceState).IsLoaded()) {
					m_display.UpdateFrame();
				}
			}
		}

		/// <summary>
		/// Skipped in the editor; elsewhere it destroys the five textures loaded in FindHudObjects.
		/// </summary>
		public void DestroyTextures()
		{
			if (!Application.isEditor)
			{
				Object.Destroy(TextureHudTime);
				Object.Destroy(TextureHudTimeSingle);
				Object.Destroy(TextureHudTimeRed);
				Object.Destroy(TextureHudTimeGreen);
				Object.Destroy(TextureHudRacing);
			}
		}
		
		/// <summary>
		/// Returns None while paused. The camera button is tested first, and only while its object
		/// is active. When IsLoaded is true, the replay buttons are polled on every call, even
		/// without a press; a faster request maps to ReplayFinished and wins over a slower request,
		/// which maps to ReplayPaused.
		/// </summary>
		public HudClickTarget GetClickTarget()
		{
			if (!((App.Menus.RaceState)m_raceState).IsPaused())
            {
				if (Input.GetMouseButtonDown(0))
                {
					if (ButtonCamera.active && m_hudCameraTap.Contains(RootNode.MousePosition))
					{
						return HudClickTarget.CameraButton;
					}

					if (m_hudTap.Contains(RootNode.MousePosition))
					{
						return HudClickTarget.HudArea;
					}
				}
			
				// lets check for replay buttons being taped
				if (((App.Menus.RaceState)m_raceState).IsLoaded()) {
					m_replayButtons.Update();
					if (m_replayButtons.FasterRequested) {
						return HudClickTarget.ReplayFinished;
					}
					if (m_replayButtons.SlowerRequested) {
						return HudClickTarget.ReplayPaused;
					}
				}
			}
			return HudClickTarget.None;
		}
		
		public void ChangeState(HudState newHudState, bool isShowHud, bool isBehind = true)
		{
			// No need to set state
			if (CurrentHudState == newHudState)
			{
				return;
			}
			
			GameLog.Info(LogCat.HUD, "Changing to state: " + newHudState);
			
			// Changing state
			CurrentHudState = newHudState;
			
			// Forceing next state change to be applied even if the state is the same
			IsVisible = true;
			
			// Owerwrite current state visibility settings
			if (!isShowHud)
            {
				GhostHud.SetActiveRecursively(false);
			}
			
			if (CurrentHudState == HudState.BEFORE_STARTING)
			{
				// HideHud switches off the whole tree first, so only the pieces re-enabled below
				// are shown.
				HideHud();
				
				bool isReplay = ((App.Menus.RaceState)State.GetState<RaceState>()).IsLoaded();
				
				PlayerHud.SetActiveRecursively(true);
				GhostHud.SetActiveRecursively(isShowHud);
				ReplayHud.SetActiveRecursively(isReplay);

				// Without a ghost to compare against, the single-time texture replaces the
				// two-time one.
				SetCheckpointTexture(!isShowHud ? TextureHudTimeSingle : TextureHudTime);
			}
			else if (CurrentHudState == HudState.STARTTAP)
			{
				// Unlike the other branches, these set only the objects themselves active, leaving
				// their children as they are; only the camera button is activated recursively.
				GhostHud.active = true;
				PlayerHud.active = true;
				SpeedHud.active = true;
				ButtonCamera.SetActiveRecursively(true);
			}
			else if (CurrentHudState == HudState.STARTING)
			{
				GhostHud.SetActiveRecursively(isShowHud);
				SetCheckpointTexture(!isShowHud ? TextureHudTimeSingle : TextureHudTime);				
				
			}
			else if (CurrentHudState == HudState.RACING)
			{
				GhostHud.SetActiveRecursively(false);
				SetCheckpointTexture(TextureHudRacing);
				SpeedHud.SetActiveRecursively(true);
			}
			else if (CurrentHudState == HudState.PRE_CHECKPOINT)
			{
				GhostHud.SetActiveRecursively(isShowHud);
				SetCheckpointTexture(!isShowHud ? TextureHudTimeSingle : TextureHudTime);
			}
			else if (CurrentHudState == HudState.CHECKPOINT)
			{
				// Red when behind the ghost, green otherwise; with the HUD hidden, the texture is
				// left as it was.
				GhostHud.SetActiveRecursively(isShowHud);
				
				if (isShowHud)
				{
					SetCheckpointTexture(isBehind ? TextureHudTimeRed : TextureHudTimeGreen);
				}
			}
			else if (CurrentHudState == HudState.FINISHED)
			{
				SpeedHud.SetActiveRecursively(false);
				ButtonCamera.SetActiveRecursively(false);
			}
		}

		/// <summary>
		/// Deactivates the whole tree, then re-activates only the root object. GameObject.Find only
		/// returns active objects, so this keeps "Hud" findable for ShowHud and later HideHud
		/// calls.
		/// </summary>
		public void HideHud()
		{
			GameLog.Info(LogCat.HUD, "Hiding Hud");
			
			GameObject hudObject = GameObject.Find("Hud");
			hudObject.SetActiveRecursively(false);
			hudObject.active = true;
			IsVisible = false;
		}

		public void DrawLayout()
		{
			if (m_display != null)
				m_display.UpdateFrame();
		}
		
		/// <summary>
		/// Each panel's text and texture are the first matching components under the found object.
		/// The state is passed to the loader as its asset context. ApplyScale must run before
		/// ApplyFonts, because font sizes read the multipliers it sets.
		/// </summary>
		public void FindHudObjects() {
			SpeedHud = GameObject.Find("HudSpeed");
			SpeedDisplay = SpeedHud.GetComponentInChildren<GUIText>();

			PlayerHud = GameObject.Find("HudPlayer");
			GhostHud = GameObject.Find("HudGhost");
			GhostText = GhostHud.GetComponentInChildren<GUIText>();
			
			OnlineTimeHud = GameObject.Find("HudOnlineTime");
			OnlineTimeText = OnlineTimeHud.GetComponentInChildren<GUIText>();
			OnlineTimeTexture = OnlineTimeHud.GetComponentInChildren<GUITexture>();
			
			ReplayHud = GameObject.Find("HudReplay");
			ReplayTexture = ReplayHud.GetComponentInChildren<GUITexture>();
			
			ButtonCamera = GameObject.Find("ButtonCamera");
			ButtonCameraTexture= ButtonCamera.GetComponentInChildren<GUITexture>();
			
			PlayerText = PlayerHud.GetComponentInChildren<GUIText>();
			PlayerTexture = PlayerHud.GetComponentInChildren<GUITexture>();
			
			SpeedTexture = SpeedHud.GetComponentInChildren<GUITexture>();
			SpeedLabel = GameObject.Find("SpeedText").GetComponent<GUIText>();

			State state = State.GetState<RaceState>();
            TextureHudTime         = b.TextureLoader.Load((Audio.AssetContext)state, "Gui/Textures/Hud/HudTime.png") as Texture2D;
            TextureHudTimeSingle   = b.TextureLoader.Load((Audio.AssetContext)state, "Gui/Textures/Hud/HudTimeSingle.png") as Texture2D;
            TextureHudTimeRed      = b.TextureLoader.Load((Audio.AssetContext)state, "Gui/Textures/Hud/HudTimeRed.png") as Texture2D;
            TextureHudTimeGreen    = b.TextureLoader.Load((Audio.AssetContext)state, "Gui/Textures/Hud/HudTimeGreen.png") as Texture2D;
            TextureHudRacing       = b.TextureLoader.Load((Audio.AssetContext)state, "Gui/Textures/Hud/HudRacing.png") as Texture2D;

			// The layout is dropped so ApplyScale does not lay out a stale one; CreateLayout has
			// to be called again afterwards.
			m_display = null;
			
			ApplyScale();
			ApplyFonts();
		}
		
		// Hide the Hud from the old run
		public void Reset() {
			GameLog.Info(LogCat.HUD, "Resetting Hud");
			
			HideHud();
			CurrentHudState = HudState.UNINITIALIZED;
		}
		
		// Recompute all screen positions and scale values
		// For updating the HUD when the size of the page has changed
		public void ApplyScale() {
			// A 1920x1280 screen gives 2.0 and 2.0; a 1024x768 screen gives about 1.067 and 1.2.
			float fX = Screen.width / 960.0f;
			float fY = Screen.height / 640.0f;
			
			// When neither multiplier has changed, nothing is recomputed, so calling this every
			// frame is cheap.
			if (MultFactorX == fX && MultFactorY == fY)
				return;

			MultFactorX = fX;
			MultFactorY = fY;
			
			m_hudTap = new Rect(Screen.width * 0.5f, Screen.height * 0.8f, Screen.width * 0.5f, Screen.height * 0.2f);
			m_hudCameraTap = new Rect(0, Screen.height * 0.8f, Screen.width * 0.2f, Screen.height * 0.2f);
			
			if (ButtonCameraTexture != null)
			{
				// Each pixelInset scales the source texture by the multipliers, for example a
				// 100-pixel-wide texture at 2.0 becomes 200. A (0, -h) origin extends right and
				// down from the anchor, (-w, -h) left and down, and (-w/2, 0) is centered
				// horizontally and extends upward.
				float w = ButtonCameraTexture.texture.width * MultFactorX;
				float h = ButtonCameraTexture.texture.height * MultFactorY;
				ButtonCameraTexture.pixelInset = new Rect(0, -h, w, h);
			}
			
			if (PlayerTexture != null)
			{
				float w = PlayerTexture.texture.width * MultFactorX;
				float h = PlayerTexture.texture.height * MultFactorY;
				PlayerTexture.pixelInset = new Rect(-w, -h, w, h);
			}
			
			if (SpeedTexture != null)
			{
				float w = SpeedTexture.texture.width * MultFactorX;
				float h = SpeedTexture.texture.height * MultFactorY;
				SpeedTexture.pixelInset = new Rect(-w, -h, w, h);
			}
			
			if (OnlineTimeTexture != null)
			{
				float w = OnlineTimeTexture.texture.width * MultFactorX;
				float h = OnlineTimeTexture.texture.height * MultFactorY;
				OnlineTimeTexture.pixelInset = new Rect(-w * 0.5f, 0, w, h);
			}
			
			if (ReplayTexture != null)
			{
				float w = ReplayTexture.texture.width * MultFactorX;
				float h = ReplayTexture.texture.height * MultFactorY;
				ReplayTexture.pixelInset = new Rect(0, -h, w, h);
			}
			
			if (m_display != null)
			{
				m_display.Layout(MultFactorX, MultFactorY);
			}
			
			// In the editor, fonts are rebuilt on every scale change; elsewhere in this class only
			// FindHudObjects calls ApplyFonts.
			if (Application.isEditor)
			{
				ApplyFonts();
			}
		}

		/// <summary>
		/// Text sizes scale with MultFactorX: at 2.0 the size is 40. The speed label only ever
		/// shrinks: at 0.8 it is 16, and at 2.0 it stays at 20.
		/// </summary>
		public void ApplyFonts()
		{
            if (m_hudHeight < 0)
            {
                m_hudHeight = SpeedDisplay.lineSpacing;
            }

            int fontSize = 20;

            int numberOfFontSize = 20;

			int numberSize = (int)(fontSize * MultFactorX);
			int numberOfSize = (int)(numberOfFontSize * MultFactorX);
			string fontStyle = "Bold";
			
			State state = State.GetState<RaceState>();
			PlayerText.font = GuiHelper.LoadFontBySize(state, "Ubuntu", numberSize, fontStyle, "normal");
			GhostText.font = GuiHelper.LoadFontBySize(state, "Ubuntu", numberSize, fontStyle, "normal");
			OnlineTimeText.font = GuiHelper.LoadFontBySize(state, "Ubuntu", numberSize, fontStyle, "normal");
			SpeedDisplay.font = GuiHelper.LoadFontBySize(state, "Ubuntu", numberOfSize, fontStyle, "normal");
			
			// small for ipads
			int speedFontSize = (int)(numberOfFontSize * (MultFactorX < 1.0f ? MultFactorX : 1.0f));
			SpeedLabel.font = GuiHelper.LoadFontBySize(state, "Ubuntu", speedFontSize, fontStyle, "normal");

            // Spacing works out to h * (1 - fX + fY); for fX 2.0 and fY 1.5 it is 0.5h, and at the
            // reference size it stays h.
            float numberOfSizePSpacingDelta = m_hudHeight * (MultFactorX - 1.0f) * (-1.0f);
            float numberOfSizeOSpacingDelta = m_hudHeight * (MultFactorY - 1.0f);
            SpeedDisplay.lineSpacing   = m_hudHeight + numberOfSizePSpacingDelta + numberOfSizeOSpacingDelta;
		}

		public void ShowHud()
		{
			GameLog.Info(LogCat.HUD, "Show Hud");
			
			GameObject hudObject = GameObject.Find("Hud");
			// Re-activates the whole tree, including panels that ChangeState had switched off.
			hudObject.SetActiveRecursively(true);
			IsVisible = true;
		}

		public void ToggleHud()
		{
			if (IsVisible)
				HideHud();
			else
				ShowHud();
		}

		public void UpdateLayout()
		{
			if (m_display != null)
			{
				m_display.Update();
			}
		}

        /// <summary>
        /// Skipped when PlayerTexture is missing or debug logging is on.
        /// </summary>
        private void SetCheckpointTexture(Texture2D texture)
        {
            if (PlayerTexture != null && !GameLog.IsDebug())
            {
                PlayerTexture.texture = texture;
            }
        }

		/// <summary>
		/// Race phases, in the order ChangeState handles them.
		/// </summary>
		public enum HudState
		{
			UNINITIALIZED,
			BEFORE_STARTING,
			STARTTAP,
			STARTING,
			RACING,
			PRE_CHECKPOINT,
			CHECKPOINT,
			FINISHED
		}

		public enum HudClickTarget
		{
			None,
			HudArea,
			CameraButton,
			ReplayFinished,
			ReplayPaused
		}
	}
	
}
