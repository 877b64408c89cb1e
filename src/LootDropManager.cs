/*
 * Auto singleton type declared with no members of its own.
 */
using UnityEngine;

public class LootDropManager : MonoSingletonAuto<LootDropManager>
{
}
