/*
 * Fire action for a mech boss. During its spawn animation it moves weapon objects from the enemy
 * partition onto four named mount points on the mech and hooks their projectile callbacks. After
 * that it allows firing only while the Animator is in the Strafe state. Each weapon's aim follows
 * a smoothed, lagging target point, raised per mount for some weapon types.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIAction_MechBossFire : AIAction_Fire2
{
    /// <summary>
    /// Set after the first AdjustAim, so smoothing starts from the real target instead of the
    /// origin.
    /// </summary>
    bool updatedTargetPosition = false;
    Vector3 vCurrentTargetPosition = Vector3.zero;
    /// <summary>
    /// Velocity carried between frames by SmoothDamp; it has to persist across calls for the
    /// smoothing to stay continuous.
    /// </summary>
    Vector3 vTargetVel = Vector3.zero;

    public float mortarAcc = 2f;
    public float missileAcc = 2f;

    bool reparentedWeapons = false;

    /// <summary>
    /// Extra height added to the aim point, indexed by mount slot 0 to 3.
    /// </summary>
    float[] AimHighOffset = new float[4];
    /// <summary>
    /// Maps the order in which weapons were found to their mount slot; it starts as the identity
    /// mapping.
    /// </summary>
    int[] weaponRemap = new int[] { 0, 1, 2, 3};

    static int animState_Strafe = Animator.StringToHash("Base Layer.Strafe");
    static int animState_Spawn = Animator.StringToHash("Base Layer.SPAWN");
    static int animState_SpawnB = Animator.StringToHash("Base Layer.SPAWNFIRSTFRAME");

    public override void InitialiseAction()
    {
        // Firing is switched off after base initialisation and is switched on again only in
        // EvaluateWeight and BrainAwakeUpdate while strafing. With clampHeight false,
        // ProjectileCreatedCallback leaves projectile heights alone.
        delaymin = delaymax = 0.0f;
        ownerBrain.SetOwnerBuilding(true);

        base.InitialiseAction();

        EnableFiring(false);
        clampHeight = false;
    }

    protected override int EvaluateWeight()
    {
        // Returns 0 (not selectable) when dead, outside SectionPlay, during either spawn state, or
        // outside Strafe. Otherwise it returns BACKGROUND.
        if (ownerBrain.isDead()) return 0;

        if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() != GunSquadGameController.GameMode.SectionPlay)
        {
            EnableFiring(false);
            return 0;
        }

        if (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_Spawn ||
             ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_SpawnB)
        {
            // reparentedWeapons is set only once a MECH_WEAPON child is found, so until then the
            // search repeats on each evaluation during the spawn states.
            if (!reparentedWeapons)
            {
                ReparentWeapons();
            }

            EnableFiring(false);
            return 0; //i.e. no need for brain to make this the current action
        }
        else
        {
            if (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash != animState_Strafe)
            {
                EnableFiring(false);
                return 0;
            }

            if (!firingEnabled)
            {
                EnableFiring(true);
            }
        }

        return (int)ActionWeights.BACKGROUND;
    }

    /// <summary>
    /// Left empty so the base class registers nothing; ReparentWeapons attaches the callbacks to
    /// each weapon it mounts.
    /// </summary>
    protected override void RegisterWeaponFireCallbacks()
    {
        //we will want to specify some weapon specific callbacks, these will be done within ReparentWeapons
    }

    private void ReparentWeapons()
    {
        string[] weaponNames = { "L_Turret", "R_Wrist_Prop", "R_Turret", "L_Wrist_Prop" };

        // A null is added for each mount not found, so slot indexes stay aligned with weaponNames:
        // 0 L_Turret, 1 R_Wrist_Prop, 2 R_Turret, 3 L_Wrist_Prop.
        List<Transform> slots = new List<Transform>();

        for (int m = 0; m < weaponNames.Length; ++m)
        {
            GameObject findMe = Helper.FindInChildren(ownerBrain.gameObject, weaponNames[m]);
            if (findMe)
            {
                slots.Add(findMe.transform);
            }
            else
            {
                slots.Add(null);
            }
        }


        int wpn_i = 0;
        int j = 0;

        if (ownerBrain != null && ownerBrain.spawnNode != null)
        {
            GameObject enemyRoot = ZALVATIA.SceneManager.GetPartition(PartitionID.Enemy);
            if (enemyRoot && wpn_i < slots.Count)
            {
                //find mech_weapon child
                foreach (Transform findMyWeapon in enemyRoot.transform)
                {
                    if (findMyWeapon.name.Contains("MECH_WEAPON"))
                    {
                        // The mount slot defaults to the order of discovery and is replaced by the
                        // spawnIndex of the weapon's spawn node. Example: if the second weapon
                        // found has spawnIndex 2, weaponRemap[1] becomes 2 and that weapon goes
                        // onto R_Turret.
                        j = wpn_i;

                        EnemyBaseController controller = findMyWeapon.GetComponent<EnemyBaseController>();
                        if (controller != null)
                        {
                            EnemyBrainSpawn spawnNode = (EnemyBrainSpawn)controller.spawnNode;
                            if (spawnNode != null)
                            {
                                j = spawnNode.spawnIndex;
                            }
                        }

                        weaponRemap[wpn_i] = j;

                        WeaponProjectile found = findMyWeapon.GetComponentInChildren<WeaponProjectile>(true);
                        if (found != null && slots[j] != null)
                        {
                            // The weapon is re-parented onto the mount and its local offset and
                            // rotation are reset, so it sits exactly at the mount point.
                            found.transform.parent = slots[j];
                            found.transform.localPosition = Vector3.zero;
                            found.transform.localRotation = Quaternion.identity;

                            found.onCreateProjectile += new WeaponProjectile.OnCreateProjectile(ProjectileCreatedCallback);
                            found.onCreateThrown += new WeaponProjectile.OnCreateThrown(ThrownCreatedCallback);

                            if (ownerBrain.ownerEnemyController != null &&
                                 ownerBrain.ownerEnemyController.weaponProjectileList != null)
                            {
                                ownerBrain.ownerEnemyController.weaponProjectileList.Add(found);
                            }

                            if (ownerBrain.ownerChar != null)
                            {
                                ownerBrain.ownerChar.weapon.Add(found.transform);
                            }

                            TargetMarker[] targeters = found.GetComponentsInChildren<TargetMarker>();
                            foreach (TargetMarker target in targeters)
                            {
                                if (target != null) 
                                {
                                    target.buildingOwner = ownerBrain.ownerBuilding;
                                    target.ownerObj = ownerBrain.gameObject;
                                }
                            }

                            HitInfoRedirector hitRedirect = Helper.GetOrAddComponent<HitInfoRedirector>(found);
                            if (hitRedirect != null)
                            {
                                hitRedirect.target = ownerBrain.gameObject;
                            }

                            // GRN, YEL and non-Beam PUR weapons aim 20 units above the target;
                            // other types keep an offset of 0.
                            if (found.name.Contains("GRN"))
                            {
                                AimHighOffset[j] = 20.0f;
                            }
                            else if(found.name.Contains("PUR"))
                            {
                                if (!found.name.Contains("Beam"))
                                {
                                    AimHighOffset[j] = 20.0f;
                                }
                            }
                            else if (found.name.Contains("YEL"))
                            {
                                AimHighOffset[j] = 20.0f;
                            }

                            //hide claws

                            Transform claws = found.transform.parent.FindChild("CLAW");
                            if (claws)
                                claws.gameObject.SetActive(false);
                        }
                        // The counter advances for every MECH_WEAPON child, even one with no
                        // WeaponProjectile or no mount.
                        ++wpn_i;
                        reparentedWeapons = true;
                    }
                }
            }

            if (reparentedWeapons)
            {
                PostWeaponAdd();
            }
        }
        
        //override flash tints
        AIAction_Hit act = (AIAction_Hit)ownerBrain.FindAIAction("hit");
        // The hit action's flash tint components are refreshed after mounting, so the attached
        // weapons are likely included. This happens even when no weapons were found.
        if (act != null)
        {
            act.UpdateFlashTintComponents(true);
        }

    }

    public override void BrainAwakeLateUpdate()
    {
        base.BrainAwakeLateUpdate();
    }

    protected override void AdjustAim()
    {
        //crazy slerp lag rotation for mech
        if (!updatedTargetPosition)
        {
            vCurrentTargetPosition = vTargetPosition;
            updatedTargetPosition = true;
        }

        // Follows the real target with a 0.5 second smoothing time, so the aim lags behind a
        // moving player.
        vCurrentTargetPosition = Vector3.SmoothDamp(vCurrentTargetPosition, vTargetPosition, ref vTargetVel, 0.5f);

        int i = 0;
        for (; i < ownerBrain.ownerChar.weaponProjectileList.Count; i++)
        {
            WeaponProjectile wp = ownerBrain.ownerChar.weaponProjectileList[i];
            if (wp != null)
            {
                #region frig adjust aim
                // Debug lines: red shows the smoothed target and black shows the raw target.
                for (float f = 0f; f < 1f; f += 0.2f)
                {
                    Debug.DrawLine(wp.transform.position, vCurrentTargetPosition + Vector3.up * f, Color.red);
                    Debug.DrawLine(wp.transform.position, vTargetPosition + Vector3.up * f, Color.black);
                }

                Vector3 vAimTarget = vCurrentTargetPosition;
                // The list index is mapped to a mount slot to pick the offset. Example: if
                // weaponRemap[0] is 1 and slot 1 holds a GRN weapon, the aim point is raised by
                // 20.
                vAimTarget.y += AimHighOffset[weaponRemap[i]];
                Quaternion aim = Quaternion.LookRotation(vAimTarget - wp.transform.position, Vector3.up);

                
                    // Outside Strafe the weapon eases back toward its mount's rotation at 0.1 per
                    // frame. While strafing it turns toward the target at 0.25 per frame.
                    if (ownerBrain && ownerBrain.ownerAnim && 
                        ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash 
                        != animState_Strafe)
                {
                    aim = wp.transform.parent.transform.rotation;
                    wp.transform.rotation = Quaternion.Slerp(wp.transform.rotation, aim, 0.1f);
                }
                else
                {
                    wp.transform.rotation = Quaternion.Slerp(wp.transform.rotation, aim, 0.25f);
                }
                #endregion
            }
        }
    }

    public override void BrainAwakeUpdate()
    {
        //toggle firing for aim lock
        EnableFiring(ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_Strafe);

        base.BrainAwakeUpdate();
    }

    private void ThrownCreatedCallback(WeaponThrown thrown, WeaponProjectile firer)
    {
        // Mortar-style shots are retargeted to the main player plus a random offset inside a
        // sphere of radius mortarAcc; with the default of 2, the offset is at most 2 units.
        firer.UpdateTargetPosition(AIBrainManager.mainPlayer.transform.position + UnityEngine.Random.insideUnitSphere * mortarAcc);
    }

    protected override void ProjectileCreatedCallback(Projectile projectile, WeaponProjectile firer)
    {
        // Replaces the base behaviour and applies the height clamp only when clampHeight is true,
        // which InitialiseAction turns off.
        if (projectile != null && ownerBrain != null && ownerBrain.spawnNode != null
          && clampHeight)
        {
            projectile.heightClamp = projectileHeightClamp;
        }
    }


    public override string ActionName()
    {
        return "AIAction_MechBossFire";
    }
    public override string ActionTokenName()
    {
        return "mechbossfire";
    }

    public override string ActionStatus()
    {
        return base.ActionStatus();
    }
}
