/*
 * Loads card definitions from a server data file, serves them by friendly ID or by definition
 * class, and builds MetaCard instances from them. Awake fills the type-name table and sets up the
 * shared fake card. LoadData clears the lookup tables and requests the file. The file's callback
 * registers each definition category in a container and then attaches instance delegates for
 * squads and commodities. Each container is reachable through two dictionaries, one keyed by
 * definition class and one by card-type string, plus a list that keeps registration order for
 * friendly-ID searches. Commodity helpers parse "name:amount" strings and compare totals with
 * ProfileManager's holdings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVATIA.Utils;

public class CardDefinitionManager : MonoSingletonAuto<CardDefinitionManager>
{
	/// <summary>
	/// Shared sentinel card filled in by InitialiseFakeCard; being static, any change to its fields
	/// is seen by every user of it.
	/// </summary>
	public static MetaCard fakeCard = new MetaCard();
	
	public enum CardGFXType
	{
		Large,
		Small,
		HUD,
		MapIcon,
		BuildingBanner,
		BuildingThumbnail,
		MapModel,
		CharHead,
		SpinForCashUI
	}

	/// <summary>
	/// Holds every definition of one definition class, indexes them by friendly ID and carries that
	/// class's text and instancing delegates.
	/// </summary>
	class CardDefinitionContainer
	{
		IEnumerable<CardDefinition> rawDefs = null; // defs from load
		/// <summary>
		/// Rebuilt over the whole raw set on every AddDefinitions; a repeated friendly ID keeps the
		/// last definition enumerated.
		/// </summary>
		Dictionary<string, CardDefinition> friendlyIDToCardDefinitionMap; // FID's for quick lookup

		System.Func<MetaCard, string> delegateTitleText;
		System.Func<MetaCard, string> delegateBodyText;
		System.Func<CardDefinition, MetaCard, System.Object, MetaCard> delegateInstance;

		string cardType;
		
		/// <summary>
		/// Title and body text default to the manager's generic localisation methods, so the
		/// singleton must exist when a container is built; no instance delegate is set, so
		/// instancing passes cards through unchanged until one is registered.
		/// </summary>
		public CardDefinitionContainer(string _cardType)
		{
			delegateTitleText = MonoSingletonAuto<CardDefinitionManager>.Instance.GenericCardTitleText;
			delegateBodyText = MonoSingletonAuto<CardDefinitionManager>.Instance.GenericCardBodyText;
			cardType = _cardType;
		}

		public void AddDefinitions(IEnumerable<CardDefinition> defs)
		{
			if(rawDefs == null)
			{
				// First batch: the sequence is stored as is and the map is sized from its count,
				// which enumerates defs once.
				int defCount = defs.Count();
				this.rawDefs = defs;
				this.friendlyIDToCardDefinitionMap = new Dictionary<string, CardDefinition>(defCount);
			}
			else
			{
				// Union is deferred and drops items equal under the default comparer, so rawDefs
				// becomes a chain that is evaluated again on each enumeration.
				this.rawDefs = this.rawDefs.Union(defs);
			}

			// Reindexes the whole combined set, not just the new batch; the indexer lets a later
			// entry with the same friendly ID replace an earlier one.
			foreach(CardDefinition def in this.rawDefs)
			{
				string id = def.friendlyID;
				this.friendlyIDToCardDefinitionMap[id] = def;
			}
		}

		public IEnumerable<CardDefinition> RawDefinitions()
		{
			return this.rawDefs;
		}

		public T CardDefinition<T>(string FID) where T : CardDefinition
		{
			CardDefinition def = null;
			// A missing ID leaves def null, and the as cast also gives null when the stored
			// definition is not a T.
			friendlyIDToCardDefinitionMap.TryGetValue(FID, out def);
			return def as T;
		}

		public void RegisterCardTitleTextMap(System.Func<MetaCard, string> titleFunc)
		{
			delegateTitleText = titleFunc;
		}

		public void RegisterCardBodyTextMap(System.Func<MetaCard, string> bodyFunc)
		{
			delegateBodyText = bodyFunc;
		}

		public void RegisterCardInstanceDelegate(System.Func<CardDefinition, MetaCard, System.Object, MetaCard> del)
		{
			delegateInstance = del;
		}

		public string CardType()
		{
			return cardType;
		}

		/// <summary>
		/// Without a registered delegate the card comes back unchanged; with one, the delegate's
		/// return value replaces it and may be a different object.
		/// </summary>
		public MetaCard CardInstanceDelegate(CardDefinition def, MetaCard card, System.Object initialiser)
		{
			if(delegateInstance == null)
			{
				return card;
			}
			
			MetaCard metacard = delegateInstance(def, card, initialiser);
			
			return metacard;
		}

		public MetaCard DummyCard()
		{
			// Blank card with only a debug free ID set; callers pass it to CardInstanceDelegate to
			// be filled from a definition.
			MetaCard card = new MetaCard();
			card.IID = MetaID.DebugFreeID();
			return card;
		}
	}

	/// <summary>
	/// Both dictionaries point at the same container objects, so a delegate registered through one
	/// is seen through the other.
	/// </summary>
	Dictionary<string, CardDefinitionContainer> cardTypeToCardDefinitionMaps = new Dictionary<string, CardDefinitionContainer>();
	Dictionary<System.Type, CardDefinitionContainer> cardDefinitionTypeToCardDefinitionMaps = new Dictionary<System.Type, CardDefinitionContainer>();

	/// <summary>
	/// Containers in registration order; CardDefinition(string) searches in this order and returns
	/// the first hit.
	/// </summary>
	List<CardDefinitionContainer> cardDefinitionContainers = new List<CardDefinitionContainer>();

	Dictionary<string, System.Type> cardTypeMap = new Dictionary<string, System.Type>();

	//==============================================================================
	void Awake()
	{	
		// Recreated before registering because Dictionary.Add throws on a repeated name.
		this.cardTypeMap = new Dictionary<string, System.Type>();

		RegisterType<HeroCardDefinition>("hero");
		RegisterType<SquadCardDefinition>("squad");
		RegisterType<CommodityCardDefinition>("commodity");
		RegisterType<BuildingCardDefinition>("building");
		RegisterType<PlacementCardDefinition>("placement");
		RegisterType<IslandCardDefinition>("island");
		RegisterType<CollectionCardDefinition>("collection");
		RegisterType<MiscCardDefinition>("misc");
		RegisterType<AttributeCardDefinition>("attribute");
		RegisterType<BarrackCardDefinition>("barrack");

		InitialiseFakeCard();
	}
	//==============================================================================
	public int EnumerateData()
	{
		return 1;
	}
	
	//==============================================================================
	public void LoadData()
	{
		// Replacing the tables before the request means type-keyed lookups throw
		// KeyNotFoundException, and friendly-ID searches return null, until the callback below has
		// registered the data.
		this.cardTypeToCardDefinitionMaps = new Dictionary<string, CardDefinitionContainer>();
		this.cardDefinitionTypeToCardDefinitionMaps = new Dictionary<System.Type, CardDefinitionContainer>();
		this.cardDefinitionContainers = new List<CardDefinitionContainer>();
		
		LoadData2();
	}

	public static void InitialiseFakeCard()
	{
		// Sentinel values: the fixed ID "fakecard", an empty friendly ID, single-element arrays of
		// -1 for X and Y and 0 for A, and no ammo list.
		CardDefinitionManager.fakeCard.IID = (MetaID)"fakecard";
		CardDefinitionManager.fakeCard.FID = string.Empty;
		CardDefinitionManager.fakeCard.X = new int[]{-1};
		CardDefinitionManager.fakeCard.Y = new int[]{-1};
		CardDefinitionManager.fakeCard.A = new int[1]{0};
		CardDefinitionManager.fakeCard.AssignedAmmos = null;
	}
	
	void LoadData2()
	{
		// Registration and DataLoaded happen when ServerDataManager invokes this callback, not
		// necessarily before LoadData returns.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("AllTheCards2.JSON", (string data) =>
		               {
				DebugTimeSpan ts = new DebugTimeSpan("[SDATA] AllTheCards");
				AllTheCards allTheCards = ZALVATIAJson.ToObject<AllTheCards>(data, ZALVATIAJson.JsonLib.UnityJson);

                MonoSingletonAuto<AssetManager>.Instance.BeginMemorySample("CardDefinitions");

				// Each category is upcast to the base type; the generic argument picks the
				// container, while the card-type string comes from the first element of each
				// array, so every array must be non-empty.
				this.RegisterCardDefinitions<HeroCardDefinition>(allTheCards.heroCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<SquadCardDefinition>(allTheCards.squadCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<CommodityCardDefinition>(allTheCards.commodityCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<BuildingCardDefinition>(allTheCards.buildingCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<PlacementCardDefinition>(allTheCards.placementCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<IslandCardDefinition>(allTheCards.islandCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<CollectionCardDefinition>(allTheCards.collectionCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<MiscCardDefinition>(allTheCards.miscCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<AttributeCardDefinition>(allTheCards.attributeCardDefinitions.Cast<CardDefinition>());
				this.RegisterCardDefinitions<BarrackCardDefinition>(allTheCards.barrackCardDefinitions.Cast<CardDefinition>());

                // Memory sampling brackets only the registration calls, not the JSON parse.
                MonoSingletonAuto<AssetManager>.Instance.EndMemorySample("CardDefinitions");

				ts.Log();
				
				// Must follow all registrations, since DataLoaded indexes the containers by
				// card-type string.
				DataLoaded();
			}); 
		
	}
	
	void DataLoaded()
	{
		// Requires the first squad and commodity definitions to carry the card types "squad" and
		// "commodity", or the indexer throws KeyNotFoundException; other types get no instance
		// delegate and so instance as blank cards carrying only an ID.
		cardTypeToCardDefinitionMaps["squad"].RegisterCardInstanceDelegate(SquadCardDefinition.CardInstanceDelegate);
        cardTypeToCardDefinitionMaps["commodity"].RegisterCardInstanceDelegate(CommodityCardDefinition.CardInstanceDelegate);
	}
	
	//==============================================================================
	void RegisterType<T>(string typeName) where T:CardDefinition
	{
		// Add throws ArgumentException if the same name is registered twice.
		cardTypeMap.Add(typeName, typeof(T));
	}
	//==============================================================================
	public Dictionary<string,int> MergeCommoditiesMap(List<string> commodities)
	{
		// Sums amounts per name from "name:amount" entries; an amount that does not parse as an
		// int is skipped, and an entry with no colon throws at split[1]. Example: ["gold:5",
		// "gold:3", "gems:x"] gives {gold: 8}.
		Dictionary<string,int> map = new Dictionary<string, int>(commodities.Count);
		
		foreach(string comm in commodities)
		{
			// Only the first two segments are read, so "gold:5:9" counts as gold 5.
			string[] split =comm.Split(':');
			string thecomm = split[0];
			int theval = 0;
			if(int.TryParse(split[1], out theval))
			{
				if(!map.ContainsKey(thecomm))
					map[thecomm] = 0;
				map[thecomm]+= theval;
			}
		}
		
		return map;
	}
	//==============================================================================
	public List<string> MergeCommoditiesList(List<string> commodities)
	{
		// Rebuilds "name:total" strings from the merged map, so repeats collapse; e.g. ["gold:5",
		// "gold:3"] becomes ["gold:8"]. Order follows dictionary enumeration.
		List<string> retList = new List<string>();
		Dictionary<string,int> map = MergeCommoditiesMap(commodities);
		foreach(System.Collections.Generic.KeyValuePair<string, int> pair in map)
		{
			retList.Add(pair.Key + ":" + pair.Value);
		}
		return retList;
	}
	//==============================================================================
	public Dictionary<string,int> MissingCommoditiesToHardMap(List<string> costs)
	{
		// Same shortfall test as MissingCommoditiesList, but each missing amount is converted by
		// MetaConstsManager.CommodityToHard before being stored.
		Dictionary<string,int> mergedCosts = MergeCommoditiesMap(costs);
		List<string> missingCosts = new List<string>();
		foreach(System.Collections.Generic.KeyValuePair<string, int> pair in mergedCosts)
		{
			// Shortfall is required minus held; e.g. a cost of gold:10 with 4 held gives 6, while
			// holding 10 or more gives nothing.
			int missing = pair.Value - MonoSingletonAuto<ProfileManager>.Instance.Commodity(pair.Key);
			if(missing > 0)
			{
				missingCosts.Add(pair.Key + ":" + MetaConstsManager.CommodityToHard(pair.Key, missing));
			}
		}
		// Turns the "name:value" strings back into a dictionary; an entry whose converted value
		// does not parse as an int is dropped here.
		return MergeCommoditiesMap(missingCosts);
	}
	
	public int MissingCommoditiesToHard(List<string> costs)
	{
		// Adds up every converted shortfall, so an empty or fully covered cost list gives 0.
		Dictionary<string,int> map = MissingCommoditiesToHardMap(costs);
		
		int retVal = 0;
		
		foreach(System.Collections.Generic.KeyValuePair<string,int> pair in map)
		{
			retVal += pair.Value;
		}
		
		return retVal;
	}
	
	public Dictionary<string, int> MissingCommoditiesMap(List<string> costs)
	{
		// Dictionary form of MissingCommoditiesList; names are already unique, so the merge only
		// parses the strings back.
		List<string> l = MissingCommoditiesList(costs);

		return MergeCommoditiesMap(l);
	}

	//==============================================================================
	public List<string> MissingCommoditiesList(List<string> costs)
	{
		// Costs are merged first, so a repeated name is checked against holdings once, as a total.
		Dictionary<string,int> mergedCosts = MergeCommoditiesMap(costs);
		List<string> missingCosts = new List<string>();
		foreach(System.Collections.Generic.KeyValuePair<string, int> pair in mergedCosts)
		{
			int missing = pair.Value - MonoSingletonAuto<ProfileManager>.Instance.Commodity(pair.Key);
			if(missing > 0)
			{
				// Only positive shortfalls are listed; covered or surplus commodities are left
				// out.
				missingCosts.Add(pair.Key + ":" + missing);
			}
		}
		return missingCosts;
	}
	//==============================================================================
	public void RegisterCardDefinitions<T>(IEnumerable<CardDefinition> defs) where T : CardDefinition
	{
		// The first element is read only to learn the card-type string, so defs must hold at least
		// one item; the whole batch is filed under that string whatever its other entries carry.
		IEnumerator<CardDefinition> ie1 = defs.GetEnumerator();
		ie1.MoveNext();
		CardDefinition firstDef = ie1.Current;
		System.Type type = typeof(T);
		string cardType = firstDef.cardType;

		CardDefinitionContainer defContainer = null;
		// A container already registered for this class is reused and extended; otherwise a new
		// one is made.
		this.cardDefinitionTypeToCardDefinitionMaps.TryGetValue(type, out defContainer); // try and find existing one
		
		if(defContainer == null)
		{
			defContainer = new CardDefinitionContainer(cardType);
		}
		
		defContainer.AddDefinitions(defs);
		
		// Both keys are reassigned each time, so a later batch whose first card type differs adds
		// a second card-type key for the same container.
		this.cardDefinitionTypeToCardDefinitionMaps[type] = defContainer;
		this.cardTypeToCardDefinitionMaps[cardType] = defContainer;

		// AddUnique is used because a reused container may already be in the search list.
		cardDefinitionContainers.AddUnique(defContainer);
	}
	public IEnumerable<CardDefinition> CardDefinitions(System.Type type)
	{
		// Throws KeyNotFoundException for a class that has not been registered.
		return this.cardDefinitionTypeToCardDefinitionMaps[type].RawDefinitions();
	}

	public IEnumerable<T> CardDefinitions<T>() where T : CardDefinition
	{
		// Cast is lazy and throws during enumeration if an item is not a T.
		return this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)].RawDefinitions().Cast<T>();
	}

	
	public void RegisterCardTitleTextMap<T>(System.Func<MetaCard, string> titleFunc) where T : CardDefinition
	{
		this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)].RegisterCardTitleTextMap(titleFunc);
	}
	
	public void RegisterCardBodyTextMap<T>(System.Func<MetaCard, string> titleFunc) where T : CardDefinition
	{
		this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)].RegisterCardBodyTextMap(titleFunc);
	}
	
	void RegisterCardInstanceDelegate<T>(System.Func<CardDefinition, MetaCard, System.Object, MetaCard> del) where T : CardDefinition
	{
		this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)].RegisterCardInstanceDelegate(del);
	}


	public MetaCard InstanceCardFromFriendlyID(string id)
	{
		// Only the part before the first colon is the friendly ID, while the whole string goes to
		// the instance delegate as initialiser; e.g. "gold:50" looks up "gold" and passes
		// "gold:50". An unknown ID gives null.
		string[] comm = id.Split(new char[]{':'});
		
		CardDefinition def = CardDefinition(comm[0]);
		MetaCard card = InstanceCardFromDefinition(def, id);

		return card;
	}
	
	
	public MetaCard DummyCardFromFriendlyID(string id)
	{
		string[] comm = id.Split(new char[]{':'});
		
		CardDefinition def = CardDefinition(comm[0]);

		if(def == null)
		{
			// don't assert: used to check valid fids
			return null;
		}

		// The container is chosen by the definition's runtime class, which must be one registered
		// through RegisterCardDefinitions.
		System.Type defType = def.GetType();

		MetaCard card = cardDefinitionTypeToCardDefinitionMaps[defType].DummyCard();

		// The delegate receives the full id, including any ":amount" suffix.
		card = cardDefinitionTypeToCardDefinitionMaps[defType].CardInstanceDelegate(def, card, id);

		return card;
	}

	public string CardTypeFromDefinitionType(System.Type tDef)
	{
		// Type.ToString gives the namespace-qualified name and every "Definition" is removed; e.g.
		// HeroCardDefinition yields "HeroCard".
		string str = tDef.ToString();
		string modifiedStr = str.Replace("Definition", string.Empty);
		return modifiedStr;
	}
	
	public CardDefinition CardDefinition(string friendlyID)
	{
        // Linear scan in registration order; the first container holding the ID wins. The ID is
        // not split, so the caller must trim "gold:50" to "gold".
        int count = cardDefinitionContainers.Count;
		for(int i=0;i<count;i++)
		{
			CardDefinitionContainer container = cardDefinitionContainers[i];
            CardDefinition def = container.CardDefinition<CardDefinition>(friendlyID);
			if(def != null)
				return def;
		}

		return null;
	}

	public T CardDefinition<T>(string friendlyID) where T : CardDefinition
	{
		// Searches only T's container and throws KeyNotFoundException if T has not been
		// registered.
		return this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)].CardDefinition<T>(friendlyID);
	}

	public string CardTypeFromFriendlyID(string fid)
	{
		// Empty string when no definition matches.
		CardDefinition def = CardDefinition(fid);
		if(def != null)
		{
			return def.cardType;
		}
		
		return(string.Empty);
	}
	
	public string InternalIDToFriendlyID(MetaID id)
	{
		// Resolves through ProfileManager's cards, so an ID it does not know gives an empty
		// string.
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(id);
		if(card == null)
		{
			return(string.Empty);
		}
		return card.FID;
	}

	public MetaCard InstanceCardFromDefinition(CardDefinition def, System.Object initialiser)
	{
		if(def == null)
		{
			return null;
		}

		MetaCard card = new MetaCard();
		// The ID comes from MetaID.DebugFreeID, as with dummy cards; the delegate may then replace
		// the card object entirely.
		card.IID = DEBUG_GetFreeInternalID();
		// Indexed by the definition's runtime class; a class without a container throws
		// KeyNotFoundException.
		card = cardDefinitionTypeToCardDefinitionMaps[def.GetType()].CardInstanceDelegate(def, card, initialiser);
		return card;
	}

	//==============================================================================
	public string CardDefinitionRarity(string friendlyID)
	{
		return string.Empty;
	}
	//==============================================================================
	public string CardDefinitionRarityFromInternalID(MetaID internalID)
	{
		// A card unknown to ProfileManager yields the name of CardRarity.Unknown.
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		if(card == null)
		{
			return(CardRarity.Unknown.ToString());
		}
		
		return(CardDefinitionRarity(card.FID));
	}

	public string CardTitleText(MetaID internalID)
	{
		// FindCard's result, possibly null, goes straight to the MetaCard overload.
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		return CardTitleText(card);
	}
	
	public string CardTitleText(MetaCard card)
	{
		return "??error??";
	}

	public string CardTitleText(string friendlyID)
	{
		// An unknown friendly ID yields "??error??" without reaching the MetaCard overload.
		MetaCard card = DummyCardFromFriendlyID(friendlyID);
		if(card == null)
			return "??error??";

		return CardTitleText(card);
	}

	public string CardTitleAndValueText(string friendlyID)
	{
		MetaCard card = DummyCardFromFriendlyID(friendlyID);
		if(card == null)
			return "??error??";
		
		// The amount prefix is printed through int.Parse, so "gold:050" shows "50 " before the
		// title, and a non-numeric amount throws FormatException.
		string[] comm = friendlyID.Split(new char[]{':'});
		if(comm.Length <= 1)
		{
			return CardTitleText(card);
		}
		return int.Parse(comm[1]) + " " + CardTitleText(card);
	}
	
	public string CardBodyText(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		return CardBodyText(card);
	}
	
	public string CardBodyText(string friendlyID)
	{
		MetaCard card = DummyCardFromFriendlyID(friendlyID);
		if(card == null)
			return "??error??";

		return CardBodyText(card);
	}
	
	public string CardBodyText(MetaCard card)
	{
		return "??error??";
	}

	//default behaviour
	private string GenericCardTitleText(MetaCard card)
	{
		// Looks up localised text under "CTITLE_" plus the friendly ID; this is every container's
		// default title delegate.
		return TextManager.Msg("CTITLE_" + card.FID);
	}

	private string GenericCardBodyText(MetaCard card)
	{
		// Same pattern with "CBODY_", used as the default body delegate.
		return TextManager.Msg("CBODY_" + card.FID);
	}

	public Color CardColor(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		return CardColor(card);
	}
	
	public Color CardColor(string friendlyID)
	{
		MetaCard card = DummyCardFromFriendlyID(friendlyID);
		// An unknown friendly ID gets the same opaque orange (1, 0.5, 0) as the MetaCard overload.
		if(card == null)
			return new Color(1f, 0.5f, 0f, 1f);
		
		return CardColor(card);
	}
	
	public Color CardColor(MetaCard card)
	{
		return new Color(1f, 0.5f, 0f, 1f);
	}

	//==============================================================================
	MetaID DEBUG_GetFreeInternalID()
	{
		MetaID retID = MetaID.DebugFreeID();
		return retID;
	}

	//==============================================================================
	public Dictionary<string, string> StringPairsToMap(IEnumerable<string> pairs)
	{
		// Entries that split into exactly two parts are kept and others ignored, and a repeated
		// key keeps its last value; e.g. ["a:1", "a:2", "b"] gives {a: "2"}.
		Dictionary<string, string> map = new Dictionary<string, string>();
		foreach(string s in pairs)
		{
			string[] comm = s.Split(new char[]{':'});
			if(comm.Length == 2)
			{
				map[comm[0]] = comm[1];
			}
		}
		return map;
	}
}
