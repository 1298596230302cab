/*
 * Replaces one renderer's material and main texture according to the edition groups held by
 * AssetReplacementManager. Awake applies the groups once, and the manager's Update calls
 * ApplyEdition again when the edition changes. Replacements keep the original Id as their name, so
 * later passes can match them again.
 */
using UnityEngine;

using AppCore;
using b;

namespace App.Menus
{
	public class ReplacementRenderer : Audio.AssetContext
	{
		public ReplacementRenderer() 
		{
		}
		
		public override void Awake()
		{
			base.Awake();
			// Without a renderer and material there is nothing to swap, so the manager lookup is
			// skipped too.
			if (!base.renderer)
			{
				return;
			}
			if (!base.renderer.material)
			{
				return;
			}
			// The empty-edition group is applied before the manager's current edition, in the same
			// order the manager's Update uses.
			this.ApplyEdition(string.Empty);
			AssetReplacementManager manager = State.GetState<AssetReplacementManager>();
			if (!manager)
			{
				GameLog.LogWarning(base.name + ": Cannot get AssetReplacementManager.", null);
				return;
			}
			string edition = manager.Edition;
			this.ApplyEdition(edition);
		}

		/// <summary>
		/// The manager is looked up on every call. Each group whose Edition equals the argument
		/// applies its materials and then its textures.
		/// </summary>
		public void ApplyEdition(string edition)
		{
			AssetReplacementManager manager = State.GetState<AssetReplacementManager>();
			if (!manager)
			{
				GameLog.LogWarning(base.name + ": Cannot get AssetReplacementManager.", null);
				return;
			}
			if (manager.Replacements.Groups == null)
			{
				return;
			}
			foreach (XmlAppReplacementGroup xmlAppReplacementGroup in manager.Replacements.Groups)
			{
				if (xmlAppReplacementGroup.Edition == edition)
				{
					this.ApplyMaterials(xmlAppReplacementGroup);
					this.ApplyTextures(xmlAppReplacementGroup);
				}
			}
		}

		private void ApplyMaterials(XmlAppReplacementGroup group)
		{
			if (group.Materials == null)
			{
				return;
			}
			foreach (XmlAppReplacementMaterial xmlAppReplacementMaterial in group.Materials)
			{
				// Unity appends " (Instance)" to a material copied through renderer.material, so
				// both names must match the same Id.
				if (base.renderer.material != null && (base.renderer.material.name == xmlAppReplacementMaterial.Id || base.renderer.material.name == xmlAppReplacementMaterial.Id + " (Instance)"))
				{
					Material material = TextureLoader.Load((Audio.AssetContext)null, xmlAppReplacementMaterial.NewId) as Material;
					if (!material)
					{
						GameLog.LogWarning(base.name + ": Cannot get " + xmlAppReplacementMaterial.NewId, null);
					}
					else
					{
						// Renaming the loaded asset to the original Id lets the next edition's
						// group find it by that Id.
						material.name = xmlAppReplacementMaterial.Id;
						base.renderer.material = material;
					}
				}
			}
		}

		private void ApplyTextures(XmlAppReplacementGroup group)
		{
			if (group.Textures == null)
			{
				return;
			}
			foreach (XmlAppReplacementTexture xmlAppReplacementTexture in group.Textures)
			{
				if (base.renderer.material && base.renderer.material.mainTexture && base.renderer.material.mainTexture.name == xmlAppReplacementTexture.Id)
				{
					Texture texture = TextureLoader.Load((Audio.AssetContext)null, xmlAppReplacementTexture.NewId) as Texture;
					if (!texture)
					{
						GameLog.LogWarning(base.name + ": Cannot get " + xmlAppReplacementTexture.NewId, null);
					}
					else
					{
						texture.name = xmlAppReplacementTexture.Id;
						// The old texture is unloaded before the new one is assigned. It is no
						// longer referenced by this material after the swap.
						Resources.UnloadAsset(base.renderer.material.mainTexture);
						base.renderer.material.mainTexture = texture;
					}
				}
			}
		}
	}
}
