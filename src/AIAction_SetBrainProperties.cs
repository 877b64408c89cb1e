/// <summary>
/// Copies designer values onto the brain at LateInit and sets up its target markers. Flags left
/// at -1, and an empty healthType, keep the brain's own settings; 0 clears a flag and 1 sets it.
/// </summary>
public class AIAction_SetBrainProperties : AIAction
{
	public int okToShoot = -1;
	public int okToHitReact = -1;
	public int okToDieReact = -1;
	public int okToDamage = -1;
	public int countTowardsEnemyCount = -1;
	public int updateClosestBrain = -1;
	public int boss = -1;

	/// <summary>
	/// Index of AIBrain.NormalisedCalc; -1 keeps the brain's.
	/// </summary>
	public int normaliseCalcFrom = -1;

	/// <summary>
	/// "frombuilding" gives the brain its building's health; "tobuilding" drives the building's
	/// health from the brain's.
	/// </summary>
	public string healthType = string.Empty;

	/// <summary>
	/// TargetMarker.TargetType given to the brain's target markers; 0 leaves them as they are.
	/// </summary>
	public int targetType = (int)TargetMarker.TargetType.EnemyTroop;

	public override void LateInit()
	{
		Apply(okToShoot, ref ownerBrain.okToShoot);
		Apply(okToHitReact, ref ownerBrain.okToHitReact);
		Apply(okToDieReact, ref ownerBrain.okToDieReact);
		Apply(okToDamage, ref ownerBrain.okToDamage);
		Apply(countTowardsEnemyCount, ref ownerBrain.countTowardsEnemyCount);
		Apply(updateClosestBrain, ref ownerBrain.updateClosestBrain);

		if (boss != -1)
		{
			ownerBrain.isBoss = (boss != 0);
			ownerBrain.SetBoss(ownerBrain.isBoss);
		}

		if (normaliseCalcFrom != -1)
		{
			ownerBrain.normaliseCalcFrom = (AIBrain.NormalisedCalc)normaliseCalcFrom;
		}

		if (healthType == "frombuilding")
		{
			ownerBrain.SetHealthFromOwnerBuilding();
		}
		else if (healthType == "tobuilding")
		{
			ownerBrain.SetBuildingHealthFromAIHealth(true);
		}

		if (targetType != 0)
		{
			ownerBrain.AddTargetMarker((TargetMarker.TargetType)targetType, true);
		}
	}

	private static void Apply(int value, ref bool flag)
	{
		if (value != -1)
		{
			flag = (value != 0);
		}
	}

	/// <summary>
	/// Always 0; keeps the building's health following the brain's while its building is attacked.
	/// </summary>
	protected override int EvaluateWeight()
	{
		if (healthType == "tobuilding" && ownerBrain.ownerBuilding != null && MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true) == ownerBrain.ownerBuilding)
		{
			ownerBrain.SetBuildingHealthFromAIHealth(false);
		}

		return 0;
	}

	public override string ActionName()
	{
		return "AIAction_SetBrainProperties";
	}

	public override string ActionTokenName()
	{
		return "brain";
	}
}
