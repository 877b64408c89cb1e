using UnityEngine;

/// <summary>
/// A damageable child part (a panel, a limb) that passes the damage of each hit it takes to the
/// Health of the object above it.
/// </summary>
public class DamageLevel : MonoBehaviour
{
	private Health parentHealth;

	private void Start()
	{
		FindParentHealth();
	}

	private void FindParentHealth()
	{
		for (Transform t = transform.parent; t != null && parentHealth == null; t = t.parent)
		{
			parentHealth = t.GetComponent<Health>();
		}
	}

	public void Hit(HitInfo hitInfo)
	{
		if (parentHealth == null)
		{
			FindParentHealth();
		}

		if (parentHealth != null && !parentHealth.IsDead())
		{
			parentHealth.OnChildDamaged(this, hitInfo.GetHitDamage());
		}
	}
}
