using System.Collections.Generic;
using System.Linq;
using App.Services;
using AppCore;
using Audio;
using UnityEngine;

[RequireComponent(typeof(MaterialSwitcher))]
public class DressCustomizer : MonoBehaviour
{
	private Dictionary<int, string> ShirtTextures = new Dictionary<int, string>();

	public List<Texture2D> ColorblendTextures;

	private Color _Color0;

	private Color _Color1;

	private int _ColorblendTexture;

	private Texture2D _ColorBlendTex;

	private string _defaultDetailID;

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
			if (ColorblendTexture >= 0 && ColorblendTexture < ColorblendTextures.Count)
			{
				SetMaterialTexture("_MainTex", ColorblendTextures[ColorblendTexture]);
			}
			else
			{
				GameLog.a("There is no ColorblendTexture with index " + ColorblendTexture, base.gameObject);
			}
			if (string.IsNullOrEmpty(_defaultDetailID))
			{
				return;
			}
			if (_ColorBlendTex == null)
			{
				_ColorBlendTex = b.TextureLoader.A((AssetContext)null, _defaultDetailID) as Texture2D;
				if (_ColorBlendTex == null)
				{
					return;
				}
			}
			if (_ColorBlendTex != null)
			{
				Texture2D tex = _ColorBlendTex;
				string name = _ColorBlendTex.name;
				if (ShirtTextures.ContainsKey(_ColorblendTexture))
				{
					name = ShirtTextures[_ColorblendTexture];
					tex = b.TextureLoader.A((AssetContext)null, name) as Texture2D;
				}
				if (tex != null)
				{
					SetMaterialTexture("_ShirtTex", tex);
				}
				else
				{
					GameLog.a("Texture not found: " + name, null);
				}
			}
		}
	}

	public void ApplyTexture(Texture2D texture)
	{
		for (int i = 0; i < 3; i++)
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
			list.AddRange(array.Where(HasCustomizerMaterial));
		}
		if (list.Count > 1)
		{
			GameLog.a("There is more than one MaterialSwitcher with a Customizer Material on this object!", base.gameObject);
		}
		else if (list.Count == 1)
		{
			_materialSwitch = list[0];
		}
		XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionState>().VX;
		if (xmlGameEdition.DressConfiguration == null)
		{
			return;
		}
		_defaultDetailID = xmlGameEdition.DressConfiguration.DefaultShirtTextureId;
		if (!string.IsNullOrEmpty(_defaultDetailID))
		{
			foreach (XmlGameShirt shirt in xmlGameEdition.DressConfiguration.Shirts)
			{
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
		Material material = _materialSwitch.Materials[3];
		Texture2D texture2D = material.GetTexture("_MainTex") as Texture2D;
		Texture2D texture2D2 = material.GetTexture("_ColorDetailTex") as Texture2D;
		Texture2D texture2D3 = material.GetTexture("_ShirtTex") as Texture2D;
		if (texture2D == null || texture2D2 == null || texture2D3 == null)
		{
			GameLog.a("Cannot Merge() textures, at least one is missing", base.gameObject);
			return null;
		}
		int width = texture2D.width;
		int height = texture2D.height;
		bool flag = width == texture2D2.width && width == texture2D3.width && height == texture2D2.height && height == texture2D3.height;
		GameLog.A(flag, GetType().Name + ": Textures do not have the same size.");
		Color[] pixels = texture2D.GetPixels();
		Color[] pixels2 = texture2D2.GetPixels();
		Color[] pixels3 = texture2D3.GetPixels();
		Color[] array = new Color[pixels.Length];
		for (int i = 0; i < pixels.Length; i++)
		{
			array[i].r = pixels[i].r * Color0.r + (1f - pixels[i].r) * Color1.r;
			array[i].g = pixels[i].g * Color0.g + (1f - pixels[i].g) * Color1.g;
			array[i].b = pixels[i].b * Color0.b + (1f - pixels[i].b) * Color1.b;
			array[i].r = pixels2[i].r * pixels2[i].a + array[i].r * (1f - pixels2[i].a);
			array[i].g = pixels2[i].g * pixels2[i].a + array[i].g * (1f - pixels2[i].a);
			array[i].b = pixels2[i].b * pixels2[i].a + array[i].b * (1f - pixels2[i].a);
			array[i].r = pixels3[i].r * pixels3[i].a + array[i].r * (1f - pixels3[i].a);
			array[i].g = pixels3[i].g * pixels3[i].a + array[i].g * (1f - pixels3[i].a);
			array[i].b = pixels3[i].b * pixels3[i].a + array[i].b * (1f - pixels3[i].a);
			array[i].a = pixels[i].a;
		}
		Texture2D texture2D4 = new Texture2D(width, height, TextureFormat.RGBA32, true);
		texture2D4.SetPixels(array);
		texture2D4.Apply(updateMipmaps: true, makeNoLongerReadable: true);
		ApplyTexture(texture2D4);
		return texture2D4;
	}

	private void SetMaterialColor(string property, Color value)
	{
		if (_materialSwitch != null)
		{
			foreach (Material m in _materialSwitch.Materials)
			{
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
		return s.Materials != null && s.Materials.Length > 3;
	}
}
