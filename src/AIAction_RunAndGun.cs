using UnityEngine;

/// <summary>
/// Fire while on the move: the fire action's targeting, burst and reload rules, but the enemy also
/// shoots from the brain's background while it walks or runs between its points, leaving the
/// movement to the move actions.
/// </summary>
public class AIAction_RunAndGun : AIAction_Fire
{
	/// <summary>
	/// Above this speed (units per second) the enemy counts as moving.
	/// </summary>
	public float movingSpeed = 0.5f;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		logicController.RegisterLogicMode((int)AIBrainManager.ActionModes.RunAndGun, new ALM_Fire(this));
		SetPrimaryLogicMode(AIBrainManager.ActionModes.RunAndGun);
	}

	protected override int EvaluateWeight()
	{
		int weight = base.EvaluateWeight();
		if (weight > 0)
		{
			return weight;
		}

		if (ownerBrain.isDead() || MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.Complete)
		{
			return 0;
		}

		if (!OKToFirePathCheck() || shotsFired >= shootCount || currentFireTime > fireTime)
		{
			return 0;
		}

		return (ownerBrain.currentMoveSpeed > movingSpeed) ? (int)ActionWeights.BACKGROUND : 0;
	}

	/// <summary>
	/// From the background the fire action's active-only steps run here: time the burst, aim and
	/// fire.
	/// </summary>
	public override void BrainAwakeLateUpdate()
	{
		if (actionWeight != 999)
		{
			return;
		}

		currentFireTime += Time.deltaTime;
		BrainActiveLateUpdate();
	}

	public override string ActionName()
	{
		return "AIAction_RunAndGun";
	}

	public override string ActionTokenName()
	{
		return "rungun";
	}
}
