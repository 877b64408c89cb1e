/*
 * Applies per-brain overrides to the brain's first TurretController during LateInit and links
 * health between the turret and its building. A tuning field left at BEHAVIOURDEFAULT, or aimMode
 * left at -1, keeps the controller's own value; any other value is copied over. The attackPatterns
 * string goes to the controller's AttackPatternManager when one exists. EvaluateWeight always
 * returns 0. For "tobuilding" turrets whose building is the active one, it also keeps pushing AI
 * health into the building and hides the enemy kills HUD.
 */
using UnityEngine;

public class AIAction_TurretBehaviour : AIAction
{ 
    /// <summary>
    /// Sentinel meaning "leave the controller's value". The comparisons use !=, so any other value,
    /// including 0, overrides.
    /// </summary>
    public static float BEHAVIOURDEFAULT = -9999.9f;

    public float turnTime = BEHAVIOURDEFAULT;
    public float turnDelay = BEHAVIOURDEFAULT;
    public float turnEasing = BEHAVIOURDEFAULT;

    public float pitchTime = BEHAVIOURDEFAULT;
    public float pitchDelay = BEHAVIOURDEFAULT;
    public float pitchEasing = BEHAVIOURDEFAULT;

    public int aimMode = -1;
    public string healthType = string.Empty;

    public bool building = false;

    private TurretController turretSetup = null;
    private AttackPatternManager attackPatternManager = null;

    // Comma Seperated list of AttackPatternManager : AttackPattern names to set the active attackpatterns to.
    public string attackPatterns = string.Empty;

    public override void InitialiseAction()
    {
        ownerBrain.normaliseCalcFrom = AIBrain.NormalisedCalc.FromFeet;
    }

    public override void LateInit()
    {
        SetupTurretBehaviourValues();
        // Must run after SetupTurretBehaviourValues, which is where attackPatternManager is
        // fetched. Without a TurretController it stays null and no patterns are set.
        SetupAttackPatterns();

        // Flag is read before the reset, so either it or healthType can set up the health link here.
        bool _fromBuilding = building;
        building = false;
        // "frombuilding" behaves like building = true. "tobuilding" links health the other way,
        // and any other string leaves health unlinked.
        if (_fromBuilding == true || healthType == "frombuilding")
        {
            if (ownerBrain != null)
            {
                ownerBrain.SetHealthFromOwnerBuilding();
            }
        }
        else if (healthType == "tobuilding")
        {
            if (ownerBrain != null)
            {
                ownerBrain.SetBuildingHealthFromAIHealth(true);
            }
        }

        TargetMarker tm = ownerBrain.AddTargetMarker(TargetMarker.TargetType.EnemyTurret, true);
    }

    protected override int EvaluateWeight()
    {
        if (MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true) == ownerBrain.ownerBuilding && healthType == "tobuilding")
        {
            if (ownerBrain != null)
            {
                ownerBrain.SetBuildingHealthFromAIHealth(false);
            }

            HUD_UI2D _hudUI2D = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
            if ( _hudUI2D != null )
            {
                _hudUI2D.ShowEnemyKillsHUD(false);
            }
        }

        return 0;
    }

    private void SetupTurretBehaviourValues()
    {
        turretSetup = null;
        // Only the first controller in the hierarchy is configured; any others keep their own
        // settings.
        TurretController[] _foundTurretControllers = ownerBrain.GetComponentsInChildren<TurretController>();
        if (_foundTurretControllers != null && _foundTurretControllers.Length > 0)
        {
            turretSetup = _foundTurretControllers[0];
        }
        else
        {
            return;
        }

        if ( turretSetup == null )
        {
            return;
        }

        attackPatternManager = turretSetup.attackPatternManager;

        if (turnTime != BEHAVIOURDEFAULT)
        {
            turretSetup.turnTime = turnTime;
        }

        if (turnDelay != BEHAVIOURDEFAULT)
        {
            turretSetup.turnDelay = turnDelay;
        }
        
        if (turnEasing != BEHAVIOURDEFAULT)
        {
            turretSetup.turnEasing = turnEasing;
        }
        
        if (pitchTime != BEHAVIOURDEFAULT)
        {
            turretSetup.pitchTime = pitchTime;
        }
        
        if (pitchDelay != BEHAVIOURDEFAULT)
        {
            turretSetup.pitchDelay = pitchDelay;
        }
        
        if (pitchEasing != BEHAVIOURDEFAULT)
        {
            turretSetup.pitchEasing = pitchEasing;
        }

        // -1 leaves the controller's aim mode unchanged.
        if (aimMode != -1)
        {
            turretSetup.SetAimMode(aimMode);
        }
    }

    private void SetupAttackPatterns()
    {
        // An empty string leaves the manager's current patterns in place.
        if (attackPatternManager && attackPatterns != string.Empty)
        {
            attackPatternManager.SetAttackPatternString(attackPatterns);
        }
    }

    public override string ActionName()
    {
        return "AIAction_SetBrainProperties - SHOULD BE REMOVED AFTER PROCESSING";
    }

    public override string ActionTokenName()
    {
        return "brain";
    }
}
