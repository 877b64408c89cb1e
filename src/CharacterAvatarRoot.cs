/*
 * Applies the high-detail collider setup from a sibling CharacterColliderSets and routes damage
 * receivers through it. The three getters fill their caches on first use, each building on the one
 * before. A null result is not cached, so it is looked up again on the next call.
 * UpdateDamageReceivers does nothing until SetupColliders has succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This script is meant to be attached to the root object of the
/// character avatar. It will contain functions that are common
/// </summary>
public class CharacterAvatarRoot : MonoBehaviour
{
    [SerializeField]
    private bool validColliderSet;
    private Dictionary<string, GameObject> colliderBoneMap;

    private CharacterColliderSets colliderSets;
    private CharacterColliderSetup collidersHigh;

    private CharacterColliderSets GetColliderSets()
    {
        if (colliderSets == null)
        {
            colliderSets = this.GetComponent<CharacterColliderSets>();
        }

        return colliderSets;
    }

    private CharacterColliderSetup GetCollidersHigh()
    {
        if (collidersHigh == null)
        {
            CharacterColliderSets sets = this.GetColliderSets();
            if (sets != null)
            {
                collidersHigh = sets.collidersHigh;
            }
        }

        return collidersHigh;
    }

    private Dictionary<string, GameObject> GetBoneMap()
    {
        if (colliderBoneMap == null)
        {
            CharacterColliderSetup setup = this.GetCollidersHigh();
            if (setup != null)
            {
                colliderBoneMap = setup.BuildColliderBoneMap(this.gameObject);
            }
        }

        return colliderBoneMap;
    }

    public bool ValidColliderSet
    {
        get { return this.validColliderSet; }
    }

    /// <summary>
    /// Copies collision, rigidbody and joint components onto this object. The flag is set only when
    /// both the sets component and its high setup exist.
    /// </summary>
    public void SetupColliders()
    {
        CharacterColliderSets sets = this.GetColliderSets();
        CharacterColliderSetup setup = this.GetCollidersHigh();

        if (sets != null && setup != null)
        {
            setup.CopyCollisionComponentsToCharacter(this.gameObject, true);
            setup.CopyRigidBodyComponentsToCharacter(this.gameObject);
            setup.CopyCharacterJointComponentsToCharacter(this.gameObject);

            validColliderSet = true;
        }
    }

    public void UpdateDamageReceivers(DamageReceiver dmg)
    {
        if (!validColliderSet)
            return;

        // The setup is read straight from the component here. The bone map comes from the cached
        // getter, so it is built at most once.
        CharacterColliderSets sets = this.GetComponent<CharacterColliderSets>();
        if (sets != null)
        {
            CharacterColliderSetup setup = sets.collidersHigh;
            if (setup != null)
            {
                Dictionary<string, GameObject> boneMap = this.GetBoneMap();
                setup.UpdateDamageReceivers(this.gameObject, dmg, boneMap);
            }
        }
    }

    /// <summary>
    /// Returns the first transform whose name matches exactly, which may be this root, or null.
    /// Inactive objects are skipped.
    /// </summary>
    public Transform FindBone(string boneID)
    {
        // Could improvise here when it matters but this function gets called ONCE when the character is spawned
        Transform[] transforms = this.GetComponentsInChildren<Transform>();

        foreach (Transform transform in transforms)
        {
            if (transform.name == boneID)
                return transform;
        }

        return null;
    }
}
