using AppCore;

// The start of the game from outside (a launch request for a profile): keeps the pending request; a null request drops it.
public class MainLaunchState : State
{
	// A request to start the game for a profile.
	public class ProfileRequest
	{
	}

	private ProfileRequest request;

	/// <summary>
	/// Only the latest request is kept; each call overwrites the previous one.
	/// </summary>
	public void SetRequest(ProfileRequest request)
	{
		GameLog.Log(LogCat.STATE, "launch request " + (request == null ? "reset" : "set"));
		this.request = request;
	}
}
