using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.IO;
using System.Xml.Serialization;
using AppCore;
using Audio;
using Magic.Game.Common.Profile.ContentTools;

/// <summary>
/// All xml files that needs to be read by ConfigApp and ConfigProject must inherit from this class
/// </summary>
[XmlType("Section")]
public class XmlSection
{
	/// <summary>
	/// This binds the xsi schema-location attribute of the files so that deserialization reads it
	/// as data.
	/// </summary>
	[XmlAttribute("noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
	public string IgnoreThisSchemaLocation;
}

/// <summary>
/// Allows you to manage all xml configurations used by the project by fetching all of them in a unique runtime repository.
/// Conceptually is the same approach as Android resources: please have a look at them.
/// </summary>
public class ConfigManager
{
	//Hold info for each loaded config file. A config file is composed by one or more config sections.
	//Example: you probably have a config file called "app.xml" that contains sections data like "SectionGameplay", "SectionCareer" etc.
	class ConfigSource
	{
		public List<SectionEntry>	Entries = new List<SectionEntry>();
		public string					Path;
		public string					BundleId;
		public string					ContentFile;
	};

	//Hold a reference to a section inside a config file.
	class SectionEntry
	{
		public XmlSection Section;
		public string FilePath;
	};

	/// <summary>
	/// One source per config type. Loading the same type again reuses its entry.
	/// </summary>
	private Dictionary<Type, ConfigSource> configs = new Dictionary<Type, ConfigSource>();

	private static ConfigManager latestInstance;

	/// Ctor and single instance
	//

	public ConfigManager()
	{
	}

	public static ConfigManager This
	{
		// Created on first access. A ConfigManager built with new elsewhere never becomes This.
		get { return latestInstance ?? (latestInstance = new ConfigManager()); }
	}

	/// Public
	//

	//Editor only: force the load of a config file, this function is used in ConfigApp and ConfigProject after editor
	//script recompilation
	public void ForceLoad<TTypeConfig>(string path, string bundleId = null, string contentFile = null, bool logErrors = true)
	{
		Load<TTypeConfig>(path, bundleId, contentFile, logErrors, true);
	}

	//Gets a config section entry, logging errors if it's not found
	public TTypeSection Get<TTypeSection>(Type typeConfig) where TTypeSection : XmlSection
	{
		return Get<TTypeSection>(typeConfig, true);
	}

	//Returns true if the config type contains TTypeSection
	public bool HasSection<TTypeSection>(Type typeConfig) where TTypeSection : XmlSection
	{
		return Get<TTypeSection>(typeConfig, false) != null;
	}

	public static byte[] Hash(string xmlText)
	{
		// MD5 over the UTF-8 bytes of the text, giving 16 bytes.
		byte[] xmlData = Encoding.UTF8.GetBytes(xmlText);

		var md5 = new MD5();
		md5.Update(xmlData);
		return md5.Final();
	}

	//True if TTypeConfig was ever loaded (either with forced load or not)
	public bool IsLoaded<TTypeConfig>()
	{
		return configs.ContainsKey(typeof(TTypeConfig));
	}

	//Loads the specified config file (unless forceLoad is set to true, this function only loads the file once
	//and log an error if the file doesn't exists)
	public void Load<TTypeConfig>(string path, string bundleId = null, string contentFile = null, bool logErrors = true, bool forceLoad = false)
	{
		ConfigSource entry;
		// A second Load of a type does nothing unless forceLoad is set. A forced load outside the
		// editor only logs. In the editor only Path is updated, and BundleId and ContentFile keep
		// their first values.
		if (configs.TryGetValue(typeof(TTypeConfig), out entry))
		{
			if (forceLoad)
			{
                if (UnityEngine.Application.isEditor)
                {
                    entry.Path = path;
                    LoadData(entry, logErrors);
                }
                else
                {
                    GameLog.LogApp("ConfigManager.Load<" + typeof(TTypeConfig).Name + ">: reloading of config files not supported");
                }
			}
		}
		else
		{
			entry = new ConfigSource() 
			{
				Path		= path,
				BundleId	= bundleId,
				ContentFile = contentFile
			};
			
			// The entry is registered before loading, so even a failed load makes IsLoaded true
			// and later Load calls do nothing.
			configs.Add(typeof(TTypeConfig), entry);

			LoadData(entry, logErrors);
		}
	}

	//Force to load config data from byte arrays instead of file/bundle/file system
	public void LoadFromArray<TTypeConfig>(byte[][] files, bool logErrors = true)
	{
		ConfigSource entry;
		if (configs.TryGetValue(typeof(TTypeConfig), out entry))
		{
			// Existing sections are replaced. A type first seen here has no Path, BundleId or
			// ContentFile.
			LoadFiles(entry, files, logErrors);
		}
		else
		{
			entry = new ConfigSource() { };
			configs.Add(typeof(TTypeConfig), entry);
			LoadFiles(entry, files, logErrors);
		}
	}

	//Saves a config section inside the proper config file, a config file is created if it doesn't exists already
	public void Save<TTypeConfig>(XmlSection section)
	{
		//This function can be called only in editor
		if (!UnityEngine.Application.isEditor)
		{
			return;
		}

		//Get the config file entry, the config file must be already loaded 
		ConfigSource entry;
		if (!configs.TryGetValue(typeof(TTypeConfig), out entry))
		{
			GameLog.LogAppError("ConfigManager.Save<" + typeof(TTypeConfig).Name + "> failed, config not initialized (Load must be called before)");
			return;
		}

		//Search this section entry inside the config file entry
		SectionEntry sectionEntry = GetSectionEntry(typeof(TTypeConfig), section.GetType());
		
		// If not found, builds a new one with the name of the section to store and stores it
		// inside the config file entry in memory
		if (sectionEntry == null)
		{
			// A new section gets its own file, named after its xml type name, in the folder of the
			// config.
			string savePath = entry.Path + "/" + XmlTools.GetXmlTypeName(section.GetType()) + ".xml";
			XmlTools.SaveXml(savePath, section);
			
			entry.Entries.Add(new SectionEntry() 
			{
				FilePath	= savePath,
				Section		= section
			});
		}

		// If the configentry is found then overwrites the file entirely, this can be subject to write limitations
		// we should consider to implement a changelist for entire xml sections
		else
		{
			XmlTools.SaveXml(sectionEntry.FilePath, section);
			sectionEntry.Section = section;
		}
	}
	
	/// Private
	//

	//Main loading function of config files. This function can load a config file from:
	//Editor/any platform file system,
	//Bundle
	//Asset bundle content xml generated at compile time (see the buildpipeline.ConfigBundles.cs for more info)
	//This function logs errors if the file/s are not found.
	private void LoadData(ConfigSource entry, bool logErrors = true)
	{
		// Cleared first so that a reload replaces the sections instead of appending to them.
		entry.Entries.Clear();

		// The editor reads only the folder. Bundles and the content file are used only outside the
		// editor.
		if (UnityEngine.Application.isEditor)
		{
			LoadDataFileSystem(entry, logErrors);
            return;
		}

        // Search mode 1
		//
		if (entry.BundleId != null)
		{
			var state = State.GetState<b.TextureLoader>();
			string[] files = state.LoadAssetBundleContentByIdSync(entry.BundleId, false);
			if (files == null)
			{
				GameLog.LogAppError("ConfigManager.ForceLoad failed, could not obtain content of bundle " + entry.BundleId);
			}
            else
            {
                foreach (var file in files)
			    {
				    //Loads the xml
                    var ta = b.TextureLoader.Load((AssetContext)null, file) as UnityEngine.TextAsset;
                    if (ta == null)
                    {
                        GameLog.LogAppError("Failed to load " + file);
                    }
                    else
                    {
                        // Files that do not parse to an XmlSection are skipped without a log.
                        XmlSection section = XmlTools.LoadXmlFromString(ta.text, null, true, null) as XmlSection;
                        if (section != null)
                        {
                            entry.Entries.Add(new SectionEntry()
                            {
                                Section = section
                            });
                        }
                    }
			    }
            }
		}

        // Search mode 2
        //
		if (entry.ContentFile != null)
		{
			var bundleContent = XmlTools.LoadXml<XmlAssetBundleContent>(entry.ContentFile, true);
			if (bundleContent != null)
			{
				foreach (var file in bundleContent.Names)
				{
					//Resource part of the path "Resource/../../"
					string RESDIR = "Assets/Resources/";

					//Everything must be inside Resource/ folder
					if (!file.StartsWith(RESDIR))
					{
                        GameLog.LogApp("invalid path " + file);
						continue;
					}

					//Get resource path
					string path = file.Substring(RESDIR.Length);

					//Remove extension
					int lastDot = path.LastIndexOf('.');
					// A dot at index 0 is kept, so a name like ".xml" is not reduced to an empty
					// path.
					if (lastDot > 0)
					{
						path = path.Remove(lastDot);
					}

					//Loads the xml
                    var ta = UnityEngine.Resources.Load(path) as UnityEngine.TextAsset;
					if (ta == null)
					{
						GameLog.LogAppError("Failed to load " + path);
                        continue;
					}

					//Create section entry
					XmlSection section = XmlTools.LoadXmlFromString(ta.text, null, true, null) as XmlSection;
					if (section != null)
					{
						entry.Entries.Add(new SectionEntry()
						{
							Section = section
						});
					}
				}
			}
		}
	}

	//Returns the requested config section contained in the requested config data type
	private TTypeSection Get<TTypeSection>(Type typeConfig, bool logErrors) where TTypeSection : XmlSection
	{
		// Any logging of a missing section happens here. An unloaded config is logged by
		// GetSectionEntry even when logErrors is false, so HasSection logs in that case.
		SectionEntry entry = GetSectionEntry(typeConfig, typeof(TTypeSection));
		if (logErrors && entry == null)
		{
			GameLog.LogAppError("ConfigManager.GetSectionEntry: Section " + typeof(TTypeSection).Name + " not found");
		}

		return entry != null ? entry.Section as TTypeSection : null;
	}
	
	//Returns the config section entry corresponding to the selected type inside the requested config file
	private SectionEntry GetSectionEntry(Type typeConfig, Type typeSection)
	{
		ConfigSource configEntry;
		if (configs.TryGetValue(typeConfig, out configEntry))
		{
            // The first match in load order wins. A request for a base section type also matches a
            // derived section.
            return configEntry.Entries.Where(x => typeSection.IsAssignableFrom(x.Section.GetType())).FirstOrDefault();
        }
		else
		{
			GameLog.LogAppError("ConfigManager.GetSectionEntry(" + typeConfig.Name + ") failed, config not loaded");
			return null;
		}
	}

	//Loads a bunch of config files from byte arrays
	//Useful for: obb file deserialization
	private void LoadFiles(ConfigSource configEntry, IEnumerable<byte[]> files, bool logErrors)
	{
		configEntry.Entries.Clear();

		foreach (var file in files)
		{
			XmlSection section = XmlTools.LoadXmlFromString(Encoding.UTF8.GetString(file), null, true, null) as XmlSection;
			if (section != null)
			{
				configEntry.Entries.Add(new SectionEntry()
				{
					Section = section
				});
			}
		}
	}

	//Loads a config from file system (actual files, not in the asset bundles)
	//This function can be called only in editor mode.
	//This function opens all files with xml extension from the requested folder and attempts to create one config section for everyone of them 
	private void LoadDataFileSystem(ConfigSource configEntry, bool logErrors = true)
	{
		if (!UnityEngine.Application.isEditor)
		{
			GameLog.LogAppError("ConfigApp.LoadFromFileSystem('" + configEntry.Path + "') can only be called in the editor mode");
			return;
		}

		if (!Directory.Exists(configEntry.Path))
		{
            GameLog.LogApp(configEntry.Path);
			// When logErrors is false the assertion holds, so only the path is logged.
			GameLog.LogAppAssert(Directory.Exists(configEntry.Path) || !logErrors, "ConfigApp.LoadFromFileSystem('" + configEntry.Path + "'): Path does not exist");
			return;
		}

		// Only files ending in .xml, in any case, are read. FilePath is kept so that Save
		// overwrites the same file.
		var files = GameLog.GetFilesPath(configEntry.Path).Where(x => IsXml(x));
		foreach (var file in files)
		{
			XmlSection section = XmlTools.LoadXml<XmlSection>(file, logErrors);
			if (section == null)
			{
				continue;
			}

			configEntry.Entries.Add(new SectionEntry()
			{
				Section = section,
				FilePath = file
			});
		}
	}

	private static bool IsXml(string path)
	{
		// "A.XML" matches as well.
		return path.EndsWith(".xml", System.StringComparison.OrdinalIgnoreCase);
	}
}
