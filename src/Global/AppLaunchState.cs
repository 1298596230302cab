// The application's run: ready to exit once the application quits, when the stores save the user's data.
public class AppLaunchState : State
{
	public bool ReadyToExit;

	public override void OnApplicationQuit()
	{
		ReadyToExit = true;
	}
}
