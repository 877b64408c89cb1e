/*
 * Holds a character skin card that pools its strings after Unity deserializes it. It also lazily
 * turns a list of "bodyPart:prefab" strings into a lookup dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class CharacterSkinDefinition : CardDefinition, ISerializationCallbackReceiver
{
    // Fields
    public string archetypeID;
    /// <summary>
    /// Each entry must contain exactly one colon, such as "Head:HeadPrefab", which maps Head to
    /// HeadPrefab.
    /// </summary>
    public List<string> bodyPartPrefabMap;
    private Dictionary<string, string> resolvedBodyPartPrefabMap;

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        this.PoolBaseStrings();
        archetypeID = GlobalStringCache.String(archetypeID, typeof(CharacterSkinDefinition), "archetypeID");
    }

    public Dictionary<string, string> BodyPartPrefabMap()
    {
        if (resolvedBodyPartPrefabMap == null)
        {
            // Built only on first call and cached afterwards, so later edits to bodyPartPrefabMap
            // are not reflected.
            resolvedBodyPartPrefabMap = new Dictionary<string, string>(bodyPartPrefabMap.Count);
            foreach (var entry in bodyPartPrefabMap)
            {
                string[] keyValue = entry.Split(':');
                // An entry with no colon, or with two or more, is logged and skipped.
                if (keyValue.Length != 2)
                {
                    Debug.LogError("Incorrectly formatted body part map in " + this.friendlyID);
                    continue;
                }

                // A repeated body part key keeps the last entry's value.
                resolvedBodyPartPrefabMap[keyValue[0]] = keyValue[1];
            }
        }

        return resolvedBodyPartPrefabMap;
    }

}
