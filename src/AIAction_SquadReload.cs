/*
 * Manages one squad member's clip of its first weapon, refilling it one round at a time rather
 * than all at once. PostWeaponAdd picks the weapon and works out the per-round time;
 * EvaluateWeight decides when a reload starts; BrainAwakeUpdate then adds rounds until the clip is
 * full. While a reload runs, the action reports background weight, and the active member also
 * drives the reload prompt and ammo HUD.
 */
using UnityEngine;

public class AIAction_SquadReload : AIAction_SquadMember
{
	public bool activeReloading = false;
	/// <summary>
	/// Stays null until PostWeaponAdd finds at least one weapon, so the earlier instant reloads do
	/// nothing.
	/// </summary>
	private WeaponProjectile mainWeapon = null;
	/// <summary>
	/// Seconds per round: a reload time of 2 s with capacity 20 gives 0.1 s.
	/// </summary>
	private float bulletReplenishTime = 0.0f;
	private float bulletReplenishTimer = 0.0f;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		InstantReload();
		if (IsActiveSquadMember())
		{
		Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>HUD_UI2D.ShowReloadPrompt(false, true); #1");
			HUD_UI2D.ShowReloadPrompt(false, true);
		}
	}
	
	protected override int EvaluateWeight()
	{
		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		// While the route handler runs, the clip is refilled at once on every evaluation.
		if (routeHandler != null && routeHandler.RunOnActive)
		{
			InstantReload();
		}
		if (activeReloading)
		{
			return (int)ActionWeights.BACKGROUND;
		}
		
		if (mainWeapon != null && !activeReloading)
		{
			if (IsActiveSquadMember())
			{
				// A manual request is consumed even when the clip is already full, so it is not
				// repeated.
				if (MonoSingletonAuto<SquadSkillManager>.Instance.manualReloadRequested)
				{
					MonoSingletonAuto<SquadSkillManager>.Instance.manualReloadRequested = false;
					if (mainWeapon.GetCurrentClipAmmo() < mainWeapon.GetClipCapacity(false, true))
					{
						BeginReload();
					}
				}
				else if (mainWeapon.GetCurrentClipAmmo() == 0)
				{
				Debug.Log (">>>>>>>>>>>>>>>>>>>>>>>>>>>>>HUD_UI2D.ShowReloadPrompt(); #2");
					HUD_UI2D.ShowReloadPrompt(true, false);
					StopFiringAllWeapons();
				}
			}
			// Applies to every squad member: an empty clip starts a reload as soon as mouse button
			// 0 is released.
			if (mainWeapon.GetCurrentClipAmmo() <= 0 && !Input.GetMouseButton(0))
			{
				BeginReload();
			}
		}
		
		// Returns 0 when not reloading, so this action never wins selection by itself.
		return 0;
	}
	
	public void StopFiringAllWeapons()
	{
		foreach(WeaponProjectile weaponProjectile in ownerBrain.ownerChar.weaponProjectileList)
		{
			if (weaponProjectile != null)
			{
				weaponProjectile.StopFire(false);
				weaponProjectile.EnemyFireReallyEnd();
			}
		}
	}
	
	private void BeginReload()
	{
		if (IsActiveSquadMember())
		{
		Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>HUD_UI2D.ShowReloadPrompt(false); #3");
			HUD_UI2D.ShowReloadPrompt(false, false);
		}
		activeReloading = true;
		// Starting the timer at a full interval delays the first round by one interval.
		bulletReplenishTimer = bulletReplenishTime;
	}
	
	private void InstantReload()
	{
		if (mainWeapon != null)
		{
			mainWeapon.Reload(0.0f);
		}
	}
	
	public override void BrainAwakeUpdate()
	{
		bulletReplenishTimer -= Time.deltaTime;
		if (bulletReplenishTimer <= 0.0f)
		{
			// Adding the interval back, rather than resetting it, carries over any overshoot. Only
			// one round is added per call, though.
			bulletReplenishTimer += bulletReplenishTime;
			mainWeapon.IncrementClipAmmo(1);
			if (mainWeapon.GetCurrentClipAmmo() >= mainWeapon.GetClipCapacity(false, true))
			{
				activeReloading = false;
			}
		}
	}
	
	public override void PostWeaponAdd()
	{
		if (ownerBrain && ownerBrain.ownerChar && ownerBrain.ownerChar.weaponProjectileList != null && ownerBrain.ownerChar.weaponProjectileList.Count > 0)
		{
			mainWeapon = ownerBrain.ownerChar.weaponProjectileList[0];
			bulletReplenishTime = mainWeapon.GetReloadTime() / mainWeapon.GetClipCapacity(false, true);
		}
		base.PostWeaponAdd();
		UpdateAmmoHUD();
	}
	
	private void UpdateAmmoHUD()
	{
		if (IsActiveSquadMember() && mainWeapon != null) {
			
			int max = mainWeapon.GetClipCapacity(true, true);
			int cur = mainWeapon.GetCurrentClipAmmo();
			// Passes the missing rounds. The overload subtracts again, so the HUD gets current
			// ammo: max 30 and cur 12 pass 18, then SetAmmo(12, 30).
			UpdateAmmoHUD(Mathf.Clamp(max - cur, 0, max), max);
		}
	}
	
	public override void BrainUpdate ()
	{
		UpdateAmmoHUD();
		
		base.BrainUpdate ();
	}
	
	private void UpdateAmmoHUD(int cur, int max)
	{
		HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
		if (hud != null)
		{
			hud.SetAmmo(Mathf.Max(0,max - cur), max);
		}
	}
    
    public override string ActionName() {
        return "AIAction_SquadReload";
    }
    
    public override string ActionTokenName() {
        return "squadreload";
    }
    
    public override string ActionStatus()
    {
        return string.Format("{0} reloading {1}",base.ActionStatus(), (activeReloading ? "YES":"NO"));
    }
}
