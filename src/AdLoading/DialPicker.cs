/*
 * Turns mouse presses on a circular background image into a hue and saturation, and reads
 * brightness from a slider, keeping the combined colour in one HsvColor value. CacheGeometry
 * stores the wheel's centre and the dot's half-size, so it must run again whenever the background
 * or dot moves or resizes. Update is meant to run every frame: it reads input, then places the dot
 * and recolours the dot, slider and background from the stored colour.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace AdLoading
{
    public class DialPicker
    {
        /// <summary>
        /// Centre of the background rectangle; angle and radius are measured from this point.
        /// </summary>
        private Vector2 _coord;
        private Rect _bounds;
        private Image _bg;
        private HsvColor _data;
        private Image _dot;
        /// <summary>
        /// Negative half of the dot's size, so adding it to a point centres the dot on that point.
        /// </summary>
        private Vector2 _dotoffset;
        private Slider _slider;
        /// <summary>
        /// Optional; when set, its rectangle decides where presses count instead of the wheel's,
        /// and presses outside the wheel clamp to the rim.
        /// </summary>
        private Canvas _canvas;

        public DialPicker(Image bg, Image dot, Slider slider, Canvas canvas = null)
        {
            _bg = bg;
            _dot = dot;
            _slider = slider;
            _canvas = canvas;
            Color = Color.white;
            _slider.Value = _data.br;
            CacheGeometry();
        }

        public Color Color
        {
            get
            {
                return _data.GetColor();
            }
            set
            {
                _data = HsvColor.From(value);
                _slider.Value = _data.br;
            }
        }

        public void CacheGeometry()
        {
            _dotoffset = new Vector2(-_dot.GetRect().width * 0.5f, -_dot.GetRect().height * 0.5f);
            _bounds = _bg.GetRect();
            _coord = new Vector2(_bounds.x + _bounds.width * 0.5f, _bounds.y + _bounds.height * 0.5f);
        }

        public void Update()
        {
            if (Input.GetMouseButton(0))
            {
                var delta = Vector2.zero;
                Vector2 position = Control.GetMousePosition();
                Rect rect = _canvas == null ? _bounds : _canvas.GetRect();
                if (rect.Contains(position))
                {
                    delta.x = _coord.x - position.x;
                    delta.y = _coord.y - position.y;
                    float distance = Mathf.Sqrt(delta.x * delta.x + delta.y * delta.y);
                    // Radius is clamped to half the wheel width so saturation stays within 0..1;
                    // on a 200-wide wheel a press 50 px from the centre gives 0.25, and one 150 px
                    // away gives 1.
                    float radius = Mathf.Clamp(distance, 0.0f, _bounds.width * 0.5f);
                    // Vector3.Angle only returns 0..180: a press right of centre gives 0 and one
                    // straight above gives 90; presses below centre (delta.y negative in GUI
                    // coordinates) are mirrored into 180..360 so the full circle maps onto ang
                    // 0..1.
                    float angle = Vector3.Angle(new Vector3(-1f, 0f, 0f), delta);
                    if (delta.y < 0.0)
                    {
                        angle = 360f - angle;
                    }

                    _data.ang = angle / 360f;
                    _data.sat = radius / (_bounds.width * 0.5f);
                }
            }

            // Brightness is always taken from the slider, so after construction the slider is the
            // only way to change it.
            _data.br = _slider.Value;
            float dirX = Mathf.Cos(_data.ang * 360f * Mathf.Deg2Rad);
            float dirY = -Mathf.Sin(_data.ang * 360f * Mathf.Deg2Rad);
            // Inverse of the mapping above: cos and sin of the stored angle, with y negated for
            // downward GUI coordinates, scaled by saturation times the wheel radius.
            Vector2 offset = new Vector2(dirX, dirY) * _bounds.width * _data.sat * 0.5f;
            _dot.Left(_coord.x + _dotoffset.x + offset.x);
            _dot.Top(_coord.y + _dotoffset.y + offset.y);
            Color color = _data.GetColor();
            _dot.Color = color;
            var data = new HsvColor(_data.ang, _data.sat, 1f);
            // The slider shows the current hue and saturation at full brightness.
            _slider.Color = data.GetColor();
            _slider.Color.a = 1f;
            _bg.Color = Color.white * _data.br;
            // Multiplying a Color by a float also scales alpha, so alpha is restored to keep the
            // background opaque.
            _bg.Color.a = 1f;
        }
    }
}
