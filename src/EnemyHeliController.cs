/*
 * Sealed subclass that adds no members; all behaviour comes from EnemyBaseController.
 */
using UnityEngine;

public sealed class EnemyHeliController : EnemyBaseController
{
}
