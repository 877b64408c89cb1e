using System;
using System.Globalization;

/// <summary>
/// A buff in force for the player or the opponent: its definition, where it came from, and its
/// effects and conditions with the buff's values put in (one entry per modified stat).
/// </summary>
public class EquippedBuff
{
	/// <summary>
	/// Where a buff comes from, as bit flags so callers can filter by several sources at once.
	/// </summary>
	[Flags]
	public enum SourceType
	{
		none = 0,
		heroAttribute = 1 << 0,
		generalSkill = 1 << 1,
		squadPassiveSkill = 1 << 2,
		barrackSkill = 1 << 3,
		specialAttack = 1 << 4,
		boosterBuilding = 1 << 5,
		all = heroAttribute | generalSkill | squadPassiveSkill | barrackSkill | specialAttack | boosterBuilding,
	}

	public string friendlyID;
	public BuffDefinition def;
	public SourceType sourceType;
	public bool overloaded;
	public string[] effectSub;
	public string[] conditionSub;

	/// <summary>
	/// values replace the definition's own values when given; ifCondition is added to every
	/// stat's condition with "&&".
	/// </summary>
	public EquippedBuff(string buffID, float[] values, string ifCondition, SourceType sourceType, bool overloaded = false)
	{
		this.friendlyID = buffID;
		this.sourceType = sourceType;
		this.overloaded = overloaded;
		this.def = MonoSingletonAuto<BuffManager>.Instance.GetGeneralBuff(buffID);

		int count = (def != null && def.modifyStat != null) ? def.modifyStat.Length : 0;
		effectSub = new string[count];
		conditionSub = new string[count];

		float[] buffValues = values ?? (def != null ? def.values : null);

		for (int i = 0; i < count; ++i)
		{
			string effect = (def.effect != null && i < def.effect.Length) ? def.effect[i] : string.Empty;
			string condition = (def.condition != null && i < def.condition.Length) ? def.condition[i] : string.Empty;

			effectSub[i] = Substitute(effect ?? string.Empty, buffValues);
			condition = Substitute(condition ?? string.Empty, buffValues);

			if (!string.IsNullOrEmpty(ifCondition))
			{
				condition = string.IsNullOrEmpty(condition) ? ifCondition : condition + "&&" + ifCondition;
			}
			conditionSub[i] = condition;
		}
	}

	/// <summary>
	/// Puts the values in place of {0}, {1} ...; with values {25}, "+{0}%" gives "+25%".
	/// </summary>
	public static string Substitute(string text, float[] values)
	{
		if (values == null || string.IsNullOrEmpty(text))
		{
			return text;
		}

		for (int i = 0; i < values.Length; ++i)
		{
			text = text.Replace("{" + i + "}", values[i].ToString(CultureInfo.InvariantCulture));
		}
		return text;
	}

	/// <summary>
	/// Called each time the buff changes a stat: the buff counts as used in this mission.
	/// </summary>
	public void FlashCard()
	{
		MonoSingletonAuto<MissionManager>.Instance.RegisterAbilityUsed(friendlyID);
	}
}
