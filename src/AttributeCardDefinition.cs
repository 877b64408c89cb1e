using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An attribute: something researched or bought and then assigned to buildings or the profile:
/// troops a building fields (its enemy decks and deck buffs, stats and ammo costs), a general buff,
/// or a counted upgrade such as the number of builders (modValue). Levels chain through levelUpID.
/// </summary>
[Serializable]
public class AttributeCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	public int level;
	public string cardIcon;
	public string cardModel;

	/// <summary>Research time in seconds to reach the next level (cost in levelUpCost).</summary>
	public int levelUpTime;

	/// <summary>Equip / reload costs ("commodity:amount").</summary>
	public string[] costs;
	/// <summary>Building requirements to research it ("buildingPrefix:level").</summary>
	public string[] requirements;
	/// <summary>What must exist for the card to be created (used by the attribute layout).</summary>
	public string[] createRequirement;

	public string buff;
	public float[] buffValues;

	/// <summary>"spawnerDeck:dataDeck" pairs this attribute puts on a building's spawners.</summary>
	public string[] enemyDecks;
	/// <summary>Enemy deck buffs this attribute brings (see EnemyBuffCard).</summary>
	public string[] enemyDeckBuffs;
	public bool overrideAllDecks;
	public bool overrideAmmo;
	public bool lockToBuilding;
	/// <summary>Share of the ammo used up per battle, 0..1.</summary>
	public float ammoDrain;

	public int troopSlots;
	public int hitPoints;
	public float damagePerSecond;
	public string attackType;
	public string troopSkinID;
	public string troopWeaponID;

	/// <summary>A counted amount the attribute grants (builders, turret slots ...).</summary>
	public int modValue;

	private Dictionary<string, string> resolvedEnemyDeckMap;

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		PoolBaseStrings();
		buff = GlobalStringCache.String(buff, typeof(AttributeCardDefinition), "buff");
		attackType = GlobalStringCache.String(attackType, typeof(AttributeCardDefinition), "attackType");
	}

	#region Decks and ammo
	public string[] AttributeEnemyDeckBuffs()
	{
		return (enemyDeckBuffs != null && enemyDeckBuffs.Length > 0) ? enemyDeckBuffs : null;
	}

	/// <summary>
	/// Spawner deck to data deck; null when the attribute brings no troops.
	/// </summary>
	public Dictionary<string, string> AttributeEnemyDeckMap()
	{
		if (enemyDecks == null || enemyDecks.Length == 0)
		{
			return null;
		}

		if (resolvedEnemyDeckMap == null)
		{
			resolvedEnemyDeckMap = new Dictionary<string, string>();
			foreach (string entry in enemyDecks)
			{
				string[] split = entry.Split(':');
				if (split.Length == 2)
				{
					resolvedEnemyDeckMap[split[0]] = split[1];
				}
			}
		}
		return resolvedEnemyDeckMap;
	}

	public bool OverrideAmmo()
	{
		return overrideAmmo;
	}

	/// <summary>
	/// Only attributes with an equip cost use ammo and can be rearmed.
	/// </summary>
	public bool CanReArm()
	{
		return costs != null && costs.Length > 0;
	}

	public float AmmoDrain()
	{
		return ammoDrain;
	}

	public string[] GetAmmoCosts()
	{
		return costs;
	}
	#endregion

	#region Stats
	public int GetHitPoints()
	{
		return hitPoints;
	}

	public float GetDamagePerSecond()
	{
		return damagePerSecond;
	}

	public DamageHandlerBase.DamageElement GetAttackType()
	{
		DamageHandlerBase.DamageElement element;
		DamageHandlerBase.TryParseElement(attackType, out element);
		return element;
	}

	public void GetTroopUIStats(out int hp, out float damage, out DamageHandlerBase.DamageElement element)
	{
		hp = GetHitPoints();
		damage = GetDamagePerSecond();
		element = GetAttackType();
	}

	public void GetTroopUIModel(out string skinID, out string weaponID)
	{
		skinID = troopSkinID ?? string.Empty;
		weaponID = troopWeaponID ?? string.Empty;
	}

	public string ModelAssetKey()
	{
		if (string.IsNullOrEmpty(cardModel) || cardModel.StartsWith("PF:"))
		{
			return cardModel;
		}
		return "PF:" + cardModel;
	}
	#endregion

	#region Research
	public string GetResearchCost()
	{
		return (levelUpCost != null && levelUpCost.Length > 0) ? levelUpCost[0] : string.Empty;
	}

	public int GetResearchTime()
	{
		return levelUpTime;
	}
	#endregion

	#region Text
	/// <summary>
	/// The name part of an attribute ID, before its level suffix: "attributeTank_3" gives
	/// "attributeTank".
	/// </summary>
	private static string NameKey(string friendlyID)
	{
		return string.IsNullOrEmpty(friendlyID) ? string.Empty : friendlyID.Split('_')[0];
	}

	public static string GetCardName(string friendlyID)
	{
		return TextManager.Msg("CTITLE_" + NameKey(friendlyID));
	}

	public string CardTitle()
	{
		return GetCardName(friendlyID);
	}

	public string CardDesc()
	{
		return TextManager.Msg("CDESC_" + NameKey(friendlyID));
	}

	/// <summary>
	/// Why the attribute is locked: the building named by the requirement starting with
	/// buildingPrefix must be upgraded (when the island already has it) or unlocked, to the
	/// required level. Empty when no such requirement exists.
	/// </summary>
	public string UpgradeAlertText(string buildingPrefix, bool buildingContained)
	{
		int requiredLevel = -1;
		string buildingName = buildingPrefix;
		foreach (string[] requirementList in new string[][] { requirements, createRequirement })
		{
			if (requirementList == null)
			{
				continue;
			}
			foreach (string requirement in requirementList)
			{
				string[] split = requirement.Split(':');
				int reqLevel;
				if (split.Length == 2 && (split[0].StartsWith(buildingPrefix) || buildingPrefix.StartsWith(split[0])) && int.TryParse(split[1], out reqLevel))
				{
					requiredLevel = reqLevel;
					buildingName = split[0];
					break;
				}
			}
			if (requiredLevel >= 0)
			{
				break;
			}
		}

		if (requiredLevel < 0)
		{
			return string.Empty;
		}

		if (buildingName.StartsWith("building"))
		{
			buildingName = buildingName.Remove(0, 8);
		}
		buildingName = buildingName.Trim('_');

		string text = TextManager.Msg(buildingContained ? "TROOPS_Info_AlertText_RequirementUpgrade" : "TROOPS_Info_AlertText_RequirementUnlock");
		text = text.Replace("<LEVEL>", requiredLevel.ToString());
		text = text.Replace("<NAME>", TextManager.Msg("CTITLE_" + buildingName));
		return text;
	}
	#endregion

	#region Profile lookups by name prefix
	/// <summary>
	/// The player's highest-level attribute card whose ID starts with the prefix, or null.
	/// </summary>
	public static MetaCard GetCard(string prefix)
	{
		MetaCard best = null;
		int bestLevel = -1;
		MetaCard[] cards = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
		if (cards == null)
		{
			return null;
		}

		foreach (MetaCard card in cards)
		{
			if (card == null || card.FID == null || !card.FID.StartsWith(prefix))
			{
				continue;
			}
			AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(card.FID);
			int cardLevel = def != null ? def.level : 0;
			if (cardLevel > bestLevel)
			{
				best = card;
				bestLevel = cardLevel;
			}
		}
		return best;
	}

	/// <summary>
	/// The ID of the player's current card for the prefix; without one, the lowest-level
	/// definition of that name.
	/// </summary>
	public static string GetCurrentFID(string prefix)
	{
		MetaCard card = GetCard(prefix);
		if (card != null)
		{
			return card.FID;
		}

		AttributeCardDefinition first = null;
		foreach (AttributeCardDefinition def in MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<AttributeCardDefinition>())
		{
			if (def.friendlyID == null || !def.friendlyID.StartsWith(prefix))
			{
				continue;
			}
			if (def.friendlyID == prefix)
			{
				return def.friendlyID;
			}
			if (first == null || def.level < first.level)
			{
				first = def;
			}
		}
		return first != null ? first.friendlyID : prefix;
	}

	/// <summary>
	/// The amount the player's current card for the prefix grants; unchanged when there is none.
	/// </summary>
	public static void GetModValue(string prefix, ref int value)
	{
		AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(GetCurrentFID(prefix));
		if (def != null)
		{
			value = def.modValue;
		}
	}

	/// <summary>
	/// The current amount and the amount at the top of the level chain.
	/// </summary>
	public static void GetModValues(string prefix, ref int value, ref int capacity)
	{
		AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(GetCurrentFID(prefix));
		if (def == null)
		{
			return;
		}

		value = def.modValue;
		AttributeCardDefinition top = def;
		// The chain is followed while it goes up in level, so a chain that loops back stops.
		while (!string.IsNullOrEmpty(top.levelUpID))
		{
			AttributeCardDefinition next = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(top.levelUpID);
			if (next == null || next.level <= top.level)
			{
				break;
			}
			top = next;
		}
		capacity = top.modValue;
	}
	#endregion
}
