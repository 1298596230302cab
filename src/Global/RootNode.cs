using System;
using UnityEngine;

// The root of the state tree, and the input of the frame: touches, the mouse position in GUI coordinates,
// and the action of the button clicked in the last GUI pass, run at the start of the next frame.
public class RootNode : ControlNode
{
	public static Action PendingAction;
	public static Touch[] TouchInputs = new Touch[0];
	public static Vector2 MousePosition;

	public static void ReadInput()
	{
		TouchInputs = Input.touches;
		Vector3 mouse = Input.mousePosition;
		MousePosition = new Vector2(mouse.x, Screen.height - mouse.y);
	}

	public static void RunPendingAction()
	{
		Action action = PendingAction;
		PendingAction = null;
		if (action != null) {
			action();
		}
	}
}
