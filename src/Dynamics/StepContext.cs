namespace Dynamics
{
	// What the walk hands each step of its script (TimedAction.Run); the steps need nothing from it yet.
	public class StepContext
	{
	}
}
