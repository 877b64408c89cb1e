/*
 * Deploys mines once: when the camera is in Shooter mode and not blending, the enemy controller's
 * first weapon fires a single shot and the building is notified. The projectile-creation handler
 * is attached before firing, so the created projectile's ActivateByLevel child gets the spawn
 * node's spawnIndex.
 */
using UnityEngine;

/// <summary>
/// The action for the Enemy to Turrets
/// </summary>
public class AIAction_TurretMineDeployer : AIAction {
    private bool hasDeployed;
    public WeaponProjectile weaponProjectile = null;

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void InitialiseAction() {
        base.InitialiseAction();
        ownerBrain.normaliseCalcFrom = AIBrain.NormalisedCalc.FromFeet;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
	public override void BrainAwakeUpdate()
	{
		if (CameraManager.GetMode() == CameraManager.CameraMode.Shooter && !CameraManager.Instance.IsBlending())
		{
			DeployMines();
		}
	}

	//------ ------ ------ ------ ------ ------ ------ ------ ------ ------
	private void DeployMines()
	{
        // After one successful shot, later updates do nothing.
        if (hasDeployed)
            return;

        BuildingController bc2 = ownerBrain.ownerBuilding;
        // A building that cannot fire yet defers deployment; hasDeployed stays false, so the next
        // qualifying update tries again.
        if (bc2 != null && !bc2.TurretCanFire())
            return;

        // With no usable first weapon, hasDeployed stays false and each update retries.
        if (ownerBrain.ownerEnemyController.weaponProjectileList.Count > 0)
        {
            WeaponProjectile weaponProjectile = ownerBrain.ownerEnemyController.weaponProjectileList[0];
            if (weaponProjectile != null)
            {
                // Hooked before FireSingle so the handler sees the projectile this shot creates.
                weaponProjectile.onCreateProjectile += ProjectileCreatedCallback;
                weaponProjectile.FireSingle(Vector3.zero);
                if (bc2 != null)
                    bc2.OnTurretFire();
                hasDeployed = true;
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected void ProjectileCreatedCallback(Projectile projectile, WeaponProjectile firer)
    {
        if(projectile != null)
        {
            // Inactive children are searched too.
            ActivateByLevel ablChild = projectile.GetComponentInChildren<ActivateByLevel>(true);
            if (ablChild != null && ownerBrain.spawnNode != null)
            {
                EnemyBrainSpawn enemyBrainSpawn = ownerBrain.spawnNode as EnemyBrainSpawn;
                if (enemyBrainSpawn != null)
                {
                    ablChild.SetActivationLevel(enemyBrainSpawn.spawnIndex);
                }
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override int EvaluateWeight () {
        // Returns the background weight on every evaluation.
        return (int)ActionWeights.BACKGROUND;
	}

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionName() {
        return "AIAction_TurretMineDeployer";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionTokenName() {
        return "turretminedeployer";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionStatus() {
        string textLine = string.Format("");
        return base.ActionStatus() + " " + textLine;
    }

}
