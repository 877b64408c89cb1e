/*
 * Chooses a trigger marker suited to the enemy's range and plays a randomly picked entrance
 * animation that fits how that marker is entered. SetupIntroAnim stores the marker on ownerBrain,
 * and SetInitialPosition reads it from there to move the spawn node.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


//this script handles the entrance of a PVP enemy at a trigger marker suited to its range

public class AIAction_IntroPVP : AIAction_Intro
{
	protected override void  SetInitialPosition()
	{
        // SetupIntroAnim looks for the marker first. When one was found, the spawn node is moved
        // onto it before the base positioning runs, so the enemy is placed there.
        if (ownerBrain.pvpTriggerMarker)
            ownerBrain.spawnNode.transform.position = ownerBrain.pvpTriggerMarker.transform.position;
        base.SetInitialPosition();
	}

    /// <summary>
    /// Only "ranged", "midranged" and "melee" are matched exactly; any other value, including a
    /// different spelling or case, falls back to Usage.Normal.
    /// </summary>
    public string pvpPos = "normal";

	protected override void  SetupIntroAnim()
	{
        PVPEnemyTriggerMarker.Usage usage = PVPEnemyTriggerMarker.Usage.Normal;
        switch (pvpPos)
        {
            case "ranged":
                usage = PVPEnemyTriggerMarker.Usage.Ranged;
                break;
            case "midranged":
                usage = PVPEnemyTriggerMarker.Usage.MidRange;
                break;
            case "melee":
                usage = PVPEnemyTriggerMarker.Usage.Melee;
                break;
            default:
                usage = PVPEnemyTriggerMarker.Usage.Normal;
                break;
        }

        // The result can be empty, in which case no entrance is chosen below and the spawn node
        // keeps its own position.
        ownerBrain.pvpTriggerMarker = PVPEnemyTriggerMarkerManager.Instance.FindMeAMarker(usage);
        ownerBrain.okToDieReact = true;
		
	//choose an action at random
	List<EnemyBaseSpawn.spawnType> spawnOptions = new List<EnemyBaseSpawn.spawnType>();
		// Entries may repeat, which weights the random pick: from the left near an edge the list
		// is StCornerR_A, CornerStep_R_B, StStepOutR, StStepOutR, so the step-out has a 2 in 4
		// chance.
		if (ownerBrain.pvpTriggerMarker)
		{
			bool nearEdge = ownerBrain.pvpTriggerMarker.nearScreenEdge;
			switch (ownerBrain.pvpTriggerMarker.entryDirection)
			{
				case PVPEnemyTriggerMarker.EntryDirection.FromLeft:
				spawnOptions.Add(EnemyBaseSpawn.spawnType.StCornerR_A);
				spawnOptions.Add(EnemyBaseSpawn.spawnType.CornerStep_R_B);
				if (nearEdge)
				{
					spawnOptions.Add(EnemyBaseSpawn.spawnType.StStepOutR);
					spawnOptions.Add(EnemyBaseSpawn.spawnType.StStepOutR);
				}
				break;	
				
				case PVPEnemyTriggerMarker.EntryDirection.FromRight:
				spawnOptions.Add(EnemyBaseSpawn.spawnType.StCornerL_A);
				spawnOptions.Add(EnemyBaseSpawn.spawnType.CornerStep_L_B);
				if (nearEdge)
				{
					spawnOptions.Add(EnemyBaseSpawn.spawnType.StStepOutL);
					spawnOptions.Add(EnemyBaseSpawn.spawnType.StStepOutL);
				}
				break;
				
				case PVPEnemyTriggerMarker.EntryDirection.PopUp:
				spawnOptions.Add(EnemyBaseSpawn.spawnType.Ambush_A);
				spawnOptions.Add(EnemyBaseSpawn.spawnType.Ambush_B);
				break;
				
				default:
				spawnOptions.Add(EnemyBaseSpawn.spawnType.Ambush_A);
				spawnOptions.Add(EnemyBaseSpawn.spawnType.Ambush_B);
				break;
			}
		}
		
		// Random.Range with int arguments excludes the upper bound, so every index in the list can
		// be drawn. With no marker the list is empty, no float is set, and the trigger still
		// fires.
		if (spawnOptions.Count > 0)
			ownerBrain.ownerAnim.SetFloat(spawnAnimID,(float)(spawnOptions[UnityEngine.Random.Range(0, spawnOptions.Count)]));
		ownerBrain.ownerAnim.SetTrigger(animID_SpawnTrigger);
	}
	
	public override string ActionName()
	{
		return "AIAction_IntroPVP";
	}
	public override string ActionTokenName()
	{
		return "intropvp";
	}
}
