/*
 * Drives an enemy brain's turrets by pairing each of the character's projectile weapons with a
 * TurretController found under the brain, keeping the turrets aimed at squad target markers and
 * firing the weapons when they are ready. EvaluateWeight builds the pairings once, lazily, and
 * holds the action at zero weight for initialDelay seconds before it returns a background weight.
 * After that, BrainAwakeUpdate retargets the turrets and calls UpdateFiring each update. Weapon
 * events come back through callbacks: pre-fire advances the turret's fire point and moves the
 * weapon onto it, an emptied clip starts a random-length reload and a forced retarget, and each
 * created projectile gets a homing destination or a height clamp. Index 0 is never silenced by the
 * secondary rotation, and the other pairs take turns as the single active secondary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The action for the Enemy to Turrets
/// </summary>
public class AIAction_TurretFire : AIAction {
    private ActionScene ownerActionScene;				//< The controller for this Encounter shot
    /// <summary>
    /// InitialiseAction takes this building from the spawn node's buildingOwner. When it is set,
    /// its TurretCanFire gates every firing pass and OnTurretFire is called after each shot.
    /// </summary>
    private BuildingController ownerBuilding;
    /// <summary>
    /// SetupWeapons fills this list with turret/weapon pairs. A pair's position here is the index
    /// UpdateFiring compares with activeWeaponIndex and activeSecondaryIndex.
    /// </summary>
    private List<TurretWeapon> turretWeaponSetupList = new List<TurretWeapon>();
    private float reloadTimer;
    /// <summary>
    /// Seconds of evaluation time, counted in EvaluateWeight, during which the action reports zero
    /// weight after each InitialiseAction.
    /// </summary>
    public float initialDelay = 0.25f;
    private float initialDelayTimer = 0.0f;
    /// <summary>
    /// -1 lets every paired weapon fire; any other value limits firing to the weapon at that list
    /// index.
    /// </summary>
    public int activeWeaponIndex = -1;
    /// <summary>
    /// When set, InitialiseAction starts the secondary rotation at list index 1.
    /// </summary>
    public bool alternateSecondary = true;
    /// <summary>
    /// -1 turns the rotation off. Otherwise only index 0 and this index may fire, and every other
    /// weapon is stopped on each pass.
    /// </summary>
    private int activeSecondaryIndex = -1;
    /// <summary>
    /// Set while the active secondary reloads, so that its first non-reloading pass afterwards
    /// hands the turn to the next secondary.
    /// </summary>
    private bool secondaryReloading = false;
    /// <summary>
    /// Largest turret aimingAngleOffset allowed before firing is skipped; it is only checked while
    /// track is cleared.
    /// </summary>
    public float fireTolerance = 45f;
    /// <summary>
    /// Copied to each turret's aimingAtAngleTolerance during SetupWeapons.
    /// </summary>
    public float aimTolerance = 0.01f;
    private string debugString = string.Empty;
    /// <summary>
    /// Set once SetupWeapons gets past its empty-list check, so pairing and callback registration
    /// happen a single time. With no weapons it stays false and setup is retried on each
    /// evaluation.
    /// </summary>
    private bool bWeaponsRedied = false;
    /// <summary>
    /// While set, BrainAwakeUpdate retargets every turret each update and UpdateFiring skips the
    /// aim-angle test.
    /// </summary>
    private bool track = true;
    protected bool clampHeight = false;
    /// <summary>
    /// Applied only to non-homing projectiles, and only when clampHeight is set.
    /// </summary>
    protected float projectileHeightClamp = -10000000.0f;

    /// <summary>
    /// This field is static, so all instances share one screen point that keeps wandering. Every
    /// target selection moves it before a marker is chosen.
    /// </summary>
    private static Vector3 vRandomScreenPressPos = Vector3.zero;

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void InitialiseAction()
    {
        base.InitialiseAction();
        // The spawn node must be an EnemyBrainSpawn for the building to be found. Otherwise
        // ownerBuilding stays null and firing is not gated by a building.
        if (ownerBrain && ownerBrain.spawnNode)
        {
            EnemyBrainSpawn spawnNode = ownerBrain.spawnNode as EnemyBrainSpawn;
            if (spawnNode)
                ownerBuilding = spawnNode.buildingOwner;
        }
        if (alternateSecondary)
        {
            activeSecondaryIndex = 1;
        }
        RandomizeScreenPressPos();
        // On a fresh action the list is still empty here. It only does work when the action is
        // reinitialised with pairs already built, since the list is not cleared.
        UpdateTargetTurrets();
        // Restarts the initial delay, so a reinitialised action waits again before firing.
        initialDelayTimer = 0.0f;

        if (ownerBrain.ownerBuilding != null && ownerBrain.ownerBuilding.squadPositioner != null)
        {
            // The clamp height sits one unit above the squad positioner: a positioner at y = 3
            // gives 4.
            projectileHeightClamp = ownerBrain.ownerBuilding.squadPositioner.transform.position.y + 1.0f;
            clampHeight = true;
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override int EvaluateWeight() {
        // Once the game is complete there is no weight and no setup work.
        if (GunSquadGameController.Instance.GetMode() == GunSquadGameController.GameMode.Complete)
        {
            return 0;
        }

        //The turrets are always rendered, even if out of view.
        ownerBrain.SetRender(true);

        if (ownerBrain != null)
        {
            // A missing target, or one whose object has gone inactive in the hierarchy, triggers a
            // fresh marker pick.
            if (ownerBrain.squadAiming.enemyTarget == null || (ownerBrain.squadAiming.enemyTarget.gameObject && ownerBrain.squadAiming.enemyTarget.gameObject.activeInHierarchy == false))
            {
                SelectNewTargetPosition();  //If no target, get one.
            }
        }
        
        //Ensure turrets are ready to fire.
        if (!bWeaponsRedied)
            SetupWeapons();

        // The setup above runs even for a dead brain; death only affects the returned weight.
        if (ownerBrain.isDead())
            return 0;
        if (GunSquadGameController.Instance.GetMode() == GunSquadGameController.GameMode.Complete)
            return 0;

        // The delay counts only time that passes while EvaluateWeight is being called. For
        // example, with initialDelay 0.25 and 0.1 s frames, it returns zero on three calls (timer
        // 0.1, 0.2, 0.3) and the background weight from the fourth call.
        if (initialDelayTimer < initialDelay)
        {
            initialDelayTimer += Time.deltaTime;
            return 0;
        }

        return (int)ActionWeights.BACKGROUND;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void BrainAwakeUpdate() {
        if (track)
        {
            // Each turret gets its own SelectNewTargetPosition call, and each call moves the
            // shared screen point, so turrets can end up on different markers.
            foreach (TurretWeapon turretWeapon in turretWeaponSetupList)
            {
                if(turretWeapon.turret != null)
                {
                    Vector3 vNewTargetPosition = SelectNewTargetPosition();
                    turretWeapon.turret.SetNewTargetPosition(vNewTargetPosition);
                }
            }
        }		

        debugString = string.Empty;
        // When nothing has been paired yet, the pass stops and the status text shows why.
        if (turretWeaponSetupList == null || turretWeaponSetupList.Count == 0)
        {
            debugString = "No Turret Setup";
            return;
        }
        bool checkForTarget = true;
        UpdateFiring(checkForTarget);
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private void RandomizeScreenPressPos() {
        // Each step adds up to half the screen per axis, then wraps once; because a step is at
        // most half a screen, one subtraction brings the value back into range. For example, width
        // 1000, x 800 and step 400 give 1200, which wraps to 200. Screen.width / 2 is integer
        // division, so a width of 1001 limits the step to 500.
        vRandomScreenPressPos.x += Random.Range(0.0f, Screen.width / 2);
        vRandomScreenPressPos.y += Random.Range(0.0f, Screen.height / 2);

        if (vRandomScreenPressPos.x > Screen.width)
            vRandomScreenPressPos.x -= Screen.width;

        if (vRandomScreenPressPos.y > Screen.height)
            vRandomScreenPressPos.y -= Screen.height;
    }

    private void UpdateTMAiming()
    {

        TargetMarker tmTarget = null;
        RandomizeScreenPressPos();
        // Looks for a Squad-type marker from the brain's position and the random screen point. The
        // result may be null, and then enemyTarget is cleared.
        tmTarget = SquadAiming.GetBestTargetMarker(this.ownerBrain.transform.position, vRandomScreenPressPos, TargetMarker.TargetType.Squad, TargetMarker.TargetType.Squad, 0.0f );
        ownerBrain.squadAiming.enemyTarget = tmTarget;
        // The aim positions are only overwritten when a marker was found; otherwise the previous
        // aim stays.
        if(tmTarget != null)
        {
            ownerBrain.squadAiming.aimingCurrentPos = tmTarget.vWorldPos;
            ownerBrain.squadAiming.aimingTargetPos = tmTarget.vWorldPos;
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private Vector3 SelectNewTargetPosition(bool forceNew = false) {
        UpdateTMAiming();

        if(ownerBrain != null)
            ownerBrain.UpdateAiming();
		
		// Returns the brain's aim after its own UpdateAiming. When no marker was found, this is
		// whatever aim position was already held rather than one taken from a new marker.
		return ownerBrain.squadAiming.aimingCurrentPos;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
	private void UpdateAiming()
    {
        foreach (TurretWeapon turretWeapon in turretWeaponSetupList)
        {	
            if (turretWeapon.turret != null)
            {
                turretWeapon.turret.SetNewTargetPosition(ownerBrain.squadAiming.aimingCurrentPos);
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private void UpdateFiring(bool checkForTarget) {
        // A building that reports it cannot fire suppresses the whole pass, including the target
        // updates fed to the weapons.
        if (ownerBuilding != null && !ownerBuilding.TurretCanFire())
            return;

        // Tracks the position in turretWeaponSetupList, matching the indices used by
        // activeWeaponIndex and the secondary rotation.
        int weaponIndex = -1;
        foreach (TurretWeapon turretWeapon in turretWeaponSetupList)
        {
            weaponIndex++;

            // Only applies when not tracking: a turret still more than fireTolerance off its aim
            // skips this pass.
            if (!track && checkForTarget && (turretWeapon.turret.aimingAngleOffset > fireTolerance && turretWeapon.turret.aimingAngleOffset >= 0f))
                continue;
			
            if (turretWeapon.weaponProjectile != null)
            {
				// The weapon is fed the turret's current aim point on each pass, before any reload
				// or rotation check.
				Vector3 vTargetPosition = turretWeapon.turret.CurrentAimPos();
				turretWeapon.weaponProjectile.UpdateTargetPosition(vTargetPosition);            

				if (turretWeapon.weaponProjectile.IsReloading())
				{
					// Recording that the active secondary reloaded lets the rotation advance once
					// its reload ends.
					if (activeSecondaryIndex == weaponIndex)
						secondaryReloading = true;
					continue;
				}
				else if(activeSecondaryIndex != -1)
				{
					if (activeSecondaryIndex == weaponIndex)
					{
						// On the first ready pass after the secondary's reload, the turn moves to
						// the next secondary and the loop stops, so no later weapon is handled
						// this update. For example, with three pairs: index 1 reloads and
						// finishes, the index becomes 2, and from the next update weapon 2 fires
						// while weapon 1 is stopped.
						if (secondaryReloading)
						{
							secondaryReloading = false;
							GetNextSecondary();
							break;
						}

					}
					else if (weaponIndex != 0)
					{
						turretWeapon.weaponProjectile.EnemyFireReallyEnd();
						turretWeapon.weaponProjectile.StopFire(true);
						continue;
					}
				}
				if (activeWeaponIndex > -1 && activeWeaponIndex != weaponIndex)
                {
                    continue;
                }

                Vector3 vLobTarget = vTargetPosition;
                // Lob_Homing weapons are fired at the brain's aim point rather than at the
                // turret's current aim.
                if(turretWeapon.weaponProjectile.WeaponDBInstance.weaponType == "Lob_Homing")
                {
                    vLobTarget = ownerBrain.squadAiming.aimingCurrentPos;
                }

                // FireSingle is the fallback when FireAutomatic returns false; the building is
                // told of the shot in both cases.
                if (turretWeapon.weaponProjectile.InReadyState())
                {
                    if (!turretWeapon.weaponProjectile.FireAutomatic(vLobTarget))
                        turretWeapon.weaponProjectile.FireSingle(vLobTarget);

                    BuildingController building = ownerBuilding;
                    if (building != null)
                        building.OnTurretFire();
                }
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionName() {
        return "AIAction_TurretFire";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionTokenName() {
        return "turretfire";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionStatus() {
        // Debug status: the active and secondary indices, each pair's turret and weapon names
        // (NULL for a missing part), then the delay progress.
        string textLine = string.Format("\n Active Index {0}  2ndAryIndex {1}\n", activeWeaponIndex, activeSecondaryIndex);
        foreach (TurretWeapon turretWeapon in turretWeaponSetupList)
        {
            string turretName = "NULL";
            string weaponName = "NULL";
            if (turretWeapon != null && turretWeapon.turret != null)
                turretName = turretWeapon.turret.turretName;
            if (turretWeapon != null && turretWeapon.weaponProjectile != null)
                weaponName = turretWeapon.weaponProjectile.name;
            textLine += string.Format("{0} : {1}\n", turretName, weaponName);
        }
        string delayText = string.Format("\nDelay {0}/{1}", initialDelayTimer, initialDelay);
        return base.ActionStatus() + " " + debugString + textLine + delayText;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private TurretWeapon GetTurretWeaponFromWeapon(WeaponProjectile weapon)
    {
        // Matches by reference and returns null for a weapon that is not paired with a turret; the
        // callbacks check for that before using the turret.
        foreach (TurretWeapon turretWeapon in turretWeaponSetupList)
        {
            if (turretWeapon.weaponProjectile == weapon)
            {
                return turretWeapon;
            }
        }
        return null;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private void GetNextSecondary() {
        // Wraps to 1, not 0, because index 0 sits outside the rotation. With three pairs the
        // sequence runs 1, 2, 1.
        activeSecondaryIndex++;
        if (activeSecondaryIndex >= turretWeaponSetupList.Count)
        {
            activeSecondaryIndex = 1;
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected virtual void RegisterWeaponFireCallbacks() {
        // Hooks the enemy controller's weapon list, while SetupWeapons reads the list through
        // ownerChar. Each weapon is also fully reloaded here.
        foreach (WeaponProjectile weaponProjectile in ownerBrain.ownerEnemyController.weaponProjectileList)
        {
            weaponProjectile.onPreFireEvent += WeaponPreFiredCallback_Brain;
            weaponProjectile.onFireEvent += WeaponFiredCallback_Brain;
            weaponProjectile.ForceFullReload();
            weaponProjectile.onCreateProjectile += ProjectileCreatedCallback;
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void OnRemove() {
        base.OnRemove ();
        // Unhooks the pre-fire and projectile-creation handlers from the same list that
        // RegisterWeaponFireCallbacks uses.
        foreach (WeaponProjectile weaponProjectile in ownerBrain.ownerEnemyController.weaponProjectileList)
        {
            weaponProjectile.onPreFireEvent -= WeaponPreFiredCallback_Brain;
            weaponProjectile.onCreateProjectile -= ProjectileCreatedCallback;		
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
	public override void PostWeaponAdd()
	{
		base.PostWeaponAdd();
	}

	//------ ------ ------ ------ ------ ------ ------ ------ ------ ------
	private void SetActiveWeapon(int Index) 
    {
		activeWeaponIndex = Index;
	}

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private void SetupWeapons() {
        // With no weapons, this returns before bWeaponsRedied is set, so the next evaluation tries
        // again.
        if (ownerBrain.ownerChar.weaponProjectileList == null || ownerBrain.ownerChar.weaponProjectileList.Count == 0)
        {
            return;
        }
        
        // Only the minimum DPS is passed on to SetWeaponDPS.
        float[] DPS_FromMinMax = new float[] { ownerBrain.enemyCard.DPSMin, ownerBrain.enemyCard.DPSMax };
        TurretController[] tcs = ownerBrain.GetComponentsInChildren<TurretController>();
        int weaponIndex = 0;
        foreach (WeaponProjectile weaponProjectile in ownerBrain.ownerChar.weaponProjectileList) {
            if (weaponProjectile != null)
            {
                // Weapons are paired with turrets by position, and any weapon past the last turret
                // shares that last turret: three weapons and two turrets give turrets 0, 1, 1.
                // With no turrets the clamp gives -1 and every weapon is skipped, yet setup still
                // counts as done.
                weaponIndex = Mathf.Min(weaponIndex, tcs.Length - 1);

                if (weaponIndex >= 0)
                {
                    //base instance may or may not have turrets.
                    TurretWeapon turretWeapond = new TurretWeapon(tcs[weaponIndex], weaponProjectile);
                    turretWeapond.turret.aimingAtAngleTolerance = aimTolerance;
                    turretWeaponSetupList.Add(turretWeapond);
                    EnemyManager.SetWeaponDPS(
                        weaponProjectile.gameObject, 
                        DPS_FromMinMax[0], 
                        weaponProjectile.WeaponDBInstance.GetDamageElement(), 
                        new string[] { "EnemyAttack" },
                        ownerBrain.enemyCard.damageWeaponString,
                        DamageHandlerBase.Owner.Enemy,
                        ownerBrain.ownerBuilding);

                    UpdateWeaponPosition(turretWeapond);
                }
            }
            // Also incremented for null weapons, so a null entry still uses up a turret slot.
            weaponIndex++;
        }
        // Aims the new pairs and fully reloads their weapons before the callbacks are registered.
        UpdateTargetTurrets();
        bWeaponsRedied = true;
        RegisterWeaponFireCallbacks();
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private void UpdateTargetTurrets() {
        foreach (TurretWeapon turretWeapon in turretWeaponSetupList)
        {
            // A target is picked even for pairs without a turret, so the shared screen point still
            // moves.
            Vector3 vNewTargetPosition = SelectNewTargetPosition();
            if (turretWeapon.turret != null)
            {
                turretWeapon.turret.SetNewTargetPosition(vNewTargetPosition);
            }
            if (turretWeapon.weaponProjectile != null)
            {
                turretWeapon.weaponProjectile.ForceFullReload();
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private void UpdateWeaponPositions() {
        foreach (TurretWeapon turretWeapon in turretWeaponSetupList)
        {
            UpdateWeaponPosition(turretWeapon);
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    private void UpdateWeaponPosition(TurretWeapon tw)
    {
        // Pairs lacking a turret or a weapon are left where they are.
        if (tw == null || tw.turret == null || tw.weaponProjectile == null)
            return;
        Vector3 vLocalPos = Vector3.zero;
        Transform turretFirePosition = tw.turret.GetFirePosition();
        // The weapon is reparented next to the fire point so that its local transform can copy the
        // fire point's.
        tw.weaponProjectile.transform.parent = turretFirePosition.parent;

        vLocalPos = turretFirePosition.localPosition;

        Transform turretPartWeaponTip = tw.weaponProjectile.weaponTipLocator;
        if (turretPartWeaponTip != null)
        {
            // The tip offset is subtracted without rotation: a fire point at (0, 2, 1) and a tip
            // at (0, 0, 0.5) put the weapon at (0, 2, 0.5).
            vLocalPos -= turretPartWeaponTip.localPosition;
        }
        tw.weaponProjectile.transform.localRotation = turretFirePosition.localRotation;
        tw.weaponProjectile.transform.localPosition = vLocalPos;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected virtual void WeaponFiredCallback_Brain(int shotsFired, WeaponProjectile firer) {
        // Only a shot that empties the clip matters here. It ends firing, reloads for a random
        // time between the weapon's min and max, then moves the turret to a fresh target with the
        // extra true flag and tells it about the reload.
        if (firer.GetCurrentClipAmmo() <= 0)
        {
            firer.EnemyFireReallyEnd();
            firer.Reload(Random.Range(firer.WeaponDBInstance.reloadTimeMin, firer.WeaponDBInstance.reloadTimeMax));
            TurretWeapon turretWeapon = GetTurretWeaponFromWeapon(firer);
            if (turretWeapon != null)
            {
                Vector3 vNewTargetPosition = SelectNewTargetPosition();
                turretWeapon.turret.SetNewTargetPosition(vNewTargetPosition, true);
                turretWeapon.turret.OnReload();
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected virtual void WeaponPreFiredCallback_Brain(WeaponProjectile firer) {
        // Before each shot the turret hides its current ammo item and steps to its next fire
        // point, and the weapon is moved onto that point, so the shot leaves from the new point.
        TurretWeapon turretWeapon = GetTurretWeaponFromWeapon(firer);
        if (turretWeapon != null)
        {
            turretWeapon.turret.HideCurrentAmmoItem();
            turretWeapon.turret.IncrementFirePoint();
            UpdateWeaponPosition(turretWeapon);
        }
        if (turretWeapon != null)
            turretWeapon.turret.OnShotFired(1);
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected virtual void ProjectileCreatedCallback(Projectile projectile, WeaponProjectile firer) {
        // Homing projectiles get a destination and a reset; other projectiles get the height clamp
        // when InitialiseAction set one.
        if (projectile)
        {
            TurretWeapon turretWeapon = GetTurretWeaponFromWeapon(firer);
            ProjectileHoming homing = projectile.GetComponent<ProjectileHoming>();
            if (homing)
            {
                if (turretWeapon != null)
                {
                    // The turret's target is only a fallback: when the brain has squad aiming, its
                    // aimingTargetPos is used instead.
                    Vector3 vNewTargetPosition = turretWeapon.turret.TargetPosition();
                    if (ownerBrain != null && ownerBrain.squadAiming != null)
                        vNewTargetPosition = ownerBrain.squadAiming.aimingTargetPos;

                    homing.vHomingDestination = vNewTargetPosition;
                    homing.Reset();
                }

            }
            else
            {
                if (clampHeight)
                {
                    projectile.heightClamp = projectileHeightClamp;
                    projectile.clampInterp = 0.15f;
                }
            }
        }

    }
}
