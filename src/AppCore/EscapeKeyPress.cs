namespace AppCore
{
	// The escape (back) key, sent down the state tree to the layouts and the states' back-key handlers.
	public class EscapeKeyPress
	{
	}

	// The enter key, sent down the state tree to the layouts.
	public class EnterKeyPress
	{
	}

	// Told when a state of the tree is enabled or disabled (State.qc).
	public interface IStateListener
	{
		void OnStateEnabled(ControlNode node);

		void OnStateDisabled(ControlNode node);
	}
}
