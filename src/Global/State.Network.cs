// State: what a network connection and its transfer dialog call on the state that owns them.
public partial class State
{

	public void PostEvent(object evt, bool broadcast, bool immediate)
	{
		// The event goes only to this state's OnEvent, at once; whether it was handled is not
		// returned.
		bool handled = false;
		OnEvent(evt, ref handled);
	}
}
