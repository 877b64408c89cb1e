/*
 * Extension methods that copy shape, position and trigger settings from one sphere or capsule
 * collider onto another of the same type.
 */
using UnityEngine;

public static class CollisionHelpers
{
	public static void CopyCollider(this SphereCollider src, SphereCollider dst)
	{
		dst.center = src.center;
		dst.radius = src.radius;
		dst.isTrigger = src.isTrigger;
	}

	public static void CopyCollider(this CapsuleCollider src, CapsuleCollider dst)
	{
		dst.center = src.center;
		dst.direction = src.direction;
		dst.height = src.height;
		dst.radius = src.radius;
		dst.isTrigger = src.isTrigger;
	}
}
