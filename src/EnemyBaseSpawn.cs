using UnityEngine;

/// <summary>
/// Spawns enemies from an enemy deck of the mission (enemyDeck): when its enemy is gone and its
/// countdown has run out, EnemyManager makes the next enemy of the deck here, as often as
/// respawnCount allows. The spawn's building, pose and ragdoll rules pass to the enemy.
/// </summary>
public class EnemyBaseSpawn : CharBaseSpawn
{
	public enum CrouchState
	{
		CanCrouch = 0,
		AlwaysCrouch,
	}

	public enum RagdollMode
	{
		CanRagdoll = 0,
		NoRagdoll,
	}

	/// <summary>
	/// Entrance animations, passed to the animator by value.
	/// </summary>
	public enum spawnType
	{
		Idle = 0,
		StCornerL_A,
		StCornerR_A,
		CornerStep_L_B,
		CornerStep_R_B,
		StStepOutL,
		StStepOutR,
		Ambush_A,
		Ambush_B,
	}

	public string enemyDeck = string.Empty;
	public CrouchState crouchState = CrouchState.CanCrouch;
	public RagdollMode ragdollMode = RagdollMode.CanRagdoll;
	/// <summary>AI script used instead of the card's when aiActionOverride is set.</summary>
	public string aiActions = string.Empty;
	public bool aiActionOverride = false;
	public BuildingController buildingOwner;

	[System.NonSerialized]
	public GameObject enemy;
	[System.NonSerialized]
	public EnemyBaseController enemyController;

	protected override void CheckSpawningNewEnemy()
	{
		if (enemy != null || (hasSpawned && respawnCount <= 0f))
		{
			return;
		}

		spawnTime -= Time.deltaTime;
		if (spawnTime > 0f)
		{
			return;
		}

		if (!MonoSingletonAuto<EnemyManager>.Instance.CanSpawn(this) || !MonoSingletonAuto<EnemyManager>.Instance.SpawnEnemy(this, false))
		{
			// Try again shortly, at slightly different times for different spawners.
			spawnTime = Random.Range(0.1f, 0.25f);
			return;
		}

		if (hasSpawned)
		{
			respawnCount -= 1f;
		}
		hasSpawned = true;
	}

	/// <summary>
	/// The enemy of this spawn has died or been removed: the spawn is free again after its
	/// respawn time.
	/// </summary>
	public void OnSpawnedEnemyDestroyed()
	{
		enemy = null;
		enemyController = null;
		spawnTime = respawnTime;
	}
}
