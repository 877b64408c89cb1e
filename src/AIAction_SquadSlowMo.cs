/*
 * Drives the HUD slow-motion flag for the active squad member. Each tick EvaluateWeight walks a
 * chain of checks: squad dead, not the active member, brain dead, route-following camera, slow-mo
 * disallowed, not in section play, forced full speed, or owner building destroyed. Every check
 * except the active-member one switches slow motion off before returning weight 0; if all pass it
 * returns BACKGROUND. BrainAwakeUpdate then asks for slow motion, which UpdateSlowMotionSettings
 * grants only while the shared pressedThisCoverPoint flag is latched and InteractBattle is not
 * pressed on that tick.
 */
using UnityEngine;

public class AIAction_SquadSlowMo : AIAction_SquadMember
{
    public float timeScaleSlow = 0.05f;
    public float timeScaleRateUp = 0.05f;
    public float timeScaleRateDown = 0.15f;

    private bool slowMoActive = false;

    private float timeScale = 1f;
    private float timeScaleTarget = 0.05f;
    private int intermittentUpdate = 0;

    /// <summary>
    /// Static, so one latched press is shared by every squad member. It is set by an InteractBattle
    /// press and cleared by OnNewCoverPoint or a forced full-speed request.
    /// </summary>
    public static bool pressedThisCoverPoint = false;

    public override void InitialiseAction()
    {
        base.InitialiseAction();

        intermittentUpdate = 0;
        HUD_UI2D.ForceSlowMoOff(false);
    }

    protected override int EvaluateWeight()
    {
        if( MonoSingletonAuto<SquadController>.Instance.IsSquadDead(false) )
        {
            UpdateSlowMotionSettings(false);
            return 0;
        }
        
        // Members that aren't active return here without touching the HUD, so they never switch
        // slow motion off through this branch.
        if( IsActiveSquadMember() == false )
        {
            return 0;
        }

        if (ownerBrain.isDead())
        {
            UpdateSlowMotionSettings(false);
            return 0;
        }

        if ( CameraManager.GetMode() == CameraManager.CameraMode.FollowRoute )
        {
            UpdateSlowMotionSettings(false);
            return 0;
        }

        if (MonoSingletonAuto<SquadController>.Instance.GetSlowMoAllowed() == false)
        {
            UpdateSlowMotionSettings(false);
            return 0;
        }

        if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() != GunSquadGameController.GameMode.SectionPlay)
        {   // not in section
            UpdateSlowMotionSettings(false);
            return 0;
        }

        if (HUD_UI2D.ForceFullSpeed() == true)
        {
            pressedThisCoverPoint = false;

            UpdateSlowMotionSettings(false);
            return 0;
        }

        if (ownerBrain != null && ownerBrain.ownerBuilding != null)
        {
            if (ownerBrain.ownerBuilding.Destroyed || ownerBrain.ownerBuilding.Destroying)
            {
                UpdateSlowMotionSettings(false);
                return 0;
            }
        }

        return (int)ActionWeights.BACKGROUND;
    }

    public override void BrainAwakeUpdate()
    {
        UpdateSlowMotionSettings(true);
    }

    void UpdateSquadHUDPosition()
    {
        Camera _cam = CameraManager.GetMainCamera();
     
        Vector3 location = _cam.WorldToScreenPoint(ownerBrain.transform.position);
        // Screen points have their origin at the bottom-left, so y is flipped to count down from
        // the top for the HUD.
        HUD_UI2D.SetSquadSelectScreenPosition(location.x, Screen.height - location.y);
    }

    public void UpdateSlowMotionSettings( bool toSlowMo = true )
    {
        #region Scene Tutorial
        // Latches a press whenever slow motion is wanted, and also during onboarding level 1 even
        // when it isn't. The |= keeps an earlier press until something clears the flag.
        if( toSlowMo == true || HUD_UI2D.onBoardingLevel == 1 )
        {
            pressedThisCoverPoint |= AIBrain.Press(AIBrain.AIControllerInput.InteractBattle);
        }
        #endregion

        // Full speed holds on the tick the button is pressed, whenever slow motion isn't wanted,
        // and until a press is latched. On the first press the flag latches above but this test
        // still turns slow motion off, so slow motion starts on a later tick.
        if( AIBrain.Press(AIBrain.AIControllerInput.InteractBattle) == true || toSlowMo == false || pressedThisCoverPoint == false)   
        {
            HUD_UI2D.SetSlowMotion( false );

            // In onboarding level 1 the squad-select marker keeps following the member at full
            // speed. The counter runs 0 → -1 (refresh, reset to 1) → 0 → -1 (refresh), so the
            // marker refreshes on every second call.
            if( HUD_UI2D.onBoardingLevel == 1 )
            {
                intermittentUpdate--;
                if( intermittentUpdate < 0 )
                {
                    UpdateSquadHUDPosition();
                    intermittentUpdate = 1;
                }
            }

        }
        else
        {
            UpdateSquadHUDPosition();
            HUD_UI2D.SetSlowMotion(  true );
        }
    }

    public override void OnNewCoverPoint(BuildingController buildingController)
    {
        // Allow next cover press to reveal heroes and go into slow mo
        pressedThisCoverPoint = false;
    }

    public override string ActionName()
    {
        return "AIAction_SquadSlowMo";
    }

    public override string ActionTokenName()
    {
        return "squadslowmo";
    }

    public override string ActionStatus()
    {
        return string.Format("{0}\n{1}->{2} rate +{3} -{4}", base.ActionStatus(), timeScale, timeScaleTarget, timeScaleRateUp, timeScaleRateDown);
    }
}
