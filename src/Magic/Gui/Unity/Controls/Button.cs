/*
 * Builds a clickable text button from an mx:Button markup element and draws it with Unity's
 * immediate-mode GUI. The XML constructor reads alignment, font, skin and colour attributes into
 * LabelStyle, plus an optional disabled style and outline colour; Draw then runs on every GUI pass
 * and picks between a disabled box, a label that cannot be clicked, or a real button. A press does
 * not call the handler directly: OnClicked is handed to the root node's PendingAction, and an
 * optional sound is played from a scene object found by name.
 */
using System;
using System.Xml;
using AppCore;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public class Button : TextControl
    {
        /* ------------------------------------------------------------------------
         * Class variables
         * ----------------------------------------------------------------------*/

        public Action<Button> Clicked;
        public float Opacity = 1f;
        public bool Focusable = true;
        /// <summary>
        /// When true, the button reports a press on every GUI pass while held instead of once per
        /// click.
        /// </summary>
        private bool AutoRepeat;
        /// <summary>
        /// Outline style, rebuilt from the passed label style on every RenderFrame call.
        /// </summary>
        private GUIStyle Border;
        /// <summary>
        /// Name of a scene GameObject whose audio clip plays on a press; empty means no sound.
        /// </summary>
        private string Sound;
        /// <summary>
        /// Style used while the button is disabled, blocked or transitioning; stays null unless a
        /// disabledSkin texture was loaded.
        /// </summary>
        private GUIStyle Down;
        private Color BorderColor;
        /// <summary>
        /// Set only when textBorderColor is given; turns on the outline drawn by RenderFrame.
        /// </summary>
        private bool Frame;


        /* ------------------------------------------------------------------------
         * Constructor
         * ----------------------------------------------------------------------*/

        private Button(State state, XmlNode node)
            : base(state, node, "button")
        {
            // Without a node the control keeps the base class styling, and none of the attributes,
            // skins or the default size below are applied.
            if (node == null)
            {
                return;
            }

            GuiReader.GetOrSetAttribute(node, "autoRepeat", out AutoRepeat, false);
            GuiReader.GetOrSetAttribute(node, "clickSound", out Sound, string.Empty);

            // Text align
            string alignment;
            GuiReader.GetOrSetAttribute(node, "textAlign", out alignment, "center");

            GuiReader.GetOrSetAttribute(node, "fontWeight", out FontWeight, "bold");
            GuiReader.GetOrSetAttribute(node, "fontStyle", out FontStyle, "normal");
            GuiReader.GetOrSetAttribute(node, "fontFamily", out FontFamily, GuiHelper.DefaultFontName);

            // Only "left" and "center" are recognised; any other value, including "right" or a
            // misspelling, right-aligns the text.
            LabelStyle.alignment = alignment == "left" ?
                                       TextAnchor.MiddleLeft :
                                       (alignment == "center" ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight);

            // Desktop builds express weight and style through GUIStyle.fontStyle; on mobile a
            // separate font asset sized for FontSize is loaded instead.
            if (GameLog.GetPlatform() != MagicPlatform.MOBILE)
            {
                LabelStyle.fontStyle = GuiHelper.ToFontStyle(FontWeight, FontStyle);
            }
            else
            {
                LabelStyle.font = GuiHelper.LoadFontBySize(GetState(), FontFamily, FontSize, FontWeight, FontStyle);
            }

            // Load skins
            string upSkin, overSkin, downSkin, disabledSkin;
            string textRollOverColor, textSelectedColor, disabledColor, textBorderColor;
            GuiReader.GetOrSetAttribute(node, "upSkin", out upSkin, string.Empty);
            GuiReader.GetOrSetAttribute(node, "overSkin", out overSkin, string.Empty);
            GuiReader.GetOrSetAttribute(node, "downSkin", out downSkin, string.Empty);
            GuiReader.GetOrSetAttribute(node, "disabledSkin", out disabledSkin, string.Empty);
            GuiReader.GetOrSetAttribute(node, "textRollOverColor", out textRollOverColor, string.Empty);
            GuiReader.GetOrSetAttribute(node, "textSelectedColor", out textSelectedColor, string.Empty);
            GuiReader.GetOrSetAttribute(node, "disabledColor", out disabledColor, string.Empty);
            GuiReader.GetOrSetAttribute(node, "textBorderColor", out textBorderColor, string.Empty);

            var skinData = new System.Collections.Generic.Dictionary<string, string>();

            // Only the up skin is loaded with parameters; skinData receives its scale-grid values,
            // which are applied as the style's border so the texture edges are not stretched.
            Texture2D upSkinTexture = GuiHelper.LoadTextureWithParams(GetState(), upSkin, skinData),
                      overSkinTexture = GuiHelper.LoadTexture(GetState(), overSkin),
                      downSkinTexture = GuiHelper.LoadTexture(GetState(), downSkin),
                      disabledSkinTexture = GuiHelper.LoadTexture(GetState(), disabledSkin);

            LabelStyle.normal.background = upSkinTexture ?? LabelStyle.normal.background;
            // Missing over and down skins fall back to the up skin, and if that is missing too the
            // style keeps its previous background.
            LabelStyle.hover.background = overSkinTexture ?? upSkinTexture ?? LabelStyle.hover.background;
            LabelStyle.active.background = downSkinTexture ?? upSkinTexture ?? LabelStyle.active.background;
            GuiHelper.ApplyScaleGridToRectOffset(skinData, upSkinTexture, LabelStyle.border);

            // Empty roll-over or selected colours reuse the normal text colour, so by default
            // hovering or pressing leaves the text colour unchanged.
            LabelStyle.hover.textColor = string.IsNullOrEmpty(textRollOverColor) ? //
                                             LabelStyle.normal.textColor :
                                             GuiHelper.ParseHexColor(textRollOverColor);
            LabelStyle.active.textColor = string.IsNullOrEmpty(textSelectedColor) ? //
                                              LabelStyle.normal.textColor :
                                              GuiHelper.ParseHexColor(textSelectedColor);

            if (!string.IsNullOrEmpty(textBorderColor))
            {
                Frame = true;
                BorderColor = GuiHelper.ParseHexColor(textBorderColor);
            }

            LabelStyle.padding.left = -4;
            LabelStyle.padding.bottom = LabelStyle.padding.top = LabelStyle.padding.right = 0;

            if (disabledSkinTexture != null)
            {
                // The disabled style is a copy taken at this point, so it inherits the alignment,
                // font, skins, colours and padding set above; only its normal and hover
                // backgrounds, and its text colours when disabledColor is given, differ.
                Down = new GUIStyle(LabelStyle);
                Down.normal.background = disabledSkinTexture;
                Down.hover.background = disabledSkinTexture;

                if (!string.IsNullOrEmpty(disabledColor))
                {
                    Color textColor = GuiHelper.ParseHexColor(disabledColor);
                    Down.hover.textColor = textColor;
                    Down.normal.textColor = textColor;
                }
            }

            Resize(65, 22);
        }

        /// <summary>
        /// Copies field values only; Clicked and the GUIStyle objects in Border and Down are
        /// reference types, so the clone shares them with the original and a change to one of those
        /// styles shows in both.
        /// </summary>
        public Button(Button clone)
            : base(clone)
        {
            Clicked = clone.Clicked;
            Opacity = clone.Opacity;
            Focusable = clone.Focusable;
            AutoRepeat = clone.AutoRepeat;
            Border = clone.Border;
            Sound = clone.Sound;
            Down = clone.Down;
            BorderColor = clone.BorderColor;
            Frame = clone.Frame;
        }


        /* ------------------------------------------------------------------------
         * Methods
         * ----------------------------------------------------------------------*/

        public override void Draw()
        {
            base.Draw();

            // When the button cannot be used and a disabled style exists, it is drawn as a plain
            // box so no click can register, with GUI.enabled forced on so Unity does not grey it
            // out. Without a disabled style the code falls through to the paths below.
            if (!Enabled() || //
                GetState().IsBlocked() || //
                State.IsTransitioning())
            {
                if (Down != null)
                {
                    GUI.enabled = true;
                    GUI.Box(Source, GetLabel(), Down);
                    return;
                }
            }

            // A flashing button draws only its label and outline and ignores clicks.
            if (Flash)
            {
                GUI.enabled = true;
                GUI.Label(Source, GetLabel(), LabelStyle);
                RenderFrame(LabelStyle);
                return;
            }

            // Keeps the enabled state set by the caller, but turns off interaction while the state
            // is transitioning.
            GUI.enabled = GUI.enabled && !State.IsTransitioning();

            bool pushButton = AutoRepeat ?
                                  GUI.RepeatButton(Source, new GUIContent(GetLabel(), ToolTip), LabelStyle) :
                                  GUI.Button(Source, new GUIContent(GetLabel(), ToolTip), LabelStyle);

            // The outline is drawn after the button so it sits over the button's background, and
            // its final pass repaints the text on top.
            RenderFrame(LabelStyle);

            // Presses made while modal input is active are drawn normally but trigger neither the
            // handler nor the sound.
            if (pushButton && !State.HasModalInput())
            {
                if (Clicked != null)
                {
                    // The handler is stored as the root node's pending action rather than invoked
                    // during the GUI pass; Clicked is checked for null only here, so it must still
                    // be set when OnClicked runs.
                    RootNode.PendingAction = OnClicked;
                }

                if (!string.IsNullOrEmpty(Sound))
                {
                    // The scene is searched by name on each press; the sound plays only if that
                    // object exists and has an audio component with a clip.
                    GameObject go = GameObject.Find(Sound);
                    if (go != null && go.audio != null && go.audio.clip != null)
                    {
                        go.audio.PlayOneShot(go.audio.clip);
                    }
                }
            }
        }

        /// <summary>
        /// After the base resize updates LabelStyle, the disabled style copies its font size
        /// (desktop) or font (mobile) so both looks match at the new size.
        /// </summary>
        protected override void OnResize(int maxWidth, int maxHeight)
        {
            base.OnResize(maxWidth, maxHeight);
            if (Down != null)
            {
                if (GameLog.GetPlatform() != MagicPlatform.MOBILE)
                {
                    Down.fontSize = LabelStyle.fontSize;
                }
                else
                {
                    Down.font = LabelStyle.font;
                }
            }
        }

        public override string ToString()
        {
            return base.ToString() + (!AutoRepeat ? string.Empty : " autorepeat ");
        }


        /* ------------------------------------------------------------------------
         * Static methods
         * ----------------------------------------------------------------------*/

        public static Control Create(State state, XmlNode node)
        {
            // Returns null for a missing node or for any element other than mx:Button.
            return node == null || node.Name != "mx:Button" ? null : new Button(state, node);
        }

        /// <summary>
        /// Fakes an outline by drawing the label in BorderColor at all eight one-pixel offsets
        /// around Source, in the order (-1,0), (-1,-1), (0,-1), (1,-1), (1,0), (1,1), (0,1),
        /// (-1,1), then once more at the original position in the style's normal text colour.
        /// Backgrounds are cleared so only the glyphs are drawn.
        /// </summary>
        private void RenderFrame(GUIStyle style)
        {
            if (!Frame)
            {
                return;
            }

            Border = new GUIStyle(style);
            Border.normal.textColor = BorderColor;
            Border.normal.background = null;
            Border.hover.background = null;
            Border.active.background = null;

            var tempSource = new Rect(Source);
            tempSource.x -= 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            tempSource.y -= 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            tempSource.x += 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            tempSource.x += 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            tempSource.y += 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            tempSource.y += 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            tempSource.x -= 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            tempSource.x -= 1f;
            GUI.Label(tempSource, GetLabel(), Border);

            // Steps back from (-1,1) to (0,0) for the final, centred pass.
            tempSource.x += 1f;
            tempSource.y -= 1f;
            Border.normal.textColor = style.normal.textColor;

            GUI.Label(tempSource, GetLabel(), Border);
        }

        /// <summary>
        /// Runs later through PendingAction and requires Clicked to be non-null at that moment.
        /// </summary>
        private void OnClicked()
        {
            Clicked(this);
        }
    }
}
