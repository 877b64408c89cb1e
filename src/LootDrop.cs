/*
 * Implements IItemHit with an OnHit that ignores its hit and health arguments.
 */
using UnityEngine;

public class LootDrop : MonoBehaviour, IItemHit
{
	public void OnHit(HitInfo hitInfo, float healthBefore, float healthAfter)
	{
	}
}
