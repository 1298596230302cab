using System;
using System.Collections.Generic;
using AppCore;
using UnityEngine;

namespace Audio
{
	// The game's root state and its one MonoBehaviour in the scene: it enables the state tree, pumps it every
	// frame, draws its layouts in the GUI pass, and disables it at the end.
	public partial class AppHost : State
	{
		// the launch parameters: "-name value" or "name=value"; "" when not given
		public class LaunchParameters
		{
			public string Get(string name)
			{
				// A null result becomes "", so callers can test Length without a null check.
				return GameLog.GetLaunchArgument(name) ?? string.Empty;
			}
		}

		/// <summary>
		/// Set by OnEnable; null before the host is first enabled.
		/// </summary>
		private static AppHost instance;
		public LaunchParameters PD = new LaunchParameters();
		private bool running;

		public static AppHost Get()
		{
			return instance;
		}

		// the debug shortcuts are on in a debug build
		public static bool DebugShortcutsEnabled()
		{
			return Debug.isDebugBuild;
		}

		// a new version was installed: the game must be started again
		public static void QuitForRestart()
		{
			GameLog.Log(LogCat.STATE, "restart required");
			GameLog.Quit();
		}

		public virtual string ProfileExchangeServer
		{
			get { return string.Empty; }
		}

		// the game's own automated walk through the menus
		public virtual void StartMenuWalk()
		{
		}

		public virtual void CheckDebugShortcut()
		{
		}

		// Unity's messages
		public override void OnEnable()
		{
			// A second enable does nothing, so the host is added to the node only once;
			// OnApplicationQuit clears the flag.
			if (running) {
				return;
			}
			running = true;
			if (Pc == null) {
				Pc = ScriptableObject.CreateInstance<GUISkin>();
			}
			instance = this;
			GetNode().AddChild(this);
			// A "walk" argument wins over batch mode: the menu walk starts and no validator is
			// added.
			if (PD.Get("walk").Length > 0) {
				StartMenuWalk();
			} else if (GameLog.IsBatchMode()) {
				App.Menu.RaceState validator = GetState<App.Menu.RaceState>();
				// The user and password arguments are "" when not given.
				validator.TrackLabel = PD.Get("user");
				validator.TrackDisplayName = PD.Get("password");
				AddChild(validator);
			}
		}

		public override void Update()
		{
			// Input and the pending action come before the key events and the pump, so the states
			// pumped this frame see them.
			RootNode.ReadInput();
			RootNode.RunPendingAction();
			CheckDebugShortcut();
			if (Input.GetKeyDown(KeyCode.Escape)) {
				ControlNode.Broadcast(new EscapeKeyPress(), true);
			}
			if (Input.GetKeyDown(KeyCode.Return)) {
				ControlNode.Broadcast(new EnterKeyPress(), true);
			}
			Loader.Step();
			foreach (ControlNode node in GetNode().Subtree()) {
				State state = node as State;
				if (state != null) {
					// The host itself is pumped with false, every other state with true.
					state.Pump(state != this);
				}
			}
		}

		public void OnGUI()
		{
			foreach (ControlNode node in GetNode().Subtree()) {
				State state = node as State;
				if (state != null) {
					state.Draw();
				}
			}
		}

		public override void OnApplicationQuit()
		{
			// Runs only after an enable, and only once until the next one.
			if (!running) {
				return;
			}
			running = false;
			foreach (ControlNode node in GetNode().Subtree()) {
				State state = node as State;
				// Every state but the host is told of the quit before the children are closed.
				if (state != null && state != this) {
					state.OnApplicationQuit();
				}
			}
			GetNode().CloseChildren();
		}
	}
}
