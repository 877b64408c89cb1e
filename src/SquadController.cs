/*
 * Manages the player's squad of up to four members. CreateSquad activates one spawner per card in
 * the mission's "squad" deck, and RefreshSquadControllers collects their spawned controllers. The
 * active index chooses which member the player drives and which becomes AIBrainManager.mainPlayer.
 * The per-slot alive flags in squadAlive are what IsSquadDead and member switching read by
 * default, and a Health component on this object holds the pooled squad health. The expected order
 * is CreateSquad, then RefreshSquadControllers once members have spawned, with DestroySquad
 * deactivating the spawners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVATIA;

public class SquadController : MonoSingletonAuto<SquadController>
{
	private const int maxSquadMembers = 4;

	/// <summary>
	/// A set of per-slot lists. CreateSquad always refills squadAlive to four entries, while the
	/// spawner and controller lists hold only the members actually found.
	/// </summary>
	private List<PlayerBaseSpawn> squadSpawners = new List<PlayerBaseSpawn>(maxSquadMembers);
    private List<EnemyBaseController> squadControllers = new List<EnemyBaseController>(maxSquadMembers);
	private List<bool> squadAlive = new List<bool>(maxSquadMembers);
	private int activeSquadIndex = 0;
	private int getSquadFrameCount = 0;

	private int squadSpawnCount = 0;
	public int SquadSpawnCount { get => squadSpawnCount; set => squadSpawnCount = value; }

	private bool slowMoAllowed = true;

	public Health healthComponent;

	/// <summary>
	/// Blend settings that SquadAiming.Initialise reads for each member's aiming fader.
	/// </summary>
	public EasingFunctions.EaseType crouchToStandBlendType = EasingFunctions.EaseType.ExpoEaseInOut;
	public float crouchToStandBlendTime = 0.3f;

	public List<PlayerBaseSpawn> SquadSpawners => squadSpawners;

	public void CreateSquad()
	{
		squadAlive.Clear();
		for (int i = 0; i < maxSquadMembers; i++)
		{
			squadAlive.Add(false);
		}

		// Card i of the squad deck maps to the spawner whose initialReservationId is i + 1. A card
		// with no such spawner leaves its slot dead and adds nothing, so later spawners shift down
		// in squadSpawners.
		EnemyDeck deck = MissionManager.ActiveMissionInstance.MissionDecks.GetEnemyDeck("squad");
		var totalSquadMembers = deck.AllCards().Select(x => x.name).ToList();

		int nextSquadInitialReservationId = 1;
		squadSpawners.Clear();
		for (int i = 0; i < totalSquadMembers.Count; i++)
		{
			PlayerBaseSpawn playerSpawn = null;
			foreach (PlayerBaseSpawn ps in LevelComponents.Instance.PlayerSpawners())
			{
				if ((int)ps.initialReservationId == nextSquadInitialReservationId)
				{
					playerSpawn = ps;
					break;
				}
			}

			if (playerSpawn != null)
			{
				playerSpawn.SetPlayerSpawn();
				playerSpawn.gameObject.SetActive(true);

				squadSpawners.Add(playerSpawn);

				squadAlive[i] = true;
			}

			++nextSquadInitialReservationId;
		}

		activeSquadIndex = 0;

		squadSpawnCount = 0;

		// Pooled squad health starts at zero, with a maximum of zero.
		GetHealthComponent().SetHealth(0);
		GetHealthComponent().MaxHealth = 0;
	}

	public void SetSlowMoAllowed(bool _slowMoAllowed)
	{
		slowMoAllowed = _slowMoAllowed;
	}

	public bool GetSlowMoAllowed()
	{
		return slowMoAllowed;
	}

	/// <summary>
	/// Enemies are flagged first, then each spawner loses its enemy references and is deactivated.
	/// squadControllers is not cleared here, so RefreshSquadControllers(true) is needed to rebuild
	/// it.
	/// </summary>
	public void DestroySquad()
	{
		KillAllEnemies();

		if (squadSpawners != null)
		{
			foreach (PlayerBaseSpawn playerSpawner in squadSpawners)
			{
				if (playerSpawner != null)
				{
					playerSpawner.enemy = null;
					playerSpawner.enemyController = null;
					playerSpawner.gameObject.SetActive(false);
				}
			}

			squadSpawners.Clear();
		}
	}

	public bool IsSquadCreated()
	{
		// The squad counts as created when CreateSquad matched at least one spawner.
		return squadSpawners.Count > 0;
	}

	public List<EnemyBaseController> GetSquad()
	{
		return squadControllers;
	}

	public EnemyBaseController GetActiveSquadMember()
	{
		if (!IsSquadCreated())
		{
			return null;
		}
		if (squadControllers == null || squadControllers.Count <= activeSquadIndex)
		{
			return null;
		}

		return squadControllers[activeSquadIndex];
	}

	public void EnableSquadMember(int i, bool bEnable = true)
	{
		if (squadSpawners != null && squadSpawners.Count > i)
		{
			PlayerBaseSpawn squadMember = squadSpawners[i];
			if (squadMember != null)
			{
				EnemyBaseController squadMemberController = squadMember.enemyController;
				if (squadMemberController != null)
				{
					squadMemberController.gameObject.SetActive(bEnable);
				}
			}
		}
    }

	/// <summary>
	/// Activates only member i and deactivates every other spawned member.
	/// </summary>
	public void EnableSingleSquadMember(int i)
    {
		for (int m = 0; m < squadSpawners.Count; ++m)
        {
			PlayerBaseSpawn squadMember = squadSpawners[m];
			if (squadMember != null)
            {
				EnemyBaseController squadMemberController = squadMember.enemyController;
				if (squadMemberController != null)
                {
					squadMemberController.gameObject.SetActive(m == i);
                }
            }
        }
    }

	public EnemyBaseController GetSquadController(int i)
	{
		if (i < squadControllers.Count)
		{
			return squadControllers[i];
		}

		return null;
	}

	/// <summary>
	/// The list is rebuilt only when it is empty or when forceCleanUp clears it, which also resets
	/// the active index to 0. Members without a controller or aiBrain are skipped. A member is
	/// player controlled when its reservation id minus one equals the active index, so reservation
	/// 1 is controlled at index 0.
	/// </summary>
	public void RefreshSquadControllers(bool forceCleanUp = false)
	{
		if (forceCleanUp)
		{
			squadControllers.Clear();
			activeSquadIndex = 0;
		}

		if (squadControllers == null || squadControllers.Count <= 0)
		{
			for (int i = 0; i < squadSpawners.Count; i++)
			{
				PlayerBaseSpawn squadMember = squadSpawners[i];
				if (squadMember == null)
				{
					continue;
				}

				EnemyBaseController squadMemberController = squadMember.enemyController;
				if (squadMemberController == null)
				{
					continue;
				}

				if (squadMemberController.aiBrain == null)
				{
					continue;
				}

				squadControllers.Add(squadMemberController);

				int squadMemberIndex = (int)squadMember.initialReservationId - 1;
				if (squadMemberIndex == activeSquadIndex)
				{
					squadMemberController.aiBrain.isPlayerControlled = true;
				}
				else
				{
					squadMemberController.aiBrain.isPlayerControlled = false;
				}
			}
		}

		// mainPlayer follows the position in the controller list, not the reservation id.
		if (squadControllers != null && activeSquadIndex < squadControllers.Count)
		{
			AIBrainManager.mainPlayer = squadControllers[activeSquadIndex].gameObject;
		}

		return;
	}

	// WARNING!
	// In Action slowmo scenes, disabled squad members do not always update their state machines in time and assume control
	// over the main player. Use GetWholeSquad() instead when this happens.
	public List<EnemyBaseController> GetWholeSquad()
	{
		List<EnemyBaseController> wholeSquadControllers = new List<EnemyBaseController>();

		for (int i = 0; i < squadSpawners.Count; i++)
		{
			PlayerBaseSpawn squadMember = squadSpawners[i];
			if (squadMember == null)
			{
				continue;
			}

			EnemyBaseController squadMemberController = squadMember.enemyController;
			if (squadMemberController == null)
			{
				continue;
			}

			wholeSquadControllers.Add(squadMemberController);
		}

		return wholeSquadControllers;
	}

	/// <summary>
	/// Lazily caches a Health component for this object through Helper.GetOrAddComponent.
	/// </summary>
	public Health GetHealthComponent()
	{
		if (healthComponent == null)
		{
			healthComponent = Helper.GetOrAddComponent<Health>(gameObject);
		}

		return healthComponent;
	}

	/// <summary>
	/// Every non-active member is marked dead and set to zero health directly. The active member
	/// instead takes a 99999 explosion hit with noXP, so it goes through the normal hit handling.
	/// Indexes into squadAlive use the controller list position.
	/// </summary>
	public void KillSquad()
	{
		List<EnemyBaseController> controllers = GetSquad();
		EnemyBaseController activeController = null;
		for (int i = 0; i < controllers.Count; ++i)
		{
			EnemyBaseController c = controllers[i];

			if (i != activeSquadIndex)
			{
				squadAlive[i] = false;
				if (c && c.healthComponent)
				{
					c.healthComponent.SetHealth(0);
				}
			}
			else
			{
				activeController = c;
			}
		}

		if (activeController)
		{
			HitInfo hi = new HitInfo();
			hi.SetDamage(99999);
			hi.noXP = true;
			hi.damageType = HitInfo.DamageType.Explosion;
			activeController.Hit(hi);
		}
	}

	/// <summary>
	/// Returns false before a squad exists. With healthCheck, any controller that is active and not
	/// dead keeps the squad alive; without it, only the four alive flags are checked.
	/// </summary>
	public bool IsSquadDead(bool healthCheck = false)
	{
		if (!IsSquadCreated())
		{
			return false;
		}

		if (healthCheck)
		{
			List<EnemyBaseController> controllers = GetSquad();

			for (int i = 0; i < controllers.Count; i++)
			{
				EnemyBaseController c = controllers[i];
				if (c)
				{
					if (c.IsActive() && !c.IsDead())
					{
						return false;
					}
				}
			}
		}
		else
		{
			for (int i = 0; i < maxSquadMembers; i++)
			{
				if (squadAlive[i])
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Finds the controller whose card IID matches and reports that slot's alive flag. An unmatched
	/// id counts as not alive.
	/// </summary>
	public bool IsSquadAlive(string metaID)
	{
		for (int i = 0; i < squadControllers.Count; i++)
		{
			if (squadControllers[i].MetaCard().IID == (MetaID)metaID)
			{
				return isSquadIndexAlive(i);
			}
		}

		return false;
	}

	public bool IsSquadActive(string metaID)
	{
		if (squadControllers != null && squadControllers.Count > activeSquadIndex && squadControllers[activeSquadIndex] != null)
		{
			return squadControllers[activeSquadIndex].MetaCard().IID == (MetaID)metaID;
		}

		return false;
	}

	public bool isSquadIndexAlive(int index)
	{
		if (index < squadAlive.Count())
		{
			return squadAlive[index];
		}

		return false;
	}

	public void SetSquadIndexAlive(int index, bool alive)
	{
		if (index < squadAlive.Count())
		{
			squadAlive[index] = alive;
		}
	}

	/// <summary>
	/// Switching needs a different index whose alive flag is set. The new member is activated and
	/// made mainPlayer, but other members are not deactivated here.
	/// </summary>
	public bool ChangeActiveSquadMember(int newIndex)
	{
		if (activeSquadIndex == newIndex)
		{
			return false;
		}

		if (newIndex < squadAlive.Count() && squadAlive[newIndex])
		{
			activeSquadIndex = newIndex;

			// enable the new active squad member
			EnableSquadMember (activeSquadIndex);

			AIBrainManager.mainPlayer = squadControllers[activeSquadIndex].gameObject;

			HUD_UI2D.UpdateInUse();

			return true;
		}

		return false;
	}

	public bool IsSquadIndexActive(int index)
	{
		return activeSquadIndex == index;
	}

	public int SquadIndexActive()
	{
		return activeSquadIndex;
	}

	/// <summary>
	/// Searches forward from the active slot with wrap-around, skipping the current slot, and
	/// switches to the first alive one. With index 2 of 4 it checks 3, then 0, then 1.
	/// </summary>
	public bool GetNextActiveSquadMember()
	{
		for (int i = 1; i < squadAlive.Count(); i++)
		{
			int newIndex = (activeSquadIndex + i) % squadAlive.Count();

			if (squadAlive[newIndex])
			{
				ChangeActiveSquadMember(newIndex);
				HUD_UI2D.ForceFullSpeed();

				return true;
			}
		}

		return false;
	}

	public float GetSquadHealthPercent()
	{
		if (GetHealthComponent() != null)
		{
			// Returns a ratio from 0 to 1, which SquadSkillManager multiplies by 100.
			return (healthComponent.health / healthComponent.MaxHealth);
		}

		return 0.0f;
	}

	/// <summary>
	/// incPercent is a percentage of MaxHealth, and the result is clamped to 0..MaxHealth. With
	/// MaxHealth 200, 25 adds 50 and -25 removes 50.
	/// </summary>
	public void ModifyHealthPercent(float incPercent)
	{
		if (GetHealthComponent() != null)
		{
			healthComponent.health += ((healthComponent.MaxHealth * incPercent) / 100.0f);
			healthComponent.health = Mathf.Clamp(healthComponent.health, 0, healthComponent.MaxHealth);
		}
	}

	public void KillAllEnemies()
	{
		if (!SceneManager.ValidInstance()) { return; }

		GameObject enemyPartitionObj = ZALVATIA.SceneManager.GetPartition(PartitionID.Enemy);
		if (enemyPartitionObj == null) { return; }

		// Enemies are only flagged here, not destroyed.
		foreach (Transform t in enemyPartitionObj.transform)
		{
			EnemyBaseController enemyController = t.GetComponent<EnemyBaseController>();
			if (enemyController)
			{
				enemyController.SetFlaggedForRemoval();
			}
		}

		// disable any action scenes in scene
		ActionScene[] allActionScenes = Resources.FindObjectsOfTypeAll(typeof(ActionScene)) as ActionScene[];
		// FindObjectsOfTypeAll also returns inactive and asset objects. Only scenes that are
		// active in the hierarchy, have no hide flags and are marked disableOnCompletion are
		// switched off.
		foreach (ActionScene actionScene in allActionScenes)
		{
			if (actionScene.gameObject.activeInHierarchy)
			{
				if (actionScene.gameObject.hideFlags == HideFlags.None)
				{
					if (actionScene.disableOnCompletion)
					{
						actionScene.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
