/*
 * Fades this object by its distance from Target. Beyond MaxDistance it uses the opaque material at
 * full alpha. Between MinDistance and MaxDistance it uses the transparent material, with alpha
 * rising linearly. At MinDistance or closer, alpha is 0. Start must run first to cache the
 * switchers.
 */
using AppCore;
using UnityEngine;


[RequireComponent(typeof(MaterialSwitcher))]
public class GhostAlphaBlender : MonoBehaviour
{
	public void Start()
	{
		this.cachedTransform = base.transform;
		this.switchers = base.gameObject.GetComponents<MaterialSwitcher>();
	}

	public void Update()
	{
		if (this.Target == null)
		{
			return;
		}
		if (this.switchers.Length == 0)
		{
			return;
		}
		float distance = Vector3.Distance(this.cachedTransform.position, this.Target.position);
		float alpha = 0f;
		MaterialSwitcher.EMaterial material = MaterialSwitcher.EMaterial.TRANSPARENT;
		if (distance > this.MaxDistance)
		{
			alpha = 1f;
			material = MaterialSwitcher.EMaterial.OPAQUE;
		}
		else if (distance > this.MinDistance)
		{
			// With MinDistance 3 and MaxDistance 10, a distance of 6.5 gives alpha 0.5.
			alpha = (distance - this.MinDistance) / (this.MaxDistance - this.MinDistance);
		}
		foreach (MaterialSwitcher materialSwitcher in this.switchers)
		{
			MaterialSwitcher.EMaterial switcherMaterial = material;
			// Below shader level 20 the legacy transparent material is used, but only when the
			// switcher has at least three materials.
			if (SystemInfo.graphicsShaderLevel < 20 && materialSwitcher.Materials.Length > (int)MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY)
			{
				switcherMaterial = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
			}
			bool isMobile = GameLog.GetPlatform() == MagicPlatform.MOBILE;
			// On mobile, alpha 0 hides the renderers instead of drawing them fully transparent.
			materialSwitcher.ApplyMaterial(switcherMaterial, alpha != 0f || !isMobile);
			if (switcherMaterial != MaterialSwitcher.EMaterial.OPAQUE)
			{
				int materialNum = (int)switcherMaterial;
				// Alpha goes into _Color when the material has it, otherwise into _DiffuseColor.
				if (materialSwitcher.Materials[materialNum].HasProperty("_Color"))
				{
					Color color = materialSwitcher.Materials[materialNum].color;
					materialSwitcher.Materials[materialNum].color = new Color(color.r, color.g, color.b, alpha);
				}
				else if (materialSwitcher.Materials[materialNum].HasProperty("_DiffuseColor"))
				{
					Color color2 = materialSwitcher.Materials[materialNum].GetColor("_DiffuseColor");
					materialSwitcher.Materials[materialNum].SetColor("_DiffuseColor", new Color(color2.r, color2.g, color2.b, alpha));
				}
			}
		}
	}

	public Transform Target;

	private Transform cachedTransform;

	private MaterialSwitcher[] switchers;

	public float MaxDistance = 10f;

	public float MinDistance = 3f;
}
