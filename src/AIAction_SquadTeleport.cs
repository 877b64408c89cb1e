/*
 * Swaps squad members in and out with a short timed teleport. A brain that is still marked active
 * but is no longer the active squad member teleports out. It keeps recording its position into the
 * static swapPosition for 0.125 s, then deactivates and is parked behind the active building. An
 * inactive brain that becomes the active member teleports in: it waits 0.125 s with slow motion
 * disallowed, then appears at swapPosition. The static fields are shared by all members, so values
 * written by one member are read by another.
 */
using UnityEngine;

using ZALVATIA;

public class AIAction_SquadTeleport : AIAction_SquadMember
{
    private static bool foundActive = false;

    /// <summary>
    /// Hand-off point shared across members. The active member refreshes it on each evaluation and
    /// during its teleport-out countdown, and the incoming member is moved here when its countdown
    /// ends.
    /// </summary>
    private static Vector3 swapPosition = Vector3.zero;

    private float teleportTimer = 0f;

    private static DamageHandlerBase.DamageElement damageElementTarget = DamageHandlerBase.DamageElement.Undefined;
    private static GameObject teleportObj = null;

    /// <summary>
    /// Set when the outgoing member left because it was no longer alive. The next member to
    /// teleport in consumes it.
    /// </summary>
    private static bool teleportFromDeath = false;
    private AIAction_SquadHit squadHit = null;
    public float iT = 1.5f;
    
    private enum TeleportState
    {
        None = -1,
        TeleportingIN,
        TeleportingOUT,
    }

    private TeleportState State = TeleportState.None;

    public override void InitialiseAction()
    {
        base.InitialiseAction();

        foundActive = false;
        squadHit = (AIAction_SquadHit)ownerBrain.FindAIAction("squadhit");
    }

    protected override int EvaluateWeight()
    {
        if (State != TeleportState.None)
        {
            // Intermediate Action (don't fight)
            return (int)ActionWeights.BACKGROUND;
        }
        
        if (IsActiveSquadMember() == true)
        {
            swapPosition = ownerBrain.transform.position;
        }
       
        return (int)ActionWeights.BACKGROUND;
    }

    void Activate_TeleportOut()
    {
        foundActive = true;

        swapPosition = ownerBrain.transform.position;

        teleportTimer = 0.125f;
        State = TeleportState.TeleportingOUT;

        StopFiringWeapons();
    }

    void Activate_TeleportIn()
    {
        // The incoming member's damage element is stored in the static field. Whichever member
        // next runs TeleportingOUT uses it once to tint the swap effect.
        damageElementTarget = ownerBrain.ownerChar.damageHandlerRef.GetDamageElement();

        teleportTimer = 0.125f;
        State = TeleportState.TeleportingIN;

        // SAYS SQUAD USED him
        MonoSingletonAuto<MissionManager>.Instance.mission_sqdused[squadIndex]++;

        if (teleportFromDeath == true)
        {
            if (squadHit == null)
            {
                squadHit = (AIAction_SquadHit)ownerBrain.FindAIAction("squadhit");
            }

            if (squadHit != null)
            {
                // squadHit.t receives iT, which defaults to 1.5. The flag clears only when a
                // squadhit action exists; otherwise it stays set for a later teleport-in.
                squadHit.t = iT;
                teleportFromDeath = false;
            }
        }
    }

    void CreateTeleportEffect()
    {
        // The effect comes from the object pool under the VFX partition and is tinted only if it
        // carries a MaterialColorTintMessage.
        GameObject prefab = MonoSingleton<GameResourceHolder>.Instance.GetAIBrainPrefab("VFXSquadSwap");
        if (prefab != null)
        {
            teleportObj = SceneManager.ObjectPools.Instantiate(prefab, ownerBrain.transform.position, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX), false);
            if (teleportObj != null)
            {
                MaterialColorTintMessage colorTint = teleportObj.GetComponent<MaterialColorTintMessage>();
                if (colorTint != null)
                {
                    colorTint.SetElement(damageElementTarget);
                }
            }
        }
    }

    void TeleportingIN()
    {
        StopFiringWeapons();
        StopStrafeAnimations();

        if (teleportTimer > 0.0f)
        {
            // Slow motion stays disallowed for the whole 0.125 s countdown and is allowed again on
            // the tick the member appears.
            MonoSingletonAuto<SquadController>.Instance.SetSlowMoAllowed(false);

            teleportTimer -= Time.deltaTime;
        }
        else
        {
            MonoSingletonAuto<SquadController>.Instance.SetSlowMoAllowed(true);
            
            ownerBrain.iAmActive = true;
            // The member is moved only once the countdown ends, to the last position the outgoing
            // member recorded.
            ownerBrain.transform.position = swapPosition;

            State = TeleportState.None;
        }
    }

    void PositionOffscreen()
    {   // some way away from the pc
        BuildingController activeBuilding = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);

        if (activeBuilding != null)
        {
            // Parks the brain 30 units behind the squad positioner along its forward axis and
            // disables it. With no active building, the brain keeps its position and stays
            // enabled.
            ownerBrain.transform.position = (activeBuilding.squadPositioner.transform.position) - activeBuilding.squadPositioner.transform.forward * 30;
            ownerBrain.gameObject.SetActive(false);
        }
    }

    void TeleportingOUT()
    {
        StopFiringWeapons();
        StopStrafeAnimations();

        if (damageElementTarget != DamageHandlerBase.DamageElement.Undefined)
        {
            CreateTeleportEffect();

            // Reset to Undefined so the effect spawns once per swap rather than on every countdown
            // tick.
            damageElementTarget = DamageHandlerBase.DamageElement.Undefined;
        }

        if (teleportTimer > 0.0f)
        {
            teleportTimer -= Time.deltaTime;
            // Refreshed every countdown tick, so the incoming member lands where the outgoing one
            // finally stood.
            swapPosition = ownerBrain.transform.position;
        }
        else
        {
            ownerBrain.iAmActive = false;

            PositionOffscreen();

            State = TeleportState.None;
        }
    }
    
    public override void BrainAwakeUpdate()
    {
        // While an effect object exists, it follows the active member every tick.
        if (ownerBrain.iAmActive && IsActiveSquadMember() && teleportObj)
        {
            teleportObj.transform.position = ownerBrain.transform.position;
        }

        if (State == TeleportState.TeleportingIN)
        {
            TeleportingIN();
        }
        else if (State == TeleportState.TeleportingOUT)
        {
            TeleportingOUT();
        }
        else
        {
            // going out
            if (ownerBrain.iAmActive == true)
            {
                if (IsActiveSquadMember() == false)
                {
                    // Records whether the member left by dying rather than by being swapped out.
                    teleportFromDeath = !IsAliveSquadMember();
                    Activate_TeleportOut();
                    // Returning here skips base.BrainAwakeUpdate on the tick a teleport starts.
                    // The base update also doesn't run while either teleport state is in progress.
                    return;
                }
            }
            else
            {   // coming in            
                if (IsActiveSquadMember())
                {
                    Activate_TeleportIn();
                    return;
                }
            }

            base.BrainAwakeUpdate();
        }
    }

    public override string ActionName()
    {
        return "AIAction_SquadTeleport";
    }

    public override string ActionTokenName()
    {
        return "squadteleport";
    }

    public override string ActionStatus()
    {
        return string.Format("{0}\ntel? {1}\ntimer {2}\niAmActive{3}",
                             base.ActionStatus(),
                             State.ToString(),
                             teleportTimer,
                             ownerBrain.iAmActive.ToString());
    }
}
