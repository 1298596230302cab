using System;
using System.Collections.Generic;
using Audio;
using UnityEngine;

public delegate bool BoolCallback();

public enum ChildOptions
{
	None
}

public enum LoadingPhase
{
	BUNDLES,
	POSTACTIONS,
	FINISHED
}

// Sent down the tree once the requested bundles are loaded and the loading stages have run.
public class LoadCompleteEvent
{
}

// A node of the state tree: parent, children, events sent down the tree, and the loading of bundles and stages.
public class ControlNode : AssetContext
{
	public class SharedState
	{
		public bool InputLocked;
	}

	// Bundles requested by the states, then the named loading stages, each run every frame until it answers true.
	public class LoadQueue
	{
		private class Stage
		{
			public State Owner;
			public string Name;
			public BoolCallback Callback;
			public bool Started;
		}

		public Func<string, bool> BundleHandler;
		private readonly Queue<string> bundles = new Queue<string>();
		private readonly List<Stage> stages = new List<Stage>();
		/// <summary>
		/// Starts true, so nothing is broadcast until a bundle or stage is requested. After that it
		/// is sent once per batch of requests.
		/// </summary>
		private bool completeSent = true;

		public LoadingPhase Phase
		{
			get { return bundles.Count > 0 ? LoadingPhase.BUNDLES : stages.Count > 0 ? LoadingPhase.POSTACTIONS : LoadingPhase.FINISHED; }
		}

		public void RequestBundle(string id)
		{
			bundles.Enqueue(id);
			completeSent = false;
		}

		public void AddStage(State owner, string name, BoolCallback callback)
		{
			stages.Add(new Stage { Owner = owner, Name = name, Callback = callback });
			completeSent = false;
		}

		/// <summary>
		/// completeSent is left as it was, so cancelling a pending load still broadcasts
		/// LoadCompleteEvent on the next Step with empty queues.
		/// </summary>
		public void Cancel()
		{
			bundles.Clear();
			stages.Clear();
		}

		public void Step()
		{
			if (bundles.Count > 0) {
				// Only one bundle per Step. A failed bundle is logged and dropped, not retried.
				string id = bundles.Dequeue();
				if (BundleHandler != null && !BundleHandler(id)) {
					AppCore.GameLog.LogWarning("could not load bundle " + id);
				}
				return;
			}
			if (stages.Count > 0) {
				Stage stage = stages[0];
				if (!stage.Started) {
					stage.Started = true;
					stage.Owner.StageStarted(stage.Name);
				}
				// A stage stays at the head, holding back later stages, until its callback returns
				// true.
				if (stage.Callback()) {
					stages.Remove(stage);
				}
				return;
			}
			if (!completeSent) {
				completeSent = true;
				Broadcast(new LoadCompleteEvent(), true);
			}
		}
	}

	public static readonly SharedState Shared = new SharedState();
	public static readonly LoadQueue Loader = new LoadQueue();
	protected static RootNode root;

	private ControlNode parent;
	private readonly List<ControlNode> children = new List<ControlNode>();
	private bool live;

	// the root of the tree
	public static ControlNode GetNode()
	{
		if (root == null) {
			GameObject holder = new GameObject("RootNode");
			holder.SetActive(false);
			root = holder.AddComponent<RootNode>();
		}
		return root;
	}

	public LoadingPhase GetPhase() { return Loader.Phase; }

	public ControlNode c() { return parent; }
	public ControlNode GetParent() { return parent; }

	public IEnumerable<ControlNode> Children
	{
		// A copy, so callers may change the tree while iterating.
		get { return children.ToArray(); }
	}

	public bool IsSet
	{
		// Walks up to the root on every call.
		get { return this == root || (parent != null && parent.IsSet); }
	}

	public virtual ControlNode AddChild(ControlNode child)
	{
		// Adding a child to its own parent changes nothing, not even its position.
		if (child.parent == this) {
			return child;
		}
		if (child.parent != null) {
			child.parent.RemoveChild(child);
		}
		child.parent = this;
		children.Add(child);
		// Only a parent reachable from the root enables the new child.
		if (IsSet) {
			child.EnableTree();
		}
		return child;
	}

	public void AddChildBefore(ControlNode child, ControlNode before)
	{
		AddChild(child);
		// If before is not a child, the new child stays last. It is enabled before it is moved.
		int index = children.IndexOf(before);
		if (index >= 0) {
			children.Remove(child);
			children.Insert(index, child);
		}
	}

	// removes the child (and its subtree) from the tree
	public void RemoveChild(ControlNode child)
	{
		if (child == null || child.parent != this) {
			return;
		}
		// The child is disabled while still linked, then unlinked. Detach then drops its whole
		// subtree.
		child.DisableTree();
		children.Remove(child);
		child.parent = null;
		child.Detach();
	}

	public void CloseChildren()
	{
		for (int i = children.Count - 1; i >= 0; i--) {
			// A removal runs virtual Disable code that may change this list, so the index is
			// checked again.
			if (i < children.Count) {
				RemoveChild(children[i]);
			}
		}
	}

	public ControlNode FindChild(Predicate<ControlNode> match)
	{
		// Depth-first over the live list, so match must not change the tree.
		foreach (ControlNode child in children) {
			if (match(child)) {
				return child;
			}
			ControlNode found = child.FindChild(match);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	public void DoForAllDescendants(Action<ControlNode> action)
	{
		foreach (ControlNode child in children.ToArray()) {
			action(child);
			child.DoForAllDescendants(action);
		}
	}

	// a node that leaves the tree takes its subtree with it: reopened, it starts without the old children
	private void Detach()
	{
		foreach (ControlNode node in children) {
			node.parent = null;
			node.Detach();
		}
		children.Clear();
	}

	// enables the node once, then its children; a child added meanwhile is enabled only once
	private void EnableTree()
	{
		// The live flag keeps Enable and Disable from running twice on the same node.
		if (!live) {
			live = true;
			Enable();
		}
	}

	private void DisableTree()
	{
		if (live) {
			live = false;
			Disable();
		}
	}

	protected virtual void Enable()
	{
		foreach (ControlNode child in children.ToArray()) {
			child.EnableTree();
		}
	}

	protected virtual void Disable()
	{
		// Children are disabled in reverse order of adding.
		for (int i = children.Count - 1; i >= 0; i--) {
			children[i].DisableTree();
		}
	}

	// the nodes of the subtree, parents before their children
	public List<ControlNode> Subtree()
	{
		List<ControlNode> nodes = new List<ControlNode> { this };
		foreach (ControlNode child in children.ToArray()) {
			nodes.AddRange(child.Subtree());
		}
		return nodes;
	}

	public virtual void OnEvent(object evt, ref bool handled)
	{
	}

	// sends the event down the tree, the latest and deepest nodes first, until a node marks it handled
	public static void Broadcast(object evt, bool broadcast)
	{
		bool handled = false;
		Deliver(GetNode(), evt, ref handled);
	}

	public static void SendMessage(object evt, bool broadcast) { Broadcast(evt, broadcast); }
	public static void FireEvent(object evt, bool broadcast) { Broadcast(evt, broadcast); }

	private static void Deliver(ControlNode node, object evt, ref bool handled)
	{
		// Children go last-added first, and each subtree is served before its parent. The index is
		// checked again because a handler may remove children while the loop runs.
		for (int i = node.children.Count - 1; i >= 0 && !handled; i--) {
			if (i < node.children.Count) {
				Deliver(node.children[i], evt, ref handled);
			}
		}
		// A node taken out of the tree during delivery no longer receives the event.
		if (!handled && node.IsSet) {
			node.OnEvent(evt, ref handled);
		}
	}
}
