/*
 * Holds per-weapon-type skin material lists and turns one list into a map that
 * MetaWeaponRoot.ApplyWeaponSkin uses. Each material is keyed by the first two '_' segments of its
 * name, and the second segment decides which meshes receive it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaWeaponSkin : MonoBehaviour
{
	public List<Material> materials_Rifle = new List<Material>();

	public List<Material> materials_Auto = new List<Material>();

	public List<Material> materials_Shotgun = new List<Material>();

	public List<Material> materials_Pistol = new List<Material>();

	public static IDictionary<string, Material> MaterialMap(GameObject go, string weaponType)
	{
		if (go != null)
		{
			MetaWeaponSkin weaponSkin = go.GetComponent<MetaWeaponSkin>();
			if (weaponSkin != null)
			{
				return weaponSkin.MaterialMap(weaponType);
			}
		}
		// A null object or one without this component yields an empty map, so applying the skin
		// changes nothing.
		return new Dictionary<string, Material>();
	}

	public IDictionary<string, Material> MaterialMap(string weaponType)
	{
		// Type names must match exactly. "Automatic" selects materials_Auto, and any other string
		// yields an empty map.
		if (weaponType == "Rifle")
		{
			return BuildMaterialMap(materials_Rifle);
		}
		if (weaponType == "Automatic")
		{
			return BuildMaterialMap(materials_Auto);
		}
		if (weaponType == "Shotgun")
		{
			return BuildMaterialMap(materials_Shotgun);
		}
		if (weaponType == "Pistol")
		{
			return BuildMaterialMap(materials_Pistol);
		}
		return new Dictionary<string, Material>();
	}

	private IDictionary<string, Material> BuildMaterialMap(IList<Material> materials)
	{
		Dictionary<string, Material> materialMap = new Dictionary<string, Material>();
		foreach (Material material in materials)
		{
			if (material == null)
			{
				continue;
			}
			string materialName = material.name;
			// Everything up to the last '/' is stripped. "Skins/Rifle_Barrel_Gold" becomes
			// "Rifle_Barrel_Gold", with key "Rifle_Barrel". A later material with the same key
			// replaces an earlier one.
			int nameStart = materialName.LastIndexOf("/") + 1;
			string shortName = materialName.Substring(nameStart, materialName.Length - nameStart);
			string[] nameParts = shortName.Split('_');
			string key = nameParts[0] + "_" + nameParts[1];
			materialMap[key] = material;
		}
		return materialMap;
	}
}
