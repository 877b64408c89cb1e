/*
 * Holds the per-player state of one card in short public fields that LitJson maps from JSON, and
 * derives everything else by looking up the card's definition by fID through
 * CardDefinitionManager. Properties wrap the raw fields. Type() caches the definition's card type,
 * and ToString, DecodePaths, IsCollectionCard and IsCommodityCard branch on it. Production,
 * construction and upgrade checks combine the definition's rates and costs with the stored times T
 * and CT, measured against server time, and with the profile held by ProfileManager. Misc cards
 * pack pier paths into X and Y, which are decoded on demand and cached; CardDefinition supplies
 * the fields every definition shares.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public partial class MetaCard {
	/// <summary>
	/// Stays null until Type() first runs; after that, Type() returns this value without another
	/// definition lookup.
	/// </summary>
	private string			cardType;
	
	public string			J;

	private string			fID;						// card id in card definition
	public MetaID			IID;						// a unique int we assign on the server side it could potentially be re-used

	public int				V;							// value (points, silver, energy, xp, squads) unit type is in def
	public int				VU;							// value used by building or stacked commodity
	public int				VP;
	public int				VE;
	
	public ServerTime		E;							
	public int				EV;

	public float			HP;							// base value for hit points
	public float			AP;							// base value for attack power
	
	public ServerTime		T;							// time of last level up
	public int				P;							// prestige level
	/// <summary>
	/// Buff reads these as indices into the base squad definition's validBuffs, and ToString shows
	/// U[0] of a barrack as its gold square count.
	/// </summary>
	public int[]			U;							// upgrades
	public int				S;							// spin for card buff
	
	public int[]			X;							// X grid location
	public int[]			Y;							// Y grid location
	public int[]			A;							// enemy grid location
	public ServerTime		CT;							// time value was last collected
	public float			VS;							// value stored off when time was last collected
	
	public string[]			C;							// cards collected cardslot
	public int[]			CR;							// collected ranks
	public string[]			R;							// rewards card slot
	
	public string[]			AF;							// card assigned FID
	public MetaID[]			AI;							// card assigned IID
	public int[]			AA;							// ammunition
	/// <summary>
	/// On buildings, ToString treats TS[0] as a boost that lasts while it lies in the future.
	/// </summary>
	public ServerTime[]		TS;

	#region Base

	/// <summary>
	/// Pier paths decoded from X and Y on first use by PierPath or PierPaths. It stays null for
	/// non-misc cards, so those cards run the decode check again on every call.
	/// </summary>
	Dictionary<int, List<int>>	decodedPaths;

	public MetaCard()
	{

	}

	/// <summary>
	/// Deep copy: arrays are cloned and each ServerTime is rebuilt from its Time(), so edits to the
	/// copy leave pc untouched. AI is cloned as an array only, so both arrays hold the same MetaID
	/// objects. cardType, decodedPaths and J are not copied; the type is looked up again when first
	/// needed.
	/// </summary>
	public MetaCard(MetaCard pc)
	{
		// Builds a new MetaID from the string form of pc.IID instead of sharing the same object.
		IID = new MetaID((string)pc.IID);
		fID = pc.fID;
		V = pc.V;
		VU = pc.VU;
		VP = pc.VP;
		VE = pc.VE;
		EV = pc.EV;
		HP = pc.HP;
		AP = pc.AP;
		if( pc.T != null )
		{
			T = new ServerTime( pc.T.Time() );
		}
		if( pc.E != null )
		{
			E = new ServerTime( pc.E.Time() );
		}
		P = pc.P;
		if ( pc.U != null )
		{
			U = (int[]) pc.U.Clone();
		}
		S = pc.S;
		if ( pc.X != null ) {
			X = (int[]) pc.X.Clone ();
		}
		if ( pc.Y != null ) {
			Y = (int[]) pc.Y.Clone ();
		}
		if ( pc.A != null ) {
			A = (int[]) pc.A.Clone ();
		}
		if( pc.CT != null )
		{
			CT = new ServerTime( pc.CT.Time() );
		}
		VS = pc.VS;
		if ( pc.C != null ) {
			C = (string[]) pc.C.Clone ();
		}
		if ( pc.R != null ) {
			R = (string[]) pc.R.Clone ();
		}
		if ( pc.CR != null ) {
			CR = (int[]) pc.CR.Clone ();
		}
		if ( pc.AF != null ) {
			AF = (string[]) pc.AF.Clone ();
		}
		if ( pc.AI != null ) {
			AI = (MetaID[]) pc.AI.Clone ();
		}
		if ( pc.AA != null ) {
			AA = (int[]) pc.AA.Clone ();
		}
		if( pc.TS != null )
		{
			TS = new ServerTime[pc.TS.Length];
			for( int i = 0; i < pc.TS.Length; ++i )
			{
				TS[i] = new ServerTime( pc.TS[i].Time() );
			}
		}
	}

	/// <summary>
	/// Only fID and V are taken from the parsed JSON; the instance id comes from
	/// MetaID.DebugFreeID() instead.
	/// </summary>
	public MetaCard(string s)
	{
		MetaCard pc = JsonMapper.ToObject<MetaCard> (s);
		fID = pc.fID;
		V = pc.V;
		IID = MetaID.DebugFreeID();
	}

	public string FID
	{
		get
		{
			return fID;
		}
		set
		{
			fID = value;
		}
	}

	#endregion

	#region Queries

	/// <summary>
	/// These properties expose the short serialized fields; their setters are internal, so only
	/// this assembly can change them.
	/// </summary>
	public int Value {
		get {
			return V;
		}
		internal set {
			V = value;
		}
	}

	public int ValueUsed 
	{
		get {
			return VU;
		}
		internal set {
			VU = value;
		}
	}

	public int ValuePvP 
	{
		get {
			return VP;
		}
		internal set {
			VP = value;
		}
	}

	public int ValuePvE 
	{
		get {
			return VE;
		}
		internal set {
			VE = value;
		}
	}

	public ServerTime EventTS 
	{
		get {
			return E;
		}
		internal set {
			E = value;
		}
	}

	public int ValueEvent 
	{
		get {
			return EV;
		}
		internal set {
			EV = value;
		}
	}

	public float BaseHP 
	{
		get {
			return 999999;
		}
		internal set {
			HP = value;
		}
	}

	public float BaseAP {
		get {
			return 999999;
		}
		internal set {
			AP = value;
		}
	}

	public ServerTime LevelUpTime {
		get {
			return T;
		}
		internal set {
			T = value;
		}
	}

	public int PrestigeLevel {
		get {
			return P;
		}
		internal set {
			P = value;
		}
	}
	
	public int[] Buffs {
		get {
			return U;
		}
		internal set {
			U = value;
		}
	}

	public int SpinBuffIndex {
		get {
			return S;
		}
		internal set {
			S = value;
		}
	}

	/// <summary>
	/// True whenever X is non-null, even if it is empty; GridX, GridY and GridA then return 0 for
	/// empty arrays.
	/// </summary>
	public bool ValidPosition()
	{
		return ( X != null );
	}
	
	/// <summary>
	/// Returns X[0], or 0 when X is empty. X itself must be non-null, and the setter needs at least
	/// one element.
	/// </summary>
	public int GridX {
		get {
			if( X.Length > 0 )
			{
				return X[0];
			}
			return 0;
		}
		internal set {
			X[0] = value;
		}
	}
		
	/// <summary>
	/// Same rules as GridX, applied to Y.
	/// </summary>
	public int GridY {
		get {
			if( Y.Length > 0 )
			{
				return Y[0];
			}
			return 0;
		}
		internal set {
			Y[0] = value;
		}
	}
		
	/// <summary>
	/// Same rules as GridX, applied to A.
	/// </summary>
	public int GridA {
		get {
			if( A.Length > 0 )
			{
				return A[0];
			}
			return 0;
		}
		internal set {
			A[0] = value;
		}
	}
	
	public ServerTime LastCollectTime {
		get {
			return CT;
		}
		internal set {
			CT = value;
		}
	}
				
	public float ValueStore {
		get {
			return VS;
		}
		internal set {
			VS = value;
		}
	}

	public string[] Collection {
		get {
			return C;
		}
		internal set {
			C = value;
		}
	}
		
	public int[] CollectedRanks {
		get {
			return CR;
		}
		internal set {
			CR = value;
		}
	}
		
	public string[] Rewards {
		get {
			return R;
		}
		internal set {
			R = value;
		}
	}
		
	public string[] AssignedFIDs {
		get {
			return AF;
		}
		internal set {
			AF = value;
		}
	}
		
	public MetaID[] AssignedIIDs {
		get {
			return AI;
		}
		internal set {
			AI = value;
		}
	}
		
	public int[] AssignedAmmos {
		get {
			return AA;
		}
		internal set {
			AA = value;
		}
	}
		
	public ServerTime[] TimeStamps {
		get {
			return TS;
		}
		internal set {
			TS = value;
		}
	}
	
	public bool ValidTimeTillUpgrade()
	{
		return ( ( LevelUpTime != null ) && LevelUpTime.IsValid() );
	}
	
	public bool ValidLastCollectionTime()
	{
		return ( ( LastCollectTime != null ) && LastCollectTime.IsValid() );
	}

	/// <summary>
	/// Span from server now to the level-up time T, clamped so a time already passed gives
	/// TimeSpan.Zero rather than a negative span. The result is also zero when T is missing or
	/// invalid.
	/// </summary>
	public TimeSpan TimeTillUpgrade()
	{
		if( ValidTimeTillUpgrade() )
		{
			TimeSpan time = LevelUpTime.SpanToServer();
			if( time < TimeSpan.Zero )
			{
				return TimeSpan.Zero;
			}
			return time;
		}
		return TimeSpan.Zero;
	}
	
	#endregion

	/// <summary>
	/// Looks the type up once and caches it. An fID with no definition yields "Unknown", and that
	/// value is cached as well.
	/// </summary>
	public string Type() {
		if(cardType == null) {
			CardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(fID);
			if(cardDef != null) {
				cardType = cardDef.cardType;
			} else {
				cardType = "Unknown";
			}
		}

		return cardType;
	}

	/// <summary>
	/// Builds a multi-line debug text: FID and instance id first, then fields chosen by Type().
	/// Types not listed below print only their type name.
	/// </summary>
	public override string ToString() {
		string debugString = string.Empty;

		debugString += FID + "\n";
		debugString += "IntID = " + (string)IID + "\n";
		switch(Type()) {
		default:
			{
				debugString +=  "Type " + Type() + "\n";
			}
			break;
		case "commodity":
			{
				debugString +=  "Value = " + Value + "\n";
				if(HasProduction()) {
					debugString +=  "ValueExtra = " + ProductionValue() + "\n";
				}
			}
			break;
			case "booster":
			{
				debugString +=  "Value = " + Value + "\n";
			}
			break;
		case "squad":
			{
				debugString +=  "HP = " + BaseHP + "\n";
				debugString +=  "Attack = " + BaseAP + "\n";
				debugString +=  "Weapon = " + Weapon + "\n";
				debugString +=  "Skill = " + Skill + "\n";
				
				debugString +=  "Prestiged = " + PrestigeLevel + "\n";
				debugString +=  "Time till upgrade = " + TimeTillUpgrade() + "\n";
				
				// BuffCount is 0 when U is null, so Buff(i) is only reached with an index inside
				// U.
				for(int i = 0; i < BuffCount(); ++i) {
					string buff = Buff(i);
					debugString +=  "Buff = " + buff + "\n";
				}
				
				debugString +=  "Buff spins = " + SpinBuffIndex + "\n";
			}
			break;
		case "placement":
			{
				if( ValidPosition() )
				{
					debugString += string.Format("X:{0} Y:{1} A:{2}\n", GridX, GridY, GridA );
				}
			}
			break;
		case "building":
			{
				if(HasProduction()) {
					debugString +=  "To collect = " + ProductionValue() + "\n";
				}
				if( ValidTimeTillUpgrade() )
				{
					debugString +=  "Time till upgrade = " + TimeTillUpgrade() + "\n";
				}

				if( Rewards != null )
				{
					debugString += "Rewards\n";
					foreach( var reward in Rewards )
					{
						debugString +=  "R:" + reward + "\n";
					}
				}

				// Only the first timestamp is shown, and only while it lies ahead of server time.
				if( ( TimeStamps != null ) && ( TimeStamps.Length > 0 ) && TimeStamps[0].IsInTheFuture() )
				{
					debugString +=  string.Format( "Boosted for {0:n2} minutes\n", TimeStamps[0].SpanToServer().TotalMinutes );
				}

				if( AssignedFIDs != null )
				{
					debugString += "Assigned FID\n";
					for( int i = 0; i < AssignedFIDs.Length; ++i )
					{
						// Ammo is paired with FIDs by index; an FID without a matching ammo entry
						// prints ????.
						if( ( AssignedAmmos != null ) && ( i < AssignedAmmos.Length ) )
						{
							debugString +=  AssignedFIDs[i] + " : " + AssignedAmmos[i] + "\n";
						}
						else
						{
							debugString +=  AssignedFIDs[i] + " : " + "????" + "\n";
						}
					}
				}
                else if( AssignedAmmos != null )
                {
					// With no FIDs but ammo present, each ammo line is labelled null.
					debugString += "Assigned FID\n";
					for( int i = 0; i < AssignedAmmos.Length; ++i )
					{
						debugString +=  "null" + " : " + AssignedAmmos[i] + "\n";
					}
                }
            }
            break;
		case "item":
			{
				if( ValidTimeTillUpgrade() )
				{
					debugString +=  "Time till upgrade = " + TimeTillUpgrade() + "\n";
				}
				if( ValidPosition() )
				{
					// Prints each X[i], Y[i] pair; Y must be at least as long as X.
					for( int i = 0; i < X.Length; ++i )
					{
						debugString += string.Format("X:{0} Y:{1}\n", X[i], Y[i] );
					}
				}
			}
			break;

		case "barrack":
			{
				if( AssignedIIDs != null )
				{
					debugString += "Assigned\n";
					foreach( var ii in AssignedIIDs )
					{
						// Assigned instance ids are resolved through the profile, and ids the
						// profile cannot find print a placeholder line.
						MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard( ii );
						if( card != null )
						{
							debugString += card.FID + "\n";
						}
						else
						{
							debugString += "Missing assigned card\n";
						}
					}
				}

				if( ( TimeStamps != null ) && ( TimeStamps.Length > 0 ) )
				{
					debugString += TimeStamps[0] + "\n";
				}
				// The gold square count is Buffs[0], or 0 when there are no buffs.
				if( ( Buffs != null ) && ( Buffs.Length > 0 ) )
				{
					debugString +=  "Gold squares " + Buffs[0] + "\n";
				}
				else
				{
					debugString +=  "Gold squares 0\n";
				}
            }
            break;

		case "collection":
		{
			if( Collection != null )
			{
				debugString += "Collection\n";
				foreach( var cardID in Collection )
				{
					debugString +=  cardID + "\n";
				}
			}
			if( CollectedRanks != null )
			{
				debugString += "Collected Ranks\n";
				foreach( var cr in CollectedRanks )
				{
					debugString +=  cr + "\n";
				}
			}
			if( Rewards != null )
			{
				debugString += "Rewards\n";
				foreach( var reward in Rewards )
				{
					debugString +=  "R:" + reward + "\n";
				}
			}
		}
		break;
		}
		
		return debugString;
	}
	
	/// <summary>
	/// Maps the stored index U[i] to a name in validBuffs of the base squad definition
	/// (def.baseID), not of the card's own definition. Example: U = {2} with three valid buffs
	/// returns validBuffs[2], while U = {5} returns null. A missing definition also returns null,
	/// and i must be a valid index into U.
	/// </summary>
	public string Buff(int i) {
		SquadCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(fID);
		if( def != null )
		{
			SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(def.baseID);
			if( ( baseDef != null ) && 
				( U[i] >= 0 )
				&& ( U[i] < baseDef.validBuffs.Length ) )
			{
				return baseDef.validBuffs[U[i]];
			}
		}
		return null;
	}
	
	public int BuffCount() {
		if( U == null ) return 0;
		return U.Length;
	}
	
	/// <summary>
	/// Returns the first initial weapon of the base squad definition, or null when there is no
	/// squad or base definition or the list is empty.
	/// </summary>
	public string Weapon {
		get {
			SquadCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(fID);
			if( def != null )
			{
				SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(def.baseID);
				if( ( baseDef != null ) && 
					( baseDef.initialWeapon != null ) && ( baseDef.initialWeapon.Length > 0 ) )
				{
					return baseDef.initialWeapon[0];
				}
			}
			return null;
		}
	}
	
	/// <summary>
	/// Same lookup as Weapon, using initialSkill.
	/// </summary>
	public string Skill {
		get {
			SquadCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(fID);
			if( def != null )
			{
				SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(def.baseID);
				if( ( baseDef != null ) && 
					( baseDef.initialSkill != null ) && ( baseDef.initialSkill.Length > 0 ) )
				{
					return baseDef.initialSkill[0];
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Only building and commodity definitions can produce. An empty produceFID, or any other card
	/// type, leaves the outputs at false, 0 and 0. FID must resolve to a definition, because
	/// cardType is read from it directly.
	/// </summary>
	public void GetProductionValues(
		out bool hasProduction,
		out float produceRate,
		out int produceCap
	) {
		hasProduction = false;
		produceRate = 0f;
		produceCap = 0;
		CardDefinition cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(FID);
		switch(cardDefinition.cardType) {
		case "building":
			{
				BuildingCardDefinition buildingCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(FID);
				// Returning here keeps the false, 0 and 0 set above.
				if(buildingCardDefinition.produceFID == string.Empty)
					return;
				hasProduction = true;
				produceRate = buildingCardDefinition.produceRate;
				produceCap = buildingCardDefinition.produceCap;
			}
			break;
		case "commodity":
			{
				CommodityCardDefinition commodityCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CommodityCardDefinition>(FID);
				if(commodityCardDefinition.produceFID == string.Empty)
					return;
				hasProduction = true;
				produceRate = commodityCardDefinition.produceRate;
				produceCap = commodityCardDefinition.produceCap;
			}
			break;
		}
	}

	/// <summary>
	/// Amount ready to collect: ValueStore plus the days since the last collection times the daily
	/// rate, clamped to 0..produceCap. Example: rate 48, 6 hours elapsed and ValueStore 10 give
	/// 0.25*48+10 = 22 against cap 50; after 2 days the total is 106, clamped to 50.
	/// </summary>
	public float ProductionValue() {
		bool hasProduction;
		float produceRate;
		int produceCap;
		GetProductionValues(out hasProduction, out produceRate, out produceCap);
		if(!hasProduction)
			return 0f;
		if( !ValidLastCollectionTime() )
			return 0;

		TimeSpan time = LastCollectTime.SpanFromServer();
		// A negative span, meaning the collection time lies ahead of server time, returns the
		// stored value without clamping.
		if(time.TotalDays < 0)
		{
			return ValueStore; 
		}
		float value = (float)time.TotalDays * (float)produceRate;
		value += ValueStore;
		float max = produceCap;
		return Mathf.Max( Mathf.Min( value, max ), 0 );
	}
	
	/// <summary>
	/// Discards the rate and cap and keeps only the flag from GetProductionValues.
	/// </summary>
	public bool HasProduction() {
		bool hasProduction;
		float produceRate;
		int produceCap;
		GetProductionValues(out hasProduction, out produceRate, out produceCap);
		return hasProduction;
	}

	public bool IsCollectionCard() {
		return Type() == "collection";
	}

	public bool IsCommodityCard() {
		return Type() == "commodity";
	}
	
	// what is stopping us from upgrading right now?
	public ResourceErrorType CanUpgrade(bool immediate)
	{
		// Checks run in a fixed order and the first failure is returned. For example, a card that
		// is both under construction and at its last level reports UnderConstruction.
		if( UnderConstruction() )
		{
			return ResourceErrorType.UnderConstruction;
		}
		
		// see if we are at the top of the list, no card definition left to move to
		BuildingCardDefinition nextCardDef = BuildingCardDefinition.NextLevelDefinition(this);
		if( nextCardDef == null )
		{
			return ResourceErrorType.AtMaximumLevel;
		}
		
		MetaID constructionCardID;
		// Bootcamps and war factories cannot upgrade while one of their research attribute cards
		// is still levelling up.
		if( GetContentUnderResearch(out constructionCardID) )
		{
			return ResourceErrorType.SubContentUnderConstruction;
		}
		
		// make sure user has enough of the resource
		BuildingCardDefinition definition = BuildingCardDefinition.Definition(this);
		// A missing current definition skips the experience, hero, mission and dependency checks
		// instead of failing them.
		if(definition != null)
		{
			// does user have enough experience
			if(!definition.IsRequiredExperienceLevel())
			{
				return ResourceErrorType.InsufficientExperience;
			}
			
			// does user have required hero level
			if(!definition.IsRequiredHeroLevel())
			{
				return ResourceErrorType.InsufficientHeroLevel;
			}

			if( !definition.IsRequiredMission() )
			{
				return ResourceErrorType.InsufficientMission;
			}

			// do we have all of the buildings we need to move to the next level
			if(definition.HasMissingDependencies())
			{
				return ResourceErrorType.MissingDependency;
			}
		}
		
		// only count builders available if we were not paying for the build directly
		if( !immediate && ( MonoSingletonAuto<ProfileManager>.Instance.BuildersAvailable() < 1 ) )
		{
			return ResourceErrorType.InsufficientBuilders;
		}

		// Affordability uses the immediate cost or the regular build cost, depending on immediate.
		if( !CanAffordToUpgrade( immediate ) )
		{
			return ResourceErrorType.InsufficientFunds;
		}

		return ResourceErrorType.None;
	}

	/// <summary>
	/// Each cost entry must be covered by the profile's amount of that commodity. An empty cost
	/// list, which results when there is no building definition, counts as affordable.
	/// </summary>
	public bool CanAffordToUpgrade(bool immediate)
	{
		List<CommodityAmount> cost = GetUpgradeCost(immediate);
		for(int i = 0; i < cost.Count; ++i)
		{
			if(cost[i].Amount > MonoSingletonAuto<ProfileManager>.Instance.Commodity(cost[i].Commodity))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// An immediate upgrade costs the single entry from GetImmediateBuildCost; otherwise the list
	/// from GetBuildCost replaces the empty one and is returned as is.
	/// </summary>
	public List<CommodityAmount> GetUpgradeCost(bool immediate)
	{
		List<CommodityAmount> cost = new List<CommodityAmount>();
		BuildingCardDefinition definition = BuildingCardDefinition.Definition(this);
		if(definition == null)
			return cost;
		
		if(immediate)
		{
			cost.Add( definition.GetImmediateBuildCost());
		}
		else
		{
			cost = definition.GetBuildCost();
		}
		return cost;
	}
	
	/// <summary>
	/// True only while a valid level-up time lies in the future; because TimeTillUpgrade clamps at
	/// zero, a time that has passed reads as finished.
	/// </summary>
	public bool UnderConstruction()
	{
		if(ValidTimeTillUpgrade())
		{
			if(TimeTillUpgrade().TotalSeconds > 0)
				return true;
		}
		return false;
	}

	public bool UnderConstruction(out TimeSpan remaining)
	{
		// remaining is zero whenever the card is not under construction.
		remaining = TimeTillUpgrade();
		return UnderConstruction();
	}

	/// <summary>
	/// Also gives the share of the level-up done (0 to 1): the full time is the level-up time of
	/// the card's definition (a building's buffed build time, a placement's clearing time, an
	/// attribute's research time), 0 when it has none.
	/// </summary>
	public bool UnderConstruction(out TimeSpan remaining, out float progress)
	{
		CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(FID);
		TimeSpan full = TimeSpan.Zero;
		if (def is BuildingCardDefinition)
			full = ((BuildingCardDefinition)def).GetBuffedLevelUpTime();
		else if (def is PlacementCardDefinition)
			full = TimeSpan.FromSeconds(((PlacementCardDefinition)def).levelUpTime);
		else if (def is AttributeCardDefinition)
			full = TimeSpan.FromSeconds(((AttributeCardDefinition)def).GetResearchTime());
		bool running = UnderConstruction(out remaining);
		// Example: a 600 s full time with 150 s remaining gives 1 - 150/600 = 0.75. Progress stays
		// 0 when the definition is none of the three types or its full time is zero.
		progress = full.TotalSeconds > 0 ? Mathf.Clamp01(1.0f - (float)(remaining.TotalSeconds / full.TotalSeconds)) : 0.0f;
		return running;
	}

	/// <summary>
	/// Research runs on the researched (attribute) card itself: its level-up is under way.
	/// </summary>
	public bool ContentUnderResearch(out TimeSpan remaining, out float progress)
	{
		return UnderConstruction(out remaining, out progress);
	}
	
	/// <summary>
	/// Drops the remaining time and progress and keeps only whether this card's own level-up is
	/// running.
	/// </summary>
	public bool ContentUnderResearch()
	{
		TimeSpan remaining;
		float progress;
		return ContentUnderResearch (out remaining, out progress);
	}
	
	/// <summary>
	/// For bootcamp and war factory cards, walks that building's research list from the meta
	/// constants. It returns the instance id of the first matching attribute card whose level-up
	/// time is still ahead. Any other card, or no running research, gives null and false.
	/// </summary>
	public bool GetContentUnderResearch(out MetaID constructionCardID)
	{
		if( ( FID.StartsWith ("buildingBootCamp_") || FID.StartsWith ("buildingWarFactory_")) )
		{
			string[] researchList = null;
			if (FID.StartsWith ("buildingBootCamp_")) {
				researchList = MetaConstsManager.metaConsts.troopDonateList;
			} else if (FID.StartsWith ("buildingWarFactory_")) {
				researchList = MetaConstsManager.metaConsts.warFactroyResearchList;
			}

			if( ( researchList != null ) && 
				( researchList.Length > 0 ) )
			{
				MetaCard[] cards = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
				foreach( string fid in researchList )
				{
					AttributeCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition< AttributeCardDefinition >( fid );
					// Listed FIDs that have no attribute definition are skipped.
					if( definition != null )
					{
						string[] splitBaseFID = fid.Split('_');
						// Cards are matched on the part of fid before its first underscore, and
						// only the first matching card in the profile's list is checked.
						int index = CollectionExtensionMethods.FindIndex(cards, 0, (panelCard) => panelCard.FID.StartsWith(splitBaseFID[0]));

						if( index >= 0 )
						{
							MetaCard currentCard = cards[index];
							if( (currentCard != null ) &&
							   ( currentCard.LevelUpTime != null ) &&
							   ( currentCard.LevelUpTime.IsValid() ) &&
							   ( currentCard.LevelUpTime.IsInTheFuture() ) )
							{
								constructionCardID = currentCard.IID;
								return true;
							}
						}
					}
				}
			}
		}
		
		constructionCardID = null;
		return false;
	}
	
	/// <summary>
	/// Converts the remaining build time to a price through MetaConstsManager.TimeToHard, never
	/// below 0. A card not under construction costs 0.
	/// </summary>
	public int GetFinishCost()
	{
		TimeSpan remaining;
		if(UnderConstruction(out remaining))
		{
			return Mathf.Max(0, MetaConstsManager.TimeToHard(remaining));
		}
		return 0;
	}

	/// <summary>
	/// Example: GridX 3, GridY 7 and suffix "a" give "##X3##Y7__a". X and Y must be non-null.
	/// </summary>
	public string TargetEnemyDeckName( string suffix )
	{
		return "##X" + GridX + "##Y" + GridY + "__" + suffix;
	}
	
	/// <summary>
	/// Decodes the path table on first use and returns the path stored under pier. Returns null
	/// when the card is not misc, lacks X or Y, or has no such key.
	/// </summary>
	public List<int> PierPath( int pier )
	{
		if (decodedPaths == null) {
			decodedPaths = DecodePaths( X, Y );
		}
		if( decodedPaths == null )
		{
			return null;
		}
		
		List<int> path = null;
		if (!decodedPaths.TryGetValue (pier, out path)) {
			return null;
		}
		return path;
	}
	
	/// <summary>
	/// X and Y are parallel arrays of consecutive records: a header whose X is the key and whose Y
	/// is the node count n, followed by n entries whose X and Y are the nodes. Each path is
	/// flattened as x0,y0,x1,y1 and so on. Example: X={4,10,11}, Y={2,20,21} maps key 4 to
	/// [10,20,11,21]. A later record with the same key replaces the earlier one.
	/// </summary>
	Dictionary<int, List<int>> DecodePaths( int[] _X, int[] _Y )
	{
		Dictionary<int, List<int>> result = null;

		if( Type() == "misc" && _X != null && _Y != null )
		{
			Dictionary<int, List<int> > paths = new Dictionary <int, List<int>>();
			int i = 0;
			// Each header's count must fit inside both arrays, or indexing past their end throws.
			while (i < _X.Length) {
				int ptr = _X[i]; // reference, like a pointer to the base address
				int length = _Y[i]; // length of path
				List<int> path = new List<int> (length); // converted path
				i++; // skip this node to read from the beginning of the path. Otherwise we'll read the length field at the front of array

				for (int j = 0; j < length; j++) {
					int x = _X[i+j];
					int y = _Y[i+j];
					path.Add(x);
					path.Add(y);
				}
				
				// next
				paths[ptr] = path;
				i+=length;
			}
			result = paths;
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns the cached dictionary itself, so callers share it; the result is null for cards that
	/// are not misc.
	/// </summary>
	public Dictionary<int, List<int>> PierPaths()
	{
		if (decodedPaths == null) {
			decodedPaths = DecodePaths( X, Y );
		}
		
		return decodedPaths;
	}
	
	/// <summary>
	/// Logs the paths for keys 0, 1, 2 and so on as errors, stopping at the first missing key, so
	/// paths after a gap are never logged.
	/// </summary>
	public void DebugLogPaths()
	{ 
		int i = 0;
		while (true) {
			List<int> path = PierPath(i);
			if (path == null)
				break;
			string str = "Path : " + i + " ";
			foreach (int e in path) {
				str += e + " ";
			}
			Debug.LogError(str);
			i++;
		}
		
	}
}

/// <summary>
/// Fields common to every card definition; the type checks and casts above treat building,
/// placement and attribute definitions as subclasses of it.
/// </summary>
public class CardDefinition {
	public string	friendlyID;				// FID
	public string	levelUpID;				// can become
	
	public string[]	levelUpCost;			// cost of upgrade
	public string[]	levelUpReward;
	
	public string	cardType;						// what class/schema is this card?
	
	public CardDefinition()
	{
		
	}
	
	/// <summary>
	/// Replaces the base string fields with the values GlobalStringCache returns, tagged with this
	/// type and the field name. The two arrays are handed over as they are and not reassigned.
	/// </summary>
	protected void PoolBaseStrings()
	{
		friendlyID = GlobalStringCache.String(friendlyID, typeof(CardDefinition), "friendlyID");
		levelUpID = GlobalStringCache.String(levelUpID, typeof(CardDefinition), "levelUpID");
		cardType = GlobalStringCache.String(cardType, typeof(CardDefinition), "cardType");
		GlobalStringCache.Strings(levelUpCost, typeof(CardDefinition), "levelUpCost");
		GlobalStringCache.Strings(levelUpReward, typeof(CardDefinition), "levelUpReward");
	}
}
