/*
 * Common base for weapons. It stores the owner type and attack slot, holds the bound
 * WeaponDatabase record, and derives firing stats from that record plus BuffManager modifiers
 * chosen by owner type. BindWeaponDB should run before the stat getters, since most of them read
 * the record without a null check. OnBindWeaponDB lets subclasses adjust the record at binding
 * time, and OnPause switches the component off while paused.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using ZALVATIA;
public class Weapon : LogicController, IPauseable {
	public enum OwnerType {
		Unknown	 	= 0,
		Enemy	 	= 1,
		PlayerHuman	= 2,
		PlayerAI	= 3,
		EnemyBoss	= 4,
		PlayerUI	= 5
	};

	public enum AttackSource {
		Unknown	 	= 0,
		Crew_Slot0	= 1,
		Crew_Slot1	= 2,
		Crew_Slot2	= 3,
		Enemy	 	= 4
	};

	public OwnerType ownerType = OwnerType.Unknown;
	public AttackSource attackSource = AttackSource.Unknown;
	public int ownerTypeMask = 0;
	public bool isSecondary = false;
	protected int abilityCardExternalID;

	private WeaponDatabase.WeaponInstance weaponDBInstance = null;
	private bool skillBoostActive = false;

	public float characterboost_clipCapacity = 0;
	public bool isCraftWeapon = true;

	public int StatIndex {
		get;
		set;
	}

	public DamageAttacker attackDamageHandler {
		get;
		set;
	}
	
	public void OnPause (bool doPause) {
		this.enabled = !doPause;
	}
	
	public WeaponDatabase.WeaponInstance WeaponDBInstance {
		get { return weaponDBInstance; }
	}
		
	public bool SkillBoostActive {
		get { return skillBoostActive; }
		set { skillBoostActive = value; }
	}
	
	protected override void Start() {
		base.Start();
	}
		
	protected override void Update() {
		base.Update();
	}

	public void RegisterWeapon(GameObject srcPrefab) {
		// Stores the index that WeaponStatManager returns for this weapon object.
		StatIndex = WeaponStatManager.RegisterWeapon (srcPrefab, this.gameObject);
	}
	
	public void BindWeaponDB(WeaponDatabase.WeaponInstance weaponInst) {
		weaponDBInstance = weaponInst;
		InitialiseWeaponSkillData();
		// The hook runs after the record is stored, so overrides can read and modify
		// weaponDBInstance.
		OnBindWeaponDB(weaponInst);
	}
	
	//Some weapons set the WeaponDB of the weapon and have modified data depending on upgrades.
	//in this step any modifications to weaponDBInstance can be made.
	public virtual void OnBindWeaponDB(WeaponDatabase.WeaponInstance weaponInst) {}

	public bool IsCraftWeapon() {
		return isCraftWeapon;
	}

	public void SetIsCraftWeapon(bool _isCraftWeapon, int _abilityCardID) {
		isCraftWeapon = _isCraftWeapon;
		abilityCardExternalID = _abilityCardID;
	}
	
	private void InitialiseWeaponSkillData() {
		
	}
	
	public float GetWarmUpTime() {
		if (weaponDBInstance != null) {
			return weaponDBInstance.warmupTime;
		}
		return 0;
	}
	
	public float GetBulletsPerSecond() {
		float bps = WeaponDBInstance.bulletsPerSecond;

		if (weaponDBInstance.projectilePattern != null && 
		    weaponDBInstance.projectilePattern != "") {
			// A named projectile pattern replaces the record's rate with the pattern's shots per
			// second.
			bps = MonoSingletonAuto<AIBrainManager>.Instance.GetProjectilePatternShotsPerSecond(weaponDBInstance.projectilePattern);
		}

		// Human players get SquadROF then HeroROF, plus HeroSecondaryROF on a secondary weapon. AI
		// squad members get SquadROF only, enemies and bosses get EnemyROF, and Unknown and
		// PlayerUI keep the unmodified rate.
		switch(ownerType) {
		case OwnerType.PlayerHuman:
			bps = MonoSingletonAuto<BuffManager>.Instance.ModifyStat (bps, "SquadROF");
			bps = MonoSingletonAuto<BuffManager>.Instance.ModifyStat (bps, "HeroROF");
			if (isSecondary) {
				bps = MonoSingletonAuto<BuffManager>.Instance.ModifyStat (bps, "HeroSecondaryROF");
			}
			break;
		case OwnerType.PlayerAI:	
			bps = MonoSingletonAuto<BuffManager>.Instance.ModifyStat (bps, "SquadROF");
			break;
		case OwnerType.Enemy:
		case OwnerType.EnemyBoss:
			bps = MonoSingletonAuto<BuffManager>.Instance.ModifyStat (bps, "EnemyROF");
			break;
		default:
			break;
		}

		return bps;
	}
	
	public float GetBulletSpeed() {
		return WeaponDBInstance.bulletSpeed;
	}
	
	public float GetSplashRadius() {
		return weaponDBInstance.splashRadius;
	}

	public float GetReloadTime() {
		// Human players draw from the player reload range, which replaces the general draw made
		// first.
		float reloadTime = Rand.RandomFloat (WeaponDBInstance.reloadTimeMin, WeaponDBInstance.reloadTimeMax);
		if(ownerType == OwnerType.PlayerHuman) {
			reloadTime = Rand.RandomFloat (WeaponDBInstance.reloadPlayerTimeMin, WeaponDBInstance.reloadPlayerTimeMax);
		}
		return reloadTime;
	}

	public virtual int GetClipCapacity(bool baseCapacity = false, bool flashCard = true) {
		float resolvedCapacity = 0f;
		if (attackDamageHandler != null) {
			// A nonzero resolved "clip" value from the damage handler takes priority; zero or no
			// handler falls back to the record's clipCapacity.
			resolvedCapacity = attackDamageHandler.GetResolvedDamage ("clip");
		}
		// All else fails
		if (resolvedCapacity == 0f) {
			resolvedCapacity = weaponDBInstance.clipCapacity;
		}

		if (ownerType == OwnerType.PlayerHuman) {
			resolvedCapacity = MonoSingletonAuto<BuffManager>.Instance.ModifyStat (resolvedCapacity, "ClipSize", flashCard);

			// Non-craft weapons discard the ClipSize result and apply AbilityClipSize to the
			// record's capacity instead.
			if (isCraftWeapon == false) {
				resolvedCapacity = weaponDBInstance.clipCapacity;
				resolvedCapacity = MonoSingletonAuto<BuffManager>.Instance.ModifyStat (resolvedCapacity, "AbilityClipSize", flashCard);
			}
		}		

		// The cast truncates, so 12.8 becomes 12.
		return (int)resolvedCapacity;
	}

	public float GetBulletLifetime() {
		// Caps the lifetime at the time needed to travel 200 units. A speed of 50 gives 4 seconds,
		// so a record lifetime of 6 returns 4. A speed of 0 gives infinity, so the record lifetime
		// wins.
		float rangeRelativelifetime = 200f / WeaponDBInstance.bulletSpeed;
		return Mathf.Min(rangeRelativelifetime , weaponDBInstance.bulletLifetime);
	}

	public bool GetProjectileKillOffScreen() {
		return weaponDBInstance.projectileKillOffScreen;
	}
}
