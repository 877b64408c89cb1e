using UnityEngine;

/// <summary>
/// GameObject helpers that take the game's Layers.
/// </summary>
public static class GameObjectUtils
{
	public static void SetLayerRecursively(GameObject go, Layers layer)
	{
		Helper.SetLayer(go, (int)layer, true);
	}
}
