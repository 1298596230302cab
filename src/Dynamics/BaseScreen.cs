namespace Dynamics
{
	// A script of the game's automated walk: the steps in order, and the error log lines the walk may ignore.
	public abstract class BaseScreen
	{
		public abstract TimedAction[] BuildBindings(LicenseTestConfig config);

		public abstract bool IsIgnoredLogMessage(string message);
	}
}
