/*
 * Drives an enemy's ranged attack. It picks a target marker and decides whether firing should win,
 * based on path progress, shot count, elapsed time and animator state. It also aims with spread
 * that grows with distance and manages clip reloads. InitialiseAction registers the ALM_Fire logic
 * mode before LateInit rolls the crouch and aggression settings. Weapon fire events feed
 * WeaponFiredCallback_Brain, which counts shots, re-rolls the aim error and starts a reload delay
 * when the clip runs empty; BrainAwakeUpdate then counts down that delay and the reload. Aiming
 * happens in the late updates, and the random press position is static, so every instance shares
 * it.
 */
using System;
using UnityEngine;

public class AIAction_Fire : AIAction
{
	public AIAction_Fire()
	{
	}

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		// ALM_Fire zeroes the shot and time counters when the mode begins, and calls
		// ResetOnModeExit when it ends.
		this.logicController.RegisterLogicMode(4, new ALM_Fire(this));
		base.SetPrimaryLogicMode(AIBrainManager.ActionModes.Fire);
		this.enemyController = this.ownerBrain.GetComponent<EnemyBaseController>();
		this.initialWeaponReload = false;
		this.firstAwake = true;
		// The press position is static, so each call also moves it for every other Fire action.
		this.RandomizeScreenPressPos();
	}

	/// <summary>
	/// Forces aggression to 1 and clamps it into 0.1 to 1, then rolls an initial fire delay between
	/// 0 and 1, which StartFireDeterminisitic receives on the first awake tick.
	/// </summary>
	protected virtual void InitialiseOnAggression(float normalisedAggression)
	{
		this.enemyController.aggression = 1f;
		this.aggression = this.enemyController.aggression;
		this.aggression = Mathf.Clamp(this.aggression, 0.1f, 1f);
		this.aggInitialFireDelay = UnityEngine.Random.Range(0f, 1f);
	}

	public override void LateInit()
	{
		// With forceInitial set and a target present, turns the owner toward the target before
		// firing starts.
		if (this.forceInitial)
		{
			float deltaAng;
			if (this.enemyController.EnemyTarget != null)
			{
				this.ownerBrain.ownerChar.RotateTowardsDest(1f, this.enemyController.EnemyTarget.transform.position, out deltaAng);
			}
		}
		// crouchFire acts as a chance between 0 and 1; for example, 0.3 crouches about 30 percent
		// of the time.
		this.crouching = (UnityEngine.Random.Range(0f, 1f) < this.crouchFire);
		this.InitialiseOnAggression(this.aggression);
		this.firstAwake = true;
	}

	public override void Message_LocationReached(bool lastNode)
	{
		// Example: clipsToFire 2 with a 30-round clip allows 60 shots. A negative product falls
		// back to the 99999 fire-forever value, which ActionStatus reports specially.
		this.shootCount = this.clipsToFire * this.activeWeapon.GetClipCapacity(false, true);
		if (this.shootCount < 0)
		{
			this.shootCount = 99999;
		}
	}

	public bool inReload()
	{
		// Treats reload, taunt and summon as busy in either the current or the next state of layer
		// 0; checking the next state catches transitions into them.
		return this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Reload || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Reload || (this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_ReloadB || (this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_ReloadB || (this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Taunt || (this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Taunt || (this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Summon || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Summon)))));
	}

	public bool inSpawn()
	{
		return this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_SpawnAnim;
	}

	public bool inStop()
	{
		return this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_MoveTo.sprintStopState;
	}

	public bool inDraw()
	{
		return this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_EnterFireShield;
	}

	public bool OKToFirePathCheck()
	{
		// With fireNode at -1, any path index of zero or more passes; otherwise the owner waits
		// until it reaches that waypoint.
		return this.ownerBrain.moveToPointIndex >= this.fireNode;
	}

	public bool OKToFireAnimCheck()
	{
		// Passes outside SprintStop, or inside SprintStop once the aim weight curve drops below
		// 0.2.
		return this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash != AIAction_Fire.animState_SprintStop || this.ownerBrain.ownerAnim.GetFloat(AIAction_Fire.animVAR_Curve_AimWeight) < 0.2f;
	}

	private bool OKToFireCameraCheck()
	{
		// Off screen, the pending burst is cleared. With offscreenForceAim set, late-update aiming
		// continues only until the owner has been on screen once.
		if (!this.ownerBrain.isOnScreen(0f, 0f))
		{
			this.enemyController.shotsToFire = 0;
			if (this.offscreenForceAim && this.ownerBrain)
			{
				this.offScreenAimUpdate = !this.hasBeenOnScreen;
			}
			return false;
		}
		this.hasBeenOnScreen = true;
		this.offScreenAimUpdate = false;
		return true;
	}

	protected virtual int GetFireWeight()
	{
		return (int)ActionWeights.FIRE;
	}

	private void RandomizeScreenPressPos()
	{
		// Adds up to half the screen per axis and wraps once past the edge. For example, with
		// width 800, x 700 plus 300 is 1000, which wraps to 200.
		AIAction_Fire.vRandomScreenPressPos.x += UnityEngine.Random.Range(0f, Screen.width / 2);
		AIAction_Fire.vRandomScreenPressPos.y += UnityEngine.Random.Range(0f, Screen.height / 2);
		if (AIAction_Fire.vRandomScreenPressPos.x > Screen.width)
		{
			AIAction_Fire.vRandomScreenPressPos.x -= Screen.width;
		}
		if (AIAction_Fire.vRandomScreenPressPos.y > Screen.height)
		{
			AIAction_Fire.vRandomScreenPressPos.y -= Screen.height;
		}
	}

	private void UpdateTMAiming()
	{
		TargetMarker bestTargetMarker = null;
		this.RandomizeScreenPressPos();
		// Picks a squad leader marker near the random press point. If none is found, the owner
		// aims at a point far ahead, so aiming always has a position.
		bestTargetMarker = SquadAiming.GetBestTargetMarker(this.ownerBrain.transform.position, AIAction_Fire.vRandomScreenPressPos, TargetMarker.TargetType.SquadLeader, TargetMarker.TargetType.SquadLeader, 0f);
		this.ownerBrain.squadAiming.enemyTarget = bestTargetMarker;
		if (bestTargetMarker != null)
		{
			this.ownerBrain.squadAiming.aimingCurrentPos = bestTargetMarker.vWorldPos;
			this.ownerBrain.squadAiming.aimingTargetPos = bestTargetMarker.vWorldPos;
		}
		else
		{
			this.ownerBrain.squadAiming.aimingCurrentPos = (this.ownerBrain.squadAiming.aimingTargetPos = this.ownerBrain.transform.position + this.ownerBrain.transform.forward * 99999.9f);
		}
	}

	protected override int EvaluateWeight()
	{
		// Re-targets when there is no marker or when the marker's object has been deactivated.
		if (this.ownerBrain != null && (this.ownerBrain.squadAiming.enemyTarget == null || (this.ownerBrain.squadAiming.enemyTarget.gameObject && !this.ownerBrain.squadAiming.enemyTarget.gameObject.activeInHierarchy)))
		{
			this.UpdateTMAiming();
		}
		// Registration waits until the weapon list exists, and the flag set inside makes it happen
		// once.
		if (!this.addedWeaponCallbacks && this.ownerBrain.ownerChar.weaponProjectileList != null)
		{
			this.activeWeapon = this.ownerBrain.ownerChar.GetWeaponProjectile(0);
			this.RegisterWeaponFireCallbacks();
		}
		// Each return of 0 takes the action out of contention; the shot-count and timer exits also
		// lower the Aim animator flag.
		if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.Complete)
		{
			return 0;
		}
		if (!this.OKToFirePathCheck())
		{
			return 0;
		}
		if (this.shotsFired >= this.shootCount)
		{
			this.ownerBrain.ownerAnim.SetBool(AIAction_Fire.animID_Aim, false);
			return 0;
		}
		if (this.currentFireTime > this.fireTime)
		{
			this.ownerBrain.ownerAnim.SetBool(AIAction_Fire.animID_Aim, false);
			return 0;
		}
		// Weight is positive only while layer 0 is in a fire-related state and either no
		// transition is under way (next hash 0) or the transition leads to another such state.
		if ((this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Fire || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Reload || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_FireB || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_ReloadB || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Taunt || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Throw || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_SprintStop || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_EnterFireShield) && (this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == 0 || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Fire || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Reload || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_FireB || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_ReloadB || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Taunt || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Throw || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_SprintStop || this.ownerBrain.ownerAnim.GetNextAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_EnterFireShield))
		{
			this.ownerBrain.ownerAnim.SetBool(AIAction_Fire.animID_Aim, true);
			return this.GetFireWeight();
		}
		return 0;
	}

	public override void BrainActiveUpdate()
	{
		// Counts active fire time toward fireTime; ActionStatus shows this timer only when
		// fireTime is below 3600.
		this.currentFireTime += Time.deltaTime;
		if (this.ownerBrain.squadAiming.enemyTarget != null && this.forceFace)
		{
			float deltaAng;
			this.ownerBrain.ownerChar.RotateTowardsDest(1f, this.ownerBrain.squadAiming.enemyTarget.transform.position, out deltaAng);
		}
	}

	private void AmmoDepleted()
	{
		// Stops the fire cycle and starts a 0.75 delay, which BrainAwakeUpdate counts down before
		// it raises Reload.
		this.enemyController.StopFireDeterminisitic(true);
		this.reloadRequestState = this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0);
		this.reloadState = this.reloadRequestState;
		this.reloadDelay = 0.75f;
	}

	public override void BrainAwakeUpdate()
	{
		// Until a weapon exists, this tick only fetches it.
		if (this.activeWeapon == null)
		{
			this.activeWeapon = this.ownerBrain.ownerChar.GetWeaponProjectile(0);
			return;
		}
		if (this.inReload())
		{
			this.enemyController.StopFireDeterminisitic(true);
		}
		if (this.firstAwake)
		{
			this.firstAwake = false;
			if (this.activeWeapon)
			{
				// The random 10 to 100 percent partial refill happens only once per action, even
				// though LateInit can set firstAwake again.
				if (!this.initialWeaponReload)
				{
					this.enemyController.PartialReloadWeaponsForcedInstant(UnityEngine.Random.Range(0.1f, 1f));
					this.currentAmmo = this.activeWeapon.GetCurrentClipAmmo();
					this.initialWeaponReload = true;
				}
				this.enemyController.StartFireDeterminisitic(this.aggInitialFireDelay, -1);
				this.isRPGWeapon = false;
			}
		}
		if (this.activeWeapon)
		{
			this.currentAmmo = this.activeWeapon.GetCurrentClipAmmo();
		}
		this.ownerBrain.ownerAnim.SetInteger(AIAction_Fire.animID_Ammo, this.currentAmmo);
		// Empty-clip flow: the delay counts down, then the Reload flag and the reload time are
		// set. While the reload animation plays, that time counts down; after that the weapon is
		// refilled and the delay is reset for the next empty clip.
		if (this.currentAmmo <= 0)
		{
			if (this.inReload())
			{
				this.reloadTime -= Time.deltaTime;
				if (this.reloadTime <= 0f)
				{
					this.ownerBrain.ownerAnim.SetBool(AIAction_Fire.animID_Reload, false);
					this.enemyController.ReloadWeapons(0.25f);
					this.currentAmmo = this.activeWeapon.GetCurrentClipAmmo();
					this.reloadDelay = 0.75f;
				}
			}
			else if (this.reloadDelay > 0f)
			{
				this.reloadDelay -= Time.deltaTime;
				if (this.reloadDelay <= 0f)
				{
					this.ownerBrain.ownerAnim.SetBool(AIAction_Fire.animID_Reload, true);
					this.reloadTime = this.activeWeapon.GetReloadTime();
					this.UpdateTMAiming();
				}
			}
		}
	}

	public override string ActionName()
	{
		return "AIAction_Fire";
	}

	public override string ActionTokenName()
	{
		return "fire";
	}

	public override string ActionStatus()
	{
		// Produces a debug line such as "Weight 0.5/1.0 Agg1 Ammo 12 Burst3", followed by shots or
		// FIRE FOREVER, the time, and the target.
		string status = base.ActionStatus() + string.Format(" Weight {0:0.0}/{1:0.0} Agg{2} Ammo {3} Burst{4}", new object[]
		{
			this.trackWeight,
			this.trackWeightTarget,
			this.aggression,
			this.currentAmmo,
			this.enemyController.shotsToFire
		});
		if (this.shootCount != 99999)
		{
			status += string.Format(" Shots{0}/{1}", this.shotsFired, this.shootCount);
		}
		else
		{
			status += "FIRE FOREVER";
		}
		if (this.fireTime < 3600f)
		{
			status += string.Format(" Time{0:0.0}/{1:0.0}", this.currentFireTime, this.fireTime);
		}
		if (this.ownerBrain.squadAiming != null && this.ownerBrain.squadAiming.enemyTarget != null)
		{
			status = status + "\nTarget : " + this.ownerBrain.squadAiming.enemyTarget.name + " " + this.ownerBrain.squadAiming.enemyTarget.GetInstanceID() + "\n";
			if (this.ownerBrain.squadAiming.enemyTarget.transform.parent != null)
			{
				status = status + "\n" + this.ownerBrain.squadAiming.enemyTarget.transform.parent.name;
			}
		}
		else
		{
			status += " NO TARGET";
		}
		return status;
	}

	protected void WeaponFiredCallback_Brain(int numberShotsFired, WeaponProjectile firer)
	{
		if (this.aimAccuracyTrack)
		{
			// In tracking mode the error drifts 10 percent toward its goal on each shot. Once it
			// is within about 0.32 units (squared distance 0.1), a new goal is picked on a sphere
			// of radius accuracyOffset.
			this.vTargetAccuracyTracker = Vector3.Lerp(this.vTargetAccuracyTracker, this.vTargetAccuracyOffset, 0.1f);
			Vector3 trackerToOffset = this.vTargetAccuracyTracker - this.vTargetAccuracyOffset;
			if (trackerToOffset.sqrMagnitude < 0.1f)
			{
				this.vTargetAccuracyOffset = UnityEngine.Random.onUnitSphere * this.accuracyOffset;
			}
		}
		else
		{
			this.vTargetAccuracyTracker = (this.vTargetAccuracyOffset = UnityEngine.Random.onUnitSphere * this.accuracyOffset);
		}
		if (this.isRPGWeapon && this.enemyController.EnemyTarget != null)
		{
			Transform targetTransform = this.enemyController.EnemyTarget.transform;
			Vector3 toTarget = targetTransform.position - this.ownerBrain.transform.position;
			toTarget.y = 0f;
			toTarget.Normalize();
			Vector3 sideways = new Vector3(toTarget.z, toTarget.y, toTarget.x);
			// For RPGs the error stays horizontal: a random sideways amount plus a pull back
			// toward the shooter, normalised, scaled to accuracyOffset and applied without drift.
			this.vTargetAccuracyOffset = UnityEngine.Random.Range(-1f, 1f) * sideways;
			this.vTargetAccuracyOffset += UnityEngine.Random.Range(0f, -1f) * toTarget;
			this.vTargetAccuracyOffset.y = 0f;
			this.vTargetAccuracyOffset.Normalize();
			this.vTargetAccuracyOffset *= this.accuracyOffset;
			this.vTargetAccuracyTracker = this.vTargetAccuracyOffset;
		}
		this.shotsFired += numberShotsFired;
		this.currentAmmo = this.activeWeapon.GetCurrentClipAmmo() - numberShotsFired;
		// Reaching zero or below starts the reload delay in AmmoDepleted.
		if (this.currentAmmo <= 0)
		{
			this.AmmoDepleted();
		}
	}

	protected virtual void RegisterWeaponFireCallbacks()
	{
		foreach (WeaponProjectile weaponProjectile in this.ownerBrain.ownerChar.weaponProjectileList)
		{
			// Every weapon in the list reports its shots here, while ammo is read only from
			// activeWeapon.
			weaponProjectile.onFireEvent += new WeaponProjectile.OnFireHandler(this.WeaponFiredCallback_Brain);
		}
		this.addedWeaponCallbacks = true;
		if (this.burstAggression > 0f)
		{
			// burstAggression is a fraction of a clip; for example, 0.5 with a 30-round clip gives
			// bursts of 15. The negative default leaves the burst count unchanged.
			this.enemyController.burstCountAI = (int)(this.activeWeapon.GetClipCapacity(false, true) * this.burstAggression);
		}
	}

	public void AimToTarget()
	{
		if (this.ownerBrain.squadAiming.enemyTarget == null)
		{
			return;
		}
		GameObject targetObject = this.ownerBrain.squadAiming.enemyTarget.gameObject;
		if (targetObject == null)
		{
			return;
		}
		Vector3 vWorldPos = this.ownerBrain.squadAiming.enemyTarget.vWorldPos;
		Vector3 headPos = vWorldPos;
		bool isCharacter = false;
		CharController targetChar = targetObject.GetComponent<CharController>();
		if (targetChar)
		{
			headPos = targetChar.GetHeadPos();
			isCharacter = true;
		}
		// Characters are aimed at the head, except with RPGs, which aim at the marker position.
		this.ownerBrain.vFireAtPos = ((!isCharacter || this.isRPGWeapon) ? vWorldPos : headPos);
		this.ownerBrain.vFireAtPos += targetObject.transform.forward * this.forwardOffset;
		// Spread is zero within 5 units, full beyond 10 units, and linear in between; at 7.5 units
		// the error is scaled by 0.5.
		float noSpreadDistance = 5f;
		float fullSpreadDistance = 10f;
		Vector3 toTarget = this.ownerBrain.vFireAtPos - this.ownerBrain.ownerChar.transform.position;
		if (this.ownerBrain.ownerChar.weaponProjectileList != null && this.activeWeapon != null)
		{
			// Distance is measured from the weapon when one exists, and from the character
			// otherwise.
			toTarget = this.ownerBrain.vFireAtPos - this.activeWeapon.transform.position;
		}
		float spreadScale = 1f;
		float sqrMagnitude = toTarget.sqrMagnitude;
		if (sqrMagnitude < noSpreadDistance * noSpreadDistance)
		{
			spreadScale = 0f;
		}
		else if (sqrMagnitude < fullSpreadDistance * fullSpreadDistance)
		{
			spreadScale = Mathf.Clamp((toTarget.magnitude - noSpreadDistance) / (fullSpreadDistance - noSpreadDistance), 0f, 1f);
		}
		this.ownerBrain.vFireAtPos += this.vTargetAccuracyTracker * spreadScale;
		// Moves halfway toward the target weight on each call, while BrainLateUpdate moves only 5
		// percent per frame.
		this.trackWeight = Mathf.Lerp(this.trackWeight, this.trackWeightTarget, 0.5f);
		this.ownerBrain.AdjustAimToTargetPoint(this.ownerBrain.vFireAtPos, this.trackWeight, 0.4f);
	}

	public override void BrainUpdate()
	{
		if (this.shotsFired >= this.shootCount || this.currentFireTime > this.fireTime)
		{
			return;
		}
	}

	public override void BrainActiveLateUpdate()
	{
		if (this.aimAdjust && this.ownerBrain != null && this.ownerBrain.squadAiming != null && this.ownerBrain.squadAiming.enemyTarget != null)
		{
			this.AimToTarget();
		}
		float aimWeight = 1f;
		if (this.ownerBrain != null)
		{
			if (this.ownerBrain.ownerAnim != null)
			{
				aimWeight = this.ownerBrain.ownerAnim.GetFloat(AIAction_Fire.animVAR_Curve_TargetAimWeight);
			}
			this.ownerBrain.UpdateLookAt(aimWeight);
		}
		// FireAutomatic is tried first; FireSingle runs only if it returns false.
		if (this.activeWeapon != null && this.activeWeapon.InReadyState() && !this.activeWeapon.FireAutomatic(new Vector3?(this.ownerBrain.vFireAtPos)))
		{
			this.activeWeapon.FireSingle(new Vector3?(this.ownerBrain.vFireAtPos));
		}
	}

	public override void BrainLateUpdate()
	{
		if (this.ownerBrain.isDead())
		{
			return;
		}
		bool isReloading = this.inReload();
		bool isSpawning = this.inSpawn();
		bool isStopping = this.inStop();
		bool isDrawing = this.inDraw();
		// While spawning, stopping, reloading or drawing, tracking fades toward 0; otherwise the
		// fire warning shows and tracking heads toward 1.
		if (isSpawning || isStopping || isReloading || isDrawing)
		{
			this.trackWeightTarget = 0f;
		}
		else
		{
			this.ownerBrain.ActivateFireWarning();
			this.trackWeightTarget = 1f;
		}
		this.trackWeight = Mathf.Lerp(this.trackWeight, this.trackWeightTarget, 0.05f);
		// Here aiming runs only with alwaysAim set or while off-screen forced aiming is active.
		if (this.aimAdjust && (this.alwaysAim || this.offScreenAimUpdate) && this.enemyController.EnemyTarget != null)
		{
			this.AimToTarget();
		}
	}

	public void ResetOnModeExit()
	{
		// Shot count survives the exit unless resetShotsOnExit is set, although ALM_Fire.Begin
		// zeroes it again.
		if (this.resetShotsOnExit)
		{
			this.shotsFired = 0;
		}
		this.currentFireTime = 0f;
		this.ownerBrain.ownerAnim.SetBool(AIAction_Fire.animID_Aim, false);
		this.ownerBrain.ownerAnim.SetBool(AIAction_Fire.animID_Reload, false);
		this.enemyController.StopFireDeterminisitic(true);
	}

	public static int animID_Aim = Animator.StringToHash("Aim");

	public static int animID_Ammo = Animator.StringToHash("Ammo");

	public static int animID_Taunt = Animator.StringToHash("Taunt");

	public static int animID_CrouchFire = Animator.StringToHash("CrouchFire");

	public static int animID_ReloadTrigger = Animator.StringToHash("ReloadTrigger");

	public static int animID_TauntTrigger = Animator.StringToHash("TauntTrigger");

	public static int animID_Reload = Animator.StringToHash("Reload");

	protected static int animVAR_Curve_AimWeight = Animator.StringToHash("CurveAimWeight");

	protected static int animVAR_Curve_TargetAimWeight = Animator.StringToHash("AimWeight");

	public static int animState_Fire = Animator.StringToHash("Base Layer.Fire");

	public static int animState_Throw = Animator.StringToHash("Base Layer.Throw");

	public static int animState_Reload = Animator.StringToHash("Base Layer.Reload");

	public static int animState_Taunt = Animator.StringToHash("Base Layer.Taunt");

	public static int animState_Summon = Animator.StringToHash("Base Layer.Summon");

	public static int animState_EnterFireShield = Animator.StringToHash("Base Layer.EnterFireShield");

	public static int animState_FireB = Animator.StringToHash("Base Layer.FireB");

	public static int animState_ReloadB = Animator.StringToHash("Base Layer.ReloadB");

	public static int animState_SpawnAnim = Animator.StringToHash("Base Layer.SpawnAnim");

	public static int animState_SprintStop = Animator.StringToHash("Base Layer.SprintStop");

	private static Vector3 vRandomScreenPressPos = Vector3.zero;

	private bool isRPGWeapon;

	public int clipsToFire = 2;

	/// <summary>
	/// 99999 is the fire-forever value, matching ShotsToFire.FIREFOREVER.
	/// </summary>
	public int shootCount = 99999;

	public int currentAmmo;

	public int shotsFired;

	public float fireTime = 3600f;

	public float currentFireTime;

	public bool forceInitial = true;

	public bool forceFace;

	public bool alwaysAim;

	public bool aimAdjust = true;

	protected float trackWeight = 1f;

	protected float trackWeightTarget = 1f;

	public float accuracyOffset = 1f;

	public Vector3 vTargetAccuracyOffset = Vector3.zero;

	private Vector3 vTargetAccuracyTracker = Vector3.zero;

	public bool aimAccuracyTrack = true;

	public bool globalAlert = true;

	private bool firstAwake = true;

	public int fireNode = -1;

	public float aggression = 1f;

	public float burstAggression = -1f;

	public bool resetShotsOnExit;

	public float tauntReload = -1f;

	public EnemyBaseController enemyController;

	public AnimatorStateInfo reloadRequestState;

	public AnimatorStateInfo reloadState;

	private float reloadDelay;

	private float reloadTime;

	public bool offscreenForceAim;

	private bool offScreenAimUpdate;

	public float forwardOffset;

	protected bool addedWeaponCallbacks;

	protected bool initialWeaponReload;

	public float crouchFire;

	private bool crouching;

	private float crouchFireAnimVal;

	protected float aggInitialFireDelay;

	private bool hasBeenOnScreen;

	public WeaponProjectile activeWeapon;

	public enum ShotsToFire
	{
		FIREFOREVER = 99999
	}
}
