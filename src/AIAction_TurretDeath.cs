/*
 * Runs a turret brain's death. InitialiseAction caches the first TurretController and, when the
 * spawn node is an EnemyBrainSpawn, that node's building owner. Each evaluation forces rendering
 * on and returns 0 for brains already Dead or in the front end. On a tick where isDead() is true,
 * it runs the death sequence. It signals the action scene and the building, ends the first
 * projectile weapon's fire, spawns destroyed VFX, removes the brain and clears its health bar,
 * then returns DEATH weight.
 */
using UnityEngine;

public class AIAction_TurretDeath : AIAction
{
	public bool debris = true;

    private ActionScene ownerActionScene = null;
    private BuildingController ownerBuilding = null;
    protected TurretController turretSetup = null;

    public override void InitialiseAction()
    {
        base.InitialiseAction();

        if (ownerBrain != null && ownerBrain.spawnNode != null)
        {
            // Get the control type and assign it
            TurretController[] _foundTurretControllers = ownerBrain.GetComponentsInChildren<TurretController>();
            if (_foundTurretControllers != null && _foundTurretControllers.Length > 0)
            {
                turretSetup = _foundTurretControllers[0];
            }

            EnemyBrainSpawn ebs = ownerBrain.spawnNode as EnemyBrainSpawn;
            if (ebs != null)
            {
                ownerBuilding = ebs.buildingOwner;
            }
        }
    }

    protected override int EvaluateWeight()
    {
        // Runs before any check, so rendering is set on every evaluation, alive or dead.
        ownerBrain.SetRender(true, false);

        	// could put fancy destruction animation stuff here...
        if( ownerBrain.aliveState == GunSquadGameController.AliveState.Dead )
        {
            return 0;
        }

        if (ownerBrain.aliveState == GunSquadGameController.AliveState.FrontEnd)
        {
            return 0;
        }

        if( ownerBrain.isDead() ==  true )
        {
			if( ownerBrain.ownerEnemyController != null)
			{
				ownerBrain.ownerEnemyController.SignalActionSceneOnDeath();
			}

            if (ownerBrain.ownerBuilding != null)
            {
                ownerBrain.ownerBuilding.OnEnemyDeath(ownerBrain.ownerEnemyController);
            }
			
			WeaponProjectile	_weaponProj = ownerBrain.ownerChar.weaponProjectileList[0];
			
			if( _weaponProj != null )
			{
	            _weaponProj.EnemyFireReallyEnd();
			}

            if (turretSetup)
            {
                // debris is passed through to choose how the destroyed effect is built.
                turretSetup.CreateDestroyedVFX(debris);
            }

            ownerBrain.HandleRemoval();
            
            if (ownerBrain.ownerChar.healthComponent)
            {
                ownerBrain.ownerChar.healthComponent.ClearHealthBar();
            }

            return (int)ActionWeights.DEATH;
        }

        return 0;
    }

    public override void BrainAwakeUpdate()
    {

    }

    public override string ActionName()
    {
        return "AIAction_TurretDeath";
    }

    public override string ActionTokenName()
    {
        return "turretdeath";
    }

    public override string ActionStatus()
    {
        return string.Format("{0}", base.ActionStatus());
    }
}
