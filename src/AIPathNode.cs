/*
 * Path node that runs its listed messages when an allowed object reaches it. Start folds the
 * single inspector message into the list, so it must run before a reach counts it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIPathNode : MonoBehaviour
{
	public enum ReachedMessage
	{
		None,
		RemoveCharacter,
		AlertCharacter,
		BossEscapes
	}
	
	public List<GameObject>	messagers = new List<GameObject>();			// Who can trigger by getting to this node, empty list, anyone can trigger		

	public ReachedMessage reachedMessage;
	public List<ReachedMessage> reachedMessages = new List<ReachedMessage>();
	
	public void PathNodeReached( GameObject whoReachedMe )
	{
		AIBrain brain = whoReachedMe.GetComponent<AIBrain>();
		
		// An empty or null messager list lets any object trigger the node.
		if( messagers == null || messagers.Count == 0 || messagers.Contains( whoReachedMe ) )
		{
			foreach(ReachedMessage reachedMes in reachedMessages)
			{
				switch( reachedMes )
				{
					case ReachedMessage.RemoveCharacter: 
					
					{
						// Removal happens only when the arriving object carries an AIBrain.
						if( brain != null )
						{
							brain.HandleRemoval();
						}
						
					}	break;
					
					case ReachedMessage.AlertCharacter: 
					
					{
					}	break;
					
					
					case ReachedMessage.BossEscapes:
					{
						MissionManager.ForceBossTimeLimitUp();
					}	break;

					default: break;
				}
			}
		}
	}
	
	void Start()
	{
		// Adds the single message only if it is set and not already listed, so it never runs twice
		// per reach.
		if( reachedMessage != ReachedMessage.None && !reachedMessages.Contains( reachedMessage ) )
		{
			reachedMessages.Add( reachedMessage );
		}
	}
	
}
