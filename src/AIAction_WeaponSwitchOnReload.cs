/*
 * Makes an enemy with two weapons swap to the other one when the firing weapon's clip runs out.
 * Fire callbacks hooked after weapons are added recompute that weapon's clip ammo per shot. When
 * the ammo reaches zero, the callback flips the active index and swaps which weapon is
 * force-disabled.
 */
using System;
using UnityEngine;


public class AIAction_WeaponSwitchOnReload : AIAction
{
	int activeWeaponIndex = 0;
	bool bHideSecondaryWeapon = false;
	/// <summary>
	/// Last computed clip ammo per slot, 0 primary and 1 secondary.
	/// </summary>
	int[] weaponAmmo = new int[2];
	/// <summary>
	/// Counts down once per weight evaluation; HideSecondaryWeapon runs on the sixth, when the
	/// count reads zero, then the count goes negative so later evaluations skip it.
	/// </summary>
	int hdeSecondaryCounter = 5;

	public AIAction_WeaponSwitchOnReload ()
	{
	}

	public override void InitialiseAction ()
	{
		base.InitialiseAction ();
	}

	protected override int EvaluateWeight ()
	{
		if (hdeSecondaryCounter == 0)
		{
			HideSecondaryWeapon ();
		}
		hdeSecondaryCounter--;
		return (int)ActionWeights.BACKGROUND;
	}

	public override void BrainAwakeUpdate ()
	{
	}

	public override void PostWeaponAdd ()
	{
		CheckForSecondWeapon ();
		RegisterWeaponFireCallbacks ();
	}

	void HideSecondaryWeapon()
	{
	}

	void CheckForSecondWeapon()
	{
	}

	protected void WeaponFiredCallbackPrimary_Brain(int numberShotsFired, WeaponProjectile firer)
	{
		WeaponFiredCallback_Brain(numberShotsFired, 0);
	}

	protected void WeaponFiredCallbackSecondary_Brain(int numberShotsFired, WeaponProjectile firer)
	{
		WeaponFiredCallback_Brain(numberShotsFired, 1);
	}
	
	protected void WeaponFiredCallback_Brain(int numberShotsFired, int Index)
	{
		// For example, a clip of 2 minus 2 shots gives 0 and triggers the switch; any other
		// result, negative included, does not.
		weaponAmmo[Index] = ownerBrain.ownerEnemyController.weaponProjectileList[Index].GetCurrentClipAmmo() - numberShotsFired;
		if (weaponAmmo[Index] == 0)
		{
			ownerBrain.ownerEnemyController.SetForcedFireDelay(0, 1.0f);

			switch (activeWeaponIndex)
			{
			case 0:
				activeWeaponIndex = 1;
				break;
			case 1:
				activeWeaponIndex = 0;
				break;
			}

			ownerBrain.ownerEnemyController.weaponProjectileList[Index].forceDisabled = true;
			ownerBrain.ownerEnemyController.weaponProjectileList[activeWeaponIndex].forceDisabled = false;
		}
	}
	
	protected virtual void RegisterWeaponFireCallbacks()
	{
		// Only slots holding a weapon get a callback.
		if (ownerBrain.ownerChar.weaponProjectileList[0])
		{
			ownerBrain.ownerChar.weaponProjectileList[0].onFireEvent += WeaponFiredCallbackPrimary_Brain;
		}
		
		if (ownerBrain.ownerChar.weaponProjectileList[1])
		{
			ownerBrain.ownerChar.weaponProjectileList[1].onFireEvent += WeaponFiredCallbackSecondary_Brain;
		}
	}

	public override string ActionStatus()
	{
		string statusString = base.ActionStatus() + " activeWeaponIndex " + activeWeaponIndex + " [" + weaponAmmo[0] + "," + weaponAmmo[1] + "]";
		return statusString;
	}

	public override string ActionName ()
	{
		return "AIAction_WeaponSwitchOnReload";
	}

	public override string ActionTokenName()
	{
		return "weaponswitchonreload";
	}
}
