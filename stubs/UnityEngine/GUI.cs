// Stand-in for the Unity engine: immediate-mode GUI. Each call records what it drew (GUI.DrawnThisFrame) for the
// player stand-in's screen command; a button answers true when the player's click (GUI.PendingClick) falls in it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight,
	}

	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic,
	}

	public enum ScaleMode
	{
		StretchToFill,
		ScaleAndCrop,
		ScaleToFit,
	}

	public partial class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public partial class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = new Color(0f, 0f, 0f, 1f);
	}

	public partial class GUIStyle
	{
		public string name = string.Empty;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public RectOffset padding = new RectOffset();
		public RectOffset overflow = new RectOffset();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public float fixedWidth;
		public float fixedHeight;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = CopyState(other.normal);
			hover = CopyState(other.hover);
			active = CopyState(other.active);
			border = CopyOffset(other.border);
			padding = CopyOffset(other.padding);
			overflow = CopyOffset(other.overflow);
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}

		private static GUIStyleState CopyState(GUIStyleState s)
		{
			return new GUIStyleState { background = s.background, textColor = s.textColor };
		}

		private static RectOffset CopyOffset(RectOffset o)
		{
			return new RectOffset(o.left, o.right, o.top, o.bottom);
		}

		// A monospaced estimate: each character is 0.6 font sizes wide, each line 1.2 font sizes high.
		private float CharWidth { get { return (fontSize > 0 ? fontSize : 12) * 0.6f; } }
		private float LineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.2f; } }

		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = (content?.text ?? string.Empty).Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				longest = Math.Max(longest, line.Length);
			}
			float w = fixedWidth > 0f ? fixedWidth : longest * CharWidth + padding.horizontal;
			float h = fixedHeight > 0f ? fixedHeight : lines.Length * LineHeight + padding.vertical;
			return new Vector2(w, h);
		}

		/// <summary>
		/// Wrapping here cuts a line every perLine characters of the monospaced estimate, while
		/// Unity wraps at word breaks using the font's real glyph widths, so the heights can
		/// differ.
		/// </summary>
		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0f)
			{
				return fixedHeight;
			}
			int perLine = Math.Max(1, (int)((width - padding.horizontal) / CharWidth));
			int count = 0;
			foreach (string line in (content?.text ?? string.Empty).Split('\n'))
			{
				count += wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
			}
			return count * LineHeight + padding.vertical;
		}
	}

	public partial class GUIContent
	{
		public string text;
		public Texture image;
		public string tooltip;

		public GUIContent()
		{
			text = string.Empty;
			tooltip = string.Empty;
		}

		public GUIContent(string text) : this(text, string.Empty)
		{
		}

		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}

		public GUIContent(Texture image)
		{
			text = string.Empty;
			this.image = image;
			tooltip = string.Empty;
		}
	}

	public partial class GUISkin : ScriptableObject
	{
		public Font font;
		public GUIStyle box = Named("box");
		public GUIStyle label = Named("label");
		public GUIStyle button = Named("button");
		public GUIStyle toggle = Named("toggle");
		public GUIStyle textField = Named("textfield");
		public GUIStyle textArea = Named("textarea");
		public GUIStyle window = Named("window");
		public GUIStyle horizontalScrollbar = Named("horizontalscrollbar");
		public GUIStyle horizontalScrollbarThumb = Named("horizontalscrollbarthumb");
		public GUIStyle verticalScrollbar = Named("verticalscrollbar");
		public GUIStyle verticalScrollbarThumb = Named("verticalscrollbarthumb");
		public GUIStyle scrollView = Named("scrollview");
		public GUIStyle[] customStyles = new GUIStyle[0];

		private static GUIStyle Named(string name)
		{
			return new GUIStyle { name = name };
		}

		// Case-insensitive, as Unity's: the built-in styles by name, then the custom styles.
		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { box, label, button, toggle, textField, textArea, window, horizontalScrollbar, horizontalScrollbarThumb, verticalScrollbar, verticalScrollbarThumb, scrollView })
			{
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
				{
					return s;
				}
			}
			foreach (GUIStyle s in customStyles ?? new GUIStyle[0])
			{
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
				{
					return s;
				}
			}
			return null;
		}

		/// <summary>
		/// An unknown name gives a new empty style of that name in this stub, unlike Unity, which
		/// logs a warning and returns GUIStyle.none.
		/// </summary>
		public GUIStyle GetStyle(string styleName)
		{
			return FindStyle(styleName) ?? new GUIStyle { name = styleName };
		}
	}

	/// <summary>
	/// Only some of Unity's event types are declared here, with Unity's numbers; types such as
	/// MouseMove and ScrollWheel are absent.
	/// </summary>
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8,
		Used = 12,
	}

	public partial class Event
	{
		// Settable by the player stand-in for the coming OnGUI pass.
		public static Event current { get; set; } = new Event();

		public EventType type { get; set; } = EventType.Repaint;
		public Vector2 mousePosition { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }

		public void Use()
		{
			type = EventType.Used;
		}
	}

	public static partial class GUI
	{
		// What one OnGUI pass drew, for the player stand-in's screen command: the player clears it before the pass.
		public partial class Drawn
		{
			public string Kind;
			public Rect Rect;
			public string Text;
			public bool Enabled;

			public override string ToString()
			{
				return string.Format("{0} [{1:0},{2:0} {3:0}x{4:0}]{5} {6}", Kind, Rect.x, Rect.y, Rect.width, Rect.height, Enabled ? string.Empty : " (disabled)", Text);
			}
		}

		public static readonly List<Drawn> DrawnThisFrame = new List<Drawn>();

		// For the player stand-in: a click in screen coordinates (top left 0,0) for one OnGUI pass; every control
		// under it answers, the player clears it after the pass. TypedText goes to the focused text field, which takes it.
		public static Vector2? PendingClick;
		public static string TypedText = string.Empty;

		private static GUISkin currentSkin;
		private static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		private static readonly Stack<Rect> clips = new Stack<Rect>();
		private static Vector2 offset;
		private static string nextControlName;
		private static string focusedName;
		private static Rect? focusedRect;

		public static GUISkin skin
		{
			get { return currentSkin ?? (currentSkin = new GUISkin()); }
			set { currentSkin = value; }
		}

		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }
		/// <summary>
		/// color, backgroundColor and contentColor are stored but change nothing that is recorded,
		/// unlike Unity, which tints controls by them.
		/// </summary>
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		private static Rect ToScreen(Rect r)
		{
			Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x + offset.x, r.y + offset.y, 0f));
			Vector3 b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + offset.x, r.yMax + offset.y, 0f));
			return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		}

		private static bool Visible(Rect screen)
		{
			return clips.Count == 0 || clips.Peek().Overlaps(screen);
		}

		private static Rect Record(string kind, Rect position, string text)
		{
			Rect screen = ToScreen(position);
			if (Visible(screen))
			{
				DrawnThisFrame.Add(new Drawn { Kind = kind, Rect = screen, Text = text ?? string.Empty, Enabled = enabled });
			}
			return screen;
		}

		/// <summary>
		/// A click counts on the pass where it is pending, without reading or using up
		/// Event.current, whereas Unity's controls react to mouse down and up through Event.current
		/// and call Use on the event.
		/// </summary>
		private static bool TakeClick(Rect screen)
		{
			if (!enabled || PendingClick == null)
			{
				return false;
			}
			Vector2 p = PendingClick.Value;
			if (!screen.Contains(p) || (clips.Count > 0 && !clips.Peek().Contains(p)))
			{
				return false;
			}
			return true;
		}

		private static string TextOf(GUIContent content)
		{
			if (content == null)
			{
				return string.Empty;
			}
			return !string.IsNullOrEmpty(content.text) || content.image == null ? content.text : content.image.name;
		}

		public static void Label(Rect position, string text)
		{
			Record("Label", position, text);
		}

		/// <summary>
		/// The style is ignored here and in every other overload that takes one, unlike Unity,
		/// which draws and measures with it.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("Label", position, text);
		}

		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			Record("Label", position, TextOf(content));
		}

		public static void Label(Rect position, Texture image)
		{
			Record("Label", position, image != null ? image.name : string.Empty);
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", position, text);
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
			Record("Box", position, text);
		}

		public static void Box(Rect position, GUIContent content, GUIStyle style)
		{
			Record("Box", position, TextOf(content));
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Record("Texture", position, image != null ? image.name : string.Empty);
		}

		/// <summary>
		/// scaleMode and alphaBlend are ignored in this stub, unlike Unity, which scales and blends
		/// the texture by them.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			DrawTexture(position, image);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
			DrawTexture(position, image);
		}

		public static bool Button(Rect position, string text)
		{
			return TakeClick(Record("Button", position, text));
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return TakeClick(Record("Button", position, text));
		}

		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			return TakeClick(Record("Button", position, TextOf(content)));
		}

		public static bool Button(Rect position, Texture image, GUIStyle style)
		{
			return TakeClick(Record("Button", position, image != null ? image.name : string.Empty));
		}

		/// <summary>
		/// True only on a pass with a pending click inside it, unlike Unity's RepeatButton, which
		/// answers true on every frame while the mouse is held on it.
		/// </summary>
		public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style)
		{
			return TakeClick(Record("RepeatButton", position, TextOf(content)));
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			return Toggle(position, value, text, skin.toggle);
		}

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			if (TakeClick(Record(value ? "Toggle(on)" : "Toggle(off)", position, text)))
			{
				changed = true;
				return !value;
			}
			return value;
		}

		public static string TextField(Rect position, string text)
		{
			return EditField("TextField", position, text, -1, null);
		}

		public static string TextField(Rect position, string text, int maxLength)
		{
			return EditField("TextField", position, text, maxLength, null);
		}

		public static string TextField(Rect position, string text, GUIStyle style)
		{
			return EditField("TextField", position, text, -1, null);
		}

		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			return EditField("TextField", position, text, maxLength, null);
		}

		public static string PasswordField(Rect position, string password, char maskChar)
		{
			return EditField("PasswordField", position, password, -1, maskChar);
		}

		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
		{
			return EditField("PasswordField", position, password, -1, maskChar);
		}

		public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style)
		{
			return EditField("PasswordField", position, password, maxLength, maskChar);
		}

		// The focused field (the last one clicked, or named by FocusControl) takes TypedText; '\b' deletes a character.
		private static string EditField(string kind, Rect position, string text, int maxLength, char? mask)
		{
			text = text ?? string.Empty;
			string name = nextControlName;
			nextControlName = null;
			Rect screen = ToScreen(position);
			if (TakeClick(screen))
			{
				focusedRect = screen;
				focusedName = name;
			}
			// Focus here follows the control name or an equal screen rect, so two unnamed fields
			// at the same place share it, whereas Unity tracks keyboard focus by control ID.
			bool focused = (name != null && name == focusedName) || (focusedRect.HasValue && focusedRect.Value == screen);
			if (focused && enabled && !string.IsNullOrEmpty(TypedText))
			{
				foreach (char c in TypedText)
				{
					if (c == '\b')
					{
						text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
					}
					else if (c != '\r' && c != '\n' && (maxLength < 0 || text.Length < maxLength))
					{
						text += c;
					}
				}
				TypedText = string.Empty;
				changed = true;
			}
			string shown = mask.HasValue ? new string(mask.Value, text.Length) : text;
			Record(focused ? kind + "(focused)" : kind, position, shown);
			return text;
		}

		public static void SetNextControlName(string name)
		{
			nextControlName = name;
		}

		public static void FocusControl(string name)
		{
			focusedName = name;
			focusedRect = null;
		}

		public static void BeginGroup(Rect position)
		{
			Rect screen = ToScreen(position);
			offsets.Push(offset);
			clips.Push(clips.Count > 0 ? Intersect(clips.Peek(), screen) : screen);
			offset = new Vector2(offset.x + position.x, offset.y + position.y);
		}

		public static void EndGroup()
		{
			if (offsets.Count > 0)
			{
				offset = offsets.Pop();
				clips.Pop();
			}
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return BeginScrollView(position, scrollPosition, viewRect, skin.horizontalScrollbar, skin.verticalScrollbar);
		}

		/// <summary>
		/// The scrollbar styles are ignored and no scrollbars are drawn or recorded in this stub,
		/// unlike Unity, which draws scrollbars when viewRect is larger than position and scrolls
		/// on the mouse wheel.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
		{
			Record("ScrollView", position, string.Empty);
			float maxX = Math.Max(0f, viewRect.width - position.width);
			float maxY = Math.Max(0f, viewRect.height - position.height);
			scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0f, maxX), Mathf.Clamp(scrollPosition.y, 0f, maxY));
			BeginGroup(position);
			offset = new Vector2(offset.x - scrollPosition.x - viewRect.x, offset.y - scrollPosition.y - viewRect.y);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			EndGroup();
		}

		private static Rect Intersect(Rect a, Rect b)
		{
			float x0 = Math.Max(a.xMin, b.xMin);
			float y0 = Math.Max(a.yMin, b.yMin);
			return Rect.MinMaxRect(x0, y0, Math.Max(x0, Math.Min(a.xMax, b.xMax)), Math.Max(y0, Math.Min(a.yMax, b.yMax)));
		}
	}
}
