using System;
using System.Collections.Generic;
using System.Linq;
using App.Ipc;
using AppCore;
using UnityEngine;

// A state of the game's state tree: one instance per type (GetState<T>), enabled when added to the tree
// (OnEnable2 then OnLateEnable), pumped every frame while in the tree, disabled when closed (OnDisable2).
// The callers' short names j() = Close() and c() = GetParent() stand beside the readable ones; qC is the state
// that changed to this one.
public partial class State : ControlNode
{
	private static readonly List<State> instances = new List<State>();
	private static int blockedStates;

	// told of every state enabled or disabled
	public static IStateListener StateListener;

	public Scheduler Scheduler = new Scheduler();
	public bool Modal;
	public State qC;
	private bool inputBlocked;
	private bool activated = true;
	private bool closing;
	private static int opened;
	private int openedAt;

	public State()
	{
		// Every instance joins the list that GetState and IsBlocked search.
		instances.Add(this);
	}

	// the state of type T, or of a subclass of T; made when there is none yet
	public static T GetState<T>() where T : State
	{
		T found = null;
		foreach (State state in instances) {
			T candidate = state as T;
			// A state in the tree wins over one out of it. Otherwise the later instance in the
			// list wins.
			if (candidate != null && (found == null || candidate.IsSet || !found.IsSet)) {
				found = candidate;
			}
		}
		if (found == null) {
			Type type = Made(typeof(T));
			GameObject holder = new GameObject(type.Name);
			// The holder is inactive, so Unity does not call Awake on AddComponent; it is called
			// here instead.
			holder.SetActive(false);
			found = (T)holder.AddComponent(type);
			found.Awake();
		}
		return found;
	}

	// the type made for GetState<T>: as in the game's scene, the one state that stands for T is its only leaf subclass
	private static Type Made(Type type)
	{
		List<Type> concrete = type.Assembly.GetTypes().Where(t => type.IsAssignableFrom(t) && t != type && !t.IsAbstract && !t.ContainsGenericParameters).ToList();
		// For T with B : T and C : B, C is the only leaf and is made. With two leaves, or none, T
		// itself is made.
		List<Type> leaves = concrete.Where(t => !concrete.Any(other => other != t && t.IsAssignableFrom(other))).ToList();
		return leaves.Count == 1 ? leaves[0] : type;
	}

	public static bool IsTransitioning()
	{
		return blockedStates > 0;
	}

	public static bool HasModalInput()
	{
		return Shared.InputLocked;
	}

	public override void Awake()
	{
	}

	public virtual void Start()
	{
	}

	public virtual void OnEnable2()
	{
	}

	protected virtual void OnLateEnable()
	{
	}

	public virtual void OnDisable2()
	{
	}

	public virtual void OnChildClosed(ControlNode child)
	{
	}

	public virtual void OnCommandResult(object result)
	{
	}

	public virtual void OnApplicationQuit()
	{
	}

	public virtual void HandleCallback()
	{
	}

	// the back key reached this state
	public virtual void HandleBackKey(ref bool handled)
	{
	}

	// per-frame hooks, called in this order while the state is in the tree; Update(ref) while it shows a layout
	public virtual void Update(ref bool updateChildren)
	{
	}

	public virtual void Update()
	{
	}

	public virtual void HandleInput()
	{
	}

	public virtual void C()
	{
		UpdateMenu();
	}

	public virtual void UpdateMenu()
	{
	}

	public virtual void UpdateHint()
	{
	}

	public virtual void UpdateStateMachine()
	{
	}

	public virtual void ThrottleFrame()
	{
	}

	public virtual void UpdateRace()
	{
	}

	public virtual void Tick()
	{
	}

	public virtual void PrepareAvatarModel()
	{
	}

	// a named loading stage is starting
	protected virtual void OnStageNamed(string name)
	{
	}

	public void StageStarted(string name)
	{
		Run("OnStageNamed", () => OnStageNamed(name));
	}

	// the scene node was put in place (AddLooseNode)
	protected virtual void OnSceneNodeAdded(string name)
	{
	}

	public override void OnEvent(object evt, ref bool handled)
	{
		if (evt is EscapeKeyPress || evt is EnterKeyPress) {
			LayoutInput(evt, ref handled);
			if (!handled && evt is EscapeKeyPress) {
				HandleBackKey(ref handled);
			}
		}
	}

	partial void LayoutInput(object evt, ref bool handled);

	partial void LayoutUpdate();

	partial void LayoutDraw();

	partial void LayoutRelease();

	protected override void Enable()
	{
		// The rising count orders open states, so IsBlocked can find the most recently opened
		// modal.
		openedAt = ++opened;
		closing = false;
		activated = true;
		Run("OnEnable2", OnEnable2);
		Run("OnLateEnable", OnLateEnable);
		if (StateListener != null) {
			StateListener.OnStateEnabled(this);
		}
		base.Enable();
	}

	protected override void Disable()
	{
		// Set for the whole teardown, so Draw and IsReady skip the state while its hooks run.
		closing = true;
		base.Disable();
		Run("OnDisable2", OnDisable2);
		LayoutRelease();
		Scheduler.ClearAll();
		// Releases this state's share of the blocked count, so IsTransitioning does not stay true
		// after a close.
		SetInputEnabled(true);
		if (StateListener != null) {
			StateListener.OnStateDisabled(this);
		}
		closing = false;
	}

	// runs a hook as Unity runs a script's message: an exception is logged and the caller goes on
	private void Run(string hook, Action action)
	{
		try {
			// Keeps one failing hook from stopping the rest of the frame or of the enable and
			// disable sequences.
			action();
		} catch (Exception ex) {
			GameLog.LogError(GetType().Name + "." + hook + ": " + ex);
		}
	}

	// one frame of this state
	public void Pump(bool self)
	{
		// The scheduler runs before the IsSet check, so it runs even for a state out of the tree.
		Run("Scheduler", Scheduler.Update);
		if (!IsSet) {
			return;
		}
		// The Update hooks run only when self is true; the rest run either way.
		if (self) {
			Run("Update", Update);
			if (GetLayout() != null) {
				Run("Update", () => { bool updateChildren = true; Update(ref updateChildren); });
			}
		}
		Run("HandleInput", HandleInput);
		Run("C", C);
		Run("UpdateHint", UpdateHint);
		Run("UpdateStateMachine", UpdateStateMachine);
		Run("ThrottleFrame", ThrottleFrame);
		Run("UpdateRace", UpdateRace);
		Run("Tick", Tick);
		Run("PrepareAvatarModel", PrepareAvatarModel);
		Run("Layout", () => LayoutUpdate());
	}

	public void Draw()
	{
		if (IsSet && !closing) {
			Run("OnGUI", () => LayoutDraw());
		}
	}

	public T AddChild<T>() where T : State
	{
		return (T)AddChild(GetState<T>());
	}

	public T AddChild<T>(ChildOptions options) where T : State
	{
		return AddChild<T>();
	}

	public State AddChild(State child)
	{
		return (State)base.AddChild(child);
	}

	public State ChangeState(State next)
	{
		ControlNode parent = c();
		// Without a parent nothing changes and next is returned as it is. Changing to itself does
		// nothing.
		if (parent == null || next == this) {
			return next;
		}
		// qC records where the change came from. This state is removed before next is added.
		next.qC = this;
		parent.RemoveChild(this);
		parent.AddChild(next);
		return next;
	}

	public T ChangeState<T>() where T : State
	{
		return (T)ChangeState(GetState<T>());
	}

	public void Close()
	{
		ControlNode parent = c();
		if (parent == null) {
			return;
		}
		parent.RemoveChild(this);
		State parentState = parent as State;
		if (parentState != null) {
			// The parent hears of the close only after the child is out of the tree.
			parentState.OnChildClosed(this);
		}
	}

	public void j() { Close(); }

	public bool IsOpen() { return IsSet; }
	public bool IsActive() { return IsSet && activated; }
	public void Activate(bool active) { activated = active; }
	public bool IsReady() { return IsSet && !closing; }
	public bool IsClosing() { return closing; }
	public bool IsExiting() { return closing; }

	public List<State> Modals
	{
		get { return Subtree().Skip(1).OfType<State>().Where(state => state.Modal).ToList(); }
	}

	// input is blocked while the state animates or is switched off (SetInputEnabled(false))
	public void SetInputEnabled(bool enabled)
	{
		// The count changes only when the value really changes, so repeated calls with the same
		// value never count twice.
		if (inputBlocked == enabled) {
			inputBlocked = !enabled;
			blockedStates += enabled ? -1 : 1;
		}
	}

	public void BlockInput(bool block) { SetInputEnabled(!block); }

	// input is blocked too while the last opened modal state lies over this one (not in this state's own subtree)
	public bool IsBlocked()
	{
		// Closing modals are skipped. Of the rest, the one with the highest openedAt is the top.
		State top = instances.Where(state => state.Modal && state.IsSet && !state.closing).OrderBy(state => state.openedAt).LastOrDefault();
		// A state inside the top modal's subtree stays usable.
		return inputBlocked || (top != null && !top.Subtree().Contains(this));
	}

	// another state lies over this one
	public bool IsObscured()
	{
		List<ControlNode> nodes = GetNode().Subtree();
		int index = nodes.IndexOf(this);
		// Only modal states after this one in the node order, and outside its own subtree, count.
		return index >= 0 && nodes.Skip(index + 1).OfType<State>().Any(state => state.Modal && !Subtree().Contains(state));
	}

	// puts a node of the named scene in place; the scenes are not here, so nothing is loaded
	public void AddLooseNode(string name, bool additive)
	{
		GameLog.Log(LogCat.STATE, GetType().Name + ": scene node '" + name + "' (no scenes are loaded)");
		OnSceneNodeAdded(name);
	}

	// requests a bundle; the loading overlay follows it through the loading phases
	public void RequestBundle(string bundleId)
	{
		Loader.RequestBundle(bundleId);
	}

	// a named loading stage: the callback runs every frame after the bundles until it answers true
	public void AddLoadingStage(string name, BoolCallback callback)
	{
		Loader.AddStage(this, name, callback);
	}

	// collects the scripts of type T that are awake in the scene into the list, calling register for each new one
	public void RegisterAwakeScriptList<T>(List<T> list, Action<T> register = null, Action<T> unregister = null) where T : UnityEngine.Object
	{
		// FindObjectsOfType finds only active objects. Objects already in the list are not
		// registered again.
		foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(T))) {
			T script = (T)found;
			if (!list.Contains(script)) {
				list.Add(script);
				if (register != null) {
					register(script);
				}
			}
		}
	}
}
