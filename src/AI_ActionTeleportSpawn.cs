/*
 * Intro action for a teleport-spawned enemy. InitialiseAction resets a short timer and the effect
 * flag. EvaluateWeight keeps the action at INTRO weight until the timer runs out, then returns -1.
 * PostWeaponAdd sets layers, crouch animation and target tint once weapons exist. The first
 * LateUpdateFromBrain spawns the pooled spawn effect tinted to the character's damage element.
 */
using UnityEngine;

public class AI_ActionTeleportSpawn : AIAction
{
    /// <summary>
    /// Countdown in seconds. It is reset to 0.05 on every initialisation and drained by
    /// EvaluateWeight.
    /// </summary>
    private float exittimer = 0.05f;
    private bool spawnTeleportEffect = true;
    /// <summary>
    /// Animator parameter hashes computed once for all instances.
    /// </summary>
    public static int animVar_CrouchFire = Animator.StringToHash("CrouchFire");
    public static int animVar_BumpStart = Animator.StringToHash("BumpStart");

    public override void InitialiseAction()
    {
        this.exittimer = 0.05f;
        base.InitialiseAction();
        // Rearms the spawn effect so each initialisation shows it once.
        this.spawnTeleportEffect = true;
    }

    protected override bool RemoveActionOnDeactivate()
    {
        return true;
    }

    public override void PostWeaponAdd()
    {
        Helper.SetLayer(this.ownerBrain.gameObject, 9, true);
        EnemyBaseSpawn enemyBaseSpawn = this.ownerBrain.ownerChar.spawnNode as EnemyBaseSpawn;
        // Crouch and animation setup runs only when the spawn node is an EnemyBaseSpawn.
        if (enemyBaseSpawn)
        {
            float val = 0f;
            if (enemyBaseSpawn.crouchState == EnemyBaseSpawn.CrouchState.AlwaysCrouch)
            {
                val = 1f;
            }
            else
            {
                if (enemyBaseSpawn.crouchState == EnemyBaseSpawn.CrouchState.CanCrouch)
                {
                    // Range(0, 100) gives 0 to 99, so values 0 to 49 give 1 (crouch) and the rest
                    // give 0, an even chance. Other crouch states leave 0.
                    val = ((UnityEngine.Random.Range(0, 100) >= 50) ? 0f : 1f);
                }
            }
            if (this.ownerBrain.ownerAnim != null)
            {
                this.ownerBrain.ownerAnim.SetFloat(AI_ActionTeleportSpawn.animVar_CrouchFire, val);
                // The crouch float is set before the BumpStart trigger, so the value is in place
                // when the trigger fires.
                this.ownerBrain.ownerAnim.SetTrigger(AI_ActionTeleportSpawn.animVar_BumpStart);
            }
        }

        TintChildMaterials tintChildMaterials = this.ownerBrain.GetComponentInChildren<TintChildMaterials>();
        if (tintChildMaterials != null)
        {
            tintChildMaterials.isActiveTarget = true;
        }
        if (this.ownerBrain != null && this.ownerBrain.ownerEnemyController != null && this.ownerBrain.ownerEnemyController.weaponProjectileList != null)
        {
            // Each non-null projectile in the enemy's list gets layer 18.
            for (int i = 0; i < this.ownerBrain.ownerEnemyController.weaponProjectileList.Count; i++)
            {
                WeaponProjectile weaponProjectile = this.ownerBrain.ownerEnemyController.weaponProjectileList[i];
                if (weaponProjectile != null)
                {
                    Helper.SetLayer(weaponProjectile.gameObject, 18, true);
                }
            }
        }
    }

    public override void LateUpdateFromBrain()
    {
        if (this.spawnTeleportEffect)
        {
            GameObject aIBrainPrefab = MonoSingleton<GameResourceHolder>.Instance.GetAIBrainPrefab("VFXSpawn");
            if (aIBrainPrefab != null)
            {
                GameObject gameObject = ZALVATIA.SceneManager.ObjectPools.Instantiate(aIBrainPrefab, this.ownerBrain.transform.position, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.VFX), false);
                if (gameObject != null)
                {
                    MaterialColorTintMessage component = gameObject.GetComponent<MaterialColorTintMessage>();
                    if (component != null)
                    {
                        DamageHandlerBase.DamageElement damageElement = this.ownerBrain.ownerChar.damageHandlerRef.GetDamageElement();
                        component.SetElement(damageElement);
                    }
                }
            }
            // Cleared even when the prefab or instance is missing, so the spawn is tried only once
            // per initialisation.
            this.spawnTeleportEffect = false;
        }
        base.LateUpdateFromBrain();
    }

    protected override int EvaluateWeight()
    {
        // Drains the timer on every weighing call. At 60 fps, with about 0.0167 s per frame, it
        // returns -1 on roughly the third or fourth call.
        this.exittimer -= Time.deltaTime;
        if (this.exittimer <= 0f)
        {
            return -1;
        }
        return (int)ActionWeights.INTRO;
    }

    public override string ActionName()
    {
        return "AI_ActionTeleportSpawn";
    }

    public override string ActionTokenName()
    {
        // Short token for this action, distinct from the full name above.
        return "teleport";
    }
}
