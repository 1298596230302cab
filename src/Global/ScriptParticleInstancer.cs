/*
 * Replaces a legacy particle emitter's particles with meshes. On the first frame with particles,
 * it builds one instance per particle (scaled by ScaleFactor) from a randomly chosen
 * InstanceGeometry mesh, then stops the emitter. In AlignToView mode, the shared meshes are turned
 * to face the main camera and recombined every frame. Otherwise it builds quads whose corners sit
 * at the particle position, with the corner offsets stored in uv2, combines them once, sets _CamUp
 * each frame and steps an atlas animation on the shared material. Reset and OnDestroy restore the
 * emitter and texture offsets.
 */
using System;
using AppCore;
using UnityEngine;


[RequireComponent(typeof(MeshFilter))]
public class ScriptParticleInstancer : MonoBehaviour
{
	public void Awake()
	{
		// Camera-facing mode cannot be combined with atlas tiling, so tiling wins.
		if (this.AlignToView && this.TilingX > 0 && this.TilingY > 0)
		{
			GameLog.LogWarning("CPU Crowd and tiling animation is activated. Switching to using GPU.", null);
			this.AlignToView = false;
		}
		Renderer component = base.gameObject.GetComponent<Renderer>();
		if (component != null)
		{
			this.material = component.sharedMaterial;
			if (this.material != null)
			{
				this.originalMainTexOffset = this.material.GetTextureOffset("_MainTex");
				if (this.material.HasProperty("_MaskTex"))
				{
					this.originalMaskTexOffset = this.material.GetTextureOffset("_MaskTex");
				}
			}
		}
		this.tilingTimer = this.TilingTime;
		this.currentTilingSize = this.TilingSize;
	}

	public void LateUpdate()
	{
		Particle[] particles = this.ParticeSystemEmitter.particles;
		if (particles.Length == 0)
		{
			return;
		}
		// A changed TilingSize discards the instances so they are rebuilt below with the new size.
		if (this.currentTilingSize != this.TilingSize)
		{
			this.DestroyInstances();
			this.currentTilingSize = this.TilingSize;
		}
		Vector3 vector = new Vector3(1f, 1f, 1f);
		if (this.instances == null)
		{
			// A fixed seed makes geometry choice, colors and size jitter repeat identically on
			// each rebuild.
			UnityEngine.Random.seed = 0;
			// For example, 200 particles with ScaleFactor 0.5 give 100 instances. A factor above 1
			// is capped at the particle count, so every instance has a particle.
			int count = Mathf.Min(particles.Length, (int)(particles.Length * this.ScaleFactor));
			this.instances = new CombineInstance[count];
			Vector3[] array = new Vector3[]
			{
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero
			};
			// Two triangles over the four quad corners; the source uvs are reordered 0, 1, 3, 2 to
			// match this corner order.
			int[] triangles = new int[]
			{
				0,
				2,
				1,
				0,
				3,
				2
			};
			for (int i = 0; i < count; i++)
			{
				int geometryIndex = UnityEngine.Random.Range(0, this.InstanceGeometry.Length);
				if (geometryIndex == this.InstanceGeometry.Length)
				{
					geometryIndex--;
				}
				if (this.AlignToView)
				{
					this.instances[i].mesh = this.InstanceGeometry[geometryIndex].GetComponent<MeshFilter>().sharedMesh;
				}
				else
				{
					Mesh sharedMesh = this.InstanceGeometry[geometryIndex].GetComponent<MeshFilter>().sharedMesh;
					Vector2[] uv = sharedMesh.uv;
					Vector3[] vertices = sharedMesh.vertices;
					Color[] colors = null;
					// With both tiling counts zero, the quad is scaled by TilingSize; if only one
					// is zero, the source size is kept.
					if (this.TilingX > 0 && this.TilingY > 0)
					{
						this.RandomizeTile(ref uv, ref vertices, out colors);
					}
					else if (this.TilingX == 0 && this.TilingY == 0)
					{
						sharedMesh.vertices.CopyTo(vertices, 0);
						for (int j = 0; j < vertices.Length; j++)
						{
							vertices[j].x *= this.TilingSize;
							vertices[j].y *= this.TilingSize;
						}
					}
					this.instances[i].mesh = new Mesh
					{
						vertices = array,
						uv = new Vector2[]
						{
							uv[0],
							uv[1],
							uv[3],
							uv[2]
						},
						uv2 = new Vector2[]
						{
							new Vector2(vertices[0].x, vertices[0].y),
							new Vector2(vertices[1].x, vertices[1].y),
							new Vector2(vertices[3].x, vertices[3].y),
							new Vector2(vertices[2].x, vertices[2].y)
						},
						colors = colors,
						triangles = triangles
					};
				}
			}
			if (!this.AlignToView)
			{
				for (int k = 0; k < this.instances.Length; k++)
				{
					// GPU mode places each quad once, at its particle's position.
					this.instances[k].transform = Matrix4x4.TRS(particles[k].position, Quaternion.identity, vector);
				}
				base.GetComponent<MeshFilter>().mesh.CombineMeshes(this.instances);
			}
			this.ParticeSystemEmitter.emit = false;
			this.ParticeSystemEmitter.enabled = false;
		}
		if (Camera.main != null && this.AlignToView)
		{
			Vector3 position = Camera.main.transform.position;
			for (int l = 0; l < this.instances.Length; l++)
			{
				this.instances[l].transform = Matrix4x4.TRS(particles[l].position, Quaternion.LookRotation(position - particles[l].position), vector);
			}
			base.GetComponent<MeshFilter>().mesh.CombineMeshes(this.instances);
		}
		else if (Camera.main != null)
		{
			this.AnimateTiling();
			Shader.SetGlobalVector("_CamUp", Camera.main.transform.TransformDirection(Vector3.up));
		}
	}

	public void OnDestroy()
	{
		this.Reset();
		if (this.material != null)
		{
			this.material.SetTextureOffset("_MainTex", this.originalMainTexOffset);
			if (this.material.HasProperty("_MaskTex"))
			{
				this.material.SetTextureOffset("_MaskTex", this.originalMaskTexOffset);
			}
		}
	}

	public void Reset()
	{
		// Restarts the emitter and removes the combined mesh, so the next LateUpdate with
		// particles rebuilds everything.
		this.ParticeSystemEmitter.emit = true;
		this.ParticeSystemEmitter.enabled = true;
		this.DestroyInstances();
		UnityEngine.Object.Destroy(base.GetComponent<MeshFilter>().mesh);
		base.GetComponent<MeshFilter>().mesh = null;
	}

	private void AnimateTiling()
	{
		if (this.TilingX == 0 || this.TilingY == 0)
		{
			return;
		}
		if (this.material == null)
		{
			return;
		}
		// Frames tick the timer down; the offset advances on the first frame the timer reaches
		// zero or below, and then the timer restarts at TilingTime.
		if (this.tilingTimer > 0f)
		{
			this.tilingTimer -= Time.deltaTime;
			return;
		}
		this.tilingTimer = this.TilingTime;
		// With TilingX 4, TilingY 2 and TilingYMax 4, column 1 and row 1 give offset (0.25,
		// 0.875). Columns advance each step and wrap into the next row, and rows wrap at TilingY.
		Vector2 value = new Vector2(1f / (float)this.TilingX * (float)this.tileColumn, 1f - 1f / (float)(this.TilingYMax * this.TilingY) * (float)this.tileRow);
		this.material.SetTextureOffset("_MainTex", value);
		this.material.SetTextureOffset("_MaskTex", value);
		this.tileColumn++;
		if (this.tileColumn >= this.TilingX)
		{
			this.tileColumn = 0;
			this.tileRow++;
			this.tileRow = ((this.tileRow >= this.TilingY) ? 0 : this.tileRow);
		}
	}

	private void DestroyInstances()
	{
		if (this.instances != null)
		{
			for (int i = 0; i < this.instances.Length; i++)
			{
				if (!this.AlignToView)
				{
					// Camera-facing instances point at shared source meshes, so only built quads
					// are destroyed.
					UnityEngine.Object.Destroy(this.instances[i].mesh);
				}
				this.instances[i].mesh = null;
			}
			this.instances = null;
		}
	}

	private void RandomizeTile(ref Vector2[] uvs, ref Vector3[] vertices, out Color[] colors)
	{
		colors = null;
		// Bottom corners 0 and 1 get one random color; one time in ten, corners 2 and 3 get a
		// second random pick.
		if (this.Colors.Length > 0)
		{
			int colorIndex = UnityEngine.Random.Range(0, this.Colors.Length);
			colors = new Color[4];
			colors[0] = this.Colors[colorIndex];
			colors[1] = this.Colors[colorIndex];
			if (UnityEngine.Random.value > 0.9f)
			{
				colorIndex = UnityEngine.Random.Range(0, this.Colors.Length);
			}
			colors[2] = this.Colors[colorIndex];
			colors[3] = this.Colors[colorIndex];
		}
		// Each axis is jittered by up to 0.1, so TilingSize 1.7 gives 1.6 to 1.8.
		float scaleX = this.currentTilingSize + UnityEngine.Random.value * 0.2f - 0.1f;
		float scaleY = this.currentTilingSize + UnityEngine.Random.value * 0.2f - 0.1f;
		Vector3[] array = new Vector3[4];
		array[0] = new Vector3(vertices[0].x * scaleX, vertices[0].y * scaleY, vertices[0].z);
		array[1] = new Vector3(vertices[1].x * scaleX, vertices[1].y * scaleY, vertices[1].z);
		array[2] = new Vector3(vertices[2].x * scaleX, vertices[2].y * scaleY, vertices[2].z);
		array[3] = new Vector3(vertices[3].x * scaleX, vertices[3].y * scaleY, vertices[3].z);
		vertices = array;
		// A random atlas column is picked only for single-row atlases; for example, TilingX 4 and
		// column 2 shift u by 0.5.
		if (this.TilingY != 1)
		{
			return;
		}
		int tile = UnityEngine.Random.Range(0, this.TilingX);
		float left = uvs[0].x + (float)tile / this.TilingX;
		float right = uvs[1].x + (float)tile / this.TilingX;
		float bottom = uvs[0].y;
		float top = uvs[2].y;
		uvs = new Vector2[4];
		uvs[0] = new Vector2(left, bottom);
		uvs[1] = new Vector2(right, bottom);
		uvs[3] = new Vector2(right, top);
		uvs[2] = new Vector2(left, top);
	}

	public Color[] Colors;

	public GameObject[] InstanceGeometry;

	public ParticleEmitter ParticeSystemEmitter;

	public int TilingX;

	public int TilingY;

	public int TilingYMax;

	private float tilingTimer;

	private CombineInstance[] instances;

	private Material material;

	private float currentTilingSize;

	private int tileColumn;

	private int tileRow;

	private Vector2 originalMainTexOffset;

	private Vector2 originalMaskTexOffset;

	public bool AlignToView = true;

	public float ScaleFactor = 1f;

	public float TilingSize = 1.7f;

	public float TilingTime = 1f;
}
