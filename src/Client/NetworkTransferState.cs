/*
 * Runs a queue of network commands over a server connection and shows a dialog only when the work
 * takes more than a second or fails. Enabling the state schedules showDialog and calls
 * startTransfer. startTransfer may first park the queue in savedCommands and log in again, then
 * opens a GhostserverProtocol through connectAction and enqueues the commands. OnCommandResult
 * counts finished commands and calls handleDone once all have finished without an error. OnEvent
 * turns connection events into dialog text and button canvases. Commands should be added while the
 * state is closed.
 */
using AdLoading;
using App.Ipc;
using App.Menus;
using App.Services;
using AppCore;
using Audio;
using b;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;

namespace Client
{
  using CommandQueue = AdLoading.Request;

  public class NetworkTransferState : State
  {

    #region Properties
    /// <summary>
    /// The queue is replaced rather than cleared, so a reference held in savedCommands keeps its
    /// contents.
    /// </summary>
    public CommandQueue Commands
    {
      get { return commands; }
      private set { commands = value; }
    }

    public bool IsWaiting
    {
      get { return isWaiting; }
      private set { isWaiting = value; }
    }

    /// <summary>
    /// True once the transfer has failed, been confirmed or been cancelled, and false again
    /// whenever startTransfer or a retry begins; while true, OnCommandResult will not call
    /// handleDone.
    /// </summary>
    public bool IsConnecting()
    {
      return isConnecting;
    }

    public GhostserverProtocol Request
    {
      get { return request; }
      private set { request = value; }
    }
    #endregion


    #region Members
    public Canvas CanvasCancel;
    public Canvas CanvasCancelRetry;
    public Canvas CanvasOk;

    public string CustomMessage;

    public bool HandlesConnectionEvents;

    public Text Text;

    /// <summary>
    /// Holds the caller's queue while a relogin runs in Commands; OnEvent restores it on
    /// ConnectedEvent, or handleDone does.
    /// </summary>
    private CommandQueue savedCommands;

    /// <summary>
    /// Run by the OK and Cancel buttons and the back key; handleOk by default, switched to
    /// handleOkFatal on an invalid-version error.
    /// </summary>
    private Action confirmAction;

    private Canvas activeCanvas;

    /// <summary>
    /// Opens a new connection; when null, startTransfer reuses the existing Request.
    /// </summary>
    private Action connectAction;

    /// <summary>
    /// Compared with the queue size in OnCommandResult to detect that every command has finished.
    /// </summary>
    private int completedCount;

    private CommandQueue commands;

    private bool isWaiting;

    private bool isConnecting;

    private GhostserverProtocol request;

    /// <summary>
    /// Starts true and is set true again by OnDisable2, so the first Enqueue of a new run drops the
    /// queue left from the previous run.
    /// </summary>
    private bool resetOnAdd = true;
    #endregion

    #region Callbacks
    public override void Awake()
    {
      base.Awake();

      Commands = new CommandQueue();
      savedCommands = null;
    }
    #endregion

    #region Methods
    public override void OnChildClosed(ControlNode state)
    {
      base.OnChildClosed(state);

      // Finishing the version check also finishes this state.
      if (state is CheckVersionState)
        base.j();
    }

    public override void OnDisable2()
    {
      Scheduler.ClearAll();

      MenuBarState.SetMenuBarVisible((State)c(), true);
      
      base.OnDisable2();

      connectAction = null;
      completedCount = 0;
      resetOnAdd = true;
      HandlesConnectionEvents = false;
      CustomMessage = string.Empty;
    }

    /// <summary>
    /// Input is blocked and the dialog is delayed by one second, so a quick transfer finishes
    /// without showing anything; showDialog unblocks input.
    /// </summary>
    public override void OnEnable2()
    {
      base.OnEnable2();

      Activate(true);
      Modal = false;

      IsWaiting = false;
      BlockInput(true);

      confirmAction = handleOk;

      Scheduler.ScheduleSeconds(showDialog, 1d);

      startTransfer();
    }

    public override void OnEvent(object s, ref bool handled)
    {
      base.OnEvent(s, ref handled);

      // With HandlesConnectionEvents set, these events end the state at once without a dialog; a
      // CommandErrorEvent leaves the connection open.
      if (HandlesConnectionEvents && (s is DisconnectedEvent || s is AuthEvent || s is ConnectionErrorEvent ||
          s is CommandErrorEvent))
      {
        if (!(s is CommandErrorEvent))
          deactivateNetworkHelper();

        isConnecting = true;
        handleDone();
      }
      else if (Commands.GetCommandCount() == 0 && s is ConnectedEvent)
      {
        // Switch back to login saved execution stack:
        if (savedCommands != null && savedCommands.GetCommandCount() > 0)
        {
          GameLog.Log(LogCat.NETWORK, "StateNetworkTransfer: relogin successfull", null);

          // A ConnectedEvent with an empty queue follows a relogin, because startTransfer moved
          // the real queue into savedCommands; with connectAction cleared, startTransfer sends it
          // over the logged-in Request.
          Commands = savedCommands;

          savedCommands = null;

          connectAction = null;
          completedCount = 0;
          startTransfer();
        }
        else
          handleDone();
      }
      else if (s is DisconnectedEvent)
      {
        isConnecting = true;
        showDialog();

        Text.A(Localizer.B(Text.GetTextKey() + ".ConnectFailed"));
        setCanvas(CanvasOk);
      }
      else if (s is AuthEvent)
      {
        isConnecting = true;
        showDialog();

        Text.A(Localizer.B(Text.GetTextKey() + ".ConnectionClosed"));
        setCanvas(CanvasOk);

      }
      else if (s is ConnectionErrorEvent)
      {
        isConnecting = true;
        showDialog();

        Text.A(Localizer.B(Text.GetTextKey() + ".ConnectionError"));
        // The Retry canvas appears only when the request reports a retry state; its button calls
        // resetFromCommand.
        if (Request.IsRetryState())
          setCanvas(CanvasCancelRetry);
        else
          setCanvas(CanvasOk);
      }
      else if (s is CommandErrorEvent)
      {
        CommandErrorEvent x = s as CommandErrorEvent;

        isConnecting = true;
        showDialog();

        Text.A(x.ErrorMessage);
        setCanvas(CanvasOk);

        if (x.ErrorCode == NetworkCommand.ErrorCodes.ERROR_INVALIDVERSION)
          confirmAction = handleOkFatal;
      }

      // Every error branch above sets isConnecting, so an error leaves the state inactive.
      if (IsConnecting())
        Activate(false);
    }

    public override void HandleBackKey(ref bool handled)
    {
      handled = true;

      // The key is always consumed, but confirmAction runs only when the active canvas has an
      // enabled ButtonCancel whose aAZ flag is set.
      Button btn = activeCanvas != null ? activeCanvas.GetControlById<Button>("ButtonCancel") : null;
      if (btn != null && btn.Enabled() && btn.aAZ)
        confirmAction();
    }

    public override void OnCommandResult(object s)
    {
      NetworkCommand ns = (NetworkCommand)s;
      // Only results for commands in the current queue are counted. Example: with three queued
      // commands and no errors, the third result brings completedCount to 3 and handleDone runs.
      for (int i = 0; i < Commands.GetCommandCount(); ++i)
      {
        if (Commands.GetCommand(i) == ns)
        {
          ++completedCount;

          if (ns.HasError())
          {
            showDialog();
            isConnecting = true;
            Text.A(ns.GetErrorMessage());
            setCanvas(CanvasOk);
          }
          else if (ns is EditionStatsRequest)
            GetState<AdSlotRegistry>().OnStatsSent();

          break;
        }
      }

      if (!IsConnecting() && Commands.GetCommandCount() > 0 && Commands.GetCommandCount() == completedCount)
        handleDone();

      base.OnCommandResult(s);
    }
    #endregion

    #region Interface
    public void AddCommand(NetworkCommand c)
    {
      // The error is only logged; the command is still enqueued.
      if (IsOpen())
        GameLog.Error("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");

      Enqueue(c);
    }

    public void Login(string username, string password)
    {
      PrepareLogin(username, password, false);
    }

    public void AddRegisterCommand(RegisterData n)
    {
      if (IsOpen())
        GameLog.Error("StateNetworkTransfer.AddCommandRegister: don't add commands, if the state is active!");

      // Registration replaces any pending work; the warning appears only when commands were added
      // during this run.
      if (Commands.GetCommandCount() > 0)
      {
        if (!resetOnAdd)
          GameLog.LogWarning("StateNetworkTransfer.SetActionRegister: pending client commands detected -> clearing", null);

        Commands = new CommandQueue();
        savedCommands = null;
      }

      connectAction = defaultAction;
      Commands.AddCommand(new CreateAccountCommand(GetState<NetworkTransferState>(), n));
      resetOnAdd = false;
    }

    public void AddOfflineCommand(NetworkCommand c)
    {
      if (IsOpen())
        GameLog.Error("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");

      connectAction = defaultAction;
      Enqueue(c);
    }

    /// <summary>
    /// Returns the first match in queue order, or null.
    /// </summary>
    public TType GetCommand<TType>() where TType : NetworkCommand
    {
      for (int i = 0; i < Commands.GetCommandCount(); ++i)
      {
        if (Commands.GetCommand(i) is TType)
          return Commands.GetCommand(i) as TType;
      }

      return null;
    }

    public List<TType> GetCommands<TType>() where TType : NetworkCommand
    {
      List<TType> result = new List<TType>();

      for (int i = 0; i < Commands.GetCommandCount(); ++i)
      {
        if (Commands.GetCommand(i) is TType)
          result.Add(Commands.GetCommand(i) as TType);
      }

      return result;
    }

    public bool HasNoCommands()
    {
      return Commands.GetCommandCount() == 0;
    }

    public bool HasLoginCommand()
    {
      return GetCommand<CreateAccountCommand>() != null;
    }
    #endregion

    #region Helper
    /// <summary>
    /// Closes any previous request before opening a new one that carries the credentials and client
    /// details.
    /// </summary>
    private void connectWithLogin(string username, string password)
    {
      deactivateNetworkHelper();

      EditionState n = GetState<EditionState>();
      Request = new GhostserverProtocol(new HttpConnection(this), ((AppConfigLoader)n).GetServerUrl(), 0);
      
      XmlUserConfig u = GetState<UserConfigState>().b();
      Request.Nickname = username;
      Request.Password = password;
      Request.ClientVersion = n.GetClientVersion();
      Request.ClientDeviceId = GameLog.GetDeviceId();
      Request.ClientDevice = DeviceInfo.GetDeviceName();
      Request.ClientName = n.Edition.Id;
      Request.ClientLanguage = u.Language;
      Request.ClientPlatform = string.Empty;
      Request.SocialId = string.Empty;
      Request.SocialName = string.Empty;
      Request.SocialNetworkType = 1;
      
      Request.Open(true);
    }

    private void defaultAction()
    {
      deactivateNetworkHelper();

      EditionState n = GetState<EditionState>();
      Request = new GhostserverProtocol(new HttpConnection(this), ((AppConfigLoader)n).GetServerUrl(), 0);

      Request.Open(false);
    }

    private void Enqueue(NetworkCommand c)
    {
      // A null command is ignored; setting Owner to this state lets its result reach
      // OnCommandResult.
      if (c != null)
      {
        c.Owner = this;

        if (resetOnAdd)
        {
          Commands = new CommandQueue();
          savedCommands = null;
          resetOnAdd = false;
        }

        Commands.AddCommand(c);
      }
    }

    /// <summary>
    /// keepExecuteStack is true only for the relogin in startTransfer, which runs while the state
    /// is open. Pending commands are discarded, so a caller that needs them must save them first.
    /// </summary>
    private void PrepareLogin(string username, string password, bool keepExecuteStack)
    {
      if (!keepExecuteStack && IsOpen())
        GameLog.Error("StateNetworkTransfer.AddCommandLogin: don't add commands, if the state is active!");

      if (Commands.GetCommandCount() > 0)
      {
        if (!resetOnAdd)
        {
          resetOnAdd = false;
          GameLog.LogWarning("StateNetworkTransfer.AddCommandLogin: pending client commands detected -> clearing", null);
        }


        Commands = new CommandQueue();
        savedCommands = null;
      }

      // The lambda captures the credentials; the connection opens only when startTransfer runs it.
      connectAction = () => connectWithLogin(username, password);
    }

    private void resetFromCommand()
    {
      setCanvas(CanvasCancel);

      // Without a Request, only the canvas changes. With queued commands the request resends them;
      // otherwise the transfer restarts.
      if (Request != null)
      {
        Text.A(!string.IsNullOrEmpty(CustomMessage) ? CustomMessage : Localizer.B(Text.GetTextKey()));
        isConnecting = false;
        Activate(true);

        if (Commands.GetCommandCount() > 0)
          Request.Retry();
        else
          startTransfer();
      }
    }

    private void deactivateNetworkHelper()
    {
      if (Request != null)
      {
        Request.Close();
        Request = null;
      }
    }

    private void handleDone()
    {
      // Restoring the parked queue lets callers read results with GetCommand after a relogin.
      if (savedCommands != null)
      {
        Commands = savedCommands;
        savedCommands = null;
      }

      Scheduler.ClearAll();

      base.j();
    }

    private void handleOk()
    {
      deactivateNetworkHelper();

      isConnecting = true;
      IsWaiting = true;

      handleDone();
    }

    /// <summary>
    /// Instead of finishing, the state requests the version history and opens a CheckVersionState
    /// child; OnChildClosed finishes the state when that child closes.
    /// </summary>
    private void handleOkFatal()
    {
      deactivateNetworkHelper();

      isConnecting = true;
      IsWaiting = true;

      GetState<UpdateManager>().RequestVersionHistory();
      AddChild<CheckVersionState>().RequestUpdate(null);
    }

    private void startTransfer()
    {
      isConnecting = false;
      Activate(true);

      // With no connection to open and no commands, there is nothing to do, so the state finishes
      // at once.
      if (connectAction == null && Commands.GetCommandCount() == 0)
      {
        handleDone();
        return;
      }

      if (connectAction == null && Commands.GetCommandCount() > 0)
      {
        // A missing or unusable request with a non-default profile triggers a relogin using the
        // stored credentials. Commands is left empty, so nothing is enqueued now and OnEvent
        // resumes the parked queue on ConnectedEvent.
        if (Request == null || !Request.Name())
        {
          XmlProfile profile = GetState<ProfileManager>().GetConfig();
          if (!profile.IsDefaultProfile)
          {
            GameLog.Log(LogCat.NETWORK, "StateNetworkTransfer: relogin necessary", null);
            savedCommands = Commands;

            Commands = new CommandQueue();

            PrepareLogin(profile.Player.Nickname, profile.Player.Password, true);
          }
        }
      }

      if (connectAction != null)
        connectAction();

      completedCount = 0; // You have to reset the counter, if the execution starts anew

      if (Request != null && Commands.GetCommandCount() > 0)
        Request.Enqueue(Commands);
    }

    private void showDialog()
    {
      // Returns when the state is closed or the layout is already loaded, so the delayed call and
      // the error paths build the dialog only once.
      if (!IsOpen() || base.GetLayout() != null)
        return;

      MenuBarState.SetMenuBarVisible((State)c(), false);
      base.SetLayout(GuiReader.Read(this, "StateNetworkTransfer"));

      if (base.GetLayout() != null)
        base.GetLayout().Show();

      setCanvas(CanvasCancel);

      if (!string.IsNullOrEmpty(CustomMessage))
        Text.A(CustomMessage);

      BlockInput(false);
      Modal = true;
    }

    private void setCanvas(Canvas c)
    {
      // Only the chosen canvas stays visible, and its buttons are rewired each time it is chosen.
      CanvasOk.aAZ = CanvasCancel.aAZ = CanvasCancelRetry.aAZ = false;
      c.aAZ = true;
      activeCanvas = c;

      Button n = c.GetControlById<Button>("ButtonOk");
      
      if (n != null)
        n.Clicked = HandleButtonOk;

      n = c.GetControlById<Button>("ButtonCancel");
      
      if (n != null)
        n.Clicked = HandleButtonCancel;

      n = c.GetControlById<Button>("ButtonRetry");

      if (n != null)
        n.Clicked = HandleButtonRetry;
    }

    private void HandleButtonOk(Button c)
    {
      confirmAction();
    }

    private void HandleButtonCancel(Button c)
    {
      confirmAction();
    }

    private void HandleButtonRetry(Button c)
    {
      resetFromCommand();
    }
    #endregion
  }

}
