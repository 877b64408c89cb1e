/*
 * Drives a civilian that pops up, stays visible for a randomised time, may play an extra idle (the
 * taunt trigger) partway through, then hides and is removed once the hide animation nearly
 * finishes. InitialiseAction reads aggression from the owner's EnemyBaseController and sets both
 * timers. BrainActiveUpdate runs every frame and branches on whether the animator's base layer is
 * in the hide state.
 */
using System;
using UnityEngine;

public class AIAction_CivilianPopUp : AIAction
{
    public static int animID_SpawnTrigger = Animator.StringToHash("SpawnTrigger");

    public static int animID_HideTrigger = Animator.StringToHash("HideTrigger");

    public static int animID_ExtendedIdleTrigger = Animator.StringToHash("TauntTrigger");

    protected static int spawnAnimID = Animator.StringToHash("SpawnAnim");

    private static int animState_SpawnAnim = Animator.StringToHash("Base Layer.SpawnAnim");

    private static int animState_HideAnim = Animator.StringToHash("Base Layer.HideAnim");

    private float upTimer;

    private float extendedIdleTimer;

    private float totalUpTime = 4f;

    private float extendedIdleDelay = 2f;

    private float aggression = 1f;

    public System.Collections.Generic.List<int> spawnAnims = new System.Collections.Generic.List<int>();

    public bool instantOffscreen = true;

    public override void InitialiseAction()
    {
        base.InitialiseAction();
        EnemyBaseController enemyController = ownerBrain.GetComponent<EnemyBaseController>();
        aggression = enemyController.aggression;
        SetupTimers();
    }

    private void SetupTimers()
    {
        // Mathf.Lerp clamps aggression to 0..1, so the base up time is 3 to 5 seconds, and then up
        // to one more second is added. For example, aggression 0.5 gives 4, and a random 0.6 makes
        // it 4.6.
        totalUpTime = Mathf.Lerp(3f, 5f, aggression);
        totalUpTime += UnityEngine.Random.Range(0f, 1f);
        extendedIdleDelay = UnityEngine.Random.Range(2f, totalUpTime);
        // A delay past three quarters of the up time is pushed to 10000 seconds, so the extended
        // idle never fires before hiding. For example, a delay of 3.5 against an up time of 4.4
        // gives 0.795.
        if (extendedIdleDelay / totalUpTime > 0.75f)
        {
            extendedIdleDelay = 10000f;
        }
    }

    public override void LateInit()
    {
    }

    protected override int EvaluateWeight()
    {
        return (int)ActionWeights.COWER;
    }

    public bool inHide()
    {
        return ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_HideAnim;
    }

    public override void BrainActiveUpdate()
    {
        if (inHide())
        {
            if (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.95f)
            {
                ownerBrain.HandleRemoval();
            }
        }
        else
        {
            upTimer += Time.deltaTime;
            if (upTimer > totalUpTime)
            {
                // okToShoot gates the hide trigger so it is set only once. Later frames past the
                // up time just return until the hide state is entered.
                if (ownerBrain.okToShoot)
                {
                    ownerBrain.okToShoot = false;
                    ownerBrain.ownerAnim.SetTrigger(animID_HideTrigger);
                }
                return;
            }
            extendedIdleTimer += Time.deltaTime;
            if (extendedIdleTimer > extendedIdleDelay)
            {
                // Resetting lets the extended idle repeat after every delay while the civilian
                // stays up.
                extendedIdleTimer = 0f;
                ownerBrain.ownerAnim.SetTrigger(animID_ExtendedIdleTrigger);
            }
        }
    }

    public override string ActionName()
    {
        return "AIAction_CivilianPopUp";
    }

    public override string ActionTokenName()
    {
        return "civpopup";
    }

    public override string ActionStatus()
    {
        string status = base.ActionStatus();
        return status + string.Format("Time {0}/{1} ExtIdle {2}/{3}", upTimer, totalUpTime, extendedIdleTimer, extendedIdleDelay);
    }
}
