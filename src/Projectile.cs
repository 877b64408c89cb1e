using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// A fired bullet: flies straight along its facing at the weapon's bullet speed (optionally
/// accelerating and held to a height), hits the first target marker of the other side that it
/// passes, hands the hit to that target with the weapon's damage handler, and goes back to the
/// pool on a hit or when its lifetime ends.
/// </summary>
public class Projectile : MonoBehaviour, IPoolRecycleable
{
	/// <summary>
	/// Values at or below this leave the height free.
	/// </summary>
	public const float NoHeightClamp = -100000f;

	public float speed;
	public float accelerateTime;
	public float heightClamp = NoHeightClamp;
	public float clampInterp = 1f;
	public bool canBeShot;
	public bool externalMovementCalc;
	public float hitRadius = 0.5f;
	public string projectileDamageType = string.Empty;
	public GameObject hitEffectEnvironment;
	public GameObject hitEffectCharacter;

	public Weapon.OwnerType ownerType = Weapon.OwnerType.Unknown;
	public Weapon.AttackSource attackSource = Weapon.AttackSource.Unknown;
	public DamageAttacker attackDamageHandler;

	protected WeaponDatabase.AmmoType projectileType = WeaponDatabase.AmmoType.Normal;

	private WeaponDatabase.WeaponInstance weaponDBInstance;
	private int weaponStatIndex = -1;
	private float lifeTime;
	private float flightTime;
	private bool finished;

	public WeaponDatabase.WeaponInstance WeaponDBInstance
	{
		get { return weaponDBInstance; }
	}

	void IPoolRecycleable.PoolObject_Warmup()
	{
	}

	public void PoolObject_Start()
	{
		flightTime = 0f;
		finished = false;
	}

	public void PoolObject_OnDestroy()
	{
		MonoSingletonAuto<ProjectileManager>.Instance.RemoveProjectile(this);
		finished = true;
	}

	/// <summary>
	/// Takes over the firing weapon's owner, damage and bullet settings.
	/// </summary>
	public virtual void OnFire(WeaponProjectile firedWeapon)
	{
		flightTime = 0f;
		finished = false;

		if (firedWeapon != null)
		{
			ownerType = firedWeapon.ownerType;
			attackSource = firedWeapon.attackSource;
			attackDamageHandler = firedWeapon.attackDamageHandler;
			weaponDBInstance = firedWeapon.WeaponDBInstance;
			weaponStatIndex = firedWeapon.StatIndex;

			if (weaponDBInstance != null)
			{
				speed = firedWeapon.GetBulletSpeed();
				lifeTime = firedWeapon.GetBulletLifetime();
			}
		}

		projectileType = WeaponDatabase.AmmoType.Normal;
		if (!string.IsNullOrEmpty(projectileDamageType))
		{
			foreach (WeaponDatabase.AmmoType ammo in System.Enum.GetValues(typeof(WeaponDatabase.AmmoType)))
			{
				if (string.Equals(ammo.ToString(), projectileDamageType, System.StringComparison.OrdinalIgnoreCase))
				{
					projectileType = ammo;
				}
			}
		}

		// A projectile that can be shot carries a marker the other side's bullets aim for.
		if (canBeShot)
		{
			TargetMarker marker = TargetMarker.AddTargetMarker(gameObject);
			marker.targetType = TargetMarker.TargetType.Projectile;
			marker.ownerObj = gameObject;
		}

		MonoSingletonAuto<ProjectileManager>.Instance.AddProjectile(this);
	}

	/// <summary>
	/// A shot from the other side destroys a projectile that can be shot.
	/// </summary>
	public void Hit(HitInfo hitInfo)
	{
		if (canBeShot && !finished && hitInfo.attackingObject != this)
		{
			Finish(null);
		}
	}

	public void SetLifeTime(float time)
	{
		lifeTime = time;
	}

	protected virtual void Update()
	{
		if (finished)
		{
			return;
		}

		flightTime += Time.deltaTime;
		if (flightTime >= lifeTime)
		{
			Finish(null);
			return;
		}

		if (externalMovementCalc)
		{
			return;
		}

		// Speed ramps up from zero over accelerateTime when one is set.
		float currentSpeed = speed;
		if (accelerateTime > 0f && flightTime < accelerateTime)
		{
			currentSpeed *= flightTime / accelerateTime;
		}

		Vector3 start = transform.position;
		Vector3 end = start + transform.forward * currentSpeed * Time.deltaTime;
		if (heightClamp > NoHeightClamp)
		{
			end.y = Mathf.Lerp(end.y, heightClamp, Mathf.Clamp01(clampInterp));
		}

		TargetMarker hit = FindHit(start, end);
		transform.position = end;

		if (hit != null)
		{
			Finish(hit);
		}
	}

	/// <summary>
	/// Markers of the other side (the squad for enemy shots, enemies and the environment for the
	/// player's) whose position lies within the hit radius of this frame's path.
	/// </summary>
	private TargetMarker FindHit(Vector3 start, Vector3 end)
	{
		TargetMarker.TargetType targets = IsEnemyOwned()
			? (TargetMarker.TargetType.Squad | TargetMarker.TargetType.SquadLeader)
			: (TargetMarker.TargetType.EnemyTroop | TargetMarker.TargetType.EnemyTurret | TargetMarker.TargetType.Environment | TargetMarker.TargetType.Projectile);

		TargetMarker best = null;
		float bestDistance = float.MaxValue;
		foreach (TargetMarker marker in MonoSingletonAuto<TargetMarkerManager>.Instance.markerList)
		{
			if (marker == null || ((int)marker.targetType & (int)targets) == 0 || marker.gameObject == gameObject)
			{
				continue;
			}

			float radius = marker.hasBoundsRadius ? marker.boundsRadius : hitRadius;
			Vector3 closest = ClosestPointOnSegment(start, end, marker.vWorldPos);
			if ((closest - marker.vWorldPos).sqrMagnitude <= radius * radius)
			{
				float along = (closest - start).sqrMagnitude;
				if (along < bestDistance)
				{
					bestDistance = along;
					best = marker;
				}
			}
		}
		return best;
	}

	private static Vector3 ClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
	{
		Vector3 ab = b - a;
		float lengthSq = ab.sqrMagnitude;
		if (lengthSq <= 0f)
		{
			return a;
		}
		float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
		return a + ab * t;
	}

	private bool IsEnemyOwned()
	{
		return ownerType == Weapon.OwnerType.Enemy || ownerType == Weapon.OwnerType.EnemyBoss;
	}

	/// <summary>
	/// Hands the hit to the target (as a "Hit" message), spawns the impact and any splash volume,
	/// then returns the projectile to the pool.
	/// </summary>
	private void Finish(TargetMarker target)
	{
		finished = true;

		if (target != null)
		{
			GameObject victim = target.ownerObj != null ? target.ownerObj : target.gameObject;

			HitInfo hitInfo = new HitInfo();
			hitInfo.attackDamageHandler = attackDamageHandler;
			hitInfo.attackingObject = this;
			hitInfo.attackSource = attackSource;
			hitInfo.hitPoint = transform.position;
			hitInfo.ownerWeaponID = weaponDBInstance != null ? weaponDBInstance.friendlyID : string.Empty;
			victim.SendMessage("Hit", hitInfo, SendMessageOptions.DontRequireReceiver);

			// Only weapons registered with the stat manager have a stat entry.
			if (weaponStatIndex >= 0 && System.Array.Exists(WeaponStatManager.GetRawWeaponStats(ownerType), stat => stat.statIndex == weaponStatIndex))
			{
				WeaponStatManager.RegisterShotHit(weaponStatIndex, hitInfo);
			}

			SpawnEffect(victim.GetComponent<CharController>() != null ? hitEffectCharacter : hitEffectEnvironment);
		}

		if (weaponDBInstance != null && weaponDBInstance.splashRadius > 0f)
		{
			SpawnSplash();
		}

		SceneManager.ObjectPools.Destroy(gameObject);
	}

	private void SpawnEffect(GameObject prefab)
	{
		if (prefab == null)
		{
			prefab = hitEffectEnvironment;
		}
		if (prefab != null)
		{
			SceneManager.ObjectPools.Instantiate(prefab, transform.position, transform.rotation, SceneManager.GetPartition(PartitionID.VFX), false);
		}
	}

	private void SpawnSplash()
	{
		GameObject volumePrefab = MonoSingleton<GameResourceHolder>.Instance.GetVolumeDamagePrefab("VolumeDamage");
		if (volumePrefab == null)
		{
			return;
		}

		GameObject volumeObject = SceneManager.ObjectPools.Instantiate(volumePrefab, transform.position, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX), false);
		VolumeDamage volume = volumeObject != null ? volumeObject.GetComponent<VolumeDamage>() : null;
		if (volume != null)
		{
			volume.Initialise(attackDamageHandler, weaponDBInstance.splashRadius, weaponDBInstance.splashLifetime, attackSource, weaponDBInstance.friendlyID);
		}
	}

	/// <summary>
	/// The effect prefabs this projectile spawns, so their materials can be warmed up.
	/// </summary>
	public void EnumerateWarmUpVFX(List<GameObject> objs)
	{
		if (hitEffectEnvironment != null)
		{
			objs.Add(hitEffectEnvironment);
		}
		if (hitEffectCharacter != null)
		{
			objs.Add(hitEffectCharacter);
		}
	}

	/// <summary>
	/// The pooled objects this projectile spawns, so their pools can be warmed up with it.
	/// </summary>
	public void GetEmbeddedPoolObjects(List<PoolObject> poolObjects)
	{
		foreach (GameObject prefab in new GameObject[] { hitEffectEnvironment, hitEffectCharacter })
		{
			if (prefab != null)
			{
				PoolObject pool = prefab.GetComponent<PoolObject>();
				if (pool != null)
				{
					poolObjects.Add(pool);
				}
			}
		}
	}
}
