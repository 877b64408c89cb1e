using UnityEngine;

/// <summary>
/// The base of a crafted weapon: its weapon type ("Pistol", "Shotgun" ...).
/// </summary>
[System.Serializable]
public class WeaponBaseCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	public string type;

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		PoolBaseStrings();
		type = GlobalStringCache.String(type, typeof(WeaponBaseCardDefinition), "type");
	}
}
