/*
 * Turns raw input into three per-frame outputs, Throttle, Steering and Horizontal, on top of
 * InputBase's platform dispatch. Update zeroes them, sets Throttle to 1 in single-axis mode, then
 * lets InputBase run either the keyboard path or the touch path. The touch path feeds every touch
 * to the brake and throttle zones and reads their pressed state afterwards. Subclasses place the
 * zones and fill Steering or Horizontal from their own touches.
 */
using UnityEngine;
using AppCore;
using Client;

namespace App.Menu
{
	public class ControlBase : InputBase
	{
		public ControlBase(string cameraName, bool stateAffectsSteering) : base(cameraName)
		{
			this.UseSingleAxis = stateAffectsSteering;
			// Both zones start with an empty rectangle, and subclass constructors assign their
			// Bounds. A zone left empty never contains a touch point, so it never claims a finger.
			this.BrakeZone = new TouchZone("Brake", new Rect(0f, 0f, 0f, 0f));
			this.ThrottleZone = new TouchZone("Throttle", new Rect(0f, 0f, 0f, 0f));
		}

		public bool IsSingleAxis()
		{
			return this.UseSingleAxis;
		}

		public TouchZone GetBrakeZone()
		{
			return this.BrakeZone;
		}

		public TouchZone GetThrottleZone()
		{
			return this.ThrottleZone;
		}

		public float GetSteering()
		{
			return this.Steering;
		}

		public float GetHorizontal()
		{
			return this.Horizontal;
		}

		public float GetThrottle()
		{
			return this.Throttle;
		}

		protected override void ReleaseFinger(int fingerId)
		{
			base.ReleaseFinger(fingerId);
			this.BrakeZone.Release(fingerId);
			this.ThrottleZone.Release(fingerId);
		}

		public override void Update()
		{
			this.Throttle = 0f;
			this.Steering = 0f;
			this.Horizontal = 0f;
			// Single-axis mode drives forward by default. The touch path changes this only while
			// the brake zone is held, but UpdateKeyboard always overwrites it.
			if (this.UseSingleAxis)
			{
				this.Throttle = 1f;
			}
			base.Update();
		}

		protected override void UpdateKeyboard()
		{
			this.Horizontal = 0f;
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				this.Horizontal = -1f;
			}
			else if (Input.GetKey(KeyCode.RightArrow))
			{
				this.Horizontal = 1f;
			}
			// Up wins over Down. With neither key held, Throttle becomes 0, so the keyboard path
			// ignores the single-axis default.
			if (Input.GetKey(KeyCode.UpArrow))
			{
				this.Throttle = 1f;
				return;
			}
			if (Input.GetKey(KeyCode.DownArrow))
			{
				this.Throttle = -1f;
				return;
			}
			this.Throttle = 0f;
		}

		protected override void UpdateTouches()
		{
			base.UpdateTouches();
			// Brake is checked first, so holding both zones gives -1.
			if (this.BrakeZone.IsPressed())
			{
				this.Throttle = -1f;
				return;
			}
			if (this.ThrottleZone.IsPressed())
			{
				this.Throttle = 1f;
			}
		}

		protected override void ProcessTouch(Touch touch)
		{
			base.ProcessTouch(touch);
			this.BrakeZone.HandleTouch(touch);
			this.ThrottleZone.HandleTouch(touch);
		}

		public virtual void Initialize()
		{
		}

		public virtual bool NeedsRedraw()
		{
			return false;
		}

		public virtual void BindElement(TouchControls settings)
		{
		}

		protected bool UseSingleAxis;

		protected TouchZone BrakeZone;

		protected TouchZone ThrottleZone;

		protected float Steering;

		protected float Horizontal;

		protected float Throttle;
	}
}
