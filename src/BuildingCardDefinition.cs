/*
 * Holds one level of a building card's data as deserialized by Unity and answers gameplay and UI
 * questions from it. Many getters fall back to the definition named by baseID when their own field
 * is unset. Per-level data is reached by walking levelUpID links from the definition whose
 * friendlyID ends in "_0". Requirement, cost, storage, limit, deck and boost fields are
 * colon-separated strings parsed on demand, and several results are memoized in private fields on
 * first use with no invalidation. The static GetInfoVariables and GetUpgradeVariables dispatch on
 * buildingType to build VariableDecorator rows, taking buffed values from BuffManager and
 * next-level deltas from the following definition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Unity fills the public fields of this serializable class. The private fields are not serialized
/// and act as lazily filled caches, so they start unset on every loaded instance.
/// ISerializationCallbackReceiver lets OnAfterDeserialize rewrite string fields once loading
/// finishes.
/// </summary>
[Serializable]
public class BuildingCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	/// <summary>
	/// Position of this definition in its levelUpID chain. GetDefinitionForLevel returns the first
	/// definition in a chain with a given value, LevelledDeckSet appends it, and requirement checks
	/// compare it with the required level.
	/// </summary>
	public int level;
	/// <summary>
	/// friendlyID of the definition that shared fallback data is read from; null makes
	/// BaseDefinition return this instance. GetMissingDependencies also matches owned buildings by
	/// comparing this value with the required definition's friendlyID.
	/// </summary>
	public string baseID;
	/// <summary>
	/// Seconds; GetLevelUpTime and GetBuffedLevelUpTime turn it into a TimeSpan.
	/// </summary>
	public int levelUpTime;
	/// <summary>
	/// Entries are "name:number" pairs such as "buildingHQ:3" or "commodityXP:5", plus entries
	/// starting with "mission" that IsRequiredMission evaluates as expressions. Each reader skips
	/// entries it cannot parse.
	/// </summary>
	public string[] requirements;
	/// <summary>
	/// Read only through BaseDefinition by BuildingLimit and BuildingLimitIncreasesAtLevel. It
	/// holds either one plain integer, or "hqLevel:limit" pairs whose limit applies once the
	/// headquarters reaches that level.
	/// </summary>
	public string[] buildingLimit;
	public string buildingType;
	public string buildingSubType;
	public string name;
	public string subName;
	public string description;
	public string icon;

	public int hitPoints;
	public int attackPoints;
	public int innerRange;
	public int range;
	public int inBuiltDefenceTroops;
	public int assignableEliteTroops;
	public bool repositionable;
	public int[] layout;
	public int[] rotationRules;

	/// <summary>
	/// Commodity produced. GetProductionRate divides produceRate by 24, so a produceRate of 480
	/// shows as 20 in the per-hour row.
	/// </summary>
	public string produceFID;
	public float produceRate;
	/// <summary>
	/// Zero hides the capacity row in the economy info dialog; the upgrade dialog needs both this
	/// and the next level's cap nonzero.
	/// </summary>
	public int produceCap;

	/// <summary>
	/// An empty value makes DeckSet read the base definition's deckSet instead.
	/// </summary>
	public string deckSet;
	public string spawnSet;
	/// <summary>
	/// Entries are "spawnerDeck:dataDeck" pairs. EnemyDeckTargets and SpawnerDeckToDataDeckMap
	/// index the part after the first colon, so every entry must contain one. A null or empty array
	/// falls back to the base definition's list.
	/// </summary>
	public string[] enemyDecks;
	/// <summary>
	/// Null or empty falls back to the base definition's buffs in EnemyDeckBuffs.
	/// </summary>
	public string[] enemyDeckBuffs;
	/// <summary>
	/// Caches EnemyDecks. Once set it is never recomputed, so later changes to enemyDecks or the
	/// base definition are not seen.
	/// </summary>
	private string[] resolvedEnemyDecks;
	/// <summary>
	/// Same caching for the filtered RuntimeEnemyDecks list.
	/// </summary>
	private string[] resolvedRuntimeEnemyDecks;

	public string assetPath;
	/// <summary>
	/// In a base definition the entries are "tag:value" pairs. In a levelled definition they are
	/// asset paths containing "&lt;tag&gt;" placeholders that AssetKey substitutes from the base
	/// definition's pairs.
	/// </summary>
	public string[] tokenizedAssetPath;
	/// <summary>
	/// AssetKey's cache, indexed by the loHi argument. The legacy path stores the same address
	/// twice so indices 0 and 1 both work.
	/// </summary>
	private List<string> resolvedAssetPath;
	public string iconAssetPath;
	/// <summary>
	/// Entries are "commodityName:amount". GetStorageCapacity buffs the first parsable one,
	/// GetStorageCapacities returns all of them unbuffed, and ResourceCommodity reads the name of
	/// the first.
	/// </summary>
	public string[] storage;

	//New members
	public bool reloadable;
	public bool consumable;
	public int modelSize;
	/// <summary>
	/// Read only from the base definition by CanFaceRoute; the same holds for canCollapse and
	/// groundCodeSuffix.
	/// </summary>
	public bool canFaceRoute;
	public bool canCollapse;
	public string groundCodeSuffix;
	/// <summary>
	/// Null here falls back to the base definition; null there too gives RouteOnly in Attackable.
	/// </summary>
	public string attackableType;
	/// <summary>
	/// Name of a DamageHandlerBase.DamageElement member. Empty falls back to the base definition,
	/// and GetDamageElement parses it case-sensitively.
	/// </summary>
	public string element;
	public int troopSlots;
	/// <summary>
	/// Null falls back to the base definition; DefaultAmmos gives one ammo value per entry.
	/// </summary>
	public string[] defaultAttributes;
	/// <summary>
	/// Entries are single attribute IDs or "name_N:M" ranges that ValidAttributes expands to one ID
	/// per level.
	/// </summary>
	public string[] validAttributes;
	/// <summary>
	/// Boost IDs unlocked at this level. GetNumAvailableBoosts, GetBoost and HighBoostIndex combine
	/// the lists of the levels in the chain.
	/// </summary>
	public string[] availableBoosts;
	/// <summary>
	/// Only the first entry, "commodity:amount", is shown in the booster dialog rows; overloadCost
	/// is read the same way.
	/// </summary>
	public string[] boostShuffleCost;
	public string[] overloadCost;
	/// <summary>
	/// Parsed with the case-insensitive bool.TryParse. Null falls back to the base definition, and
	/// null, empty or unparsable text means true. The next two fields follow the same rules.
	/// </summary>
	public string displayBuildingStats;
	public string displayInBuildPanel;
	public string displayInBattleMode;
	public float stealableMult;

	//Non Serializable Member Data
	private int levelUpCostSortKey = initialSortKey;
	/// <summary>
	/// Enemy decks built once for a proxy card of this definition by GetDamagePerSecond. It is set
	/// together with definitionDeckCardProxy, which names the target decks within it.
	/// </summary>
	private MissionDecks definitionDecks;
	private MetaCard definitionDeckCardProxy;
	/// <summary>
	/// Cache of BaseDefinition; holds this instance when baseID is null.
	/// </summary>
	private BuildingCardDefinition baseDefinition;
	/// <summary>
	/// Cache of SpawnerDeckToDataDeckMap, built from EnemyDecks on first call.
	/// </summary>
	private	Dictionary<string, string> spawnerDeckToDataDeckMap;
	/// <summary>
	/// Cache of ResolveHitFXKey's three keys, derived from ResourceCommodity on first call.
	/// </summary>
	private List<string> vfxHitKeys;
	/// <summary>
	/// Cache of the expanded list returned by ValidAttributes when this definition has its own
	/// validAttributes.
	/// </summary>
	private List<string> resolvedValidAttributes;
	/// <summary>
	/// Cache of the boosts from levels 1 through level, used by HighBoostIndex.
	/// </summary>
	private List<string> allBoosts;


	/// <summary>
	/// Subtype names compared against buildingSubType; some methods below compare with the same
	/// literal text directly.
	/// </summary>
	public static readonly string buildingSubTypeHomeBase = "HomeBase";
	public static readonly string buildingSubTypeWall = "Wall";
	public static readonly string buildingSubTypeStorage = "Storage";
	public static readonly string buildingSubTypeProduction = "Production";
	public static readonly string buildingSubTypeBunker = "Bunker";
	public static readonly string buildingSubTypeBooster = "Booster";
	public static readonly string buildingSubTypeBootcamp = "Bootcamp";
	public static readonly string buildingSubTypeWarfactory = "Warfactory";
	public static readonly string buildingSubTypeSearchplane = "Searchplane";
	public static readonly string buildingSubTypeTurret = "Turret";
	public static readonly string buildingSubTypeRewardTemple = "RewardTemple";
	/// <summary>
	/// Sentinel for levelUpCostSortKey meaning not yet computed. Static fields are initialized
	/// before any instance exists, so the instance field starts at -12345. A real cost sum equal to
	/// -12345 would be recomputed on each LevelUpCostSortKey call.
	/// </summary>
	private static readonly int initialSortKey = -12345;

	/// <summary>
	/// No work is needed before saving.
	/// </summary>
	public void OnBeforeSerialize() {}
	/// <summary>
	/// Runs after Unity has written the serialized fields. Base string handling runs first, then
	/// each listed string field is replaced by the value GlobalStringCache returns for that string,
	/// type and field name.
	/// </summary>
	public void OnAfterDeserialize() 
	{
		PoolBaseStrings();

		buildingType = GlobalStringCache.String(buildingType, typeof(BuildingCardDefinition), "buildingType");
		buildingSubType = GlobalStringCache.String(buildingSubType, typeof(BuildingCardDefinition), "buildingSubType");
		iconAssetPath = GlobalStringCache.String(iconAssetPath, typeof(BuildingCardDefinition), "iconAssetPath");
		baseID = GlobalStringCache.String(baseID, typeof(BuildingCardDefinition), "baseID");
		name = GlobalStringCache.String(name, typeof(BuildingCardDefinition), "name");
		subName = GlobalStringCache.String(subName, typeof(BuildingCardDefinition), "subName");
		// The array is passed without reassignment, so any replacement has to happen inside its
		// elements.
		GlobalStringCache.Strings(tokenizedAssetPath, typeof(BuildingCardDefinition), "tokenizedAssetPath");
	}

	/// <summary>
	/// Looks up the building definition whose ID is the card's FID. card must not be null, and
	/// callers below treat a null result as no definition.
	/// </summary>
	public static BuildingCardDefinition Definition(MetaCard card)
	{
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
	}

	/// <summary>
	/// Returns null when the card has no building definition or its definition is the last of its
	/// chain.
	/// </summary>
	public static BuildingCardDefinition NextLevelDefinition(MetaCard card)
	{
		BuildingCardDefinition bdef = BuildingCardDefinition.Definition(card);
		if (bdef == null)
		{
			return null;
		}

		if (bdef.levelUpID == null)
		{
			return null;
		}

		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(bdef.levelUpID);
	}

	/// <summary>
	/// The LINQ query is deferred, so the filter runs each time the result is enumerated and
	/// matches buildingType by exact, case-sensitive equality. Returns null, not an empty sequence,
	/// when the manager has no definitions.
	/// </summary>
	public static IEnumerable<BuildingCardDefinition> DefinitionsByBuildingType(string type)
	{
		IEnumerable<BuildingCardDefinition> all = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<BuildingCardDefinition>();
		if (all == null)
		{
			return null;
		}

		return from x in all
			   where x.buildingType == type
			   select x;
	}

	public BuildingCardDefinition NextLevelDefinition()
	{
		if (levelUpID == null)
		{
			return null;
		}

		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(levelUpID);
	}

	/// <summary>
	/// Linear scan for the definition whose levelUpID points at this one. The first match wins, and
	/// a level-zero root yields null.
	/// </summary>
	public BuildingCardDefinition PrevLevelDefinition()
	{
		IEnumerable<BuildingCardDefinition> all = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<BuildingCardDefinition>();
		if (all == null)
		{
			return null;
		}

		foreach (BuildingCardDefinition def in all)
		{
			if (def.levelUpID == friendlyID)
			{
				return def;
			}
		}

		return null;
	}

	/// <summary>
	/// The own deckSet wins when non-empty; otherwise the base's is used, with null turned into an
	/// empty string.
	/// </summary>
	public string DeckSet()
	{
		if (string.IsNullOrEmpty(deckSet))
		{
			// no deck overriding, look in base definition instead
			string result = BaseDefinition().deckSet ?? string.Empty;
			return result;
		}

		return deckSet;
	}

	/// <summary>
	/// Appends the level as a suffix: set "setA" at level 3 gives "setA:LVL3".
	/// </summary>
	public string LevelledDeckSet(string setID)
	{
		return setID + ":" + "LVL" + level;
	}

	public string LevelledDeckSet()
	{
		return LevelledDeckSet(DeckSet());
	}

	/// <summary>
	/// Unlike DeckSet, never consults the base definition; null becomes an empty string.
	/// </summary>
	public string SpawnSet()
	{
		string result = this.spawnSet ?? string.Empty;
		return result;
	}

	/// <summary>
	/// Resolved once. An empty result is still a non-null array, so it is cached too.
	/// </summary>
	public string[] EnemyDecks()
	{
		if (resolvedEnemyDecks == null)
		{
			resolvedEnemyDecks = ResolveEnemyDecks();
		}
		return resolvedEnemyDecks;
	}

	private string[] ResolveEnemyDecks()
	{
		string[] decks = this.enemyDecks;
		if (decks == null || decks.Length == 0)
		{
			// no deck overriding, look in base definition instead
			decks = BaseDefinition().enemyDecks;
			// Guarantees callers a non-null array.
			if (decks == null) { decks = new string[0]; }
		}
		return decks;
	}

	public string[] RuntimeEnemyDecks()
	{
		if (resolvedRuntimeEnemyDecks == null)
		{
			resolvedRuntimeEnemyDecks = ResolveRuntimeEnemyDecks();
		}
		return resolvedRuntimeEnemyDecks;
	}

	private string[] ResolveRuntimeEnemyDecks()
	{
		string[] decks = this.enemyDecks;
		if (decks == null || decks.Length == 0)
		{
			// no deck overriding, look in base definition instead
			decks = BaseDefinition().enemyDecks;
			if (decks == null) { decks = new string[0]; }
		}
		// Keeps entries containing "runtime" anywhere, case-sensitively: ["runtime_a:x", "b:y"]
		// gives ["runtime_a:x"].
		return decks.Where(x => x.Contains("runtime")).Select(x => x).ToArray();
	}

	/// <summary>
	/// Not cached. A null or empty own list falls back to the base definition's list, and a null
	/// there becomes an empty array.
	/// </summary>
	public string[] EnemyDeckBuffs()
	{
		if (this.enemyDeckBuffs == null || enemyDeckBuffs.Length == 0)
		{
			// no deck overriding, look in base definition instead
			string[] result = BaseDefinition().enemyDeckBuffs ?? new string[0];
			return result;
		}

		return this.enemyDeckBuffs;
	}

	/// <summary>
	/// Returns the text between the first and second colon of each entry: "spawnerA:deckB" gives
	/// "deckB". An entry without a colon throws IndexOutOfRangeException at split[1].
	/// </summary>
	public List<string> EnemyDeckTargets()
	{
		string[] decks = EnemyDecks();
		List<string> result = new List<string>();
		foreach (string eachDeck in decks)
		{
			string[] split = eachDeck.Split(new char[]{':'});
			result.Add(split[1]);
		}
		return result;
	}

	/// <summary>
	/// Builds the whole missing list just to test whether it is non-empty.
	/// </summary>
	public bool HasMissingDependencies()
	{
		return GetMissingDependencies().Count() > 0 ? true: false;
	}

	/// <summary>
	/// Checks each "name:level" requirement and ignores entries without exactly one colon or with a
	/// non-integer level. Names starting with "commodity" need the profile to hold at least that
	/// amount. Any other name counts as a building only if a definition with that exact ID exists;
	/// otherwise the entry is skipped. Returns the unmet raw entries in requirement order.
	/// </summary>
	public List<string> GetMissingDependencies()
	{
		List<string> missingDeps = new List<string>();
		if (this.requirements != null)
		{
			for (int cntr = 0; cntr < this.requirements.Length; cntr++)
			{
				string[] sections = this.requirements[cntr].Split(new char[]{':'});
				if (sections.Length == 2)
				{
					// This local hides the level field: in this loop level means the required
					// level, and this.level is the definition's own.
					int level = 0;
					if (int.TryParse(sections[1], out level))
					{
						if (sections[0].StartsWith("commodity"))
						{
							int commodityValue = MonoSingletonAuto<ProfileManager>.Instance.Commodity(sections[0]);
							// "commodityGold:250" with 200 in the profile is missing; exactly 250
							// passes.
							if (level > commodityValue )
							{
								missingDeps.Add(this.requirements[cntr]);
							}
						}
						else
						{
							BuildingCardDefinition requiredDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(sections[0]);
							if (requiredDef != null)
							{
								// A building requirement is met when any owned building's
								// definition has baseID equal to the required definition's
								// friendlyID and a level at least the required one. "buildingHQ:3"
								// is met by an owned level 3 or 4 definition whose baseID is
								// "buildingHQ".
								MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
								bool depFound = false;
								if (buildings != null)
								{
									for (int buildingCntr = 0; buildingCntr < buildings.Length; buildingCntr++)
									{
										BuildingCardDefinition bdef = BuildingCardDefinition.Definition(buildings[buildingCntr]);
										if (bdef != null
										&&  bdef.baseID == requiredDef.friendlyID
										&&  bdef.level >= level
										)
										{
											depFound = true;
											break;
										}
									}
								}

								if (!depFound)
								{
									missingDeps.Add(this.requirements[cntr]);
								}
							}
						}
					}
				}
			}
		}

		return missingDeps;
	}

	/// <summary>
	/// Turns each missing entry into localized text, concatenated with no separator. Building names
	/// are looked up under the requirement name plus "_1", a different ID from the one
	/// GetMissingDependencies resolves, so an entry is dropped when that lookup fails.
	/// </summary>
	public string GetMissingDependenciesAsText()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		List<string> missingDeps = GetMissingDependencies();
		if (missingDeps.Count > 0)
		{
			foreach (string eachString in missingDeps)
			{
				string[] sections = eachString.Split(new char[]{':'});
				int level;
				if (sections.Length == 2
				&&  int.TryParse(sections[1], out level)
				)
				{
					if (sections[0].StartsWith("commodity"))
					{
						stringBuilder.Append(
							string.Format(TextManager.Msg("BUILDREQUIREMENT_Commodity")
							, level
							, TextManager.Msg(sections[0]))
							);
					}
					else
					{
						BuildingCardDefinition requiredDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(sections[0]+"_1");
						if (requiredDef != null)
						{
							// Counts how many of this definition's friendlyID the profile holds;
							// zero selects the LevelFirst wording.
							int plotCount = MonoSingletonAuto<ProfileManager>.Instance.CountResources(friendlyID, true, true);
							// A null name shows as "???".
							string buildingName = requiredDef.name != null ? TextManager.Msg(requiredDef.name) : "???";
							// A required level of 1 or below always uses the Base message. Above 1
							// the choice is LevelFirst with none owned, Level when this definition
							// is level 0, and MaxLevel otherwise.
							if (level > 1)
							{
								if (plotCount == 0)
								{
									stringBuilder.Append(string.Format(TextManager.Msg("BUILDREQUIREMENT_LevelFirst")
										, buildingName
										, level
									));
								}
								else
								{ 
									if (this.level == 0)
									{
										stringBuilder.Append(string.Format(TextManager.Msg("BUILDREQUIREMENT_Level")
											, buildingName
											, level
											));
									}
									else
									{
										stringBuilder.Append(string.Format(TextManager.Msg("BUILDREQUIREMENT_MaxLevel")
											, buildingName
											, level
											));
									}
								}
							}
							else
							{
								stringBuilder.Append(string.Format(TextManager.Msg("BUILDREQUIREMENT_Base")
									, buildingName
									));
							}
						}
					}
				}
			}
		}

		return stringBuilder.ToString();
	}

	/// <summary>
	/// Finds the first inherited levelUpReward entry "commodity:amount" whose name matches exactly
	/// and whose amount parses, stores it in reward and returns true. A matching entry with a
	/// non-integer amount still writes 0 to reward through TryParse before the search continues, so
	/// reward can change even when false is returned.
	/// </summary>
	public bool GetLevelUpCommodityReward(string commodity, ref int reward)
	{
		if (this.levelUpReward != null)
		{
			//levelUpReward":["commodityGold:0"] 
			for (int cntr = 0; cntr < this.levelUpReward.Length; cntr++)
			{
				string[] sections = this.levelUpReward[cntr].Split(new char[]{':'});
				if (sections.Length == 2 
				&&	sections[0] == commodity
				&& 	int.TryParse(sections[1], out reward)
				)
				{
					return true;
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Chooses rows by buildingType. "Defence", "Economy" and "Support" get extra rows on top of
	/// the shared building rows; any other value, null included, gets only the shared rows. Returns
	/// null when the card has no definition.
	/// </summary>
	public static List<VariableDecorator> GetInfoVariables(MetaCard card)
	{ 
		BuildingCardDefinition def = BuildingCardDefinition.Definition(card);
		if (def == null) {return null;}
		switch (def.buildingType)
		{
			case "Defence": return BuildingCardDefinition.GetInfoVariables_Defence(card);
			case "Economy": return BuildingCardDefinition.GetInfoVariables_Economy(card);
			case "Support": return BuildingCardDefinition.GetInfoVariables_Support(card);
			default: return BuildingCardDefinition.GetInfoVariables_Building(card);
		}
	}

	/// <summary>
	/// Same dispatch as GetInfoVariables, for the upgrade dialog's current-value and next-level
	/// delta rows.
	/// </summary>
	public static List<VariableDecorator> GetUpgradeVariables(MetaCard card)
	{
		BuildingCardDefinition def = BuildingCardDefinition.Definition(card);
		if (def == null) {return null;}
		switch (def.buildingType)
		{
			case "Defence": return BuildingCardDefinition.GetUpgradeVariables_Defence(card);
			case "Economy": return BuildingCardDefinition.GetUpgradeVariables_Economy(card);
			case "Support": return BuildingCardDefinition.GetUpgradeVariables_Support(card);
			default: return BuildingCardDefinition.GetUpgradeVariables_Building(card);
		}
	}


	/// <summary>
	/// The first argument of VariableDecorator.Create orders rows, so 0 keeps hit points first.
	/// Values are passed as delegates, so their text is produced when the decorator calls them
	/// rather than here.
	/// </summary>
	public static List<VariableDecorator> GetInfoVariables_Building(MetaCard card)
	{
		List<VariableDecorator> result = new List<VariableDecorator>();
		BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
		if (result != null && definition != null)
		{
			result.Add(VariableDecorator.Create(0, TextManager.Msg("INFODIALOG_HitPoints"), "Icon_HP", definition.GetBuffedHitPointsAsString, null));
			// Partial-reload buildings add their reload cost rows after hit points.
			if (card.BuildingIsPartialReloadType())
			{
				result.AddRange(card.ScaledReloadCostDecorators(false));
			}
		}

		return result;
	}

	/// <summary>
	/// Hit points show the current value and the gain to the next level; experience, at order 99,
	/// has only the upgrade column.
	/// </summary>
	public static List<VariableDecorator> GetUpgradeVariables_Building(MetaCard card)
	{
		List<VariableDecorator> result = new List<VariableDecorator>();
		BuildingCardDefinition currDefinition = BuildingCardDefinition.Definition(card);
		if (result != null && currDefinition != null)
		{
			result.Add(VariableDecorator.Create(0, TextManager.Msg("INFODIALOG_HitPoints"), "Icon_HP", currDefinition.GetHitPointsAsString, currDefinition.GetHitPointsUpgradeAsString));
			result.Add(VariableDecorator.Create(99, TextManager.Msg("INFODIALOG_Experience"), "commodityXP", null, currDefinition.GetExperienceGainedUpgradeAsString));
			if (card.BuildingIsPartialReloadType())
			{
				result.AddRange(card.ReloadCostDecoratorsUpgrade());
			}
		}

		return result;
	}

	public int GetHitPoints()
	{
		return this.hitPoints;
		
	}

	public string GetHitPointsAsString()
	{
		return this.hitPoints.ToString();
	}

	/// <summary>
	/// The receiver's key string is "&lt;subType&gt;_ON &lt;type&gt;_ON", such as "Turret_ON
	/// Defence_ON" for a turret defence. Buffs keyed to either the subtype or the type can then
	/// modify the "BuildingHP" stat for this controller.
	/// </summary>
	public float GetBuffedHitPoints(BuildingController buildingController)
	{
			float hp = this.hitPoints;
			DamageReceiver receiver = new DamageReceiver();
			receiver.ParseReceiver(GetDamageElement(), this.buildingSubType + "_ON " + this.buildingType + "_ON");
			hp = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(hp, "BuildingHP", false, receiver, null, true, buildingController);

		return hp;
	}

	/// <summary>
	/// Splits buffed hit points into two parts: ModifyStat limited to hero attribute sources gives
	/// the attribute bonus, and ModifyStat over all sources gives the rest as booster bonus. Raw
	/// 1000, attribute-only 1100 and all-sources 1250 give "1000", the attribute colour, " +100",
	/// the booster colour and " +150". Runs only while the UI has a selected card, whose IID
	/// locates the building controller.
	/// </summary>
	public string GetBuffedHitPointsAsString()
	{
		if (MonoSingleton<UIGame>.Instance.SelectedCard != null)
		{
			float rawHp = this.hitPoints;
			DamageReceiver receiver = new DamageReceiver();
			receiver.ParseReceiver(GetDamageElement(), this.buildingSubType + "_ON " + this.buildingType + "_ON");
			BuildingController ownerBuilding = BuildingCardDefinition.FindBuildingController(MonoSingleton<UIGame>.Instance.SelectedCard.IID);
			float hpAttributes = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(rawHp, "BuildingHP", false, receiver, null, true, ownerBuilding, EquippedBuff.SourceType.heroAttribute);
			float hpBoosts = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(rawHp, "BuildingHP", false, receiver, null, true, ownerBuilding);

			// Casting truncates toward zero, so fractional buffs below 1 are not shown.
			int rawHpInt = (int)(rawHp);
			int baseHpInt = (int)(hpAttributes);
			int boostedHpInt = (int)(hpBoosts);

			// how much it was boosted by
			int attackBuffAmount = baseHpInt - rawHpInt;
			int healthBoostAmount = boostedHpInt - baseHpInt;

			if (attackBuffAmount > 0)
			{
				if (healthBoostAmount > 0)
				{
					return rawHpInt.ToString()
						+ MetaConstsManager.metaConsts.buildingInfoAttributeColour
						+ " +"
						+ (attackBuffAmount).ToString()
						+ MetaConstsManager.metaConsts.buildingInfoBoosterColour
						+ " +"
						+ (healthBoostAmount).ToString();
				}
				else
				{
					return rawHpInt.ToString()
						+ MetaConstsManager.metaConsts.buildingInfoAttributeColour
						+ " +"
						+ (attackBuffAmount).ToString();
				}
			}
			else if (healthBoostAmount > 0)
			{
				return rawHpInt.ToString()
						+ MetaConstsManager.metaConsts.buildingInfoBoosterColour
						+ " +"
						+ (healthBoostAmount).ToString();
			}
			else
			{
				return rawHpInt.ToString();
			}
		}

		// Without a selected card the plain, unbuffed value is shown.
		return this.GetHitPointsAsString();
	}

	/// <summary>
	/// Empty string at the last level of the chain.
	/// </summary>
	public string GetHitPointsNextLevelAsString()
	{
		BuildingCardDefinition nextLevel = this.NextLevelDefinition();
		if (nextLevel == null) {return string.Empty;}

		return nextLevel.hitPoints.ToString();
	}

	public string GetHitPointsUpgradeAsString()
	{
		BuildingCardDefinition nextLevel = this.NextLevelDefinition();
		if (nextLevel == null) {return string.Empty;}

		// Can be zero or negative if the next level has no more hit points; 1200 next and 1000 now
		// gives "200".
		return (nextLevel.hitPoints - this.hitPoints).ToString();
	}

	/// <summary>
	/// Empty when levelUpReward has no parsable commodityXP entry; otherwise the XP granted on
	/// levelling up.
	/// </summary>
	public string GetExperienceGainedUpgradeAsString()
	{
		int experienceGain = 0;
		if (GetLevelUpCommodityReward("commodityXP", ref experienceGain))
		{
			return experienceGain.ToString();
		}
		return string.Empty;
	}

	public string GetDefenceTroopsAsString()
	{
		return this.inBuiltDefenceTroops.ToString();
	}

	public string GetDefenceTroopsNextLevelAsString()
	{
		BuildingCardDefinition nextLevel = this.NextLevelDefinition();
		if (nextLevel == null) {return string.Empty;}

		return nextLevel.inBuiltDefenceTroops.ToString();
	}

	public string GetDefenceTroopsUpgradeAsString()
	{
		BuildingCardDefinition nextLevel = this.NextLevelDefinition();
		if (nextLevel == null) {return string.Empty;}

		// Empty at the last level; otherwise next minus current, so 4 now and 6 next gives "2".
		return (nextLevel.inBuiltDefenceTroops - this.inBuiltDefenceTroops).ToString();
	}

	/// <summary>
	/// Adds support rows on top of the shared building rows. Storage rows appear only when storage
	/// is set, and the HQ also shows damage per second there. Buildings whose baseID starts with
	/// "buildingBoost" show boost count and boost costs. baseID must be non-null here, since
	/// StartsWith is called on it.
	/// </summary>
	public static List<VariableDecorator> GetInfoVariables_Support(MetaCard card)
	{
		List<VariableDecorator> result = BuildingCardDefinition.GetInfoVariables_Building(card);
		BuildingCardDefinition currDefinition = BuildingCardDefinition.Definition(card);
		if (result != null && currDefinition != null)
		{
			if (currDefinition.storage != null)
			{
				if (currDefinition.baseID == "buildingHQ")
				{
					// No controller is passed, so only buffs that need no particular building
					// apply.
					string dpsStr = currDefinition.GetBuffedDamagePerSecondString();
					string iconKey = string.Empty;
					Color statColour = Color.white;
					// Maps the damage element to the icon key used for the row.
					MenuMode_Helpers.GetDamageSpriteAndColour(currDefinition.GetDamageElement(), out iconKey, out statColour);

					if (!string.IsNullOrEmpty(dpsStr))
					{
						result.Add(VariableDecorator.Create(9, TextManager.Msg("INFODIALOG_DamagePerSecond")
							, iconKey
							, delegate { return dpsStr; }
							, null
							));
					}
				}

				Dictionary<string, int> caps = currDefinition.GetStorageCapacities();
				int baseIdx = 10; // ordering within sorted list to ensure variables are ordered as desired
				// Each capacity, keyed by full commodity name, gets a row at the same order value,
				// with the commodity as icon and the unbuffed amount from GetStorageCapacities.
				foreach (KeyValuePair<string, int> cap in caps)
				{
					// Copied into a loop-local so each delegate returns its own capacity.
					int thisCap = cap.Value;
					result.Add(VariableDecorator.Create(baseIdx
						, TextManager.Msg(cap.Key) + " Storage"
						, cap.Key
						, delegate { return thisCap.ToString();}
						, null
						));
				}
			}

			if (currDefinition.baseID.StartsWith("buildingBoost"))
			{
				// Counts boosts over levels 0 to this level, not just this level's.
				int numBoosts = currDefinition.GetNumAvailableBoosts();
				result.Add(VariableDecorator.Create(10
						, TextManager.Msg("INFODIALOG_NumBoosts")
						, "Icon_Booster2"
						, delegate { return numBoosts.ToString();}
						, null
						));

				if (currDefinition.boostShuffleCost != null)
				{
					// Only the first entry is shown: "commodityGem:20" shows the commodity as icon
					// and "20" as text. A non-null array must have at least one entry.
					string[] boostSplit = currDefinition.boostShuffleCost[0].Split(new char[] { ':' });
					if (boostSplit.Length == 2)
					{
						result.Add(VariableDecorator.Create(11
							, TextManager.Msg("INFODIALOG_NewBoost")
							, boostSplit[0]
							, delegate { return boostSplit[1];}
							, null
							));
					}
				}

				if (currDefinition.overloadCost != null)
				{
					string[] boostSplit = currDefinition.overloadCost[0].Split(new char[] { ':' });
					if (boostSplit.Length == 2)
					{
						result.Add(VariableDecorator.Create(12
							, TextManager.Msg("INFODIALOG_Overload")
							, boostSplit[0]
							, delegate { return boostSplit[1];}
							, null
							));
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Like GetInfoVariables_Support, but each row carries the change to the next level. When there
	/// is no next level only the shared building rows are returned.
	/// </summary>
	public static List<VariableDecorator> GetUpgradeVariables_Support(MetaCard card)
	{
		List<VariableDecorator> result = BuildingCardDefinition.GetUpgradeVariables_Building(card);
		BuildingCardDefinition currDefinition = BuildingCardDefinition.Definition(card);
		BuildingCardDefinition nextDefinition = BuildingCardDefinition.NextLevelDefinition(card);
		if (result != null && currDefinition != null && nextDefinition != null)
		{
			if (currDefinition.storage != null)
			{
				if (currDefinition.baseID == "buildingHQ")
				{
					// Uses unbuffed damage for both levels, so the delta reflects definition data
					// only.
					float dpsCurr = currDefinition.GetDamagePerSecond();
					float dpsNext = nextDefinition.GetDamagePerSecond();
					string iconKey = string.Empty;
					Color statColour = Color.white;
					MenuMode_Helpers.GetDamageSpriteAndColour(currDefinition.GetDamageElement(), out iconKey, out statColour);

					// A next level with no damage hides the row.
					if (dpsNext > 0)
					{
						result.Add(VariableDecorator.Create(9
							, TextManager.Msg("INFODIALOG_DamagePerSecond")
							, iconKey
							, delegate { return dpsCurr.ToString("0.##"); }
							, delegate { return (dpsNext - dpsCurr).ToString("0.##"); }
							));
					}
				}

				Dictionary<string, int> capsCurr = currDefinition.GetStorageCapacities();
				Dictionary<string, int> capsNext = nextDefinition.GetStorageCapacities();
				int baseIdx = 10; // ordering within sorted list to ensure variables are ordered as desired
				foreach (KeyValuePair<string, int> cap in capsCurr)
				{
					int thisCap = cap.Value;
					int nextCap = 0;
					// Only commodities stored at both levels are listed, each with the package
					// icon and the next-minus-current delta.
					if (capsNext.TryGetValue(cap.Key, out nextCap))
					{
						result.Add(VariableDecorator.Create(baseIdx
							, TextManager.Msg(cap.Key) + " Storage"
							, "Icon_PKG"
							, delegate { return thisCap.ToString();}
							, delegate { return (nextCap - thisCap).ToString();}
							));
					}
				}
			}

			if (currDefinition.baseID.StartsWith("buildingBoost"))
			{
				int numBoosts = currDefinition.GetNumAvailableBoosts();
				int nextBoosts = nextDefinition.GetNumAvailableBoosts();
				// Orders 101 to 103 place these rows after the experience row at 99.
				result.Add(VariableDecorator.Create(101
						, TextManager.Msg("INFODIALOG_NumBoosts")
						, "Icon_Booster2"
						, delegate { return numBoosts.ToString();}
						, delegate { return (nextBoosts - numBoosts).ToString();}
						));

				if (currDefinition.boostShuffleCost != null && nextDefinition.boostShuffleCost != null)
				{
					string[] splits = currDefinition.boostShuffleCost[0].Split(new char[] { ':' });
					string[] nextSplits = nextDefinition.boostShuffleCost[0].Split(new char[] { ':' });
					if (splits.Length == 2 && nextSplits.Length == 2)
					{
						result.Add(VariableDecorator.Create(102
							, TextManager.Msg("INFODIALOG_NewBoost")
							, splits[0]
							, delegate { return splits[1];}
							, delegate { return (int.Parse(nextSplits[1]) - int.Parse(splits[1])).ToString();}
							));
					}
				}

				if (currDefinition.overloadCost != null && nextDefinition.overloadCost != null)
				{
					string[] splits = currDefinition.overloadCost[0].Split(new char[] { ':' });
					string[] nextSplits = nextDefinition.overloadCost[0].Split(new char[] { ':' });
					if (splits.Length == 2 && nextSplits.Length == 2)
					{
						result.Add(VariableDecorator.Create(103
							, TextManager.Msg("INFODIALOG_Overload")
							, splits[0]
							, delegate { return splits[1];}
							, delegate { return (int.Parse(nextSplits[1]) - int.Parse(splits[1])).ToString();}
							));
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Resolves a building's meta ID to the live controller on its grid cell. It finds the card
	/// among the island cards, builds a GridLocation from row GridY and column GridX, and returns
	/// that cell's controller. Returns null when the card or the cell is missing.
	/// </summary>
	public static BuildingController FindBuildingController(MetaID buildingMetaID)
	{
		MetaCard card = MissionManager.GetIslandCards().Card(buildingMetaID);
		if (card != null)
		{
			GridLocation loc = new GridLocation(card.GridY, card.GridX);
			GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(loc);
			if (cell != null)
			{
				return cell.BuildingController;
			}
		}

		return null;
	}

	/// <summary>
	/// Passes the building's own controller so building-specific buffs count in the damage text.
	/// </summary>
	public static List<VariableDecorator> GetInfoVariables_Defence(MetaCard card)
	{
		List<VariableDecorator> result = BuildingCardDefinition.GetInfoVariables_Building(card);
		BuildingCardDefinition currDefinition = BuildingCardDefinition.Definition(card);
		if (result != null && currDefinition != null)
		{
			string dpsStr = currDefinition.GetBuffedDamagePerSecondString(BuildingCardDefinition.FindBuildingController(card.IID));
			string iconKey = string.Empty;
			Color statColour = Color.white;
			MenuMode_Helpers.GetDamageSpriteAndColour(currDefinition.GetDamageElement(), out iconKey, out statColour);

			if (!string.IsNullOrEmpty(dpsStr))
			{
				result.Add(VariableDecorator.Create(10
					, TextManager.Msg("INFODIALOG_DamagePerSecond")
					, iconKey
					, delegate { return dpsStr; }
					, null
					));
			}
		}

		return result;
	}

	/// <summary>
	/// Applies BuildingATK modifiers to the raw DPS twice: first limited to hero attribute sources,
	/// then from all sources, each with a fresh attacker against the same receiver. The attribute
	/// part is the first result minus raw, and the booster part is the all-sources result minus the
	/// first, both formatted to two decimals. Raw 50, 55 after attributes and 60 overall give "50",
	/// attribute colour, " +5", booster colour, " +5". buildingSubType and buildingType must be
	/// non-null, since both are upper-cased as attacker keys.
	/// </summary>
	public string GetBuffedDamagePerSecondString(BuildingController ownerBuilding = null)
	{
		float rawDPS = this.GetDamagePerSecond();
		DamageReceiver aReceiver = new DamageReceiver();
		aReceiver.ParseReceiver(GetDamageElement(), string.Empty);
		DamageAttacker aAttacker = new DamageAttacker();
		aAttacker.SetOwner(DamageHandlerBase.Owner.Enemy);
		aAttacker.activeKeys.Add(this.buildingSubType.ToUpper(), true);
		aAttacker.activeKeys.Add(this.buildingType.ToUpper(), true);
		string buildingATKConditions = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString(string.Empty, "BuildingATK", aAttacker, null, true, ownerBuilding, EquippedBuff.SourceType.heroAttribute);
		aAttacker.ParseAttacker(GetDamageElement(), rawDPS, buildingATKConditions);
		aAttacker.ParseConditionStrings();
		aAttacker.UpdateConditions(0);
		float rawDPSAfterHeroAtts = aAttacker.ApplyToReceiver(aReceiver);

		DamageAttacker bAttacker = new DamageAttacker();
		bAttacker.SetOwner(DamageHandlerBase.Owner.Enemy);
		bAttacker.activeKeys.Add(this.buildingSubType.ToUpper(), true);
		bAttacker.activeKeys.Add(this.buildingType.ToUpper(), true);
		string buildingATKModifiers = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString(string.Empty, "BuildingATK", bAttacker, null, true, ownerBuilding);
		bAttacker.ParseAttacker(GetDamageElement(), rawDPS, buildingATKModifiers);
		bAttacker.ParseConditionStrings();
		bAttacker.UpdateConditions(0);
		float boostedDPS = bAttacker.ApplyToReceiver(aReceiver);

		// how much it was boosted by
		float attackSourceBuffAmount = rawDPSAfterHeroAtts - rawDPS;
		float boosterBuffAmount = boostedDPS - rawDPSAfterHeroAtts;

		if (attackSourceBuffAmount > 0)
		{
			if (boosterBuffAmount > 0)
			{
				return rawDPS.ToString("0.##")
					+ MetaConstsManager.metaConsts.buildingInfoAttributeColour
					+ " +"
					+ (attackSourceBuffAmount).ToString("0.##")
					+ MetaConstsManager.metaConsts.buildingInfoBoosterColour
					+ " +"
					+ (boosterBuffAmount).ToString("0.##");
			}
			else
			{
				return rawDPS.ToString("0.##")
						+ MetaConstsManager.metaConsts.buildingInfoAttributeColour
						+ " +"
						+ (attackSourceBuffAmount).ToString("0.##");
			}
		}
		else if (boosterBuffAmount > 0)
		{
			return rawDPS.ToString("0.##")
					+ MetaConstsManager.metaConsts.buildingInfoBoosterColour
					+ " +"
					+ (boosterBuffAmount).ToString("0.##");
		}
		else
		{
			return rawDPS.ToString("0.##");
		}
	}

	/// <summary>
	/// The same calculation in a single all-sources pass, returning the buffed number rather than
	/// text.
	/// </summary>
	public float GetBuffedDamagePerSecond(BuildingController ownerBuilding = null)
	{
		float rawDPS = this.GetDamagePerSecond();
		DamageReceiver receiver = new DamageReceiver();
		receiver.ParseReceiver(GetDamageElement(), string.Empty);
		DamageAttacker attacker = new DamageAttacker();
		attacker.SetOwner(DamageHandlerBase.Owner.Enemy);
		attacker.activeKeys.Add(this.buildingSubType.ToUpper(), true);
		attacker.activeKeys.Add(this.buildingType.ToUpper(), true);
		string buildingATKConditions = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString(string.Empty, "BuildingATK", attacker, null, true, ownerBuilding);
		attacker.ParseAttacker(GetDamageElement(), rawDPS, buildingATKConditions);
		attacker.ParseConditionStrings();
		attacker.UpdateConditions(0);
		float dps = attacker.ApplyToReceiver(receiver);

		return dps;
	}

	/// <summary>
	/// Shows unbuffed current DPS and the unbuffed gain to the next level. The row is hidden when
	/// the next level deals no damage, and there are no defence rows without a next level.
	/// </summary>
	public static List<VariableDecorator> GetUpgradeVariables_Defence(MetaCard card)
	{
		List<VariableDecorator> result = BuildingCardDefinition.GetUpgradeVariables_Building(card);
		BuildingCardDefinition currDefinition = BuildingCardDefinition.Definition(card);
		BuildingCardDefinition nextDefinition = BuildingCardDefinition.NextLevelDefinition(card);
		if (result != null && currDefinition != null && nextDefinition != null)
		{
			float dpsCurr = currDefinition.GetDamagePerSecond();
			float dpsNext = nextDefinition.GetDamagePerSecond();
			string iconKey = string.Empty;
			Color statColour = Color.white;
			MenuMode_Helpers.GetDamageSpriteAndColour(currDefinition.GetDamageElement(), out iconKey, out statColour);

			if (dpsNext > 0)
			{
				result.Add(VariableDecorator.Create(10
					, TextManager.Msg("INFODIALOG_DamagePerSecond")
					, iconKey
					, delegate { return dpsCurr.ToString("0.##"); }
					, delegate { return (dpsNext - dpsCurr).ToString("0.##"); }
					));
			}
		}

		return result;
	}

	/// <summary>
	/// Storage buildings get a capacity row; production buildings get a per-hour rate plus, when
	/// produceCap is nonzero, a capacity row. Subtypes are matched by literal text.
	/// </summary>
	public static List<VariableDecorator> GetInfoVariables_Economy(MetaCard card)
	{
		List<VariableDecorator> result = BuildingCardDefinition.GetInfoVariables_Building(card);
		BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
		if (result != null && definition != null)
		{
			if (definition.buildingSubType == "Storage")
			{
				string commodityStr = string.Empty;
				// A null or empty storage array throws here and is caught, leaving an empty icon
				// key rather than failing the dialog.
				try
				{
					string[] storageCommoditySplit = definition.storage[0].Split(new char[]{':'});
					commodityStr = storageCommoditySplit[0];
				}
				catch
				{
					commodityStr = string.Empty;
				}
				// The value is the buffed capacity from GetStorageCapacity, computed when the row
				// is shown.
				result.Add(VariableDecorator.Create(10
					, TextManager.Msg("INFODIALOG_Storage")
					, commodityStr
					, delegate { return definition.GetStorageCapacity().ToString();}
					, null
					));
			}

			if (definition.buildingSubType == "Production")
			{
				result.Add(VariableDecorator.Create(11
					, TextManager.Msg("INFODIALOG_MakesPerHour")
					, definition.GetProductionCommodity()
					, delegate { return definition.GetProductionRateAsString();}
					, null
					));

				if (definition.produceCap != 0)
				{
					result.Add(VariableDecorator.Create(12
						, TextManager.Msg("INFODIALOG_Capacity")
						, definition.GetProductionCommodity()
						, delegate { return definition.produceCap.ToString();}
						, null
						));
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Upgrade version of the economy rows. Deltas compare buffed storage capacities and unbuffed
	/// production rates and caps of the two levels.
	/// </summary>
	public static List<VariableDecorator> GetUpgradeVariables_Economy(MetaCard card)
	{
		List<VariableDecorator> result = BuildingCardDefinition.GetUpgradeVariables_Building(card);
		BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
		BuildingCardDefinition nextLevelDefinition = BuildingCardDefinition.NextLevelDefinition(card);
		if (result != null && definition != null && nextLevelDefinition != null)
		{
			if (definition.buildingSubType == "Storage")
			{
				string commodityStr = string.Empty;
				try
				{
					string[] storageCommoditySplit = definition.storage[0].Split(new char[]{':'});
					commodityStr = storageCommoditySplit[0];
				}
				catch
				{
					commodityStr = string.Empty;
				}
				result.Add(VariableDecorator.Create(10
					, TextManager.Msg("INFODIALOG_Storage")
					, commodityStr
					, delegate { return definition.GetStorageCapacity().ToString();}
					, delegate { return (nextLevelDefinition.GetStorageCapacity() - definition.GetStorageCapacity()).ToString();}
					));
			}

			if (definition.buildingSubType == "Production")
			{
				result.Add(VariableDecorator.Create(11
					, TextManager.Msg("INFODIALOG_MakesPerHour")
					, definition.GetProductionCommodity()
					, delegate { return definition.GetProductionRateAsString();}
					, delegate { return definition.GetProductionRateUpgradeAsString();}
					));

				// The capacity row needs a nonzero cap at both levels.
				if (definition.produceCap != 0 && nextLevelDefinition.produceCap != 0)
				{
					result.Add(VariableDecorator.Create(12
						, TextManager.Msg("INFODIALOG_Capacity")
						, definition.GetProductionCommodity()
						, delegate { return definition.GetProductionCap().ToString();}
						, delegate { return (nextLevelDefinition.GetProductionCap() - definition.GetProductionCap()).ToString();}
						));
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Adds the availableBoosts counts of every level from 0 to this.level along the chain: level 2
	/// with none at 0, two at 1 and one at 2 gives 3. Each GetDefinitionForLevel call walks the
	/// chain from level 0 again.
	/// </summary>
	public int GetNumAvailableBoosts()
	{
		int numBoosts = 0;
		for (int cntr = 0 ; cntr <= this.level ; cntr++)
		{
			BuildingCardDefinition bdef = GetDefinitionForLevel(cntr);
			if (bdef != null && bdef.availableBoosts != null)
			{
				numBoosts += bdef.availableBoosts.Length;
			}
		}

		return numBoosts;
	}

	public string GetProductionCommodity()
	{
		return this.produceFID;
	}

	/// <summary>
	/// Divides the stored rate by 24; the dialogs label the result as per hour.
	/// </summary>
	public float GetProductionRate()
	{
		return this.produceRate / 24.0f;
	}

	public string GetProductionRateAsString()
	{
		return this.GetProductionRate().ToString();
	}

	public string GetProductionRateNextLevelAsString()
	{
		BuildingCardDefinition nextLevel = this.NextLevelDefinition();
		if (nextLevel == null) {return string.Empty;}

		return nextLevel.GetProductionRateAsString();
	}

	public string GetProductionRateUpgradeAsString()
	{
		BuildingCardDefinition nextLevel = this.NextLevelDefinition();
		if (nextLevel == null) {return string.Empty;}

		return (nextLevel.GetProductionRate() - this.GetProductionRate()).ToString();
	}

	public int GetDamagePerSecond()
	{
		// The DPS is based on the number of bullets defenders fire per second.
		// A proxy card is built here to feed into BuildEnemyDecks which can then be used to query avg DPS
		if (this.definitionDecks == null)
		{
			// The proxy card and its decks are built once per definition and reused. Later calls
			// only sum the average DPS of each target deck.
			this.definitionDeckCardProxy = new MetaCard();
			this.definitionDeckCardProxy.FID = this.friendlyID;
			this.definitionDeckCardProxy.X = new int[] { 1000 };
			this.definitionDeckCardProxy.Y = new int[] { 1000 };
			MissionDecks missionDecks = new MissionDecks();
			MetaCard[] virtualBuilding = new MetaCard[] { this.definitionDeckCardProxy };
			MonoSingletonAuto<EnemyDeckManager>.Instance.BuildEnemyDecks(missionDecks, virtualBuilding);
			this.definitionDecks = missionDecks;
		}

		List<string> targets = this.EnemyDeckTargets();
		float dps = 0;

		foreach (string eachTarget in targets)
		{
			// The proxy card maps each target name to the deck name used when its decks were
			// built, and AverageDPS looks that deck up in the cached set.
			string enemyDeckName = this.definitionDeckCardProxy.TargetEnemyDeckName(eachTarget);
			float avgDps = this.definitionDecks.AverageDPS(enemyDeckName);
			dps += avgDps;
		}

		// Mathf.RoundToInt rounds a half to the even integer, so 12.5 becomes 12 and 13.5 becomes
		// 14.
		return Mathf.RoundToInt(dps);
	}

	public int GetProductionCap()
	{
		return this.produceCap;
	}

	/// <summary>
	/// Returns only the first entry with an integer amount, buffed and floored; later entries are
	/// ignored, and 0 means no usable entry. The stat name drops as many leading characters as
	/// "commodity" has and appends "Storage", so "commodityGold:5000" is buffed as "GoldStorage".
	/// </summary>
	public int GetStorageCapacity()
	{
		if (this.storage != null)
		{
			for (int cntr = 0 ; cntr < this.storage.Length ; cntr++)
			{
				string[] sections = this.storage[cntr].Split(new char[]{':'});
				int amount;
				if (sections.Length == 2 && int.TryParse(sections[1], out amount))
				{
					string stat = sections[0].Substring("commodity".Length) + "Storage";
					// Elixir capacity is buffed under the stat name PinkStorage instead.
					if (stat == "ElixirStorage")
					{
						// boost could possible be applied to the wrong things in older resource classes but we don't really need to worry about it
						stat = "PinkStorage";
					}

					// Floored, so a buffed 5525.9 becomes 5525.
					amount = Mathf.FloorToInt(MonoSingletonAuto<BuffManager>.Instance.ModifyStat(amount, stat, true));
					return amount;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Unbuffed amounts keyed by full commodity name. Entries that fail to parse are skipped, and a
	/// commodity listed twice throws on Dictionary.Add.
	/// </summary>
	public Dictionary<string, int> GetStorageCapacities()
	{
		Dictionary<string, int> caps = new Dictionary<string, int>();
		if (this.storage != null)
		{
			for (int cntr = 0 ; cntr < this.storage.Length ; cntr++)
			{
				string[] sections = this.storage[cntr].Split(new char[]{':'});
				int amount;
				if (sections.Length == 2 && int.TryParse(sections[1], out amount))
				{
					caps.Add(sections[0], amount);
				}
			}
		}

		return caps;
	}

	public TimeSpan GetLevelUpTime()
	{
		return TimeSpan.FromSeconds((double)this.levelUpTime);
	}

	/// <summary>
	/// BuildTime buffs are applied and fractional seconds are kept in the TimeSpan.
	/// </summary>
	public TimeSpan GetBuffedLevelUpTime()
	{
		float levelUpTimeBuffed = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(this.levelUpTime, "BuildTime");
		return TimeSpan.FromSeconds((double)levelUpTimeBuffed);
	}

	/// <summary>
	/// Reads the inherited levelUpCost entries "commodity:amount" in order, applies BuildCost buffs
	/// and rounds to the nearest integer. Malformed entries are dropped, so null or empty data
	/// gives an empty list.
	/// </summary>
	public List<CommodityAmount> GetBuildCost()
	{
		List<CommodityAmount> costs = new List<CommodityAmount>();
		if (this.levelUpCost != null)
		{
			for (int cntr = 0 ; cntr < this.levelUpCost.Length ; cntr++)
			{
				string[] sections = this.levelUpCost[cntr].Split(new char[]{':'});
				if (sections.Length == 2)
				{
					string commodity = sections[0];
					int cost = 0;
					if (int.TryParse(sections[1], out cost))
					{
						cost = Mathf.RoundToInt(MonoSingletonAuto<BuffManager>.Instance.ModifyStat(cost, "BuildCost"));
						costs.Add(new CommodityAmount(commodity, cost));
					}
				}
			}
		}
		return costs;
	}

	/// <summary>
	/// Prices finishing instantly in commodityGem: the buffed build time and each Gold, Oil and
	/// Elixir cost are converted and summed. Any other commodity in the cost adds nothing.
	/// </summary>
	public CommodityAmount GetImmediateBuildCost()
	{
		int totalHards = 0;
		List<CommodityAmount> buildCosts = GetBuildCost();
		TimeSpan buildTime = GetBuffedLevelUpTime();
		totalHards += MetaConstsManager.TimeToHard(buildTime);
		foreach (CommodityAmount thisCost in buildCosts)
		{
			switch (thisCost.Commodity)
			{
				case "commodityGold":
					totalHards += MetaConstsManager.GoldToHard(thisCost.Amount);
					break;
					
				case "commodityOil":
					totalHards += MetaConstsManager.OilToHard(thisCost.Amount);
					break;

				case "commodityElixir":
					totalHards += MetaConstsManager.ElixirToHard(thisCost.Amount);
					break;

				default:
					break;
			}
		}

		return new CommodityAmount("commodityGem", totalHards);
	}

	/// <summary>
	/// Swaps the text after the last underscore for "0", so "buildingHQ_5" gives "buildingHQ_0". An
	/// ID with no underscore yields null, and so does a missing level-zero definition.
	/// </summary>
	public BuildingCardDefinition LevelZeroDefinition()
	{
		int hashPos = this.friendlyID.LastIndexOf('_');
		if (hashPos == -1)
		{
			return null;
		}
		string baseString = this.friendlyID.Substring(0, hashPos);
		string levelZeroString = baseString+"_0";
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(levelZeroString);
	}

	/// <summary>
	/// Cached on first use, and a null baseID makes the definition its own base. A failed lookup
	/// stores null and is retried on the next call. Callers such as DeckSet dereference the result,
	/// so baseID is expected to name an existing definition.
	/// </summary>
	public BuildingCardDefinition BaseDefinition()
	{
		if (this.baseDefinition == null)
		{
			if (this.baseID == null)
			{
				this.baseDefinition = this;
			}
			else
			{
				this.baseDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(this.baseID);
			}
		}

		return this.baseDefinition;
	}

	public Dictionary<string,string> SpawnerDeckToDataDeckMap()
	{
		//enemyDecks  ===> ["runtime_snowmanSpawner:snowman_deck_lvl09",..]
		if (this.spawnerDeckToDataDeckMap == null)
		{
			// Built once from EnemyDecks: "spawnerA:deckB" maps spawnerA to deckB. Every entry
			// needs a colon, and two entries with the same spawner name throw on Add.
			this.spawnerDeckToDataDeckMap = new Dictionary<string, string>();
			string[] eDecks = this.EnemyDecks();
			for (int cntr = 0; cntr < eDecks.Length; cntr++)
			{
				string[] splitStr = eDecks[cntr].Split(new char[]{':'});
				this.spawnerDeckToDataDeckMap.Add(splitStr[0],splitStr[1]);
			}
		}

		return this.spawnerDeckToDataDeckMap;
	}

	public string DataDeckName(string spawnerDeck)
	{
		return DataDeckName(spawnerDeck, this.SpawnerDeckToDataDeckMap());
	}

	/// <summary>
	/// Returns an empty string for unknown spawner names; the map parameter lets callers supply a
	/// map other than this definition's.
	/// </summary>
	public string DataDeckName(string spawnerDeck, Dictionary<string,string> map)
	{
		string result = string.Empty;
		if (!map.TryGetValue(spawnerDeck, out result))
		{
			return string.Empty;
		}
		return result;
	}

	/// <summary>
	/// Returns the first failing check in a fixed order, so a player at the building limit who also
	/// lacks funds sees MaximumQuantityReached. None means every check passed, including having at
	/// least one free builder.
	/// </summary>
	public ResourceErrorType CanBuild()
	{
		if ( MonoSingletonAuto<ProfileManager>.Instance.CountResources(this.friendlyID, true, true) >= this.BuildingLimit())
		{
			return ResourceErrorType.MaximumQuantityReached;
		}
		else if ( !this.IsRequiredExperienceLevel() )
		{
			return ResourceErrorType.InsufficientExperience;
		}
		else if ( !this.IsRequiredHeroLevel())
		{
			return ResourceErrorType.InsufficientHeroLevel;
		}
		else if ( !this.IsRequiredMission() )
		{
			return ResourceErrorType.InsufficientMission;
		}
		else if ( !this.CanAffordToBuild())
		{
			return ResourceErrorType.InsufficientFunds;
		}
		else if (this.HasMissingDependencies())
		{
			return ResourceErrorType.MissingDependency;
		}

		else if ( MonoSingletonAuto<ProfileManager>.Instance.BuildersAvailable() < 1 )
		{
			return ResourceErrorType.InsufficientBuilders;
		}
		return ResourceErrorType.None;
	}

	/// <summary>
	/// Compares each buffed cost with the profile's amount. Equality is affordable, and an empty
	/// cost list is always affordable.
	/// </summary>
	public bool CanAffordToBuild()
	{
		List<CommodityAmount> buildCosts = this.GetBuildCost();
		for (int cntr = 0 ; cntr < buildCosts.Count ; cntr++)
		{
			if (buildCosts[cntr].Amount > MonoSingletonAuto<ProfileManager>.Instance.Commodity(buildCosts[cntr].Commodity))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A forLevel of -1 uses the level of the first owned HomeBase building, or 1 if none is owned;
	/// any other value is taken as the HQ level. A single plain integer entry is returned as is.
	/// Otherwise pairs are scanned in order and the last one whose threshold the HQ level meets
	/// wins: ["1:1", "3:2", "5:3"] at HQ 4 gives 2. Without limit data the global maximum applies.
	/// </summary>
	public int BuildingLimit(int forLevel = -1)
	{
		int result = MetaConstsManager.metaConsts.buildingGlobalMaxLimit;
		int hqLevel = 1;
		if (forLevel == -1)
		{
			MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
			for (int buildingCntr = 0; buildingCntr < buildings.Length; buildingCntr++)
			{
				BuildingCardDefinition bdef = BuildingCardDefinition.Definition(buildings[buildingCntr]);
				if ( bdef != null && bdef.buildingSubType == "HomeBase")
				{
					hqLevel = bdef.level;
					break;
				}
			}
		}
		else
		{
			hqLevel = forLevel;
		}
		BuildingCardDefinition bdefBase = this.BaseDefinition();
		if (bdefBase != null && bdefBase.buildingLimit != null)
		{
			// With one entry that is not a plain integer, the failed TryParse has already set
			// result to 0. If no pair then applies, the limit is 0 instead of the global maximum.
			if (bdefBase.buildingLimit.Length == 1 && int.TryParse(bdefBase.buildingLimit[0], out result))
			{
				return result;
			}
			else
			{
				foreach (string eachString in bdefBase.buildingLimit)
				{
					string[] bits = eachString.Split(new char[]{':'});
					if (bits.Length == 2)
					{
						int levelLimitPos = 0;
						int limitVal = 0;
						if (int.TryParse(bits[0],out levelLimitPos) && int.TryParse(bits[1],out limitVal))
					    {
					        if (hqLevel >= levelLimitPos)
					        {
					            result = limitVal;
					        }
					    }
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the first threshold above the current HQ level in array order, so thresholds need
	/// ascending order for it to be the next one: ["1:1", "3:2", "5:3"] at HQ 3 gives 5. Returns -1
	/// for a single-entry limit, no data or no higher threshold. Unlike BuildingLimit, the HQ level
	/// defaults to 0 when none is owned.
	/// </summary>
	public int BuildingLimitIncreasesAtLevel()
	{
		BuildingCardDefinition bdefBase = this.BaseDefinition();
		if (bdefBase != null && bdefBase.buildingLimit != null)
		{
			if (bdefBase.buildingLimit.Length == 1) { return -1; }

			//get current HQ level
			int hqLevel = 0;
			MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
			for (int buildingCntr = 0; buildingCntr < buildings.Length; buildingCntr++)
			{
				BuildingCardDefinition bdef = BuildingCardDefinition.Definition(buildings[buildingCntr]);
				if ( bdef != null && bdef.buildingSubType == "HomeBase")
				{
					hqLevel = bdef.level;
					break;
				}
			}

			foreach (string eachString in bdefBase.buildingLimit)
			{
				string[] bits = eachString.Split(new char[]{':'});
				if (bits.Length == 2)
				{
					int levelLimitPos = 0;
					int limitVal = 0;
					if (int.TryParse(bits[0],out levelLimitPos) && int.TryParse(bits[1],out limitVal))
					{
						if (levelLimitPos > hqLevel)
						{
							return levelLimitPos;
						}
					}
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Only definitions whose baseID is "buildingHQ" report unlocks; every other definition gets an
	/// empty map.
	/// </summary>
	public Dictionary<string, string> GetDefinitionsUnlockedAtLevel(int nextLevel)
	{
		switch (this.baseID)
		{
			case "buildingHQ": return this.GetHQBuildingsUnlockedAtLevel(nextLevel);
		}
		return new Dictionary<string, string>();
	}

	/// <summary>
	/// For each level-zero definition, fetches its definitions at levels nextLevel - 1 and
	/// nextLevel and their limits at those HQ levels. A requirement "buildingHQ:&lt;nextLevel&gt;"
	/// marks the building as newly available, stored as "N:&lt;limit&gt;". Otherwise a rising limit
	/// is stored as "U:&lt;increase&gt;", so limits 2 then 3 give "U:1". Keys are level-zero
	/// friendlyIDs, and a nextLevel below 2 returns an empty map.
	/// </summary>
	private Dictionary<string, string> GetHQBuildingsUnlockedAtLevel(int nextLevel)
	{
		IEnumerable<BuildingCardDefinition> all = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<BuildingCardDefinition>();
		Dictionary<string, string> result = new Dictionary<string, string>();
		int currLevel = nextLevel - 1;
		if (currLevel >= 1)
		{
			List<BuildingCardDefinition> levelZeroDefs = new List<BuildingCardDefinition>();
			foreach (BuildingCardDefinition bdef in all)
			{
				if (bdef.level == 0)
				{
					levelZeroDefs.AddUnique(bdef);
				}
			}

			foreach (BuildingCardDefinition eachLevelZeroDef in levelZeroDefs)
			{
				BuildingCardDefinition currLevelDef = eachLevelZeroDef.GetDefinitionForLevel(currLevel);
				BuildingCardDefinition nextLevelDef = eachLevelZeroDef.GetDefinitionForLevel(nextLevel);
				if (currLevelDef != null && nextLevelDef != null)
				{
					bool at0 = false;
					// Both limits are evaluated for explicit HQ levels, not the owned HQ.
					int currentLimit = currLevelDef.BuildingLimit(currLevel);
					int nextLimit = nextLevelDef.BuildingLimit(nextLevel);
					//Deal with unlockable buildings at level1
					//requirements   ==>  ["buildingHQ:1"] 
					if (eachLevelZeroDef.requirements != null)
					{
						for (int reqCntr = 0; reqCntr < eachLevelZeroDef.requirements.Length; reqCntr++)
						{
							string[] sections = eachLevelZeroDef.requirements[reqCntr].Split(new char[]{':'});
							if (sections.Length == 2)
							{
								int level = 0;
								if (int.TryParse(sections[1], out level))
								{
									if ( sections[0] == "buildingHQ")
									{
										if (level == nextLevel)
										{
											// Only the first matching HQ requirement is used, and
											// at0 makes the limit comparison below skip this
											// building.
											result.Add(eachLevelZeroDef.friendlyID, string.Format("N:{0}",nextLimit.ToString()));
											at0 = true;
											break;
										}
									}
								}
							}
						}
					}

					if (!at0)
					{
						if (nextLimit > currentLimit)
						{
							result.Add(eachLevelZeroDef.friendlyID, string.Format("U:{0}",(nextLimit - currentLimit).ToString()));
						}
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Walks levelUpID links from the level-zero definition and returns the first with the wanted
	/// level. Returns null when there is no level-zero root or the chain ends first; the chain must
	/// not loop back on itself.
	/// </summary>
	private BuildingCardDefinition GetDefinitionForLevel(int level)
	{
		BuildingCardDefinition result = null;
		for (BuildingCardDefinition eachDef = this.LevelZeroDefinition() ; eachDef != null ; eachDef = eachDef.NextLevelDefinition())
		{
			if (eachDef.level == level)
			{
				result = eachDef;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// A result of -1 means there is no "commodityXP:n" requirement, which passes; otherwise the
	/// hero XP level must be at least n.
	/// </summary>
	public bool IsRequiredExperienceLevel()
	{
		int reqExp = GetRequirementValue("commodityXP");
		if (reqExp != -1 && MonoSingletonAuto<ProfileManager>.Instance.GetHeroXPLevel() < reqExp )
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A required hero level fails when no hero definition exists.
	/// </summary>
	public bool IsRequiredHeroLevel()
	{
		int reqHeroLevel = GetRequirementValue("heroLevel");
		if (reqHeroLevel != -1)
		{
			HeroCardDefinition heroDef = HeroCardDefinition.GetHeroCardDefinition();
			if (heroDef == null) { return false;}
			if (heroDef.level < reqHeroLevel) { return false;}
		}
		return true;
	}

	public bool IsRequiredMission()
	{
		//requirements":["commodityGold:250",mission_mission_20",..
		if (this.requirements != null)
		{
			// Each requirement starting with "mission" is evaluated on its own as a boolean
			// expression by ProfileManager. Any false result fails, and having no mission entries
			// passes.
			for (int cntr = 0; cntr < this.requirements.Length; cntr++)
			{
				//look for a prefix of 'mission'
				if (this.requirements[cntr].StartsWith("mission"))
				{
					string[] requirement = new string[]{ this.requirements[cntr] };
					//if not in then return false
					if ( !MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(requirement, false))
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Compares only the part before the first colon, exactly, so "buildingHQ" matches
	/// "buildingHQ:3".
	/// </summary>
	public bool HasRequirement(string requirement)
	{
		if (this.requirements != null)
		{
			for (int cntr = 0; cntr < this.requirements.Length; cntr++)
			{
				string[] sections = this.requirements[cntr].Split(new char[]{':'});
				if (sections.Length > 0 && sections[0] == requirement)
				{
					return true;
				}
			}
		}
		return false;
	}

	//Find the requirement value, return a -1 if the requirement does not exist or its integer value e.g. 5
	public int GetRequirementValue(string requirement)
	{
		//requirements":["commodityGold:250",mission_mission_20",..
		if (this.requirements != null)
		{
			for (int cntr = 0; cntr < this.requirements.Length; cntr++)
			{
				string[] sections = this.requirements[cntr].Split(new char[]{':'});
				int level;
				// Only two-part entries with an integer value count, and the first matching entry
				// wins.
				if (sections.Length ==2 && sections[0] == requirement && int.TryParse(sections[1], out level))
				{
					return level;
				}
				
			}
		}
		return -1;
	}

	/// <summary>
	/// Always read from the base definition; this level's own canFaceRoute is not consulted.
	/// </summary>
	public bool CanFaceRoute()
	{
		return this.BaseDefinition().canFaceRoute;
	}

	/// <summary>
	/// Likewise reads only the base definition's canCollapse.
	/// </summary>
	public bool CanCollapse()
	{
		return this.BaseDefinition().canCollapse;
	}

	/// <summary>
	/// The base value, with null shown as empty.
	/// </summary>
	public string GroundCodeSuffix()
	{
		if (this.BaseDefinition().groundCodeSuffix == null)
		{
			return string.Empty;
		}
		return this.BaseDefinition().groundCodeSuffix;
	}

	/// <summary>
	/// Uses the own attackableType, else the base's, else RouteOnly. An empty string counts as set
	/// and goes to AttackableFromString.
	/// </summary>
	public KitPieceDef.Attackable Attackable()
	{
		string search = this.attackableType;
		if (search == null)
		{
			search = this.BaseDefinition().attackableType;
		}
		KitPieceDef.Attackable result;
		if (search != null)
		{
			result = KitPieceDef.AttackableFromString(search);
		}
		else
		{
			result = KitPieceDef.Attackable.RouteOnly;
		}
		return result;
	}

	/// <summary>
	/// Defaults to true when neither this nor the base definition has parsable text. An empty own
	/// string does not fall back to the base; it yields true directly.
	/// </summary>
	public bool CanDisplayBuildingStats()
	{
		string search = this.displayBuildingStats;
		if (search == null)
		{
			search = this.BaseDefinition().displayBuildingStats;
		}
		bool result;
		if (!string.IsNullOrEmpty(search) && bool.TryParse(search, out result))
		{
			return result;
		}

		return true;
	}

	/// <summary>
	/// Same rules as CanDisplayBuildingStats, for displayInBuildPanel.
	/// </summary>
	public bool CanDisplayInBuildPanel()
	{
		string search = this.displayInBuildPanel;
		if (search == null)
		{
			search = this.BaseDefinition().displayInBuildPanel;
		}
		bool result;
		if (!string.IsNullOrEmpty(search) && bool.TryParse(search, out result))
		{
			return result;
		}

		return true;
	}
	
	/// <summary>
	/// Same rules again, for displayInBattleMode.
	/// </summary>
	public bool CanDisplayInBattleMode()
	{
		string search = this.displayInBattleMode;
		if (search == null)
		{
			search = this.BaseDefinition().displayInBattleMode;
		}
		bool result;
		if (!string.IsNullOrEmpty(search) && bool.TryParse(search, out result))
		{
			return result;
		}

		return true;
	}

	/// <summary>
	/// True for the Production or Storage subtypes only.
	/// </summary>
	public bool IsResourceBuilding()
	{
		return ( (this.buildingSubType == BuildingCardDefinition.buildingSubTypeProduction) 
			|| (this.buildingSubType == BuildingCardDefinition.buildingSubTypeStorage) 
			);
	}

	/// <summary>
	/// Production buildings use produceFID and storage buildings their first storage entry. The
	/// part before the first colon is returned, so "commodityGold:5000" gives "commodityGold".
	/// Other subtypes, or missing data, give an empty string.
	/// </summary>
	public string ResourceCommodity()
	{
		string commodity = string.Empty;
		if (this.buildingSubType == BuildingCardDefinition.buildingSubTypeProduction)
		{
			if (this.produceFID != null)
			{
				commodity = this.produceFID;
			}
		}

		if (this.buildingSubType == BuildingCardDefinition.buildingSubTypeStorage)
		{
			if (this.storage != null && this.storage.Length > 0)
			{
				commodity = this.storage[0];
			}
		}

		if (commodity == string.Empty)
		{
			return commodity; // empty string
		}

		string[] splitCommodity = commodity.Split(new char[]{':'});

		return splitCommodity[0];
	}

	/// <summary>
	/// Resolves the asset keys once and returns the one at index loHi, which must be within the
	/// list. Without tokenizedAssetPath the legacy key is stored twice, so 0 and 1 return the same
	/// key; otherwise there is one key per tokenized path.
	/// </summary>
	public string AssetKey(int loHi)
	{
		if (this.resolvedAssetPath == null)
		{
			this.resolvedAssetPath = new List<string>();
			if (this.tokenizedAssetPath == null)
			{
				string address = this.LegacyAssetKey();
				this.resolvedAssetPath.Add(address);
				this.resolvedAssetPath.Add(address);
			}
			else
			{
				//build tag map
				Dictionary<string, string> tagMap = new Dictionary<string, string>();
				// Tags come from the base definition, which must have tokenizedAssetPath set.
				string[] tagArray = this.BaseDefinition().tokenizedAssetPath;
				List<string> resolvedAssets = new List<string>();
				for (int blockCntr = 0; blockCntr < tagArray.Length; blockCntr++)
				{
					string[] keyVal = tagArray[blockCntr].Split(new char[]{':'});
					// Each entry needs a colon; a later entry with the same tag overrides an
					// earlier one, and text after a second colon is dropped. Base ["lvl:03"] turns
					// the path "Towers/T_<lvl>.prefab" into "PF:Towers/T_03.prefab".
					tagMap["<" + keyVal[0] + ">"] = keyVal[1];
				}

				for (int assetCntr = 0; assetCntr < this.tokenizedAssetPath.Length ; assetCntr++)
				{
					//replace full tag strings with value from tagMap
					string assetPath = this.tokenizedAssetPath[assetCntr];
					foreach (KeyValuePair<string,string> entry in tagMap)
					{
						assetPath = assetPath.Replace(entry.Key, entry.Value);
					}
					resolvedAssets.Add("PF:" + assetPath);
				}
				this.resolvedAssetPath = resolvedAssets;
			}
		}

		return this.resolvedAssetPath[loHi];
	}

	/// <summary>
	/// An empty assetPath defers to the base definition; otherwise the path gets the "PF:" prefix
	/// used by the other asset keys.
	/// </summary>
	public string LegacyAssetKey()
	{
		//build string
		if (string.IsNullOrEmpty(this.assetPath))
		{
			return this.BaseDefinition().LegacyAssetKey();
		}
		return "PF:" + this.assetPath;
	}

	/// <summary>
	/// An empty iconAssetPath falls back to a fixed prefab key.
	/// </summary>
	public string IconAssetKey()
	{
		if (string.IsNullOrEmpty(this.iconAssetPath))
		{
			return "PF:Assets/Content/Base/Environments/Placements/Prefabs/WAR_WarFactory/PF_WAR_05_InActive.prefab";
		}
		return "PF:" + this.iconAssetPath;
	}
	
	/// <summary>
	/// Sums the amounts of every levelUpCost entry across commodities, unbuffed, counting
	/// unparsable amounts as 0: gold 100 and oil 50 give 150. The sum is cached after the first
	/// call.
	/// </summary>
	public int LevelUpCostSortKey()
	{
		if (this.levelUpCostSortKey == BuildingCardDefinition.initialSortKey)
		{
			int sum = 0;
			foreach (string eachString in this.levelUpCost ?? new string[0])
			{
				string[] sections = eachString.Split(new char[]{':'});
				if (sections.Length == 2)
				{
					int val = 0;
					int.TryParse(sections[1], out val);
					sum += val;
				}
			}
			this.levelUpCostSortKey = sum;
		}
		return this.levelUpCostSortKey;
	}

	/// <summary>
	/// Keys are the resource commodity plus "Small", "Large" or "Explode" for levels 0, 1 and 2;
	/// level 3 or more falls back to the Small key. The level must not be negative. For buildings
	/// with no resource commodity the keys are just "Small", "Large" and "Explode".
	/// </summary>
	public string ResolveHitFXKey(int level)
	{
		if (this.vfxHitKeys == null)
		{
			string comm = this.ResourceCommodity();
			this.vfxHitKeys = new List<string>();
			this.vfxHitKeys.Add(comm + "Small");
			this.vfxHitKeys.Add(comm + "Large");
			this.vfxHitKeys.Add(comm + "Explode");
		}
		if (level < this.vfxHitKeys.Count)
		{
			return this.vfxHitKeys[level];
		}
		return this.vfxHitKeys[0];
	}

	/// <summary>
	/// A null or empty own element falls back to the base's. Enum.Parse is case-sensitive and
	/// throws for null or for a name that is not a DamageElement member.
	/// </summary>
	public DamageHandlerBase.DamageElement GetDamageElement()
	{
		string search = string.IsNullOrEmpty(this.element) ? this.BaseDefinition().element : this.element;
		return (DamageHandlerBase.DamageElement)Enum.Parse(typeof(DamageHandlerBase.DamageElement), search);
	}

	/// <summary>
	/// Returns the same element text GetDamageElement parses, without converting it.
	/// </summary>
	public string BuildingColour()
	{
		return string.IsNullOrEmpty(this.element) ? this.BaseDefinition().element : this.element;
	}

	/// <summary>
	/// Only null falls back to the base definition; an empty own array is returned as is.
	/// </summary>
	public string[] DefaultAttributes()
	{
		if (this.defaultAttributes != null)
		{
			return this.defaultAttributes;
		}
		return this.BaseDefinition().defaultAttributes;
	}

	/// <summary>
	/// One value of 100 per default attribute, so three attributes give [100, 100, 100]. Returns
	/// null when there are no default attributes.
	/// </summary>
	public int[] DefaultAmmos()
	{
		string[] attrs = DefaultAttributes();
		if (attrs == null)
		{
			return null;
		}

		List<int> ammos = new List<int>();
		foreach(string str in attrs)
		{
			ammos.Add(100);
		}

		return ammos.ToArray();
	}

	public List<string> ValidAttributes()
	{
		// The resolved validAttributes is a list of IDs that are referenced in code with 
		// AttributeCardDefinition.FriendlyID().
		// In the data, they are stored as 'attribName' and 'range', where range are the levels that the 
		// attribute is available in. If we have no 'validAttributes', then assume we can have no attributes.
		if (this.validAttributes == null)
		{
			// Does the base definition have one?
			BuildingCardDefinition baseDef = this.BaseDefinition();
			// A definition that is its own base with no data returns null. Otherwise the base's
			// list is returned and is not copied into this definition's cache.
			if (baseDef == this)
			{
				return null;
			}
			else
			{
				return baseDef.ValidAttributes();
			}
		}

		// Resolved valid attributes stores each attribute, 0,1,2,3...not 0,1-3.
		if (this.resolvedValidAttributes == null)
		{
			this.resolvedValidAttributes = new List<string>();
			foreach (string eachString in validAttributes)
			{
				string[] sections = eachString.Split(new char[]{':'});
				if (sections.Length == 1)
				{
					this.resolvedValidAttributes.Add(sections[0]);
				}
				else if (sections.Length == 2)
				{
					// A range "attrFire_1:3" keeps the prefix "attrFire_" and reads the single
					// character after the last underscore as the lowest level, so it expands to
					// attrFire_1, attrFire_2 and attrFire_3. Entries with more than two parts are
					// ignored.
					string resolvedString = sections[0].Substring(0,sections[0].LastIndexOf('_')+1); //strip of the last _
					string numberStr = sections[0].Substring(sections[0].LastIndexOf('_')+1,1);
					int lowest = int.Parse(numberStr);
					int numAttribStrings = int.Parse(sections[1]) - lowest + 1;
					for (int attribCntr = 0; attribCntr < numAttribStrings; attribCntr++)
					{
						this.resolvedValidAttributes.Add(resolvedString + (lowest+attribCntr).ToString());
					}
				}
			}
		}
		return this.resolvedValidAttributes;
	}

	/// <summary>
	/// Counts the distinct enemy deck keys of this building that also key some valid attribute's
	/// enemy deck map. If there are none, returns 1 when any valid attribute has a buff and 0
	/// otherwise. With decks for spawnerA and spawnerB and attributes covering only spawnerA, the
	/// result is 1. Attribute IDs without a definition are skipped.
	/// </summary>
	public int AttributeSlots()
	{
		//enemy decks that could be appplied to...
		Dictionary<string,string> enemyDecks = MonoSingletonAuto<CardDefinitionManager>.Instance.StringPairsToMap(this.EnemyDecks());
		//This the list of strings over the level
		List<string> attributes = this.ValidAttributes();

		int numBuffSlots = 0;

		if (attributes == null)
		{
			return 0;
		}

		List<string> keysFound = new List<string>();
		foreach (string eachString in attributes)
		{
			AttributeCardDefinition attribDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(eachString);
			if (attribDef != null)
			{
				Dictionary<string,string> attributeEnemyDecks = attribDef.AttributeEnemyDeckMap();

				if (attributeEnemyDecks != null)
				{
					Dictionary<string,string>.KeyCollection attributeEnemyDecKeys = attributeEnemyDecks.Keys;

					if (enemyDecks != null)
					{
						foreach (KeyValuePair<string,string> entry in enemyDecks)
						{
							if (attributeEnemyDecKeys.Contains(entry.Key))
							{
								keysFound.AddUnique(entry.Key);
							}
						}
					}
				}

				if (!string.IsNullOrEmpty(attribDef.buff))
				{
					numBuffSlots++;
				}
			}
		}

		if (keysFound.Count > 0)
		{
			return keysFound.Count;
		}
		else
		{
			if (numBuffSlots > 0)
			{
				return 1;
			}
		}

		return 0;
	}

	/// <summary>
	/// Resolves the controller's card and passes it to GetBoost(MetaCard); a null controller gives
	/// null.
	/// </summary>
	public string GetBoost(BuildingController buildCtrl)
	{
		if (buildCtrl != null)
		{
			MetaCard card = MissionManager.GetIslandCards().Card(buildCtrl.BuildingCardMetaID());
			return GetBoost(card);
		}
		return null;
	}

	/// <summary>
	/// Reads the boost index from the card's first U value, using 0 when U is null or empty; a null
	/// card passes -1.
	/// </summary>
	public string GetBoost(MetaCard buildingMC)
	{
		int usages = -1;

		if (buildingMC != null)
		{
			if (buildingMC.U == null || buildingMC.U.Length < 1)
				usages = 0;
			else
				usages = buildingMC.U[0];
		}

		return GetBoost(usages);
	}

	/// <summary>
	/// Treats the availableBoosts of levels 1 through this.level as one list and returns the entry
	/// at index: with ["a", "b"] at level 1 and ["c"] at level 2, index 2 gives "c". Runs only when
	/// this definition's own list is non-empty. Unlike GetNumAvailableBoosts it leaves out level 0,
	/// and every level from 1 up must exist in the chain.
	/// </summary>
	public string GetBoost(int index)
	{
		if (this.availableBoosts != null && this.availableBoosts.Length > 0)
		{
			//loop round number of levels and find boosts e.g. 1, 11, 14, 16, 21
			for (int cntr = 1 ; cntr <= this.level ; cntr++)
			{
				BuildingCardDefinition bdef = GetDefinitionForLevel(cntr);
				if (bdef.availableBoosts != null)
				{
					if (bdef.availableBoosts.Length > index)
					{
						return bdef.availableBoosts[index];
					}
					index -= bdef.availableBoosts.Length;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Builds and caches the same flattened list as GetBoost, then searches from the end for the
	/// last entry containing the text. With ["hp_1", "atk_1", "hp_2"], searching for "hp" gives 2;
	/// the result is -1 when no entry contains it.
	/// </summary>
	public int HighBoostIndex(string boost)
	{
		//set cached list on first call
		if (this.allBoosts == null)
		{
			this.allBoosts = new List<string>();
			//loop round number of levels and find boosts e.g. 1, 11, 14, 16, 21
			for (int cntr = 1 ; cntr <= this.level ; cntr++)
			{
				BuildingCardDefinition bdef = GetDefinitionForLevel(cntr);
				if (bdef.availableBoosts != null)
				{
					this.allBoosts.AddRange(bdef.availableBoosts);
				}
			}
		}

		for (int i=this.allBoosts.Count-1; i >= 0; i--)
		{
			if (this.allBoosts[i].Contains(boost))
			{
				return i;
			}
		}
		return -1;
	}
}
