/*
 * Serializable card data holding an avatar prefab string and body part strings.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CharacterArchetypeDefinition : CardDefinition
{
    public string avatarPrefab;
    public List<string> bodyParts;
}
