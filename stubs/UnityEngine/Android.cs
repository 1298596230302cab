// Stand-in for the Unity engine: the device's Java side. Calls print what was called and answer nothing, except the
// licensing plug-in (a Java object whose name ends in "LicenseForwarder"), which always answers "not licensed".
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}

		public static IntPtr FindClass(string name)
		{
			Console.WriteLine("AndroidJNI.FindClass(" + name + ")");
			return new IntPtr(1);
		}

		public static void ExceptionClear()
		{
		}
	}

	public partial class AndroidJavaObject : IDisposable
	{
		// Messages the Java side sends to Unity objects (UnitySendMessage), delivered at the start of the next frame.
		private static readonly Queue<string[]> pending = new Queue<string[]>();

		// The Unity object the licensing plug-in answers: a game object of this name, else the behaviours of this class.
		private const string LicenseReceiver = "LicensePluginManager";

		protected readonly string javaName;
		private string packageName = string.Empty;

		internal AndroidJavaObject(string javaName)
		{
			this.javaName = javaName;
		}

		private bool IsLicenseForwarder { get { return javaName.EndsWith("LicenseForwarder", StringComparison.Ordinal); } }

		public void Call(string methodName, params object[] args)
		{
			Console.WriteLine("AndroidJavaObject " + javaName + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
			if (!IsLicenseForwarder)
			{
				return;
			}
			if (methodName == "Init")
			{
				packageName = args != null && args.Length > 0 ? Convert.ToString(args[0]) : string.Empty;
				pending.Enqueue(new[] { LicenseReceiver, "Callback", "init;1" });
			}
			else if (methodName == "CheckLicense")
			{
				// Response code 1 (NOT_LICENSED), its signed data, and a signature that is not a signature of it: the
				// block 0...01, which no RSA key turns into a digest. The game's own check stays in force.
				string nonce = args != null && args.Length > 0 ? Convert.ToString(args[0]) : "0";
				long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				string data = "1|" + nonce + "|" + packageName + "|1|stand-in-user|" + timestamp;
				byte[] block = new byte[256];
				block[255] = 1;
				pending.Enqueue(new[] { LicenseReceiver, "Callback", "data;1;" + data + ";" + Convert.ToBase64String(block) });
			}
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Console.WriteLine("AndroidJavaObject " + javaName + "." + methodName + "<" + typeof(T).Name + ">(" + string.Join(", ", args ?? new object[0]) + ")");
			return default(T);
		}

		public void Dispose()
		{
		}

		// Called by Time.Advance: delivers what the Java side sent, as UnitySendMessage(object, method, message) does.
		internal static void DeliverMessages()
		{
			while (pending.Count > 0)
			{
				string[] m = pending.Dequeue();
				UnitySendMessage(m[0], m[1], m[2]);
			}
		}

		private static void UnitySendMessage(string receiver, string methodName, string message)
		{
			GameObject target = GameObject.Find(receiver);
			if (target != null)
			{
				target.SendMessage(methodName, message);
				return;
			}
			foreach (Object o in Object.AllObjects.ToArray())
			{
				if (!(o is MonoBehaviour) || o.GetType().Name != receiver)
				{
					continue;
				}
				for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(string) }, null);
					if (m != null)
					{
						m.Invoke(o, new object[] { message });
						break;
					}
				}
			}
		}
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			Console.WriteLine("AndroidJavaClass " + javaName + ".GetStatic(" + fieldName + ")");
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(javaName + "." + fieldName);
			}
			return default(T);
		}
	}
}
