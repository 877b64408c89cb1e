using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Builds every building's enemy decks into a MissionDecks, caching resolved deck sets and buff
/// maps by key so repeated buildings reuse earlier work.
/// </summary>
public class EnemyDeckManager : MonoSingletonAuto<EnemyDeckManager>
{
	public bool deckTraces;

	/// <summary>
	/// Raw token lists per levelled deck set name, then per deck name; only used to tell whether a
	/// deck set was already loaded.
	/// </summary>
	private Dictionary<string, Dictionary<string, IList<string>>> deckSetMap = new Dictionary<string, Dictionary<string, IList<string>>>();

	/// <summary>
	/// Same keys as deckSetMap, holding EnemyCard lists; both maps gain the key together.
	/// </summary>
	private Dictionary<string, Dictionary<string, IList<EnemyCard>>> resolvedDeckSetMap = new Dictionary<string, Dictionary<string, IList<EnemyCard>>>();

	/// <summary>
	/// Buff cards keyed first by building or attribute friendlyID, then by the deck name they buff.
	/// </summary>
	private Dictionary<string, Dictionary<string, EnemyBuffCard>> resolvedDeckBuffMap = new Dictionary<string, Dictionary<string, EnemyBuffCard>>();

	public void BuildEnemyDecks(MissionDecks targetDecks, MetaCard[] buildingCards)
	{
		foreach (MetaCard metaCard in buildingCards)
		{
			BuildingCardDefinition buildingCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(metaCard.FID);
			string deckset = buildingCardDefinition.DeckSet();
			string[] array = buildingCardDefinition.EnemyDecks();
			string[] array2 = buildingCardDefinition.EnemyDeckBuffs();
			string[] array3 = buildingCardDefinition.RuntimeEnemyDecks();
			string text = buildingCardDefinition.LevelledDeckSet();
			// Keyed by the levelled name, so the same deck set at two levels loads twice.
			if (!deckSetMap.ContainsKey(text))
			{
				Dictionary<string, IList<string>> tokenizedImportEnemyDeck = MonoSingletonAuto<EnemyManager>.Instance.GetTokenizedImportEnemyDeck(deckset, "enemy", buildingCardDefinition.level);
				deckSetMap.Add(text, tokenizedImportEnemyDeck);
				Dictionary<string, IList<EnemyCard>> dictionary = new Dictionary<string, IList<EnemyCard>>();
				// A null import still stores an empty resolved map, so the lookups below find the
				// key and the building simply gets no decks.
				if (tokenizedImportEnemyDeck != null)
				{
					foreach (KeyValuePair<string, IList<string>> item in tokenizedImportEnemyDeck)
					{
						List<EnemyCard> list = new List<EnemyCard>();
						foreach (string item2 in item.Value)
						{
							list.Add(new EnemyCard(item2));
						}
						dictionary[item.Key] = list;
					}
				}
				resolvedDeckSetMap.Add(text, dictionary);
			}
			if (!deckSetMap.ContainsKey(text))
			{
				Debug.LogError("deckSetMap does not contain '" + text + "'");
			}
			Dictionary<string, IList<string>> dictionary2 = deckSetMap[text];
			Dictionary<string, IList<EnemyCard>> dictionary3 = new Dictionary<string, IList<EnemyCard>>(resolvedDeckSetMap[text]);
			// Building buffs are built once per friendlyID; a later building with the same ID
			// reuses the first map.
			if (!resolvedDeckBuffMap.ContainsKey(buildingCardDefinition.friendlyID))
			{
				Dictionary<string, EnemyBuffCard> dictionary4 = new Dictionary<string, EnemyBuffCard>();
				string[] array4 = array2;
				foreach (string cardFID in array4)
				{
					EnemyBuffCard enemyBuffCard = new EnemyBuffCard(cardFID);
					// A duplicate buff name is logged, and the later card replaces the earlier
					// one.
					if (dictionary4.ContainsKey(enemyBuffCard.name))
					{
						Debug.LogError("enemyDeckBuffMap already contains " + enemyBuffCard.name);
					}
					dictionary4[enemyBuffCard.name] = enemyBuffCard;
				}
				resolvedDeckBuffMap[buildingCardDefinition.friendlyID] = dictionary4;
			}
			foreach (string item3 in metaCard.CombinedAttributes())
			{
				AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(item3);
				if (attributeCardDefinition != null)
				{
					string[] array5 = attributeCardDefinition.AttributeEnemyDeckBuffs();
					// Attribute buffs carry the attribute's level, but only the first occurrence
					// of a friendlyID is kept, so a second level of the same attribute reuses the
					// first one's buffs.
					if (array5 != null && !resolvedDeckBuffMap.ContainsKey(attributeCardDefinition.friendlyID))
					{
						Dictionary<string, EnemyBuffCard> dictionary5 = new Dictionary<string, EnemyBuffCard>();
						string[] array6 = array5;
						foreach (string cardFID2 in array6)
						{
							EnemyBuffCard enemyBuffCard2 = new EnemyBuffCard(cardFID2, attributeCardDefinition.level);
							if (dictionary5.ContainsKey(enemyBuffCard2.name))
							{
								Debug.LogError("enemyDeckBuffMap already contains " + enemyBuffCard2.name);
							}
							dictionary5[enemyBuffCard2.name] = enemyBuffCard2;
						}
						resolvedDeckBuffMap[attributeCardDefinition.friendlyID] = dictionary5;
					}
				}
			}
			Dictionary<string, int> dictionary6 = metaCard.ExtraAttributesMap();
			string[] array7 = array3;
			foreach (string text2 in array7)
			{
				// Each runtime entry is "source:target"; an entry with no colon throws on the
				// second index.
				string[] array8 = text2.Split(':');
				string text3 = array8[0];
				string text4 = array8[1];
				List<EnemyCard> list2 = new List<EnemyCard>();
				// This writes into this building's copy of the resolved map, so the runtime deck
				// is not seen by later buildings sharing the same deck set.
				Dictionary<string, IList<EnemyCard>> dictionary7 = dictionary3;
				foreach (KeyValuePair<string, int> item4 in dictionary6)
				{
					string text5 = item4.Key;
					int num = item4.Value;
					AttributeCardDefinition attributeCardDefinition2 = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(text5);
					Dictionary<string, string> dictionary8 = attributeCardDefinition2.AttributeEnemyDeckMap();
					foreach (KeyValuePair<string, string> item5 in dictionary8)
					{
						if (item5.Key != text3)
						{
							continue;
						}
						if (!dictionary7.ContainsKey(item5.Value))
						{
							continue;
						}
						IList<EnemyCard> list3 = dictionary7[item5.Value];
						// Takes one card per extra attribute count; with a count of 3 the first
						// three cards of the mapped deck become single-use cards tagged with the
						// attribute.
						for (int k = 0; k < num; k++)
						{
							EnemyCard enemyCard = new EnemyCard(list3.Get(k));
							enemyCard.attributeFID = text5;
							enemyCard.consumeCard = true;
							list2.Add(enemyCard);
						}
					}
				}
				// An empty result leaves any existing target deck untouched.
				if (list2.Count > 0)
				{
					dictionary7[text4] = list2;
				}
			}
			Dictionary<string, EnemyBuffCard> dictionary9 = resolvedDeckBuffMap[buildingCardDefinition.friendlyID];
			// Keys come from dictionary3 itself, so the missing-deck branch below never runs here.
			foreach (string key3 in dictionary3.Keys)
			{
				string text6 = key3;
				string text7 = metaCard.TargetEnemyDeckName(text6);
				if (!dictionary3.ContainsKey(text6))
				{
					if (!text6.Contains("runtime"))
					{
						Debug.LogWarning("inputDeckMap does not contain " + text6);
					}
				}
				else
				{
					IList<EnemyCard> cards = dictionary3[text6];
					EnemyDeck enemyDeck = new EnemyDeck(text7, cards, true);
					EnemyBuffCard value = null;
					// The building's own buff goes first, then any buff from each assigned
					// attribute, in assigned order.
					if (dictionary9.TryGetValue(text6, out value))
					{
						enemyDeck.TryApplyBuffCard(value);
					}
					if (metaCard.AssignedFIDs != null)
					{
						string[] assignedFIDs = metaCard.AssignedFIDs;
						foreach (string fID in assignedFIDs)
						{
							if (resolvedDeckBuffMap.ContainsKey(fID))
							{
								Dictionary<string, EnemyBuffCard> dictionary10 = resolvedDeckBuffMap[fID];
								if (dictionary10.TryGetValue(text6, out value))
								{
									enemyDeck.TryApplyBuffCard(value);
								}
							}
						}
					}
					targetDecks.AddEnemyDeck(text7, enemyDeck);
				}
			}
		}
		// Asset decks are registered only after every data deck has been added.
		BuildEnemyAssetDecks(targetDecks, buildingCards);
	}

	public void BuildEnemyAssetDecks(MissionDecks targetDecks, MetaCard[] buildingCards)
	{
		foreach (MetaCard metaCard in buildingCards)
		{
			Dictionary<string, string> dictionary = BuildInstanceDeckMap(metaCard);
			foreach (KeyValuePair<string, string> item in dictionary)
			{
				string value = item.Value;
				// Empty values mark spawner slots cleared by attributes below; "NONE" is skipped
				// too.
				if (value == string.Empty || value == "NONE")
				{
					continue;
				}
				string text = metaCard.TargetEnemyDeckName(value);
				targetDecks.AddEnemyAssetDeck(text);
			}
		}
	}

	/// <summary>
	/// Maps spawner decks to data decks; assigned attributes can replace or blank out entries.
	/// Without assigned FIDs the definition's map is returned as is.
	/// </summary>
	public Dictionary<string, string> BuildInstanceDeckMap(MetaCard card)
	{
		BuildingCardDefinition buildingCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
		Dictionary<string, string> dictionary = buildingCardDefinition.SpawnerDeckToDataDeckMap();
		if (card.AssignedFIDs != null)
		{
			List<string> list = new List<string>();
			Dictionary<string, string> dictionary2 = new Dictionary<string, string>(dictionary);
			string[] assignedFIDs = card.AssignedFIDs;
			foreach (string cardFID in assignedFIDs)
			{
				AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(cardFID);
				Dictionary<string, string> dictionary3 = attributeCardDefinition.AttributeEnemyDeckMap();
				if (dictionary3 != null)
				{
					foreach (string key in dictionary3.Keys)
					{
						list.AddUnique(key);
					}
				}
			}
			// Every key any attribute can drive is cleared first, so only attributes still holding
			// ammo refill it.
			foreach (string item in list)
			{
				if (dictionary2.ContainsKey(item))
				{
					dictionary2.Remove(item);
				}
			}
			// flag is never read below.
			bool flag = card.AssignedFIDs.Length == 1;
			string[] assignedFIDs2 = card.AssignedFIDs;
			foreach (string text in assignedFIDs2)
			{
				AttributeCardDefinition attributeCardDefinition2 = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(text);
				Dictionary<string, string> dictionary4 = attributeCardDefinition2.AttributeEnemyDeckMap();
				if (dictionary4 == null)
				{
					continue;
				}
				// The non-short-circuit "|" evaluates both calls; an attribute applies if its ammo
				// is unused or it overrides ammo.
				bool flag2 = !card.AmmoConsumed(text) | attributeCardDefinition2.OverrideAmmo();
				if (!flag2)
				{
					continue;
				}
				foreach (KeyValuePair<string, string> item2 in dictionary4)
				{
					if (dictionary2.ContainsKey(item2.Key))
					{
						continue;
					}
					dictionary2[item2.Key] = item2.Value;
					// Unless overrideAllDecks is set, only the first free key is filled per
					// attribute.
					if (!attributeCardDefinition2.overrideAllDecks)
					{
						break;
					}
				}
			}
			// Keys no attribute filled are kept as empty strings, so BuildEnemyAssetDecks skips
			// them.
			foreach (string item3 in list)
			{
				if (!dictionary2.ContainsKey(item3))
				{
					dictionary2[item3] = string.Empty;
				}
			}
			dictionary = dictionary2;
		}
		return dictionary;
	}
}
