/*
 * Spawns a friendly squad member. While no enemy exists, spawnTime counts down. When it expires,
 * the spawn waits for its reservation turn, asks EnemyManager to spawn, then runs the optional
 * callback and uses up one respawn. OnSpawn prepares the spawned controller and gives it the next
 * selected squad card, advancing SquadController.SquadSpawnCount, which is the counter the
 * reservation check reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerBaseSpawn : EnemyBaseSpawn
{
	public string archetype = string.Empty;
	public GridLocation initialGridLocation = new GridLocation(-1, -1);
	public RouteHandler.ReservationId initialReservationId;
	public bool isPlayerControlled;
	public List<ZALVATIA.TimelineController> cutsceneControllers = new List<ZALVATIA.TimelineController>();
	private Action<EnemyBaseController> enemySpawnCallback;

	protected override void CheckSpawningNewEnemy()
	{
		if (enemy == null)
		{
			spawnTime -= Time.deltaTime;
			if (spawnTime < 0f)
			{
				RouteHandler.ReservationId reservationId = initialReservationId;
				// A reserved spawn goes only when it is next in order: Priority2 waits until
				// SquadSpawnCount is 1, checking again after 0.01 s. None skips the wait.
				if (reservationId != RouteHandler.ReservationId.None && (int)reservationId != MonoSingletonAuto<SquadController>.Instance.SquadSpawnCount + 1)
				{
					spawnTime = 0.01f;
				}
				else if (!MonoSingletonAuto<EnemyManager>.Instance.SpawnEnemy(this, true))
				{
					// The manager refused the spawn, so retry after a short random delay.
					spawnTime = UnityEngine.Random.Range(0.1f, 0.15f);
				}
				else
				{
					if (enemySpawnCallback != null)
					{
						enemySpawnCallback(enemy.GetComponentInChildren<EnemyBaseController>(true));
					}
					if (respawnCount > 0f)
					{
						respawnCount -= 1f;
					}
				}
			}
		}
	}

	public void SetSpawnCallback(Action<EnemyBaseController> del)
	{
		enemySpawnCallback = del;
	}

	/// <summary>
	/// Arms one spawn a tenth of a second from now.
	/// </summary>
	public void SetPlayerSpawn()
	{
		spawnTime = 0.1f;
		respawnCount = 1f;
		hasSpawned = false;
	}

	public void OnSpawn(EnemyBaseController enemyController, IGameAssetInstance enemyInst)
	{
		enemyController.InitialiseRouteHandler();
		enemyController.aiBrain.isPlayerControlled = isPlayerControlled;
		enemyController.isFriendly = true;
		Health health = Helper.FindInChildren<Health>(enemyController.gameObject);
		if (health != null)
		{
			health.health = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(health.health, "SquadHP", false, enemyController.damageHandlerRef, null, false, null, EquippedBuff.SourceType.all);
		}
		if (enemyInst != null)
		{
			Animator animator = enemyInst.Animator();
			if (animator != null)
			{
				animator.applyRootMotion = false;
			}
		}
		List<MetaCard> selectedSquadCards = MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards;
		// The card index is the count before incrementing, so the first member takes card 0. Once
		// every card is used, the count stops advancing.
		if (selectedSquadCards != null && MonoSingletonAuto<SquadController>.Instance.SquadSpawnCount < selectedSquadCards.Count)
		{
			enemyController.OnSpawnSquadMember(selectedSquadCards[MonoSingletonAuto<SquadController>.Instance.SquadSpawnCount]);
			MonoSingletonAuto<SquadController>.Instance.SquadSpawnCount += 1;
		}
	}

	public override bool LowEditorLOD()
	{
		return false;
	}
}
