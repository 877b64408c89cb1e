using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// The controller of every spawned character, enemy or squad member: set up from its enemy card
/// (health, damage receiver, aggression), it fires its weapons in bursts when its fire action asks
/// for "deterministic" fire, knows its target and its route (squad), signals the action scene it
/// belongs to when it dies, and removes itself and its weapons.
/// </summary>
public class EnemyBaseController : CharController
{
	private const float minBurstPause = 0.25f;
	private const float maxBurstPause = 2f;

	/// <summary>0..1: how readily the enemy fires (short pauses between bursts).</summary>
	public float aggression = 0.5f;
	/// <summary>Shots per burst chosen by the AI; 0 uses the clip.</summary>
	public int burstCountAI = 0;
	/// <summary>Shots left in the current burst.</summary>
	public int shotsToFire = 0;
	public bool isFriendly = false;
	/// <summary>Receiver keys of this character ("X_ON" words).</summary>
	public string damageReceiveString = string.Empty;

	[System.NonSerialized]
	public RouteHandler routeHandler;

	private MetaCard squadCard;
	private bool deterministicFire;
	private int burstShots;
	private float burstPauseTimer;
	private bool actionSceneSignalled;

	/// <summary>
	/// What this character shoots at: for the squad, the owner of its current target marker; for
	/// an enemy, the squad member in play.
	/// </summary>
	public GameObject EnemyTarget
	{
		get
		{
			if (isFriendly)
			{
				if (aiBrain != null && aiBrain.squadAiming != null && aiBrain.squadAiming.enemyTarget != null)
				{
					TargetMarker marker = aiBrain.squadAiming.enemyTarget;
					return marker.ownerObj != null ? marker.ownerObj : marker.gameObject;
				}
				return null;
			}

			EnemyBaseController member = MonoSingletonAuto<SquadController>.Instance.GetActiveSquadMember();
			return member != null ? member.gameObject : null;
		}
	}

	/// <summary>
	/// Sets the character up from its card: hit points, damage receiver (element of its first
	/// weapon, keys from the card), aggression and the spawn it came from.
	/// </summary>
	public void InitialiseFromCard(EnemyCard card, EnemyBaseSpawn spawn)
	{
		SetSpawnNode(spawn);
		actionSceneSignalled = false;

		healthComponent = GetComponent<Health>();
		if (healthComponent != null)
		{
			healthComponent.SetFullHealth(card.hitPoints, card.hitPoints);
		}

		DamageHandlerBase.DamageElement element = DamageHandlerBase.DamageElement.Undefined;
		WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(card.GetPrimaryWeaponID());
		if (weaponItem != null)
		{
			element = weaponItem.GetDamageElement();
		}

		damageReceiveString = card.damageReceiveString ?? string.Empty;
		DamageReceiver receiver = new DamageReceiver();
		receiver.ParseReceiver(element, damageReceiveString);
		damageHandlerRef = receiver;

		aggression = Mathf.Clamp01(card.aggression / 100f);
		CharMask = CharMask | (int)CType.Enemy;
	}

	protected override void Update()
	{
		base.Update();
		UpdateDeterministicFire();
	}

	public override bool IsDead()
	{
		return healthComponent != null && healthComponent.IsDead();
	}

	public override bool IsActive()
	{
		return gameObject.activeInHierarchy && !IsFlaggedForRemoval();
	}

	public override void OnDeath(HitInfo hitInfo)
	{
		base.OnDeath(hitInfo);
		StopFireDeterminisitic(true);
	}

	#region Squad member
	/// <summary>
	/// The squad card this member was spawned for.
	/// </summary>
	public void OnSpawnSquadMember(MetaCard card)
	{
		squadCard = card;
		isFriendly = true;
		CharMask = (CharMask & ~(int)CType.Enemy) | (int)CType.SideKick;
	}

	public MetaCard MetaCard()
	{
		return squadCard;
	}

	public SquadCardDefinition SquadCardDefinition()
	{
		if (squadCard == null)
		{
			return null;
		}
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
	}

	/// <summary>
	/// Puts the member on the route from its player spawn.
	/// </summary>
	public void InitialiseRouteHandler()
	{
		routeHandler = new RouteHandler();
		PlayerBaseSpawn playerSpawn = spawnNode as PlayerBaseSpawn;
		if (playerSpawn != null)
		{
			routeHandler.Initialise(playerSpawn, gameObject);
		}
		else
		{
			routeHandler.Initialise(new GridLocation(-1, -1), gameObject);
		}
	}
	#endregion

	#region Weapons
	/// <summary>
	/// Fills every clip to the given share (0..1) at once.
	/// </summary>
	public void PartialReloadWeaponsForcedInstant(float fraction)
	{
		foreach (WeaponProjectile wp in weaponProjectileList)
		{
			if (wp != null && wp.WeaponDBInstance != null)
			{
				wp.SetCurrentClipAmmo(Mathf.Max(1, Mathf.CeilToInt(wp.GetClipCapacity(false, false) * Mathf.Clamp01(fraction))));
			}
		}
	}

	public void ReloadWeapons(float time)
	{
		foreach (WeaponProjectile wp in weaponProjectileList)
		{
			if (wp != null && wp.WeaponDBInstance != null)
			{
				wp.Reload(time);
			}
		}
	}

	/// <summary>
	/// Keeps the weapon in that slot from firing for the given time.
	/// </summary>
	public void SetForcedFireDelay(int weaponIndex, float delay)
	{
		WeaponProjectile wp = GetWeaponProjectile(weaponIndex);
		if (wp != null)
		{
			wp.HoldFire(delay);
		}
	}

	/// <summary>
	/// Fires in bursts from now on: after the initial delay a burst of the given number of shots
	/// (-1: the AI's burst count, or a clip), then a pause that is shorter the more aggressive
	/// the character is, and so on.
	/// </summary>
	public void StartFireDeterminisitic(float initialDelay, int shots)
	{
		deterministicFire = true;
		burstShots = shots;
		shotsToFire = 0;
		burstPauseTimer = Mathf.Max(0f, initialDelay);

		foreach (WeaponProjectile wp in weaponProjectileList)
		{
			if (wp != null)
			{
				wp.onFireEvent -= OnWeaponFired;
				wp.onFireEvent += OnWeaponFired;
				wp.fireHeld = true;
			}
		}
	}

	public void StopFireDeterminisitic(bool stopWeapons)
	{
		deterministicFire = false;
		shotsToFire = 0;
		if (weaponProjectileList == null)
		{
			return;
		}

		foreach (WeaponProjectile wp in weaponProjectileList)
		{
			if (wp != null)
			{
				wp.onFireEvent -= OnWeaponFired;
				wp.fireHeld = true;
				if (stopWeapons)
				{
					wp.StopFire(true);
				}
			}
		}
	}

	private int BurstSize()
	{
		if (burstShots > 0)
		{
			return burstShots;
		}
		if (burstCountAI > 0)
		{
			return burstCountAI;
		}
		WeaponProjectile wp = GetWeaponProjectile();
		return (wp != null && wp.WeaponDBInstance != null) ? Mathf.Max(1, wp.GetClipCapacity(false, false)) : 1;
	}

	private void UpdateDeterministicFire()
	{
		if (!deterministicFire || shotsToFire > 0)
		{
			return;
		}

		burstPauseTimer -= Time.deltaTime;
		if (burstPauseTimer > 0f)
		{
			return;
		}

		shotsToFire = BurstSize();
		foreach (WeaponProjectile wp in weaponProjectileList)
		{
			if (wp != null)
			{
				wp.fireHeld = false;
			}
		}
	}

	private void OnWeaponFired(int shots, WeaponProjectile firer)
	{
		if (!deterministicFire)
		{
			return;
		}

		shotsToFire -= shots;
		if (shotsToFire <= 0)
		{
			shotsToFire = 0;
			burstPauseTimer = Mathf.Lerp(maxBurstPause, minBurstPause, aggression);
			foreach (WeaponProjectile wp in weaponProjectileList)
			{
				if (wp != null)
				{
					wp.fireHeld = true;
					wp.StopFire(false);
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// Shows or hides the character's renderers.
	/// </summary>
	public void SetRender(bool state)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = state;
		}
	}

	/// <summary>
	/// Tells the action scene the character's spawn belongs to that it has died (once): a
	/// counting scene counts the kill, any other element completes.
	/// </summary>
	public void SignalActionSceneOnDeath()
	{
		if (actionSceneSignalled || spawnNode == null)
		{
			return;
		}
		actionSceneSignalled = true;

		for (Transform t = spawnNode.transform; t != null; t = t.parent)
		{
			ActionSceneCounter counter = t.GetComponent<ActionSceneCounter>();
			if (counter != null)
			{
				counter.OnEnemyKilled();
				return;
			}
		}

		ActionElement.OnElementComplete(spawnNode.gameObject);
	}

	/// <summary>
	/// Removes the character and its weapons and props, and frees its spawn.
	/// </summary>
	public void DestroyEnemyAndWeapons()
	{
		StopFireDeterminisitic(true);
		DestroyWeapon();
		DestroyProps();

		EnemyBaseSpawn spawn = spawnNode as EnemyBaseSpawn;
		if (spawn != null && spawn.enemyController == this)
		{
			spawn.OnSpawnedEnemyDestroyed();
		}

		MonoSingletonAuto<EnemyManager>.Instance.RemoveEnemy(this);
		SceneManager.ObjectPools.Destroy(gameObject);
	}
}
