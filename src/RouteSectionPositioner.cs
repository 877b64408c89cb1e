using UnityEngine;

/// <summary>
/// Where the squad stands for a route section or attack: position, look target and heading (rot,
/// radians, 0 along +z). routeStepIndexPos and routeStepIndexTarget index the segments of the
/// route's camera paths, or are -1 when the point is off the path.
/// </summary>
public struct RouteSectionPositioner
{
	public Vector3 pos;
	public Vector3 target;
	public float rot;
	public int routeStepIndexPos;
	public int routeStepIndexTarget;
}
