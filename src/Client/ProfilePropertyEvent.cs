namespace Client
{
	// Posted when a profile part came from the server (the login's profile sync).
	public class ProfilePropertyEvent
	{
		/// <summary>
		/// The profile part that arrived; this event carries only its Property key.
		/// </summary>
		public Property Property;
	}
}
