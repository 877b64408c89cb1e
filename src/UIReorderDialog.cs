/*
 * Defines a sealed MonoBehaviour component with no fields or behavior of its own.
 */
using UnityEngine;

public sealed class UIReorderDialog : MonoBehaviour
{
}
