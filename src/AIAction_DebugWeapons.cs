/// <summary>
/// Always evaluates to the background weight, and adds a weapon test index and string to the base
/// status text.
/// </summary>
public class AIAction_DebugWeapons : AIAction_SquadMember
{
	public AIAction_DebugWeapons()
	{
	}

	protected override int EvaluateWeight()
	{
		return (int)ActionWeights.BACKGROUND;
	}

	public override string ActionName()
	{
		return "AIAction_DebugWeapons";
	}

	public override string ActionTokenName()
	{
		return "debugweapons";
	}

	public override string ActionStatus()
	{
		string status = base.ActionStatus();
		// With the defaults the status ends in " 1 !", because the test string starts empty.
		return string.Concat(new object[]
		{
			status,
			" ",
			this.weaponTestIndex,
			" ",
			this.weaponTestString,
			"!"
		});
	}

	private int weaponTestIndex = 1;

	private string weaponTestString = string.Empty;
}
