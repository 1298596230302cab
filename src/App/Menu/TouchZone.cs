/*
 * A screen rectangle that holds one finger at a time. A touch that begins inside it, or any touch
 * from the finger it already holds, updates its pixel and screen-fraction positions; releasing
 * that finger frees the zone. A mouse press counts as finger 0.
 */
using System;
using System.Linq;
using Client;
using UnityEngine;

namespace App.Menu
{
	public class TouchZone
	{
		public TouchZone(string name, Rect rect)
		{
			this.Label = name;
			this.FingerId = -1;
			this.NormalizedPosition = Vector2.zero;
			this.Bounds = rect;
		}

		public bool IsPressed()
		{
			// -1 means no finger is held.
			return this.FingerId > -1;
		}

		public bool Release(int fingerId)
		{
			// Releases of other fingers are ignored, so zones that receive the same release call
			// each keep their own finger.
			if (fingerId == this.FingerId)
			{
				this.FingerId = -1;
				return true;
			}
			return false;
		}

		public bool OnMouseDown(Vector2 mousePos)
		{
			if (this.Bounds.Contains(mousePos))
			{
				this.FingerId = 0;
				this.LastPosition = mousePos;
				this.NormalizedPosition = this.LastPosition;
				this.NormalizedPosition.x /= (float)Screen.width;
				this.NormalizedPosition.y /= (float)Screen.height;
				return true;
			}
			return false;
		}

		public bool OnMouseUp()
		{
			if (this.FingerId > -1)
			{
				this.FingerId = -1;
				return true;
			}
			return false;
		}

		public bool HandleTouch(Touch touch)
		{
			// A new touch beginning inside the bounds takes over even while another finger is
			// held. Example: a touch at (480, 320) on a 960x640 screen gives a normalized position
			// of (0.5, 0.5).
			if ((touch.phase == TouchPhase.Began && this.Bounds.Contains(touch.position)) || touch.fingerId == this.FingerId)
			{
				this.FingerId = touch.fingerId;
				this.LastPosition = touch.position;
				this.NormalizedPosition = this.LastPosition;
				this.NormalizedPosition.x /= (float)Screen.width;
				this.NormalizedPosition.y /= (float)Screen.height;
				return true;
			}
			return false;
		}

		public int FingerId;

		public string Label;

		public Vector2 NormalizedPosition;

		public Rect Bounds;

		public Vector2 LastPosition;
	}
}
