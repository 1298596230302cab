/*
 * Touch scheme that steers by tilting the device and brakes or throttles with screen-wide zones.
 * Sensitivity and its factor are static, so all instances share them. Initialize loads sensitivity
 * from the profile's controls config; NeedsRedraw writes the current value back and reports
 * whether it differed.
 */
using System;
using System.Linq;
using UnityEngine;
using AppCore;
using Client;

namespace App.Menu
{
	public class TiltControl : ControlBase
	{
		public TiltControl(string cameraName, bool noBrakeThrottle) : base(cameraName, noBrakeThrottle)
		{
			if (this.UseSingleAxis)
			{
				this.BrakeZone.Bounds = new Rect(0f, 0f, (float)Screen.width, this.ControlHeight);
			}
			else
			{
				this.BrakeZone.Bounds = new Rect(0f, 0f, (float)Screen.width * 0.5f, this.ControlHeight);
				this.ThrottleZone.Bounds = new Rect((float)Screen.width * 0.5f, 0f, (float)Screen.width * 0.5f, this.ControlHeight);
			}
			this.isIPhone = (Application.platform == RuntimePlatform.IPhonePlayer);
		}

		public void SetSensitivity(float value)
		{
			TiltControl.sensitivity = value;
			if (value < 0.5f)
			{
				// Below 0.5 the factor runs from 0.5 to 1; above it, from 1 to 4. For example,
				// 0.25 gives 0.75 and 0.75 gives 2.5. Mathf.Lerp clamps its parameter, so any
				// value over 1 gives 4.
				float t = value * 2f;
				TiltControl.sensitivityFactor = Mathf.Lerp(0.5f, 1f, t);
				return;
			}
			float t2 = (value - 0.5f) * 2f;
			TiltControl.sensitivityFactor = Mathf.Lerp(1f, MaxFactor, t2);
		}

		/// <summary>
		/// Hides the base bool member and returns the shared sensitivity.
		/// </summary>
		public float IsSingleAxis()
		{
			return TiltControl.sensitivity;
		}

		public override void Initialize()
		{
			base.Initialize();
			XmlDictionary controls = State.GetState<ProfileManager>().GetConfig().Controls;
			string value;
			if (controls.TryGetValue(this.ControlName + "Sensitivity", out value))
			{
				this.SetSensitivity(float.Parse(value));
				return;
			}
			this.SetSensitivity(DefaultSensitivity);
		}

		public override bool NeedsRedraw()
		{
			base.NeedsRedraw();
			XmlDictionary controls = State.GetState<ProfileManager>().GetConfig().Controls;
			string stored;
			bool result;
			if (controls.TryGetValue(this.ControlName + "Sensitivity", out stored))
			{
				// Compares text forms, so any difference from the stored string counts as needing
				// a redraw. The current value is then saved in every case.
				result = (stored != this.IsSingleAxis().ToString());
			}
			else
			{
				result = true;
			}
			controls[this.ControlName + "Sensitivity"] = this.IsSingleAxis().ToString();
			return result;
		}

		public override void Update()
		{
			base.Update();
			// Example: an acceleration y of -0.3 at factor 1 gives 0.6. On iPhone in
			// LandscapeRight the sign is flipped.
			this.Steering = -Input.acceleration.y * 2f * TiltControl.sensitivityFactor;
			if (this.isIPhone && Screen.orientation == ScreenOrientation.LandscapeRight)
			{
				this.Steering *= -1f;
			}
			float num = 0f;
			if (Math.Abs(this.Steering) < num)
			{
				this.Steering = 0f;
			}
			// With the dead zone at 0, these two lines only clamp steering to [-1, 1].
			this.Steering = Math.Min(this.Steering - num, 1f);
			this.Steering = Math.Max(this.Steering + num, -1f);
		}

		private const float MaxFactor = 4f;

		private const float DefaultSensitivity = 0.5f;

		private bool isIPhone;

		private static float sensitivityFactor = 1f;

		private static float sensitivity = DefaultSensitivity;
	}
}
