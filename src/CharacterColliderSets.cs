using UnityEngine;

/// <summary>
/// The script is meant to drive which character bodies are active on a characters constructions,
/// to preserve rendering performance
/// </summary>
public class CharacterColliderSets : MonoBehaviour
{
    public CharacterColliderSetup collidersHigh;

    public bool debugAutoApplyOnRun = false;
    public bool debugRecreate = false;

    /// <summary>
    /// Deletes joints before colliders and rigidbodies so no joint refers to a removed body, then
    /// copies them back in the reverse order.
    /// </summary>
    public void RecreateColliderSets()
    {
        if (collidersHigh)
        {
            collidersHigh.DeleteCharacterJointsFromCharacter(this.gameObject);
            collidersHigh.DeleteCollisionFromCharacter(this.gameObject);
            collidersHigh.DeleteRigidBodiesFromCharacter(this.gameObject);

            collidersHigh.CopyCollisionComponentsToCharacter(this.gameObject, true);
            collidersHigh.CopyRigidBodyComponentsToCharacter(this.gameObject);
            collidersHigh.CopyCharacterJointComponentsToCharacter(this.gameObject);
        }
    }

    void Awake()
    {}
}
