// Stand-in for the Unity engine: renderers, cameras, lights, meshes, particles and GUI elements keep the values set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
	}

	public enum SkinQuality
	{
		Auto = 0,
		Bone1 = 1,
		Bone2 = 2,
		Bone4 = 4,
	}

	public partial class Renderer : Component
	{
		private Material[] shared = new Material[0];
		private bool instanced;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set
			{
				shared = shared.Length > 0 ? shared : new Material[1];
				shared[0] = value;
				instanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set
			{
				shared = value != null ? (Material[])value.Clone() : new Material[0];
				instanced = false;
			}
		}

		// As Unity's: the first use makes the renderer's own copies of its materials.
		public Material material
		{
			get
			{
				if (!instanced)
				{
					for (int i = 0; i < shared.Length; i++)
					{
						shared[i] = shared[i] != null ? new Material(shared[i]) : null;
					}
					instanced = true;
				}
				if (shared.Length == 0)
				{
					shared = new[] { new Material((Shader)null) };
				}
				return shared[0];
			}
			set { sharedMaterial = value; }
		}
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public partial class SkinnedMeshRenderer : Renderer
	{
		public SkinQuality quality;
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh;

		/// <summary>
		/// Unity's getter duplicates an assigned shared mesh on first use; this one hands back
		/// sharedMesh itself, so changes through it reach every filter sharing that mesh.
		/// </summary>
		public Mesh mesh
		{
			get { return sharedMesh ?? (sharedMesh = new Mesh()); }
			set { sharedMesh = value; }
		}
	}

	public partial class Camera : Behaviour
	{
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float farClipPlane = 1000f;

		// The enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object o in AllObjects)
				{
					if (o is Camera c && c.enabled && c.gameObject != null && c.gameObject.tag == "MainCamera" && c.gameObject.activeInHierarchy)
					{
						return c;
					}
				}
				return null;
			}
		}

		private float? aspectSet;

		// Set, or else the viewport's width over its height.
		public float aspect
		{
			get
			{
				float h = rect.height * Screen.height;
				return aspectSet ?? (h > 0f ? rect.width * Screen.width / h : 1f);
			}
			set { aspectSet = value; }
		}

		// A real projection: perspective by fieldOfView, or orthographic by orthographicSize; viewport 0..1, z the depth.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = transform.InverseTransformPoint(position);
			if (orthographic)
			{
				return new Vector3(0.5f + p.x / (2f * orthographicSize * aspect), 0.5f + p.y / (2f * orthographicSize), p.z);
			}
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float z = p.z != 0f ? p.z : 1e-6f;
			return new Vector3(0.5f + p.x / (2f * z * t * aspect), 0.5f + p.y / (2f * z * t), p.z);
		}
	}

	public partial class Light : Behaviour
	{
	}

	public partial struct Particle
	{
		public Vector3 position { get; set; }
	}

	public partial class ParticleEmitter : Component
	{
		private readonly List<Particle> live = new List<Particle>();

		public bool enabled { get; set; } = true;
		public bool emit { get; set; } = true;
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		public Vector3 worldVelocity { get; set; }

		public Particle[] particles
		{
			get { return live.ToArray(); }
			set
			{
				live.Clear();
				live.AddRange(value ?? new Particle[0]);
			}
		}

		/// <summary>
		/// Adds exactly one particle at the transform's position; Unity's Emit() adds a random
		/// number between minEmission and maxEmission.
		/// </summary>
		public void Emit()
		{
			live.Add(new Particle { position = transform != null ? transform.position : Vector3.zero });
		}
	}

	public partial class ParticleAnimator : Component
	{
		public Color[] colorAnimation { get; set; } = { Color.white, Color.white, Color.white, Color.white, Color.white };
	}

	public partial class GUIElement : Behaviour
	{
	}

	public partial class GUITexture : GUIElement
	{
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public Texture texture;
	}

	public partial class GUIText : GUIElement
	{
		public string text = string.Empty;
		public Font font;
		private Material textMaterial;

		public Material material
		{
			get { return textMaterial ?? (textMaterial = new Material((Shader)null)); }
			set { textMaterial = value; }
		}
		public float lineSpacing = 1f;
	}

	public static partial class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		/// <summary>
		/// Draws nothing here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
