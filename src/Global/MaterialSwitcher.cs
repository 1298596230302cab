/*
 * Switches every renderer in this object's hierarchy between a set of per-component material
 * copies and toggles their visibility. Awake clones each assigned material and OnDestroy destroys
 * the clones. ApplyMaterial swaps renderers whose material equals OriginalMaterial. It then makes
 * the newly applied material the new OriginalMaterial, so the next switch finds the same
 * renderers.
 */
using System;
using System.Collections.Generic;
using AppCore;
using UnityEngine;


public class MaterialSwitcher : MonoBehaviour
{
	public void ApplyMaterial(MaterialSwitcher.EMaterial material, bool visible)
	{
		this.materialIndex = (int)material;
		if (this.materialIndex < 0 || this.materialIndex >= this.Materials.Length)
		{
			GameLog.LogError(string.Concat(new object[]
			{
				base.name,
				" is missing Materials. Trying to access at index ",
				this.materialIndex
			}), base.gameObject);
			return;
		}
		// Nothing to do when the same material and visibility are already applied.
		if (this.OriginalMaterial == this.Materials[this.materialIndex] && this.renderersVisible == visible)
		{
			return;
		}
		this.renderersVisible = visible;
		Stack<Transform> stack = new Stack<Transform>();
		stack.Push(base.transform);
		while (stack.Count > 0)
		{
			Transform transform = stack.Pop();
			for (int i = 0; i < transform.GetChildCount(); i++)
			{
				stack.Push(transform.GetChild(i));
			}
			GameObject gameObject = transform.gameObject;
			// Only objects with a renderer are changed; a LevelOfDetail on the parent is enabled
			// or disabled along with visibility.
			if (!(gameObject == null) && gameObject.renderer)
			{
				if (gameObject.transform.parent)
				{
					GameObject parent = gameObject.transform.parent.gameObject;
					LevelOfDetail component = parent.GetComponent<LevelOfDetail>();
					if (component)
					{
						component.enabled = visible;
					}
				}
				gameObject.renderer.enabled = visible;
				if (gameObject.renderer.sharedMaterial == this.OriginalMaterial)
				{
					gameObject.renderer.sharedMaterial = this.Materials[this.materialIndex];
				}
				// Records each object's layer on its first visit only, so the stored value
				// survives later moves to layer 1.
				if (!this.originalLayers.ContainsKey(gameObject))
				{
					this.originalLayers.Add(gameObject, gameObject.layer);
				}
				// Transparent variants move objects to layer 1; OPAQUE and CUSTOMIZER restore the
				// recorded layer.
				gameObject.layer = ((material != MaterialSwitcher.EMaterial.OPAQUE && material != MaterialSwitcher.EMaterial.CUSTOMIZER) ? 1 : this.originalLayers[gameObject]);
			}
		}
		this.OriginalMaterial = this.Materials[this.materialIndex];
	}

	public void Awake()
	{
		for (int i = 0; i < this.Materials.Length; i++)
		{
			if (this.Materials[i] != null)
			{
				this.Materials[i] = new Material(this.Materials[i]);
			}
		}
	}

	public Material GetCurrentMaterial()
	{
		// -1 means nothing has been applied yet, so the assigned OriginalMaterial is returned.
		if (this.materialIndex < 0)
		{
			return this.OriginalMaterial;
		}
		return this.Materials[this.materialIndex];
	}

	public void OnDestroy()
	{
		for (int i = 0; i < this.Materials.Length; i++)
		{
			if (this.Materials[i] != null)
			{
				UnityEngine.Object.Destroy(this.Materials[i]);
				this.Materials[i] = null;
			}
		}
	}

	public void Start()
	{
		// Applies the opaque material and shows the renderers, unless a material was applied
		// before Start.
		if (this.materialIndex == -1)
		{
			this.ApplyMaterial(MaterialSwitcher.EMaterial.OPAQUE, true);
		}
	}

	public Material[] Materials;

	public Material OriginalMaterial;

	private bool renderersVisible;

	private Dictionary<GameObject, int> originalLayers = new Dictionary<GameObject, int>();

	private int materialIndex = -1;

	public enum EMaterial
	{
		OPAQUE,
		TRANSPARENT,
		TRANSPARENT_LEGACY,
		CUSTOMIZER
	}
}
