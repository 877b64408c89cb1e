using UnityEngine;

public static class IItemHelpers
{
	/// <summary>
	/// Returns the first component implementing IItemHit, or null if none does.
	/// </summary>
	public static IItemHit FindItemHitInterface(MonoBehaviour target)
	{
		MonoBehaviour[] components = target.GetComponents<MonoBehaviour>();
		MonoBehaviour[] array = components;
		foreach (MonoBehaviour monoBehaviour in array)
		{
			if (monoBehaviour is IItemHit)
			{
				return monoBehaviour as IItemHit;
			}
		}
		return null;
	}
}
