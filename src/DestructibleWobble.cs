/*
 * Base for components that react whenever any part of their DestructibleScene is hit; the default
 * does nothing.
 */
using UnityEngine;

public abstract class DestructibleWobble : MonoBehaviour
{
	public virtual void OnHit(HitInfo hi)
	{
	}
}
