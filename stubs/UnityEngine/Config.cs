// Stand-in for the Unity engine: what the game's config and asset loading ask of the device and the bundles.
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static partial class Application
	{
		// the game's "Assets" folder (src/Assets)
		public static string dataPath
		{
			get { return Resources.AssetRoot; }
		}
	}

	public static partial class SystemInfo
	{
		public static string deviceName { get { return "Stand-in Device"; } }
		public static string processorType { get { return "Stand-in CPU"; } }
		public static int processorFrequency { get { return 2000; } }
	}

	public static partial class Handheld
	{
		public static void Vibrate()
		{
			System.Console.WriteLine("Vibrate");
		}
	}

	public partial class AssetBundle
	{
		// the assets of the bundle as "Assets/<bundle>/<path>"
		public string[] GetAllAssetNames()
		{
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => "Assets/" + name + "/" + Path.GetRelativePath(folder, f).Replace('\\', '/')).OrderBy(f => f).ToArray();
		}
	}
}
