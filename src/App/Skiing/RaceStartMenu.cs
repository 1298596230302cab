/*
 * Runs the pre-race menu. Once the track controller is ready, it builds the race context and loads
 * the layout. It then wires the buttons, hangs the camera rig under an animated StartMenuCam
 * object if one exists, and sets up an ad. The Start button leads to StartRace. The back key and
 * Back button close an open sub-menu or, failing that, reload the race. showAd holds the wanted ad
 * visibility, which UpdateMenu applies each update. Opening a sub-state clears showAd and closing
 * one sets it again. Disabling puts the camera back and hides the ad.
 */
namespace App.Skiing {
    #region Using Directives

    using System;

    using App.Menu;

    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    using UnityEngine;

    using b;

    using AppCore;

    using App.Services;

    using App.Menus;

    using Client;


    #endregion

    public class RaceStartMenu : OnlineProfileSaver {

        public Button ButtonAvatar;

        public Button ButtonBack;

        public Button ButtonControls;

        public Button ButtonGhost;

        public Button ButtonSettings;

        public Button ButtonSettingsNoAvatar;

        public Button ButtonSki;

        public Button ButtonStart;
        public Canvas CanvasSubMenuNoAvatar;

        public bool IsRestartRequested;

        private AdMobPluginManager adManager;

        private GameObject cameraObject;

        private Transform cameraParent;

        /// <summary>
        /// Wanted ad visibility; UpdateMenu calls SetVisible only when the actual state differs.
        /// </summary>
        private bool showAd;

        private GameObject startMenuCamera;

        protected override void SwitchSubState(State state)
        {
            base.SwitchSubState(state);
            // The ad is hidden while a sub-menu is open; CloseSubState turns it back on.
            this.showAd = false;
        }

        protected override void InitializeMenu()
        {
            // A direct cast: if Edition is not an XmlGameEdition, this throws
            // InvalidCastException.
            XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().Edition;
            // With dress customization the base menu is used and the no-avatar canvas gets aAZ
            // false. Otherwise the animator is attached to the no-avatar canvas and the regular
            // sub-menu gets aAZ false.
            if (xmlGameEdition.DressCustomization) {
                base.InitializeMenu();
                this.CanvasSubMenuNoAvatar.aAZ = false;
            } else {
                this.MenuAnimator = this.AddMenuAnimator(this.ButtonToggleMenu, this.CanvasSubMenuNoAvatar, this.ImageUp, new Action(this.OnToggleMenuPressed), new Action<float>(this.OnAnimationStep));
                this.CanvasSubMenu.aAZ = false;
                GetLayout().OnUpdate = new Action(this.UpdateMenuAnimators);
            }
        }

        public override void OnDisable2()
        {
            base.OnDisable2();
            this.IsRestartRequested = false;
            // startMenuCamera is non-null only if TryInitializeMenu found it and moved the rig.
            // This restores the rig to its saved parent with identity local transform and lets the
            // follow script run again.
            if (this.startMenuCamera != null) {
                this.startMenuCamera.animation.Stop();
                this.cameraObject.transform.parent = this.cameraParent;
                this.cameraObject.transform.localPosition = Vector3.zero;
                this.cameraObject.transform.localRotation = Quaternion.identity;
                this.cameraObject.transform.localScale = Vector3.one;
                SmoothFollowGame component = this.cameraObject.GetComponent<SmoothFollowGame>();
                component.Pause = false;
                component.Reset();
                component.UpdateByDeltaTime(0f);
            }
            this.cameraObject = null;
            this.cameraParent = null;
            this.startMenuCamera = null;
            this.showAd = false;
            // Relies on adManager having been fetched in OnEnable2.
            this.adManager.SetVisible(false);
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            this.adManager = State.GetState<AdMobPluginManager>();
            this.showAd = true;
            this.adManager.SetVisible(true);
            // Time always starts at normal speed in this menu.
            GetState<RaceState>().SetTimeScale(1.0f);
            LoadingState state = State.GetState<LoadingState>();
            // While the loading screen is open, setup is registered as the "InitScene" loading
            // stage instead of running now.
            if (state.IsOpen()) {
                State.GetState<RaceState>().AddLoadingStage("InitScene", this.TryInitializeMenu);
            } else {
                this.TryInitializeMenu();
            }
        }

        public override void HandleBackKey(ref bool handled)
        {
            // The back key is always consumed here, never passed on.
            handled = true;
            this.GoBack();
        }

        protected override bool CloseSubState()
        {
            // Captured before the base call, which may change CurrentSubState.
            State subState = this.CurrentSubState;
            if (base.CloseSubState()) {
                this.showAd = true;
                if (subState is AvatarCustomizationState) {
                    // Its return value is discarded.
                    GetState<RaceState>().GetTrackId();
                }
                return true;
            }
            return false;
        }

        public override void UpdateMenu()
        {
            base.UpdateMenu();
            if (this.adManager.IsAdVisible() != this.showAd) {
                this.adManager.SetVisible(this.showAd);
            }
        }

        private void GoBack()
        {
            // Only when no sub-state was open does the menu close and then reload the race.
            if (!this.CloseSubState()) {
                this.InvokeAfterClose(this.ReloadRace, true);
            }
        }

        private void OnSubMenuClicked(Button button)
        {
            this.DismissHintForControl(button);
            if (button == this.ButtonSettings || button == this.ButtonSettingsNoAvatar) {
                this.SwitchSubState(State.GetState<GameOptionsState>());
            } else if (button == this.ButtonControls) {
                this.SwitchSubState(State.GetState<ControlsOptions>());
            } else if (button == this.ButtonSki) {
                this.SwitchSubState(State.GetState<SkiAdvancedOptions>());
            } else if (button == this.ButtonGhost) {
                this.SwitchSubState(State.GetState<GhostOptions>());
            } else if (button == this.ButtonAvatar) {
                this.SwitchSubState(State.GetState<AvatarCustomizationState>());
            }
        }

        private void ReloadRace()
        {
            // Skips the reload while a loading screen is already open.
            if (!State.GetState<LoadingState>().IsOpen()) {
                State.GetState<RaceStartState>().LoadRace();
            }
        }

        private void StartRace()
        {
            global::b.TextureLoader.UnloadUnusedAssets();
            RaceState gameData = State.GetState<RaceState>();
            // Training always goes to racing. Other race types go to PostRaceState unless the time
            // limit is exceeded with no restart requested. For example, exceeded=true and
            // IsRestartRequested=false fails the check and falls through to RaceRacingState.
            if (((App.Menus.RaceState)gameData).GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING) {
                if (!gameData.IsTimeLimitExceeded() || this.IsRestartRequested) {
                    this.ChangeState<PostRaceState>();
                    return;
                }
            }
            gameData.GetTrackName();
            this.ChangeState<RaceRacingState>();
        }

        private bool TryInitializeMenu()
        {
            RaceState gameData = State.GetState<RaceState>();
            // Returns false with no side effects until a controller exists and its track is ready.
            if (gameData.GetController() == null || !gameData.GetController().IsTrackReady) {
                return false;
            }
            gameData.BuildRaceContext();
            gameData.HandleLoaded(false);
            gameData.Physics.Reset();
            // The layout must be set before InitializeMenu, which reads GetLayout() in its
            // no-avatar branch.
            SetLayout(GuiReader.Read(this, "StateGameRaceStartMenu"));
            this.InitializeMenu();
            this.ButtonStart.Clicked = this.OnStartClicked;
            this.ButtonBack.Clicked = this.OnBackClicked;
            this.ButtonSettings.Clicked = this.OnSettingsClicked;
            this.ButtonSettingsNoAvatar.Clicked = this.OnSettingsNoAvatarClicked;
            this.ButtonAvatar.Clicked = this.OnAvatarClicked;
            // Controls, Ski and Ghost switch at once; Settings and Avatar first go through
            // MenuAnimator.ShowThen.
            this.ButtonControls.Clicked = this.OnSubMenuClicked;
            this.ButtonSki.Clicked = this.OnSubMenuClicked;
            this.ButtonGhost.Clicked = this.OnSubMenuClicked;
            GetLayout().Show();
            // Looked up by name; if absent, the camera rig is left where it is and OnDisable2
            // skips restoring it.
            this.startMenuCamera = GameObject.Find("StartMenuCam");
            if (this.startMenuCamera != null) {
                this.cameraObject = gameData.GetController().CameraRig;
                // The original parent is kept so OnDisable2 can reattach the rig.
                this.cameraParent = this.cameraObject.transform.parent;
                this.cameraObject.transform.parent = this.startMenuCamera.transform;
                this.cameraObject.transform.localPosition = Vector3.zero;
                this.cameraObject.transform.localRotation = Quaternion.identity;
                this.cameraObject.transform.localScale = Vector3.one;
                SmoothFollowGame component = this.cameraObject.GetComponent<SmoothFollowGame>();
                // The follow script is paused so the StartMenuCam animation alone moves the
                // camera.
                component.Pause = true;
                this.startMenuCamera.animation.Play();
            }
            State.GetState<AdMobPluginManager>().RequestNewAd();
            State.GetState<AdMobPluginManager>().SetPosition(AdMobPluginManager.VerticalAlignment.Top, AdMobPluginManager.HorizontalAlignment.Right);
            return true;
        }

        private void OnStartClicked(Button k)
        {
            this.InvokeAfterClose(this.OnStartClosed, true);
        }

        private void OnBackClicked(Button k)
        {
            this.GoBack();
        }

        private void OnSettingsClicked(Button k)
        {
            // The lambda captures k, so OnSubMenuClicked receives the same button after the
            // animator step.
            this.MenuAnimator.ShowThen(this, () => this.OnSubMenuClicked(k));
        }

        private void OnSettingsNoAvatarClicked(Button k)
        {
            this.MenuAnimator.ShowThen(this, () => this.OnSubMenuClicked(k));
        }

        private void OnAvatarClicked(Button k)
        {
            this.MenuAnimator.ShowThen(this, () => this.OnSubMenuClicked(k));
        }

        private void OnStartClosed()
        {
            this.StartRace();
        }
    }
}
