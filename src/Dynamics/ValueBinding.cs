using System;
using AppCore;

namespace Dynamics
{
	// A step of the walk: stays on a state of the target type for the given number of seconds.
	public class ValueBinding : TimedAction
	{
		private readonly float seconds;

		public ValueBinding(Type targetType, float seconds, string label, float timeLimit) : base(targetType, timeLimit, label)
		{
			this.seconds = seconds;
		}

		protected override void Step(out bool done, out bool abort, StepContext context)
		{
			abort = false;
			done = FindTarget() != null && GameLog.GetTime() - StartTime >= seconds;
		}
	}
}
