using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On a building: a group of spawn locators shared by the building's proxy spawners. Once the
/// building has bound its decks, each proxy is attached and draws the place of its next enemy
/// from the group's active locators (at random, not the same one twice in a row when there is
/// a choice).
/// </summary>
public class SpawnGroupController : MonoBehaviour
{
	private List<SpawnLocator> locators = new List<SpawnLocator>();
	private SpawnLocator lastLocator;

	public void AttachToBuilding(BuildingController building)
	{
		locators.Clear();
		locators.AddRange(GetComponentsInChildren<SpawnLocator>(true));

		foreach (EnemyProxySpawn proxy in GetComponentsInChildren<EnemyProxySpawn>(true))
		{
			proxy.buildingOwner = building;
			proxy.AttachSpawnGroup(this);
		}
	}

	/// <summary>
	/// The locator for the next enemy; null when the group has no active locator.
	/// </summary>
	public SpawnLocator NextLocator()
	{
		List<SpawnLocator> active = locators.FindAll(l => l != null && l.gameObject.activeSelf && !string.IsNullOrEmpty(l.enemyDeck));
		if (active.Count == 0)
		{
			return null;
		}

		if (active.Count > 1 && lastLocator != null)
		{
			active.Remove(lastLocator);
		}

		lastLocator = active[Random.Range(0, active.Count)];
		return lastLocator;
	}
}
