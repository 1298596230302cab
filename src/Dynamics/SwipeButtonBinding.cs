using System;

namespace Dynamics
{
	// A step of the walk: presses a carousel's More/Less button, a control of the state's layout (not a field).
	public class SwipeButtonBinding : ButtonBinding
	{
		public SwipeButtonBinding(Type targetType, string control, string label, float timeLimit) : base(targetType, control, label, timeLimit)
		{
		}
	}
}
