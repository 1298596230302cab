using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Dynamics
{
	// A step of the walk: presses a button of a state of the target type once the state takes input, as a click does.
	public class ButtonBinding : TimedAction
	{
		protected readonly string Control;

		public ButtonBinding(Type targetType, string control, string label, float timeLimit) : base(targetType, timeLimit, label)
		{
			Control = control;
		}

		protected override void Step(out bool done, out bool abort, StepContext context)
		{
			abort = done = false;
			State state = FindTarget();
			if (state == null || state.IsBlocked() || State.IsTransitioning()) {
				return;
			}
			Button button = GuiHelper.FindControl<Button>(Control, state);
			if (button != null && button.Clicked != null) {
				RootNode.PendingAction = delegate { button.Clicked(button); };
				done = true;
			}
		}

		public override string ToString()
		{
			return base.ToString() + " " + Control;
		}
	}
}
