/*
 * Gates startup on an update check by polling UpdateManager from OnEnable2 and every frame, and
 * shows a blocking network-transfer dialog if the check takes longer than half a second. Once the
 * check is done, it requests the version history once if it is missing, then applies the online
 * mode. Success sets UpdateFinished and calls j(). A required bundle update or restart shows a
 * dialog whose Retry button runs HandleUpdateResult. If the application settings disable the
 * update manager, the state finishes at once with UpdateFinished true.
 */
using App.Ipc;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client
{
    public class CheckVersionState : State
    {
        /// <summary>
        /// Set true only on a successful online-mode switch or when the update manager is disabled;
        /// the other exits leave it false.
        /// </summary>
        public bool UpdateFinished;
        public Canvas CanvasCancel;
        public Canvas CanvasCancelRetry;
        public Canvas CanvasOk;
        public Text Text;
        /// <summary>
        /// Callback run by the Retry button; it is null when the dialog shows only Cancel.
        /// </summary>
        private System.Action retryAction;
        /// <summary>
        /// Records whether RequestVersionHistory was already sent during this activation, so a
        /// history that is still missing afterwards leads to the retry dialog instead of a second
        /// request.
        /// </summary>
        private bool historyRequested;
        /// <summary>
        /// Set to null once a result has been handled, which stops further polling from Update.
        /// </summary>
        private UpdateManager updateManager;

        public override void OnChildClosed(ControlNode f)
        {
            base.OnChildClosed(f);
            j();
        }

        /// <summary>
        /// Restores the menu bar hidden by RequestUpdate and clears the pending timeout so
        /// OnTimeout cannot fire after the state closes.
        /// </summary>
        public override void OnDisable2()
        {
            MenuBarState.SetMenuBarVisible((State)c(), true);
            Scheduler.ClearAll();
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            historyRequested = false;
            if (!AppCore.GameLog.GetApplicationSettings().GsEnableUpdateManager)
            {
                UpdateFinished = true;
                j();
                return;
            }
            // Input stays blocked and no layout is shown yet, so a fast check finishes without any
            // visible dialog.
            Modal = false;
            BlockInput(true);
            UpdateFinished = false;
            updateManager = GetState<UpdateManager>();
            // If the check is still running after 0.5 seconds, OnTimeout shows the dialog with
            // only a Cancel button.
            Scheduler.ScheduleSeconds(OnTimeout, 0.5);
            CheckUpdateManager();
        }

        public override void Update()
        {
            base.Update();
            CheckUpdateManager();
        }

        /// <summary>
        /// Shows the dialog, reading the layout on first use: Cancel only when action is null, or
        /// Cancel plus Retry otherwise. The scheduler is cleared first so the timeout cannot later
        /// replace a dialog already shown with a retry action. Does nothing when the state is no
        /// longer open.
        /// </summary>
        public void RequestUpdate(System.Action action = null)
        {
            Scheduler.ClearAll();
            if (!IsOpen())
            {
                return;
            }
            if (GetLayout() == null)
            {
                SetLayout(GuiReader.Read(this, "StateNetworkTransfer"));
                AppCore.GameLog.A(!(GetLayout() == null));
            }
            MenuBarState.SetMenuBarVisible((State)c(), false);
            retryAction = action;
            ShowCanvas(action == null ? CanvasCancel : CanvasCancelRetry);
            if (GetLayout() != null)
            {
                GetLayout().Show();
            }
            BlockInput(false);
            Modal = true;
        }

        private void CloseWithoutUpdate()
        {
            UpdateFinished = false;
            j();
        }

        private void Retry()
        {
            retryAction();
        }

        /// <summary>
        /// For a required bundle update on mobile, opens the localized UpdateUrl with the product
        /// identifier and build-target name substituted, then calls j(). A required restart asks
        /// the host to quit for restart. Other results do nothing.
        /// </summary>
        private void HandleUpdateResult(UpdateManager.SetOnlineModeResult setOnlineModeResult)
        {
            if (setOnlineModeResult == UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED)
            {
                switch (AppCore.GameLog.GetPlatform())
                {
                    // user needs to update his bundle

                    case MagicPlatform.MOBILE /*web is not yet supported*/:
                        string text = "UpdateUrl";
                        string url = Audio.Localizer.B(text);
                        url = url.Replace("%bundleId%", GetState<global::b.AppConfigLoader>().Package.ProductIdentifier);
                        url = url.Replace("%platform%", global::System.Enum.GetName(typeof (MagicBuildTarget), AppCore.GameLog.b()));
                        AppCore.GameLog.Log(LogCat.WEB, "opening url " + text + " = " + url);
                        global::UnityEngine.Application.OpenURL(url);
                        break;

                    case MagicPlatform.WEBPLAYER:
                        AppCore.GameLog.LogWarning("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!");
                        break;

                    default:
                        AppCore.GameLog.LogWarning("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!");
                        break;
                }
                UpdateFinished = false;
                j();
            }
            else
            {
                if (setOnlineModeResult == UpdateManager.SetOnlineModeResult.RESTART_REQUIRED)
                {
                    Audio.AppHost.QuitForRestart();
                }
            }
        }

        /// <summary>
        /// Retry action used when the version history stays missing: calls ChangeState for this
        /// state type, then shows the dialog with no retry action.
        /// </summary>
        private void RestartCheck()
        {
            ChangeState<CheckVersionState>();
            RequestUpdate(null);
        }

        /// <summary>
        /// Sets aAZ false on all three canvases and true on the given one. Then it wires whichever
        /// of ButtonOk, ButtonCancel and ButtonRetry that canvas contains, skipping buttons it
        /// lacks.
        /// </summary>
        private void ShowCanvas(Canvas canvas)
        {
            CanvasOk.aAZ = CanvasCancel.aAZ = CanvasCancelRetry.aAZ = false;
            canvas.aAZ = true;
            Button controlById = canvas.GetControlById<Button>("ButtonOk");
            if (controlById != null)
            {
                controlById.Clicked = OnOkClicked;
            }
            controlById = canvas.GetControlById<Button>("ButtonCancel");
            if (controlById != null)
            {
                controlById.Clicked = OnCancelClicked;
            }
            controlById = canvas.GetControlById<Button>("ButtonRetry");
            if (controlById != null)
            {
                controlById.Clicked = OnRetryClicked;
            }
        }

        /// <summary>
        /// Returns at once while there is no manager or its check is not done.
        /// </summary>
        private void CheckUpdateManager()
        {
            if (updateManager == null || !updateManager.IsCheckDone())
            {
                return;
            }
            if (updateManager.HasVersionHistory())
            {
                UpdateManager.SetOnlineModeResult result = updateManager.SetOnlineMode();
                switch (result)
                {
                    case UpdateManager.SetOnlineModeResult.SUCCESS:
                        UpdateFinished = true;
                        j();
                        break;
                    case UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED:
                        RequestUpdate(() => HandleUpdateResult(result));
                        // On mobile the message key ends with the value of AppCore.GameLog.b(),
                        // and elsewhere with the platform name, e.g.
                        // StateCheckVersion.MAINBUNDLEUPDATE_REQUIRED.WEBPLAYER.
                        string text = ((AppCore.GameLog.GetPlatform() != MagicPlatform.MOBILE)
                            ? AppCore.GameLog.GetPlatform().ToString()
                            : AppCore.GameLog.b().ToString());
                        Text.A(Audio.Localizer.B("StateCheckVersion." + result + "." + text));
                        break;
                    case UpdateManager.SetOnlineModeResult.RESTART_REQUIRED:
                        RequestUpdate(() => HandleUpdateResult(result));
                        Text.A(Audio.Localizer.B("StateCheckVersion." + result + "." + (AppCore.GameLog.GetPlatform())));
                        break;
                    default:
                        AppCore.GameLog.Error("StateCheckVersion: UpdateManager.SetOnlineMode error");
                        break;
                }
                // Dropping the manager stops the polling, so the result is applied only once.
                updateManager = null;
            }
            else
            {
                if (!historyRequested)
                {
                    updateManager.RequestVersionHistory();
                    historyRequested = true;
                }
                else
                {
                    // History was requested but is still absent after the check: polling stops and
                    // the dialog offers a retry that restarts the whole check.
                    updateManager = null;
                    UpdateFinished = false;
                    RequestUpdate(RestartCheck);
                    Text.A(Audio.Localizer.B("StateCheckVersion.NotLatestVersionHistory"));
                }
            }
        }

        private void OnTimeout()
        {
            RequestUpdate(null);
        }

        private void OnOkClicked(Button f)
        {
            CloseWithoutUpdate();
        }

        private void OnCancelClicked(Button f)
        {
            CloseWithoutUpdate();
        }

        private void OnRetryClicked(Button f)
        {
            Retry();
        }
    }
}
