// A state that requests bundles for what follows it, and closes when they are loaded.
public class LoadCompleteState : State
{
	public override void OnEvent(object evt, ref bool handled)
	{
		base.OnEvent(evt, ref handled);
		// Handled only after the base state has processed the event.
		if (evt is LoadCompleteEvent) {
			j();
		}
	}
}
