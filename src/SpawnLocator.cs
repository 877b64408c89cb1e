/*
 * Holds inspector data for a spawn point: deck, action group, crouch state and ragdoll mode, with
 * ragdolls allowed by default.
 */
using UnityEngine;

public class SpawnLocator : MonoBehaviour
{
	[HideInInspector]
	public string enemyDeck;
	public string actionGroup;
	public EnemyBaseSpawn.CrouchState crouchState;
	public EnemyBaseSpawn.RagdollMode ragdollMode;

	public SpawnLocator()
	{
		ragdollMode = EnemyBaseSpawn.RagdollMode.CanRagdoll;
	}
}
