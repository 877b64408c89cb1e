using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the PvP entry markers (the places where opponents' troops appear): a troop asks
/// for a free marker of its usage (ranged, melee ...) and gets one of the available ones at
/// random, weighted by the markers' weights; it is marked used until released.
/// </summary>
public sealed class PVPEnemyTriggerMarkerManager : MonoSingletonAuto<PVPEnemyTriggerMarkerManager>
{
	private List<PVPEnemyTriggerMarker> markers = new List<PVPEnemyTriggerMarker>();

	public void AddMarker(PVPEnemyTriggerMarker marker)
	{
		if (marker != null && !markers.Contains(marker))
		{
			markers.Add(marker);
		}
	}

	public void RemoveMarker(PVPEnemyTriggerMarker marker)
	{
		markers.Remove(marker);
	}

	/// <summary>
	/// A free marker for the usage, or any free marker when none of that usage is free; null when
	/// all are taken.
	/// </summary>
	public PVPEnemyTriggerMarker FindMeAMarker(PVPEnemyTriggerMarker.Usage usage)
	{
		List<PVPEnemyTriggerMarker> candidates = markers.FindAll(m => m != null && m.status == PVPEnemyTriggerMarker.MarkerStatus.Available && m.usage == usage);
		if (candidates.Count == 0)
		{
			candidates = markers.FindAll(m => m != null && m.status == PVPEnemyTriggerMarker.MarkerStatus.Available);
		}
		if (candidates.Count == 0)
		{
			return null;
		}

		float total = 0f;
		foreach (PVPEnemyTriggerMarker m in candidates)
		{
			total += Mathf.Max(m.weight, 0f);
		}

		PVPEnemyTriggerMarker chosen = candidates[candidates.Count - 1];
		if (total > 0f)
		{
			float pick = Random.Range(0f, total);
			foreach (PVPEnemyTriggerMarker m in candidates)
			{
				pick -= Mathf.Max(m.weight, 0f);
				if (pick <= 0f)
				{
					chosen = m;
					break;
				}
			}
		}
		else
		{
			chosen = candidates[Random.Range(0, candidates.Count)];
		}

		chosen.status = PVPEnemyTriggerMarker.MarkerStatus.Used;
		return chosen;
	}

	public void ReleaseMyMarker(PVPEnemyTriggerMarker marker)
	{
		if (marker != null && marker.status == PVPEnemyTriggerMarker.MarkerStatus.Used)
		{
			marker.status = PVPEnemyTriggerMarker.MarkerStatus.Available;
		}
	}
}
