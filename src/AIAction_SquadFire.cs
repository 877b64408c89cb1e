using UnityEngine;

/// <summary>
/// The squad member's firing, run from the brain's background through ALM_SquadFire. The member
/// the player controls aims along the pointer and fires while the screen is held; other members
/// pick the best enemy target themselves. Firing waits for the raid's section play, the end of
/// a run-on and a loaded clip.
/// </summary>
public class AIAction_SquadFire : AIAction_SquadMember
{
	public static int animVAR_Fire = Animator.StringToHash("Fire");

	/// <summary>
	/// How far the aim fader must have risen (the member standing up from cover) before the
	/// controlled member's shots leave.
	/// </summary>
	public float aimReadyFade = 0.9f;

	private AIAction_SquadReload squadReload;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		logicController.RegisterLogicMode((int)AIBrainManager.ActionModes.Fire, new ALM_SquadFire(this));
		SetPrimaryLogicMode(AIBrainManager.ActionModes.Fire);
	}

	/// <summary>
	/// Always a background action, so the member fires while it moves.
	/// </summary>
	protected override int EvaluateWeight()
	{
		return (int)ActionWeights.BACKGROUND;
	}

	public bool CanFire()
	{
		if (ownerBrain.isDead() || !ownerBrain.okToShoot || !ownerBrain.iAmActive)
		{
			return false;
		}

		if (ownerBrain.ownerChar == null || ownerBrain.ownerChar.weaponProjectileList == null || ownerBrain.ownerChar.weaponProjectileList.Count == 0)
		{
			return false;
		}

		if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() != GunSquadGameController.GameMode.SectionPlay)
		{
			return false;
		}

		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		if (routeHandler != null && routeHandler.RunOnActive)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Reloading while the reload action is refilling the clip, or while the main weapon's clip is
	/// empty and waiting for it.
	/// </summary>
	public bool IsReloading()
	{
		if (squadReload == null)
		{
			squadReload = ownerBrain.FindAIAction("squadreload") as AIAction_SquadReload;
		}
		if (squadReload != null && squadReload.activeReloading)
		{
			return true;
		}

		WeaponProjectile mainWeapon = ownerBrain.ownerChar.GetWeaponProjectile(0);
		return mainWeapon != null && mainWeapon.GetCurrentClipAmmo() <= 0;
	}

	/// <summary>
	/// True while the player holds the screen anywhere but on a HUD button.
	/// </summary>
	protected bool FirePressed()
	{
		return Input.GetMouseButton(0) && !HUD_3DPressHandling.mouseOverButton();
	}

	/// <summary>
	/// Updates the member's aim and returns whether it wants to fire: the controlled member along
	/// the pointer while pressed, the others at their enemy target when they have one.
	/// </summary>
	public virtual bool UpdateFireAiming(bool controlled)
	{
		SquadAiming aiming = ownerBrain.squadAiming;
		aiming.UpdateAiming(ownerBrain.gameObject, ownerBrain.GetLoyalty(), controlled);

		if (controlled)
		{
			return FirePressed();
		}

		return aiming.enemyTarget != null;
	}

	/// <summary>
	/// Points the route's look-at handlers, which the camera follows, at the enemy group and the
	/// building under attack.
	/// </summary>
	public void UpdateRouteLookAt()
	{
		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		EnemyTargetGroup targetGroup = ownerBrain.GetEnemyTargetGroup();
		if (routeHandler != null && targetGroup != null)
		{
			routeHandler.UpdateLookAtTargeting(targetGroup);
		}
	}

	public override void OnRemove()
	{
		base.OnRemove();
		StopFiringWeapons();
	}

	public override string ActionName()
	{
		return "AIAction_SquadFire";
	}

	public override string ActionTokenName()
	{
		return "squadfire";
	}

	public override string ActionStatus()
	{
		ALM_SquadFire squadFireALM = logicController.RawLogicMode() as ALM_SquadFire;
		string mode = (squadFireALM != null) ? squadFireALM.mode.ToString() : "-";
		return string.Format("{0} {1} last shot {2:0.00}s", base.ActionStatus(), mode, ownerBrain.squadFiring.timeSinceLastFire);
	}
}
