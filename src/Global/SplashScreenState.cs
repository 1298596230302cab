using App.Menus;
using App.Services;
using AppCore;

// The first screen: it stays until the loading of the start completes, then opens the main menu.
public class SplashScreenState : State
{
	// a download progress as a percentage
	public static string FormatProgress(int progress, int size)
	{
		// Widened to long so that progress*100 cannot overflow int. 512 of 2048 gives "25%"; a
		// size of 0 throws.
		return 100L * progress / size + "%";
	}

	public override void OnEvent(object evt, ref bool handled)
	{
		base.OnEvent(evt, ref handled);
		if (evt is LoadCompleteEvent) {
			XmlAppQuality quality = StartupController.DeviceQuality;
			GameLog.Log(LogCat.STATE, "started: edition " + GetState<EditionState>().Edition.Id + ", language " + GetState<UserConfigState>().GetConfig().Language + ", device quality " + (quality != null ? quality.Level.ToString() : "none"));
			// Closes this state before the menu opens.
			j();
			GetState<StartupController>().OpenModeMenu();
		}
	}
}
