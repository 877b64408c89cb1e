using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Firing state for one squad member, beside its SquadAiming: fires its ready weapons at a point,
/// stops them, and counts the time since the last shot.
/// </summary>
public class SquadFiring
{
	/// <summary>
	/// True from a shot until the weapons are stopped.
	/// </summary>
	public bool firing;

	/// <summary>
	/// Seconds since a weapon last fired; starts high, so nothing counts as recently fired.
	/// </summary>
	public float timeSinceLastFire = 100.0f;

	public void Initialise()
	{
		firing = false;
		timeSinceLastFire = 100.0f;
	}

	public void Update()
	{
		timeSinceLastFire += Time.deltaTime;
	}

	/// <summary>
	/// A weapon is ready when it can fire, is not timed out and still has ammo in its clip.
	/// </summary>
	public static bool IsWeaponReady(WeaponProjectile weapon)
	{
		return weapon != null && weapon.CanFire() && weapon.GetFireTimeOutTime() <= 0f && weapon.GetCurrentClipAmmo() > 0;
	}

	/// <summary>
	/// Fires one shot from every ready weapon at fireAt, or switches pattern weapons' bullet
	/// patterns on. Returns true when any weapon fired.
	/// </summary>
	public bool FireWeapons(List<WeaponProjectile> weapons, Vector3 fireAt)
	{
		bool fired = false;
		if (weapons == null)
		{
			return false;
		}

		for (int i = 0; i < weapons.Count; i++)
		{
			WeaponProjectile weapon = weapons[i];
			if (!IsWeaponReady(weapon))
			{
				continue;
			}

			if (weapon.UsesBulletPatterns())
			{
				weapon.EnableBulletPatternFiring(true, fireAt);
			}
			else
			{
				weapon.FireMultiple(fireAt, 1);
			}
			fired = true;
		}

		if (fired)
		{
			firing = true;
			timeSinceLastFire = 0.0f;
		}

		return fired;
	}

	public void StopWeapons(List<WeaponProjectile> weapons)
	{
		firing = false;
		if (weapons == null)
		{
			return;
		}

		foreach (WeaponProjectile weapon in weapons)
		{
			if (weapon == null)
			{
				continue;
			}

			if (weapon.UsesBulletPatterns())
			{
				weapon.EnableBulletPatternFiring(false);
			}
			weapon.StopFire(false);
			weapon.EnemyFireReallyEnd();
		}
	}
}
