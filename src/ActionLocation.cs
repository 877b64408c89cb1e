using UnityEngine;

/// <summary>
/// Marks the environment part of an action stage (the set the stage's trigger and cover points
/// play in); ActionStage switches it on and off with the stage.
/// </summary>
public class ActionLocation : MonoBehaviour
{
}
