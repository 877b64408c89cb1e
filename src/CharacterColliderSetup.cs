/*
 * Rebuilds a set of template colliders under this object from a source character, then copies
 * those colliders, rigidbodies and character joints onto the same-named bones of other characters.
 * ProcessSourceCharacter clears old children, clones each source collider without its children,
 * and records it as a colliderPart. The Copy*ToCharacter methods then look up each part's bone by
 * name in a destination hierarchy and copy components through typed helpers or a reflection
 * fallback. Rigidbodies should be copied before joints, because joint copying reads the Rigidbody
 * already on the parent bone. BuildColliderBoneMap and UpdateDamageReceivers rewire damage
 * handling on bones that are already set up.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;

public sealed class CharacterColliderSetup : MonoBehaviour
{
    public GameObject sourceCharacter;
    /// <summary>
    /// Template parts built by CopyCollision; every copy method reads this list, so it is only
    /// meaningful after ProcessSourceCharacter.
    /// </summary>
    public List<colliderPart> colliders;

    public void ProcessSourceCharacter()
    {
        if (sourceCharacter == null)
            return;

        // Old templates are destroyed and the list cleared before copying, so repeated runs
        // replace parts rather than duplicate them.
        DeleteChildGameObjects();
        colliders.Clear();
        CopyCollision();
    }

    private void DeleteChildGameObjects()
    {
        // The result includes this object's own Transform and every descendant, so the root is
        // skipped below.
        Transform[] children = GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            // Destroying a parent also destroys its descendants, which still appear later in the
            // array; Unity's null check on a destroyed object skips them.
            if (child != null && child != transform)
            {
                Debug.Log("DeleteChildGameObjects " + child.name);
                DestroyImmediate(child.gameObject);
            }
        }
    }

    private void CopyCollision()
    {
        Collider[] src = sourceCharacter.GetComponentsInChildren<Collider>();
        foreach (Collider coll in src)
        {
            // Each clone is a whole copy of the collider's GameObject, including its other
            // components such as a CharacterJoint or Rigidbody, which later steps read.
            Collider instance = Instantiate(coll, Vector3.zero, Quaternion.identity);

            List<GameObject> childGameObjects = new List<GameObject>();
            foreach (Transform n in instance.transform)
                childGameObjects.Add(n.gameObject);

            // Children are gathered into a list first and destroyed afterwards, so the Transform
            // being enumerated is not modified mid-loop.
            childGameObjects.ForEach(delegate (GameObject child) { DestroyImmediate(child); });
            // Drops the last seven characters, the "(Clone)" suffix Unity adds on Instantiate. For
            // example, "Spine(Clone)" becomes "Spine", which matches the bone name in the
            // destination.
            instance.name = instance.name.Substring(0, instance.name.Length - 7);

            if (instance != null)
                instance.transform.parent = this.transform;

            // The stripped name is passed as the second argument, and parts are later matched to
            // destination bones by part.boneName. The joint parent name starts empty.
            colliderPart part = new colliderPart(instance, instance.gameObject.name, string.Empty, 0, instance.isTrigger);
            if (part != null)
            {
                CharacterJoint joint = instance.GetComponent<CharacterJoint>();
                if (joint && joint.connectedBody != null)
                {
                    // Stores only the connected body's name, because the copied joint must later
                    // be reconnected to the same-named bone in a different hierarchy.
                    part.jointParentRigidBodyName = joint.connectedBody.name;
                }
            }

            colliders.Add(part);
        }
    }

    /// <summary>
    /// Destroys every Collider on the object and its descendants. Returns true only if at least one
    /// was found.
    /// </summary>
    public bool DeleteCollisionFromCharacter(GameObject destObject)
    {
        Collider[] destColliders = destObject.GetComponentsInChildren<Collider>();
        var didDelete = false;
        foreach (Collider collider in destColliders)
        {
            didDelete = true;
            DestroyImmediate(collider);
        }
        return didDelete;
    }

    public bool DeleteCharacterJointsFromCharacter(GameObject destObject)
    {
        CharacterJoint[] destJoints = destObject.GetComponentsInChildren<CharacterJoint>();
        var didDelete = false;
        foreach (CharacterJoint joint in destJoints)
        {
            didDelete = true;
            DestroyImmediate(joint);
        }
        return didDelete;
    }

    public bool DeleteRigidBodiesFromCharacter(GameObject destObject)
    {
        Rigidbody[] destRigidbodies = destObject.GetComponentsInChildren<Rigidbody>();
        var didDelete = false;
        foreach (Rigidbody rigidBody in destRigidbodies)
        {
            didDelete = true;
            DestroyImmediate(rigidBody);
        }
        return didDelete;
    }

    // Copy the required collision components over
    public void CopyCollisionComponentsToCharacter(GameObject destObject, bool addCharacterBoneCollider = true, DamageReceiver damageHandler = null)
    {
        if (destObject)
        {
            foreach (colliderPart part in colliders)
            {
                if (part == null || part.collider == null)
                    continue;

                GameObject boneObject = Helper.FindInChildren(destObject, part.boneName);
                if (boneObject != null)
                {
                    // Sets the trigger flag on the template itself so that the component copy
                    // carries the recorded value.
                    part.collider.isTrigger = part.isTrigger;
                    CopyComponent(part.collider, boneObject);

                    if (addCharacterBoneCollider)
                    {
                        CharacterBoneCollider charBoneCol = boneObject.GetComponent<CharacterBoneCollider>();
                        if (!charBoneCol)
                        {
                            charBoneCol = boneObject.AddComponent<CharacterBoneCollider>();
                        }

                        // Every matched bone gets a carrier holding the given handler, which may
                        // be null. The bone collider is pointed at that carrier.
                        var carrierReceiver = Helper.GetOrAddComponent<DamageHandlerCarrier>(boneObject);
                        carrierReceiver.damageHandler = damageHandler;
                        charBoneCol.SetDamageCarrierHandler(carrierReceiver);
                    }
                }
            }
        }
    }

    public void CopyRigidBodyComponentsToCharacter(GameObject destObject)
    {
        if (destObject)
        {
            foreach (colliderPart part in colliders)
            {
                Rigidbody rb = part.collider.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    GameObject boneObject = Helper.FindInChildren(destObject, part.boneName);
                    if (boneObject != null)
                    {
                        CopyComponent(rb, boneObject);
                        Rigidbody boneRigidBody = boneObject.GetComponent<Rigidbody>();
                        if (boneRigidBody != null)
                        {
                            // Copied bodies are made kinematic, so physics does not move the bones
                            // until something turns this off.
                            boneRigidBody.isKinematic = true;
                        }
                    }
                }
            }
        }
    }

    public void CopyCharacterJointComponentsToCharacter(GameObject destObject)
    {
        if (destObject)
        {
            foreach (colliderPart part in colliders)
            {
                CharacterJoint characterJoint = part.collider.gameObject.GetComponent<CharacterJoint>();
                // Joints whose connected body was recorded as empty are not copied.
                if (characterJoint != null && part.jointParentRigidBodyName != string.Empty)
                {
                    GameObject boneObject = Helper.FindInChildren(destObject, part.boneName);
                    if (boneObject != null)
                    {
                        GameObject attachedJoint = Helper.FindInChildren(destObject, part.jointParentRigidBodyName);
                        if (attachedJoint != null)
                        {
                            // Reassigns the template joint's connectedBody to the destination
                            // parent bone's Rigidbody before the copy, so the copied joint links
                            // bones within the destination. That Rigidbody exists only if
                            // rigidbodies were copied first.
                            characterJoint.connectedBody = attachedJoint.GetComponent<Rigidbody>();
                            CopyComponent(characterJoint, boneObject);
                        }
                    }
                }
            }
        }
    }

    void CopyComponent(Component from, GameObject to)
    {
        CopyComponent_Typed(from, to);
    }

    void CopyComponent_Typed(Component src, GameObject to)
    {
        Type type = src.GetType();
        // Reuses a component of the same type if the bone already has one, so repeated copies
        // overwrite rather than stack.
        Component dst = Helper.GetOrAddComponent(to, type);

        // Sphere colliders, capsule colliders and rigidbodies each stop at the first matching
        // helper. Other types, such as CharacterJoint, fall through to the reflection copy.
        if (CopySphereCollider(src, dst))
        {
            return;
        }

        if (CopyCapsuleCollider(src, dst))
        {
            return;
        }
        
        if (CopyRigidBody(src, dst))
        {
            return;
        }
        
        // Fallback 
        CopyComponent_Reflection(src, to);
        to.SetActive(true);
        to.hideFlags = HideFlags.None;
    }

    bool CopySphereCollider(Component src, Component dst)
    {
        SphereCollider srcspherecollider = src as SphereCollider;
        if (srcspherecollider == null)
            return false;
        CollisionHelpers.CopyCollider(srcspherecollider, dst as SphereCollider);
        return true;
    }

    bool CopyCapsuleCollider(Component src, Component dst)
    {
        CapsuleCollider srccapsulecollider = src as CapsuleCollider;
        if (srccapsulecollider == null)
            return false;
        CollisionHelpers.CopyCollider(srccapsulecollider, dst as CapsuleCollider);
        return true;
    }

    bool CopyRigidBody(Component src, Component dst)
    {
        Rigidbody srcrigidbody = src as Rigidbody;
        if (srcrigidbody == null)
            return false;
        RigidBodyHelpers.CopyRigidBody(srcrigidbody, dst as Rigidbody);
        return true;
    }

    bool CopyCharacterJoint(Component src, Component dst)
    {
        CharacterJoint srcjoint = src as CharacterJoint;
        if (srcjoint == null)
            return false;
        JointHelpers.CopyCharacterJoint(srcjoint, dst as CharacterJoint);
        return true;
    }

    void CopyComponent_Reflection(Component from, GameObject to)
    {
        Type type = from.GetType();

        // Only public instance members are copied, and private serialized state is not.
        BindingFlags bindingFlags = (BindingFlags.Instance | BindingFlags.Public);

        FieldInfo[] fields = type.GetFields(bindingFlags); // gets public fields on the type
        PropertyInfo[] properties = type.GetProperties(bindingFlags); // gets public properties on the type

        Component com = to.GetComponent(type);

        if (!com)
        {
            com = to.AddComponent(type);
        }

        for (int i = 0; i < fields.Length; ++i)
            fields[i].SetValue(com, fields[i].GetValue(from));

        for (int i = 0; i < properties.Length; ++i)
        {
            if (properties[i].CanWrite == true) // read-only must be skipped or you get an exception, note that memberwise copy would have failed on these.
                properties[i].SetValue(com, properties[i].GetValue(from, null), null);
        }

        com.gameObject.SetActive(true);
        com.gameObject.hideFlags = HideFlags.None;
    }

    /// <summary>
    /// Maps each part's bone name to the first Transform with that name in hierarchy order,
    /// inactive objects included. A name absent from the hierarchy gets no entry.
    /// </summary>
    public Dictionary<string, GameObject> BuildColliderBoneMap(GameObject go)
    {
        Transform[] allBones = go.GetComponentsInChildren<Transform>(true);
        Dictionary<string, GameObject> boneMap = new Dictionary<string, GameObject>(colliders.Count);

        foreach (colliderPart part in colliders)
        {
            if (part == null || part.collider == null)
                continue;
            foreach (Transform xform in allBones)
            {
                if (xform != null && xform.name == part.boneName)
                {
                    boneMap[part.boneName] = xform.gameObject;
                    break;
                }
            }
        }

        return boneMap;
    }

    /// <summary>
    /// Reassigns the damage handler using a prebuilt bone map instead of searching the hierarchy
    /// per part. Bones missing from the map are skipped.
    /// </summary>
    public void UpdateDamageReceivers(GameObject destObject, DamageReceiver damageHandler, Dictionary<string, GameObject> boneMap)
    {
        foreach (colliderPart part in colliders)
        {
            if (part == null || part.collider == null)
                continue;

            GameObject boneObject = null;
            if (!boneMap.TryGetValue(part.boneName, out boneObject))
            {
                continue;
            }

            CharacterBoneCollider charBoneCol = boneObject.GetComponent<CharacterBoneCollider>();
            var carrierReceiver = Helper.GetOrAddComponent<DamageHandlerCarrier>(boneObject);
            carrierReceiver.damageHandler = damageHandler;
            charBoneCol.SetDamageCarrierHandler(carrierReceiver);
        }
    }
}
