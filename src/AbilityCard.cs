/*
 * Holds ability card definition data, including paired stat, condition and amount arrays, plus an
 * empty ability card subclass.
 */
using UnityEngine;

public class AbilityCardDefinition : CardDefinition
{
	public string actionType;
	public int[] awardExIDs;
	public string uiGroup;
	public string subText;
	public int level;

	public string[] modifyStatA;
	public string[] conditionA;
	public string[] modifyAmountA;
	public int masteryInc;
	public int maxMastery;
	public int hudSkillIdx;
}

public class AbilityCard : MetaCard
{
}
