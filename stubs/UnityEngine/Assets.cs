// Stand-in for the Unity engine: assets. Text and bytes come from files under src/Assets; art is a blank placeholder named after its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public partial class Texture : Object
	{
		public FilterMode filterMode;
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear,
	}

	public partial class Texture2D : Texture
	{
		private readonly int w;
		private readonly int h;
		private readonly Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = Math.Max(width, 0);
			h = Math.Max(height, 0);
			pixels = new Color[w * h];
		}

		// A blank white placeholder for an art asset.
		internal static Texture2D Placeholder(string name)
		{
			Texture2D t = new Texture2D(32, 32);
			for (int i = 0; i < t.pixels.Length; i++)
			{
				t.pixels[i] = Color.white;
			}
			t.name = name;
			return t;
		}

		public override int width { get { return w; } set { } }
		public override int height { get { return h; } set { } }

		public Color GetPixel(int x, int y)
		{
			if (pixels.Length == 0)
			{
				return Color.clear;
			}
			x = Mathf.Clamp(x, 0, w - 1);
			y = Mathf.Clamp(y, 0, h - 1);
			return pixels[y * w + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && x < w && y >= 0 && y < h)
			{
				pixels[y * w + x] = color;
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		/// <summary>
		/// Does nothing here, since pixels are only kept in memory; in Unity, Apply uploads the
		/// changed pixels to the graphics card.
		/// </summary>
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}
	}

	public partial class Material : Object
	{
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public bool HasProperty(string propertyName)
		{
			// Answers from the values set on this material, plus _Color and _MainTex; Unity
			// answers from the properties of the material's shader.
			return propertyName == "_Color" || propertyName == "_MainTex" || colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
		}

		public Color GetColor(string propertyName)
		{
			return colors.TryGetValue(propertyName, out Color c) ? c : Color.white;
		}

		public void SetColor(string propertyName, Color color)
		{
			colors[propertyName] = color;
		}

		public float GetFloat(string propertyName)
		{
			return floats.TryGetValue(propertyName, out float f) ? f : 0f;
		}

		public void SetFloat(string propertyName, float value)
		{
			floats[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			return textures.TryGetValue(propertyName, out Texture t) ? t : null;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			textures[propertyName] = texture;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			return offsets.TryGetValue(propertyName, out Vector2 v) ? v : Vector2.zero;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			offsets[propertyName] = offset;
		}
	}

	public partial class Shader : Object
	{
		private static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();

		/// <summary>
		/// Only stores the vector, and nothing here reads it back; in Unity it sets a global shader
		/// property that every shader sees.
		/// </summary>
		public static void SetGlobalVector(string propertyName, Vector4 vec)
		{
			globalVectors[propertyName] = vec;
		}
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];

		public Bounds bounds
		{
			get
			{
				if (vertices == null || vertices.Length == 0)
				{
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				Vector3 min = vertices[0];
				Vector3 max = vertices[0];
				foreach (Vector3 v in vertices)
				{
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> v = new List<Vector3>();
			List<int> t = new List<int>();
			List<Vector2> u = new List<Vector2>();
			List<Vector2> u2 = new List<Vector2>();
			List<Color> c = new List<Color>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				int start = v.Count;
				foreach (Vector3 p in ci.mesh.vertices)
				{
					v.Add(ci.transform.MultiplyPoint(p));
				}
				foreach (int i in ci.mesh.triangles)
				{
					t.Add(start + i);
				}
				u.AddRange(ci.mesh.uv ?? new Vector2[0]);
				u2.AddRange(ci.mesh.uv2 ?? new Vector2[0]);
				c.AddRange(ci.mesh.colors ?? new Color[0]);
			}
			vertices = v.ToArray();
			triangles = t.ToArray();
			uv = u.ToArray();
			uv2 = u2.ToArray();
			colors = c.ToArray();
		}
	}

	public partial struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public partial class Font : Object
	{
	}

	public partial class AudioClip : Object
	{
	}

	public partial class TextAsset : Object
	{
		private readonly byte[] data;

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return (byte[])data.Clone(); } }
	}

	public static partial class Resources
	{
		private static string assetRoot;

		// The game's Unity "Assets" folder; settable by the player stand-in. Default: the first "src/Assets" found
		// upward from the current directory or from the program's folder.
		public static string AssetRoot
		{
			get { return assetRoot ?? (assetRoot = FindAssetRoot()); }
			set { assetRoot = value; }
		}

		private static string FindAssetRoot()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, "src", "Assets");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets");
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			return LoadFromFolder(Path.Combine(AssetRoot, "Resources"), path, systemTypeInstance);
		}

		/// <summary>
		/// Does nothing here; in Unity, unloading frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static void UnloadUnusedAssets()
		{
		}

		private static readonly string[] textExtensions = { ".xml", ".txt", ".bytes", ".json" };

		// An asset of a folder: a text or bytes file is a TextAsset, an art file or an art type asked for is a placeholder.
		internal static Object LoadFromFolder(string folder, string path, Type type)
		{
			string basePath = Path.Combine(folder, path.Replace('\\', '/'));
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				List<string> candidates = new List<string> { basePath };
				foreach (string extension in textExtensions)
				{
					candidates.Add(basePath + extension);
				}
				foreach (string file in candidates)
				{
					if (File.Exists(file))
					{
						return new TextAsset(Path.GetFileNameWithoutExtension(path), File.ReadAllBytes(file));
					}
				}
			}
			if (type == typeof(Object))
			{
				type = ArtTypeOf(basePath);
			}
			// An art type gives a placeholder even when no file exists at the path; Unity's
			// Resources.Load returns null for a missing asset.
			return type != null ? Placeholder(type, path) : null;
		}

		// The art type of a path with an art file's extension, else of the art file found beside it.
		private static Type ArtTypeOf(string basePath)
		{
			Type byName = ArtTypeOfExtension(Path.GetExtension(basePath));
			string dir = Path.GetDirectoryName(basePath);
			if (byName != null || !Directory.Exists(dir))
			{
				return byName;
			}
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(basePath) + ".*"))
			{
				Type t = ArtTypeOfExtension(Path.GetExtension(file));
				if (t != null)
				{
					return t;
				}
			}
			return null;
		}

		private static Type ArtTypeOfExtension(string extension)
		{
			switch (extension.ToLowerInvariant())
			{
				case ".png":
				case ".jpg":
				case ".tga":
				case ".psd":
					return typeof(Texture2D);
				case ".wav":
				case ".ogg":
				case ".mp3":
					return typeof(AudioClip);
				case ".ttf":
				case ".otf":
					return typeof(Font);
				case ".mat":
					return typeof(Material);
				case ".prefab":
					return typeof(GameObject);
				default:
					return null;
			}
		}

		internal static Object Placeholder(Type type, string path)
		{
			string name = path;
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				return Texture2D.Placeholder(name);
			}
			if (type == typeof(Material))
			{
				return new Material((Shader)null) { name = name };
			}
			if (type == typeof(GameObject))
			{
				return new GameObject(name);
			}
			if (type == typeof(Font) || type == typeof(AudioClip) || type == typeof(Mesh) || type == typeof(Shader))
			{
				Object o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				return o;
			}
			return null;
		}
	}

	public partial class AssetBundle : Object
	{
		private readonly string folder;

		private AssetBundle(string folder)
		{
			this.folder = folder;
			name = Path.GetFileName(folder);
		}

		// A bundle is a folder; its text and bytes files are TextAssets, its art is placeholders.
		public static AssetBundle LoadFromFile(string path)
		{
			return Directory.Exists(path) ? new AssetBundle(path) : null;
		}

		public static AssetBundle CreateFromFile(string path)
		{
			return LoadFromFile(path);
		}

		public bool Contains(string name)
		{
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Any(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileNameWithoutExtension(name) || f.EndsWith(name.Replace('\\', '/')));
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			string file = FindFile(name);
			if (file == null)
			{
				// A name that matches no file still gives a placeholder; Unity's AssetBundle.Load
				// returns null for a missing asset.
				return Resources.Placeholder(type, name);
			}
			string relative = Path.GetRelativePath(folder, file);
			string withoutExtension = Path.Combine(Path.GetDirectoryName(relative), Path.GetFileNameWithoutExtension(relative));
			return Resources.LoadFromFolder(folder, withoutExtension, type) ?? Resources.Placeholder(type, name);
		}

		public Object[] LoadAll()
		{
			List<Object> all = new List<Object>();
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				Object o = Load(Path.GetRelativePath(folder, file));
				if (o != null)
				{
					all.Add(o);
				}
			}
			return all.ToArray();
		}

		/// <summary>
		/// Does nothing here; in Unity, this frees the bundle and, if asked, the objects loaded
		/// from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
		}

		private string FindFile(string name)
		{
			string direct = Path.Combine(folder, name.Replace('\\', '/'));
			if (File.Exists(direct))
			{
				return direct;
			}
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				if (Path.GetFileNameWithoutExtension(file) == Path.GetFileNameWithoutExtension(name))
				{
					return file;
				}
			}
			return null;
		}
	}
}
