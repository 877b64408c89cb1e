/*
 * Serializable record that pairs an AI key string with an AI string.
 */
using System;

[Serializable]
public class AIBehaviourData
{
    public string aiKey;
    public string aiString;
}
