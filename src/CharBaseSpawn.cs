using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every spawner of characters: where the character goes (the points it walks to after
/// spawning), when it may spawn and how often it may come back. It registers itself with the
/// SpawnPointManager while enabled and, while armed, checks each frame whether to spawn.
/// </summary>
public class CharBaseSpawn : MonoBehaviour
{
	/// <summary>Points the spawned character moves to, in order.</summary>
	public List<Transform> positionPoints = new List<Transform>();
	/// <summary>Countdown to the next spawn attempt.</summary>
	public float spawnTime = 0f;
	/// <summary>How many more times a character may be spawned here after the first.</summary>
	public float respawnCount = 0f;
	/// <summary>Wait after the character is gone before it spawns again.</summary>
	public float respawnTime = 0f;
	public bool hasSpawned = false;
	public bool isArmed = true;
	/// <summary>Set for spawners shown in the map editor only.</summary>
	public bool editorSpawnPoint = false;

	protected virtual void OnEnable()
	{
		SpawnPointManager.OnSpawnPointEnable(this);
	}

	protected virtual void OnDisable()
	{
		SpawnPointManager.OnSpawnPointDisable(this);
	}

	protected virtual void Update()
	{
		if (isArmed)
		{
			CheckSpawningNewEnemy();
		}
	}

	protected virtual void CheckSpawningNewEnemy()
	{
	}

	/// <summary>
	/// Spawners whose characters are only a low-detail stand-in in the map editor.
	/// </summary>
	public virtual bool LowEditorLOD()
	{
		return true;
	}

	/// <summary>
	/// The asset of the character this spawner makes, for the map editor to load; null when it
	/// is not known in advance.
	/// </summary>
	public virtual string RawAssetPath()
	{
		return null;
	}
}
