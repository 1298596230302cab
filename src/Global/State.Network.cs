// State: what a network connection and its transfer dialog call on the state that owns them.
public partial class State
{
	// the state's work runs (a transfer is under way) or stopped (on a message)
	public void C(bool running)
	{
		Activate(running);
	}

	// the state runs unseen (before its dialog shows): meanwhile no button takes input
	public void D(bool unseen)
	{
		c(unseen);
	}

	public void A(object evt, bool broadcast, bool immediate)
	{
		bool handled = false;
		OnEvent(evt, ref handled);
	}
}
