/*
 * Each frame, reads the feature-map texture's alpha at the pixel where this object lands in the
 * CameraFeatureMap camera's viewport. That alpha dims this object's current materials and tints
 * the skier's snow particles. Start finds the camera and texture, records the base snow color and
 * base specular, and collects the animators and switchers that Update then adjusts. Update does
 * nothing unless both the camera and the texture were found.
 */
using System.Collections.Generic;
using AppCore;
using UnityEngine;


public class FeatureMapModulator : MonoBehaviour
{
	public void Start()
	{
		GameObject gameObject = GameObject.Find("CameraFeatureMap");
		if (gameObject)
		{
			this.FeatureCam = gameObject.GetComponent<Camera>();
			this.FeatureMap = gameObject.GetComponent<FeatureMapTexture>();
		}
		this.snowAnimators = new List<ParticleAnimator>();
		if (this.SkierSetupScript != null && this.SkierSetupScript.SkierSnowParticles.Length > 0)
		{
			foreach (ParticleEmitter particleEmitter in this.SkierSetupScript.SkierSnowParticles)
			{
				ParticleAnimator component = particleEmitter.gameObject.GetComponent<ParticleAnimator>();
				GameLog.Assert(component != null);
				if (component != null)
				{
					Color[] colorAnimation = component.colorAnimation;
					// With several emitters, the first color of the last animator becomes the base
					// for all of them.
					this.baseSnowColor = colorAnimation[0];
					this.snowAnimators.Add(component);
				}
			}
		}
		this.materialSwitchers = base.GetComponents<MaterialSwitcher>();
		if (this.materialSwitchers != null)
		{
			foreach (MaterialSwitcher materialSwitcher in this.materialSwitchers)
			{
				Material material = materialSwitcher.GetCurrentMaterial();
				if (material.HasProperty("_Specular"))
				{
					this.baseSpecular = material.GetFloat("_Specular");
				}
			}
		}
	}

	public void Update()
	{
		if (this.FeatureCam == null || this.FeatureMap == null)
		{
			return;
		}
		// Forces a square aspect so the viewport's 0 to 1 range lines up with the texture on both
		// axes.
		this.FeatureCam.aspect = 1f;
		Texture2D featureMap = this.FeatureMap.FeatureMap;
		Vector3 vector = this.FeatureCam.WorldToViewportPoint(base.transform.position);
		int x = (int)(vector.x * (float)featureMap.width);
		int y = (int)(vector.y * (float)featureMap.height);
		Color pixel = featureMap.GetPixel(x, y);
		if (this.materialSwitchers != null)
		{
			foreach (MaterialSwitcher materialSwitcher in this.materialSwitchers)
			{
				Material material = materialSwitcher.GetCurrentMaterial();
				// Moves intensity halfway toward the sampled alpha on every switcher pass;
				// starting from 1 with alpha 0, it goes to 0.5, then 0.25.
				this.intensity *= 0.5f;
				this.intensity += pixel.a * 0.5f;
				if (material.HasProperty("_Intensity"))
				{
					material.SetFloat("_Intensity", this.intensity);
				}
				if (material.HasProperty("_Specular"))
				{
					material.SetFloat("_Specular", this.intensity * this.baseSpecular);
				}
				if (material.HasProperty("_DiffuseColor"))
				{
					Color diffuse = material.GetColor("_DiffuseColor");
					// Keeps the material's own alpha and replaces the RGB with the sampled alpha,
					// before the same halfway smoothing.
					diffuse = new Color(pixel.a, pixel.a, pixel.a, diffuse.a);
					this.diffuseColor *= 0.5f;
					this.diffuseColor += diffuse * 0.5f;
					material.SetColor("_DiffuseColor", this.diffuseColor);
				}
			}
		}
		if (this.SkierSetupScript != null)
		{
			foreach (ParticleAnimator particleAnimator in this.snowAnimators)
			{
				// The tint multiplies the stored base color component by component, so alpha 1
				// keeps the RGB and halves the base alpha.
				Color snowTint = new Color(pixel.a, pixel.a, pixel.a, pixel.a * 0.5f);
				Color[] colorAnimation = particleAnimator.colorAnimation;
				colorAnimation[0] = this.baseSnowColor * snowTint;
				particleAnimator.colorAnimation = colorAnimation;
			}
		}
	}

	public Camera FeatureCam;

	public FeatureMapTexture FeatureMap;

	public SkierSetup SkierSetupScript;

	private MaterialSwitcher[] materialSwitchers;

	private List<ParticleAnimator> snowAnimators;

	private float baseSpecular;

	private Color diffuseColor = Color.white;

	private float intensity = 1f;

	private Color baseSnowColor = Color.white;
}
