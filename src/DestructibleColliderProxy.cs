/*
 * Forwards Hit messages to redirectObject through SendMessage, and does nothing when
 * redirectObject is unset.
 */
using UnityEngine;

public class DestructibleColliderProxy : MonoBehaviour
{
	public GameObject redirectObject;

	private void Hit(HitInfo hitInfo)
	{
		if ((bool)redirectObject)
		{
			redirectObject.SendMessage("Hit", hitInfo);
		}
	}
}
