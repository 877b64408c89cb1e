/*
 * Cutscene action that registers the mine logic mode under slot 3, makes MoveTo its primary mode,
 * and always scores its weight as 0.
 */
using UnityEngine;

public class AIAction_CutsceneCharacterMines : AIAction
{
    public AIAction_CutsceneCharacterMines()
    {
    }

    public override string ActionName()
    {
        return "AIAction_CutsceneCharacterMines";
    }

    public override string ActionTokenName()
    {
        return "cutscenecharactermines";
    }

    public override void InitialiseAction()
    {
        base.InitialiseAction();
        logicController.RegisterLogicMode(3, new ALM_CutsceneMine(this));
        SetPrimaryLogicMode(AIBrainManager.ActionModes.MoveTo);
    }

    protected override int EvaluateWeight()
    {
        return 0;
    }
}
