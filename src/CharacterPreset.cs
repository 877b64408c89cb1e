/*
 * Describes a character build as data Unity can serialize: a base asset and, per body part, an
 * optional replacement part, morph values and material textures, each texture possibly built from
 * tinted, blended layers. The nested types form a tree of preset, body parts, materials, textures
 * and layers. The two methods walk that tree to list what must be prepared: every referenced asset
 * name, and the shader texture properties the presets override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class CharacterPreset
{
	[Serializable]
	public sealed class MorphPreset
	{
		public float percent;

		public string channel;
	}

	[Serializable]
	public sealed class BodyPartPreset
	{
		public bool enabled = true;

		public string name = string.Empty;

		public string replacementPart = string.Empty;

		public List<MorphPreset> morphPresets = new List<MorphPreset>();

		public List<MaterialPreset> materialPresets = new List<MaterialPreset>();
	}

	[Serializable]
	public sealed class MaterialPreset
	{
		public string name = string.Empty;

		public List<TexturePreset> texturePresets = new List<TexturePreset>();
	}

	[Serializable]
	public sealed class TexturePreset
	{
		public string name = string.Empty;

		public string property = string.Empty;

		public string asset = string.Empty;

		public List<TextureLayerPreset> layers = new List<TextureLayerPreset>();
	}

	[Serializable]
	public sealed class TextureLayerPreset
	{
		public TextureLayer.BlendMode blendMode;

		public float hue;

		public float saturation;

		public float value;

		public string asset = string.Empty;

		public Vector2 offset = Vector2.zero;

		public float opacity = 1f;

		public float red = 1f;

		public float green = 1f;

		public float blue = 1f;
	}

	public string name = string.Empty;

	public string asset = string.Empty;

	public List<BodyPartPreset> bodyPartPresets = new List<BodyPartPreset>();

	/// <summary>
	/// Collects names in tree order, always starting with the base asset. Empty replacement parts
	/// and texture assets are skipped, but layer assets are added as they stand, so the result may
	/// hold duplicates and empty strings.
	/// </summary>
	public string[] EnumerateAssets()
	{
		List<string> list = new List<string>();
		list.Add(asset);
		foreach (BodyPartPreset bodyPartPreset in bodyPartPresets)
		{
			if (bodyPartPreset.replacementPart != string.Empty)
			{
				list.Add(bodyPartPreset.replacementPart);
			}
			foreach (MaterialPreset materialPreset in bodyPartPreset.materialPresets)
			{
				foreach (TexturePreset texturePreset in materialPreset.texturePresets)
				{
					if (texturePreset.asset != string.Empty)
					{
						list.Add(texturePreset.asset);
					}
					foreach (TextureLayerPreset layer in texturePreset.layers)
					{
						list.Add(layer.asset);
					}
				}
			}
		}
		return list.ToArray();
	}

	public string[] EnumerateTextureProperties()
	{
		List<string> list = new List<string>();
		// _MainTex is always first. Other properties are added once each, and only from textures
		// that name an asset, so a texture that uses only layers adds nothing.
		list.Add("_MainTex");
		foreach (BodyPartPreset bodyPartPreset in bodyPartPresets)
		{
			foreach (MaterialPreset materialPreset in bodyPartPreset.materialPresets)
			{
				foreach (TexturePreset texturePreset in materialPreset.texturePresets)
				{
					if (texturePreset.asset != string.Empty && !list.Contains(texturePreset.property))
					{
						list.Add(texturePreset.property);
					}
				}
			}
		}
		return list.ToArray();
	}
}
