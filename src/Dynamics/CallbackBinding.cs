using System;

namespace Dynamics
{
	// A step of the walk: once a state of the target type is up, calls the action.
	public class CallbackBinding : TimedAction
	{
		private readonly Action action;

		public CallbackBinding(Type targetType, Action action, string label, float timeLimit) : base(targetType, timeLimit, label)
		{
			this.action = action;
		}

		protected override void Step(out bool done, out bool abort, StepContext context)
		{
			abort = false;
			done = FindTarget() != null;
			if (done) {
				action();
			}
		}
	}
}
