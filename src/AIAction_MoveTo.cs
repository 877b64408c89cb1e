/*
 * Walks or sprints the owner toward ownerBrain.vStandPos and settles it there. Each awake update
 * picks a stopping distance from the animator state and measures flat distance to the stand
 * position. Within range, it announces arrival once and lets the stop animation match the stand
 * point and angle. Otherwise it keeps turning toward the target while a moving state plays.
 * UpdateStop detects walk and sprint stop states, starts one MatchTarget per arrival, and cancels
 * any active match when the owner dies.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIAction_MoveTo : AIAction {

	/// <summary>
	/// Overwritten by CalculateCloseProximity whenever the current or next state has an entry in
	/// its table.
	/// </summary>
	public float closeProximity = 2f;
	private Vector3 vStopPoint = Vector3.zero;
	private float stopPointAngle = 0f;
	private Vector3 vPreviousPosition = Vector3.zero;
	/// <summary>
	/// Stays -1 until the first measurement; ActionStatus displays it.
	/// </summary>
	public float distanceToTarget = -1;
	private float stoppingValue = 0f;
    public float turnRate = 4;
    public float maxTurn = 12;
    /// <summary>
    /// Message_LocationReached fires only on entering range; the flag clears when out of range, so
    /// a later arrival fires it again.
    /// </summary>
    private bool locationReached = false;
    /// <summary>
    /// Ensures a single MatchTarget per stop, and lets death cancel a match that is running.
    /// </summary>
    private bool matchTargetInitialised = false;
    public bool initFacing = true;

    private Dictionary<int, float> stoppingDistances = new Dictionary<int, float>();

	public AIAction_MoveTo()
		: base() {

	}

	public static int walkStartState = Animator.StringToHash("Base Layer.WalkStart");
	public static int walkState = Animator.StringToHash("Base Layer.Walk");
    public static int walkStateB = Animator.StringToHash("Base Layer.WalkB");
	public static int walkStopState = Animator.StringToHash("Base Layer.WalkStop");
	public static int sprintStartState = Animator.StringToHash("Base Layer.SprintStart");
	public static int sprintState = Animator.StringToHash("Base Layer.Sprint");
	public static int sprintStopState = Animator.StringToHash("Base Layer.SprintStop");
    public static int stumbleState = Animator.StringToHash("Base Layer.Stumble");
    public static int sprintTurnState = Animator.StringToHash("Base Layer.SprintTurn");

	public static int animID_StopStartDir = Animator.StringToHash("StopStartDir");
	public static int animID_MoveMode = Animator.StringToHash("MoveMode");


    private static Dictionary<string, float> weaponAimAngleAdjust = new Dictionary<string, float>() {
		{"HandGun", 5f},
		{"HandThrownGrenade", 70f}
	};
	
	public override void InitialiseAction() {
		base.InitialiseAction();
		// Seeds the previous position so the first movement delta starts from where the owner
		// stands.
		vPreviousPosition = ownerBrain.ownerObject.transform.position;
		ownerBrain.ownerAnim.SetFloat(animID_StopStartDir, 0f);
	}

    public override void LateInit() {
        if (initFacing)
        {
            ownerBrain.ForceFacingTarget();
        }
    }

    public void CalculateCloseProximity() {
        // calculate AI's stopping distance for each stateI
        if (stoppingDistances.Count == 0) {
            stoppingDistances.Add(sprintState, 2.5f);
            stoppingDistances.Add(walkState, 0.3f);
            stoppingDistances.Add(walkStateB, 0.3f);
        }

        if (stoppingDistances.ContainsKey(ownerBrain.ownerChar.CurrentBaseState.nameHash)) {
            closeProximity = stoppingDistances[ownerBrain.ownerChar.CurrentBaseState.nameHash];
        } else if (stoppingDistances.ContainsKey(ownerBrain.ownerChar.NextBaseState.nameHash)) {
            closeProximity = stoppingDistances[ownerBrain.ownerChar.NextBaseState.nameHash];
        }
    }

    protected override int EvaluateWeight() {
        if (ownerBrain.isDead()) {
            return 0;
        }

        return (int)ActionWeights.BACKGROUND;
    }
	
	public override string ActionName() {
		return "AIAction_MoveTo";
	}
	
	public override string ActionTokenName() {
		return "moveto";
	}

    public override void BrainAwakeUpdate() {
        ownerBrain.SetRender(true);

        if (ownerBrain.isDead()) {
            return;
        }

        CalculateCloseProximity();

        // In range means 0 < distance <= closeProximity, so sitting exactly on the stand position
        // takes the not-reached branch.
        if (CalculateDistanceToTarget()) {
            // handle matching target when this is the first time
            if (!locationReached) {
                // The stand point and angle are snapshotted at arrival, so the stop match uses
                // them even if vStandPos moves later.
                vStopPoint = ownerBrain.vStandPos;
                stopPointAngle = ownerBrain.standPosAngle;

                ownerBrain.Message_LocationReached();
                locationReached = true;
                matchTargetInitialised = false;
            }

            var isStopping = UpdateStop();
        } else {
            locationReached = false;
            var isStopping = UpdateStop();

            // Turning happens only while a moving state plays and no stop is under way.
            if (!isStopping && inMove()) {
                UpdateRotation();
            }
        }
    }

    public virtual bool UpdateRotation() {
        var angleToDest = 0f;

        // scale turn rate by current move speed
        var maxTurnScale = Mathf.Clamp(ownerBrain.currentMoveSpeed / 2.5f, 0f, 1f);
        // multiply by delta time to normalize turning, if dt exceeds calculated turn then use the remainder  
        var turnDelta = Time.deltaTime * Mathf.Lerp(turnRate, maxTurn, maxTurnScale);

        ownerBrain.ownerChar.RotateTowardsDest(turnDelta, ownerBrain.vStandPos, out angleToDest);
        // True once RotateTowardsDest reports an angle under 5.
        return angleToDest < 5;
    }

    private bool inMove() {
        return (ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.walkState ||
            ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.walkStateB ||
            ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.sprintState ||
            ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.walkStartState ||
            ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.stumbleState ||
            ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.sprintTurnState);
    }
	
	public virtual bool UpdateStop()
	{		
		bool isStopping = false;

		// reset match target
		if (ownerBrain.isDead()) {
			if (matchTargetInitialised) {
				ownerBrain.ownerAnim.InterruptMatchTarget(false);
				matchTargetInitialised = false;
			}

			return false;
		}

		// A stop queued as the next state already counts as stopping, but matching starts only
		// once the stop state is current.
		if ((ownerBrain.ownerChar.NextBaseState.nameHash == AIAction_MoveTo.walkStopState || ownerBrain.ownerChar.NextBaseState.nameHash == AIAction_MoveTo.sprintStopState)) {
			isStopping = true;
		} else if ((ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.walkStopState || ownerBrain.ownerChar.CurrentBaseState.nameHash == AIAction_MoveTo.sprintStopState)) {
			isStopping = true;
			
			float matchMoveAmount = 0f;
			float direction = -ownerBrain.ownerAnim.GetFloat(AIAction_MoveTo.animID_StopStartDir);
			// With matchMoveAmount at 0, the rotation is simply stopPointAngle about the Y axis.
			float matchAngleAmount = stopPointAngle + (direction * matchMoveAmount);
			Quaternion matchRot = Quaternion.Euler(0f, matchAngleAmount, 0f);
			
			if (!matchTargetInitialised) {
				ownerBrain.ownerAnim.InterruptMatchTarget(false);
				// Any earlier match is cleared first. Root position and rotation are then matched
				// fully between 5% and 75% of the stop clip's normalized time.
				ownerBrain.ownerAnim.MatchTarget(vStopPoint, matchRot, AvatarTarget.Root, new MatchTargetWeightMask(Vector3.one, 1f), 0.05f, 0.75f);
				matchTargetInitialised = true;
			}
		}
		
		return isStopping;
	}
	
	private bool CalculateDistanceToTarget()
	{
		Vector3 faceDir = (ownerBrain.vStandPos - ownerBrain.ownerObject.transform.position);
		faceDir.y = 0f;
		
		Vector3 currMoveDir = ownerBrain.ownerObject.transform.position - vPreviousPosition;
		vPreviousPosition = ownerBrain.ownerObject.transform.position;
		
		// Height is dropped, so a point 3 m ahead and 1 m up measures 3 m.
		Vector3 diff = ownerBrain.vStandPos - ownerBrain.ownerObject.transform.position;
		diff.y = 0;
		
		distanceToTarget = diff.magnitude;
		return distanceToTarget <= closeProximity && distanceToTarget > 0f;
	}
	
	public override string ActionStatus() {
		return base.ActionStatus()
			+ string.Format("{0:0.00}m vs {1:0.00} {2:0.00}m/s\nStop{3:0.00}", distanceToTarget, closeProximity, ownerBrain.currentMoveSpeed, stoppingValue);
	}

	public enum MovementMode {
		/// <summary>
		/// Cower is -1; Idle through Run follow as 0 to 3.
		/// </summary>
		Cower = -1,
		Idle,
		StartStop,
		Walk,
		Run
	}
}
