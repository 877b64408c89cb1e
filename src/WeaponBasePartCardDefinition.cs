using UnityEngine;

/// <summary>
/// A collectable weapon base part; the card counts pieces toward a weapon base (see
/// MetaWeaponManager), so the definition holds only the common card fields.
/// </summary>
[System.Serializable]
public class WeaponBasePartCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		PoolBaseStrings();
	}
}
