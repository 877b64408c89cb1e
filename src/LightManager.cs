/*
 * An empty singleton component with no members of its own.
 */
using UnityEngine;

public sealed class LightManager : MonoSingletonAuto<LightManager>
{
}
