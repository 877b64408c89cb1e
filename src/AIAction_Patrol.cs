/*
 * Drives an AI brain's patrol. On late initialisation it picks a first destination: a far point
 * straight ahead for long patrols or spawns without path nodes, otherwise the start transforms, a
 * random stand position or node 0, optionally after moving a PVP spawn onto a marker. While
 * active, non-PVP patrols count down an idle timer and start walking again when it runs out. Each
 * time the brain reports a location reached, the timer is reset, the character idles if time
 * remains, a stop-start turn direction is set, and the next stand position is requested.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIAction_Patrol : AIAction
{
    public float idleTimeOutCounter = 0.0001f;          // Time before we wander off to the next node
    public float idleRange;
    public float idleMin = 2f;
    /// <summary>
    /// Only a list of exactly two entries is used, as minimum and maximum idle seconds overriding
    /// idleMin and idleRange; any other count leaves those fields as set.
    /// </summary>
    public List<float> idle = new List<float>();
    public bool randomPath;
    public bool setStartPos = true;
    public bool isPVP = false;
    public string pvpPos = string.Empty;
    public int pointCount = -1;
    public int pointCounter = 0;
    public bool loop = false;
    public bool deleteAtEnd = true;
    public bool forceFacing = true;

    /// <summary>
    /// Stand angle saved on the last arrival, used by StartMove as the reference when leaving
    /// again.
    /// </summary>
    float currentStandPosAngle;

    public bool patrolLong;
    public static int animID_StopStartDir = Animator.StringToHash("StopStartDir");

    public override void InitialiseAction()
    {
        base.InitialiseAction();

        // With the timer at zero, IdleUpdate does nothing until an arrival resets it, unless
        // idleMin and idleRange are both zero.
        idleTimeOutCounter = 0f;
        ownerBrain.SetMovementMode(AIAction_MoveTo.MovementMode.Walk);
    }

    public override void LateInit()
    {
        // Update the variables as necessary
        if (idle.Count == 2)
        {
            idleMin = idle[0];
            // Example: idle = [2, 5] gives idleMin 2 and idleRange 3, so idle waits fall between 2
            // and 5 seconds.
            idleRange = idle[1] - idleMin;
        }

        if (patrolLong || ownerBrain.PathNodeCount() == 0)
        {
            // Aims 2000 units along the spawn node's forward, so the character walks straight
            // instead of following nodes.
            ownerBrain.SetMoveToPosition(ownerBrain.transform.position + ownerBrain.ownerChar.spawnNode.transform.forward * 2000);
            ownerBrain.ForceRotationToNextPoint();
            return;
        }

        if (setStartPos)
        {
            ownerBrain.SetInitialMoveToTransforms(randomPath);
        }
        else
        {
            if (isPVP)
            {
                // If no marker is found, the spawn node and its points keep their positions.
                InitialisePVPMovement();
            }

            if (randomPath)
            {
                ownerBrain.GetNextStandPos(randomPath, false, true);
            }
            else
            {
                ownerBrain.SetMoveToIndex(0);
            }

            if (forceFacing)
            {
                ownerBrain.ForceRotationToNextPoint();
            }
        }
    }

    private bool InitialisePVPMovement()
    {
        PVPEnemyTriggerMarker.Usage usage = PVPEnemyTriggerMarker.Usage.Normal;
        // Any other pvpPos, including empty, keeps the Normal usage.
        switch (this.pvpPos)
        {
            case "ranged": { usage = PVPEnemyTriggerMarker.Usage.Ranged; } break;
            case "midranged": { usage = PVPEnemyTriggerMarker.Usage.MidRange; } break;
            case "melee": { usage = PVPEnemyTriggerMarker.Usage.Melee; } break;
        }

        this.ownerBrain.pvpTriggerMarker = PVPEnemyTriggerMarkerManager.Instance.FindMeAMarker(usage);
        if (this.ownerBrain.pvpTriggerMarker != null && this.ownerBrain.spawnNode.positionPoints.Count >= 1)
        {
            Vector3 targetPos = this.ownerBrain.pvpTriggerMarker.transform.position;

            float spawnOffset = UnityEngine.Random.Range(3f, 5f);
            // Starts 3 to 5 units beside the marker; FromLeft uses negative right, so an offset of
            // 4 puts the start 4 units to the marker's left.
            Vector3 startPos = targetPos + (this.ownerBrain.pvpTriggerMarker.transform.right * (this.ownerBrain.pvpTriggerMarker.entryDirection == PVPEnemyTriggerMarker.EntryDirection.FromLeft ? -spawnOffset : spawnOffset));

            this.ownerBrain.transform.position = startPos;

            this.ownerBrain.spawnNode.transform.position = startPos;
            this.ownerBrain.spawnNode.positionPoints[0].transform.position = targetPos;
            // Point 0 is the marker itself; every later point sits 10 units further out on the
            // same side as the start.
            for (int p = 1; p < this.ownerBrain.spawnNode.positionPoints.Count; p++)
            {
                this.ownerBrain.spawnNode.positionPoints[p].transform.position = startPos + (this.ownerBrain.pvpTriggerMarker.transform.right * (this.ownerBrain.pvpTriggerMarker.entryDirection == PVPEnemyTriggerMarker.EntryDirection.FromLeft ? -10f : 10f));
            }

            return true;
        }

        return false;
    }
    protected override int EvaluateWeight()
    {
        return (int)ActionWeights.PATROL;
    }

    public override string ActionName()
    {
        return "AIAction_Patrol";
    }

    public override string ActionTokenName()
    {
        return "patrol";
    }

    public override string ActionStatus()
    {
        return base.ActionStatus() + string.Format("Idle {0:0.0}s point {1}/{2} ", idleTimeOutCounter, pointCounter, pointCount);
    }

    public void ResetIdleTimeOutCounter()
    {
        // Example: idleMin 2 and idleRange 3 draw a wait between 2 and 5 seconds.
        idleTimeOutCounter = Random.Range(idleMin, idleMin + idleRange);
    }

    private void IdleUpdate()
    {
        if (ownerBrain.moveMode == AIAction_MoveTo.MovementMode.Idle)
        {
            // This happens when under fire
            if ((idleTimeOutCounter > 0f) || (idleMin == 0f && idleRange == 0f))
            {
                // While a fire animation plays during idling, aim keeps tracking the fire
                // position.
                if ((ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_Fire) ||
                    (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Fire.animState_FireB))
                {
                    ownerBrain.AdjustAimToTargetPoint(ownerBrain.vFireAtPos, 1.0f, 0.4f);
                }

                // When both idle values are zero the reset returns 0, so every frame passes
                // through StartMove.
                idleTimeOutCounter -= Time.deltaTime;
                if (idleTimeOutCounter <= 0f)
                {
                    ResetIdleTimeOutCounter();
                    StartMove();
                }
            }
        }
    }

    void StartMove()
    {
        // Closer than 1 unit (squared distance below 1) StartMove returns and the character stays
        // idle until the next timeout.
        Vector3 vDir = ownerBrain.vStandPos - ownerBrain.ownerChar.transform.position;

        // Avoid movement jitters
        if (vDir.sqrMagnitude < 1.0f)
            return;

        // Get the angle between dir and standPos
        float ang1 = Mathf.Atan2(vDir.x, vDir.z) * 57.29578f;
        // Atan2(x, z) gives a yaw in degrees from +Z, the same convention as eulerAngles.y;
        // leaving uses a 50 degree threshold, arriving uses 30.
        SetStopStartAngle(ang1, currentStandPosAngle, 50f);

        ownerBrain.SetMovementMode(AIAction_MoveTo.MovementMode.Walk);
    }

    public override void BrainUpdate()
    {
    }

    public override void BrainActiveUpdate()
    {
        if( isPVP == false )
        {
            IdleUpdate();
        }
    }

    void SetStopStartAngle(float ang1, float ang2, float straightThreshold)
    {
        // Already in a walk or walk-stop state, no turn is requested.
        if ((ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.walkState) ||
            (ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.walkStateB) ||
            (ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.walkStopState))
        {
            ownerBrain.ownerAnim.SetFloat(animID_StopStartDir, 0f);
            return;
        }
        // Get the angle between ang1 and ang2
        float angleDiff = ang1 - ang2;

        // Get the angle between -180 and 180
        if (angleDiff > 180)
        {
            // Wraps into -180..180: yaw 350 against 10 gives 340, then -20, which is within the
            // threshold and yields 0.
            angleDiff -= 360f;
        }
        else if (angleDiff < -180f)
        {
            angleDiff += 360f;
        }
        // Example: 90 against 0 with threshold 50 sets -1; -90 would set 1.
        if (angleDiff > straightThreshold)
        {
            ownerBrain.ownerAnim.SetFloat(animID_StopStartDir, -1.0f);
        }
        else if (angleDiff < -straightThreshold)
        {
            ownerBrain.ownerAnim.SetFloat(animID_StopStartDir, 1f);
        }
        else
        {
            ownerBrain.ownerAnim.SetFloat(animID_StopStartDir, 0f);
        }
    }

    public override void Message_LocationReached(bool lastNode)
    {
        ResetIdleTimeOutCounter();
        if(lastNode)
        {
            if(deleteAtEnd)
            {
                ownerBrain.HandleRemoval();
            }
            else if( loop == false && randomPath == false )
            {
                // Holds at the final node for 3600 seconds before IdleUpdate would move it again.
                idleTimeOutCounter = 3600f;
            }
        }

        // Runs after HandleRemoval too, since the removal branch does not return.
        if( idleTimeOutCounter > 0 )
            ownerBrain.SetMovementMode(AIAction_MoveTo.MovementMode.Idle);

        // Compares the current yaw with the stand angle to choose the stopping turn.
        SetStopStartAngle(ownerBrain.ownerChar.transform.rotation.eulerAngles.y, ownerBrain.standPosAngle, 30f);
        currentStandPosAngle = ownerBrain.standPosAngle;

        if( isPVP == false )
        {
            // PVP patrols never request a further stand position here, so they stop at the end of
            // their marker path.
            ownerBrain.GetNextStandPos(randomPath, loop, true);
        }
    }
}
