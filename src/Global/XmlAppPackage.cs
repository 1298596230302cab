using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using AppCore;

#pragma warning disable 0649

/// <summary>
/// Declaration of a single bundle import element for the XmlAppPackage
/// Bundles imports are used in manifests to allow to rebuild only
/// certain bundles instead of the full package
/// </summary>
public class XmlAppBundleImport
{
	/// <summary>
	/// XmlSerializer reads these by name, so renaming a member breaks existing xml.
	/// </summary>
	public enum DeployType
	{
		DEFAULT,
		PRECACHED,
		ONDEMAND
	}

	//String id of the target bundle
	[XmlText]
	public string Id;

	//If DEFAULT, deployment will be determined based on
	//the target platform
	[XmlAttribute("DeployType")]
	public DeployType Type;

	/// <summary>
	/// Reads the bundles section on every call. Returns null when no bundle has this Id and
	/// supports the target.
	/// </summary>
	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget)
	{
		XmlAppSectionBundles sectionBundles = ConfigApp.Get<XmlAppSectionBundles>();
		return sectionBundles.GetBundle(buildTarget, Id);
	}

	public DeployType GetDeployType(MagicBuildTarget buildTarget)
	{
		// An explicit deploy type always wins over the platform default.
		if (Type != DeployType.DEFAULT)
		{
			return Type;
		}

		// Only these two targets default to ONDEMAND. Any other target, including newly added
		// ones, resolves DEFAULT to PRECACHED.
		if (buildTarget == MagicBuildTarget.Android || buildTarget == MagicBuildTarget.WebPlayerStreamed)
		{
			return DeployType.ONDEMAND;
		}

		return DeployType.PRECACHED;
	}
}

/// <summary>
/// Preprocessor scripts invoke porting scripts that generates or modifies output projects according to the original package's config (appconfig).
/// The original model was wrote only for android or ios projects but over time it has been generalized and improved.
/// This system is tightly coupled with BuildPipeline (the buildpipeline projects) and the C# buildsystem.
/// </summary>
[XmlType("PreprocessorScript")]
public class XmlAppPreprocessorScript
{
	/// Engine stage when the script shall be invoked
	//
	// Values:
	// - ExecutePlayerScript - after buildplayer, copy scripting code and resources
	//
	// Post stages (after compilation stage):
	// - PackageBuilt - after buildplayer, copy plugins, setup final project
	// - PackageExported - after buildplayer, after postbuild
	//
	// When generating an output package and Packages all stages are executed so the build machine
	// has a chance to generate the uncompressed output package. Don't abuse this stage to generate files that are already part
	// of the project when Packages is disabled.
	//

	[XmlAttribute]
	public E_StageType Stage = E_StageType.PackageBuilt;

	// Path to the script file being invoked by the preprocessor phase
	//
	[XmlAttribute]
	public string FileName;

	// Command line arguments (passed invoked engine process)
	//
	[XmlAttribute]
	public string Args;

	// Platform to filter, if omitted script is invoked for every platform
	//
	[XmlArray, XmlArrayItem("Platform")]
	public MagicBuildTarget[] Platforms;
}

/// <summary>
/// File mapping let a developer to modify any file for any platform just before the engine builds the package. Developers can:
/// - Copy files and folders to different locations
/// - Cleanup directories while copying
/// - Patch text files with custom contents
/// - Change file extensions automatically
/// - Support only certain platform instead of all
/// - Use & for wildcard search for the Source field.
/// - Copy the source file from the corresponding Platform from Reference path if Source is empty.
/// </summary>
[XmlType("FileMapping")]
public class XmlAppFileMapping
{
	/// <summary>
	/// Declaration order differs from the numbers: COPY_AND_CLEAN 0, OVERWRITE_EXISTING 1, PATCH 2,
	/// RAWFILE_COPY_AND_CLEAN 3. Xml uses names, but any numeric cast or comparison relies on these
	/// values.
	/// </summary>
	public enum FileMappingType
	{
		COPY_AND_CLEAN,
		OVERWRITE_EXISTING,
		RAWFILE_COPY_AND_CLEAN = 3,
		PATCH = 2
	}

	// Relative or absolute path of the source file or directory
	//
	[XmlAttribute]
	public string Source;

	// Reference path, used when a file doesn't exists at the Source path
	// for the selected platform. The target path will be formatted as {0} for platform name and {1} as file basename.
	// As example R:/Mappings/AndroidFile.txt could be defined as Reference="R:/Mappings/{0}File.txt".
	//
	// Value can be absolute or unit-relative
	//
	[XmlAttribute]
	public string Reference;

	// Relative or absolute path of the destination
	//
	[XmlAttribute]
	public string Target;

	[XmlAttribute]
	// File types:
	// - COPY_AND_CLEAN - if Mode is file then is the same as FileMode.Copy, if Mode is directory the destination path is emptied first
	// - OVERWRITE_EXISTING - same as COPY_AND_CLEAN but always overwrites target even if directory is not empty
	// - RAWFILE_COPY_AND_CLEAN - same as COPY_AND_CLEAN but do not parse file as text (Source and Target are always treated as single files, no directories support)
	// - PATCH - apply patch delta to the file, patches are eventual K&R diff files (Source and Target are always treated as single files, no directories support)
	//
	public FileMappingType Type;

	// Stage type for this action. At the moment only PackageBuilt and PackageExported are supported.
	//
	[XmlAttribute]
	public E_StageType Stage;

	[XmlArray, XmlArrayItem("Platform")]
	public MagicBuildTarget[] Platforms;
}

/// <summary>
/// Metadata for a server configured/possessed by the application's package
/// </summary>
[XmlType("Server")]
public class XmlAppServer
{
	[XmlAttribute]
	public ServerType Type;

	[XmlText]
	public string Url;
}

/// <summary>
/// Android generation settings for the output package
/// </summary>
[XmlType("AndroidSettings")]
public class XmlAppAndroidSettings
{
	// Keystore for Android build
	//
	public string Keystore;

	// Alias of keystore to use
	//
	public string KeystoreAlias;
}

/// <summary>
/// Both arrays stay null when their element is absent from the xml, so readers must handle null.
/// </summary>
[XmlType("Preprocessing")]
public class XmlAppPreprocessing
{
	// (Optional)
	// Preprocessor scripts location and arguments
	//
	[XmlArray, XmlArrayItem("Script")]
	public XmlAppPreprocessorScript[] Scripts;

	// (Optional)
	// File mapping version 2
	//
	[XmlArray]
	public XmlAppFileMapping[] FileMappings;
}

/// <summary>
/// When the Condition attribute is omitted, the field keeps its default value, ALWAYS.
/// </summary>
public class XmlBuildConstant
{
	public enum ECondition
	{
		ALWAYS,
		DEVBUILD
	}

	[XmlAttribute]
	public string Id;

	[XmlAttribute]
	public string Value;

	[XmlAttribute]
	public ECondition Condition;
}

/// <summary>
/// Config sections contain metadata for various parts of the project.
/// This particular section contains the declaration of the package, that is the runtime output from the build pipeline (buildpipeline project).
/// Packages may exclude/include bundles and may override a lot of settings from the appconfig file.    
/// Xml sections are deserialized into C# classes through the XmlSerializer (from the System.Xml.Serialization framework + Unity support)
/// </summary>
[XmlType("Package")]
public class XmlAppPackage
{
	/// <summary>
	/// Read from GameSettings, so a package without a GameSettings element throws here.
	/// </summary>
	public string TemplateId
	{
		get
		{
			return GameSettings.PackageId;
		}
	}

	/// <summary>
	/// Matched against the build target when a package template is looked up.
	/// </summary>
	[XmlArray, XmlArrayItem("Platform")]
	public MagicBuildTarget[] Platforms;

	//Selected product identifier by the package, default is the value set inside the appconfig.
	public string ProductIdentifier;

	//Selected product name by the package, default is the value set inside the appconfig.
	public string ProductName;

	//Setup the android product keystore by the package, default is the root keystore used by the project.
	public XmlAppAndroidSettings AndroidSettings;

	//Full qualified url for downloading the assetbundles for this package
	[XmlAttribute]
	public string BundleUrlLive;

	//Full qualified url for downloading the assetbundles for this package
	[XmlAttribute]
	public string BundleUrlTest;

	//Optional scene definition, this is the list of all scenes contained in the package.
	//It used to boot a package directly to a scene while skipping the main menu boot (i.e. used by self-contained mods, etc.)
	[XmlArray, XmlArrayItem("Scene")]
	public XmlAppSceneImport[] Scenes;

	//Optional package import directive
	[XmlArray, XmlArrayItem("Bundle")]
	public XmlAppBundleImport[] Bundles;

	//Metadata for server configuration, package proper servers
	//at runtime are determined through server flags (i.e. sect, associated with each server)
	[XmlArray, XmlArrayItem("Server")]
	public XmlAppServer[] Servers;

	// Build constants
	//
	[XmlArray, XmlArrayItem("BuildConstant")]
	public XmlBuildConstant[] BuildConstants;

	// Preprocessing steps taking place during the package build phase
	//
	public XmlAppPreprocessing Preprocessing;

    // Overridable game settings
    //
    public XmlGameSettingsBase GameSettings;

    /// Functions
	//

    //Build a list of the bundles that are imported by the project with their relative deploy types
    //If the predicate returns true for a given bundle, then the function returns bundle in a list
    //Example: if Predicate says true only if deploy type is precached, then the list will only contain
    //precached bundles and only the ones that were supported by the selected build target
    public IEnumerable<XmlAppBundle> GetBundles(MagicBuildTarget buildTarget, Predicate<XmlAppBundleImport.DeployType> predicate)
    {
	    // Never returns null. An empty list is returned when the package imports no bundles.
	    List<XmlAppBundle> p = new List<XmlAppBundle>();
	    if (Bundles == null)
	    {
		    return p;
	    }

	    // Fetched once before the loop instead of once per import.
	    XmlAppSectionBundles sectionBundles = ConfigApp.Get<XmlAppSectionBundles>();
	    // The predicate sees the resolved type, never DEFAULT. For example, on Android a DEFAULT
	    // import is tested as ONDEMAND.
	    foreach (XmlAppBundleImport bundle in Bundles.Where(x => predicate(x.GetDeployType(buildTarget))))
	    {
		    XmlAppBundle xmlAppBundle = sectionBundles.GetBundle(buildTarget, bundle.Id);
		    // A bundle is also null when it exists but does not support this target. Either way it
		    // is logged and skipped, so the result can be shorter than the filtered imports.
		    if (xmlAppBundle == null)
		    {
			    GameLog.LogApp(LogCat.BUILD, "bundle " + bundle.Id + " not defined in SectionBundles");
			    continue;
		    }

		    p.Add(xmlAppBundle);
	    }

	    return p;
    }
}

/// <summary>
/// Default base implementation of the settings override structure
/// </summary>
public class XmlGameSettingsBase
{
    //ID of the package and settings
    [XmlAttribute]    
    public string PackageId;

    //Optionally either confine the config package project splash to specific editions, or
    //forward the splash to an item from Editions in the splashart folder.
    [XmlArray, XmlArrayItem("Edition")]
    public string[] Editions;

    /// <summary>
    /// A default exists only with exactly one edition. Zero or two or more editions give null.
    /// </summary>
    public string GetDefaultEdition()
    {
        if (Editions == null || Editions.Length != 1)
        {
            return null;
        }
        return Editions[0];
    }
}
