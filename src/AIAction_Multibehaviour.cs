/*
 * Registers preset action sets on the owner brain from the comma-separated aiActionsPresets, each
 * under "PRESET:" plus its entry. It then selects index 0 and zeroes the spawn node's respawn
 * count. A null or empty string registers nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIAction_Multibehaviour : AIAction
{
	
	// a CSV list of all the actions
	public string aiActionsPresets;
	public AIAction_Multibehaviour():base(){}
	
	public override void InitialiseAction(){
		base.InitialiseAction();
		
        List<string> actions = new List<string>();

        bool first = false;
		
		if(ownerBrain && aiActionsPresets!= null && aiActionsPresets!=string.Empty){
			// Split keeps spaces and empty entries, so "a, b" yields "a" and " b".
			string[] ax = aiActionsPresets.Split(',');
			foreach(string s in ax){
				ownerBrain.AddMultiActionString(s, "PRESET:"+s);
				first = true; // flag that it's set.
				
				if(first)
				{
					ownerBrain.SetMultiActionIndex(0);
				}
				
				if(ownerBrain.spawnNode != null) ownerBrain.spawnNode.respawnCount = 0;
			}
		}

    }
    protected override int EvaluateWeight() {
        return (int)ActionWeights.BACKGROUND;
    }
	
	public override string ActionName()
	{
		return "AIAction_Multibehaviour";
	}

    public override string ActionTokenName() {
        return "multibehaviour";
    }
}
