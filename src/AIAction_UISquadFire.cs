/*
 * Drives a squad member's weapons from UI fire events: "UIFireStart" arms firing and "UIFireEnd"
 * stops it, and the animator's fire flag is updated after every event. While firing is active,
 * each awake brain update aims at a point ahead of the character. It then steps every weapon in
 * the character's list through a reload when empty, a readiness check, and either pattern firing
 * or a single shot. Adding weapons sets the animator's weapon value from the first weapon's anim
 * type.
 */
using UnityEngine;

public class AIAction_UISquadFire : AIAction_SquadMember
{
	private bool fireActive;
	public Vector3 vFireAt = Vector3.zero;
	private float fireDelay = 0.15f;
	private int weaponFireLevel = 99999;
	public bool perspectiveCompensate = true;
	protected static int animVAR_Weapon = Animator.StringToHash("Weapon");

	public override void InitialiseAction()
	{
		base.InitialiseAction();
	}

	/// <summary>
	/// Counts fireDelay down by frame time while returning zero weight, so after a UIFireStart
	/// resets it to 0.15 the action only weighs in once that time has run out.
	/// </summary>
	protected override int EvaluateWeight()
	{
		if (fireDelay > 0)
		{
			fireDelay -= Time.deltaTime;
			return 0;
		}

		return (int)ActionWeights.BACKGROUND;
	}

	public override void BrainAwakeUpdate()
	{
	  if (fireActive == true)
	  {
	    this.vFireAt = this.GetFireAtPosition();
	    this.FireWeapons();
	  }
	}

	protected virtual Vector3 GetFireAtPosition()
	{
	  // Aims 30 units along the brain's facing, raised one unit; subclasses can override this aim
	  // point.
	  Vector3 position = this.ownerBrain.transform.position + Vector3.up + (this.ownerBrain.transform.forward * 30f);
	  return position;
	}
	
	public override void BrainUpdate()
	{
		base.BrainUpdate();
	 
	}


	public override void UserEvent(string id, object data)
	{
		if (id == "UIFireStart")
		{
			fireDelay = 0.15f;
			fireActive = true;
			SetMuzzleFlashLayer();
		}
		if (id == "UIFireEnd")
		{
			SetMuzzleFlashLayer();
			fireActive = false;
		}
		// This runs for every event id, so unrelated events also push the current flag and, when
		// not firing, call StopFiringWeapons.
		this.ownerBrain.ownerAnim.SetBool(AIAction_SquadFire.animVAR_Fire, fireActive);
		if (fireActive == false)
		{
			StopFiringWeapons();
		}
	}

    private void SetMuzzleFlashLayer()
    {
        WeaponProjectile weaponProjectile = null;
        for (int i = 0; i < this.ownerBrain.ownerChar.weaponProjectileList.Count; ++i)
        {
            weaponProjectile = this.ownerBrain.ownerChar.weaponProjectileList[i];
            // Skips weapons lacking a muzzle flash controller or its game object.
            if ((bool)weaponProjectile && (bool)weaponProjectile.muzzleFlashController && (bool)weaponProjectile.muzzleFlashController.gameObject)
                Helper.SetLayer(weaponProjectile.muzzleFlashController.gameObject, 11, true);
        }
    }

    private void FireWeapons()
    {
      bool waitForSingleReload = false;
      for (int index = 0; index < this.ownerBrain.ownerChar.weaponProjectileList.Count; index++)
      {
        WeaponProjectile weapon = this.ownerBrain.ownerChar.weaponProjectileList[index];
        if (weapon != null)
        {
          if (waitForSingleReload)
          {
            weapon.StopFire(false);
            weapon.EnemyFireReallyEnd();
          }
          else
          {
            // An empty clip gets Reload(0f) before the readiness check, so the same pass can still
            // fire if the weapon then reports ready.
            if (weapon.GetCurrentClipAmmo() <= 0)
                weapon.Reload(0f);
            if (IsWeaponReady(weapon))
              UpdateFiring(weapon);
          }
        }
      }
    }

	/// <summary>
	/// Ready only when CanFire is true and the fire timeout has run down to zero or below.
	/// </summary>
	public bool IsWeaponReady(WeaponProjectile weapon)
	{
		if (weapon.CanFire() == false)
			return false;

		if (weapon.GetFireTimeOutTime() > 0)
			return false;

		return true;
	}
	
	private void UpdateFiring(WeaponProjectile weapon)
	{
		if (weapon == null)
			return;
		
		if (IsWeaponReady(weapon) == false)
			return;
		
		// Pattern weapons are handed the target and fire on their own; others fire one shot at
		// vFireAt per ready update.
		if (weapon.UsesBulletPatterns())
		{
			weapon.EnableBulletPatternFiring(true, vFireAt);
			return;
		}

		weapon.FireMultiple(vFireAt, 1);
	}

	public override void PostWeaponAdd ()
	{
		base.PostWeaponAdd ();

		if (ownerBrain != null && ownerBrain.ownerChar != null && ownerBrain.ownerChar.weaponProjectileList != null && 
		    ownerBrain.ownerChar.weaponProjectileList.Count > 0)
		{
			WeaponProjectile weapon = ownerBrain.ownerChar.weaponProjectileList[0];
			if (weapon != null)
			{
				// get weapon to determine anim type
				float weaponVal = 2f;
				// Example: "SH" gives 1, "RO" gives 0, and "PI" or any unlisted type gives 2.
				switch (weapon.WeaponDBInstance.animType)
				{
				case "RO":
					weaponVal = 0f;
					break;
				case "SH":
					weaponVal = 1f;
					break;
					default:
					case "PI":
					weaponVal = 2f;
					break;
				}
				ownerBrain.ownerAnim.SetFloat(animVAR_Weapon, weaponVal);
			}
		}
	}

	public override string ActionName()
	{
		return "AIAction_UISquadFire";
	}
	
	public override string ActionTokenName()
	{
		return "uisquadfire";
	}
}
