using UnityEngine;

/// <summary>
/// One part a crafted weapon is built from: the weapon type it fits, the part slot (one of
/// CraftWeaponPartTypes, or "Skin"), its rarity and the prefab that shows it.
/// </summary>
[System.Serializable]
public class WeaponCraftPartCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	public string type;
	public string partType;
	public string rarity;
	public string prefabPath;

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		PoolBaseStrings();
		type = GlobalStringCache.String(type, typeof(WeaponCraftPartCardDefinition), "type");
		partType = GlobalStringCache.String(partType, typeof(WeaponCraftPartCardDefinition), "partType");
		rarity = GlobalStringCache.String(rarity, typeof(WeaponCraftPartCardDefinition), "rarity");
		prefabPath = GlobalStringCache.String(prefabPath, typeof(WeaponCraftPartCardDefinition), "prefabPath");
	}
}
