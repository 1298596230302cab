/*
 * Touch scheme that steers by dragging a thumb horizontally in the left half of the screen, and
 * brakes or throttles with zones on the right half. The drag origin is taken when the thumb
 * touches down. Each later move turns the horizontal distance from that origin into a steering
 * value between -1 and 1, measured against a thumb width derived from screen density.
 */
using UnityEngine;
using AppCore;
using App.Ipc;

namespace App.Menu
{
	public class ThumbControl : ControlBase
	{
		public ThumbControl(string cameraName, bool useAccel) : base(cameraName, useAccel)
		{
			this.thumbZone = new TouchZone("Thumb", new Rect(0f, 0f, (float)Screen.width * 0.5f, this.ControlHeight));
			float num = Screen.dpi;
			// When the platform reports no dpi, density is the screen diagonal in pixels divided
			// by the device's listed diagonal. If the device is unknown, thumbSize keeps its
			// 200-pixel default.
			if (num == 0f)
			{
				XmlAppSectionDeviceHardware xmlSectionHardware = ConfigApp.Get<XmlAppSectionDeviceHardware>();
				XmlHardwareDevice device = xmlSectionHardware.GetDevice(DeviceInfo.GetDeviceModel());
				if (device != null)
				{
					float num2 = device.Diagonal;
					Vector2 vector = new Vector2((float)Screen.width, (float)Screen.height);
					float magnitude = vector.magnitude;
					num = magnitude / num2;
					this.thumbSize = this.thumbSizeInches * num;
				}
			}
			else
			{
				this.thumbSize = this.thumbSizeInches * num;
			}
			// Thumb width as a fraction of screen width. Example: at 326 dpi, 0.86 * 326 is about
			// 280 pixels, which on a 960-pixel-wide screen gives about 0.29.
			this.thumbRange = this.thumbSize / (float)Screen.width;
			if (this.UseSingleAxis)
			{
				this.BrakeZone.Bounds = new Rect((float)Screen.width * 0.5f, 0f, (float)Screen.width * 0.5f, this.ControlHeight);
				return;
			}
			// Touch positions count from the bottom of the screen. Throttle therefore takes the
			// lower 35% of the control height on the right, and brake takes the part above it.
			this.BrakeZone.Bounds = new Rect((float)Screen.width * 0.5f, this.ControlHeight * 0.35f, (float)Screen.width * 0.5f, this.ControlHeight * 0.65f);
			this.ThrottleZone.Bounds = new Rect((float)Screen.width * 0.5f, 0f, (float)Screen.width * 0.5f, this.ControlHeight * 0.35f);
		}

		/// <summary>
		/// Hides the base IsSingleAxis; calls through a ControlBase reference still get the bool.
		/// </summary>
		public TouchZone IsSingleAxis()
		{
			return this.thumbZone;
		}

		protected override void ReleaseFinger(int fingerId)
		{
			base.ReleaseFinger(fingerId);
			this.thumbZone.Release(fingerId);
		}

		public override void BindElement(TouchControls settings)
		{
			if (settings != null && settings is PadTouchControls)
			{
				this.ButtonWidth = (settings as PadTouchControls).GetPadBackground().pixelInset.width;
			}
		}

		protected override void ProcessTouch(Touch touch)
		{
			base.ProcessTouch(touch);
			Vector2 vector = touch.position;
			if (this.thumbZone.HandleTouch(touch))
			{
				// The clamp affects only the drag origin recorded below. Later moves read the
				// zone's own normalized position.
				if ((float)vector.x < this.ButtonWidth * 0.5f)
				{
					vector.x = this.ButtonWidth * 0.5f;
				}
				if (touch.phase == TouchPhase.Began)
				{
					this.DragOrigin = vector;
					this.DragOrigin.x = this.DragOrigin.x / (float)Screen.width;
					this.DragOrigin.y = this.DragOrigin.y / (float)Screen.height;
					return;
				}
				float num = this.thumbRange * 0.5f;
				float num2 = this.thumbZone.NormalizedPosition.x - this.DragOrigin.x;
				// The offset is measured against half the thumb range. Example: with a range of
				// 0.29, a move of 0.073 of the screen width gives 0.5. Its magnitude then goes
				// through MathUtil.Pow with exponent 1.5, the sign is restored, and the result is
				// clamped to [-1, 1].
				float num3 = num2 / num;
				bool flag = num3 < 0f;
				num3 *= (float)((!flag) ? 1 : -1);
				num3 = MathUtil.Pow(num3, 1.5f);
				num3 *= (float)((!flag) ? 1 : -1);
				num3 = ((num3 <= 1f) ? num3 : 1f);
				num3 = ((num3 >= -1f) ? num3 : -1f);
				this.Steering = num3;
			}
		}

		public float ButtonWidth;

		private TouchZone thumbZone;

		public Vector2 DragOrigin = Vector2.zero;

		private float thumbSizeInches = 0.86f;

		private float thumbSize = 200f;

		private float thumbRange;
	}
}
