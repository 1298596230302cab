/*
 * Touch scheme with a left quarter that sets Horizontal to -1, a middle half that brakes, and a
 * right zone that sets Horizontal to 1. It always runs in single-axis mode and leaves the throttle
 * zone empty. On touch devices, Throttle is therefore 1 unless the brake is held.
 */
using UnityEngine;
using AppCore;
using Client;

namespace App.Menu
{
	public class TwoZoneControl : ControlBase
	{
		public TwoZoneControl(string cameraName) : base(cameraName, true)
		{
			this.leftZone = new TouchZone("Left", new Rect(0f, 0f, (float)Screen.width * 0.25f, this.ControlHeight));
			this.BrakeZone.Bounds = new Rect((float)Screen.width * 0.25f, 0f, (float)Screen.width * 0.5f, this.ControlHeight);
			// Starts at three quarters of the screen width and extends one full screen width from
			// there.
			this.rightZone = new TouchZone("Right", new Rect((float)Screen.width * 0.75f, 0f, (float)Screen.width, this.ControlHeight));
		}

		/// <summary>
		/// This and GetBrakeZone hide the base members of the same names, returning the left and
		/// right zones.
		/// </summary>
		public TouchZone IsSingleAxis()
		{
			return this.leftZone;
		}

		public TouchZone GetBrakeZone()
		{
			return this.rightZone;
		}

		protected override void ReleaseFinger(int fingerId)
		{
			base.ReleaseFinger(fingerId);
			this.rightZone.Release(fingerId);
			this.leftZone.Release(fingerId);
		}

		protected override void ProcessTouch(Touch touch)
		{
			base.ProcessTouch(touch);
			// A touch claimed by the left zone is not offered to the right zone.
			if (this.leftZone.HandleTouch(touch))
			{
				this.Horizontal = -1f;
				return;
			}
			if (this.rightZone.HandleTouch(touch))
			{
				this.Horizontal = 1f;
			}
		}

		private TouchZone leftZone;

		private TouchZone rightZone;
	}
}
