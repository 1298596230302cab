using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppCore;
using Audio;
using UnityEngine;

namespace b
{
	// Loads the game's assets: those of the bundles loaded ("Assets/<bundle>/<path>"; a bundle is the folder
	// Assets/<bundle>, or a bundle of the AppConfig bundles section whose directories are in Resources), else from
	// Resources.
	public class TextureLoader : State
	{
		/// <summary>
		/// Shared by every instance. Bundles are only ever added here, never removed or unloaded.
		/// </summary>
		private static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

		public static Object Load(AssetContext owner, string path)
		{
			foreach (KeyValuePair<string, AssetBundle> bundle in bundles) {
				string prefix = "Assets/" + bundle.Key + "/";
				// The trailing slash keeps bundle "a" from matching paths of bundle "ab".
				if (path.StartsWith(prefix)) {
					// The bundle is asked for the remainder of the path after the prefix.
					return bundle.Value.Load(path.Substring(prefix.Length));
				}
			}
			// A path matching no loaded bundle is passed to Resources unchanged.
			return Resources.Load(path);
		}

		// unloads the assets nothing uses
		public static void UnloadUnusedAssets()
		{
			Resources.UnloadUnusedAssets();
		}

		public static void Vibrate()
		{
			Handheld.Vibrate();
		}

		private static AssetBundle LoadFolderBundle(string id)
		{
			AssetBundle bundle;
			if (!bundles.TryGetValue(id, out bundle)) {
				// A failed load is not cached, so the next call tries the file again.
				bundle = AssetBundle.LoadFromFile(Path.Combine(Application.dataPath, id));
				if (bundle != null) {
					bundles[id] = bundle;
				}
			}
			return bundle;
		}

		// loads the bundle; false when there is no such bundle
		public bool LoadBundle(string id)
		{
			// The folder is tried first. The configured section is consulted only when that fails,
			// and nothing is loaded for it here.
			return LoadFolderBundle(id) != null || ConfigApp.Get<XmlAppSectionBundles>().GetBundle(GameLog.b(), id) != null;
		}

		// the assets of the bundle, loading it
		public string[] LoadAssetBundleContentByIdSync(string id, bool logErrors)
		{
			AssetBundle bundle = LoadFolderBundle(id);
			if (bundle == null && logErrors) {
				GameLog.LogWarning("TextureLoader: no bundle " + id);
			}
			// null whenever there is no folder bundle, whether or not a warning was logged.
			return bundle != null ? bundle.GetAllAssetNames() : null;
		}

		// the files of a Resources directory as "<directory>/<file>"; null when there is no such directory
		public string[] ListResourceFiles(string directory, bool recursive)
		{
			string resources = Path.Combine(Application.dataPath, "Resources");
			string folder = Path.Combine(resources, directory);
			if (!Directory.Exists(folder)) {
				return null;
			}
			// Paths are relative to Resources, keep their extensions, and use forward slashes on
			// every platform.
			return Directory.GetFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(f => Path.GetRelativePath(resources, f).Replace('\\', '/')).ToArray();
		}

		// the progress of the bundle downloads and of the loading stages: the bundles are local and load at once,
		// and the stages are not counted
		public void GetProgress(out int bundleProgress, out int bundleSize, out int stageProgress, out int stageSize)
		{
			// All four are always zero.
			bundleProgress = bundleSize = stageProgress = stageSize = 0;
		}
	}
}
