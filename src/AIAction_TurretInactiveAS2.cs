/*
 * Makes an inactive turret glance around by picking a random pitch and yaw after a random wait
 * between minDelay and maxDelay. The angles are taken relative to the spawn node's rotation, and
 * the turret's target is set ten units out along that direction. The range lists fill with
 * defaults if left empty, and only their first two entries are read. The action reports zero
 * weight and is removed when deactivated.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The action for the Enemy to Turrets
/// </summary>
public class AIAction_TurretInactiveAS2 : AIAction {
    private ActionScene ownerActionScene;				//< The controller for this Encounter shot
    private TurretController turretSetup;
    private float timer = 0f;
    public float minDelay = 2f;
    public float maxDelay = 5f;
    private Vector3 vAimDirection = Vector3.zero;
    /// <summary>
    /// The first two entries are the yaw range in degrees, so at least two are needed.
    /// </summary>
    public List<float> rotFacing = new List<float>();
    /// <summary>
    /// The first two entries are the pitch range. In Unity's Euler convention a positive x angle
    /// tips the aim down, so the defaults span 15 degrees down to 45 degrees up.
    /// </summary>
    public List<float> rotPitch = new List<float>();

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void InitialiseAction() {
        if (rotFacing.Count == 0)
        {
            rotFacing.Add(-45f);
            rotFacing.Add(45f);
        }

        if (rotPitch.Count == 0)
        {
            rotPitch.Add(15f);
            rotPitch.Add(-45f);
        }
        base.InitialiseAction();
        ownerBrain.SetRender(true);
        // The first glance also waits a random delay.
        timer = Random.Range(minDelay, maxDelay);

        if (ownerBrain && ownerBrain.spawnNode)
        {
            TurretController[] tcs = ownerBrain.GetComponentsInChildren<TurretController>();
            if (tcs != null && tcs.Length > 0)
            {
                turretSetup = tcs[0];
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override int EvaluateWeight () {
        return 0;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override bool RemoveActionOnDeactivate() {
        //No turret can ever be in two or more states, so state must be killed off when we switch one off
        return true;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void BrainAwakeUpdate() {
        timer -= Time.deltaTime;
        float aimDistance = 10f;
        if (timer <= 0f)
        {
            timer = Random.Range(minDelay, maxDelay);
            Quaternion vQ = Quaternion.Euler(Random.Range(rotPitch[0], rotPitch[1]), Random.Range(rotFacing[0], rotFacing[1]), 0f);
            // Offsets are applied in the spawn node's frame. For example, yaw 30 and pitch 0 aim
            // ten units ahead of the spawn node, turned 30 degrees to its right.
            vQ = ownerBrain.spawnNode.transform.rotation * vQ;
            vAimDirection = ((vQ * (Vector3.forward * aimDistance)));
            // The target is measured from the spawn node, while the debug line below starts at the
            // brain.
            turretSetup.vTargetPosition = ownerBrain.spawnNode.transform.position + vAimDirection;
            turretSetup.turrentControllerAlive = true;
        }

        Debug.DrawLine(this.ownerBrain.transform.position, this.ownerBrain.transform.position+vAimDirection, Color.cyan);

    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionName() {
        return "AIAction_TurretInactiveAS2";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionTokenName() {
        return "turretInactiveAS2";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionStatus() {
        return base.ActionStatus();
    }
}
