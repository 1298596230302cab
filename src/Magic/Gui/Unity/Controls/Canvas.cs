/*
 * A container control, built from an mx:Canvas or mx:Application element, that can scroll its
 * content, keep its aspect ratio, route Enter and Escape to chosen buttons, and steer a scene
 * camera's viewport. The constructor only reads attributes and builds optional scrollbar styles;
 * the named buttons are looked up later, on the first OnResize. Each resize rescales scrollbar
 * thickness, can grow the canvas around its content, and calls RefreshScroll, which measures all
 * visible descendants with RecursiveSize to set ScrollBarNeeded and the content rectangle. Draw
 * opens a Unity scroll view when ScrollBarNeeded is set and EndScrolling closes it, so that flag
 * must not change between those two calls.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AppCore;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public class Canvas : Control
    {
        /* ------------------------------------------------------------------------------
         * Class variables
         * ----------------------------------------------------------------------*/

        public Vector2 ScrollPosition = Vector2.zero;

        /// <summary>
        /// Button triggered by the Enter key, resolved from EnterStateName on the first resize.
        /// </summary>
        private Button ButtonEnter;
        public bool AutoExpand;
        private Button ButtonEsc;
        /// <summary>
        /// Set by RefreshScroll when visible content reaches past any edge of the canvas; decides
        /// both whether Draw opens a scroll view and whether EndScrolling closes it.
        /// </summary>
        private bool ScrollBarNeeded;
        /// <summary>
        /// True when either scroll policy is "on" or "swipe"; while false, RefreshScroll does
        /// nothing and no scroll view is ever opened.
        /// </summary>
        public bool Scrolling;
        private bool Swipe;
        private string EnterStateName;
        private GUIStyle HThumbStyle;
        private string EscStateName;
        private GUIStyle HTrackStyle;
        /// <summary>
        /// Value of maintainAspectRatio; only "width", "height" and "both" change the size, and
        /// anything else leaves it alone.
        /// </summary>
        private string AspectRatio;
        /// <summary>
        /// Horizontal scrollbar thickness in pixels, taken from the skin textures at load; -1 means
        /// no custom horizontal skin was found, and OnResize then leaves those styles unscaled.
        /// </summary>
        private readonly int HThumbSize = -1;
        private Camera _attachedCamera;
        private GUIStyle VThumbStyle;
        private GUIStyle VTrackStyle;
        /// <summary>
        /// Content rectangle in the same coordinates as Source, spanning all visible descendants;
        /// updated only when a scrollbar is needed and by the Shift methods.
        /// </summary>
        private Rect _viewRect;
        private readonly int VThumbSize = -1;


        /* ------------------------------------------------------------------------------
         * Constructor
         * ----------------------------------------------------------------------*/

        protected Canvas(State state, XmlNode node)
            : base(state, node)
        {
            if (node == null)
            {
                return;
            }

            string hscroll, vscroll, cameraID;
            GuiReader.GetOrSetAttribute(node, "horizontalScrollPolicy", out hscroll, "off");
            GuiReader.GetOrSetAttribute(node, "verticalScrollPolicy", out vscroll, "off");
            GuiReader.GetOrSetAttribute(node, "enterState", out EnterStateName, string.Empty);
            GuiReader.GetOrSetAttribute(node, "exitState", out EscStateName, string.Empty);
            GuiReader.GetOrSetAttribute(node, "maintainAspectRatio", out AspectRatio, string.Empty);
            GuiReader.GetOrSetAttribute(node, "camera", out cameraID, string.Empty);
            GuiReader.GetOrSetAttribute(node, "autoExpand", out AutoExpand, false);

            // "swipe" on either axis turns on swipe mode for the whole canvas and also counts as
            // scrolling.
            Swipe = hscroll == "swipe" || vscroll == "swipe";
            Scrolling = hscroll == "on" || vscroll == "on" || Swipe;

            if (Scrolling)
            {
                // One dictionary is reused, and it is cleared before each group of skins so
                // scale-grid values read for one texture are not applied to another.
                var skinAttributes = new Dictionary<string, string>();
                skinAttributes.Clear();

                // The attribute names a scrollbar style, and each thumb-state texture is looked up
                // under that style name.
                Texture2D thumbUpSkinTexture = //
                    LoadTextureFromAttribute(node, "horizontalScrollBarStyleName", "thumbUpSkin", skinAttributes),
                          thumbOverSkinTexture = //
                    LoadTextureFromAttribute(node, "horizontalScrollBarStyleName", "thumbOverSkin", skinAttributes),
                          thumbDownSkinTexture = //
                    LoadTextureFromAttribute(node, "horizontalScrollBarStyleName", "thumbDownSkin", skinAttributes);

                if (thumbUpSkinTexture != null || //
                    thumbOverSkinTexture != null || //
                    thumbDownSkinTexture != null)
                {
                    HThumbStyle = GuiHelper.GetStyle("horizontalscrollbarthumb");

                    HThumbStyle.normal.background = thumbUpSkinTexture ?? HThumbStyle.normal.background;
                    HThumbStyle.hover.background = //
                        thumbOverSkinTexture ?? thumbUpSkinTexture ?? HThumbStyle.hover.background;
                    HThumbStyle.active.background = //
                        thumbDownSkinTexture ?? thumbUpSkinTexture ?? HThumbStyle.active.background;
                    GuiHelper.ApplyScaleGridToRectOffset(skinAttributes, thumbUpSkinTexture, HThumbStyle.border);
                    // The horizontal bar's thickness is its thumb texture's height (the vertical
                    // bar uses width); a thicker track texture raises it further through Math.Max.
                    HThumbSize = HThumbStyle.normal.background.height;

                    HThumbStyle.padding.left = HThumbStyle.padding.bottom = HThumbStyle.padding.top =
                        HThumbStyle.padding.right = 0;
                    HThumbStyle.overflow.left = HThumbStyle.overflow.bottom = HThumbStyle.overflow.top =
                        HThumbStyle.overflow.right = 0;
                }

                skinAttributes.Clear();
                Texture2D skinTexture = LoadTextureFromAttribute(node, "horizontalScrollBarStyleName", "trackSkin", skinAttributes);
                if (skinTexture != null)
                {
                    HTrackStyle = GuiHelper.GetStyle("horizontalscrollbar");

                    HTrackStyle.normal.background = skinTexture;
                    GuiHelper.ApplyScaleGridToRectOffset(skinAttributes, skinTexture, HTrackStyle.border);
                    HThumbSize = Math.Max(skinTexture.height, HThumbSize);
                }

                skinAttributes.Clear();
                thumbUpSkinTexture = //
                    LoadTextureFromAttribute(node, "verticalScrollBarStyleName", "thumbUpSkin", skinAttributes);
                thumbOverSkinTexture = //
                    LoadTextureFromAttribute(node, "verticalScrollBarStyleName", "thumbOverSkin", skinAttributes);
                thumbDownSkinTexture = //
                    LoadTextureFromAttribute(node, "verticalScrollBarStyleName", "thumbDownSkin", skinAttributes);

                if (thumbUpSkinTexture != null || //
                    thumbOverSkinTexture != null || //
                    thumbDownSkinTexture != null)
                {
                    VThumbStyle = GuiHelper.GetStyle("verticalscrollbarthumb");

                    VThumbStyle.normal.background = thumbUpSkinTexture ?? VThumbStyle.normal.background;
                    VThumbStyle.hover.background = //
                        thumbOverSkinTexture ?? thumbUpSkinTexture ?? VThumbStyle.hover.background;
                    VThumbStyle.active.background = //
                        thumbDownSkinTexture ?? thumbUpSkinTexture ?? VThumbStyle.active.background;
                    GuiHelper.ApplyScaleGridToRectOffset(skinAttributes, thumbUpSkinTexture, VThumbStyle.border);
                    VThumbSize = VThumbStyle.normal.background.width;

                    VThumbStyle.padding.left = VThumbStyle.padding.bottom = VThumbStyle.padding.top =
                        VThumbStyle.padding.right = 0;
                    VThumbStyle.overflow.left = VThumbStyle.overflow.bottom = VThumbStyle.overflow.top =
                        VThumbStyle.overflow.right = 0;
                }

                skinAttributes.Clear();
                skinTexture = LoadTextureFromAttribute(node, "verticalScrollBarStyleName", "trackSkin", skinAttributes);
                if (skinTexture != null)
                {
                    VTrackStyle = GuiHelper.GetStyle("verticalscrollbar");
                    VTrackStyle.normal.background = skinTexture;
                    GuiHelper.ApplyScaleGridToRectOffset(skinAttributes, skinTexture, VTrackStyle.border);
                    VThumbSize = Math.Max(skinTexture.width, VThumbSize);
                }
            }

            if (!string.IsNullOrEmpty(cameraID))
            {
                // The camera is found by GameObject name; a missing object, or one without a
                // Camera component, is only logged, and the canvas then works without a camera.
                GameObject cameraGo = GameObject.Find(cameraID);
                if (cameraGo != null)
                {
                    _attachedCamera = cameraGo.GetComponent<Camera>();
                }

                if (_attachedCamera == null)
                {
                    GameLog.Log(LogCat.GUI, "Failed to get camera '" + cameraID + "' for canvas '" + GetAlias() + "'", null);
                }
            }
        }

        /// <summary>
        /// Styles, buttons and the camera are reference types, so the clone shares them with the
        /// original.
        /// </summary>
        public Canvas(Canvas clone)
            : base(clone)
        {
            ScrollPosition = clone.ScrollPosition;
            ButtonEnter = clone.ButtonEnter;
            AutoExpand = clone.AutoExpand;
            ButtonEsc = clone.ButtonEsc;
            ScrollBarNeeded = clone.ScrollBarNeeded;
            Scrolling = clone.Scrolling;
            Swipe = clone.Swipe;
            EnterStateName = clone.EnterStateName;
            HThumbStyle = clone.HThumbStyle;
            EscStateName = clone.EscStateName;
            HTrackStyle = clone.HTrackStyle;
            AspectRatio = clone.AspectRatio;
            HThumbSize = clone.HThumbSize;
            _attachedCamera = clone._attachedCamera;
            VThumbStyle = clone.VThumbStyle;
            VTrackStyle = clone.VTrackStyle;
            _viewRect = clone._viewRect;
            VThumbSize = clone.VThumbSize;
        }


        /* ------------------------------------------------------------------------------
         * Properties
         * ----------------------------------------------------------------------*/

        public Rect ContentBounds
        {
            get { return _viewRect; }
        }


        /* ------------------------------------------------------------------------------
         * Public methods
         * ----------------------------------------------------------------------*/

        public override void ShiftHorizontal(float x)
        {
            // Moves the content rectangle along with the canvas so scroll coordinates stay aligned
            // with Source.
            base.ShiftHorizontal(x);
            _viewRect.x += x;
        }

        public override void ShiftVertical(float y)
        {
            base.ShiftVertical(y);
            _viewRect.y += y;
        }

        protected override void ApplyAspectRatio(float maxWidth, float maxHeight)
        {
            base.ApplyAspectRatio(maxWidth, maxHeight);
            // Skipped while Resizing; compares the ratio of the original designed rect with the
            // parent's current ratio.
            if (!string.IsNullOrEmpty(AspectRatio) && !Resizing)
            {
                float tmp, ar = getOriginalRect().width / getOriginalRect().height;
                float areaAR = GetParent().GetRect().width / GetParent().GetRect().height;
                // "height" keeps the current height and derives the width, and "both" does so when
                // the parent is relatively wider than the original. For an original 400x300 (1.33)
                // now drawn 600x300, the width becomes 400; with Left set, x moves right by 100 to
                // centre it in the old space, with only Right set x moves by 200 to keep the right
                // edge, otherwise x stays.
                if (AspectRatio == "height" || (AspectRatio == "both" && areaAR > ar))
                {
                    tmp = getOriginalRect().width / getOriginalRect().height * GetRect().height;

                    if (Left().HasValue)
                    {
                        Source.x = Source.x + Source.width / 2 - tmp / 2;
                    }
                    else if (Right().HasValue)
                    {
                        Source.x = Source.x + Source.width - tmp;
                    }

                    Source.width = tmp;
                }
                else if (AspectRatio == "width" || (AspectRatio == "both" && areaAR < ar))
                {
                    tmp = getOriginalRect().height / getOriginalRect().width * GetRect().width;
                    if (Top().HasValue)
                    {
                        Source.y = Source.y + Source.height / 2 - tmp / 2;
                    }
                    else if (Bottom().HasValue)
                    {
                        Source.y = Source.y + Source.height - tmp;
                    }

                    Source.height = tmp;
                }
            }
        }

        protected override void HandleInput(object eventType, ref bool consumeEvent)
        {
            // Escape is honoured only when no modals are open, Enter regardless; both require the
            // button to be enabled, visible and have a handler, which is called at once rather
            // than deferred, and the event is marked as consumed.
            if (eventType is EscapeKeyPress && GetState().Modals.Count == 0 && //
                ButtonEsc != null && ButtonEsc.Enabled() && ButtonEsc.Visible && ButtonEsc.Clicked != null)
            {
                consumeEvent = true;
                ButtonEsc.Clicked(ButtonEsc);
            }

            if (eventType is EnterKeyPress && ButtonEnter != null && //
                ButtonEnter.Enabled() && ButtonEnter.Visible && ButtonEnter.Clicked != null)
            {
                consumeEvent = true;
                ButtonEnter.Clicked(ButtonEnter);
            }
        }

        public override void Draw()
        {
            base.Draw();

            if (ScrollBarNeeded)
            {
                // The skin's current scrollbar styles are saved and swapped for this canvas's
                // custom ones, or for copies of the current ones so the swipe changes below never
                // touch the shared skin; the originals are put back right after BeginScrollView.
                GUIStyle tempHTrackStyle = GUI.skin.horizontalScrollbar;
                GUIStyle tempHThumbStyle = GUI.skin.horizontalScrollbarThumb;
                GUIStyle tempVTrackStyle = GUI.skin.verticalScrollbar;
                GUIStyle tempVThumbStyle = GUI.skin.verticalScrollbarThumb;

                GUI.skin.horizontalScrollbar = HTrackStyle ?? new GUIStyle(tempHTrackStyle);
                GUI.skin.horizontalScrollbarThumb = HThumbStyle ?? new GUIStyle(tempHThumbStyle);
                GUI.skin.verticalScrollbar = VTrackStyle ?? new GUIStyle(tempVTrackStyle);
                GUI.skin.verticalScrollbarThumb = VThumbStyle ?? new GUIStyle(tempVThumbStyle);

                Vector2 result;
                if (Swipe)
                {
                    // Swipe mode zeroes the fixed width and height of all four scrollbar styles;
                    // on custom styles, which are not copied, this change persists.
                    GUI.skin.horizontalScrollbar.fixedWidth = GUI.skin.horizontalScrollbar.fixedHeight =
                        GUI.skin.horizontalScrollbarThumb.fixedWidth = GUI.skin.horizontalScrollbarThumb.fixedHeight =
                        GUI.skin.verticalScrollbar.fixedWidth = GUI.skin.verticalScrollbar.fixedHeight =
                        GUI.skin.verticalScrollbarThumb.fixedWidth = GUI.skin.verticalScrollbarThumb.fixedHeight = 0;
                }
                result = GUI.BeginScrollView(
                    Source,
                    ScrollPosition,
                    _viewRect,
                    GUI.skin.horizontalScrollbar,
                    GUI.skin.verticalScrollbar);

                // While the state is blocked, the returned position is discarded so user scrolling
                // has no effect; in swipe mode the position is reset to zero on each pass.
                if (!GetState().IsBlocked())
                {
                    ScrollPosition = Swipe ? new Vector2(0f, 0f) : result;
                }

                GUI.skin.horizontalScrollbar = tempHTrackStyle;
                GUI.skin.horizontalScrollbarThumb = tempHThumbStyle;
                GUI.skin.verticalScrollbar = tempVTrackStyle;
                GUI.skin.verticalScrollbarThumb = tempVThumbStyle;
            }
        }

        /// <summary>
        /// Closes the scroll view opened in Draw; both methods test the same flag so begin and end
        /// stay paired.
        /// </summary>
        protected override void EndScrolling()
        {
            base.EndScrolling();
            if (ScrollBarNeeded)
            {
                GUI.EndScrollView();
            }
        }

        protected override void OnResize(int maxWidth, int maxHeight)
        {
            // Outside Resizing, bar thickness scales with the canvas's current size relative to
            // its original: a 16 px thumb on a canvas now 450 high from an original 300 becomes 24
            // px.
            if (!Resizing)
            {
                if (HThumbSize != -1)
                {
                    if (HThumbStyle != null)
                    {
                        HThumbStyle.fixedHeight = HThumbSize * GetRect().height / getOriginalRect().height;
                    }
                    if (HTrackStyle != null)
                    {
                        HTrackStyle.fixedHeight = HThumbSize * GetRect().height / getOriginalRect().height;
                    }
                }
                if (VThumbSize != -1)
                {
                    if (VThumbStyle != null)
                    {
                        VThumbStyle.fixedWidth = VThumbSize * GetRect().width / getOriginalRect().width;
                    }
                    if (VTrackStyle != null)
                    {
                        VTrackStyle.fixedWidth = VThumbSize * GetRect().width / getOriginalRect().width;
                    }
                }
            }
            base.OnResize(maxWidth, maxHeight);

            if (AutoExpand)
            {
                // The minimum corner starts at float.MaxValue and the maximum at float.MinValue,
                // so the first visible control sets both. Because the canvas itself is included,
                // content ends up zero or negative and content2 zero or positive: how far the
                // content reaches past the top-left and bottom-right edges.
                var content = new Vector2(float.MaxValue, float.MaxValue);
                var content2 = new Vector2(float.MinValue, float.MinValue);
                RecursiveSize(this, ref content, ref content2, false);
                content -= new Vector2(Source.x, Source.y);
                content2 -= new Vector2(Source.x + Source.width, Source.y + Source.height);
                ExpandControl(content, content2, true, string.Empty);
            }
            // Recomputes the scroll state after every resize, which also resets the scroll
            // position to the content's top-left.
            UpdateLayout();

            // The button is looked up by id in the root state here, not in the constructor; the
            // name is cleared even when the lookup fails, so each lookup is tried only once and
            // ToString no longer shows it.
            if (ButtonEnter == null && !string.IsNullOrEmpty(EnterStateName))
            {
                ButtonEnter = GetRootState().GetControlById<Button>(EnterStateName);
                if (ButtonEnter == null)
                {
                    GameLog.Log(
                        LogCat.GUI,
                        string.Format("Failed to set '{0}' as button enter for canvas '{1}'", EnterStateName, GetAlias()),
                        null);
                }
                EnterStateName = string.Empty;
            }

            if (ButtonEsc == null && !string.IsNullOrEmpty(EscStateName))
            {
                ButtonEsc = GetRootState().GetControlById<Button>(EscStateName);
                if (ButtonEsc == null)
                {
                    GameLog.Log(
                        LogCat.GUI,
                        string.Format("Failed to set '{0}' as button esc for canvas '{1}'", EscStateName, GetAlias()),
                        null);
                }
                EscStateName = string.Empty;
            }

            if (_attachedCamera != null)
            {
                // Converts Source from GUI pixels (origin top-left) into the camera's normalized
                // viewport (origin bottom-left), flipping y: on a 1000x800 screen, Source (100,
                // 50, 400, 300) gives (0.1, 0.5625, 0.4, 0.375).
                _attachedCamera.orthographic = true;
                _attachedCamera.rect = new Rect(
                    Source.x / Screen.width,
                    1f - (Source.y + Source.height) / Screen.height,
                    Source.width / Screen.width,
                    Source.height / Screen.height);
            }
        }

        public override string ToString()
        {
            return base.ToString() + " scrolling " + Scrolling.ToString().ToLower() + //
                   (EnterStateName.Length == 0 ? string.Empty : " enter " + EnterStateName) + //
                   (EscStateName.Length == 0 ? string.Empty : " exit " + EscStateName) + //
                   " maintainAR " + AspectRatio.ToLower();
        }


        /* ------------------------------------------------------------------------------
         * Static methods
         * ----------------------------------------------------------------------*/

        public static Control Create(State state, XmlNode node)
        {
            // mx:Application elements are built as canvases too; any other element yields null.
            if ((node != null) && (node.Name == "mx:Canvas" || node.Name == "mx:Application"))
            {
                return new Canvas(state, node);
            }
            return null;
        }

        /// <summary>
        /// Relies on an earlier RefreshScroll having set ScrollBarNeeded.
        /// </summary>
        public void ScrollToBottom()
        {
            if (!ScrollBarNeeded)
            {
                return;
            }

            var topLeft = new Vector2(float.MinValue, float.MinValue);
            var bottomRight = new Vector2(float.MaxValue, float.MaxValue);
            // The locals play the opposite roles to their names: bottomRight receives the minimum
            // corner and topLeft the maximum, and onlyTopLeft lets the canvas itself contribute
            // only its top-left corner.
            RecursiveSize(this, ref bottomRight, ref topLeft, true);
            // Scrolls so the bottom of the content meets the bottom of the canvas: a canvas at y
            // 100 with height 200 and content from y 100 to 500 gives 0 + 400 - 200 = 200.
            ScrollPosition.y = GetRect().y - bottomRight.y + (topLeft.y - bottomRight.y) - GetRect().height;
        }

        public void ScrollToTop()
        {
            if (!ScrollBarNeeded)
            {
                return;
            }

            var topLeft = new Vector2(float.MinValue, float.MinValue);
            var bottomRight = new Vector2(float.MaxValue, float.MaxValue);
            RecursiveSize(this, ref bottomRight, ref topLeft, true);
            // Zero when the content starts at the canvas top.
            ScrollPosition.y = GetRect().y - bottomRight.y;
        }

        public void UpdateLayout()
        {
            // Passing null makes RefreshScroll derive the position from the content instead of
            // keeping a given one.
            RefreshScroll(null);
        }

        public void RefreshScroll(Vector2? nScrollPos)
        {
            if (!Scrolling)
            {
                return;
            }

            var topLeft = new Vector2(float.MinValue, float.MinValue);
            var bottomRight = new Vector2(float.MaxValue, float.MaxValue);
            RecursiveSize(this, ref bottomRight, ref topLeft, true);

            // The canvas's own top-left is part of the minimum, so the first two tests catch
            // content left of or above it and the last two catch content past its right or bottom
            // edge. If the canvas is hidden, the corners stay at their start values and every test
            // fails.
            ScrollBarNeeded = GetRect().x > bottomRight.x || //
                              GetRect().y > bottomRight.y || //
                              GetRect().x + GetRect().width < topLeft.x || //
                              GetRect().y + GetRect().height < topLeft.y;

            if (ScrollBarNeeded)
            {
                // The default position is the canvas's offset from the content's top-left, zero
                // when content starts at the canvas edge; when no scrollbar is needed,
                // ScrollPosition and _viewRect keep their previous values.
                ScrollPosition = !nScrollPos.HasValue ? new Vector2(GetRect().x - bottomRight.x, GetRect().y - bottomRight.y) : nScrollPos.Value;
                _viewRect = new Rect(bottomRight.x, bottomRight.y, topLeft.x - bottomRight.x, topLeft.y - bottomRight.y);
            }
        }


        /* ------------------------------------------------------------------------------
         * Methods
         * ----------------------------------------------------------------------*/

        private static void RecursiveSize(
            Control control,
            ref Vector2 topLeft,
            ref Vector2 bottomRight,
            bool onlyTopLeft)
        {
            // A hidden control contributes nothing and its whole subtree is skipped, even if some
            // children are visible.
            if (!control.Visible)
            {
                return;
            }

            // topLeft keeps minimums and bottomRight keeps maximums; children are always passed
            // false, so onlyTopLeft only affects the control given in the first call.
            topLeft.x = Mathf.Min(control.GetRect().x, topLeft.x);
            topLeft.y = Mathf.Min(control.GetRect().y, topLeft.y);

            if (!onlyTopLeft)
            {
                bottomRight.x = Mathf.Max(control.GetRect().x + control.GetRect().width, bottomRight.x);
                bottomRight.y = Mathf.Max(control.GetRect().y + control.GetRect().height, bottomRight.y);
            }

            foreach (Control child in control.GetChildren())
            {
                RecursiveSize(child, ref topLeft, ref bottomRight, false);
            }
        }

        /// <summary>
        /// Reads a style name from the attribute; when the reader reports it set, looks up child
        /// under that name and loads its texture, filling skinAttributes with the texture's
        /// parameters, and otherwise returns null.
        /// </summary>
        private Texture2D LoadTextureFromAttribute(XmlNode node, string attribute, string child, Dictionary<string, string> skinAttributes)
        {
            string skinName;
            if (GuiReader.GetOrSetAttribute(node, attribute, out skinName, string.Empty))
            {
                string skin;
                GuiReader.GetOrSetAttribute(skinName, child, out skin);

                return GuiHelper.LoadTextureWithParams(GetState(), skin, skinAttributes);
            }

            return null;
        }
    }
}
