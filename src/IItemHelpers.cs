/*
 * Returns the first MonoBehaviour on the target's GameObject, in GetComponents order, that
 * implements IItemHit, or null when none does.
 */
using UnityEngine;

public static class IItemHelpers
{
	public static IItemHit FindItemHitInterface(MonoBehaviour target)
	{
		MonoBehaviour[] components = target.GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour monoBehaviour in components)
		{
			if (monoBehaviour is IItemHit)
			{
				return monoBehaviour as IItemHit;
			}
		}
		return null;
	}
}
