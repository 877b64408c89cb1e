/*
 * Squad-member idle action whose only behaviour of its own is a fixed weight; initialisation,
 * updates and status all defer to AIAction_SquadMember.
 */
using UnityEngine;

/// <summary>
/// The action for the Enemy squad while idling in UI controlled screens - HUB and IAP
/// </summary>
public class AIAction_UISquadIdle : AIAction_SquadMember {

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void InitialiseAction() {
        
        base.InitialiseAction();

    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override int EvaluateWeight()
    {
        // The same constant on every evaluation, independent of the brain's state or the game
        // mode.
        return 10001;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void BrainAwakeUpdate()
    {
        base.BrainAwakeUpdate();
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionName()
    {
        return "AIAction_UISquadIdle";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionTokenName()
    {
        return "uisquadidle";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionStatus()
    {
        // Formatting with a single placeholder returns the base status text unchanged.
        return string.Format("{0}", base.ActionStatus());
    }
}
