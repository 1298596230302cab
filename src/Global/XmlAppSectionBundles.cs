using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AppCore;

#pragma warning disable 0649

/// <summary>
/// Configuration stored inside appconfig's xml and managed by the asset bundle system.
/// They contains all the list of bundles that are used by the project.
/// This is the Section contained inside appconfig corresponding to bundles metadata.
/// </summary>
[XmlType("AppSectionBundles")]
public class XmlAppSectionBundles : XmlSection
{
	//List of all bundles used by the project, used by packages to determine what they can import.
	[XmlArray, XmlArrayItem(typeof(XmlAppAssetBundle), ElementName="AssetBundle"), XmlArrayItem(typeof(XmlAppSceneBundle), ElementName="SceneBundle")]
	public XmlAppBundle[] Bundles;
	
	/// <summary>
	/// The Id comparison is ordinal and case-sensitive. The same Id may appear once per platform
	/// set; the first entry in xml order that supports the target wins.
	/// </summary>
	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string bundleId)
	{
		// OfType also drops null entries from the array.
		return Bundles.OfType<XmlAppBundle>().Where(x => x.Id.Equals(bundleId) && x.IsPlatformSupported(buildTarget)).FirstOrDefault();
	}
}

/// <summary>
/// Configuration stored inside appconfig's xml and managed by the asset bundle system.
/// This is the base class for all bundle types (AssetBundle and SceneBundle at the moment).
/// </summary>
public abstract class XmlAppBundle
{
	//Bundle IDs are used by packages, their values must be unique.
	[XmlAttribute]
	public string Id;

	//Optional: external bundle id containing this bundle.
	//Example: a scene needs all resource contained by the demo scene that is important again in the foobar assetbundle
	[XmlAttribute("Dependency")]
	public string Dependency;

	//List of platforms supported by this bundle, if omitted all platforms are supported
	[XmlArray, XmlArrayItem("Platform")]
	public MagicBuildTarget[] Platforms;

	//List of all bundles in this build that imports this bundle as a dependency.
	public List<XmlAppBundle> Dependents;

	public bool IsPlatformSupported(MagicBuildTarget buildTarget)
	{
		// A missing Platforms element means the bundle supports every target.
		if (Platforms == null)
		{
			return true;
		}

		return BuildTargetExtensions.Contains(Platforms, buildTarget);
	}
}

/// <summary>
/// Configuration stored inside appconfig's xml and managed by the asset bundle system.
/// This is the class describing a SceneBundle element contained in the sectionbundles xml,
/// scenebundles are bundles containing a set of unity scenes and resources belonging to them.
/// </summary>
[XmlType("SceneBundle")]
public class XmlAppSceneBundle : XmlAppBundle
{
	//List of scenes resources contained in this bundle
	[XmlArray, XmlArrayItem(ElementName="Scene")]
	public XmlAppSceneImport[] Scenes;

	/// <summary>
	/// Matches on SceneId, falling back to ResourcePath when no Id is set. Case-sensitive; returns
	/// null when nothing matches.
	/// </summary>
	public XmlAppSceneImport GetSceneImport(string sceneId)
	{
		return Scenes.Where(x => x.GetSceneId().Equals(sceneId)).FirstOrDefault();
	}
}

/// <summary>
/// Configuration stored inside appconfig's xml and managed by the asset bundle system.
/// This is the class describing an AssetBundle element contained in the sectionbundles xml,
/// assetbundles are regular bundles containing any kind of asset except a scene and related assets. 
/// </summary>
[XmlType("AssetBundle")]
public class XmlAppAssetBundle : XmlAppBundle
{
	//List of resource directories imported with this bundle
	[XmlArray("Files"), XmlArrayItem("Directory")]
	public string[] Directories;
}

/// <summary>
/// Configuration stored inside appconfig's xml and managed by the asset bundle system.
/// This is the class describing a Scene element contained inside a scenebundle and contained inside the sectionbundles xml. 
/// </summary>
public class XmlAppSceneImport
{
	//(Optional) Scene custom id, if omitted the import resource path is used as scene id
	[XmlAttribute("Id")]
	public string SceneId;

	//Resource real path
	[XmlText()]
	public string ResourcePath;

	/// <summary>
	/// Only '/' separates segments. For example, "Scenes/Demo/Level1" gives "Level1", a path
	/// without '/' is returned whole, and a trailing '/' gives "".
	/// </summary>
	public string GetResourceId()
	{
		string path = GetResourcePath();

		int lastDash = path.LastIndexOf('/');
		if (lastDash < 0)
		{
			return path;
		}

		return path.Substring(lastDash + 1);
	}

	/// <summary>
	/// Mirrors GetSceneId: when only one of the two values is set, both methods return it.
	/// </summary>
	public string GetResourcePath()
	{
		return ResourcePath ?? SceneId;
	}

	public string GetSceneId()
	{
		return SceneId ?? ResourcePath;
	}
}
