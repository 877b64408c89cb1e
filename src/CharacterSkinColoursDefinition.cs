/*
 * Serializable card data holding two colours as integer arrays.
 */
using UnityEngine;

[System.Serializable]
public class CharacterSkinColoursDefinition : CardDefinition
{
    public int[] colour1;
    public int[] colour2;
}
