using UnityEngine;

/// <summary>
/// Sits on a character's bone collider and carries the character's damage receiver, so a hit on
/// that bone is resolved against the right element and keys.
/// </summary>
public class DamageHandlerCarrier : MonoBehaviour
{
	public DamageReceiver damageHandler;
}
