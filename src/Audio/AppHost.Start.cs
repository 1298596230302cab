using AdLoading;
using App.Menus;
using App.Services;

namespace Audio
{
	// The start, before the game's own start (StartupController) goes on: the edition state (the one
	// AppConfigLoader), the sound groups, the configuration with the user's stores, the edition and the language,
	// and the first screen, which opens the main menu once the loading of the start completes.
	public partial class AppHost
	{
		public override void OnEnable2()
		{
			base.OnEnable2();
			GetState<EditionState>();
			// Added to the root node beside the host, not as the host's child.
			GetNode().AddChild(GetState<SoundGroupManager>());
			AddChild<AppLaunchState>();
			AddChild<AdBundleLoader>();
			AddChild<LocalizationController>();
			AddChild<SplashScreenState>();
		}
	}
}
