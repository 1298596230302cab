using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Dynamics
{
	// A step of the walk: types a text into a text field of a state of the target type.
	public class TextInputBinding : TimedAction
	{
		private readonly string control;
		private readonly string text;

		public TextInputBinding(Type targetType, string control, string text, string label, float timeLimit) : base(targetType, timeLimit, label)
		{
			this.control = control;
			this.text = text;
		}

		protected override void Step(out bool done, out bool abort, StepContext context)
		{
			abort = done = false;
			State state = FindTarget();
			TextInput input = state != null && !state.IsBlocked() ? GuiHelper.FindControl<TextInput>(control, state) : null;
			if (input != null) {
				input.SetText(text);
				done = true;
			}
		}

		public override string ToString()
		{
			return base.ToString() + " " + control + " = " + text;
		}
	}
}
