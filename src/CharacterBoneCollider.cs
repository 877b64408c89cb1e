using UnityEngine;

/// <summary>
/// On each bone collider of a character: turns a "Hit" message on the bone into a hit on the
/// character, with the bone's collider and damage receiver filled in. The head bone marks the hit
/// as a head shot.
/// </summary>
public class CharacterBoneCollider : MonoBehaviour
{
	private DamageHandlerCarrier damageCarrier;
	private CharController owner;

	public void SetDamageCarrierHandler(DamageHandlerCarrier carrier)
	{
		damageCarrier = carrier;
	}

	private CharController Owner()
	{
		if (owner == null)
		{
			for (Transform t = transform; t != null && owner == null; t = t.parent)
			{
				owner = t.GetComponent<CharController>();
			}
		}
		return owner;
	}

	public void Hit(HitInfo hitInfo)
	{
		CharController character = Owner();
		if (character == null)
		{
			return;
		}

		hitInfo.receivingCollider = GetComponent<Collider>();
		if (damageCarrier != null && damageCarrier.damageHandler != null)
		{
			hitInfo.receiverDamageHandler = damageCarrier.damageHandler;
		}

		if (hitInfo.damageType == HitInfo.DamageType.Normal && gameObject.name.Contains("Head"))
		{
			hitInfo.damageType = HitInfo.DamageType.HeadShot;
		}

		character.Hit(hitInfo);
	}
}
