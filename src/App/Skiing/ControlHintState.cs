/*
 * Shows a picture of the user's selected control scheme and, for tilt control only, swings it back
 * and forth on each UpdateHint call. On enable it locks input, loads the hint layout and loads the
 * texture named after the scheme. If the hint is turned off in the user config or the race has no
 * input controller, it only sets a flag on CanvasControls.
 */
using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using App.Skiing;
using Audio;
using App.Menu;
using AppCore;
using App.Menus;
using b;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Skiing
{
    public class ControlHintState : State
    {
        /// <summary>
        /// Largest value passed to SetRotation: localoffset stays in [-1, 1], so the image turns
        /// between -20 and 20.
        /// </summary>
        private const float ANIMATION_DELTA_OFFSET_X = 20.0f;
        /// <summary>
        /// Seconds for localoffset to move one unit, so a full swing from -1 to 1 takes 1.6 s.
        /// </summary>
        private const float ANIMATION_DELTA_OFFSET_TIME_IN_S = 0.8f;

        public Canvas CanvasControls;
        public Image ImageControls;

        private float localoffset;
        private bool reverse;
        private bool isTiltScheme;
        private float newTime;

        public override void OnEnable2()
        {
            base.OnEnable2();
            this.reverse = false;
            this.localoffset = 0.5f;
            // A negative value marks the first UpdateHint call, which then gets a delta of zero.
            this.newTime = -1.0f;

            ControlNode.Shared.InputLocked = true;

            SetLayout(GuiReader.Read(this, "StateGameRaceControlHint"));

            RaceState _GameRaceState = State.GetState<RaceState>();
            XmlGameUserConfig config = ((XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig());
            if (config.ShowControlHint && _GameRaceState.GetInputController() != null)
            {
                ControlBase currentActor = _GameRaceState.GetInputController().GetSelectedScheme();
                Texture2D _texture = TextureLoader.Load(this, "Gui/Textures/Scheme_" + currentActor.ControlName + ".png") as Texture2D;
                ImageControls.SetTexture(_texture);
                if (currentActor is TiltControl)
                {
                    this.isTiltScheme = true;
                }
                else
                {
                    this.isTiltScheme = false;
                    // Non-tilt schemes keep the image at zero rotation, since UpdateHint only
                    // animates tilt.
                    ImageControls.SetRotation(0.0f, true);
                }
            }
            else
            {
                CanvasControls.aAZ = false;
            }
        }

        public override void UpdateHint()
        {
            base.UpdateHint();

            if (newTime < 0.0f)
            {
                this.newTime = GameLog.GetTime();
            }
            float deltatime = GameLog.GetTime() - newTime;
            newTime = GameLog.GetTime();

            if (isTiltScheme)
            {
                // Clamping below lands exactly on ±1, so these exact checks flip direction at each
                // end. Starting at 0.5 and moving forward, the image reaches 1 after 0.4 s, then
                // -1 after another 1.6 s.
                if (localoffset == 1.0f || localoffset == -1.0f)
                {
                    reverse = !reverse;
                }

                float newlocaloffset = localoffset + (deltatime / ANIMATION_DELTA_OFFSET_TIME_IN_S) * (!reverse ? 1 : -1);
                localoffset = Mathf.Clamp(newlocaloffset, -1.0f, 1.0f);
                ImageControls.SetRotation(localoffset * ANIMATION_DELTA_OFFSET_X, true);
            }
        }
    }
}
