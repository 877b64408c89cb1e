/// <summary>
/// Fire logic mode. When the mode begins, it refreshes its action's ammo reading and zeroes the
/// fire timer and shot count. On exit, it hands cleanup to ResetOnModeExit. Begin does nothing
/// while the character has no weapon list.
/// </summary>
public class ALM_Fire : AIActionLogicMode
{
	public ALM_Fire(AIAction newOwnerAction)
	{
		this.ownerBrain = newOwnerAction.ownerBrain;
		this.ownerAction = newOwnerAction;
		// The cast throws unless the owner action is an AIAction_Fire.
		this.ownerActionFire = (AIAction_Fire)this.ownerAction;
	}

	public override void Begin(int prevMode)
	{
		if (this.ownerBrain.ownerChar.weaponProjectileList == null)
		{
			return;
		}
		this.ownerActionFire.currentAmmo = this.ownerActionFire.activeWeapon.GetCurrentClipAmmo();
		this.ownerActionFire.currentFireTime = 0f;
		this.ownerActionFire.shotsFired = 0;
	}

	public override void Update()
	{
		if (this.ownerBrain.ownerChar.weaponProjectileList == null)
		{
			return;
		}
	}

	public override void End(int nextMode)
	{
		this.ownerActionFire.ResetOnModeExit();
	}

	private AIAction_Fire ownerActionFire;
}
