// Stand-in for the Unity engine: components, behaviours, game objects and transforms, a real tree.
// The engine sends Awake and OnEnable when a component is added or its object becomes active, OnDisable when it
// stops being active, OnDestroy when destroyed; the player stand-in sends Start, Update, LateUpdate, OnGUI and
// OnApplicationQuit to the live behaviours it finds in Object.AllObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject owner;
		internal bool awoken;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner?.transform; } }

		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set
			{
				if (owner != null)
				{
					owner.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return owner.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return owner.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return owner.GetComponentsInChildren(type);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return owner.GetComponentsInChildren(type, includeInactive);
		}

		internal bool IsActiveAndEnabled
		{
			get { return owner != null && owner.activeInHierarchy && (!(this is Behaviour b) || b.enabledFlag); }
		}

		internal void WakeAndEnable()
		{
			if (!awoken)
			{
				awoken = true;
				Send(this, "Awake");
			}
			if (!destroyed && IsActiveAndEnabled)
			{
				Send(this, "OnEnable");
			}
		}

		// detach false: its object is destroyed with it and keeps it, as Unity's objects stay usable until the frame ends
		internal void DestroyComponent(bool detach = true)
		{
			// A Transform is never destroyed here and no message is given; Unity refuses to
			// destroy a Transform too, but logs an error when asked.
			if (this is Transform)
			{
				return;
			}
			if (IsActiveAndEnabled && awoken)
			{
				Send(this, "OnDisable");
			}
			if (awoken)
			{
				Send(this, "OnDestroy");
			}
			if (detach)
			{
				owner?.components.Remove(this);
			}
			MarkDestroyed();
		}

		internal static void Send(Component target, string message)
		{
			if (!(target is MonoBehaviour))
			{
				return;
			}
			try
			{
				CallMessage(target, message);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(target.GetType().Name + "." + message + ": " + e.InnerException);
			}
		}
	}

	public partial class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
				{
					return;
				}
				bool wasActive = IsActiveAndEnabled;
				enabledFlag = value;
				if (!awoken || wasActive == IsActiveAndEnabled)
				{
					return;
				}
				Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
	}

	public partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private readonly Transform ownTransform;
		private bool activeFlag = true;

		public int layer;
		/// <summary>
		/// Any string is accepted here, while Unity's tag setter throws for a tag that is not
		/// defined in the project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			ownTransform = new Transform();
			ownTransform.owner = this;
			ownTransform.awoken = true;
			components.Add(ownTransform);
		}

		public Transform transform { get { return ownTransform; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public bool activeSelf { get { return activeFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform p = ownTransform.parent;
				return activeFlag && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			ChangeActive(new List<GameObject> { this }, value);
		}

		public void SetActiveRecursively(bool state)
		{
			List<GameObject> all = new List<GameObject>();
			CollectTree(all);
			ChangeActive(all, state);
		}

		private static void ChangeActive(List<GameObject> targets, bool value)
		{
			GameObject top = targets[0];
			List<GameObject> tree = new List<GameObject>();
			top.CollectTree(tree);
			Dictionary<Component, bool> before = new Dictionary<Component, bool>();
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.components)
				{
					before[c] = c.IsActiveAndEnabled;
				}
			}
			foreach (GameObject go in targets)
			{
				go.activeFlag = value;
			}
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.components.ToArray())
				{
					if (c.destroyed || !before.TryGetValue(c, out bool was) || was == c.IsActiveAndEnabled)
					{
						continue;
					}
					if (c.IsActiveAndEnabled)
					{
						c.WakeAndEnable();
					}
					else if (c.awoken)
					{
						Component.Send(c, "OnDisable");
					}
				}
			}
		}

		internal void CollectTree(List<GameObject> into)
		{
			into.Add(this);
			foreach (Transform child in ownTransform.children)
			{
				child.gameObject.CollectTree(into);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return ownTransform;
			}
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (required.m_Type0 != null && GetComponent(required.m_Type0) == null)
				{
					AddComponent(required.m_Type0);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			components.Add(c);
			if (activeInHierarchy)
			{
				c.WakeAndEnable();
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t)
				{
					found.Add(t);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			foreach (Component c in ComponentsInTree(includeInactive))
			{
				if (c is T t)
				{
					found.Add(t);
				}
			}
			return found.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in ComponentsInTree(includeInactive))
			{
				if (type.IsInstanceOfType(c))
				{
					found.Add(c);
				}
			}
			Array result = Array.CreateInstance(type.IsSubclassOf(typeof(Component)) || type == typeof(Component) ? type : typeof(Component), found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Component[])result;
		}

		private IEnumerable<Component> ComponentsInTree(bool includeInactive)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(tree);
			foreach (GameObject go in tree)
			{
				if (!includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components)
				{
					yield return c;
				}
			}
		}

		/// <summary>
		/// Unlike Unity, whose SendMessage logs an error by default when no component has the
		/// method, this stub stays silent when nothing receives the message.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
			{
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = FindMessageMethod(t, methodName);
					if (m == null)
					{
						continue;
					}
					m.Invoke(c, m.GetParameters().Length == 1 ? new object[] { value } : null);
					break;
				}
			}
		}

		private static MethodInfo FindMessageMethod(Type t, string methodName)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == methodName && m.GetParameters().Length <= 1)
				{
					return m;
				}
			}
			return null;
		}

		private static IEnumerable<GameObject> Roots()
		{
			foreach (Object o in AllObjects.ToArray())
			{
				if (o is GameObject go && go.ownTransform.parent == null)
				{
					yield return go;
				}
			}
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject root in Roots())
				{
					if (root.name != parts[0] || !root.activeInHierarchy)
					{
						continue;
					}
					Transform found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
					if (found != null && found.gameObject.activeInHierarchy)
					{
						return found.gameObject;
					}
				}
				return null;
			}
			foreach (Object o in AllObjects.ToArray())
			{
				if (o is GameObject go && go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		/// <summary>
		/// An undefined tag gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (Object o in AllObjects.ToArray())
			{
				if (o is GameObject go && go.tag == tag && go.activeInHierarchy)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}

		/// <summary>
		/// Every primitive here gets an empty Mesh named after the type and a MeshCollider, whereas
		/// Unity builds the real geometry and gives cubes, spheres, capsules and cylinders a box,
		/// sphere or capsule collider instead.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh();
			filter.sharedMesh.name = type.ToString();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshCollider>();
			return go;
		}

		internal GameObject CloneTree(Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneInto(parent, map);
			clone.name = name + "(Clone)";
			foreach (Object copy in map.Values)
			{
				if (copy is Component c && !(c is Transform))
				{
					RemapFields(c, map);
				}
			}
			List<GameObject> tree = new List<GameObject>();
			clone.CollectTree(tree);
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.components.ToArray())
				{
					if (go.activeInHierarchy && !c.destroyed)
					{
						c.WakeAndEnable();
					}
				}
			}
			return clone;
		}

		private GameObject CloneInto(Transform parent, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(name);
			map[this] = clone;
			map[ownTransform] = clone.ownTransform;
			clone.activeFlag = activeFlag;
			clone.layer = layer;
			clone.tag = tag;
			clone.ownTransform.localPosition = ownTransform.localPosition;
			clone.ownTransform.localRotation = ownTransform.localRotation;
			clone.ownTransform.localScale = ownTransform.localScale;
			if (parent != null)
			{
				clone.ownTransform.parentTransform = parent;
				parent.children.Add(clone.ownTransform);
			}
			foreach (Component c in components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component copy = (Component)c.CloneObject();
				copy.owner = clone;
				copy.awoken = false;
				clone.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in ownTransform.children)
			{
				child.gameObject.CloneInto(clone.ownTransform, map);
			}
			return clone;
		}

		private static void RemapFields(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object value && map.TryGetValue(value, out Object mapped))
					{
						f.SetValue(c, mapped);
					}
					else if (f.GetValue(c) is IList list && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
					{
						// the clone gets its own array or list, as Unity's serialised copy does, with the objects of the tree remapped
						IList copy = list is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(f.FieldType, list);
						for (int i = 0; i < copy.Count; i++)
						{
							if (copy[i] is Object item && map.TryGetValue(item, out Object mappedItem))
							{
								copy[i] = mappedItem;
							}
						}
						f.SetValue(c, copy);
					}
				}
			}
		}

		internal void DestroyTree()
		{
			foreach (Transform child in ownTransform.children.ToArray())
			{
				child.gameObject.DestroyTree();
			}
			foreach (Component c in components.ToArray())
			{
				c.DestroyComponent(false);
			}
			ownTransform.parent = null;
			ownTransform.MarkDestroyed();
			MarkDestroyed();
		}
	}

	public partial class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (value == parentTransform)
				{
					return;
				}
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				Vector3 worldScale = lossyScale;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				parentTransform?.children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
				Vector3 ps = parentTransform != null ? parentTransform.lossyScale : Vector3.one;
				localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
		}

		private static float Div(float a, float b)
		{
			return b != 0f ? a / b : a;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public Vector3 position
		{
			get { return parentTransform != null ? parentTransform.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return parentTransform != null ? parentTransform.rotation * localRotation : localRotation; }
			set { localRotation = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform != null ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale; }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentTransform != null ? parentTransform.TransformPoint(local) : local;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentTransform != null ? parentTransform.InverseTransformPoint(p) : p;
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		public int GetChildCount()
		{
			return children.Count;
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}
	}
}
