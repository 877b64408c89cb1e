using UnityEngine;

/// <summary>
/// Marks the root object of a scene loaded through a scene group; what lies under it belongs to
/// that scene.
/// </summary>
public class SceneRoot : MonoBehaviour
{
}
