/// <summary>
/// Through this class it is possible to access and manage the game config object, that is the runtime
/// representation of the main config xml file used to store app-specific information.
/// </summary>
public class ConfigApp
{
	/// <summary>
	/// Loads the app config xml, pay attention that this function always force a load of any app config previously loaded.
	/// In the editor it's possible to call this function whenever you need an updated version of the config app data
	/// by edit'n'continue
	/// </summary>
	public static void ForceLoad(bool logErrors = true)
	{
		// Path and name must stay identical to those in Load, so a forced reload replaces the same
		// config.
		ConfigManager.This.ForceLoad<ConfigApp>("Assets/AppConfig", "AppConfig", null, logErrors);
	}

	/// <summary>
	/// Returns the requested section inside the app config xml file
	/// </summary>
	public static TType Get<TType>() where TType : XmlSection
	{
		// Sections are keyed by typeof(ConfigApp), matching the type argument that Load and
		// ForceLoad register under.
		return ConfigManager.This.Get<TType>(typeof(ConfigApp));
	}

	/// <summary>
	/// Returns true if the requested section is part of the app config xml file
	/// </summary>
	public static bool HasSection<TType>() where TType : XmlSection
	{
		return ConfigManager.This.HasSection<TType>(typeof(ConfigApp));
	}

	/// <summary>
	/// Loads the app config xml file from the app package bundle.
	/// No mater how many times you call this it will be loaded only once, to force a reload in the editor call ForceLoad
	/// </summary>
	public static void Load(bool logErrors = true)
	{
		ConfigManager.This.Load<ConfigApp>("Assets/AppConfig", "AppConfig", null, logErrors, false);
	}

	/// <summary>
	/// Editor only - loads the config xml app file/s from the specified absolute path
	/// </summary>
	public static void LoadFromFileSystem(string path, bool logErrors)
	{
		// Unlike ForceLoad, passes null for the name, so the caller-supplied path alone locates
		// the files.
		ConfigManager.This.ForceLoad<ConfigApp>(path, null, null, logErrors);
	}
}
