/*
 * Serializable named preset holding an AI action string; both fields start empty.
 */
using System;

[Serializable]
public class AIBehaviourPresets
{
    public string behaviourName = string.Empty;
    public string aiActionString = string.Empty;
}
