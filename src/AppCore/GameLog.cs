/*
 * Every logging overload ends in the private Write, which prints one time-stamped line to the
 * console and then raises Written. The other members are thin static wrappers over Unity's
 * Application, Time, Input, SystemInfo and GameObject, the command line and the file system. Flag
 * queries depend on RuntimeFlags being filled first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Audio;
using UnityEngine;

namespace AppCore
{
	// The game's log and the small static services the code reaches through it: time, platform,
	// launch arguments, runtime flags and quitting. Log/Info/Print/LogApp and A(LogCat, string) write at info level,
	// LogWarning/Warning at warning level, Error/LogError/LogAppError/LogException at error level; A(bool, string)
	// and Assert log a failed condition. g() is GetTime(), b() is GetAppTargetForPlataform() and A(DebugFlags) is
	// IsFlagSet(DebugFlags).
	public static partial class GameLog
	{
		/// <summary>
		/// Empty until filled. A flag whose ordinal reaches past the array's end reads as off, so a
		/// short array switches off the later flags.
		/// </summary>
		public static bool[] RuntimeFlags = new bool[0];
		public static bool SkipActive;
		public static bool HasSpeedBonus;
		public static bool Ou;
		public static Func<string> DebugConsoleUpdateFunction;
		/// <summary>
		/// Handlers get the level and the bare message, without the time, category or exception
		/// text. LogFile.Open subscribes here.
		/// </summary>
		public static event Action<string, string> Written;

		static void Write(string level, LogCat cat, string message, Exception ex)
		{
			// Invariant culture keeps a dot as the decimal mark, and the time is right-aligned in
			// eight characters with three decimals. At 12.5 s this gives "[  12.500] INFO DEFAULT:
			// hello".
			string line = string.Format(CultureInfo.InvariantCulture, "[{0,8:0.000}] {1} {2}: {3}", g(), level, cat, message);
			if (ex != null) {
				line += " (" + ex.GetType().Name + ": " + ex.Message + ")";
			}
			Console.WriteLine(line);
			if (Written != null) {
				Written(level, message);
			}
		}

		public static void Log(string message, UnityEngine.Object context = null) { Write("INFO", LogCat.DEFAULT, message, null); }
		public static void Log(LogCat cat, string message, UnityEngine.Object context = null) { Write("INFO", cat, message, null); }
		public static void A(LogCat cat, string message) { Write("INFO", cat, message, null); }
		public static void Log(LogCat cat, string message, Exception ex, UnityEngine.Object context) { Write("INFO", cat, message, ex); }
		public static void Info(LogCat cat, string message) { Write("INFO", cat, message, null); }
		public static void Print(string message) { Write("INFO", LogCat.DEFAULT, message, null); }
		public static void LogApp(string message) { Write("INFO", LogCat.BUILD, message, null); }
		public static void LogApp(LogCat cat, string message) { Write("INFO", cat, message, null); }

		public static void LogWarning(LogCat cat, string message, UnityEngine.Object context = null) { Write("WARNING", cat, message, null); }
		public static void Warning(string message) { Write("WARNING", LogCat.DEFAULT, message, null); }
		public static void LogWarning(string message, UnityEngine.Object context = null) { Write("WARNING", LogCat.DEFAULT, message, null); }
		public static void LogWarning(LogCat cat, string message) { Write("WARNING", cat, message, null); }

		public static void Error(string message) { Write("ERROR", LogCat.DEFAULT, message, null); }
		public static void LogError(LogCat cat, string message, UnityEngine.Object context = null) { Write("ERROR", cat, message, null); }
		public static void Error(string message, UnityEngine.Object context = null) { Write("ERROR", LogCat.DEFAULT, message, null); }
		public static void LogError(string message, UnityEngine.Object context = null) { Write("ERROR", LogCat.DEFAULT, message, null); }
		public static void LogError(LogCat cat, string message) { Write("ERROR", cat, message, null); }
		public static void LogAppError(string message) { Write("ERROR", LogCat.BUILD, message, null); }

		/// <summary>
		/// Nothing is thrown on a failed condition: one error line is written and the caller
		/// carries on.
		/// </summary>
		public static void A(bool condition, string message = "assertion failed")
		{
			if (!condition) {
				Write("ERROR", LogCat.DEFAULT, message, null);
			}
		}

		public static void Assert(bool condition) { A(condition); }
		public static void LogAppAssert(bool condition, string message) { A(condition, message); }

		// time since the start in seconds
		public static float g() { return UnityEngine.Time.realtimeSinceStartup; }
		/// <summary>
		/// Unity's realtimeSinceStartup, which keeps counting while the game is paused.
		/// </summary>
		public static double Time() { return g(); }
		public static float GetTime() { return g(); }

		/// <summary>
		/// Android and iPhone map to MOBILE and both web players to WEBPLAYER. Every other
		/// platform, editors included, counts as DESKTOP.
		/// </summary>
		public static MagicPlatform GetPlatform()
		{
			switch (Application.platform) {
				case RuntimePlatform.Android:
				case RuntimePlatform.IPhonePlayer:
					return MagicPlatform.MOBILE;
				case RuntimePlatform.WindowsWebPlayer:
				case RuntimePlatform.OSXWebPlayer:
					return MagicPlatform.WEBPLAYER;
			}
			return MagicPlatform.DESKTOP;
		}

		/// <summary>
		/// Any platform not listed, such as the Windows player or any editor, falls back to
		/// StandaloneWindows.
		/// </summary>
		public static MagicBuildTarget b()
		{
			switch (Application.platform) {
				case RuntimePlatform.Android:
					return MagicBuildTarget.Android;
				case RuntimePlatform.IPhonePlayer:
					return MagicBuildTarget.iPhone;
				case RuntimePlatform.WindowsWebPlayer:
				case RuntimePlatform.OSXWebPlayer:
					return MagicBuildTarget.WebPlayerStreamed;
				case RuntimePlatform.OSXPlayer:
					return MagicBuildTarget.StandaloneOSX;
				case RuntimePlatform.LinuxPlayer:
					return MagicBuildTarget.StandaloneLinux;
			}
			return MagicBuildTarget.StandaloneWindows;
		}

		public static MagicBuildTarget GetAppTargetForPlataform() { return b(); }

		// launch argument "-name value" or "name=value"; null when not given
		public static string GetLaunchArgument(string name)
		{
			string[] args = Environment.GetCommandLineArgs();
			// Index 0 holds the program path, so the search starts at 1 and the first match wins.
			for (int i = 1; i < args.Length; i++) {
				// Any run of leading dashes is stripped, so "-user bob", "--user bob" and
				// "user=bob" all give "bob" for the name user.
				string arg = args[i].TrimStart('-');
				// A bare name as the last argument has no value and is skipped, so null can come
				// back.
				if (arg == name && i + 1 < args.Length) {
					return args[i + 1];
				}
				if (arg.StartsWith(name + "=", StringComparison.Ordinal)) {
					return arg.Substring(name.Length + 1);
				}
			}
			return null;
		}

		// batch mode: the replay validator runs without a player
		public static bool IsBatchMode() { return Environment.GetCommandLineArgs().Contains("-batchmode"); }

		public static string GetPersistentDataPath() { return Application.persistentDataPath; }
		public static string GetDeviceId() { return SystemInfo.deviceUniqueIdentifier; }

		public static string[] GetFilesPath(string path)
		{
			// A missing directory gives an empty array instead of an exception. Existing
			// directories are searched recursively.
			return Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories) : new string[0];
		}

		public static void WriteFile(string path, byte[] data) { File.WriteAllBytes(path, data); }

		public static int ParseInt(string text, int length, int radix)
		{
			// A negative length keeps the whole text; otherwise only the first length characters
			// are parsed, so ("ff  x", 2, 16) gives 255. Convert.ToInt32 accepts only radix 2, 8,
			// 10 or 16.
			if (length >= 0) {
				text = text.Substring(0, length);
			}
			return Convert.ToInt32(text.Trim(), radix);
		}

		public static bool ParseEnum<T>(string text, ref T value) where T : struct
		{
			T parsed;
			// Matching ignores case and also accepts numeric text. On null or failure, value keeps
			// what the caller passed.
			if (text == null || !Enum.TryParse(text, true, out parsed)) {
				return false;
			}
			value = parsed;
			return true;
		}

		public static bool A(DebugFlags flag) { return (int)flag < RuntimeFlags.Length && RuntimeFlags[(int)flag]; }
		public static bool IsFlagSet(DebugFlags flag) { return A(flag); }
		public static bool IsDebug() { return UnityEngine.Debug.isDebugBuild; }

		// a connection was missing where one was expected
		public static void WarnNoConnection() { Write("WARNING", LogCat.NETWORK, "no connection", null); }

		// the scene node's audio listener switched on or off (scenes are not loaded: null when the node is missing)
		public static AudioListener SetAudioListenerEnabled(string nodeName, bool enable)
		{
			// GameObject.Find only sees active objects, so an inactive node also yields null.
			GameObject node = GameObject.Find(nodeName);
			if (node == null) {
				return null;
			}
			// The search includes the node itself. When no listener is found, nothing is switched
			// and null is returned.
			AudioListener listener = node.GetComponentInChildren<AudioListener>();
			if (listener != null) {
				listener.enabled = enable;
			}
			return listener;
		}

		/// <summary>
		/// True only in the frame F10 went down, so it must be polled from an Update.
		/// </summary>
		public static bool IsSkipRequested() { return UnityEngine.Input.GetKeyDown(KeyCode.F10); }

		public static void Quit() { Application.Quit(); }
	}
}
