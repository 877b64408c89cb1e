using UnityEngine;

/// <summary>
/// Logic mode of the squad's fire action, run every frame while the action sits in the brain's
/// background: aims, fires the member's weapons and reports whether it is firing, reloading or
/// unable to fire (the camera zooms in on a member that has just fired).
/// </summary>
public class ALM_SquadFire : AIActionLogicMode
{
	public enum SquadFireMode
	{
		Fire,
		Reload,
		Abort
	}

	public SquadFireMode mode = SquadFireMode.Abort;

	private AIAction_SquadFire ownerActionSquadFire;

	public ALM_SquadFire(AIAction newOwnerAction)
	{
		ownerBrain = newOwnerAction.ownerBrain;
		ownerAction = newOwnerAction;
		ownerActionSquadFire = (AIAction_SquadFire)newOwnerAction;
	}

	public float timeSinceLastFire
	{
		get { return ownerBrain.squadFiring.timeSinceLastFire; }
	}

	public override void Begin(int prevMode)
	{
		mode = SquadFireMode.Abort;
	}

	public override void Update()
	{
		ownerBrain.squadFiring.Update();

		bool controlled = ownerActionSquadFire.IsActiveSquadMember();
		if (controlled)
		{
			ownerActionSquadFire.UpdateRouteLookAt();
		}

		if (!ownerActionSquadFire.CanFire())
		{
			Abort();
			return;
		}

		SquadAiming aiming = ownerBrain.squadAiming;

		if (!controlled)
		{
			aiming.CheckForEnemyTargetChange(ownerBrain.gameObject, ownerBrain.GetLoyalty());
			if (!aiming.IsEnemyTargetValid(ownerBrain.gameObject, false))
			{
				aiming.enemyTarget = null;
			}
		}

		// The aim fader is switched off by UpdateAiming and is raised again while the member
		// wants to fire, so the member stands up to aim and drops back into cover after.
		bool wantsToFire = ownerActionSquadFire.UpdateFireAiming(controlled);
		aiming.SetAimingFaderActive(wantsToFire);
		ownerBrain.UpdateLookAt(aiming.aimingFader.Fade);

		if (ownerActionSquadFire.IsReloading())
		{
			mode = SquadFireMode.Reload;
			StopFiring();
			return;
		}

		mode = SquadFireMode.Fire;

		bool aimed = controlled ? aiming.aimingFader.Fade >= ownerActionSquadFire.aimReadyFade : aiming.NearAimingTarget();
		if (wantsToFire && aimed)
		{
			ownerBrain.squadFiring.FireWeapons(ownerBrain.ownerChar.weaponProjectileList, aiming.aimingCurrentPos);
			ownerBrain.vFireAtPos = aiming.aimingCurrentPos;
			SetFireAnim(true);
		}
		else if (ownerBrain.squadFiring.firing)
		{
			StopFiring();
		}
	}

	public override void End(int nextMode)
	{
		Abort();
	}

	private void Abort()
	{
		mode = SquadFireMode.Abort;
		ownerBrain.squadAiming.SetAimingFaderActive(false);
		if (ownerBrain.squadFiring.firing)
		{
			StopFiring();
		}
	}

	private void StopFiring()
	{
		ownerActionSquadFire.StopFiringWeapons();
	}

	private void SetFireAnim(bool fire)
	{
		if (ownerBrain.ownerAnim != null)
		{
			ownerBrain.ownerAnim.SetBool(AIAction_SquadFire.animVAR_Fire, fire);
		}
	}
}
