/*
 * Strafing movement. Each UpdateRotation call turns the character toward vFireAtPos and, when
 * trackTarget is set, adjusts its aim there. It also feeds a smoothed left/right and forward/back
 * blend to the animator so the character moves toward vStandPos while facing its target.
 * UpdateStop always returns false, so this action never reports that it has stopped.
 */
using UnityEngine;

public class AIAction_Strafe : AIAction_MoveTo
{
    public bool trackTarget = false;
    public float turnSpeed = 0.05f;
    float trackWeight = 1f;

    protected static int animVAR_StrafeDir = Animator.StringToHash("StrafeDir");

    protected static int animVAR_DirLR = Animator.StringToHash("DirLR");
    protected static int animVAR_DirFB = Animator.StringToHash("DirFB");

    float dotFacing = 0.0f;

    bool initialFacingSet = false;
    float strafeFacing = 0.0f;
    float speed = 0f;
    Vector3 vDeltaLerp = Vector3.zero;

    public override void LateInit()
    {
        ownerBrain.vFireAtPos = AIBrainManager.vPlayerPos_Target;
    }

    void UpdateStrafeMovement2D()
    {
        // The stand position is converted into the character's local space, so x drives DirLR and
        // z drives DirFB.
        Vector3 vGoal = ownerBrain.ownerChar.transform.InverseTransformPoint(ownerBrain.vStandPos);
        vGoal.y = 0f;
        float sqrMagnitude = vGoal.sqrMagnitude;
        float _VALUE = 0f;
        // A squared distance of 0.1 is about 0.32 units. Inside that, the target speed is 0 and
        // the blend eases toward idle.
        if (sqrMagnitude > 0.1f)
        {
            _VALUE = 1f;
        }
        vGoal.Normalize();
        // Direction and speed both close turnSpeed of the remaining gap per call. At 0.05, speed
        // goes 0 → 0.05 → 0.0975 while moving.
        vDeltaLerp = Vector3.Lerp(vDeltaLerp, vGoal, turnSpeed);

        speed = Mathf.Lerp(speed, _VALUE, turnSpeed);

        ownerBrain.ownerAnim.SetFloat(animVAR_DirLR, vDeltaLerp.x*speed);
        ownerBrain.ownerAnim.SetFloat(animVAR_DirFB, vDeltaLerp.z*speed);
    }

    public override bool UpdateRotation()
    {
        //Rotate towards move to direction
        float _dot = 0f;
        float speed = 1000f;
        // This local speed hides the field of the same name. The field is used only by the blend
        // in UpdateStrafeMovement2D.
        ownerBrain.ownerChar.RotateTowardsDest(speed, ownerBrain.vFireAtPos, out _dot);

        // the ai brain looks at the target position, if trackTarget is true
        if ( trackTarget == true )
        {
            ownerBrain.AdjustAimToTargetPoint(ownerBrain.vFireAtPos, trackWeight, 0.4f);
        }

        UpdateStrafeMovement2D();

        // just for now return whether instantly face the correct direction
        // once they have, just stop rotating
        return _dot < 5f;
    }

    public override bool UpdateStop()
    {
        return false;
    }

    public override string ActionName()
    {
        return "AIAction_Strafe";
    }

    public override string ActionTokenName()
    {
        return "strafe";
    }

    public override string ActionStatus()
    {
        string _str = base.ActionStatus()+ string.Format("Dist{0:0.00}m dot{1:0.00}", distanceToTarget, dotFacing);
        return _str;
    }
}
