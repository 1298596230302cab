/*
 * Base for input schemes. On iPhone and Android, Update goes through the frame's touch list; on
 * every other platform it calls the keyboard hook. The touch path sends each ended or cancelled
 * touch to ReleaseFinger and every other touch to ProcessTouch, which subclasses override.
 */
using System;
using UnityEngine;

namespace App.Menu
{
	public class InputBase : ICloneable
	{
		public InputBase(string cameraName)
		{
			// Subclasses size their zones from 80% of the screen height, measured at construction
			// time.
			this.ControlHeight = (float)Screen.height * 0.8f;
			this.ControlName = cameraName;
		}

		public object Clone()
		{
			// This is a shallow copy: reference fields, such as zones held by subclasses, stay
			// shared with the original.
			return base.MemberwiseClone();
		}

		protected virtual void ReleaseFinger(int fingerId)
		{
		}

		public virtual void Update()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				this.UpdateTouches();
			}
			else
			{
				this.UpdateKeyboard();
			}
		}

		protected virtual void UpdateKeyboard()
		{
		}

		protected virtual void UpdateTouches()
		{
			for (int i = 0; i < RootNode.TouchInputs.Length; i++)
			{
				Touch touch = RootNode.TouchInputs[i];
				int fingerId = touch.fingerId;
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					this.ReleaseFinger(fingerId);
				}
				else
				{
					this.ProcessTouch(touch);
				}
			}
		}

		protected virtual void ProcessTouch(Touch touch)
		{
		}

		public string ControlName;

		protected float ControlHeight;
	}
}
