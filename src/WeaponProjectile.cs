using UnityEngine;
using ZALVATIA;

/// <summary>
/// A gun: keeps its clip, reload and rate of fire from the bound weapon data, fires projectiles
/// from its tip locator (single shots, several at once, automatic fire after a warm-up, or a
/// bullet pattern), and tells listeners before and after each shot and when it creates a
/// projectile or a thrown weapon.
/// </summary>
public class WeaponProjectile : Weapon
{
	/// <summary>
	/// Names as written in the weapon data's fireMode.
	/// </summary>
	public enum FireMode
	{
		Undefined = -1,
		Single = 0,
		Automatic,
		Burst,
	}

	public delegate void OnFireHandler(int numberShotsFired, WeaponProjectile firer);
	public delegate void OnPreFireHandler(WeaponProjectile firer);
	public delegate void OnCreateProjectile(Projectile projectile, WeaponProjectile firer);
	public delegate void OnCreateThrown(WeaponThrown thrown, WeaponProjectile firer);

	public event OnFireHandler onFireEvent;
	public event OnPreFireHandler onPreFireEvent;
	public event OnCreateProjectile onCreateProjectile;
	public event OnCreateThrown onCreateThrown;

	public Transform weaponTipLocator;
	public Transform rightHandLocator;
	public Transform leftHandLocator;
	public Transform leftHandLocator_Female;
	public MuzzleFlashController muzzleFlashController;

	public int weaponIndex;
	/// <summary>
	/// Overrides the weapon data's projectile when set.
	/// </summary>
	public string weaponProjectileID = string.Empty;
	/// <summary>
	/// One-shot request to show the ammo objects (read and cleared by WeaponVisibilityOnAmmo).
	/// </summary>
	public bool ammoVisible;
	public bool forceDisabled;

	/// <summary>
	/// Warm-up needed before automatic fire starts, and how far it has got.
	/// </summary>
	public float fireReadyTime;
	public float currentFireReadyTime;

	/// <summary>
	/// Set by the owner's burst control between bursts; HoldFire holds for a time.
	/// </summary>
	public bool fireHeld;
	private float holdFireTimer;

	private int clipAmmo;
	private bool reloading;
	private float reloadTimer;
	private float fireTimeOut;
	private int automaticRequestFrame = -10;
	private Vector3? targetPosition;
	private int shotNumber;
	private BulletPattern bulletPattern;

	public override void OnBindWeaponDB(WeaponDatabase.WeaponInstance weaponInst)
	{
		fireReadyTime = weaponInst != null ? weaponInst.warmupTime : 0f;
		currentFireReadyTime = 0f;
		reloading = false;
		fireTimeOut = 0f;
		clipAmmo = weaponInst != null ? GetClipCapacity(false, false) : 0;
	}

	public string ProjectileID()
	{
		if (!string.IsNullOrEmpty(weaponProjectileID))
		{
			return weaponProjectileID;
		}
		return WeaponDBInstance != null ? WeaponDBInstance.projectileID : string.Empty;
	}

	public FireMode GetFireMode()
	{
		return WeaponDBInstance != null ? WeaponDBInstance.GetFireMode() : FireMode.Single;
	}

	protected override void Update()
	{
		base.Update();

		if (reloading)
		{
			reloadTimer -= Time.deltaTime;
			if (reloadTimer <= 0f)
			{
				FinishReload();
			}
		}

		if (fireTimeOut > 0f)
		{
			fireTimeOut = Mathf.Max(0f, fireTimeOut - Time.deltaTime);
		}

		if (holdFireTimer > 0f)
		{
			holdFireTimer = Mathf.Max(0f, holdFireTimer - Time.deltaTime);
		}

		// Automatic fire lasts while FireAutomatic keeps being called (this frame or the last).
		if (Time.frameCount - automaticRequestFrame <= 1)
		{
			currentFireReadyTime = Mathf.Min(currentFireReadyTime + Time.deltaTime, Mathf.Max(fireReadyTime, 0f));
			if (currentFireReadyTime >= fireReadyTime && InReadyState())
			{
				FireShots(1);
			}
		}
		else if (automaticRequestFrame >= 0)
		{
			currentFireReadyTime = 0f;
		}
	}

	public bool CanFire()
	{
		return !forceDisabled && !fireHeld && holdFireTimer <= 0f && !reloading && clipAmmo > 0 && WeaponDBInstance != null && gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Keeps the weapon from firing for the given time (the longer of this and any hold running).
	/// </summary>
	public void HoldFire(float seconds)
	{
		holdFireTimer = Mathf.Max(holdFireTimer, seconds);
	}

	public bool InReadyState()
	{
		return CanFire() && fireTimeOut <= 0f;
	}

	/// <summary>
	/// Seconds until the rate of fire allows the next shot.
	/// </summary>
	public float GetFireTimeOutTime()
	{
		return fireTimeOut;
	}

	public bool IsReloading()
	{
		return reloading;
	}

	public void UpdateTargetPosition(Vector3 target)
	{
		targetPosition = target;
	}

	/// <summary>
	/// Holds the trigger of an automatic weapon; false for a weapon that does not fire
	/// automatically, so the caller fires single shots instead.
	/// </summary>
	public bool FireAutomatic(Vector3? target)
	{
		if (GetFireMode() != FireMode.Automatic)
		{
			return false;
		}

		if (target.HasValue)
		{
			targetPosition = target;
		}
		automaticRequestFrame = Time.frameCount;
		return true;
	}

	public bool FireSingle(Vector3? target)
	{
		if (target.HasValue)
		{
			targetPosition = target;
		}
		return FireShots(1) > 0;
	}

	/// <summary>
	/// Fires up to the given number of shots at once, limited by the clip.
	/// </summary>
	public void FireMultiple(Vector3? target, int shots)
	{
		if (target.HasValue)
		{
			targetPosition = target;
		}
		FireShots(shots);
	}

	/// <summary>
	/// Releases the trigger; stopping immediately also stops a running bullet pattern.
	/// </summary>
	public void StopFire(bool immediate)
	{
		automaticRequestFrame = -10;
		currentFireReadyTime = 0f;
		if (immediate && bulletPattern != null)
		{
			bulletPattern.EnableFiring(false);
		}
	}

	/// <summary>
	/// Ends a burst of enemy fire completely: trigger, warm-up and muzzle flash.
	/// </summary>
	public void EnemyFireReallyEnd()
	{
		StopFire(false);
		if (muzzleFlashController != null)
		{
			muzzleFlashController.ForceOff();
		}
	}

	private int FireShots(int shots)
	{
		int fired = 0;
		for (int i = 0; i < shots && CanFire(); i++)
		{
			if (onPreFireEvent != null)
			{
				onPreFireEvent(this);
			}

			int blasts = Mathf.Max(1, WeaponDBInstance.blastCount);
			for (int blast = 0; blast < blasts; blast++)
			{
				Transform tip = weaponTipLocator != null ? weaponTipLocator : transform;
				CreateProjectile(tip.position, ShotRotation(tip), blast, -1);
			}

			if (attackDamageHandler != null)
			{
				attackDamageHandler.UpdateConditions(shotNumber);
			}
			shotNumber++;

			clipAmmo--;
			fired++;
		}

		if (fired > 0)
		{
			float bps = GetBulletsPerSecond();
			fireTimeOut = bps > 0f ? 1f / bps : 0f;

			if (muzzleFlashController != null)
			{
				muzzleFlashController.Flash(fireTimeOut);
			}
			WeaponStatManager.RegisterShotFired(StatIndex, fired);
			DoFireEvent(fired);
		}
		return fired;
	}

	/// <summary>
	/// Aims from the tip at the target when there is one, turned by a random spread of up to the
	/// weapon's spread in degrees.
	/// </summary>
	private Quaternion ShotRotation(Transform tip)
	{
		Quaternion rotation = tip.rotation;
		if (targetPosition.HasValue)
		{
			Vector3 direction = targetPosition.Value - tip.position;
			if (direction.sqrMagnitude > 0.0001f)
			{
				rotation = Quaternion.LookRotation(direction);
			}
		}

		float spread = WeaponDBInstance != null ? WeaponDBInstance.spread : 0f;
		if (spread > 0f)
		{
			rotation = rotation * Quaternion.Euler(Random.Range(-spread, spread), Random.Range(-spread, spread), 0f);
		}
		return rotation;
	}

	/// <summary>
	/// Spawns this weapon's projectile at the given place; layer, when not -1, is given to the new
	/// object. Listeners hear of the projectile or thrown weapon it carries.
	/// </summary>
	public GameObject CreateProjectile(Vector3 position, Quaternion rotation, int blastIndex, int layer)
	{
		GameObject prefab = MonoSingletonAuto<ProjectileManager>.Instance.GetProjectilePrefabByID(ProjectileID());
		if (prefab == null)
		{
			return null;
		}

		GameObject projectileObject = SceneManager.ObjectPools.Instantiate(prefab, position, rotation, SceneManager.GetPartition(PartitionID.VFX), false);
		if (projectileObject == null)
		{
			return null;
		}

		if (layer >= 0)
		{
			Helper.SetLayer(projectileObject, layer, true);
		}

		WeaponThrown thrown = projectileObject.GetComponent<WeaponThrown>();
		if (thrown != null)
		{
			thrown.ownerWeapon = this;
			thrown.ownerType = ownerType;
			thrown.attackSource = attackSource;
			thrown.attackDamageHandler = attackDamageHandler;
			thrown.blastIndex = blastIndex;
			thrown.BindWeaponDB(WeaponDBInstance);
			if (targetPosition.HasValue)
			{
				thrown.SetThrownTargetPos(targetPosition.Value);
			}
			if (onCreateThrown != null)
			{
				onCreateThrown(thrown, this);
			}
		}

		Projectile projectile = projectileObject.GetComponent<Projectile>();
		if (projectile != null)
		{
			projectile.OnFire(this);
			if (onCreateProjectile != null)
			{
				onCreateProjectile(projectile, this);
			}
		}

		return projectileObject;
	}

	public void DoFireEvent(int shotsFired)
	{
		if (onFireEvent != null)
		{
			onFireEvent(shotsFired, this);
		}
	}

	public int GetCurrentClipAmmo()
	{
		return clipAmmo;
	}

	public void SetCurrentClipAmmo(int ammo)
	{
		clipAmmo = ammo;
	}

	/// <summary>
	/// Adds rounds, up to the clip capacity.
	/// </summary>
	public void IncrementClipAmmo(int amount)
	{
		clipAmmo = Mathf.Min(clipAmmo + amount, GetClipCapacity(false, false));
	}

	/// <summary>
	/// Starts a reload that refills the clip after the given time; 0 refills at once.
	/// </summary>
	public void Reload(float time)
	{
		automaticRequestFrame = -10;
		currentFireReadyTime = 0f;
		if (time <= 0f)
		{
			FinishReload();
			return;
		}
		reloading = true;
		reloadTimer = time;
	}

	public void ForceFullReload()
	{
		FinishReload();
	}

	private void FinishReload()
	{
		reloading = false;
		reloadTimer = 0f;
		clipAmmo = GetClipCapacity(false, false);
		ammoVisible = true;
	}

	/// <summary>
	/// Lets go of the weapon: it leaves its owner, falls if it has a body, and is removed after
	/// the given time.
	/// </summary>
	public void DropWeapon(float deleteTime)
	{
		StopFire(true);
		forceDisabled = true;
		SceneManager.AddToPartition(transform, PartitionID.Enemy);

		Rigidbody body = GetComponent<Rigidbody>();
		if (body != null)
		{
			body.isKinematic = false;
			body.useGravity = true;
		}

		DestroyDelayed destroyer = Helper.GetOrAddComponent<DestroyDelayed>(gameObject);
		destroyer.delay = deleteTime;
	}

	#region Bullet patterns
	public bool UsesBulletPatterns()
	{
		return (WeaponDBInstance != null && !string.IsNullOrEmpty(WeaponDBInstance.projectilePattern))
			|| (bulletPattern != null && !string.IsNullOrEmpty(bulletPattern.patternString));
	}

	private BulletPattern GetBulletPattern()
	{
		if (bulletPattern == null)
		{
			bulletPattern = Helper.GetOrAddComponent<BulletPattern>(gameObject);
			bulletPattern.weapon = this;
		}
		return bulletPattern;
	}

	public void InitialiseBulletPatternFromWeaponDB()
	{
		if (WeaponDBInstance != null && !string.IsNullOrEmpty(WeaponDBInstance.projectilePattern))
		{
			SetBulletPattern(WeaponDBInstance.projectilePattern);
		}
	}

	public void SetBulletPattern(string pattern)
	{
		GetBulletPattern().SetAttackPattern(pattern);
	}

	/// <summary>
	/// Starts or stops the pattern; fireAt, when given, is where every bullet is aimed.
	/// </summary>
	public void EnableBulletPatternFiring(bool enable, Vector3? fireAt = null)
	{
		BulletPattern pattern = GetBulletPattern();
		pattern.vFireAt = fireAt;
		pattern.EnableFiring(enable);
	}
	#endregion

	/// <summary>
	/// Puts the muzzle flash of the current projectile on the weapon tip, replacing the old one.
	/// </summary>
	public void UpdateMuzzleFlashObject()
	{
		GameObject prefab = MonoSingletonAuto<ProjectileManager>.Instance.GetMuzzleFlashPrefabByID(ProjectileID());
		if (prefab == null)
		{
			return;
		}

		if (muzzleFlashController != null)
		{
			Destroy(muzzleFlashController.gameObject);
		}

		Transform parent = weaponTipLocator != null ? weaponTipLocator : transform;
		GameObject flash = Instantiate(prefab, parent.position, parent.rotation);
		flash.transform.parent = parent;
		muzzleFlashController = flash.GetComponent<MuzzleFlashController>();
		if (muzzleFlashController != null)
		{
			muzzleFlashController.SetOwnerTypeIsEnemy(ownerType == OwnerType.Enemy || ownerType == OwnerType.EnemyBoss);
		}
	}
}
