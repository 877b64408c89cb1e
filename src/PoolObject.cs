using UnityEngine;

/// <summary>
/// Marks a prefab as pooled: ZALVATIA.SceneManager.ObjectPools reuses its instances instead of
/// making and destroying them.
/// </summary>
public sealed class PoolObject : MonoBehaviour
{
	/// <summary>
	/// Most instances alive at once; 0 or less for no limit.
	/// </summary>
	public int maxInstances = 0;

	/// <summary>
	/// Instances made ahead of use by WarmUpObjectPools.
	/// </summary>
	public int maxWarmUpInstances = 1;
}
