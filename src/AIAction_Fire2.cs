using UnityEngine;

/// <summary>
/// Enemy firing run from the brain's background: aims at the player's squad leader and fires every
/// ready weapon (bullet patterns included) in bursts of a clip, waiting a random delaymin to
/// delaymax seconds between bursts. Subclasses switch firing on and off with EnableFiring and can
/// aim the weapons themselves in AdjustAim. Projectiles are kept below projectileHeightClamp when
/// clampHeight is set.
/// </summary>
public class AIAction_Fire2 : AIAction
{
	public float delaymin = 0.5f;
	public float delaymax = 1.5f;

	/// <summary>
	/// Radius of the random offset added to each burst's target.
	/// </summary>
	public float accuracyOffset = 0.5f;

	protected bool firingEnabled = true;

	protected bool clampHeight = false;

	/// <summary>
	/// The very low default keeps the clamp out of reach until a real height is set.
	/// </summary>
	protected float projectileHeightClamp = -10000000.0f;

	protected Vector3 vTargetPosition = Vector3.zero;

	private Vector3 vAccuracyOffset = Vector3.zero;

	private float delayTimer;

	private bool addedWeaponCallbacks;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		delayTimer = Random.Range(delaymin, delaymax);
		firingEnabled = true;

		if (ownerBrain.ownerBuilding != null && ownerBrain.ownerBuilding.squadPositioner != null)
		{
			// One unit above the squad positioner, as for turrets.
			projectileHeightClamp = ownerBrain.ownerBuilding.squadPositioner.transform.position.y + 1.0f;
			clampHeight = true;
		}
	}

	protected override int EvaluateWeight()
	{
		if (ownerBrain.isDead())
		{
			return 0;
		}

		if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.Complete)
		{
			EnableFiring(false);
			return 0;
		}

		if (!addedWeaponCallbacks && ownerBrain.ownerChar.weaponProjectileList != null && ownerBrain.ownerChar.weaponProjectileList.Count > 0)
		{
			RegisterWeaponFireCallbacks();
			addedWeaponCallbacks = true;
		}

		return (int)ActionWeights.BACKGROUND;
	}

	/// <summary>
	/// Switching off stops every weapon at once; switching on restarts the burst delay.
	/// </summary>
	protected void EnableFiring(bool enable)
	{
		if (firingEnabled == enable)
		{
			return;
		}

		firingEnabled = enable;
		if (enable)
		{
			delayTimer = Random.Range(delaymin, delaymax);
			return;
		}

		if (ownerBrain.ownerChar == null || ownerBrain.ownerChar.weaponProjectileList == null)
		{
			return;
		}

		foreach (WeaponProjectile weapon in ownerBrain.ownerChar.weaponProjectileList)
		{
			if (weapon == null)
			{
				continue;
			}

			if (weapon.UsesBulletPatterns())
			{
				weapon.EnableBulletPatternFiring(false);
			}
			weapon.StopFire(false);
			weapon.EnemyFireReallyEnd();
		}
	}

	/// <summary>
	/// Aims at the squad leader's marker when there is one, otherwise at the player's position.
	/// </summary>
	private void UpdateTargetPosition()
	{
		TargetMarker marker = ownerBrain.squadAiming.enemyTarget;
		if (marker == null || (marker.gameObject != null && !marker.gameObject.activeInHierarchy))
		{
			marker = SquadAiming.GetBestTargetMarker(ownerBrain.transform.position, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), TargetMarker.TargetType.SquadLeader, TargetMarker.TargetType.SquadLeader, 0f);
			ownerBrain.squadAiming.enemyTarget = marker;
		}

		if (marker != null)
		{
			vTargetPosition = marker.vWorldPos;
		}
		else if (AIBrainManager.mainPlayer != null)
		{
			vTargetPosition = AIBrainManager.vPlayerPos_Target;
		}

		ownerBrain.vFireAtPos = vTargetPosition + vAccuracyOffset;
	}

	/// <summary>
	/// Turns the head and weapon towards the target.
	/// </summary>
	protected virtual void AdjustAim()
	{
		ownerBrain.AdjustAimToTargetPoint(ownerBrain.vFireAtPos, 1.0f, 0.4f);
	}

	public override void BrainAwakeUpdate()
	{
		UpdateTargetPosition();

		if (!firingEnabled || ownerBrain.ownerChar.weaponProjectileList == null)
		{
			return;
		}

		if (delayTimer > 0f)
		{
			delayTimer -= Time.deltaTime;
			return;
		}

		foreach (WeaponProjectile weapon in ownerBrain.ownerChar.weaponProjectileList)
		{
			if (weapon == null || weapon.IsReloading())
			{
				continue;
			}

			weapon.UpdateTargetPosition(ownerBrain.vFireAtPos);
			if (weapon.UsesBulletPatterns())
			{
				weapon.EnableBulletPatternFiring(true, ownerBrain.vFireAtPos);
			}
			else if (weapon.InReadyState() && !weapon.FireAutomatic(ownerBrain.vFireAtPos))
			{
				weapon.FireSingle(ownerBrain.vFireAtPos);
			}
		}
	}

	public override void BrainAwakeLateUpdate()
	{
		if (firingEnabled)
		{
			AdjustAim();
		}
	}

	protected virtual void RegisterWeaponFireCallbacks()
	{
		foreach (WeaponProjectile weapon in ownerBrain.ownerChar.weaponProjectileList)
		{
			if (weapon != null)
			{
				weapon.onFireEvent += WeaponFiredCallback;
				weapon.onCreateProjectile += ProjectileCreatedCallback;
			}
		}
	}

	/// <summary>
	/// An empty clip ends the burst: the weapon reloads and the next burst waits a new delay at a
	/// new random offset.
	/// </summary>
	private void WeaponFiredCallback(int shotsFired, WeaponProjectile firer)
	{
		if (firer.GetCurrentClipAmmo() > 0)
		{
			return;
		}

		if (firer.UsesBulletPatterns())
		{
			firer.EnableBulletPatternFiring(false);
		}
		firer.EnemyFireReallyEnd();
		firer.Reload(firer.GetReloadTime());
		delayTimer = Random.Range(delaymin, delaymax);
		vAccuracyOffset = Random.insideUnitSphere * accuracyOffset;
	}

	protected virtual void ProjectileCreatedCallback(Projectile projectile, WeaponProjectile firer)
	{
		if (projectile != null && clampHeight)
		{
			projectile.heightClamp = projectileHeightClamp;
			projectile.clampInterp = 0.15f;
		}
	}

	public override void OnRemove()
	{
		base.OnRemove();
		if (!addedWeaponCallbacks || ownerBrain.ownerChar == null)
		{
			return;
		}

		foreach (WeaponProjectile weapon in ownerBrain.ownerChar.weaponProjectileList)
		{
			if (weapon != null)
			{
				weapon.onFireEvent -= WeaponFiredCallback;
				weapon.onCreateProjectile -= ProjectileCreatedCallback;
			}
		}
	}

	public override string ActionName()
	{
		return "AIAction_Fire2";
	}

	public override string ActionTokenName()
	{
		return "fire2";
	}

	public override string ActionStatus()
	{
		return string.Format("{0} firing {1} delay {2:0.00}", base.ActionStatus(), firingEnabled, delayTimer);
	}
}
