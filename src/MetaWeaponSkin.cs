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
			MetaWeaponSkin component = go.GetComponent<MetaWeaponSkin>();
			if (component != null)
			{
				return component.MaterialMap(weaponType);
			}
		}
		return new Dictionary<string, Material>();
	}

	public IDictionary<string, Material> MaterialMap(string weaponType)
	{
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

	/// <summary>
	/// A material named "Folder/Rifle_Barrel_Red" is stored under "Rifle_Barrel". Names with no
	/// underscore throw an index error, and later duplicates replace earlier ones.
	/// </summary>
	private IDictionary<string, Material> BuildMaterialMap(IList<Material> materials)
	{
		Dictionary<string, Material> dictionary = new Dictionary<string, Material>();
		foreach (Material material in materials)
		{
			if (material == null)
			{
				continue;
			}
			string name = material.name;
			int num = name.LastIndexOf("/") + 1;
			string text = name.Substring(num, name.Length - num);
			string[] array = text.Split('_');
			string key = array[0] + "_" + array[1];
			dictionary[key] = material;
		}
		return dictionary;
	}
}
