/*
 * Defines the XML-serializable settings used to build and run the application. A project section
 * holds editor toggles, the user's named build configs and the concrete settings. A shared section
 * holds shared named configs. Each config carries nullable settings in which null means "not set".
 * ApplyBuildConfig layers one user config and one shared config into concrete values: a set shared
 * value wins, then a set user value, then false, 0 or null. Both SetRuntimeFlags methods map
 * DebugFlags values, in Enum.GetValues order, to array indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AppCore;
using Audio;

/// <summary>
/// Concrete settings produced by merging build configs; unlike XmlBuildConfigSettings, every field
/// here has a definite value.
/// </summary>
[XmlType("ApplicationSettings")]
public class XmlApplicationSettings
{
#region build settings
	public bool BsBuildBundles = true;
	public bool BsBuildCreateNewVersion;
	public bool BsBuildMandatoryVersion = true;
	public bool BsBuildObfuscate;
	public string BsBuildVersionPath;
	public bool BsDevBuild;
	public bool BsEmptyBundles;
	public bool BsEmulationBuild;
	public bool BsProfiling;
	public bool BsVersionWithChangedMainPackage = true;
#endregion build settings

#region runtime settings
	public bool GsEnableUpdateManager = true;
	public bool[] GsLogCategories;
	public bool[] GsRuntimeFlags;
	public int[] GsRuntimeGroups;
	public int GsServer;
	public int GsUpdateServer;
#endregion runtime settings

	/// <summary>
	/// Stored exactly as passed to ApplyBuildConfig, with no merging.
	/// </summary>
	public int[] RuntimeFlagsGroup;

	/// <summary>
	/// XmlSerializer runs this constructor before assigning deserialized values, so these editor
	/// defaults only remain where the XML leaves a field out.
	/// </summary>
	public XmlApplicationSettings()
	{
		/// Set useful defaults for editor ///
		if (UnityEngine.Application.isEditor)
		{
			GsEnableUpdateManager = false;
			GsUpdateServer        = 0;
			GsServer              = 1;
		}
	}

	/// <summary>
	/// Overwrites every merged field, including ones whose initializer is true. If neither config
	/// sets BsBuildBundles, the result is false, not true. Array fields become null when both
	/// configs leave them null.
	/// </summary>
	public void ApplyBuildConfig(XmlBuildConfigSettings settingsUser, XmlBuildConfigSettings settingsShared, int[] runtimeFlagsGroup)
	{
		RuntimeFlagsGroup = runtimeFlagsGroup;

		BsBuildBundles                    = Merge(settingsUser.BsBuildBundles,                    settingsShared.BsBuildBundles);
		BsBuildCreateNewVersion           = Merge(settingsUser.BsBuildCreateNewVersion,           settingsShared.BsBuildCreateNewVersion);
		BsBuildMandatoryVersion           = Merge(settingsUser.BsBuildMandatoryVersion,           settingsShared.BsBuildMandatoryVersion);
		BsBuildObfuscate                  = Merge(settingsUser.BsBuildObfuscate,                  settingsShared.BsBuildObfuscate);
		BsEmulationBuild                  = Merge(settingsUser.BsEmulationBuild,                  settingsShared.BsEmulationBuild);
		BsProfiling                       = Merge(settingsUser.BsProfiling,                       settingsShared.BsProfiling);
		BsDevBuild                        = Merge(settingsUser.BsDevBuild,                        settingsShared.BsDevBuild);
		BsVersionWithChangedMainPackage   = Merge(settingsUser.BsVersionWithChangedMainPackage,   settingsShared.BsVersionWithChangedMainPackage);
		BsBuildVersionPath                = Merge(settingsUser.BsBuildVersionPath,                settingsShared.BsBuildVersionPath);
		BsEmptyBundles                    = Merge(settingsUser.BsEmptyBundles,                    settingsShared.BsEmptyBundles);
		GsEnableUpdateManager             = Merge(settingsUser.GsEnableUpdateManager,             settingsShared.GsEnableUpdateManager);
		GsLogCategories                   = Merge(settingsUser.GsLogCategories,                   settingsShared.GsLogCategories);
		GsRuntimeFlags                    = Merge(settingsUser.GsRuntimeFlags,                    settingsShared.GsRuntimeFlags);
		GsRuntimeGroups                   = Merge(settingsUser.GsRuntimeGroups,                   settingsShared.GsRuntimeGroups);
		GsServer                          = Merge(settingsUser.GsServer,                          settingsShared.GsServer);
		GsUpdateServer                    = Merge(settingsUser.GsUpdateServer,                    settingsShared.GsUpdateServer);
	}

	/// <summary>
	/// Flags are only ever set to true here. Flags already true stay true unless disableAllOther is
	/// set or the existing array is missing or has the wrong length, in which case a fresh
	/// all-false array is allocated first.
	/// </summary>
	public void SetRuntimeFlags(IEnumerable<DebugFlags> enabledFlags, bool disableAllOther = false)
	{
		var values = Enum.GetValues(typeof(DebugFlags));
		if (disableAllOther || GsRuntimeFlags == null || GsRuntimeFlags.Length != values.Length)
			GsRuntimeFlags = new bool[values.Length];

		for (int i = 0; i < values.Length; i++)
		{
			// Index i is the i-th value in Enum.GetValues order, which sorts by underlying value,
			// so stored arrays follow that order.
			if (enabledFlags.Contains((DebugFlags)values.GetValue(i)))
				GsRuntimeFlags[i] = true;
		}
	}

	#region merge functions
	/// <summary>
	/// Shared overrides user even when shared is an empty string; only null defers to user.
	/// </summary>
	string Merge(string user, string shared)
	{
		if (shared != null)
			return shared;
		return user;
	}

	bool Merge(bool? user, bool? shared)
	{
		return Merge(user, shared, false);
	}

	int Merge(int? user, int? shared)
	{
		return Merge(user, shared, 0);
	}

	bool[] Merge(bool?[] user, bool?[] shared)
	{
		return Merge(user, shared, false);
	}

	int[] Merge(int?[] user, int?[] shared)
	{
		return Merge(user, shared, 0);
	}

	/// <summary>
	/// Element-wise merge over the longer array; positions past the shorter array's end take the
	/// longer one's value. For example, user [true, null, false] and shared [null, false] give
	/// [true, false, false]: index 0 falls back to user, index 1 takes shared, and index 2 exists
	/// only in user.
	/// </summary>
	T[] Merge<T>(T?[] user, T?[] shared, T defValue) where T : struct
	{
		if (user == null && shared == null)
			return null;

		int size;
		if (user != null && shared != null)
			size = user.Length <= shared.Length ? shared.Length : user.Length;
		else if (user != null)
			size = user.Length;
		else
			size = shared.Length;
		var arr = new T[size];

		for (int i = 0; i < size; i++)
		{
			if (user != null && shared != null && i < user.Length && i < shared.Length)
				arr[i] = Merge(user[i], shared[i], defValue);
			else if (user != null && i < user.Length)
				arr[i] = Merge(user[i], null, defValue);
			else
			{
				// This branch is reached only when i is past user's length, which requires shared
				// to be the longer array.
				GameLog.Assert(shared != null);
				arr[i] = Merge(null, shared[i], defValue);
			}
		}

		return arr;
	}

	/// <summary>
	/// Precedence is shared, then user, then defValue.
	/// </summary>
	T Merge<T>(T? user, T? shared, T defValue) where T : struct
	{
		if (shared != null)
			return shared.Value;
		if (user != null)
			return user.Value;
		return defValue;
	}
	#endregion merge functions
}

[XmlType("ProjectSectionApplication")]
public class XmlProjectSectionApplication : XmlSection
{
	public bool[] BsAndroidBuildSubtarget;
	public static string BsAndroidKeystorePassword;
	public MagicBuildTarget BsPlatform = MagicBuildTarget.StandaloneWindows;
	public string BsSelectedPackage;
	public bool BsToggleBuild;
	public bool BsToggleChangedBundles;
	public bool BsToggleLoading;
	public bool BsTogglePackage = true;
	public bool BsTogglePlatform;
	/// <summary>
	/// Serialized as a plain XML array of strings.
	/// </summary>
	[XmlArray] public List<string> BsUnchangedBundles;
	public string BuildConfig;
	public bool GsGuiDebugBorder;
	public bool GsGuiDebugText;
	public bool GsGuiHide;
	public int GsEditorMainBundleVersion = 1;
	public bool GsIsFreeEditor;
	public string GsSimulateInvalidBundles;
	public float GsSimulateLoadDelay;
	public float GsSimulateNetworkDelay;
	public bool GsToggleGui;
	public bool GsToggleLogCategories;
	public bool GsToggleRuntimeFlags;
	public bool ToggleBuildSettings;
	public bool ToggleGameSettings;

	/// <summary>
	/// Named build configs kept per user, looked up with GetBuildConfig.
	/// </summary>
	public XmlBuildConfigArray BuildConfigUser = new XmlBuildConfigArray();

	public XmlApplicationSettings Settings = new XmlApplicationSettings();
}

[XmlType("ProjectSectionApplicationShared")]
public class XmlProjectSectionApplicationShared : XmlSection
{
	public XmlBuildConfigArray BuildConfigShared = new XmlBuildConfigArray();
}

[XmlType("BuildConfig")]
public class XmlBuildConfig
{
	public string Name;
	public XmlBuildConfigSettings Settings = new XmlBuildConfigSettings();
}

[XmlType("BuildConfigArray")]
public class XmlBuildConfigArray
{
	/// <summary>
	/// Starts empty rather than null, so GetBuildConfig can query it before any config exists.
	/// </summary>
	public XmlBuildConfig[] Configs = new XmlBuildConfig[0];

	/// <summary>
	/// Returns the first config whose Name equals name, by ordinal equality. If none matches, it
	/// returns null unless createIfNotExisting is set.
	/// </summary>
	public XmlBuildConfig GetBuildConfig(string name, bool createIfNotExisting = false)
	{
		var config = Configs.Where(g => g.Name.Equals(name)).FirstOrDefault();
		if (!createIfNotExisting || config != null)
			return config;

		var configNew = new XmlBuildConfig() { Name = name };

		// Copies to a list and back so that Configs stays an array with the new config appended at
		// the end.
		var configList = Configs.ToList();
		configList.Add(configNew);
		Configs = configList.ToArray();

		return configNew;
	}
}

[XmlType("BuildConfigSettings")]
public class XmlBuildConfigSettings
{
	/// <summary>
	/// Null means the setting is left to the other config, or to false or 0 if neither sets it.
	/// </summary>
	public bool? BsBuildBundles;
	public bool? BsBuildCreateNewVersion;
	public bool? BsBuildMandatoryVersion;
	public bool? BsBuildObfuscate;
	public string BsBuildVersionPath;
	public bool? BsDevBuild;
	public bool? BsEmptyBundles;
	public bool? BsEmulationBuild;
	public bool? BsProfiling;
	public bool? BsVersionWithChangedMainPackage;
	public bool? GsEnableUpdateManager;
	public bool?[] GsLogCategories;
	public bool?[] GsRuntimeFlags;
	public int?[] GsRuntimeGroups;
	public int? GsServer;
	public int? GsUpdateServer;

	/// <summary>
	/// Flags that are not enabled stay null rather than false. Merged as the shared config, this
	/// forces only the enabled flags on and leaves all others to the user config.
	/// </summary>
	public void SetRuntimeFlags(IEnumerable<DebugFlags> enabledFlags)
	{
		var values = Enum.GetValues(typeof(DebugFlags));
		GsRuntimeFlags = new bool?[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			if (enabledFlags.Contains((DebugFlags)values.GetValue(i)))
				GsRuntimeFlags[i] = true;
		}
	}
}
