using AppCore;

// Loads the configuration at the start (the AppConfig sections, the project's runtime flags) and then the bundles
// the states request.
public class ConfigLoadState : State
{
	private bool loaded;

	public override void OnEnable2()
	{
		base.OnEnable2();
		ConfigApp.Load();
		// Missing flags become an empty array, so readers never see null.
		GameLog.RuntimeFlags = GameLog.GetApplicationSettings().GsRuntimeFlags ?? new bool[0];
		Loader.BundleHandler = Request;
	}

	private bool Request(string id)
	{
		// Loaded is set true before the load. MarkNotLoaded, from this class or an override, turns
		// it false, and that result is returned.
		loaded = true;
		LoadBundle(id);
		return loaded;
	}

	protected virtual void LoadBundle(string id)
	{
		if (!GetState<b.TextureLoader>().LoadBundle(id)) {
			MarkNotLoaded(id);
		}
	}

	// the bundle is not loaded
	protected void MarkNotLoaded(string id)
	{
		loaded = false;
	}
}
