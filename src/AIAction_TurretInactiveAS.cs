/*
 * Sweeps an inactive turret's yaw back and forth on a sine wave centred on the direction opposite
 * its spawn node. Each instance gets a random start phase and a slightly randomised speed. It
 * reports zero weight on every evaluation and is removed when deactivated.
 */
using UnityEngine;

/// <summary>
/// The action for the Enemy to Turrets
/// </summary>
public class AIAction_TurretInactiveAS : AIAction {
	private ActionScene ownerActionScene;				//< The controller for this Encounter shot
    private TurretController turretSetup;
    /// <summary>
    /// Half-width of the sweep, in degrees, on either side of startRot.
    /// </summary>
    private float maxRot = 45f;
    private float turnRate = 0.5f;
    private float turnRateRandom = 0.01f;
    private float timer = 0f;
    private float startRot = 0f;
    private BuildingController ownerBuilding;
    private bool ownerBuildingAwake = false;

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void InitialiseAction() {
        base.InitialiseAction();
        ownerBrain.SetRender(true);
        // Random phase of 0 to 1000 radians into the sine.
        timer = Random.Range(0f, 1000f);
        // The turn rate becomes 0.5 plus a value in [-0.01, 0.01], for example 0.507.
        turnRateRandom = Random.Range(-turnRateRandom, turnRateRandom);
        turnRate += turnRateRandom;
        // The centre of the sweep faces away from the spawn node: a spawn yaw of 90 gives 270.
        startRot = ownerBrain.spawnNode.transform.eulerAngles.y + 180f;

        if (ownerBrain && ownerBrain.spawnNode)
        {
            TurretController[] tcs = ownerBrain.GetComponentsInChildren<TurretController>();
            if (tcs != null && tcs.Length > 0)
            {
                turretSetup = tcs[0];
            }
            EnemyBrainSpawn spawnNode = ownerBrain.spawnNode as EnemyBrainSpawn;
            if (spawnNode)
                ownerBuilding = spawnNode.buildingOwner;
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override int EvaluateWeight () {
        ownerBrain.SetRender(true);
        if (ownerBrain.isDead())
            return 0;

        return 0;        
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override bool RemoveActionOnDeactivate() {
        //No turret can ever be in two or more states, so state must be killed off when we switch one off
        return true;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void BrainAwakeUpdate() {
        timer += turnRate * Time.deltaTime;
        // Yaw swings between startRot - maxRot and startRot + maxRot. With startRot at 270 the
        // range is 225 to 315, and one full cycle takes about 2π / 0.5 ≈ 12.6 seconds.
        float sinVal = Mathf.Sin(timer) * maxRot + startRot;
        Quaternion vQ = Quaternion.Euler(0f, sinVal, 0f);
        // The rotation is set absolutely, so any pitch or roll on the brain is replaced.
        ownerBrain.transform.rotation = vQ;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionName() {
        return "AIAction_TurretInactiveAS";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionTokenName() {
        return "turretInactiveAS";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionStatus() {
        return base.ActionStatus();
    }


}
