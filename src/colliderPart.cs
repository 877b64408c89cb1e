using UnityEngine;

/*
 * CharacterColliderSetup
 * Contains serializable information about the colliders & rigidbodies on any character model used in the game
 * High Fidelity = Hero mech used in game and in menu
 * 
*/

[System.Serializable]
public class colliderPart
{
	/// <summary>
	/// One collider on a character, tied to a bone by name; defaults keep strings non-null for
	/// serialization.
	/// </summary>
	public Collider		collider;
	public string		boneName						= string.Empty;
	public int			raycastSelectWeight;
	public string		jointParentRigidBodyName		= string.Empty;
	public int			colliderScore;
	public bool			isTrigger;
	public string		damageString					= string.Empty;
	public HitInfo.DamageType	damageType;

	public colliderPart(Collider col, string bName, string damString, int colScore, bool trigger)
	{
		this.collider 	= col;
		this.boneName 	= bName;
		this.damageString = damString;
		this.colliderScore 	= colScore;
		this.isTrigger = trigger;
    }
}
