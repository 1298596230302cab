/*
 * Builds a dress look on a material set found in Awake: colour setters push _Color and _SecColor
 * onto every material that has them, and the ColorblendTexture setter picks a blend texture plus a
 * shirt texture from the edition's dress configuration. MergeTextures then bakes blend, colours,
 * detail and shirt into one texture and hands it to the non-customizer materials. Awake must run
 * before any setter, since every material write is skipped while the switcher is null.
 */
using System.Collections.Generic;
using System.Linq;
using App.Services;
using AppCore;
using Audio;
using UnityEngine;

[RequireComponent(typeof(MaterialSwitcher))]
public class DressCustomizer : MonoBehaviour
{
	/// <summary>
	/// Maps a colorblend index, read from a shirt's DressId, to a shirt texture id. It is filled
	/// only when a default shirt id exists.
	/// </summary>
	private Dictionary<int, string> ShirtTextures = new Dictionary<int, string>();

	public List<Texture2D> ColorblendTextures;

	private Color _Color0;

	private Color _Color1;

	/// <summary>
	/// Stored as given even when out of range; the setter only warns in that case.
	/// </summary>
	private int _ColorblendTexture;

	/// <summary>
	/// Loaded lazily on the first ColorblendTexture set and cached for later sets.
	/// </summary>
	private Texture2D _defaultShirtTexture;

	private string _defaultShirtTextureId;

	private MaterialSwitcher _materialSwitch;

	public Color Color0
	{
		get
		{
			return _Color0;
		}
		set
		{
			_Color0 = value;
			SetMaterialColor("_Color", Color0);
		}
	}

	public Color Color1
	{
		get
		{
			return _Color1;
		}
		set
		{
			_Color1 = value;
			SetMaterialColor("_SecColor", Color1);
		}
	}

	public int ColorblendTexture
	{
		get
		{
			return _ColorblendTexture;
		}
		set
		{
			_ColorblendTexture = value;
			// An out-of-range index leaves _MainTex as it was, but the shirt texture below is
			// still updated.
			if (ColorblendTexture >= 0 && ColorblendTexture < ColorblendTextures.Count)
			{
				SetMaterialTexture("_MainTex", ColorblendTextures[ColorblendTexture]);
			}
			else
			{
				GameLog.LogWarning("There is no ColorblendTexture with index " + ColorblendTexture, base.gameObject);
			}
			if (string.IsNullOrEmpty(_defaultShirtTextureId))
			{
				return;
			}
			if (_defaultShirtTexture == null)
			{
				// If this load gives null, nothing is cached, so the next set tries again.
				_defaultShirtTexture = b.TextureLoader.Load((AssetContext)null, _defaultShirtTextureId) as Texture2D;
				if (_defaultShirtTexture == null)
				{
					return;
				}
			}
			if (_defaultShirtTexture != null)
			{
				Texture2D tex = _defaultShirtTexture;
				string name = _defaultShirtTexture.name;
				// Indices with no shirt entry fall back to the default shirt texture, e.g. index 3
				// with entries only for 1 and 2 uses the default.
				if (ShirtTextures.ContainsKey(_ColorblendTexture))
				{
					name = ShirtTextures[_ColorblendTexture];
					tex = b.TextureLoader.Load((AssetContext)null, name) as Texture2D;
				}
				if (tex != null)
				{
					SetMaterialTexture("_ShirtTex", tex);
				}
				else
				{
					GameLog.LogWarning("Texture not found: " + name, null);
				}
			}
		}
	}

	/// <summary>
	/// Writes only to slots 0 up to, but not including, the CUSTOMIZER slot, so the customizer
	/// material keeps its source textures.
	/// </summary>
	public void ApplyTexture(Texture2D texture)
	{
		for (int i = 0; i < (int)MaterialSwitcher.EMaterial.CUSTOMIZER; i++)
		{
			_materialSwitch.Materials[i].SetTexture("_MainTex", texture);
		}
	}

	public void Awake()
	{
		MaterialSwitcher[] array = base.gameObject.GetComponents<MaterialSwitcher>();
		List<MaterialSwitcher> list = new List<MaterialSwitcher>();
		if (array != null)
		{
			// Only switchers whose Materials array reaches the CUSTOMIZER index count.
			list.AddRange(array.Where(HasCustomizerMaterial));
		}
		if (list.Count > 1)
		{
			// With two or more matches no switcher is kept, so every later material write does
			// nothing.
			GameLog.LogWarning("There is more than one MaterialSwitcher with a Customizer Material on this object!", base.gameObject);
		}
		else if (list.Count == 1)
		{
			_materialSwitch = list[0];
		}
		XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().Edition;
		if (xmlGameEdition.DressConfiguration == null)
		{
			return;
		}
		_defaultShirtTextureId = xmlGameEdition.DressConfiguration.DefaultShirtTextureId;
		if (!string.IsNullOrEmpty(_defaultShirtTextureId))
		{
			foreach (XmlGameShirt shirt in xmlGameEdition.DressConfiguration.Shirts)
			{
				// Dictionary.Add throws on a repeated DressId.
				ShirtTextures.Add(shirt.DressId, shirt.TextureId);
			}
		}
	}

	public Texture2D MergeTextures()
	{
		if (_materialSwitch == null)
		{
			return null;
		}
		Material material = _materialSwitch.Materials[(int)MaterialSwitcher.EMaterial.CUSTOMIZER];
		Texture2D blendTexture = material.GetTexture("_MainTex") as Texture2D;
		Texture2D detailTexture = material.GetTexture("_ColorDetailTex") as Texture2D;
		Texture2D shirtTexture = material.GetTexture("_ShirtTex") as Texture2D;
		if (blendTexture == null || detailTexture == null || shirtTexture == null)
		{
			GameLog.LogWarning("Cannot Merge() textures, at least one is missing", base.gameObject);
			return null;
		}
		int width = blendTexture.width;
		int height = blendTexture.height;
		// Sizes are only checked and reported, not enforced.
		bool sameSize = width == detailTexture.width && width == shirtTexture.width && height == detailTexture.height && height == shirtTexture.height;
		GameLog.A(sameSize, GetType().Name + ": Textures do not have the same size.");
		// GetPixels needs readable textures on the customizer material.
		Color[] pixels = blendTexture.GetPixels();
		Color[] detailPixels = detailTexture.GetPixels();
		Color[] shirtPixels = shirtTexture.GetPixels();
		Color[] array = new Color[pixels.Length];
		for (int i = 0; i < pixels.Length; i++)
		{
			// Blend red picks between the two colours, then detail and shirt are laid over by
			// their alpha. E.g. blend r 0.25, Color0.r 1, Color1.r 0 gives 0.25; detail r 1 at
			// alpha 0.5 gives 0.625; shirt alpha 0 leaves 0.625.
			array[i].r = pixels[i].r * Color0.r + (1f - pixels[i].r) * Color1.r;
			array[i].g = pixels[i].g * Color0.g + (1f - pixels[i].g) * Color1.g;
			array[i].b = pixels[i].b * Color0.b + (1f - pixels[i].b) * Color1.b;
			array[i].r = detailPixels[i].r * detailPixels[i].a + array[i].r * (1f - detailPixels[i].a);
			array[i].g = detailPixels[i].g * detailPixels[i].a + array[i].g * (1f - detailPixels[i].a);
			array[i].b = detailPixels[i].b * detailPixels[i].a + array[i].b * (1f - detailPixels[i].a);
			array[i].r = shirtPixels[i].r * shirtPixels[i].a + array[i].r * (1f - shirtPixels[i].a);
			array[i].g = shirtPixels[i].g * shirtPixels[i].a + array[i].g * (1f - shirtPixels[i].a);
			array[i].b = shirtPixels[i].b * shirtPixels[i].a + array[i].b * (1f - shirtPixels[i].a);
			// Alpha comes only from the blend texture.
			array[i].a = pixels[i].a;
		}
		Texture2D mergedTexture = new Texture2D(width, height, TextureFormat.RGBA32, true);
		mergedTexture.SetPixels(array);
		// After this the merged pixels can no longer be read back on the CPU.
		mergedTexture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
		ApplyTexture(mergedTexture);
		return mergedTexture;
	}

	private void SetMaterialColor(string property, Color value)
	{
		if (_materialSwitch != null)
		{
			foreach (Material m in _materialSwitch.Materials)
			{
				// Materials lacking the property are skipped, so one switcher can hold mixed
				// shaders.
				if (m.HasProperty(property))
				{
					m.SetColor(property, value);
				}
			}
		}
	}

	private void SetMaterialTexture(string property, Texture value)
	{
		if (_materialSwitch != null)
		{
			foreach (Material m in _materialSwitch.Materials)
			{
				if (m.HasProperty(property))
				{
					m.SetTexture(property, value);
				}
			}
		}
	}

	private static bool HasCustomizerMaterial(MaterialSwitcher s)
	{
		return s.Materials != null && s.Materials.Length > (int)MaterialSwitcher.EMaterial.CUSTOMIZER;
	}
}
