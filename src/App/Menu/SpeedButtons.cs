/*
 * SpeedButtons turns key presses, touches and left mouse clicks into two one-frame requests,
 * FasterRequested and SlowerRequested, using two touch zones that split a strip of the screen into
 * a left (slower) and a right (faster) half. MissedFlagEvent is a small NullPhysics payload that
 * carries a flag index and a boolean.
 */
using System;
using UnityEngine;
using App.Skiing;

namespace App.Menu {
	
	public class SpeedButtons : InputBase {
		public SpeedButtons(String name) : base(name) {
			// The slower zone starts at x = 0 and is half the screen wide, so on a 1280-pixel
			// screen it covers x 0 to 640 and is ControlHeight tall.
			this.SlowerButton = new TouchZone("Slower", new Rect(0f, 0f, ((float)Screen.width) * 0.5f, ControlHeight));
			// The faster zone starts at the screen midpoint, x = 640 on a 1280-pixel screen, and
			// its width is the full screen width.
			this.FasterButton = new TouchZone("Faster", new Rect(((float)Screen.width) * 0.5f, 0, (float)Screen.width, ControlHeight));
		}
		
		protected override void ReleaseFinger(int fingerId)
		{
			base.ReleaseFinger(fingerId);
			// A released finger is passed to both zones, because either zone may be the one
			// holding it.
			this.SlowerButton.Release(fingerId);
            this.FasterButton.Release(fingerId);
		}
		
		protected override void UpdateKeyboard()
		{
			base.UpdateKeyboard();
			
			// Both flags are cleared on every keyboard update, so a request lasts only for the
			// frame in which the key went down. Plus is tested before Minus, so if both keys go
			// down in the same frame, only FasterRequested is set.
			FasterRequested = SlowerRequested = false;
			
			if(Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus)) {
				FasterRequested = true;
			}
			else if(Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus)) {
				SlowerRequested = true;
			}			
		}
		
		protected override void ProcessTouch(Touch touch)
		{
			base.ProcessTouch(touch);
			
			SlowerButton.HandleTouch(touch);
            FasterButton.HandleTouch(touch);
			
			// After each zone has handled the touch, the flags are reset and are set again only by
			// a left mouse-button press in this frame. The press is tested against each zone's
			// Bounds at RootNode.MousePosition, and the slower zone is tested first.
			SlowerRequested = FasterRequested = false;
			
			if(Input.GetMouseButtonDown(0)){
				if(this.SlowerButton.Bounds.Contains(RootNode.MousePosition)) {
					SlowerRequested=true;
				}
				else if(this.FasterButton.Bounds.Contains(RootNode.MousePosition)) {
					FasterRequested=true;
				}
			}
		}
		
		public TouchZone FasterButton;
        public TouchZone SlowerButton;
        public bool FasterRequested;
        public bool SlowerRequested;
    }
	
	public class MissedFlagEvent: NullPhysics
    {
        public int Index;
        public bool Flagged;
        /// <summary>
        /// The constructor stores tid in Index and iss in Flagged.
        /// </summary>
        public MissedFlagEvent(int tid,bool iss) {
            Index = tid;
            Flagged = iss;
        }

    }

}
