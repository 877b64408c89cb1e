/*
 * Builds enemy decks from building cards and registers them on a MissionDecks target.
 * BuildEnemyDecks imports and resolves each levelled deck set only once, caching the results in
 * deckSetMap and resolvedDeckSetMap. It also caches buff cards in resolvedDeckBuffMap, keyed by
 * the friendly ID of the building or attribute that supplied them. These caches live on the
 * singleton, so they carry over between calls. For each building it copies the resolved decks,
 * adds runtime decks built from extra attributes, applies matching buffs and hands each deck to
 * the target. It then calls BuildEnemyAssetDecks, which registers asset decks using the spawner
 * map from BuildInstanceDeckMap.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class EnemyDeckManager : MonoSingletonAuto<EnemyDeckManager>
{
	public bool deckTraces;

	/// <summary>
	/// Tokenized card lists per deck name, keyed by levelled deck set name; the presence of an
	/// outer key is what marks a deck set as already imported, and the inner map may be null when
	/// the import returns nothing.
	/// </summary>
	private Dictionary<string, Dictionary<string, IList<string>>> deckSetMap = new Dictionary<string, Dictionary<string, IList<string>>>();

	/// <summary>
	/// The same deck sets resolved into EnemyCard lists, added in the same block as deckSetMap; a
	/// null tokenized map yields an empty entry here.
	/// </summary>
	private Dictionary<string, Dictionary<string, IList<EnemyCard>>> resolvedDeckSetMap = new Dictionary<string, Dictionary<string, IList<EnemyCard>>>();

	/// <summary>
	/// Buff cards keyed first by the supplying definition's friendly ID, then by buff card name;
	/// buffs are later looked up by deck name, so a buff only takes effect when its name equals a
	/// deck name.
	/// </summary>
	private Dictionary<string, Dictionary<string, EnemyBuffCard>> resolvedDeckBuffMap = new Dictionary<string, Dictionary<string, EnemyBuffCard>>();

	/// <summary>
	/// Buildings are processed in array order, and a deck set or buff map cached by an earlier
	/// building or an earlier call is reused rather than rebuilt.
	/// </summary>
	public void BuildEnemyDecks(MissionDecks targetDecks, MetaCard[] buildingCards)
	{
		foreach (MetaCard metaCard in buildingCards)
		{
			BuildingCardDefinition buildingCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(metaCard.FID);
			string deckset = buildingCardDefinition.DeckSet();
			string[] enemyDecks = buildingCardDefinition.EnemyDecks();
			string[] enemyDeckBuffs = buildingCardDefinition.EnemyDeckBuffs();
			string[] runtimeEnemyDecks = buildingCardDefinition.RuntimeEnemyDecks();
			string levelledDeckSetName = buildingCardDefinition.LevelledDeckSet();
			// Import and resolve a deck set only the first time its levelled name is seen; later
			// buildings with the same name reuse the cached maps.
			if (!deckSetMap.ContainsKey(levelledDeckSetName))
			{
				Dictionary<string, IList<string>> tokenizedImportEnemyDeck = MonoSingletonAuto<EnemyManager>.Instance.GetTokenizedImportEnemyDeck(deckset, "enemy", buildingCardDefinition.level);
				deckSetMap.Add(levelledDeckSetName, tokenizedImportEnemyDeck);
				Dictionary<string, IList<EnemyCard>> resolvedDecks = new Dictionary<string, IList<EnemyCard>>();
				if (tokenizedImportEnemyDeck != null)
				{
					foreach (KeyValuePair<string, IList<string>> tokenizedDeck in tokenizedImportEnemyDeck)
					{
						List<EnemyCard> enemyCards = new List<EnemyCard>();
						foreach (string cardToken in tokenizedDeck.Value)
						{
							// Each token becomes its own EnemyCard, so card order in a deck
							// follows token order.
							enemyCards.Add(new EnemyCard(cardToken));
						}
						resolvedDecks[tokenizedDeck.Key] = enemyCards;
					}
				}
				resolvedDeckSetMap.Add(levelledDeckSetName, resolvedDecks);
			}
			if (!deckSetMap.ContainsKey(levelledDeckSetName))
			{
				Debug.LogError("deckSetMap does not contain '" + levelledDeckSetName + "'");
			}
			Dictionary<string, IList<string>> tokenizedDeckSet = deckSetMap[levelledDeckSetName];
			// Copying the dictionary gives this building its own deck-name entries, but the card
			// lists inside are the same objects held in the cache.
			Dictionary<string, IList<EnemyCard>> buildingDecks = new Dictionary<string, IList<EnemyCard>>(resolvedDeckSetMap[levelledDeckSetName]);
			// Building buff maps are cached by friendly ID, so buildings sharing a definition
			// share one map.
			if (!resolvedDeckBuffMap.ContainsKey(buildingCardDefinition.friendlyID))
			{
				Dictionary<string, EnemyBuffCard> buildingBuffMap = new Dictionary<string, EnemyBuffCard>();
				foreach (string cardFID in enemyDeckBuffs)
				{
					EnemyBuffCard enemyBuffCard = new EnemyBuffCard(cardFID);
					// A duplicate buff name is only logged; the later card overwrites the earlier
					// one.
					if (buildingBuffMap.ContainsKey(enemyBuffCard.name))
					{
						Debug.LogError("enemyDeckBuffMap already contains " + enemyBuffCard.name);
					}
					buildingBuffMap[enemyBuffCard.name] = enemyBuffCard;
				}
				resolvedDeckBuffMap[buildingCardDefinition.friendlyID] = buildingBuffMap;
			}
			// Attribute buffs are cached under the attribute's friendly ID and are applied below
			// only when one of the card's AssignedFIDs matches that key.
			foreach (string attributeFID in metaCard.CombinedAttributes())
			{
				AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attributeFID);
				if (attributeCardDefinition != null)
				{
					string[] attributeDeckBuffs = attributeCardDefinition.AttributeEnemyDeckBuffs();
					if (attributeDeckBuffs != null && !resolvedDeckBuffMap.ContainsKey(attributeCardDefinition.friendlyID))
					{
						Dictionary<string, EnemyBuffCard> attributeBuffMap = new Dictionary<string, EnemyBuffCard>();
						foreach (string attributeBuffFID in attributeDeckBuffs)
						{
							// Attribute buff cards are built with the attribute's level, unlike
							// building buff cards.
							EnemyBuffCard attributeBuffCard = new EnemyBuffCard(attributeBuffFID, attributeCardDefinition.level);
							if (attributeBuffMap.ContainsKey(attributeBuffCard.name))
							{
								Debug.LogError("enemyDeckBuffMap already contains " + attributeBuffCard.name);
							}
							attributeBuffMap[attributeBuffCard.name] = attributeBuffCard;
						}
						resolvedDeckBuffMap[attributeCardDefinition.friendlyID] = attributeBuffMap;
					}
				}
			}
			Dictionary<string, int> extraAttributes = metaCard.ExtraAttributesMap();
			// Each entry has the form source:runtime, e.g. "a:b" builds deck b from decks that
			// attributes map from a; an entry without a colon makes the read of part 1 throw.
			foreach (string runtimeDeckEntry in runtimeEnemyDecks)
			{
				string[] runtimeDeckParts = runtimeDeckEntry.Split(':');
				string sourceDeckName = runtimeDeckParts[0];
				string runtimeDeckName = runtimeDeckParts[1];
				List<EnemyCard> runtimeDeckCards = new List<EnemyCard>();
				// This writes into this building's copy of the resolved map, so the runtime deck
				// is not seen by later buildings sharing the same deck set.
				Dictionary<string, IList<EnemyCard>> decks = buildingDecks;
				// For each extra attribute whose deck map sends sourceDeckName to a deck present
				// here, k runs from 0 to the extra count minus 1, so a count of 3 copies Get(0),
				// Get(1) and Get(2) of that deck, each tagged with the attribute and marked for
				// consumption.
				foreach (KeyValuePair<string, int> extraAttribute in extraAttributes)
				{
					string extraAttributeFID = extraAttribute.Key;
					int extraCount = extraAttribute.Value;
					AttributeCardDefinition extraAttributeDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(extraAttributeFID);
					Dictionary<string, string> attributeDeckMap = extraAttributeDefinition.AttributeEnemyDeckMap();
					foreach (KeyValuePair<string, string> deckMapping in attributeDeckMap)
					{
						if (deckMapping.Key != sourceDeckName)
						{
							continue;
						}
						if (!decks.ContainsKey(deckMapping.Value))
						{
							continue;
						}
						IList<EnemyCard> mappedDeckCards = decks[deckMapping.Value];
						for (int k = 0; k < extraCount; k++)
						{
							EnemyCard enemyCard = new EnemyCard(mappedDeckCards.Get(k));
							enemyCard.attributeFID = extraAttributeFID;
							enemyCard.consumeCard = true;
							runtimeDeckCards.Add(enemyCard);
						}
					}
				}
				// An empty runtime deck is not stored, so no EnemyDeck is built for it below.
				if (runtimeDeckCards.Count > 0)
				{
					decks[runtimeDeckName] = runtimeDeckCards;
				}
			}
			// This entry is always present, because the block above stores a map for this friendly
			// ID when it is missing.
			Dictionary<string, EnemyBuffCard> buildingBuffs = resolvedDeckBuffMap[buildingCardDefinition.friendlyID];
			// Keys come from buildingDecks itself, so the missing-deck branch below never runs here.
			foreach (string deckKey in buildingDecks.Keys)
			{
				string deckName = deckKey;
				// The deck is registered under the name the meta card derives from the data deck
				// name, not under deckName itself.
				string targetDeckName = metaCard.TargetEnemyDeckName(deckName);
				if (!buildingDecks.ContainsKey(deckName))
				{
					if (!deckName.Contains("runtime"))
					{
						Debug.LogWarning("inputDeckMap does not contain " + deckName);
					}
				}
				else
				{
					IList<EnemyCard> cards = buildingDecks[deckName];
					EnemyDeck enemyDeck = new EnemyDeck(targetDeckName, cards, true);
					EnemyBuffCard buffCard = null;
					// Buffs apply in order: first the building's own buff for this deck, then one
					// for each assigned FID whose cached buff map holds this deck name.
					if (buildingBuffs.TryGetValue(deckName, out buffCard))
					{
						enemyDeck.TryApplyBuffCard(buffCard);
					}
					if (metaCard.AssignedFIDs != null)
					{
						string[] assignedFIDs = metaCard.AssignedFIDs;
						foreach (string assignedFID in assignedFIDs)
						{
							if (resolvedDeckBuffMap.ContainsKey(assignedFID))
							{
								Dictionary<string, EnemyBuffCard> assignedBuffs = resolvedDeckBuffMap[assignedFID];
								if (assignedBuffs.TryGetValue(deckName, out buffCard))
								{
									enemyDeck.TryApplyBuffCard(buffCard);
								}
							}
						}
					}
					targetDecks.AddEnemyDeck(targetDeckName, enemyDeck);
				}
			}
		}
		// Asset decks are registered only after every building's enemy decks have been added.
		BuildEnemyAssetDecks(targetDecks, buildingCards);
	}

	/// <summary>
	/// Registers one asset deck for each spawner slot in the instance deck map, skipping slots
	/// whose data deck is empty or "NONE"; empty values are slots that an attribute claimed but
	/// none filled.
	/// </summary>
	public void BuildEnemyAssetDecks(MissionDecks targetDecks, MetaCard[] buildingCards)
	{
		foreach (MetaCard metaCard in buildingCards)
		{
			Dictionary<string, string> instanceDeckMap = BuildInstanceDeckMap(metaCard);
			foreach (KeyValuePair<string, string> deckMapping in instanceDeckMap)
			{
				string dataDeckName = deckMapping.Value;
				if (dataDeckName == string.Empty || dataDeckName == "NONE")
				{
					continue;
				}
				string targetDeckName = metaCard.TargetEnemyDeckName(dataDeckName);
				targetDecks.AddEnemyAssetDeck(targetDeckName);
			}
		}
	}

	/// <summary>
	/// With no AssignedFIDs, returns the definition's spawner-to-data map as given. Otherwise it
	/// builds a copy, clears every key named by any assigned attribute, refills those keys from
	/// applicable attributes in AssignedFIDs order (the first value wins), and sets any key still
	/// missing to an empty string.
	/// </summary>
	public Dictionary<string, string> BuildInstanceDeckMap(MetaCard card)
	{
		BuildingCardDefinition buildingCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
		Dictionary<string, string> deckMap = buildingCardDefinition.SpawnerDeckToDataDeckMap();
		if (card.AssignedFIDs != null)
		{
			List<string> attributeDeckKeys = new List<string>();
			// Working on a copy leaves the dictionary returned by SpawnerDeckToDataDeckMap as it
			// was.
			Dictionary<string, string> instanceDeckMap = new Dictionary<string, string>(deckMap);
			string[] assignedFIDs = card.AssignedFIDs;
			foreach (string cardFID in assignedFIDs)
			{
				AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(cardFID);
				Dictionary<string, string> attributeDeckMap = attributeCardDefinition.AttributeEnemyDeckMap();
				if (attributeDeckMap != null)
				{
					foreach (string key in attributeDeckMap.Keys)
					{
						attributeDeckKeys.AddUnique(key);
					}
				}
			}
			foreach (string deckKey in attributeDeckKeys)
			{
				if (instanceDeckMap.ContainsKey(deckKey))
				{
					instanceDeckMap.Remove(deckKey);
				}
			}
			// isSingleAttribute is never read below.
			bool isSingleAttribute = card.AssignedFIDs.Length == 1;
			string[] attributeFIDs = card.AssignedFIDs;
			foreach (string attributeFID in attributeFIDs)
			{
				AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attributeFID);
				Dictionary<string, string> attributeDeckMap = attributeCardDefinition.AttributeEnemyDeckMap();
				if (attributeDeckMap == null)
				{
					continue;
				}
				// An attribute applies if its ammo is not consumed or it overrides ammo; the
				// non-short-circuit | evaluates both calls.
				bool attributeApplies = !card.AmmoConsumed(attributeFID) | attributeCardDefinition.OverrideAmmo();
				if (!attributeApplies)
				{
					continue;
				}
				foreach (KeyValuePair<string, string> deckMapping in attributeDeckMap)
				{
					// A key already filled by an earlier attribute keeps its value.
					if (instanceDeckMap.ContainsKey(deckMapping.Key))
					{
						continue;
					}
					instanceDeckMap[deckMapping.Key] = deckMapping.Value;
					// Without overrideAllDecks, an attribute fills only the first free key in its
					// map's enumeration order and then stops; occupied keys are skipped without
					// stopping.
					if (!attributeCardDefinition.overrideAllDecks)
					{
						break;
					}
				}
			}
			// Example: two attributes both map slot S and the first has consumed ammo with no
			// override, so S takes the second's value, or an empty string if the second fails too.
			foreach (string deckKey in attributeDeckKeys)
			{
				if (!instanceDeckMap.ContainsKey(deckKey))
				{
					instanceDeckMap[deckKey] = string.Empty;
				}
			}
			deckMap = instanceDeckMap;
		}
		return deckMap;
	}
}
