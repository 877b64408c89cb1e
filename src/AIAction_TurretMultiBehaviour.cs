/*
 * Switches a turret brain between its sub-behaviours by watching the brain's alive state and
 * mapping Inactive, Attack_Wall, Attack and FrontEnd to multi-action indices 0 to 3. The switch
 * only happens when the state changes. disableAtHQ forces the Inactive slot while the active
 * building is a home base. After each change the turret controller is fetched again and told that
 * a new mode has started.
 */
using UnityEngine;

/*
As a building I have 4 different modes
Inactive
In Combat
Wall Attack
Home Base Frontend
*/
public class AIAction_TurretMultiBehaviour : AIAction_Multibehaviour {
    private TurretController turretController;
    public bool disableAtHQ = false;

    /// <summary>
    /// Starts as Unset, so the first update with any other brain state triggers a switch.
    /// </summary>
    private GunSquadGameController.AliveState aliveState = GunSquadGameController.AliveState.Unset;

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void InitialiseAction() {
        base.InitialiseAction();
        turretController = ownerBrain.ownerObject.GetComponent<TurretController>();
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void BrainAwakeUpdate() {
        GunSquadGameController.AliveState tempAliveState = ownerBrain.aliveState;

        if (disableAtHQ)
        {
            BuildingController buildingController = GunSquadGameController.Instance.GetActiveBuilding(true);
            // A null active building, or one that is not a home base, leaves the brain's own state
            // in use.
            if (buildingController != null && buildingController.BuildingSubType() == BuildingCardDefinition.buildingSubTypeHomeBase)
            {
                tempAliveState = GunSquadGameController.AliveState.Inactive;
            }
        }

        // Comparing with the last applied state limits index changes and OnNewModeActivate to
        // actual state transitions.
        if (ownerBrain && tempAliveState != aliveState)
        {
            aliveState = tempAliveState;
            // A state outside the four cases keeps the current index, but OnNewModeActivate still
            // runs.
            switch (aliveState)
            {
                case GunSquadGameController.AliveState.Inactive:
                    ownerBrain.SetMultiActionIndex(0);
                    break;
                case GunSquadGameController.AliveState.Attack_Wall:
                    ownerBrain.SetMultiActionIndex(1);
                    break;
                case GunSquadGameController.AliveState.Attack:
                    ownerBrain.SetMultiActionIndex(2);
                    break;
                case GunSquadGameController.AliveState.FrontEnd:
                    ownerBrain.SetMultiActionIndex(3);
                    break;
            }
            // Looked up again after the switch rather than relying on the reference taken in
            // InitialiseAction.
            turretController = ownerBrain.ownerObject.GetComponent<TurretController>();
            if (turretController)
            {
                turretController.OnNewModeActivate();
            }
        }
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    protected override int EvaluateWeight () {
        return (int)ActionWeights.BACKGROUND;
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionName() {
        return "AIAction_TurretMultiBehaviour";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionTokenName() {
        return "turretmultibehaviour";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionStatus() {
        string textLine = string.Format("Alive State {0} Brain Alive State {1}", aliveState.ToString(), ownerBrain.aliveState.ToString());
        return base.ActionStatus() + " " + textLine;
    }
}
