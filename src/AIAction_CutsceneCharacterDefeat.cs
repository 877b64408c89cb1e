/*
 * Cutscene character variant that never activates itself. When positioned, it stands at the
 * attack-begin transform facing the reverse way and hides any building in that grid cell.
 */
using UnityEngine;

public class AIAction_CutsceneCharacterDefeat : AIAction_CutsceneCharacter
{
    public AIAction_CutsceneCharacterDefeat()
    {
    }

    public override string ActionName()
    {
        return "AIAction_CutsceneCharacterDefeat";
    }

    public override string ActionTokenName()
    {
        return "cutscenecharacterdefeat";
    }

    protected override bool ActivateMe()
    {
        return false;
    }

    public override string ActionStatus()
    {
        return base.ActionStatus() +
               string.Format("Index {0}\nNorm{1}", index, normalisedProgress);
    }

    protected override void PositionCutscene()
    {
        // Without an attack-begin transform, the cutscene position and rotation are left as they
        // were.
        if (tAttackBegin != null)
        {
            vCutscenePos = tAttackBegin.position;
            GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(gridLocationAttackBegin);
            if (gridCell != null)
            {
                BuildingController componentInChildren = gridCell.GetComponentInChildren<BuildingController>();
                if (componentInChildren != null)
                {
                    componentInChildren.HideBuilding();
                }
            }

            // Turning 180 degrees about Y makes the character face opposite to the transform's
            // forward.
            Quaternion quaternion = Quaternion.Euler(0f, 180f, 0f);
            qCutsceneRot = tAttackBegin.rotation * quaternion;
        }
    }
}
