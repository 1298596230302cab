// Stand-in for Unity's player: runs the game's one scene (a root GameObject with the Game component) at a fixed
// 1/30 s a frame, driven by commands read from standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityPlayer
{
	public static class Program
	{
		private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		public static int Main(string[] args)
		{
			for (int i = 0; i + 1 < args.Length; i++) {
				switch (args[i]) {
					case "--screen":
						string[] size = args[i + 1].Split('x');
						Screen.width = int.Parse(size[0], Invariant);
						Screen.height = int.Parse(size[1], Invariant);
						break;
					case "--platform":
						// Application.platform is set from the command line here, while in Unity
						// it is read-only and reports the platform the player runs on.
						Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1], true);
						break;
					case "--data":
						Application.persistentDataPath = args[i + 1];
						break;
				}
			}
			System.IO.Directory.CreateDirectory(Application.persistentDataPath);
			Time.Advance(0f);
			Type entry = Type.GetType("Game, Assembly-CSharp");
			if (entry == null) {
				Console.WriteLine("[player] the Game component is not in the build");
				return 1;
			}
			GameObject root = new GameObject("Game");
			root.AddComponent(entry);
			string line;
			while (!Application.QuitRequested && (line = Console.ReadLine()) != null) {
				string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) {
					continue;
				}
				string rest = words.Length > 1 ? words[1] : string.Empty;
				switch (words[0]) {
					case "frames":
						int count = int.Parse(rest, Invariant);
						for (int i = 0; i < count && !Application.QuitRequested; i++) {
							Frame();
						}
						break;
					case "click":
						string[] point = rest.Split(' ');
						Vector2 at = new Vector2(float.Parse(point[0], Invariant), float.Parse(point[1], Invariant));
						Input.SetMouse(new Vector3(at.x, Screen.height - at.y, 0f), true);
						GUI.PendingClick = at;
						Frame();
						Input.SetMouse(new Vector3(at.x, Screen.height - at.y, 0f), false);
						Frame();
						break;
					case "key":
						KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
						Input.SetKeyDown(key);
						Frame();
						Input.SetKeyUp(key);
						Frame();
						break;
					case "type":
						GUI.TypedText = rest;
						Input.AddInputString(rest);
						Frame();
						break;
					case "screen":
						foreach (GUI.Drawn drawn in GUI.DrawnThisFrame) {
							Console.WriteLine(drawn);
						}
						break;
					case "quit":
						Application.Quit();
						break;
					default:
						Console.WriteLine("unknown command: " + line);
						break;
				}
			}
			Send("OnApplicationQuit");
			foreach (GameObject gameObject in UnityEngine.Object.AllObjects.OfType<GameObject>().Where(o => o.transform.parent == null).ToArray()) {
				UnityEngine.Object.Destroy(gameObject);
			}
			return 0;
		}

		private static void Frame()
		{
			if (WWW.InFlight > 0) {
				// a fetch is on its way: frames keep real time, as on a device, so the game's timeouts mean seconds
				System.Threading.Thread.Sleep(33);
			}
			// Each frame moves game time on by exactly 1/30 s whatever the wall-clock time, unlike
			// Unity, where Time.deltaTime follows real elapsed time.
			Time.Advance(1f / 30f);
			Send("Start");
			Send("Update");
			Send("LateUpdate");
			GUI.DrawnThisFrame.Clear();
			// OnGUI runs once a frame here, unlike Unity, which calls it several times a frame,
			// once for each GUI event such as layout and repaint.
			Send("OnGUI");
			GUI.PendingClick = null;
			Input.EndFrame();
		}

		// sends a Unity message to the live behaviours; Start once per behaviour
		private static readonly System.Collections.Generic.HashSet<MonoBehaviour> started = new System.Collections.Generic.HashSet<MonoBehaviour>();

		private static void Send(string message)
		{
			foreach (MonoBehaviour behaviour in UnityEngine.Object.AllObjects.OfType<MonoBehaviour>().ToArray()) {
				if (behaviour == null || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy) {
					continue;
				}
				if (message == "Start" && !started.Add(behaviour)) {
					continue;
				}
				MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (method == null) {
					continue;
				}
				try {
					method.Invoke(behaviour, null);
				} catch (TargetInvocationException ex) {
					Console.WriteLine("[player] " + behaviour.GetType().Name + "." + message + ": " + ex.InnerException);
				}
			}
		}
	}
}
