using System;
using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	// A control of a layout read from XML: its id, its place in the tree, its rect on the screen (from the layout's
	// anchors x/left, y/top, right, bottom, width, height, scaled from the layout's size to the screen), visibility,
	// tint, enable state and rotation. The layout's root lays out, draws and passes keys down the tree.
	public class Control
	{
		public string Id = string.Empty;
		public Rect Source;
		public Color Tint = Color.white;
		public bool Visible = true;
		public Action OnUpdate;
		public Action OnDeactivated;
		protected bool Resizing;
		protected Vector2 Scale = new Vector2(1f, 1f);
		private readonly State state;
		private Control parent;
		private List<Control> children = new List<Control>();
		private float? left, top, right, bottom, width, height;
		private Rect original;
		private bool enabled = true;
		private float rotation;
		private bool rotateAroundCenter;

		public Control(State state, XmlNode node)
		{
			this.state = state;
			// With no node, only the state is set: every anchor stays null, Id stays empty, and
			// the control is visible and enabled.
			if (node == null) {
				return;
			}
			GuiReader.GetOrSetAttribute(node, "id", out Id, string.Empty);
			// "x" wins over "left" and "y" wins over "top" when a node has both.
			left = Anchor(node, "x") ?? Anchor(node, "left");
			top = Anchor(node, "y") ?? Anchor(node, "top");
			right = Anchor(node, "right");
			bottom = Anchor(node, "bottom");
			width = Anchor(node, "width");
			height = Anchor(node, "height");
			GuiReader.GetOrSetAttribute(node, "visible", out Visible, true);
			GuiReader.GetOrSetAttribute(node, "enabled", out enabled, true);
		}

		/// <summary>
		/// The copy starts with no parent and an empty child list. Reference fields such as the
		/// callbacks are shared with the source.
		/// </summary>
		public Control(Control clone)
		{
			state = clone.state;
			Id = clone.Id;
			Source = clone.Source;
			Tint = clone.Tint;
			Visible = clone.Visible;
			OnUpdate = clone.OnUpdate;
			OnDeactivated = clone.OnDeactivated;
			Scale = clone.Scale;
			left = clone.left;
			top = clone.top;
			right = clone.right;
			bottom = clone.bottom;
			width = clone.width;
			height = clone.height;
			original = clone.original;
			enabled = clone.enabled;
			rotation = clone.rotation;
			rotateAroundCenter = clone.rotateAroundCenter;
		}

		/// <summary>
		/// Null when GetOrSetAttribute reports the attribute absent, so a missing anchor stays
		/// distinct from an anchor of 0.
		/// </summary>
		private static float? Anchor(XmlNode node, string name)
		{
			float value;
			return GuiReader.GetOrSetAttribute(node, name, out value, 0f) ? value : (float?)null;
		}

		// tree and names
		public State GetState() { return state; }
		public Control GetParent() { return parent; }
		public Control GetContainer() { return parent; }
		public Control GetRoot() { return parent == null ? this : parent.GetRoot(); }
		public Control GetRootState() { return GetRoot(); }
		public List<Control> GetChildren() { return children; }
		public string GetAlias() { return Id; }
		public void SetName(string name) { Id = name; }

		public string GetFullName()
		{
			// A control "ok" under "panel" under "root" gives "root.panel.ok".
			return parent == null ? Id : parent.GetFullName() + "." + Id;
		}

		public Control AddChild(Control child)
		{
			// A control sits in at most one child list. Re-adding a child to its own parent moves
			// it to the end, where it is drawn last and gets keys first.
			if (child.parent != null) {
				child.parent.children.Remove(child);
			}
			child.parent = this;
			children.Add(child);
			return child;
		}

		public void AddControl(Control child) { AddChild(child); }
		public void Add(Control child) { AddChild(child); }

		public T GetControlById<T>(string id) where T : Control
		{
			foreach (Control child in children) {
				// Depth-first in child order; the first match wins. A child whose id matches but
				// is not a T is still searched below.
				T found = (child.Id == id ? child as T : null) ?? child.GetControlById<T>(id);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Depth-first, each control before its descendants. This control itself is never included.
		/// </summary>
		public LinkedList<T> GetAllControlsByType<T>() where T : Control
		{
			LinkedList<T> found = new LinkedList<T>();
			foreach (Control child in children) {
				if (child is T) {
					found.AddLast((T)child);
				}
				foreach (T inner in child.GetAllControlsByType<T>()) {
					found.AddLast(inner);
				}
			}
			return found;
		}

		// a copy of the control, with copies of its children when deep; not yet in the tree
		public Control Clone(bool deep)
		{
			// MemberwiseClone shares reference fields. The child list is replaced so the copy does
			// not share it, and OnCloned lets subclasses copy what they own.
			Control copy = (Control)MemberwiseClone();
			copy.parent = null;
			copy.children = new List<Control>();
			copy.OnCloned();
			if (deep) {
				foreach (Control child in children) {
					copy.AddChild(child.Clone(true));
				}
			}
			return copy;
		}

		public Control Duplicate(bool deep) { return Clone(deep); }

		protected virtual void OnCloned()
		{
		}

		// visibility, tint, enable state
		public bool Active { get { return Visible; } set { Visible = value; } }
		public bool aAZ { get { return Visible; } set { Visible = value; } }
		public void SetActive(bool active) { Visible = active; }
		public bool IsActive() { return Visible; }
		public bool Enabled() { return enabled; }
		public void SetEnabled(bool value) { enabled = value; }

		// the layout is leaving the screen: its state is closing
		public bool IsOutgoing() { return state != null && state.IsClosing(); }

		// geometry: the rect on the screen, and the anchors in the layout's units
		public Rect GetRect() { return Source; }
		public Rect GetBounds() { return Source; }
		public Vector2 GetSize() { return new Vector2(Source.width, Source.height); }
		public Rect getOriginalRect() { return original; }
		public float GetX() { return Source.x; }
		public float GetWidth() { return Source.width; }
		public float GetHeight() { return Source.height; }
		public float? Left() { return left; }
		public float? Right() { return right; }
		public float? Top() { return top; }
		public float? Bottom() { return bottom; }
		public float? GetTop() { return top; }
		public float GetSpacing() { return original.height; }

		public void SetTop(float? value)
		{
			top = value;
			if (value.HasValue && parent != null) {
				// The value is in layout units from the parent's top. Parent y 100, value 20,
				// Scale.y 1.5 gives y 130, and the whole subtree moves with it.
				ShiftVertical(parent.Source.y + value.Value * Scale.y - Source.y);
			}
		}

		public void SetX(float x) { ShiftHorizontal(x - Source.x); }
		public void SetY(float y) { ShiftVertical(y - Source.y); }
		public void Left(float x) { SetX(x); }
		public void Top(float y) { SetY(y); }
		public void SetWidth(float value) { Source.width = value; }
		public void SetHeight(float value) { Source.height = value; }

		/// <summary>
		/// Children move by the same amount so they keep their offsets inside this control.
		/// </summary>
		public virtual void ShiftHorizontal(float x)
		{
			Source.x += x;
			foreach (Control child in children) {
				child.ShiftHorizontal(x);
			}
		}

		public virtual void ShiftVertical(float y)
		{
			Source.y += y;
			foreach (Control child in children) {
				child.ShiftVertical(y);
			}
		}

		// the size a control has when its layout gives none
		protected void Resize(int defaultWidth, int defaultHeight)
		{
			// A size from the layout always wins over the default.
			width = width ?? defaultWidth;
			height = height ?? defaultHeight;
		}

		// fits the rect to the given offsets of its corners
		public void ExpandControl(Vector2 topLeft, Vector2 bottomRight, bool keepChildren, string reason)
		{
			// Only this rect changes; anchors and children stay as they are. topLeft (-2,-2) with
			// bottomRight (2,2) grows it by 2 on each side.
			Source = Rect.MinMaxRect(Source.xMin + topLeft.x, Source.yMin + topLeft.y, Source.xMax + bottomRight.x, Source.yMax + bottomRight.y);
		}

		public void SetRotation(float angle, bool aroundCenter)
		{
			rotation = angle;
			rotateAroundCenter = aroundCenter;
		}

		public void Rotate(float angle, bool aroundCenter) { SetRotation(angle, aroundCenter); }

		// the pointer, in GUI coordinates
		public static Vector2 GetMousePosition() { return RootNode.MousePosition; }
		public static Vector2 MousePosition() { return RootNode.MousePosition; }

		public bool IsHitTest(Vector2 point) { return Visible && Source.Contains(point); }
		public bool IsMouseOver() { return IsHitTest(GetMousePosition()); }

		// the pointer went down on the control in this frame
		public bool Feedback()
		{
			return enabled && Input.GetMouseButtonDown(0) && IsMouseOver();
		}

		// the layout of the subtree: the rect from the anchors inside the parent's rect, then the children
		protected virtual void OnResize(int maxWidth, int maxHeight)
		{
			// The root lays out over the given size and gets its scale from the layout's width and
			// height. Layout width 480 on a 960-pixel screen gives Scale.x 2. Every descendant
			// uses the root's scale, so anchors stay in layout units.
			Rect area = parent == null ? new Rect(0f, 0f, maxWidth, maxHeight) : parent.Source;
			Scale = parent != null ? parent.Scale : new Vector2(width.HasValue ? maxWidth / width.Value : 1f, height.HasValue ? maxHeight / height.Value : 1f);
			float areaWidth = area.width / Scale.x;
			float areaHeight = area.height / Scale.y;
			// Both side anchors stretch the control. areaWidth 480, left 10, right 20 gives w 450.
			// Without both, the width attribute is used, else the whole area.
			float w = left.HasValue && right.HasValue ? areaWidth - left.Value - right.Value : width ?? areaWidth;
			float hgt = top.HasValue && bottom.HasValue ? areaHeight - top.Value - bottom.Value : height ?? areaHeight;
			// Without left, x is measured back from the right edge; with neither, x is 0.
			float x = left ?? (right.HasValue ? areaWidth - right.Value - w : 0f);
			float y = top ?? (bottom.HasValue ? areaHeight - bottom.Value - hgt : 0f);
			// original stays in layout units, while Source is in screen pixels offset by the
			// parent's rect.
			original = new Rect(x, y, w, hgt);
			Source = new Rect(area.x + x * Scale.x, area.y + y * Scale.y, w * Scale.x, hgt * Scale.y);
			ApplyAspectRatio(maxWidth, maxHeight);
			// Iterates a copy so a child list changed during a child's layout does not break the
			// loop. Children get this rect's size truncated to whole pixels.
			foreach (Control child in children.ToArray()) {
				child.OnResize((int)Source.width, (int)Source.height);
			}
		}

		protected virtual void ApplyAspectRatio(float maxWidth, float maxHeight)
		{
		}

		public void Layout()
		{
			OnResize(parent == null ? Screen.width : (int)parent.Source.width, parent == null ? Screen.height : (int)parent.Source.height);
		}

		public void ResetBorders() { Layout(); }

		// runs the layout callbacks of the subtree
		public void RunUpdates()
		{
			// A control's callback runs before its children's.
			if (OnUpdate != null) {
				OnUpdate();
			}
			foreach (Control child in children.ToArray()) {
				child.RunUpdates();
			}
		}

		public Action Resized { get { return OnUpdate; } set { OnUpdate = value; } }

		public void Actuate()
		{
			// Layout comes first so the callbacks see the new rects.
			Layout();
			RunUpdates();
		}

		// re-reads the localised texts of the layouts in the state tree under the node
		public static void LocalizeAll(ControlNode node)
		{
			// Only State nodes that have a layout are re-localised.
			foreach (ControlNode child in node.Subtree()) {
				State childState = child as State;
				if (childState != null && childState.GetLayout() != null) {
					childState.GetLayout().Localize();
				}
			}
		}

		protected virtual void Localize()
		{
			foreach (Control child in children) {
				child.Localize();
			}
		}

		// the GUI pass of the subtree: tint, enable state and rotation apply to the children too
		public void DrawAll()
		{
			// A hidden control hides its whole subtree.
			if (!Visible) {
				return;
			}
			// The GUI state is saved and restored after the children, so tint, enable state and
			// rotation never leak to siblings.
			Color color = GUI.color;
			bool on = GUI.enabled;
			Matrix4x4 matrix = GUI.matrix;
			// Tints multiply down the tree: alpha 0.5 inside alpha 0.5 draws at 0.25.
			GUI.color = color * Tint;
			// A disabled control disables its whole subtree.
			GUI.enabled = on && enabled;
			if (rotation != 0f) {
				Vector3 pivot = rotateAroundCenter ? new Vector3(Source.x + Source.width / 2f, Source.y + Source.height / 2f, 0f) : new Vector3(Source.x, Source.y, 0f);
				Quaternion turn = Quaternion.Euler(0f, 0f, rotation);
				// Translating by pivot - turn*pivot keeps the pivot fixed while the rect turns
				// about it.
				GUI.matrix = Matrix4x4.TRS(pivot - turn * pivot, turn, Vector3.one);
			}
			Draw();
			foreach (Control child in children.ToArray()) {
				child.DrawAll();
			}
			// Runs after the children are drawn and before the GUI state is restored.
			EndScrolling();
			GUI.color = color;
			GUI.enabled = on;
			GUI.matrix = matrix;
		}

		public virtual void Draw()
		{
		}

		protected virtual void EndScrolling()
		{
		}

		// a key event for the subtree: the children, the latest first, then the control
		public void DispatchInput(object eventType, ref bool consumeEvent)
		{
			if (!Visible) {
				return;
			}
			// The latest child is drawn on top and so is asked first. The loop stops as soon as
			// one consumes the event, and the control itself is asked only if none did.
			for (int i = children.Count - 1; i >= 0 && !consumeEvent; i--) {
				children[i].DispatchInput(eventType, ref consumeEvent);
			}
			if (!consumeEvent) {
				HandleInput(eventType, ref consumeEvent);
			}
		}

		protected virtual void HandleInput(object eventType, ref bool consumeEvent)
		{
		}
	}
}
