/*
 * Declares an empty component that carries no data or behaviour.
 */
using UnityEngine;

public class DefaultTargetMarker : MonoBehaviour
{
}
