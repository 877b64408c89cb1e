using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the objects that own scene singletons for the whole session (resource prefabs instantiated
/// at boot), so that MonoSingleton.Instance finds their components even while inactive.
/// </summary>
public static class SingletonGlobals
{
	private static List<GameObject> owners = new List<GameObject>();

	public static void ManualAddSingleton(GameObject go)
	{
		if (go == null || owners.Contains(go))
		{
			return;
		}
		Object.DontDestroyOnLoad(go);
		owners.Add(go);
	}

	/// <summary>
	/// The first component of type T under a registered owner, or null.
	/// </summary>
	public static T FindSingleton<T>() where T : Component
	{
		owners.RemoveAll(go => go == null);
		foreach (GameObject go in owners)
		{
			T found = go.GetComponentInChildren<T>(true);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
