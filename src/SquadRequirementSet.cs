/*
 * Squad requirement rules, each parsed from a "key=value" criterion, can be checked against one or
 * more squad cards and turned into localized text. Each SquadRequirementItem holds one rule: a
 * kind (rank, attack element or contained squad), a comparison and the matching value.
 * SquadRequirementSet keeps a list of these items, joins their text and reports a pass only when
 * every item passes.
 */
using System.Collections.Generic;

public sealed class SquadRequirementSet
{
	private sealed class SquadRequirementItem
	{
		public enum DataType
		{
			Undefined,
			Rank,
			Attack,
			SquadFID
		}

		public enum ComparisionType
		{
			Undefined,
			Equal,
			NotEqual,
			EqualOrGreater,
			EqualOrLess
		}

		/// <summary>
		/// Selects which value field applies: valueRank for Rank, valueAttackType for Attack,
		/// valueText for SquadFID.
		/// </summary>
		public DataType type;

		public ComparisionType comparision;

		public int valueRank;

		public string valueText = string.Empty;

		public DamageHandlerBase.DamageElement valueAttackType = DamageHandlerBase.DamageElement.Undefined;

		public static SquadRequirementItem Create(string criteriaItem)
		{
			SquadRequirementItem squadRequirementItem = null;
			// Only exactly two pieces are accepted, so a text with no '=' or with two of them,
			// such as "a=b=c", yields null.
			string[] criteriaPieces = criteriaItem.Split('=');
			if (criteriaPieces != null && criteriaPieces.Length == 2)
			{
				string key = criteriaPieces[0].Trim();
				ComparisionType comp = ComparisionType.Equal;
				string value = criteriaPieces[1].Trim();
				// One trailing character on the key picks the comparison and is removed, so
				// "barrackRank>=3" gives key "barrackRank", EqualOrGreater and value "3"; with no
				// such character the comparison stays Equal.
				if (key.EndsWith(">"))
				{
					key = key.Substring(0, key.Length - 1);
					comp = ComparisionType.EqualOrGreater;
				}
				else if (key.EndsWith("<"))
				{
					key = key.Substring(0, key.Length - 1);
					comp = ComparisionType.EqualOrLess;
				}
				else if (key.EndsWith("!"))
				{
					key = key.Substring(0, key.Length - 1);
					comp = ComparisionType.NotEqual;
				}
				// Keys are matched by prefix, so anything after "barrackRank" in the key is
				// ignored.
				if (key.StartsWith("barrackRank"))
				{
					int rank;
					// Only ranks 1 to 6 are accepted; a value that is not a number or lies out of
					// range leaves the result null.
					if (int.TryParse(value, out rank) && rank > 0 && rank <= 6)
					{
						switch (comp)
						{
						case ComparisionType.Equal:
						case ComparisionType.NotEqual:
						case ComparisionType.EqualOrGreater:
						case ComparisionType.EqualOrLess:
							squadRequirementItem = new SquadRequirementItem();
							squadRequirementItem.type = DataType.Rank;
							squadRequirementItem.comparision = comp;
							squadRequirementItem.valueRank = rank;
							break;
						}
					}
				}
				else if (key.StartsWith("barrackAttack"))
				{
					// Attack rules take only Equal and NotEqual; a "<" or ">" key leaves the
					// result null, as does an element name that, once upper-cased, is not a
					// DamageElement member.
					switch (comp)
					{
					case ComparisionType.Equal:
					case ComparisionType.NotEqual:
						if (EnumHelper.Contains(typeof(DamageHandlerBase.DamageElement), value.ToUpper()))
						{
							squadRequirementItem = new SquadRequirementItem();
							squadRequirementItem.type = DataType.Attack;
							squadRequirementItem.comparision = comp;
							squadRequirementItem.valueAttackType = (DamageHandlerBase.DamageElement)EnumHelper.EnumIntValue(typeof(DamageHandlerBase.DamageElement), value.ToUpper());
						}
						break;
					}
				}
				else if (key.StartsWith("barrackContains"))
				{
					CardDefinitionManager cardDefinitionManager = MonoSingletonAuto<CardDefinitionManager>.Instance;
					// The value must name an existing squad definition, otherwise no item is made.
					SquadCardDefinition squadCardDefinition = cardDefinitionManager.CardDefinition<SquadCardDefinition>(value);
					if (squadCardDefinition != null)
					{
						switch (comp)
						{
						case ComparisionType.Equal:
						case ComparisionType.NotEqual:
							squadRequirementItem = new SquadRequirementItem();
							squadRequirementItem.type = DataType.SquadFID;
							squadRequirementItem.comparision = comp;
							squadRequirementItem.valueText = value;
							break;
						}
					}
				}
			}
			// Null means the criterion could not be parsed or is not supported.
			return squadRequirementItem;
		}

		/// <summary>
		/// Picks a message template by kind and comparison, then fills its placeholder; an
		/// unmatched comparison leaves the template empty, so the result is empty.
		/// </summary>
		public string GetAsText()
		{
			string text = string.Empty;
			switch (type)
			{
			case DataType.Rank:
				switch (comparision)
				{
				case ComparisionType.Equal:
					text = TextManager.Msg("BARRACKREQUIREMENT_Rank_Equal");
					break;
				case ComparisionType.NotEqual:
					text = TextManager.Msg("BARRACKREQUIREMENT_Rank_NotEqual");
					break;
				case ComparisionType.EqualOrGreater:
					text = TextManager.Msg("BARRACKREQUIREMENT_Rank_EqualOrGreater");
					break;
				case ComparisionType.EqualOrLess:
					text = TextManager.Msg("BARRACKREQUIREMENT_Rank_EqualOrLess");
					break;
				}
				text = text.Replace("<VALUE>", valueRank.ToString());
				break;
			case DataType.Attack:
				switch (comparision)
				{
				case ComparisionType.Equal:
					text = TextManager.Msg("BARRACKREQUIREMENT_Attack_Equal");
					break;
				case ComparisionType.NotEqual:
					text = TextManager.Msg("BARRACKREQUIREMENT_Attack_NotEqual");
					break;
				}
				text = text.Replace("<VALUE>", TextManager.Msg($"BARRACKREQUIREMENT_AttackColour_{valueAttackType.ToString()}"));
				break;
			case DataType.SquadFID:
			{
				SquadCardDefinition squadCardDefinition = null;
				IEnumerable<SquadCardDefinition> squadDefinitions = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<SquadCardDefinition>();
				// The first definition whose friendlyID starts with valueText supplies the title
				// and number shown; if none matches, the text stays empty.
				foreach (SquadCardDefinition squadDef in squadDefinitions)
				{
					if (squadDef.baseID != null && squadDef.friendlyID.StartsWith(valueText))
					{
						squadCardDefinition = squadDef;
						break;
					}
				}
				if (squadCardDefinition != null)
				{
					switch (comparision)
					{
					case ComparisionType.Equal:
						text = TextManager.Msg("BARRACKREQUIREMENT_Contains_Equal");
						break;
					case ComparisionType.NotEqual:
						text = TextManager.Msg("BARRACKREQUIREMENT_Contains_NotEqual");
						break;
					}
					text = text.Replace("<NAME>", TextManager.Msg($"CTITLE_{squadCardDefinition.baseID}"));
					text = text.Replace("<NUMBER>", TextManager.Msg($"CNUMBER_{squadCardDefinition.baseID}"));
				}
				break;
			}
			}
			return text;
		}

		/// <summary>
		/// An empty list always fails.
		/// </summary>
		public bool GetIsMet(List<KeyValuePair<MetaCard, SquadCardDefinition>> cards)
		{
			bool result = false;
			if (cards.Count > 0)
			{
				switch (type)
				{
				case DataType.Rank:
					switch (comparision)
					{
					case ComparisionType.Equal:
						// Rank and Attack rules must hold for every card: the search looks for a
						// card that breaks the rule. For example, ranks {3, 5} with EqualOrGreater
						// 4 find the rank-3 card, so the result is false.
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => x.Value.rank != valueRank) < 0;
						break;
					case ComparisionType.NotEqual:
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => x.Value.rank == valueRank) < 0;
						break;
					case ComparisionType.EqualOrGreater:
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => x.Value.rank < valueRank) < 0;
						break;
					case ComparisionType.EqualOrLess:
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => x.Value.rank > valueRank) < 0;
						break;
					}
					break;
				case DataType.Attack:
					switch (comparision)
					{
					case ComparisionType.Equal:
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => MenuMode_Helpers.GetWeaponDamageType(x.Key.Weapon) != valueAttackType) < 0;
						break;
					case ComparisionType.NotEqual:
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => MenuMode_Helpers.GetWeaponDamageType(x.Key.Weapon) == valueAttackType) < 0;
						break;
					}
					break;
				case DataType.SquadFID:
					switch (comparision)
					{
					case ComparisionType.Equal:
						// Contains rules look at the group as a whole: Equal passes if any card's
						// friendlyID starts with valueText, and NotEqual passes only if no card's
						// does.
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => x.Value.friendlyID.StartsWith(valueText)) >= 0;
						break;
					case ComparisionType.NotEqual:
						result = cards.FindIndex((KeyValuePair<MetaCard, SquadCardDefinition> x) => x.Value.friendlyID.StartsWith(valueText)) < 0;
						break;
					}
					break;
				}
			}
			return result;
		}
	}

	private List<SquadRequirementItem> requirementItems = new List<SquadRequirementItem>();

	public SquadRequirementSet(string[] criteriaList)
	{
	}

	/// <summary>
	/// True only when at least one parsed item is held.
	/// </summary>
	public bool GetHasRequirements()
	{
		return requirementItems != null && requirementItems.Count > 0;
	}

	/// <summary>
	/// Joins the non-empty item texts with newlines; if none are non-empty, the "none" message is
	/// returned instead.
	/// </summary>
	public string GetAsText()
	{
		string text = string.Empty;
		if (requirementItems != null && requirementItems.Count > 0)
		{
			foreach (SquadRequirementItem requirementItem in requirementItems)
			{
				string itemText = requirementItem.GetAsText();
				if (!string.IsNullOrEmpty(itemText))
				{
					text = ((!string.IsNullOrEmpty(text)) ? (text + "\n" + itemText) : itemText);
				}
			}
		}
		if (string.IsNullOrEmpty(text))
		{
			text = TextManager.Msg("BARRACKREQUIREMENT_None");
		}
		return text;
	}

	/// <summary>
	/// Wraps a single card as a one-entry list so the same rules apply as for a group.
	/// </summary>
	public bool GetAreMet(MetaCard card, SquadCardDefinition cardDef)
	{
		List<KeyValuePair<MetaCard, SquadCardDefinition>> cards = new List<KeyValuePair<MetaCard, SquadCardDefinition>>();
		cards.Add(new KeyValuePair<MetaCard, SquadCardDefinition>(card, cardDef));
		return GetAreMet(cards);
	}

	/// <summary>
	/// With no items this returns true; otherwise every item is evaluated, since &amp;= does not
	/// stop early, and the result is true only if all of them pass.
	/// </summary>
	public bool GetAreMet(List<KeyValuePair<MetaCard, SquadCardDefinition>> cards)
	{
		bool allMet = true;
		if (requirementItems != null && requirementItems.Count > 0)
		{
			foreach (SquadRequirementItem requirementItem in requirementItems)
			{
				allMet &= requirementItem.GetIsMet(cards);
			}
		}
		return allMet;
	}
}
