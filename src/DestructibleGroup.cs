using UnityEngine;

/// <summary>
/// A group of breakable props that can be shot as one target: it carries an environment target
/// marker and passes each hit on to the breakable part nearest the hit point.
/// </summary>
public class DestructibleGroup : MonoBehaviour
{
	private DestructiblePart[] parts;

	private void Start()
	{
		parts = GetComponentsInChildren<DestructiblePart>(true);
		TargetMarker marker = TargetMarker.AddTargetMarker(this);
		marker.targetType = TargetMarker.TargetType.Environment;
		marker.ownerObj = gameObject;
	}

	public void Hit(HitInfo hitInfo)
	{
		if (parts == null || parts.Length == 0)
		{
			return;
		}

		DestructiblePart nearest = null;
		float best = float.MaxValue;
		foreach (DestructiblePart part in parts)
		{
			if (part == null || !part.gameObject.activeInHierarchy)
			{
				continue;
			}

			float distance = (part.transform.position - hitInfo.hitPoint).sqrMagnitude;
			if (distance < best)
			{
				best = distance;
				nearest = part;
			}
		}

		if (nearest != null)
		{
			nearest.Hit(hitInfo);
		}
	}
}
