using UnityEngine;

/// <summary>
/// A point on the level route: position, look target, heading (yaw, radians about y, 0 along +z),
/// pitch and the heading of travel.
/// </summary>
public struct RouteLocation
{
	public Vector3 pos;
	public Vector3 target;
	public float yaw;
	public float pitch;
	public float moveYaw;
	public bool hasTarget;
}
