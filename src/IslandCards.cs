/*
 * Builds an in-memory index of an island's cards from one of three sources: the local profile, a
 * mission stage, or a peeked remote profile. Cards are grouped by type and keyed both by friendly
 * ID and by MetaID. Each constructor runs the same fixed sequence: enumerate cards, set the LOD,
 * validate building attributes, compute resource storage figures, and split winnable resources
 * into six per-pier reward lists. It then fills the trophy, star and troop tables. Reward
 * splitting needs the card maps first, because the pier shunt counts attribute cards and the
 * per-building split walks pier paths over building positions. Lookups, asset-key gathering and
 * reward queries then read this cached state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IslandCards
{
	// ---- hax for the bonus placement
	// []-[][]
	private static readonly int rewardTempleX = 12;
	private static readonly int rewardTempleY = 18;
	private static readonly string rewardTempleFID = "buildingRewardTemple_1";
	/// <summary>
	/// Flat x,y pairs rather than GridLocations, so ExtraGridLocations swaps each pair into (row =
	/// y, column = x); with 12,18 the cells are x,y = (12,18), (13,18) and (13,19).
	/// </summary>
	public static readonly int[] extraGridLocations = new int[] {
		rewardTempleX, rewardTempleY,
		rewardTempleX + 1, rewardTempleY,
		rewardTempleX + 1, rewardTempleY + 1
	};
	// ---- end hax for the bonus placement
	
	private class CardCollection
	{
		public MetaCard[] cards;
		public Dictionary<string, MetaCard> friendlyIDToCardMap;
		public Dictionary<MetaID, MetaCard> metaIDToCardMap;

		/// <summary>
		/// Both lookup maps are filled from the same array, so a later card with the same FID or
		/// IID overwrites an earlier one in the maps while both stay in cards. Card(type, FID) then
		/// returns the last such card while FirstCard returns the first.
		/// </summary>
		public CardCollection(MetaCard[] _cards)
		{
			cards = _cards;

			friendlyIDToCardMap = new Dictionary<string, MetaCard>();
			metaIDToCardMap = new Dictionary<MetaID, MetaCard>();

			foreach (MetaCard card in cards) {
				friendlyIDToCardMap[card.FID] = card;
				metaIDToCardMap[card.IID] = card;
			}
		}
	}

	/// <summary>
	/// Card(MetaID) searches types in this order and returns the first hit. Every enumerator
	/// creates a collection for each of these types, which Card(MetaID) relies on because it
	/// indexes cardMap without a check.
	/// </summary>
	private string[] supportedCardTypes = new string[] {
		"building",
		"placement",
		"island",
		"attribute",
		"misc"
	};
	
	/// <summary>
	/// Appended to every PVE stage by EnumerateCardsFromStage when a definition exists. CountPiers
	/// looks up the same FIDs, so each one present lowers the pier reward shunt.
	/// </summary>
	private string[] additionalPVECards = new string[] {
		"attributeLandSeg0_0",
		"attributeLandSeg1_0",
		"attributeLandSeg2_0",
		"attributeLandSeg3_0",
		"attributeLandSeg4_0",
		"attributeLandSeg5_0"
	};

	/// <summary>
	/// Card type to its collection, assigned once by the constructor; the MetaCard objects inside
	/// are later changed in place by attribute validation and ClearConsumables.
	/// </summary>
	private Dictionary<string, CardCollection> cardMap;

	/// <summary>
	/// SetAssetLOD accepts only 0 or 1; the value is passed to every AssetKey call in
	/// GetIslandAssetKeys and GetAssetKeyAtLocation.
	/// </summary>
	private int assetLOD = 1;
	// may be used to assist with debug finger printing
	public string createContext = string.Empty;

	// ----
	private int minimumBuildingLevel;
	
	// ---- 
	private string[] buildingRewards;
	// [worldspace path index]
	private List<List<string>> pathRewards; // includes HQ share
	/// <summary>
	/// Each outer list holds six entries, one per pier index 0..5, each a list of
	/// "commodityX:amount" strings.
	/// </summary>
	private List<List<string>> buildingPathRewards; // does not include HQ share
	private List<List<string>> hqPathRewards; // only the HQ share
	/// <summary>
	/// Local and PVE islands fill these with -1 per pier; only the remote-profile constructor
	/// derives them from the peek.
	/// </summary>
	private List<int> pathTrophiesWin;
	private List<int> pathTrophiesLoss;
	private List<int> pathStars;
	/// <summary>
	/// Filled lazily by MaxPathRewards and never recomputed afterwards.
	/// </summary>
	private List<string> maxPathRewards;

	/// <summary>
	/// Troop name to unit count.
	/// </summary>
	private Dictionary<string, int> metaTroopMap;
	/// <summary>
	/// One entry per unit, each troop name repeated by its count.
	/// </summary>
	private List<string> metaTroopList;
	/// <summary>
	/// Troop name to its index in the source Troops list.
	/// </summary>
	private Dictionary<string, int> metaTroopLookup;

	// [worldspace path index]
	private List<List<MetaID>> resolvedPathBuildings;

	/// <summary>
	/// Commodities recognised as storable resources; storage keys are matched against these names
	/// by substring.
	/// </summary>
	string[] resourceCommodities = new string[] {
		"commodityOil",
		"commodityGold",
		"commodityElixir"
	};

	private Dictionary<string, int> resourceCountMap;	// [cURR]->count of storage units
	private Dictionary<string, int> resourceCapacityMap; // [cURR]->total capacity of storage units
	private Dictionary<string, float> resourceNormalisedQuantityMap; // [cURR]->(0..1)

	/// <summary>
	/// Local profile: CalculateResourceQuantities(true) normalises against the profile's live
	/// commodity amounts, while the other constructors use a fixed 0.5. Reward resolution must
	/// follow cardMap assignment, because CompressedRewards reads the building cards and the
	/// building split walks pier paths over them.
	/// </summary>
	public IslandCards(int _assetLOD = 1)
	{
		cardMap = EnumerateCardsFromProfile();
		assetLOD = _assetLOD;
		ValidateBuildingAttributes();
		CalculateResourceQuantities(true);
		pathRewards = ResolvePathRewards();
		buildingPathRewards = ResolvePathBuildingRewards();
		hqPathRewards = ResolvePathHQRewards();
		// The local base has no trophy data, so -1 marks every pier as unknown, the same value
		// PathTrophiesWin returns for an index past the list.
		pathTrophiesWin = new List<int>() { -1, -1, -1, -1, -1, -1 };
		pathTrophiesLoss = new List<int>() { -1, -1, -1, -1, -1, -1 };
		pathStars = new List<int>() { 1, 1, 1, 1, 1, 1 };
		metaTroopMap = ResolveMetaTroopMap(ProfileManager.Instance.Troops);
		metaTroopList = ResolveMetaTroopList(ProfileManager.Instance.Troops);
		metaTroopLookup = ResolveMetaTroopLookup(ProfileManager.Instance.Troops);
		ThemeManager.Instance.BindThemePVP();
		createContext = "Local Profile";
	}

	/// <summary>
	/// PVE stage: ValidateAttributesPVE folds the stage's separately placed attribute cards onto
	/// the buildings they overlap. All three troop resolvers get null, so every troop table is
	/// empty.
	/// </summary>
	public IslandCards(MetaMissionData mission, int stage, int _assetLOD = 1)
	{
		cardMap = EnumerateCardsFromStage(mission, stage);
		assetLOD = _assetLOD;
		ValidateAttributesPVE();
		CalculateResourceQuantities(false);
		pathRewards = ResolvePathRewards(mission, stage);
		buildingPathRewards = ResolvePathBuildingRewards(mission, stage);
		hqPathRewards = ResolvePathHQRewards(mission, stage);
		pathTrophiesWin = new List<int>() { -1, -1, -1, -1, -1, -1 };
		pathTrophiesLoss = new List<int>() { -1, -1, -1, -1, -1, -1 };
		pathStars = new List<int>() { 1, 1, 1, 1, 1, 1 };
		metaTroopMap = ResolveMetaTroopMap(null);
		metaTroopList = ResolveMetaTroopList(null);
		metaTroopLookup = ResolveMetaTroopLookup(null);
		ThemeManager.Instance.BindThemePVE();
		createContext = "PVE Mission";
	}

	/// <summary>
	/// Remote profile: clearConsumables zeroes building ammo before resource figures are computed.
	/// Trophies come from the peek's win and loss values, scaled per pier.
	/// </summary>
	public IslandCards(MetaProfilePeek peek, int _assetLOD = 1, bool clearConsumables = false)
	{
		cardMap = EnumerateCardsFromExternalProfile(peek);
		assetLOD = _assetLOD;
		ValidateBuildingAttributes();
		if (clearConsumables) {
			ClearConsumables();
		}
		CalculateResourceQuantities(false);
		pathRewards = ResolvePathRewards(peek);
		buildingPathRewards = ResolvePathBuildingRewards(peek);
		hqPathRewards = ResolvePathHQRewards(peek);
		pathTrophiesWin = ResolvePathTrophies(peek, peek.WinTrophy);
		pathTrophiesLoss = ResolvePathTrophies(peek, peek.LoseTrophy2);
		pathStars = ResolvePathStars(peek);
		// Wraps the peek's troop arrays in a MetaTroops so the same three resolvers serve local
		// and remote troops.
		MetaTroops mt = new MetaTroops();
		mt.Troops = peek.Troops;
		mt.TroopCount = peek.TroopCount;
		metaTroopMap = ResolveMetaTroopMap(mt);
		metaTroopList = ResolveMetaTroopList(mt);
		metaTroopLookup = ResolveMetaTroopLookup(mt);
		ThemeManager.Instance.BindThemePVP();
		createContext = "Remote Profile";
	}

	/// <summary>
	/// Any other value is ignored and the current LOD kept.
	/// </summary>
	public void SetAssetLOD(int lod)
	{
		if (lod == 0 || lod == 1) {
			assetLOD = lod;
		}
	}
	public int GetAssetLOD()
	{
		return assetLOD;
	}

	public void SetMinimumBuildingLevel(int lvl)
	{
		minimumBuildingLevel = lvl;
	}
	public int GetMinimumBuildingLevel()
	{
		return minimumBuildingLevel;
	}

	/// <summary>
	/// Null for a type that was never enumerated. Collections can also exist for types outside
	/// supportedCardTypes, added from card.Type() during profile or stage enumeration.
	/// </summary>
	private CardCollection GetCardCollection(string type)
	{
		CardCollection collection;
		if (!cardMap.TryGetValue(type, out collection))
			return null;
		return collection;
	}
	/// <summary>
	/// Returns the collection's own array, so writing into it changes the indexed cards.
	/// </summary>
	public MetaCard[] Cards(string type)
	{
		CardCollection collection;
		if (!cardMap.TryGetValue(type, out collection))
			return null;
		return collection.cards;
	}
	public MetaCard FirstCard(string type)
	{
		MetaCard[] cards = Cards(type);
		if (cards == null)
			return null;
		if (cards.Count() == 0)
			return null;
		return cards[0];
	}

	/// <summary>
	/// Only the supportedCardTypes collections are searched, so a card filed under any extra type
	/// is not found by MetaID.
	/// </summary>
	public MetaCard Card(MetaID id)
	{
		int numTypes = supportedCardTypes.Length;
		if (id == null)
			return null;
		for (int classTypeIndex = 0; classTypeIndex < numTypes; ++classTypeIndex) {
			string classType = supportedCardTypes[classTypeIndex];
			MetaCard card;
			if (cardMap[classType].metaIDToCardMap.TryGetValue(id, out card)) {
				return card;
			}
		}
		return null;
	}
	/// <summary>
	/// Null for an unknown type or FID; when several cards share an FID, this returns the last one
	/// enumerated because of map overwriting.
	/// </summary>
	public MetaCard Card(string type, string FID)
	{
		CardCollection cards = GetCardCollection(type);
		if (cards == null)
			return null;
		MetaCard card;
		if (!cards.friendlyIDToCardMap.TryGetValue(FID, out card))
			return null;
		return card;
	}
	public MetaCard CardFromMetaID(string type, MetaID id)
	{
		CardCollection cards = GetCardCollection(type);
		if (cards == null)
			return null;
		MetaCard card;
		if (!cards.metaIDToCardMap.TryGetValue(id, out card))
			return null;
		return card;
	}
	// perfmon only!!
	public int CountCardsByID(string FID)
	{
		int count = 0;
		// Scans every collection, including extra types, and counts duplicates that the FID maps
		// collapse.
		foreach (KeyValuePair<string, CardCollection> kv in cardMap) {
			foreach (MetaCard card in kv.Value.cards) {
				if (card.FID == FID) {
					++count;
				}
			}
		}
		return count;
	}
	
	/// <summary>
	/// Filters on each building definition's buildingSubType, fetching the definition once per
	/// card.
	/// </summary>
	public MetaCard[] BuildingCards(string buildingType)
	{
		MetaCard[] buildings = Cards("building");
		MetaCard[] matching = (from x in buildings
			where CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(x.FID).buildingSubType == buildingType
			select x).ToArray();
		return matching;
	}

	/// <summary>
	/// Matches every building whose definition shares baseID with the given card's definition, the
	/// card itself included.
	/// </summary>
	public MetaCard[] BuildingCardsByCommonBase(MetaCard card)
	{
		BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
		MetaCard[] buildings = Cards("building");
		MetaCard[] matching = (from x in buildings
			where CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(x.FID).baseID == def.baseID
			select x).ToArray();
		return matching;
	}	

	/// <summary>
	/// Case-sensitive substring match on FID; returns an empty array, not null, for an unknown
	/// type.
	/// </summary>
	public MetaCard[] CardsByPartialID(string type, string partialID)
	{
		MetaCard[] cards = Cards(type);
		if (cards == null) {
			return new MetaCard[0];
		}
		MetaCard[] matching = (from x in cards
							   where x.FID.Contains(partialID)
			select x).ToArray();
		return matching;
	}

	/// <summary>
	/// x is the column and y the row, matching GridX and GridY as the overload below compares them.
	/// </summary>
	public MetaCard GetCardAtLocation(int x, int y, string cardType, MetaCard ignoreCard = null)
	{
		GridLocation loc = new GridLocation(y, x);
		return GetCardAtLocation(loc, cardType, ignoreCard);
	}

	/// <summary>
	/// Only a card's anchor cell (GridX, GridY) is matched, so a multi-cell building is found only
	/// at its anchor; GetBuildingCardFromLocation follows layouts. ignoreCard is compared by IID so
	/// a card can test a cell without hitting itself. The first match in array order wins, and an
	/// unknown cardType makes the dictionary indexer throw KeyNotFoundException.
	/// </summary>
	public MetaCard GetCardAtLocation(GridLocation location, string cardType, MetaCard ignoreCard = null)
	{
		MetaCard[] cards = cardMap[cardType].cards;
		foreach(MetaCard card in cards) {
			if (card == null)
				continue;
			if (ignoreCard != null)
				if (ignoreCard.IID == card.IID)
					continue;
			if (card.GridX == location.column && card.GridY == location.row) {
				return card;
			}
		}
		return null;
	}

	/// <summary>
	/// For a layout building, the walk starts at the anchor and tests the current cell after each
	/// slot. A slot of -1 stays put; any other slot steps to the neighbour in direction slot +
	/// GridA. Steps accumulate, so each is relative to the previous cell. Example: anchor (5,5),
	/// layout [-1,0], GridA 2 tests (5,5), then neighbour 2 of (5,5). Buildings without a
	/// definition are skipped.
	/// </summary>
	public MetaCard GetBuildingCardFromLocation(GridLocation location)
	{
		MetaCard[] cards = cardMap["building"].cards;
		foreach (MetaCard card in cards) {
			BuildingCardDefinition def = BuildingCardDefinition.Definition(card);
			if (def != null) {
				if (def.layout != null) {
					GridLocation r = new GridLocation(card.GridY, card.GridX);
					int a = card.GridA;
					for (int i = 0; i < def.layout.Length; ++i) {
						int slot = def.layout[i];
						if (slot != -1) {
							r = r.GetNeighbour(slot + a);
						}
						if (r.row == location.row && r.column == location.column) {
							return card;
						}
					}
				}
				else {
					if (card.GridY == location.row && card.GridX == location.column) {
						return card;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The building definition is tried first, then the placement definition; the result is an
	/// empty string when neither resolves.
	/// </summary>
	public string GetAssetKeyAtLocation(GridLocation location, string cardType)
	{
		MetaCard card = GetCardAtLocation(location, cardType);
		BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
		if (def != null) {
			return def.AssetKey(assetLOD);
		}
		PlacementCardDefinition pcard = CardDefinitionManager.Instance.CardDefinition<PlacementCardDefinition>(card.FID);
		if (pcard != null) {
			return pcard.AssetKey(assetLOD);
		}
		return string.Empty;
	}

	/// <summary>
	/// Empty cells are skipped; a repeated location adds its card again.
	/// </summary>
	private MetaCard[] CardsAtLocations(List<GridLocation> locations, string cardType)
	{
		List<MetaCard> outCards = new List<MetaCard>();
		foreach (GridLocation location in locations) {
			MetaCard card = GetCardAtLocation(location, cardType);
			if (card != null) {
				outCards.Add(card);
			}
		}
		return outCards.ToArray();
	}

	/// <summary>
	/// Each profile card is rebuilt as a new MetaCard and filed under its own Type(), which may
	/// create collections beyond supportedCardTypes. The debug ID counter is reset first, before
	/// the temple card takes an ID from it.
	/// </summary>
	private Dictionary<string, CardCollection> EnumerateCardsFromProfile()
	{
		Dictionary<string, List<MetaCard>> cards = 
			new Dictionary<string, List<MetaCard>>();
		MetaID.ResetDebugFreeID();
		foreach (string type in supportedCardTypes) {
			cards[type] = new List<MetaCard>();
			foreach (MetaCard card in ProfileManager.Instance.Cards(type)) {
				if (!cards.ContainsKey(card.Type()))
					cards[card.Type()] = new List<MetaCard>();
				MetaCard newCard = new MetaCard(card);
				cards[card.Type()].Add(newCard); 
			}
		}
		
		// ---- hax for the bonus placement
		MetaIslandPlacementData fakeRewardTemplePlacementData = new MetaIslandPlacementData(rewardTempleFID, rewardTempleX, rewardTempleY, 0);
		// The temple is added only when its building definition exists, at rotation 0 and with an
		// ID from DebugFreeID.
		BuildingCardDefinition buildingCardDef = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(fakeRewardTemplePlacementData.cardFID);
		if (buildingCardDef != null) {
			MetaCard card = CreateCard(fakeRewardTemplePlacementData, null, buildingCardDef);
			if (card != null) {
				cards["building"].Add(card);
			}
		}
		// ---- end hax for the bonus placement
		
		Dictionary<string, CardCollection> map = new Dictionary<string, CardCollection>();
		// Building each CardCollection fills its FID and MetaID maps.
		foreach (var kv in cards) {
			map.Add(kv.Key, new CardCollection(kv.Value.ToArray()));
		}
		return map;
	}
	/// <summary>
	/// Collections for every supported type are created first, so the copy below never misses a
	/// key. Cards of any other type from the peek are grouped and then dropped, because only
	/// supported types are copied into purgedCards.
	/// </summary>
	private Dictionary<string, CardCollection> EnumerateCardsFromExternalProfile(MetaProfilePeek peek)
	{
		Dictionary<string, List<MetaCard>> cards = 
			new Dictionary<string, List<MetaCard>>();
		foreach (string type in supportedCardTypes) {
			cards[type] = new List<MetaCard>();
		}
		foreach (MetaCard card in peek.Cards) {
			if (!cards.ContainsKey(card.Type()))
				cards[card.Type()] = new List<MetaCard>();
			cards[card.Type()].Add(new MetaCard(card));
		}

		// remove any what we don't support (by card type)
		Dictionary<string, List<MetaCard>> purgedCards = 
			new Dictionary<string, List<MetaCard>>();

		foreach (string type in supportedCardTypes) {
			purgedCards[type] = cards[type];
		}

		Dictionary<string, CardCollection> map = new Dictionary<string, CardCollection>();
		foreach (var kv in purgedCards) {
			map.Add(kv.Key, new CardCollection(kv.Value.ToArray()));
		}
		return map;
	}
	/// <summary>
	/// Each stage placement is filed by its definition's cardType. Attributes without an
	/// AttributeCardDefinition are dropped. Then come one island card, one miscIslandPath card
	/// carrying the encoded pier paths, and the additionalPVECards.
	/// </summary>
	private Dictionary<string, CardCollection> EnumerateCardsFromStage(MetaMissionData md, int stageIndex)
	{
		MetaStageData stage = md.stages[stageIndex];
		Dictionary<string, List<MetaCard>> cards = new Dictionary<string, List<MetaCard>>();
		foreach (string type in supportedCardTypes) {
			cards[type] = new List<MetaCard>();
		}
		// construct valid cards here
		MetaIslandPlacementData[] placements = stage.placements;
		MetaIslandPlacementData[] attributes = stage.attributes;
		foreach (MetaIslandPlacementData placement in placements) {
			CardDefinition cDef = CardDefinitionManager.Instance.CardDefinition(placement.cardFID);
			MetaCard card = CreateCard(placement, null, cDef);
			cards[cDef.cardType].Add(card);
		}
		foreach (MetaIslandPlacementData attribute in attributes) {
			AttributeCardDefinition attDef = CardDefinitionManager.Instance.CardDefinition<AttributeCardDefinition>(attribute.cardFID);
			if (attDef != null) {
				MetaCard card = CreateCard(attribute, null, attDef);
				cards[attDef.cardType].Add(card);
			}
		}
		// the island
		string fid = stage.islandCardFID;
		IslandCardDefinition definition = CardDefinitionManager.Instance.CardDefinition<IslandCardDefinition>(fid);
		// The island card has no placement, so it carries no grid position.
		MetaCard islandCard = CreateCard(null, null, definition);
		cards[definition.cardType].Add(islandCard);
		// the pier paths
		string[] paths = definition.pierPath;
		CardDefinition miscmeta = CardDefinitionManager.Instance.CardDefinition("miscIslandPath");
		// The path card's X and Y arrays hold the island definition's pierPath strings in the
		// layout CreateCard builds.
		MetaCard pathCard = CreateCard(null, paths, miscmeta);
		cards[miscmeta.cardType].Add(pathCard);
		foreach (string friendlyID in additionalPVECards) {
			MetaCard card = CreateCard(friendlyID);
			if (card != null) {
				string t = card.Type();
				if (!cards.ContainsKey(t))
					cards[t] = new List<MetaCard>();
				cards[t].Add(card);
			}
		}
		// assemble to map
		Dictionary<string, CardCollection> map = new Dictionary<string, CardCollection>();
		foreach (var kv in cards) {
			map.Add(kv.Key, new CardCollection(kv.Value.ToArray()));
		}
		return map;
	}

	/// <summary>
	/// Returns null when the FID has no definition; callers skip the null.
	/// </summary>
	private MetaCard CreateCard(string fid)
	{
		CardDefinition cardDef = CardDefinitionManager.Instance.CardDefinition(fid);
		if (cardDef == null)
			return null;
		return CreateCard(null, null, cardDef);
	}
	/// <summary>
	/// Every created card takes its IID from DebugFreeID. With placement data, X, Y and A become
	/// one-element arrays holding xya[0], xya[1] and xya[2].
	/// </summary>
	private MetaCard CreateCard(MetaIslandPlacementData p, string[] pathsRaw, CardDefinition def)
	{
		MetaCard card = new MetaCard();
		// cards without placement data carry no grid location
		card.FID = def.friendlyID;
		card.IID = MetaID.DebugFreeID();
		if (p != null) {
			card.X = new int[] { p.xya[0] };
			card.Y = new int[] { p.xya[1] };
			card.A = new int[] { p.xya[2] };
		}
		if (pathsRaw != null) {
			// annoyingly - to keep serialisation in sig-match with the server, we have to cram this in
			// x and y arrays, with the array index  having a contextual meaning
			// each SRC path is parsed to a valid GL path and bundled into a contiguous array
			// data is laid out thusly;
			// header: x = index of the src path that was parsed
			// header: y = number of points in the parsed path
			// followed by that many grid locations, row in x and column in y
			// yes this is as grim as it sounds
			List<int> arrX = new List<int>(pathsRaw.Length * 16);
			List<int> arrY = new List<int>(pathsRaw.Length * 16);
			for (int i = 0; i < pathsRaw.Length; ++i) {
				string path = pathsRaw[i];
				// Waypoints are comma separated, each "x:y", and become GridLocation(row = y,
				// column = x). A missing number stays 0 because TryParse writes 0 on failure; for
				// example "3:7,5:7" gives rows 7,7 and columns 3,5.
				string[] subPaths = path.Split(',');
				// 1. parse updoot paths
				List<GridLocation> locs = new List<GridLocation>(16);
				foreach (string subPath in subPaths) {
					string[] subPathComponents = subPath.Split(':');
					int x = 0;
					int y = 0;
					int.TryParse(subPathComponents[0], out x);
					int.TryParse(subPathComponents[1], out y);
					locs.Add(new GridLocation(y, x));	// grr
				}
				// convert to updoot path into a set of lines from hex to hex
				// which gives us the complete path
				List<GridLocation> finalpath = new List<GridLocation>(32);
				// Consecutive waypoints are joined with Hex.Line. From the second segment on, the
				// first returned hex is dropped, so the cell where segments meet is added once. A
				// single-waypoint path yields an empty finalpath, and its header records length 0.
				for (int j = 0; j < locs.Count - 1; ++j) {
					Hex hexPointA = new Hex(locs[j]);
					Hex hexPointB = new Hex(locs[j+1]);
					List<Hex> hexes = Hex.Line(hexPointA, hexPointB);
					int skipIndex = (j == 0) ? 0 : 1;
					for (int k = skipIndex; k < hexes.Count; ++k) {
						finalpath.Add(hexes[k].ToGridLocation());
					}
				}
				// compile into an aggregate of two arrays that (should) be identical in size
				int lenLatPath = finalpath.Count;
				// Example: two source paths of 4 and 3 cells give X = [0, r,r,r,r, 1, r,r,r] and Y
				// = [4, c,c,c,c, 3, c,c,c], both of length 9.
				arrX.Add(i);
				arrY.Add(lenLatPath);
				foreach (GridLocation loc in finalpath) {
					int x = loc.row;
					int y = loc.column;
					arrX.Add(x);
					arrY.Add(y);
				}
			}
			card.X = arrX.ToArray();
			card.Y = arrY.ToArray();
		}
		return card;
	}

	/// <summary>
	/// Each positioned attribute is attached to the building whose anchor shares its cell, so
	/// several attributes on one building accumulate in its AF. Each AF FID then becomes a boost
	/// index via HighBoostIndex on the attribute's buff. Attributes with no definition, an empty
	/// buff or index -1 are skipped. AF is cleared and U set only when at least one boost resolves;
	/// otherwise the FID list stays on the card.
	/// </summary>
	private void ValidateAttributesPVE()
	{	// validates attributes in PVE missions
		MetaCard[] attributes = Cards("attribute");
		Dictionary<MetaID, List<string>> attMap = new Dictionary<MetaID, List<string>>();
		// assemble a list of attributes
		// FIDs that overlap buildings
		foreach (MetaCard attCard in attributes) {
			if (!attCard.ValidPosition())
				continue;
			MetaCard overlappingCard = GetCardAtLocation(attCard.GridX, attCard.GridY, "building");
			if (overlappingCard != null) {
				if (!attMap.ContainsKey(overlappingCard.IID))
					attMap[overlappingCard.IID] = new List<string>();
				attMap[overlappingCard.IID].Add(attCard.FID);
			}
		}
		// apply them as the buildings attribute fid list
		foreach (KeyValuePair<MetaID, List<string>> kv in attMap) {
			MetaCard buildingCard = Card(kv.Key);
			buildingCard.AF = kv.Value.ToArray();
		}
		// convert them from an FID list to atual max boosts
		MetaCard[] buildings = Cards("building");
		foreach (MetaCard card in buildings) {
			if (card.AF != null) {
				List<int> boosts = new List<int>();
				foreach (string attFID in card.AF) {
					AttributeCardDefinition attDef = CardDefinitionManager.Instance.CardDefinition<AttributeCardDefinition>(attFID);
					if (attDef == null)
						continue;
					if (string.IsNullOrEmpty(attDef.buff))
						continue;
					BuildingCardDefinition bc = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
					int res = bc.HighBoostIndex(attDef.buff);
					if (res == -1)
						continue;
					boosts.Add(res);
				}
				if (boosts.Count > 0) {
					card.U = boosts.ToArray();
					card.AF = null;
				}
			}
		}
	}

	/// <summary>
	/// Each building validates itself against this instance, so cardMap must already be assigned.
	/// </summary>
	private void ValidateBuildingAttributes()
	{	// validates attributes of buildings in pvp
		MetaCard[] buildings = Cards("building");
		foreach (MetaCard buildingCard in buildings) {
			buildingCard.ValidateAttributesCard(this);
		}
	}

	/// <summary>
	/// Empty unless Troops and TroopCount are both present with equal lengths. Duplicate names
	/// overwrite, so Troops [a,b,a] with counts [2,1,5] give a:5, b:1.
	/// </summary>
	private Dictionary<string, int> ResolveMetaTroopMap(MetaTroops troops)
	{
		Dictionary<string, int> result = new Dictionary<string, int>();
		if (troops != null) {
			if (troops.Troops != null) {
				if (troops.TroopCount != null) {
					int troopEntriesLen = troops.Troops.Count;
					int troopCountLen = troops.TroopCount.Count;
					if (troopEntriesLen == troopCountLen) {
						for (int i = 0; i < troopEntriesLen; ++i) {
							result[troops.Troops[i]] = troops.TroopCount[i];
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Same guards as the map; duplicates keep the last index, so [a,b,a] gives a:2, b:1.
	/// </summary>
	private Dictionary<string, int> ResolveMetaTroopLookup(MetaTroops troops)
	{
		Dictionary<string, int> result = new Dictionary<string, int>();
		if (troops != null) {
			if (troops.Troops != null) {
				if (troops.TroopCount != null) {
					int troopEntriesLen = troops.Troops.Count;
					int troopCountLen = troops.TroopCount.Count;
					if (troopEntriesLen == troopCountLen) {
						for (int i = 0; i < troopEntriesLen; ++i) {
							result[troops.Troops[i]] = i;
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Each name is repeated count times, and zero or negative counts add nothing; [a,b,a] with
	/// [2,1,5] gives a,a,b,a,a,a,a,a.
	/// </summary>
	private List<string> ResolveMetaTroopList(MetaTroops troops)
	{
		List<string> result = new List<string>();
		if (troops != null) {
			if (troops.Troops != null) {
				if (troops.TroopCount != null) {
					int troopEntriesLen = troops.Troops.Count;
					int troopCountLen = troops.TroopCount.Count;
					if (troopEntriesLen == troopCountLen) {
						for (int i = 0; i < troopEntriesLen; ++i) {
							for (int j = 0; j < troops.TroopCount[i]; ++j) {
								result.Add(troops.Troops[i]);
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the instance's own dictionary, so callers share and can change it.
	/// </summary>
	public Dictionary<string, int> MetaTroopMap()
	{
		return metaTroopMap;
	}

	public List<string> MetaTroopList()
	{
		return metaTroopList;
	}

	public Dictionary<string, int> MetaTroopLookup()
	{
		return metaTroopLookup;
	}

	/// <summary>
	/// AssignedAmmos is replaced by an array of zeros with one slot per AssignedFIDs entry;
	/// buildings without AssignedFIDs are left alone.
	/// </summary>
	private void ClearConsumables()
	{	// this stomps all consumables in all turrets
		// by setting them to a zero state on every slot
		// with a valid ammo def
		MetaCard[] buildings = Cards("building");
		foreach (MetaCard buildingCard in buildings) {
			if (buildingCard.AssignedFIDs != null) {
				List<int> remappedAmmos = new List<int>(buildingCard.AssignedFIDs.Length);
				foreach (string ammoFID in buildingCard.AssignedFIDs) {
					remappedAmmos.Add(0);
				}
				buildingCard.AssignedAmmos = remappedAmmos.ToArray();
			}
		}
	}

	/// <summary>
	/// Collects (id, asset key) pairs for every building, ground kit piece, matching decoration,
	/// theme dressing item and placement. Entries with empty keys are skipped. AddUnique is used
	/// everywhere except the dressing keys, which are appended with AddRange. Building ground-code
	/// suffixes are gathered first because each island kit piece is also looked up with every
	/// suffix appended; suffixed pieces that do not exist are skipped.
	/// </summary>
	public List<KeyValuePair<string, string>> GetIslandAssetKeys()
	{
		MetaCard[] buildings = Cards("building");
		MetaCard[] pcs = Cards("placement");
		MetaCard[] islands = Cards("island");
		List<KeyValuePair<string, string>> assetKeys = new List<KeyValuePair<string, string>>();
		List<string> floorGroundCodeSuffixes = new List<string>();

		// buildings
		foreach (MetaCard card in buildings) {
			BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
			string finalKey = def.AssetKey(assetLOD); 
			if (finalKey != string.Empty) {
				KeyValuePair<string, string> wr = new KeyValuePair<string, string>(card.FID, finalKey);
				assetKeys.AddUnique(wr);
			}
			string floorSuffix = def.GroundCodeSuffix();
			if (!string.IsNullOrEmpty(floorSuffix)) {
				floorGroundCodeSuffixes.AddUnique(floorSuffix);
			}         
		}
		// islands
		foreach (MetaCard card in islands) {
			IslandCardDefinition definition = CardDefinitionManager.Instance.CardDefinition<IslandCardDefinition>(card.FID);

			foreach (string mapData in definition.map) {
				// Only four-field map entries are used, and the fourth field names the ground kit
				// piece.
				string[] md = mapData.Split(':');
				if (md.Length != 4) {
					continue;
				}
				string id = md[3];
				GroundKitPieceDef piece = LevelBuilder.Instance.FindKitPieceGround(id);
				string finalKey = piece.AssetKey(assetLOD);
				if (finalKey == string.Empty) {
					continue;
				}
				KeyValuePair<string, string> wr = new KeyValuePair<string, string>(piece.shortID, finalKey);
				assetKeys.AddUnique(wr);
				for (int i = 0; i < floorGroundCodeSuffixes.Count; i++) {
					piece = LevelBuilder.Instance.FindKitPieceGround(id + floorGroundCodeSuffixes[i]);
					if (piece != null) {
						finalKey = piece.AssetKey(assetLOD);
						if (finalKey == string.Empty) {
							continue;
						}
						wr = new KeyValuePair<string, string>(piece.shortID, finalKey);
						assetKeys.AddUnique(wr);
					}
				}
			}
		}
		LevelBuilder.IslandType islandType = LevelBuilder.Instance.GetIslandType();
		string islandTypeStr = islandType == LevelBuilder.IslandType.PvE ? "PvE" : "PvP";
		RenderSettingsComponent.Mode lightingConditions = LevelBuilder.Instance.GetRequiredRenderSettingsMode();
		string lightingConditionsStr = lightingConditions.ToString();
		IslandDecorationDef[] islandDecorationDefs = LevelBuilder.Instance.IslandDecorationDefs();		
		foreach (IslandDecorationDef decorationDef in islandDecorationDefs) {
			// should we skip this decoration definition based on island type?
			if (decorationDef.islandType != null && String.Compare(decorationDef.islandType, islandTypeStr, true) != 0) {
				continue;
			}
			// should we skip this decoration definition based on lighting conditions?
			if (decorationDef.lightingConditions != null && String.Compare(decorationDef.lightingConditions, lightingConditionsStr, true) != 0) {
				continue;
			}
			// resolve & haul the asset key & fid
			string finalKey = decorationDef.AssetKey(assetLOD);
			if (finalKey == string.Empty) {
				continue;
			}
			KeyValuePair<string, string> wr = new KeyValuePair<string, string>(decorationDef.friendlyID, finalKey);
			assetKeys.AddUnique(wr);
		}
		// gather dressing asset keys
		assetKeys.AddRange(ThemeManager.Instance.DressingAssetKeys(assetLOD));
		// placements
		foreach (MetaCard card in pcs) {
			PlacementCardDefinition pd = CardDefinitionManager.Instance.CardDefinition<PlacementCardDefinition>(card.FID);
			string finalKey = pd.AssetKey(assetLOD);
			if (finalKey == string.Empty) {
				continue;
			}
			KeyValuePair<string, string> wr = new KeyValuePair<string, string>(card.FID, finalKey);
			assetKeys.AddUnique(wr);
		}

		return assetKeys;
	}

	/// <summary>
	/// The count is the island definition's pierLocation length, or 0 when there is no island card
	/// or definition.
	/// </summary>
	public int CountIslandEntryPoints()
	{
		MetaCard card = FirstCard("island");
		if (card == null) {
			return 0;
		}
		IslandCardDefinition definition = CardDefinitionManager.Instance.CardDefinition<IslandCardDefinition>(card.FID);
		if (definition == null) {
			return 0;
		}
		int numPiers = definition.pierLocation.Length;
		return numPiers;
	}

	/// <summary>
	/// Null when no miscIslandPath card exists, as on islands whose cards did not include one.
	/// </summary>
	public List<int> PierPath(int pier)
	{
		MetaCard misc = Card("misc", "miscIslandPath");
		if (misc == null) {
			return null;
		}
		return misc.PierPath(pier);
	}

	public void DebugLogPaths()
	{
	}

	/// <summary>
	/// The list is indexed directly, so pier must be 0..5.
	/// </summary>
	public List<string> PathRewards(int pier)
	{
		return pathRewards[pier];
	}

	/// <summary>
	/// Sums the numeric part after ':' of every entry for each pier and keeps the highest; ties
	/// keep the lower index, and all-zero sums pick pier 0. Example: sums 10, 30, 30 select pier 1.
	/// </summary>
	public List<string> MaxPathRewards()
	{
		if (maxPathRewards == null) {
			int maxIdx = 0;
			int maxRes = 0;
			for (int i = 0; i < 6; ++i) {
				List<string> res = PathRewards(i);
				int accum = 0;
				foreach (string r in res) {
					string[] parts = r.Split(':');
					int c = 0;
					if (int.TryParse(parts[1], out c)) {
						accum += c;
					}
				}
				if (accum > maxRes) {
					maxRes = accum;
					maxIdx = i;
				}
			}
			maxPathRewards = PathRewards(maxIdx);
		}
		return maxPathRewards;
	}

	public List<string> BuildingPathRewards(int pier, MetaCard buildingCard)
	{
		// always defer to HQ because it possesses the star
		BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(buildingCard.FID);
		if (def.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase) {
			return HQPathRewards(pier);
		}
		// Non-HQ buildings get the per-building share computed for that pier.
		return buildingPathRewards[pier];
	}

	public List<string> HQPathRewards(int pier)
	{
		return hqPathRewards[pier];
	}

	/// <summary>
	/// -1 for indexes past the list, the same placeholder stored for local and PVE islands.
	/// </summary>
	public int PathTrophiesWin(int pier)
	{
		if (pier >= pathTrophiesWin.Count) {
			return -1;
		}
		return pathTrophiesWin[pier];
	}

	public int PathTrophiesLoss(int pier)
	{
		if (pier >= pathTrophiesLoss.Count) {
			return -1;
		}
		return pathTrophiesLoss[pier];
	}

	/// <summary>
	/// 0 past the end; local and PVE islands hold 1 for every pier.
	/// </summary>
	public int PathStars(int pier)
	{
		if (pier >= pathStars.Count) {
			return 0;
		}
		return pathStars[pier];
	}

	// local base
	private List<List<string>> ResolvePathRewards()
	{
		// Local base: the compressed total comes from this island's buildings and the profile's
		// commodities, split with both the HQ and the other share.
		string compressedRewards = CompressedRewards();
		int pierShunt = PierRewardShunt();
		return ResolvePathRewards(compressedRewards, pierShunt, true, true);
	}

	/// <summary>
	/// The HQ share is excluded. Each pier's totals are divided evenly, by integer division, among
	/// the distinct buildings on that pier's path; piers with no buildings keep the undivided
	/// totals. Example: 900 gold over 4 buildings gives 225 each.
	/// </summary>
	private List<List<string>> ResolvePathBuildingRewards()
	{
		string compressedRewards = CompressedRewards();
		int pierShunt = PierRewardShunt();
		List<List<string>> all = ResolvePathRewards(compressedRewards, pierShunt, false, true);
		List<List<string>> final = new List<List<string>>(all.Count);
		for (int i = 0; i < 6; ++i) {
			List<MetaID> ids = PathBuildings(i);
			List<string> sf = all[i];
			if (ids.Count > 0) {
				sf = FinalizeRewards(all[i], ids.Count);
			}
			final.Add(sf);
		}
		return final;
	}

	private List<List<string>> ResolvePathHQRewards()
	{
		string compressedRewards = CompressedRewards();
		int pierShunt = PierRewardShunt();
		// Only the HQ share, undivided.
		return ResolvePathRewards(compressedRewards, pierShunt, true, false);
	}
	
	/// <summary>
	/// Per commodity, the maximum is the profile amount times the HQ's stealableMult, plus each
	/// production building's ProductionValue times pvpProduceMult, truncated to int. Example: 10000
	/// gold at mult 0.2 plus two mines of 300 at produce mult 1 gives G:2600. Returns empty when no
	/// building FID contains "buildingHQ"; otherwise the first match supplies the mult.
	/// </summary>
	private string CompressedRewards()
	{
		MetaCard[] buildings = Cards("building");
		Dictionary<string, float> prodCap = new Dictionary<string, float>();
		Dictionary<string, float> maxCap = new Dictionary<string, float>();
		Dictionary<string, float> max = new Dictionary<string, float>();
		MetaCard[] hq = CardsByPartialID("building", "buildingHQ");
		if (hq.Length == 0) {
			return string.Empty;
		}
		BuildingCardDefinition hqDef = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(hq[0].FID);
		float stealableMult = hqDef.stealableMult; // "the mult"
		string[] commodities = new string[] { 
			"commodityGold",
			"commodityOil",
			"commodityElixir"
		};
		Dictionary<string, string> commodityLut = new Dictionary<string, string>() {
			{ "commodityGold", "G" },
			{ "commodityOil", "O" },
			{ "commodityElixir", "E" }
		};
		foreach (string commodity in commodities) {
			maxCap[commodity] = ProfileManager.Instance.Commodity(commodity) * stealableMult;
		}
		// assemble the production
		foreach (MetaCard card in buildings) {
			BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
			{
				if (def.buildingSubType == BuildingCardDefinition.buildingSubTypeProduction) {
					string type = def.GetProductionCommodity();
					if (!prodCap.ContainsKey(type)) {
						prodCap[type] = 0.0f;
					}
					prodCap[type] += card.ProductionValue() * MetaConstsManager.metaConsts.pvpProduceMult; // prodCap
				}
			}
		}
		// assemble final accumulation
		foreach (string commodity in commodities) {
			max[commodity] = 0.0f;
			if (maxCap.ContainsKey(commodity)) {
				max[commodity] += maxCap[commodity];
			}
			if (prodCap.ContainsKey(commodity)) {
				max[commodity] += prodCap[commodity];
			}
		}
		// compile
		string compressedRewards = string.Empty;
		foreach (var kv in max) {
			compressedRewards += commodityLut[kv.Key] + ":" + ((int)kv.Value) + ";";
		}
		return compressedRewards;
	}

	// local base
	private List<List<string>> ResolvePathRewards(string compressedRewards, int pierShunt, bool includeHQ, bool includeOther)
	{
		// decompress
		int gp = 0, op = 0, ep = 0;
		// The output parameters are filled in elixir, gold, oil order.
		ProfileManager.Instance.ResolveCompressedResources(compressedRewards, ref ep, ref gp, ref op);
		float ftGold = gp, ftOil = op, ftElixir = ep;
		float shareHQ = MetaConstsManager.metaConsts.pvpHQShare2;
		// ftGold, ftOil, ftElixir
		// calculate shares
		float shareHQGold = ftGold * shareHQ;
		float shareHQOil = ftOil * shareHQ;
		float shareHQElixir = ftElixir * shareHQ;
		// calculate remaining rewards
		float shareOtherGold = ftGold - shareHQGold;
		float shareOtherOil = ftOil - shareHQOil;
		float shareOtherElixir = ftElixir - shareHQElixir;
		if (!includeHQ) {
			shareHQGold = shareHQOil = shareHQElixir = 0.0f;
		}
		if (!includeOther) {
			shareOtherGold = shareOtherOil = shareOtherElixir = 0.0f;
		}
		// shard the spoils
		List<List<string>> pr = new List<List<string>>();
		for (int p = 0; p < 6; ++p) {
			// shard em'
			List<string> subPr = new List<string>();
			// scale is (p + 1 + shunt) / 6 and amounts round to nearest via floor(x + 0.5).
			// Example: 1200 gold with shunt 0 gives pier 0 200 and pier 5 1200; with shunt 5, pier
			// 0 already gets 1200.
			float scale = (((float)(p + 1)) + pierShunt) * 0.16666667f;
			int finalElixir = Mathf.FloorToInt(0.5f + (shareHQElixir + shareOtherElixir) * scale);
			int finalGold = Mathf.FloorToInt(0.5f + (shareHQGold + shareOtherGold) * scale);
			int finalOil = Mathf.FloorToInt(0.5f + (shareHQOil + shareOtherOil) * scale);
			subPr.Add("commodityGold:" + finalGold);
			subPr.Add("commodityElixir:" + finalElixir);
			subPr.Add("commodityOil:" + finalOil);
			pr.Add(subPr);
		}
		return pr;
	}

	// pvp opponent
	private List<List<string>> ResolvePathRewards(MetaProfilePeek peek)
	{
		return ResolvePathRewards(peek, true, true);
	}

	/// <summary>
	/// The peek's Winnable string is already compressed; the shunt comes from this island's
	/// attribute cards.
	/// </summary>
	private List<List<string>> ResolvePathRewards(MetaProfilePeek peek, bool includeHQ, bool includeOther)
	{
		// 1: win rewards compressed
		string compressedRewards = peek.Winnable;
		int pierShunt = PierRewardShunt();
		return ResolvePathRewards(compressedRewards, pierShunt, includeHQ, includeOther);
	}

	private List<List<string>> ResolvePathBuildingRewards(MetaProfilePeek peek)
	{
		// Same per-building division as the local version, using the peek's non-HQ share.
		List<List<string>> all = ResolvePathRewards(peek, false, true);
		List<List<string>> final = new List<List<string>>(all.Count);
		for (int i = 0; i < 6; ++i) {
			List<MetaID> ids = PathBuildings(i);
			List<string> sf = all[i];
			if (ids.Count > 0) {
				sf = FinalizeRewards(all[i], ids.Count);
			}
			final.Add(sf);
		}
		return final;
	}

	private List<List<string>> ResolvePathHQRewards(MetaProfilePeek peek)
	{
		return ResolvePathRewards(peek, true, false);
	}

	private List<int> ResolvePathTrophiesWin(MetaProfilePeek peek)
	{
		return ResolvePathTrophies(peek, peek.WinTrophy);
	}

	private List<int> ResolvePathTrophiesLoss(MetaProfilePeek peek)
	{
		return ResolvePathTrophies(peek, peek.LoseTrophy2);
	}

	/// <summary>
	/// Same scale as the rewards but truncated, not rounded. Example: 30 trophies with shunt 0 give
	/// 5 at pier 0 and 15 at pier 2.
	/// </summary>
	private List<int> ResolvePathTrophies(MetaProfilePeek peek, int trop)
	{
		float ftTrophies = trop;
		List<int> trophies = new List<int>(6);
		int pierShunt = PierRewardShunt();
		for (int p = 0; p < 6; ++p) {
			float scale = (((float)(p + 1)) + pierShunt) * 0.16666667f;
			int finalTrophies = (int)(ftTrophies * scale);
			trophies.Add(finalTrophies);
		}
		return trophies;
	}

	/// <summary>
	/// Each star count is table[shunt + p]. The largest index is 5 + 5 = 10, inside the 12-entry
	/// table; shunt 2 gives 3, 4, 5, 6, 6, 6.
	/// </summary>
	private List<int> ResolvePathStars(MetaProfilePeek peek)
	{
		List<int> stars = new List<int>(6);
		int pierShunt = PierRewardShunt();
		int[] pierOffsets = new int[] {
			1,2,3,4,5,6,6,6,6,6,6,6
		}; // 6 forced to consume overflow
		for (int p = 0; p < 6; ++p) {
			int offsetSlot = pierShunt + p;
			int resolvedStar = pierOffsets[offsetSlot];
			stars.Add(resolvedStar);
		}
		return stars;
	}

	/// <summary>
	/// Presence is tested with Card("attribute", FID). In PVE these cards come from
	/// additionalPVECards; for profiles they come from the profile or peek cards.
	/// </summary>
	int CountPiers()
	{
		string[] levelCaps = new string[] {
			"attributeLandSeg0_0",
			"attributeLandSeg1_0",
			"attributeLandSeg2_0",
			"attributeLandSeg3_0",
			"attributeLandSeg4_0",
			"attributeLandSeg5_0"
		};
		// Counting starts at 1, so six attribute cards give 7, which is one past the last slot in
		// the shunt table.
		int numLeveledPaths = 1; // the fallen are one capped path
		foreach (string attKey in levelCaps) {
			MetaCard attCard = Card("attribute", attKey);
			if (attCard != null) {
				++numLeveledPaths;
			}
		}
		return numLeveledPaths;
	}

	int PierRewardShunt()
	{
		// Example: three of the attribute cards present give a count of 4 and a shunt of 2, so
		// pier 0's scale is 3/6.
		int numPrimaryPaths = CountPiers();
		int[] shunts = new int[7] {
			0, // unreachable
			5, // shunt all spoils to the last pier
			4, // shunt all spoils to the last two piers
			3, // shunt all spoils to the last three piers
			2, // shunt all spoils to the last four piers
			1, // shunt all spoils to the last five piers
			0 // no shunt
		};
		// CountPiers returns 1 to 7, and 7 uses the last slot. Each attribute card found
		// lowers the shunt by one, and with five or six cards the shunt is 0.
		return shunts[Math.Min(numPrimaryPaths, shunts.Length - 1)];
	}

	// pve matches
	private List<List<string>> ResolvePathRewards(MetaMissionData md, int stageIndex)
	{
		// PVE: each pier's stage path rewards and HQ rewards are merged by commodity; if either
		// list is null, that pier gets an empty list. Example: "commodityGold:100" and
		// "commodityGold:50" become "commodityGold:150".
		MetaStageData stage = md.stages[stageIndex];
		List<List<string>> finalRewards = new List<List<string>>();
		for (int i = 0; i < 6; ++i) {
			List<string> pathrewards = stage.PathRewards(i);
			List<string> hqRewards = stage.HQRewards(i); // sadly these fire back null
			if (pathrewards == null || hqRewards == null) {
				finalRewards.Add(new List<string>());
				continue;
			}
			List<string> pathUnified = new List<string>();
			pathUnified.AddRange(pathrewards);
			pathUnified.AddRange(hqRewards);
			pathUnified = FinalizeRewards(pathUnified, 1);
			finalRewards.Add(pathUnified);
		}
		return finalRewards;
	}

	private List<List<string>> ResolvePathBuildingRewards(MetaMissionData md, int stageIndex)
	{
		MetaStageData stage = md.stages[stageIndex];
		List<List<string>> finalRewards = new List<List<string>>();
		for (int i = 0; i < 6; ++i) {
			List<string> pathrewards = stage.PathRewards(i);
			// At least 1, so a pier with no buildings keeps its whole reward and FinalizeRewards
			// never divides by zero; 300 gold over 4 buildings gives 75.
			int length = Math.Max(1, stage.NumPathBuildings(i));
			if (pathrewards == null) {
				finalRewards.Add(new List<string>());
				continue;
			}
			List<string> pathUnified = new List<string>();
			pathUnified.AddRange(pathrewards);
			pathUnified = FinalizeRewards(pathUnified, length);
			finalRewards.Add(pathUnified);
		}
		return finalRewards;
	}

	private List<List<string>> ResolvePathHQRewards(MetaMissionData md, int stageIndex)
	{
		MetaStageData stage = md.stages[stageIndex];
		List<List<string>> finalRewards = new List<List<string>>();
		for (int i = 0; i < 6; ++i) {
			// HQ rewards only; div 1 merely merges duplicate commodities.
			List<string> hqRewards = stage.HQRewards(i); // sadly these fire back null
			if (hqRewards == null) {
				finalRewards.Add(new List<string>());
				continue;
			}
			List<string> pathUnified = new List<string>();
			pathUnified.AddRange(hqRewards);
			pathUnified = FinalizeRewards(pathUnified, 1);
			finalRewards.Add(pathUnified);
		}
		return finalRewards;
	}

	/// <summary>
	/// Sums amounts per key, the text before ':', then integer-divides each sum by div. Unparsable
	/// amounts count as 0. Example: ["G:7","G:4"] with div 3 gives "G:3". Every caller passes div
	/// of at least 1.
	/// </summary>
	private List<string> FinalizeRewards(List<string> rewards, int div)
	{
		Dictionary<string, int> tccToAmt = new Dictionary<string, int>();
		// convert to LUT of TCC & Amt
		foreach (string reward in rewards) {
			string[] parts = reward.Split(':');
			int amt = 0;
			if (!int.TryParse(parts[1], out amt)) {
				amt = 0;
			}
			if (!tccToAmt.ContainsKey(parts[0])) {
				tccToAmt[parts[0]] = 0;
			}
			tccToAmt[parts[0]] += amt;
		}
		List<string> final = new List<string>();
		foreach (var kv in tccToAmt) {
			final.Add(kv.Key + ":" + (kv.Value / div));
		}
		return final;
	}

	/// <summary>
	/// Resolved on first use and cached, so it reflects building positions at that moment.
	/// </summary>
	private List<MetaID> PathBuildings(int _path)
	{
		if (resolvedPathBuildings == null) {
			resolvedPathBuildings = ResolvePathBuildings();
		}
		return resolvedPathBuildings[_path];
	}
	/// <summary>
	/// Each pier index is mapped to a pier ID by LevelBuilder, and the miscIslandPath list is read
	/// as (row, column) pairs, ignoring an odd trailing value. Buildings anchored on a path cell
	/// are taken first. Every other building is then asked, through LevelBuilder, whether it covers
	/// any path cell, which catches multi-cell buildings. AddUnique counts each building once, and
	/// that count divides the rewards; no path card or a null path gives an empty list.
	/// </summary>
	private List<List<MetaID>> ResolvePathBuildings()
	{
		MetaCard misc = Card("misc", "miscIslandPath");
		List<List<MetaID>> pathBuildings = new List<List<MetaID>>();
		for (int i = 0; i < 6; ++i) {
			
			int pierID = LevelBuilder.Instance.PierIDFromIndex(i);
			List<MetaID> path = new List<MetaID>();
			if (misc != null) {
				List<int> p = misc.PierPath(pierID);
				if (p != null) {
					List<GridLocation> locations = new List<GridLocation>(p.Count);
					for (int k = 0; k < p.Count-1; k += 2) {
						int r = p[k];
						int c = p[k + 1];
						GridLocation loc = new GridLocation(r, c);
						locations.Add(loc);
					}
					foreach (GridLocation loc in locations) {
						MetaCard card = GetCardAtLocation(loc, "building");
						if (card == null)
							continue;
						path.AddUnique(card.IID);
					}
					MetaCard[] buildings = Cards("building");
					foreach (MetaCard card in buildings) {
						// usually the boardwalk, which is a layout building
						// so no primary coordinate exists
						if (path.Contains(card.IID)) {
							continue;
						}
						foreach (GridLocation loc in locations) {
							BuildingCardDefinition req = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
							if (LevelBuilder.Instance.IsBuildingAtLocation(loc, card, req))
							{
								path.AddUnique(card.IID);
							}
						}
					}				
				}
			}
			pathBuildings.Add(path);
		}
		return pathBuildings;
	}

	public string[] TotalBuildingRewards()
	{
		// Computed on first call and cached.
		if (buildingRewards == null) {
			buildingRewards = ParseBuildingRewards(Cards("building"));
		}
		return buildingRewards;
	}
	public string[] GetBuildingRewards(MetaCard buildingCard)
	{
		MetaCard[] cards = new MetaCard[] { buildingCard };
		return ParseBuildingRewards(cards);
	}
	public string[] SpatialBuildingRewards(List<GridLocation> locs)
	{
		MetaCard[] cards = CardsAtLocations(locs, "building");
		return ParseBuildingRewards(cards);
	}

	private string[] ParseBuildingRewards(MetaCard[] cards)
	{
		Dictionary<string, int> rewardLut = new Dictionary<string, int>();
		List<string> finalList = new List<string>();
		foreach (var kv in rewardLut) {
			finalList.Add(kv.Key + ":" + kv.Value);
		}
		return finalList.ToArray();
	}

	// ---- 
	private void CalculateResourceQuantities(bool localBase)
	{
		// localBase gives each commodity's fraction of its storage capacity from live profile
		// amounts; otherwise every commodity is set to 0.5.
		resourceCountMap = CountResourceStorage();
		resourceCapacityMap = CalculateResourceCapacity();

		if (localBase)
			resourceNormalisedQuantityMap = CalculateNormalisedResourceQuantity(resourceCapacityMap);
		else
			resourceNormalisedQuantityMap = SetDefaultNormalisedResourceQuantity(resourceCapacityMap, .5f);
	}

	/// <summary>
	/// The first storage key that contains a resource commodity name decides the result, returning
	/// that commodity's normalised value; a building with no such storage gives 0.
	/// </summary>
	public float NormalisedBuildingResourceQuantity(string FID)
	{
		BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(FID);
		Dictionary<string, int> storageMap = def.GetStorageCapacities();
		
		foreach (KeyValuePair<string, int> kv in storageMap)
		{
			foreach (string resCommodity in resourceCommodities)
			{
				if (kv.Key.Contains(resCommodity))
				{
					return resourceNormalisedQuantityMap[resCommodity];
				}
			}
		}
		return 0.0f;
	}

	/// <summary>
	/// 0 for a commodity without a normalised entry.
	/// </summary>
	public float NormalisedCommodityResourceQuantity(string commodity)
	{
		float value = 0.0f;
		if (resourceNormalisedQuantityMap.TryGetValue(commodity, out value))
		{
			return value;
		}
		else
		{
			return 0.0f;
		}
	}

	public Dictionary<string, int> GetResourceCapacities()
	{
		return resourceCapacityMap;
	}

	/// <summary>
	/// Counts matching storage entries, not buildings, so one building with two matching keys
	/// counts twice.
	/// </summary>
	private Dictionary<string, int> CountResourceStorage()
	{
		Dictionary<string, int> resourceMap = new Dictionary<string, int>();
		MetaCard[] buildings = Cards("building");

		foreach (string resCommodity in resourceCommodities)
		{
			resourceMap[resCommodity] = 0;
		}
		
		if (buildings != null)
		{
			foreach (MetaCard card in buildings)
			{
				BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
				{
					Dictionary<string, int> storageMap = def.GetStorageCapacities();
					foreach (KeyValuePair<string, int> kv in storageMap)
					{
						foreach (string resCommodity in resourceCommodities)
						{
							if (kv.Key.Contains(resCommodity))
							{
								resourceMap[resCommodity]++;
							}
						}
					}
				}             
			}
		}
		return resourceMap;
	}

	private Dictionary<string, int> CalculateResourceCapacity()
	{
		Dictionary<string, int> resourceMap = new Dictionary<string, int>();
		MetaCard[] buildings = Cards("building");

		foreach (string resCommodity in resourceCommodities)
		{
			resourceMap[resCommodity] = 0;
		}

		foreach (MetaCard card in buildings)
		{
			BuildingCardDefinition def = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
			{
				Dictionary<string, int> storageMap = def.GetStorageCapacities();
				foreach (KeyValuePair<string, int> kv in storageMap)
				{
					foreach (string resCommodity in resourceCommodities)
					{
						if (kv.Key.Contains(resCommodity))
						{
							// Sums capacity under the storage key itself, so each key must equal
							// one of the commodity names for its entry to exist.
							resourceMap[kv.Key] += kv.Value;
						}
					}
				}
			}             
		}
		return resourceMap;
	}

	private Dictionary<string, float> CalculateNormalisedResourceQuantity(Dictionary<string, int> capacityMap)
	{
		Dictionary<string, float> resourceNormalisedMap = new Dictionary<string, float>();
        
		// current / capacity is not clamped, so 2500 of 10000 gives 0.25; zero capacity gives 0
		// rather than dividing by zero.
		foreach (string resCommodity in resourceCommodities)
		{
			float max = capacityMap[resCommodity];
			if (max > 0.0f)
			{
				float current = ProfileManager.Instance.Commodity(resCommodity);
				float normalised = current / max; 
				resourceNormalisedMap[resCommodity] = normalised;
			}
			else 
			{
				resourceNormalisedMap[resCommodity] = 0.0f;
			}
		}
		return resourceNormalisedMap;
	}

	private Dictionary<string, float> SetDefaultNormalisedResourceQuantity(Dictionary<string, int> capacityMap, float defaultNormQuantity)
	{
		Dictionary<string, float> resourceNormalisedMap = new Dictionary<string, float>();
		
		// Every commodity receives the default, whatever its capacity.
		foreach (string resCommodity in resourceCommodities)
		{
			resourceNormalisedMap[resCommodity] = defaultNormQuantity;
		}
		return resourceNormalisedMap;
	}

	public List<GridLocation> ExtraGridLocations()
	{
		List<GridLocation> locs = new List<GridLocation>();
		for (int i = 0; i < extraGridLocations.Length; i += 2) {
			// Each stored pair is x then y, so the GridLocation receives (row = y, column = x).
			locs.Add(new GridLocation(extraGridLocations[i + 1], extraGridLocations[i]));
		}
		return locs;
	}

	// ----

	public int CountAvailableHQTurretSlots()
	{
		// Starts from the level of attribute base + "0" and keeps the highest level among
		// attribute cards whose FID contains the base. The result is that level plus one, capped
		// at 4: level 2 gives 3 slots and level 5 gives 4.
		string tcBase = ModalBuildingDefenceDialogBase.attributeTurretCount;
		AttributeCardDefinition largest = CardDefinitionManager.Instance.CardDefinition<AttributeCardDefinition>(tcBase + "0");
		MetaCard[] specs = Cards("attribute");
		foreach (MetaCard spec in specs) {
			if (!spec.FID.Contains(tcBase)) {
				continue;
			}
			AttributeCardDefinition def = CardDefinitionManager.Instance.CardDefinition<AttributeCardDefinition>(spec.FID);
			if (def == null) {
				continue;
			}
			if (def.level > largest.level) {
				largest = def;
			}
		}
		return Mathf.Min(4, largest.level + 1);
	}
}
