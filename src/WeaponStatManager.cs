/*
 * Collects combat statistics at two levels: one WeaponStat per registered weapon and one running
 * total per owner type. RegisterWeapon hands back a list index that callers pass to the shot and
 * hit recorders, which add to both the weapon entry and its owner total; explosion hits carry no
 * index and touch only the owner totals. Kills are also appended to a log. ResetWeaponStats must
 * run first to create the owner totals, because RegisterShotHit and the Global_ getters index that
 * dictionary directly. GetCivilianKills and the Global_ getters read owner totals, while the other
 * Get queries sum weapon entries, so results can differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class WeaponStatManager : MonoSingletonAuto<WeaponStatManager>
{
	/// <summary>
	/// An entry serves either a single weapon, named from its WeaponDBInstance by the first
	/// constructor, or an owner-type total, whose names the second constructor leaves empty.
	/// </summary>
	public sealed class WeaponStat
	{
		public int shotsFired;

		public int shotsHit;

		public int projectilesFired;

		public int totalKills;

		public int civilianKills;

		public int enemyKills;

		public int enemyShieldKills;

		public int vehicleKills;

		public int swatVehicleKills;

		public int destructibleKills;

		/// <summary>
		/// Position in weaponStats, set on registration and held by callers as their handle.
		/// </summary>
		public int statIndex;

		public string weaponName = string.Empty;

		public string weaponID = string.Empty;

		public Weapon.OwnerType weaponOwner;

		public int damageCash;

		public WeaponStat(Weapon comp)
		{
			this.weaponName = comp.WeaponDBInstance.friendlyID;
			this.weaponOwner = comp.ownerType;
			this.weaponID = comp.WeaponDBInstance.friendlyID;
		}

		public WeaponStat(Weapon.OwnerType ownerType)
		{
			this.weaponOwner = ownerType;
		}
	}

	public struct Kill
	{
		public int cardID;

		public float timeStamp;

		public string weaponID;

		public int killType;
	}

	/// <summary>
	/// Indexed by statIndex; entries are only appended, so an index holds until ResetWeaponStats
	/// clears the list.
	/// </summary>
	private List<WeaponStatManager.WeaponStat> weaponStats = new List<WeaponStatManager.WeaponStat>();

	/// <summary>
	/// Key is the weapon object's name, "_" and its owner type, e.g. "Rifle_PlayerAI"; weapons
	/// sharing both share one entry.
	/// </summary>
	private Dictionary<string, WeaponStatManager.WeaponStat> weaponStatMap = new Dictionary<string, WeaponStatManager.WeaponStat>();

	/// <summary>
	/// Empty until ResetWeaponStats fills it with one entry per OwnerType value.
	/// </summary>
	private Dictionary<Weapon.OwnerType, WeaponStatManager.WeaponStat> globalOwnerStats = new Dictionary<Weapon.OwnerType, WeaponStatManager.WeaponStat>();

	private List<WeaponStatManager.Kill> allKills = new List<WeaponStatManager.Kill>();

	private void Start()
	{
	}

	/// <summary>
	/// Clearing discards every entry, so statIndex values handed out earlier no longer point at
	/// their weapons and need re-registering.
	/// </summary>
	public void ResetWeaponStats()
	{
		this.weaponStats.Clear();
		this.weaponStatMap.Clear();
		this.globalOwnerStats.Clear();
		foreach (Weapon.OwnerType ownerType in Enum.GetValues(typeof(Weapon.OwnerType)))
		{
			this.globalOwnerStats[ownerType] = new WeaponStatManager.WeaponStat(ownerType);
		}
	}

	public static int RegisterWeapon(GameObject srcPrefab, GameObject weaponObject)
	{
		Weapon weapon = weaponObject.GetComponent<Weapon>();
		string key = weaponObject.name + "_" + weapon.ownerType.ToString();
		WeaponStatManager.WeaponStat weaponStat;
		// Looking up first makes registration idempotent: another object with the same name and
		// owner gets the existing index.
		if (!MonoSingletonAuto<WeaponStatManager>.Instance.weaponStatMap.TryGetValue(key, out weaponStat))
		{
			weaponStat = new WeaponStatManager.WeaponStat(weapon);
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.Add(weaponStat);
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStatMap[key] = weaponStat;
			// IndexOf right after Add gives Count - 1, e.g. 3 when three entries existed before.
			weaponStat.statIndex = MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.IndexOf(weaponStat);
		}
		return weaponStat.statIndex;
	}

	public static void RegisterProjectilesFired(int statIndex, int projectileCount)
	{
		// Only the upper bound is checked, so a stale index at or beyond Count after a reset is
		// ignored.
		if (statIndex < MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.Count)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].projectilesFired += projectileCount;
			// Reset adds every owner type at once, so a non-empty map always holds the key read
			// below.
			if (MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats.Count > 0)
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].projectilesFired += projectileCount;
			}
		}
	}

	public static void RegisterShotFired(int statIndex, int shotCount = 1)
	{
		if (statIndex < MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.Count)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].shotsFired++;
			if (MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats.Count > 0)
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].shotsFired += shotCount;
			}
		}
	}

	public static void RegisterExplosionHit(HitInfo hitInfo)
	{
		Weapon.OwnerType owner = Weapon.OwnerType.Unknown;
		// Crew slot 0 maps to the human player and slots 1 and 2 to AI players; any other source
		// stays Unknown.
		switch (hitInfo.attackSource)
		{
		case Weapon.AttackSource.Crew_Slot0:
			owner = Weapon.OwnerType.PlayerHuman;
			break;
		case Weapon.AttackSource.Crew_Slot1:
			owner = Weapon.OwnerType.PlayerAI;
			break;
		case Weapon.AttackSource.Crew_Slot2:
			owner = Weapon.OwnerType.PlayerAI;
			break;
		}
		// Unlike RegisterShotHit, this path tolerates an owner map not yet filled by
		// ResetWeaponStats; the kill is still logged either way.
		bool hasOwnerStats = MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats.ContainsKey(owner);
		if (hitInfo.hitKill)
		{
			if (hasOwnerStats)
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].totalKills++;
			}
			// A kill flagged Civilian counts only as civilian; any other kill counts as an enemy
			// kill, and a shield kill adds to enemyShieldKills as well.
			if ((hitInfo.hitBonus & HitBonus.Civilian) != HitBonus.None)
			{
				if (hasOwnerStats)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].civilianKills++;
				}
			}
			else
			{
				if (hasOwnerStats)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].enemyKills++;
				}
				if (hitInfo.hitKillShield && hasOwnerStats)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].enemyShieldKills++;
				}
				if (owner == Weapon.OwnerType.PlayerHuman)
				{
					MonoSingletonAuto<MissionManager>.Instance.OnPlayerHitEnemy();
				}
			}
			WeaponStatManager.RegisterKill(hitInfo);
		}
		if (hitInfo.hitDestructibleDestroyed && hasOwnerStats)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].damageCash += hitInfo.damageCash;
		}
	}

	public static void RegisterShotHit(int statIndex, HitInfo hitInfo)
	{
		// Without a collider the layer stays Default, so the hit still counts toward kills and
		// cash but not toward shotsHit.
		Layers hitLayer = Layers.Default;
		if (hitInfo.receivingCollider)
		{
			hitLayer = (Layers)hitInfo.receivingCollider.gameObject.layer;
		}
		// Only hits on the player or enemy layers count toward accuracy.
		if (hitLayer == Layers.User_Player || hitLayer == Layers.User_Enemy)
		{
			// No range check here: statIndex must come from RegisterWeapon since the last reset
			// and the owner totals must exist, or the indexers throw.
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].shotsHit++;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].shotsHit++;
		}
		if (hitInfo.hitKill)
		{
			Weapon.OwnerType weaponOwner = MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner;
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].totalKills++;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].totalKills++;
			if ((hitInfo.hitBonus & HitBonus.Civilian) != HitBonus.None)
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].civilianKills++;
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].civilianKills++;
			}
			else
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].enemyKills++;
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].enemyKills++;
				if (weaponOwner == Weapon.OwnerType.PlayerHuman)
				{
					MonoSingletonAuto<MissionManager>.Instance.OnPlayerHitEnemy();
				}
				if (hitInfo.hitKillShield)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].enemyShieldKills++;
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].enemyShieldKills++;
				}
			}
			WeaponStatManager.RegisterKill(hitInfo);
		}
		if (hitInfo.hitDestructibleDestroyed)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].damageCash += hitInfo.damageCash;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].damageCash += hitInfo.damageCash;
		}
	}

	/// <summary>
	/// weaponID stays empty unless the attacker is a Projectile with a weapon database entry; the
	/// timestamp is the elapsed mission time.
	/// </summary>
	private static void RegisterKill(HitInfo hitInfo)
	{
		Projectile projectile = hitInfo.attackingObject as Projectile;
		int cardID = 0;
		string weaponID = string.Empty;
		float timeStamp = ZALVATIA.Math.Truncate(MissionManager.MissionTimeElapsed(), 2);
		if (projectile != null && projectile.WeaponDBInstance != null)
		{
			weaponID = projectile.WeaponDBInstance.friendlyID;
		}
		MonoSingletonAuto<WeaponStatManager>.Instance.allKills.Add(new WeaponStatManager.Kill
		{
			cardID = cardID,
			timeStamp = timeStamp,
			weaponID = weaponID
		});
	}

	private WeaponStatManager.WeaponStat[] GetWeaponStatsByOwner(Weapon.OwnerType owner)
	{
		return this.weaponStats.Where((WeaponStatManager.WeaponStat stat) => stat.weaponOwner == owner).Select((WeaponStatManager.WeaponStat stat) => stat).ToArray<WeaponStatManager.WeaponStat>();
	}

	/// <summary>
	/// Divides hits by projectiles, not shots, summed over this owner's weapons: 3 hits from 8
	/// projectiles gives 37.5; with no projectiles it returns 0 instead of dividing by zero.
	/// </summary>
	public static float GetShotHitPercentage(Weapon.OwnerType owner)
	{
		float projectilesFired = 0f;
		float shotsHit = 0f;
		foreach (WeaponStatManager.WeaponStat weaponStat in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (weaponStat.weaponOwner == owner)
			{
				projectilesFired += weaponStat.projectilesFired;
				shotsHit += weaponStat.shotsHit;
			}
		}
		float result = (projectilesFired != 0f) ? ZALVATIA.Math.Round(shotsHit / projectilesFired * 100f, 2) : 0f;
		return result;
	}

	/// <summary>
	/// Sums only per-weapon entries, so kills recorded by RegisterExplosionHit are not counted
	/// here.
	/// </summary>
	public static int GetTotalKills(Weapon.OwnerType owner)
	{
		int totalKills = 0;
		foreach (WeaponStatManager.WeaponStat weaponStat in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (weaponStat.weaponOwner == owner)
			{
				totalKills += weaponStat.totalKills;
			}
		}
		return totalKills;
	}

	public static int GetEnemyKills(Weapon.OwnerType owner)
	{
		int enemyKills = 0;
		foreach (WeaponStatManager.WeaponStat weaponStat in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (weaponStat.weaponOwner == owner)
			{
				enemyKills += weaponStat.enemyKills;
			}
		}
		return enemyKills;
	}

	/// <summary>
	/// Unlike its neighbours this reads the owner total, which includes explosion kills, and
	/// returns 0 if ResetWeaponStats has not run.
	/// </summary>
	public static int GetCivilianKills(Weapon.OwnerType owner)
	{
		int result = 0;
		if (MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats.ContainsKey(owner))
		{
			result = MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].civilianKills;
		}
		return result;
	}

	public static int GetShotsFired(Weapon.OwnerType owner)
	{
		int shotsFired = 0;
		foreach (WeaponStatManager.WeaponStat weaponStat in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (weaponStat.weaponOwner == owner)
			{
				shotsFired += weaponStat.shotsFired;
			}
		}
		return shotsFired;
	}

	/// <summary>
	/// The array is new, but its WeaponStat objects are the live entries, so changing them changes
	/// the stored stats.
	/// </summary>
	public static WeaponStatManager.WeaponStat[] GetRawWeaponStats(Weapon.OwnerType owner)
	{
		IEnumerable<WeaponStatManager.WeaponStat> allStats = from stat in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats
		select stat;
		return allStats.Where((WeaponStatManager.WeaponStat stat) => stat.weaponOwner == owner).ToArray<WeaponStatManager.WeaponStat>();
	}

	/// <summary>
	/// Kill is a struct, so the returned list holds copies and can be changed without touching the
	/// log.
	/// </summary>
	public static List<WeaponStatManager.Kill> CopyKillList()
	{
		List<WeaponStatManager.Kill> list = new List<WeaponStatManager.Kill>();
		foreach (WeaponStatManager.Kill kill in MonoSingletonAuto<WeaponStatManager>.Instance.allKills)
		{
			list.Add(kill);
		}
		return list;
	}

	/// <summary>
	/// Each Global_ accessor throws KeyNotFoundException when ResetWeaponStats has not filled the
	/// owner map.
	/// </summary>
	public static int Global_GetProjectilesFired(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].projectilesFired;
	}

	public static int Global_GetShotsFired(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].shotsFired;
	}

	public static int Global_GetShotsHit(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].shotsHit;
	}

	public static int Global_GetDamageCash(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].damageCash;
	}

	/// <summary>
	/// Overwrites rather than adds, replacing whatever the hit recorders accumulated for that
	/// owner.
	/// </summary>
	public static void Global_SetDamageCash(Weapon.OwnerType owner, int val)
	{
		MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].damageCash = val;
	}

	public static int Global_GetSWATVehicleKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].swatVehicleKills;
	}

	public static int Global_GetVehicleKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].vehicleKills;
	}

	public static int Global_GetEnemyShieldKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].enemyShieldKills;
	}

	public static int Global_GetEnemyKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].enemyKills;
	}

	public static int Global_GetCivilianKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].civilianKills;
	}
}
