using UnityEngine;

/// <summary>
/// Spawns the AI-driven parts of a building (turrets, mine layers, boss weapons): an enemy spawn
/// that also knows its place among the building's brain spawns (spawnIndex, in hierarchy order),
/// which its brain uses to pick a slot or an activation level.
/// </summary>
public class EnemyBrainSpawn : EnemyBaseSpawn
{
	public int spawnIndex = 0;

	private void Start()
	{
		// Counted within the building the spawn belongs to (or its parent when there is none).
		Transform root = transform.parent != null ? transform.parent : transform;
		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			if (t.GetComponent<BuildingController>() != null)
			{
				root = t;
				break;
			}
		}

		EnemyBrainSpawn[] spawns = root.GetComponentsInChildren<EnemyBrainSpawn>(true);
		spawnIndex = System.Array.IndexOf(spawns, this);
	}
}
