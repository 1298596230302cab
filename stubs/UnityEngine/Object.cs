// Stand-in for the Unity engine: the base of Unity's objects, with its name, the registry of live objects, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		// For the player stand-in: every live object, in creation order (components included).
		public static readonly List<Object> AllObjects = new List<Object>();

		/// <summary>
		/// Unity's Destroy waits until the end of the current frame; this stub's Destroy calls
		/// DestroyImmediate, so the object is marked destroyed and leaves AllObjects at once.
		/// </summary>
		private string objectName;
		internal bool destroyed;

		public Object()
		{
			AllObjects.Add(this);
		}

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other) || (other == null && destroyed);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go)
			{
				return go.CloneTree(null);
			}
			if (original is Component component)
			{
				GameObject copy = component.gameObject.CloneTree(null);
				return copy.GetComponent(component.GetType());
			}
			Object clone = original.CloneObject();
			clone.name = original.name + "(Clone)";
			return clone;
		}

		internal Object CloneObject()
		{
			Object clone = (Object)MemberwiseClone();
			AllObjects.Add(clone);
			return clone;
		}

		public static void Destroy(Object obj)
		{
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				go.DestroyTree();
			}
			else if (obj is Component component)
			{
				component.DestroyComponent();
			}
			else
			{
				obj.MarkDestroyed();
			}
		}

		internal void MarkDestroyed()
		{
			destroyed = true;
			AllObjects.Remove(this);
		}

		/// <summary>
		/// This stub does nothing here; Unity keeps the target alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in AllObjects)
			{
				if (type.IsInstanceOfType(o) && IsInScene(o))
				{
					return o;
				}
			}
			return null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in AllObjects)
			{
				if (type.IsInstanceOfType(o) && IsInScene(o))
				{
					found.Add(o);
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		public static Object[] FindSceneObjectsOfType(Type type)
		{
			return FindObjectsOfType(type);
		}

		private static bool IsInScene(Object o)
		{
			if (o is GameObject go)
			{
				return go.activeInHierarchy;
			}
			if (o is Component c)
			{
				return c.gameObject != null && c.gameObject.activeInHierarchy;
			}
			return true;
		}

		// Calls a parameterless engine message (Awake, OnEnable, OnDisable, OnDestroy, ...) declared on the object's class or a base class.
		internal static void CallMessage(object target, string method)
		{
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
				{
					m.Invoke(target, null);
					return;
				}
			}
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}
}
