using System;

/// <summary>
/// ConfigProject contains xml settings shared for all projects inside the same repository, projects are different brand/publisher.
/// As example, an xml containing all urls of the various third-party services can be stored here. 
/// Through this class it is possible to access and manage the project object, that is the runtime
/// representation of the project xml file used to store data shared by apps coming from the same project
/// </summary>
public class ConfigProject
{	
	public const string SectionName = "ProjectOptions";
	public const string ProjectConfigFilePath = "Assets/Resources/__CONFIG_PROJECT__.xml";
	public const string ProjectConfigBasePath = "Assets/Resources/__CONFIG_PROJECT__";
	
	/// <summary>
	/// Loads the project xml, pay attention that this function always force a load of any project previously loaded.
	/// In the editor it's possible to call this function whenever you need an updated version of the config project data
	/// by edit'n'continue
	/// </summary>
	public static void ForceLoad(bool logErrors = true)
	{
		// ForceLoad and Get pass the same path arguments, so a change to one should be made to the
		// other.
		ConfigManager.This.ForceLoad<ConfigProject>("Assets/Resources/" + SectionName, null, ProjectConfigFilePath, logErrors);
	}

	/// <summary>
	/// Returns the requested section inside the project xml file
	/// </summary>
	public static TType Get<TType>() where TType : XmlSection
	{
		// Unlike ForceLoad, this passes logErrors as false.
		ConfigManager.This.Load<ConfigProject>("Assets/Resources/" + SectionName, null, ProjectConfigFilePath, false);

		TType section;
		if (ConfigManager.This.HasSection<TType>(typeof(ConfigProject)))
			section = ConfigManager.This.Get<TType>(typeof(ConfigProject));
		else
		{
			// A section missing from the file is built with its public parameterless constructor
			// and saved at once, so later calls find it. Activator throws if TType has no such
			// constructor.
			section = Activator.CreateInstance(typeof(TType)) as TType;
			Save(section);
		}

		return section;
	}

	/// <summary>
	/// Loads the project xml serialized xml files, this function is used to inflate configs from an obb file.
	/// </summary>
	public static void LoadFromArray(byte[][] files, bool logErrors = true)
	{
		ConfigManager.This.LoadFromArray<ConfigProject>(files, logErrors);
	}

	/// <summary>
	/// Saves a config section into the project xml file in the Editor.
	/// If the file doesn't exists it will be created inside the package but will not be added automatically to the bundles
	/// </summary>
	public static void Save(XmlSection section)
	{
		ConfigManager.This.Save<ConfigProject>(section);
	}
}
