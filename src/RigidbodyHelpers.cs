/*
 * Copies mass, drag and angular drag from one rigidbody to another.
 */
using UnityEngine;

public static class RigidBodyHelpers
{
	public static void CopyRigidBody(this Rigidbody src, Rigidbody dst)
	{
		dst.mass = src.mass;
		dst.drag = src.drag;
		dst.angularDrag = src.angularDrag;
	}
}
