/// <summary>
/// Squad firing that also fires on its own: the controlled member shoots whenever the pointer
/// rests directly on an enemy, as well as while the screen is held.
/// </summary>
public class AIAction_SquadFire3 : AIAction_SquadFire
{
	public override bool UpdateFireAiming(bool controlled)
	{
		bool wantsToFire = base.UpdateFireAiming(controlled);
		if (!controlled)
		{
			return wantsToFire;
		}

		bool directHit = ownerBrain.squadAiming.UpdateAimingRaycast(ownerBrain.gameObject, true);
		return wantsToFire || directHit;
	}

	public override string ActionName()
	{
		return "AIAction_SquadFire3";
	}

	public override string ActionTokenName()
	{
		return "squadfire3";
	}
}
