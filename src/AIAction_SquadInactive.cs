/// <summary>
/// Holds a squad member that is neither the controlled member nor still swapping out: above every
/// normal weight, so it neither moves nor fires until the player swaps it back in.
/// </summary>
public class AIAction_SquadInactive : AIAction_SquadMember
{
	protected override int EvaluateWeight()
	{
		if (!MonoSingletonAuto<SquadController>.Instance.IsSquadCreated())
		{
			return 0;
		}

		if (!IsActiveSquadMember() && !ownerBrain.iAmActive)
		{
			return (int)ActionWeights.FORCE_ACTIVE;
		}

		return 0;
	}

	public override void BrainActiveUpdate()
	{
		StopFiringWeapons();
		StopStrafeAnimations();
		ownerBrain.SetMovementMode(AIAction_MoveTo.MovementMode.Idle);
	}

	public override string ActionName()
	{
		return "AIAction_SquadInactive";
	}

	public override string ActionTokenName()
	{
		return "squadinactive";
	}
}
