/*
 * Keeps a set of enabled spawners, fed through static entry points that do nothing unless a valid
 * manager instance exists. While the map editor is loaded, each enabled spawner also has its raw
 * asset path registered with GameAssetManager. Spawners reporting a low editor LOD are disarmed
 * and marked as editor spawn points.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPointManager : MonoSingletonAuto<SpawnPointManager>
{
	private HashSet<CharBaseSpawn> allSpawners;

	public SpawnPointManager()
	{
		allSpawners = new HashSet<CharBaseSpawn>();
	}

	public static void OnSpawnPointEnable(CharBaseSpawn sp)
	{
		// The static wrappers let spawners report during enable and disable without depending on a
		// manager existing.
		if (MonoSingletonAuto<SpawnPointManager>.ValidInstance())
		{
			MonoSingletonAuto<SpawnPointManager>.Instance.OnSpawnPointEnableI(sp);
		}
	}

	public static void OnSpawnPointDisable(CharBaseSpawn sp)
	{
		if (MonoSingletonAuto<SpawnPointManager>.ValidInstance())
		{
			MonoSingletonAuto<SpawnPointManager>.Instance.OnSpawnPointDisableI(sp);
		}
	}

	private void OnSpawnPointEnableI(CharBaseSpawn sp)
	{
		allSpawners.Add(sp);
		if (MonoSingletonAuto<MapEditorManager>.Instance.MapEditorLoaded())
		{
			if (sp.LowEditorLOD())
			{
				sp.isArmed = false;
				sp.editorSpawnPoint = true;
			}
			string rawAssetPath = sp.RawAssetPath();
			// A null path skips asset registration but leaves the spawner in the set.
			if (rawAssetPath != null)
			{
				MonoSingletonAuto<GameAssetManager>.Instance.AddMapEditorAsset(rawAssetPath, null);
			}
		}
	}

	private void OnSpawnPointDisableI(CharBaseSpawn sp)
	{
		allSpawners.Remove(sp);
	}
}
