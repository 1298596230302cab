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
		float num = Vector3.Distance(this.cachedTransform.position, this.Target.position);
		float num2 = 0f;
		MaterialSwitcher.EMaterial material = MaterialSwitcher.EMaterial.TRANSPARENT;
		if (num > this.MaxDistance)
		{
			num2 = 1f;
			material = MaterialSwitcher.EMaterial.OPAQUE;
		}
		else if (num > this.MinDistance)
		{
			num2 = (num - this.MinDistance) / (this.MaxDistance - this.MinDistance);
		}
		foreach (MaterialSwitcher materialSwitcher in this.switchers)
		{
			MaterialSwitcher.EMaterial material2 = material;
			if (SystemInfo.graphicsShaderLevel < 20 && materialSwitcher.Materials.Length > 2)
			{
				material2 = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
			}
			bool flag = GameLog.GetPlatform() == MagicPlatform.MOBILE;
			materialSwitcher.ApplyMaterial(material2, num2 != 0f || !flag);
			if (material2 != MaterialSwitcher.EMaterial.OPAQUE)
			{
				int materialNum = (int)material2;
				if (materialSwitcher.Materials[materialNum].HasProperty("_Color"))
				{
					Color color = materialSwitcher.Materials[materialNum].color;
					materialSwitcher.Materials[materialNum].color = new Color(color.r, color.g, color.b, num2);
				}
				else if (materialSwitcher.Materials[materialNum].HasProperty("_DiffuseColor"))
				{
					Color color2 = materialSwitcher.Materials[materialNum].GetColor("_DiffuseColor");
					materialSwitcher.Materials[materialNum].SetColor("_DiffuseColor", new Color(color2.r, color2.g, color2.b, num2));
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
