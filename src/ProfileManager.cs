/*
 * Keeps the signed-in player's client-side state (cards, profile, inbox, cartel, chat, missions,
 * leaderboards) and queues every game request to the server through ServerDataManager. Replies
 * passed to HandleMessages, and the per-request parsers, update that state. Card changes go
 * through AddCard and RemoveCard, which record new, modified and deleted cards for SnapshotCards
 * and DeltaCards, and then set CardsDirty. The per-type card arrays and the expression parameter
 * map are caches tied to that card version, so any code that changes cards must mark them dirty.
 * Boot runs as the WaitForInit coroutine: connect, fetch data-file hashes, load the chosen file
 * groups, log in through a LoginHandler, fetch the profile, then mark login Complete. Update turns
 * Complete into Ended, and from then on it checks upgrade timers every frame and SafeToRequest
 * allows further requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using LitJson;
using System.Text.RegularExpressions;
using ZALVATIA;

public class ProfileManager : MonoSingletonAuto<ProfileManager>
{
    /// <summary>
    /// Cache of identifier-to-integer values that EvaluateExpression puts in place of names.
    /// cardsVersion records the CardsVersion the map was built for, and BuildExpressionParameterMap
    /// rebuilds only when the two differ. Both start at 0, so the first real build happens only
    /// after the cards have been marked dirty at least once.
    /// </summary>
    private class ExpressionParamMap
    {
        public int cardsVersion = 0;
        /// <summary>
        /// Keys are card FIDs, derived names such as FID + "Used" or baseID + "Count", fixed names
        /// such as "heroLevel", and any identifier EvaluateExpression had to resolve on the fly.
        /// That last group includes unknown names, which are cached as 0.
        /// </summary>
        public Dictionary<string, int> mapData = new Dictionary<string, int>( 128 );
    }
    /// <summary>
    /// Created once. Its dictionary is cleared and refilled in place rather than replaced, so a
    /// reference obtained from GetExpressionMapData stays live across rebuilds.
    /// </summary>
    private ExpressionParamMap expressionParamMap = new ExpressionParamMap();

    /// <summary>
    /// Moved along by Update, WaitForInit, both HandleServerBoot overloads and the login handlers.
    /// SafeToRequest refuses requests until this reaches Ended.
    /// </summary>
    public LogInStatus logInStatus = LogInStatus.Stopped;

    #region CardCache
    /// <summary>
    /// Type strings that Cards(type) compares against MetaCard.Type(). Each one is also a key of
    /// the per-type cache below.
    /// </summary>
    public static string BuildingCardType = "building";
    public static string CommodityCardType = "commodity";
    public static string HeroCardType = "hero";
    public static string HeroItemCardType = "item";
    public static string AttributeCardType = "attribute";
    public static string BoosterCardType = "booster";
    public static string SquadCardType = "squad";
    public static string CollectionCardType = "collection";
    public static string PlacementCardType = "placement";
    public static string BarrackCardType = "barrack";

    /// <summary>
    /// Per-type arrays built by Cards(type). cardCacheVersionMap holds the CardsVersion each array
    /// was built at, so an array is rebuilt the first time it is asked for after a version bump and
    /// is reused until the next bump.
    /// </summary>
    private Dictionary<string, MetaCard[]> cardCacheMap = new Dictionary<string, MetaCard[]>();
    private Dictionary<string, int> cardCacheVersionMap = new Dictionary<string, int>();
    #endregion

    /// <summary>
    /// Identity values. ClearCards resets them to empty, and the login and create-profile replies
    /// fill them in. profileID and profileSecret are also read from storage by
    /// ServerDataManager.LoadUID and written back with SaveUID. FillCardMessageRequest uses
    /// sessionID first and falls back to profileID.
    /// </summary>
    private MetaID profileID = (MetaID)( string.Empty );
    private MetaID analID = (MetaID)( string.Empty );
    private MetaID sessionID = (MetaID)( string.Empty );
    private MetaID profileSecret = (MetaID)( string.Empty );
    /// <summary>
    /// Random string drawn by ClearCards and attached to every outgoing request by
    /// FillCardMessageRequest.
    /// </summary>
    private string sessionRandom;
    /// <summary>
    /// Sent as the first string of the Connect, LogIn and CreateProfile requests, and built into
    /// the name returned by CreateTweakFileName.
    /// </summary>
    private string ClientVersion = "G_SL2301";

    /// <summary>
    /// The live card list. AddCard and RemoveCard keep it in step with server replies,
    /// CheckUpgradeCards edits its entries in place, and ClearCards swaps in a new empty list.
    /// </summary>
    public List<MetaCard> cards = new List<MetaCard>();
    /// <summary>
    /// Post messages. ResponseMessages replies add to it, and the post request wrappers remove
    /// entries or stamp them as opened.
    /// </summary>
    private InboxStore messages = new InboxStore();
    private List<MetaCartel> cartelOverviews = new List<MetaCartel>();

    /// <summary>
    /// Called at the end of ClearCards, after ServerDataManager has been created and initialised.
    /// </summary>
    private void SetServer()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.SetServer( ServerDataManager.MetaServers.GAEExternalProduction );
    }
    /// <summary>
    /// Sets up the login handler and registers the three boot file groups when the component
    /// awakes. WaitForInit relies on both being in place later.
    /// </summary>
    private void Awake()
    {
        SetLoginHandler();
        
        RegisterGameBootFiles();
    }
    /// <summary>
    /// Resets the login state machine so that the first Update moves it on to InProgress.
    /// </summary>
    public void Start()
    {
        logInStatus = LogInStatus.Stopped;
    }
    /// <summary>
    /// Advances the login state machine by one step per frame. Stopped becomes InProgress, Complete
    /// (set at the end of WaitForInit) becomes Ended, and ReportFailed becomes Failed. InProgress,
    /// ForceUpdate and Failed are left as they are. While the state is Ended, every frame runs
    /// CheckUpgradeCards so that upgrades whose timers have run out are finished locally.
    /// </summary>
    public void Update()
    {
        switch( logInStatus )
        {
            case LogInStatus.Stopped:
                logInStatus = LogInStatus.InProgress;
                break;
            case LogInStatus.InProgress:
                break;
            case LogInStatus.Complete:
                logInStatus = LogInStatus.Ended;
                break;
            case LogInStatus.Ended:
                CheckUpgradeCards();
                break;
            case LogInStatus.ForceUpdate:
            break;
            case LogInStatus.ReportFailed:
                logInStatus = LogInStatus.Failed;
                break;
            case LogInStatus.Failed:
            break;
        }
    }
    public int GetQuantityHeld( string friendlyID )
    {
        return 0;
    }
    public int GetQuantity( string friendlyID )
    {
        return 0;
    }

    /// <summary>
    /// Evaluates one expression through EvaluateExpression. Only a result of exactly 1.0f passes,
    /// and any other number fails. An empty or null expression evaluates to 0 and so is false.
    /// </summary>
    public bool EvaluateExpressionBool( string expression, bool showDebug = false )
    {
        float result = EvaluateExpression( expression, showDebug );
        return ( result == 1.0f ); //1.0f means 'true'
    }

    /// <summary>
    /// Joins the criteria with &amp;&amp; into one expression, wraps each in brackets, and
    /// evaluates the result once. A criterion with exactly one colon uses the older "name:amount"
    /// form and becomes "(name&gt;=amount)"; anything else is used as written. Example:
    /// {"commodityGold:500", "hqLevel&gt;=3"} becomes
    /// "(commodityGold&gt;=500)&amp;&amp;(hqLevel&gt;=3)". A null or empty array passes.
    /// </summary>
    public bool EvaluateExpressionBool( string[] criterias, bool showDebug = false )
    {
        if( criterias == null || criterias.Length == 0 )
        {
            return true;
        }

        // combine all the criterias individually, so each one has a bracket
        StringBuilder combinedCriterias = new StringBuilder( 128 );
        for( int i = 0; i != criterias.Length; ++i )
        {
            // check for old school colon criterias
            string[] expressionSplit = criterias[ i ].Split( new char[] { ':' } );
            // Only a split into exactly two parts counts as the colon form. "a:b:c" splits into
            // three and is passed through as a raw expression.
            if( expressionSplit.Length == 2 )
            {
                combinedCriterias.AppendFormat( "({0}>={1})", expressionSplit[ 0 ], expressionSplit[ 1 ] );
            }
            else // raw boolean expression ...
            {
                combinedCriterias.AppendFormat( "({0})", criterias[ i ] );
            }

            // The && goes only between items, never after the last one.
            if( i < criterias.Length - 1 )
            {
                combinedCriterias.Append( "&&" );
            }
        }
        return EvaluateExpressionBool( combinedCriterias.ToString(), showDebug );
    }

    /// <returns>true if all of the criterias are true</returns>
    public bool EvaluateExpressionBool(string[] criterias, ref List<string> failed, bool showDebug = false )
    {
        int numPassed = 0;
        if( criterias == null || criterias.Length == 0 )
        {
            return true;
        }

        if( null == failed )
        {
            failed = new List<string>( criterias.Length );
        }

        failed.Clear();

        // One single-element array is reused for every criterion, so the array overload sees one
        // criterion at a time.
        string[] subsetCriteria = new string[] { string.Empty };
        for( int i = 0; i < criterias.Length; i++ )
        {
            subsetCriteria[0] = criterias[ i ];
            bool thisResult = EvaluateExpressionBool( subsetCriteria, showDebug );
            if( thisResult )
            {
                numPassed++;
            }
            else
            {
                failed.Add( criterias[ i ] );
            }
        }

        // True exactly when every criterion passed, because the empty case has already returned.
        return numPassed > 0 && ( numPassed == criterias.Length );
    }

    /// <summary>
    /// Replaces each identifier in the text with an integer from the parameter map, then evaluates
    /// the numeric text with ExpressionEval. An identifier is a letter or backtick followed by at
    /// least one word character, so single-letter names are left as they are. A name missing from
    /// the map is looked up as a card FID. A plain name becomes that card's Value, a backtick name
    /// becomes 1 if the card exists, and either becomes 0 if the card is not owned. Example: with
    /// commodityGold worth 1200, "commodityGold&gt;=500" is evaluated as "1200&gt;=500".
    /// </summary>
    public float EvaluateExpression( string expression, bool showDebug = false )
    {
        if( string.IsNullOrEmpty( expression ) ) return 0f;

        // Rebuilds the cache first if the card version has moved, so the substituted values
        // reflect the current cards.
        BuildExpressionParameterMap();
        
        string listText = Regex.Replace(expression, @"[a-zA-Z`]\w+", delegate(Match match){
            int outCount = 0;
            bool foundVal = expressionParamMap.mapData.TryGetValue( match.Value, out outCount );
            if( false == foundVal )
            {
                string key;
                bool forcedExistance;
                // A backtick prefix asks only whether the card is owned. The FID to look up is the
                // text after the backtick.
                if( match.Value.StartsWith( "`" ) )
                {
                    key = match.Value.Substring( 1 );
                    forcedExistance = false;
                }
                else
                {
                    key = match.Value;
                    forcedExistance = true;
                }

                MetaCard card = FindCard( key );
                if( null != card )
                {
                    outCount = forcedExistance ? card.Value : 1;
                }

                // The value is cached under the matched text, backtick included. A name that
                // resolved to 0 therefore stays 0 until the next version change clears the map.
                expressionParamMap.mapData[match.Value] = outCount;
            }
            return outCount.ToString();
        });

        // A new ExpressionEval is created for each call.
        ExpressionEval ee = new ExpressionEval();
        float result = ee.Eval(listText);

        return result;
    }

    /// <summary>
    /// Lists the cached values as "key : value" lines in dictionary order. It shows the last build
    /// plus any names resolved since, and does not trigger a rebuild.
    /// </summary>
    public List<string> DebugResolvedExpressionMap()
    {
        List<string> results = new List<string>();

        foreach( var kvp in expressionParamMap.mapData )
        {
            results.Add( kvp.Key + " : " + kvp.Value );
        }

        return results;
    }

    /// <summary>
    /// Returns the live cache dictionary, not a copy. Changes a caller makes to it alter later
    /// evaluations until the next rebuild.
    /// </summary>
    public Dictionary< string, int > GetExpressionMapData()
    {
        if( null != expressionParamMap )
        {
            return expressionParamMap.mapData;
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the expression parameter cache when the card version has changed since the last
    /// build; otherwise it does nothing. It stores commodity values and their positive Used, PvP
    /// and PvE counts, a count and highest level per building base ID, the X length of the
    /// miscArchUncover card, hero and HQ levels, cartel and PvP flags, each mission's stage and win
    /// total, whole days since first login, and TRUE/FALSE constants.
    /// </summary>
    private void BuildExpressionParameterMap()
    {
        if( expressionParamMap.cardsVersion != CardsVersion )
        {
            expressionParamMap.mapData.Clear();

            foreach( MetaCard card in CommodityCards() )
            {
                expressionParamMap.mapData[card.FID] = card.Value;
                // The derived keys are written only when positive. A name like commodityGemUsed
                // for a commodity never used is therefore missing here, falls through to the FID
                // lookup in EvaluateExpression, and comes out as 0.
                if( card.ValueUsed > 0 ) expressionParamMap.mapData[card.FID + "Used"] = card.ValueUsed;

                if( card.ValuePvP > 0 ) expressionParamMap.mapData[card.FID + "PvP"] = card.ValuePvP;
                if( card.ValuePvE > 0 ) expressionParamMap.mapData[card.FID + "PvE"] = card.ValuePvE;
            }

            // store a {baseID}Count for the number of buildings of this type ..
            foreach( MetaCard card in BuildingCards() )
            {
                BuildingCardDefinition buildingCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition< BuildingCardDefinition >( card.FID );
                if( buildingCardDef != null )
                {
                    // Definitions at level 0 add nothing to either the count or the level keys.
                    if( buildingCardDef.level == 0 ) continue; // not a real building

                    // Example: owning two buildings of base X at levels 2 and 3 gives XCount = 2
                    // and XLevel = 3. The count rises once per card, and the level keeps the
                    // highest value seen.
                    string countKey = buildingCardDef.baseID + "Count";

                    int currentCount = 0;
                    // TryGetValue leaves 0 when the key is new, so the first building of a base is
                    // counted as 1.
                    expressionParamMap.mapData.TryGetValue( countKey, out currentCount );
                    currentCount++;
                    expressionParamMap.mapData[ countKey ] = currentCount;

                    string levelKey = buildingCardDef.baseID + "Level";

                    int currentLevel = 0;
                    expressionParamMap.mapData.TryGetValue( levelKey, out currentLevel );

                    // Only a higher level replaces the stored one, so the key ends up holding the
                    // highest level among buildings of that base.
                    if( currentLevel < buildingCardDef.level )
                    {
                        currentLevel = buildingCardDef.level;
                        expressionParamMap.mapData[ levelKey ] = currentLevel;
                    }
                }
            }

            {
                MetaCard uncoverCard = FindCard( "miscArchUncover" );
                if( uncoverCard != null )
                {
                    // Stores the number of entries in X (0 when X is null) under the card's own
                    // FID, replacing any value stored for that FID earlier in this pass.
                    expressionParamMap.mapData[ uncoverCard.FID ] = uncoverCard.X != null ? uncoverCard.X.Length : 0;
                }
            }

            expressionParamMap.mapData[ "heroLevel" ] = GetHeroXPLevel();
            // hqLevel is 0 when no home-base building is owned, as GetHQLevel returns in that
            // case.
            expressionParamMap.mapData[ "hqLevel" ] = GetHQLevel();

            expressionParamMap.mapData[ "inClan" ] = CartelHelpers.GetIsPlayerCartelValid() ? 1 : 0;
            // Goes through ProfileManager.Instance rather than this. Stores 1 when the
            // attributePVPUnlock_1 card is owned and 0 otherwise.
            expressionParamMap.mapData[ "pvpUnlocked" ] = MonoSingletonAuto<ProfileManager>.Instance.FindCard( "attributePVPUnlock_1" ) == null ? 0 : 1;
            
            if( missionStats != null )
            {
                foreach( MetaMissionStat missionStat in missionStats )
                {
                    // Keys take the form "mission<hash>_Stage" and "mission<hash>_TotalWon".
                    string key = "mission" + missionStat.Hash + "_";
                    expressionParamMap.mapData[ key + "Stage" ] = missionStat.Stage;
                    expressionParamMap.mapData[ key + "TotalWon" ] = missionStat.TotalWon;
                }
            }

            // The span runs from the profile's first login to the extrapolated server clock.
            // TimeSpan.Days keeps whole days only, so 36 hours after first login gives 1.
            DateTime startTime = GetProfile().FirstLogin.Time();
            DateTime currentTime = GetServerTime();

            TimeSpan daysSinceTimeStart = (currentTime - startTime);
            int daysSinceFirstLogin = daysSinceTimeStart.Days;
            expressionParamMap.mapData[ "daysSinceFirstLogin" ] = daysSinceFirstLogin;

            // define TRUE and FALSE constants too ...
            expressionParamMap.mapData[ "TRUE" ] = 1;
            expressionParamMap.mapData[ "true" ] = 1;
            expressionParamMap.mapData[ "FALSE" ] = 0;
            expressionParamMap.mapData[ "false" ] = 0;

            // The version is recorded last. If anything above throws, the version stays unmatched
            // and the next call tries the rebuild again.
            expressionParamMap.cardsVersion = CardsVersion;
        }
    }

    /// <summary>
    /// Checks "name:amount" criteria against Commodity values and returns each shortfall as
    /// "name:missing". Example: "commodityGold:500" with 320 held gives "commodityGold:180". A
    /// criterion that is met or exceeded adds nothing, so an empty result means all were met. A
    /// null array gives an empty list. An item without exactly one colon throws
    /// ArgumentNullException, and a non-numeric amount throws from int.Parse.
    /// </summary>
    public List<string> CheckCriteria( string[] criterias )
    {
        List<string> failedCriteria = new List<string>();
        if( criterias != null )
        {
            foreach( string criteria in criterias )
            {
                string[] split = criteria.Split(new char[] { ':' });
                if( split.Length != 2 )
                {
                    throw new ArgumentNullException();
                }
                int needed = int.Parse( split[ 1 ] );

                int diff = needed - ProfileManager.Instance.Commodity( split[ 0 ] );
                if( diff > 0 )
                {
                    failedCriteria.Add( string.Format( "{0}:{1}", split[0], diff) );
                }
            }
        }
        return failedCriteria;
    }

    #region locals
    /// <summary>
    /// Shortcuts over Commodity for fixed FIDs. Each returns 0 when the card is not owned.
    /// </summary>
    public int Gems()
    {
        return Commodity("commodityGem");
    }
    public int HeroPoints()
    {
        return Commodity("commodityHero");
    }
    public int Trophies()
    {
        return Commodity("commodityTrophy");
    }
    #endregion
    
    /// <summary>
    /// Registers three named file groups, Boot1, Boot2 and PostBoot. Each is a list of
    /// enumerate/load delegate pairs bound to the managers' instances at the time of this call.
    /// Within a group, ServerFileGroup.RequestFiles_Async runs the load delegates in the order they
    /// are added here. Registering again under the same name replaces the stored group.
    /// </summary>
    public void RegisterGameBootFiles()
    {
        List<BootAction> Boot1 = new List<BootAction>();
        List<BootAction> Boot2 = new List<BootAction>();
        List<BootAction> PostBoot = new List<BootAction>();

        Boot1.Add( new BootAction( MonoSingletonAuto<LanguageManager>.Instance.EnumerateData1, MonoSingletonAuto<LanguageManager>.Instance.LoadData1 ) );
        Boot1.Add( new BootAction( MonoSingletonAuto<CardDefinitionManager>.Instance.EnumerateData, MonoSingletonAuto<CardDefinitionManager>.Instance.LoadData ) );
        Boot1.Add( new BootAction( MetaConstsManager.EnumerateData, MetaConstsManager.LoadData ) );
        Boot1.Add( new BootAction( MonoSingletonAuto<CharacterManager>.Instance.EnumerateData, MonoSingletonAuto<CharacterManager>.Instance.LoadData ) );
        Boot1.Add( new BootAction( MonoSingletonAuto<LevelBuilder>.Instance.EnumerateData, MonoSingletonAuto<LevelBuilder>.Instance.LoadData ) );
        Boot1.Add( new BootAction( MonoSingletonAuto<ThemeManager>.Instance.EnumerateData, MonoSingletonAuto<ThemeManager>.Instance.LoadData ) );
        Boot1.Add( new BootAction( MetaMissionsGlobalManager.EnumerateData, MetaMissionsGlobalManager.LoadData ) );
        Boot1.Add( new BootAction( MetaGachaManager.EnumerateData, MetaGachaManager.LoadData ) );
		Boot1.Add( new BootAction( MonoSingletonAuto<MetaPurchaseManager>.Instance.EnumerateData, MonoSingletonAuto<MetaPurchaseManager>.Instance.LoadData ) );

        Boot2.Add( new BootAction( MonoSingletonAuto<LanguageManager>.Instance.EnumerateData2, MonoSingletonAuto<LanguageManager>.Instance.LoadData2 ) );
        Boot2.Add( new BootAction( MonoSingletonAuto<ProjectileManager>.Instance.EnumerateData, MonoSingletonAuto<ProjectileManager>.Instance.LoadData ) );
        Boot2.Add( new BootAction( MonoSingletonAuto<EnemyManager>.Instance.EnumerateData, MonoSingletonAuto<EnemyManager>.Instance.LoadData ) );
        Boot2.Add( new BootAction( AIBrainManager.EnumerateData, AIBrainManager.LoadData ) );
        Boot2.Add( new BootAction( MonoSingletonAuto<TutorialEventManager>.Instance.EnumerateData, MonoSingletonAuto<TutorialEventManager>.Instance.LoadData ) );
        Boot2.Add( new BootAction( MonoSingletonAuto<QuestManager>.Instance.EnumerateData, MonoSingletonAuto<QuestManager>.Instance.LoadData ) );
        Boot2.Add( new BootAction( MonoSingletonAuto<WeaponDatabase>.Instance.EnumerateData, MonoSingletonAuto<WeaponDatabase>.Instance.LoadData ) );
        Boot2.Add( new BootAction( MonoSingletonAuto<CardEventManager>.Instance.EnumerateData, MonoSingletonAuto<CardEventManager>.Instance.LoadData ) );
        Boot2.Add( new BootAction( MonoSingletonAuto<BuffManager>.Instance.EnumerateData, MonoSingletonAuto<BuffManager>.Instance.LoadData ) );
        Boot2.Add( new BootAction( RewardManager.EnumerateData, RewardManager.LoadData ) );
        Boot2.Add( new BootAction( PushLoginRewardNotificationTask.EnumerateData, PushLoginRewardNotificationTask.LoadData ) );

        PostBoot.Add( new BootAction( MonoSingletonAuto<SquadSkillManager>.Instance.EnumerateData, MonoSingletonAuto<SquadSkillManager>.Instance.LoadData ) );
        PostBoot.Add( new BootAction( MonoSingletonAuto<LeaderboardUIManager>.Instance.EnumerateData, MonoSingletonAuto<LeaderboardUIManager>.Instance.LoadData ) );
        PostBoot.Add( new BootAction( MonoSingletonAuto<AttributeLayoutManager>.Instance.EnumerateData, MonoSingletonAuto<AttributeLayoutManager>.Instance.LoadData ) );
        PostBoot.Add( new BootAction( MonoSingletonAuto<ArchipelagoManager>.Instance.EnumerateData, MonoSingletonAuto<ArchipelagoManager>.Instance.LoadData ) );

        // Which of these groups WaitForInit actually loads, and in what order, is decided by
        // SetBootFileGroups, not by this registration.
        AddServerFileGroup( "Boot1", Boot1 );
        AddServerFileGroup( "Boot2", Boot2 );
        AddServerFileGroup( "PostBoot", PostBoot );
    }
    /// <summary>
    /// Adds up the enumerate delegates of Boot1 and Boot2 only, so PostBoot files are not counted.
    /// The dictionary lookup throws KeyNotFoundException if either group is not registered.
    /// </summary>
    public int BootFileCount()
    {
        ServerFileGroup boot1 = GetServerFileGroup( "Boot1" );
        ServerFileGroup boot2 = GetServerFileGroup( "Boot2" );
        return boot1.FileCount + boot2.FileCount;
    }

    public Profile GetProfile()
    {
        return profile;
    }
    /// <summary>
    /// Returns the cards of one type from a per-type cache that is rebuilt only when CardsVersion
    /// has changed since the array was last built. A type seen for the first time is seeded with
    /// version - 1 so the check below always builds it. The returned array is the cached one itself
    /// and is shared by every caller until the next rebuild. Cards changed without setting
    /// CardsDirty stay invisible here.
    /// </summary>
    public MetaCard[] Cards(string type)
    {
        //Cache our variables to avoid repeated calls to MPM::CardVersion
        int cardsVersion = CardsVersion;
        if( false == cardCacheVersionMap.ContainsKey( type ) )
        {
            cardCacheVersionMap[type] = cardsVersion - 1;
        }

        if( cardCacheVersionMap[type] != cardsVersion )
        {
            // Filters the full card list by MetaCard.Type() and keeps list order.
            cardCacheMap[type] = GetCards().Where(x => x.Type() == type).Select(x => x).ToArray();
            cardCacheVersionMap[type] = cardsVersion;
        }

        return cardCacheMap[type];
    }
    /// <summary>
    /// Typed shortcuts over Cards(type). Each returns the shared cached array for its type.
    /// </summary>
    public MetaCard[] BuildingCards()
    {
        return Cards( BuildingCardType );
    }
    public MetaCard[] PlacementCards()
    {
        return Cards( PlacementCardType );
    }
    public MetaCard[] CommodityCards()
    {
        return Cards( CommodityCardType );
    }
    public MetaCard[] HeroCardCards()
    {
        return Cards( HeroCardType );
    }
    public MetaCard[] HeroItemCards()
    {
        return Cards( HeroItemCardType );
    }
    public MetaCard[] AttributeCards()
    {
        return Cards( AttributeCardType );
    }
    public MetaCard[] BoosterCards()
    {
        return Cards( BoosterCardType );
    }
    public MetaCard[] SquadCards()
    {
        return Cards( SquadCardType );
    }
    public MetaCard[] CollectionCards()
    {
        return Cards( CollectionCardType );
    }
    public MetaCard[] BarrackCards()
    {
        return Cards( BarrackCardType );
    }

    /// <summary>
    /// Linear search on FID over the live list, independent of the per-type caches.
    /// </summary>
    public bool HasCard( string friendlyID )
    {
        MetaCard result = GetCards().Find(x => x.FID == friendlyID);
        return result != null;
    }
    
    public List<MetaCard> EquippedHeroItemCards( string itemType )
    {
        List<MetaCard> results = new List<MetaCard>();

        return results;
    }

    /// <summary>
    /// Returns the first card of the type whose TimeTillUpgrade is not zero, or null if there is
    /// none.
    /// </summary>
    public MetaCard GetUpgradeCard( string type )
    {
        MetaCard[] cards = Cards( type );
        foreach( MetaCard card in cards )
        {
            if( card.TimeTillUpgrade() != TimeSpan.Zero )
            {
                return card;
            }
        }
        return null;
    }
    
    // Resolves a set of ids into output cards
    public List<MetaCard> Cards(List<MetaID> ids)
    {
        // IDs with no matching card are skipped, so the result can be shorter than ids.
        List<MetaCard> cards = new List<MetaCard>(ids.Count);
        foreach (MetaID id in ids)
        {
            MetaCard card = FindCard(id);
            if (card != null)
            {
                cards.Add(card);
            }
        }
        return cards;
    }

    #region attribute related
    /// <summary>
    /// Returns the level from the definition of the first hero card only. Returns 0 when no hero
    /// card is owned or its FID has no HeroCardDefinition.
    /// </summary>
    public int GetHeroXPLevel()
    {
        MetaCard[] heros = ProfileManager.Instance.HeroCardCards();
        if( heros.Length > 0 )
        {
            HeroCardDefinition hero = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>( heros[0].FID );
            if( hero != null )
            {
                return hero.level;
            }
        }
        // no level
        return 0;
    }
    /// <summary>
    /// Answers whether any owned building is on the requested building's upgrade chain at or above
    /// the requested level. For each owned building it walks from the chain's level-zero definition
    /// along levelUpID until the lookup yields null. A match needs the building's FID to equal the
    /// current link and its level to reach the request. Example: asking for level 3 of a chain
    /// 0→1→2→3→4 is true when the level-4 card is owned and false when only level 2 is. An FID
    /// without a BuildingCardDefinition returns false.
    /// </summary>
    public bool HasResourceOfRequiredLevel(string friendlyID)
    {
        BuildingCardDefinition desiredBuildingCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(friendlyID);
        if (desiredBuildingCardDef == null)
        {
            return false;
        }
        BuildingCardDefinition baseBuildingCardDef = desiredBuildingCardDef.LevelZeroDefinition();
        
        //iterate through all the buildings we have so we check their upgrade chain for any buildings at the right level
        MetaCard[] buildingCards = Cards(BuildingCardType);
        
        for (int buildingIndex = 0; buildingIndex < buildingCards.Length; buildingIndex++)
        {
            // The chain walk restarts from level zero for each owned building.
            BuildingCardDefinition buildingCardDef = baseBuildingCardDef; 
            while (buildingCardDef != null)
            {
                if (buildingCards[buildingIndex].FID == buildingCardDef.friendlyID && BuildingCardDefinition.Definition(buildingCards[buildingIndex]).level >= desiredBuildingCardDef.level)
                {
                    return true;
                }
                buildingCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(buildingCardDef.levelUpID);
            }
        }
        return false;
    }

    /// <summary>
    /// Counts owned buildings related to friendlyID's definition. With includeBaseID, every
    /// building sharing its base ID counts at any level, as does one whose base ID equals
    /// friendlyID itself. Without it, only the exact FID or same-base buildings at or above its
    /// level count. Passing false for includeInProgress drops buildings whose upgrade timer still
    /// has time left. Example: owning levels 1, 2 and 3 of one base and asking for level 2 gives 3
    /// with includeBaseID and 2 without it. An unknown FID gives 0.
    /// </summary>
    public int CountResources(string friendlyID, bool includeInProgress = true, bool includeBaseID = true)
    {
        // defaults to num at same level, or upgrading up to that level
        int count = 0;
        BuildingCardDefinition buildingCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(friendlyID);
        if (buildingCardDef != null)
        {
            MetaCard[] buildingCards = ProfileManager.Instance.Cards("building");
            foreach (MetaCard card in buildingCards)
            {
                // Null entries and entries equal to CardDefinitionManager.fakeCard are skipped.
                if (card != null && card != CardDefinitionManager.fakeCard)
                {
                    BuildingCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
                    if (def != null)
                    {
                        if (includeBaseID)
                        {
                            if (def.baseID == buildingCardDef.baseID || def.baseID == friendlyID)
                            {
                                if (includeInProgress || card.TimeTillUpgrade().TotalSeconds <= 0)
                                {
                                    count++;
                                }
                            }
                        }
                        else
                        {
                            if (card.FID == friendlyID || (def.baseID == buildingCardDef.baseID && def.level >= buildingCardDef.level))
                            {
                                if (!includeInProgress && card.TimeTillUpgrade().TotalSeconds > 0) continue;
                                count++;
                            }
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Calculates the total building resources from condensed resource strings
    /// </summary>
    /// <param name="combinedResources">condensed resources, which can be generated via ProfileManager::ResolveBuildingResources</param>
    /// <param name="totalElixir">OUTPUT: quantity of resources</param>
    /// <param name="totalGold">OUTPUT: quantity of resources</param>
    /// <param name="totalOil">OUTPUT: quantity of resources</param>
    public void ResolveCompressedResources( string combinedResources, ref int totalElixir, ref int totalGold, ref int totalOil )
    {
        // Adds to whatever the three ref totals already hold, so callers start them at 0 for a
        // fresh sum. Groups are "type:amount" separated by ';', and the type letter is matched
        // case-insensitively. Example: "E:100;g:50;E:25" adds 125 to totalElixir and 50 to
        // totalGold. Groups that do not split into two parts, amounts that do not parse, and
        // unknown type letters are skipped.
        if( !string.IsNullOrEmpty( combinedResources ) )
        {
            string[] combinedResourceGroups = combinedResources.Split( new char[] { ';' } );
            foreach( string combindeResourceGroup in combinedResourceGroups )
            {
                string[] groupData = combindeResourceGroup.Split( new char[] { ':' } );
                if( groupData.Length == 2 )
                {
                    int resourceQuantity = 0;
                    if( int.TryParse( groupData[ 1 ], out resourceQuantity ) )
                    {
                        string resourceType = groupData[ 0 ].ToUpper();
                        if( resourceType == "E" )
                        {
                            totalElixir += resourceQuantity;
                        }
                        else if( resourceType == "G" )
                        {
                            totalGold += resourceQuantity;
                        }
                        else if( resourceType == "O" )
                        {
                            totalOil += resourceQuantity;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the builder count from the attributeBuilders modifier through
    /// AttributeCardDefinition.GetModValue. The result is 0 if that call leaves the value
    /// untouched.
    /// </summary>
    public int NumBuilders()
    {
        int outVal = 0;
        AttributeCardDefinition.GetModValue( "attributeBuilders", ref outVal );
        return outVal;
    }

    /// <summary>
    /// Not clamped, so it goes negative when more cards are under construction than NumBuilders
    /// reports.
    /// </summary>
    public int BuildersAvailable()
    {
        return NumBuilders() - BuildersInUse();
    }
    /// <summary>
    /// Counts building and placement cards whose UnderConstruction returns true, reading both from
    /// the per-type caches.
    /// </summary>
    public int BuildersInUse()
    {
        int results = 0;
        List<MetaCard> underConstruction = new List<MetaCard>();
        if( null != underConstruction )
        {
            underConstruction.AddRange( Instance.Cards( "building" ) );
            underConstruction.AddRange( Instance.Cards( "placement" ) );

            foreach( MetaCard card in underConstruction )
            {
                if( card.UnderConstruction() )
                {
                    results++;
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Returns the first placement card whose anchor cell matches, skipping cards whose FID is
    /// "placementNone". Returns null when nothing matches.
    /// </summary>
    public MetaCard GetPlacementAtLocation( GridLocation location )
    {
        MetaCard[] cards = Cards(PlacementCardType);
        foreach( MetaCard card in cards )
        {
            if (card.GridX == location.column && card.GridY == location.row && card.FID != "placementNone")
            {
                return card;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the HQ level, or 0 if we have no HQ (should not happen)
    /// </summary>
    public int GetHQLevel()
    {
        BuildingCardDefinition hq = GetHQ();
        if( hq != null )
        {
            return hq.level;
        }
        return 0;
    }

    /// <summary>
    /// Returns the definition of the first owned building whose subtype is the home-base subtype.
    /// Returns null when there is none or the definitions are missing.
    /// </summary>
    public BuildingCardDefinition GetHQ()
    {
        MetaCard[] buildingCards = BuildingCards();
        for( int i = 0; i < buildingCards.Length; i++ )
        {
            BuildingCardDefinition bcd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>( buildingCards[ i ].FID );
            if( bcd != null && bcd.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase )
            {
                return bcd;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first placement card whose anchor cell equals location, skipping ignoreCard by
    /// IID. Unlike GetPlacementAtLocation it does not skip "placementNone". Only the anchor cell is
    /// compared.
    /// </summary>
    public MetaCard GetPlacementCardAtLocation( GridLocation location, MetaCard ignoreCard = null)
    {
        MetaCard[] placementCards = Cards( PlacementCardType );
        for( int i = 0; i < placementCards.Length; ++i )
        {
            if( placementCards[ i ] != null ) //This should never be null, but we seem to have had crash reports of this.  So we should look into this further
            {
                if( ignoreCard == null || placementCards[i].IID != ignoreCard.IID )
                {
                    if( placementCards[ i ].GridX == location.column && placementCards[ i ].GridY == location.row )
                    {
                        return placementCards[i];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The same anchor-only match over building cards. GetBuildingCardFromLocation also covers the
    /// other cells of a building's footprint.
    /// </summary>
    public MetaCard GetBuildingCardAtLocation( GridLocation location, MetaCard ignoreCard = null)
    {
        MetaCard[] buildingCards = Cards( BuildingCardType );
        for( int i = 0; i < buildingCards.Length; ++i )
        {
            if( buildingCards[ i ] != null ) //This should never be null, but we seem to have had crash reports of this.  So we should look into this further
            {
                if( ignoreCard == null || buildingCards[i].IID != ignoreCard.IID )
                {
                    if( buildingCards[ i ].GridX == location.column && buildingCards[ i ].GridY == location.row )
                    {
                        return buildingCards[ i ];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the first building whose footprint covers location. With a layout, each entry is a
    /// direction added to the card's rotation GridA and moves one step from the previous cell, so
    /// the layout traces a path; an entry of -1 stays on the current cell. The cell is compared
    /// after each entry, so the anchor itself is checked only when the first entry is -1. Without a
    /// layout only the anchor is compared. ignoreCard is skipped by IID, and cards without a
    /// definition never match.
    /// </summary>
    public MetaCard GetBuildingCardFromLocation( GridLocation location, MetaCard ignoreCard = null )
    {
        MetaCard[] buildingCards = Cards( BuildingCardType );
        foreach( var card in buildingCards )
        {
            if( ignoreCard != null && card.IID == ignoreCard.IID )
            {
                continue;
            }

            BuildingCardDefinition buildingCardDef = BuildingCardDefinition.Definition( card );

            if( buildingCardDef != null )
            {
                if( buildingCardDef.layout != null )
                {
                    // Each card's walk starts fresh from its own anchor cell.
                    var buildingLoc = new GridLocation( card.GridY, card.GridX );
                    var angle = card.GridA;
                    for( int n = 0; n < buildingCardDef.layout.Length; n++ )
                    {
                        int offsetAngle = buildingCardDef.layout[ n ];
                        if( offsetAngle != -1 )
                        {
                            buildingLoc = buildingLoc.GetNeighbour( ( offsetAngle + angle ) );
                        }
                        if( buildingLoc.row == location.row && buildingLoc.column == location.column )
                        {
                            return card;
                        }
                    }
                }
                else //We have no layout, and need to do a simple check if we are at this location
                {
                    if( card.GridY == location.row && card.GridX == location.column )
                    {
                        return card;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same footprint walk as GetBuildingCardFromLocation but returns every building
    /// covering the cell. The break stops a card from being added twice when its path crosses the
    /// cell more than once.
    /// </summary>
    public List< MetaCard > GetAllBuildingCardsFromLocation( GridLocation location, MetaCard ignoreCard = null
    )
    {
        List< MetaCard > result = new List<MetaCard>();

        MetaCard[] buildingCards = Cards( BuildingCardType );
        foreach( var card in buildingCards )
        {
            if( ignoreCard != null && card.IID == ignoreCard.IID )
            {
                continue;
            }

            BuildingCardDefinition buildingCardDef = BuildingCardDefinition.Definition( card );

            if( buildingCardDef != null )
            {
                if( buildingCardDef.layout != null )
                {
                    var buildingLoc = new GridLocation( card.GridY, card.GridX );
                    var angle = card.GridA;
                    for( int n = 0; n < buildingCardDef.layout.Length; n++ )
                    {
                        int offsetAngle = buildingCardDef.layout[ n ];
                        if( offsetAngle != -1 )
                        {
                            buildingLoc = buildingLoc.GetNeighbour( ( offsetAngle + angle ) );
                        }
                        if( buildingLoc.row == location.row && buildingLoc.column == location.column )
                        {
                            result.Add( card );
                            break;
                        }
                    }
                }
                else //We have no layout, and need to do a simple check if we are at this location
                {
                    if( card.GridY == location.row && card.GridX == location.column )
                    {
                        result.Add( card );
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Fills in the player's owned troop count and the HQ's troop slot limit. Returns false, with
    /// both outs left at 0, when the player has no valid cartel, when no building FID starts with
    /// "buildingHQ_" or "buildingBootCamp_", or when the HQ card has no definition. The boot camp
    /// only has to exist; its card is not read further.
    /// </summary>
    public bool GetHQTroopInfo( out int troopsOwned, out int troopsMax )
    {
        troopsOwned = 0;
        troopsMax = 0;
        if( !CartelHelpers.GetIsPlayerCartelValid() )
        {
            return false;
        }
        MetaCard[] buildingCards = BuildingCards();
        if( buildingCards == null )
            return false;
        int indexHQ = buildingCards.FindIndex( 0, x => x.FID.StartsWith( "buildingHQ_" ) );
        int indexBC = buildingCards.FindIndex( 0, x => x.FID.StartsWith( "buildingBootCamp_" ) );
        if( indexHQ < 0 || indexBC < 0 )
            return false;
        MetaCard cardHQ = buildingCards[indexHQ];
        BuildingCardDefinition bcdHQ = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>( cardHQ.FID );
        if( bcdHQ == null )
            return false;
        troopsOwned = GetTroopsOwnedCount();
        troopsMax = bcdHQ.troopSlots;
        return true;
    }

    /// <summary>
    /// Adds up every entry of troops.TroopCount. The total is 0 while troops or its counts are
    /// null.
    /// </summary>
    public int GetTroopsOwnedCount()
    {
        int troopsOwned = 0;
        if( troops != null && troops.TroopCount != null )
        {
            foreach( int count in troops.TroopCount )
            {
                troopsOwned += count;
            }
        }
        return troopsOwned;
    }

    /// <summary>
    /// Tallies research state for the given attribute FIDs. The text before each FID's first '_' is
    /// matched by prefix against owned attribute cards, and the first owned match's definition
    /// replaces the requested one. Not owned counts as locked, an upgrade timer in the future
    /// counts as upgrading, and an unmet building requirement counts as locked. Anything else
    /// counts as unlocked only while its definition still has a level-up cost. A fully levelled
    /// attribute lands in none of the three, and FIDs without a definition are skipped.
    /// </summary>
    public void GetResearchInfo( string[] cardFilter, out int numUnlocked, out int numLocked, out int numUpgrading )
    {
        numUnlocked = 0;
        numLocked = 0;
        numUpgrading = 0;
        MetaCard[] attributeCards = AttributeCards();
        foreach( string FID in cardFilter )
        {
            AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>( FID );
            if( attributeCardDefinition == null )
                continue;
            MetaCard metacard = null;
            string[] splitBaseFID = FID.Split( '_' );
            // Example: for "fooBar_3", owned cards are searched for the first FID starting with
            // "fooBar".
            var attributeIndex = attributeCards.FindIndex( 0, x => x.FID.StartsWith( splitBaseFID[ 0 ] ) );
            if( attributeIndex >= 0 )
            {
                metacard = attributeCards[attributeIndex];
                attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>( metacard.FID );
            }
            if( metacard == null )
            {
                ++numLocked;
            }
            else
            {
                bool upgrading = ( metacard.LevelUpTime != null && metacard.LevelUpTime.IsValid() && metacard.LevelUpTime.IsInTheFuture() );
                if( upgrading )
                {
                    ++numUpgrading;
                }
                else
                {
                    int lobrl;
                    bool lockedByRequirement = AttributeLockedByRequirement( attributeCardDefinition, out lobrl );
                    if( lockedByRequirement )
                    {
                        ++numLocked;
                    }
                    else if( attributeCardDefinition.levelUpCost != null && attributeCardDefinition.levelUpCost.Length > 0 ) // we are not max level ....
                    {
                        ++numUnlocked;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads each "buildingPrefix:level" requirement and reports locked at the first one whose
    /// owned building, found by FID prefix, is below that level. That level goes to the out
    /// parameter. Example: "buildingX:4" with an owned buildingX at level 2 gives true and 4. A
    /// requirement whose building is not owned, a malformed entry or a non-numeric level does not
    /// lock. A null definition or an empty requirement list returns false with 0.
    /// </summary>
    public bool AttributeLockedByRequirement( AttributeCardDefinition attribDef, out int isLockedByRequirementLevel )
    {
        isLockedByRequirementLevel = 0;
        if( attribDef == null )
        {
            return false;
        }
        if( attribDef.requirements == null || attribDef.requirements.Length == 0 )
        {
            return false;
        }
        MetaCard[] buildingCards = BuildingCards();


        foreach( string requirement in attribDef.requirements )
        {
            string[] splitRequirement = requirement.Split( ':' );
            if( splitRequirement.Length == 2 )
            {
                int level;
                if( int.TryParse( splitRequirement[ 1 ], out level ) )
                {
                    int requiredBuildingIndex = buildingCards.FindIndex( 0, x => x.FID.StartsWith( splitRequirement[ 0 ] ) );
                    if( requiredBuildingIndex >= 0 )
                    {
                        MetaCard requiredBuilding = buildingCards[ requiredBuildingIndex ];
                        BuildingCardDefinition requiredBuildingCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>( requiredBuilding.FID );
                        if( requiredBuildingCardDef != null && requiredBuildingCardDef.level < level )
                        {
                            isLockedByRequirementLevel = level;
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    #endregion

    #region Get / Set

    /// <summary>
    /// Cartel and chat state filled by HandleMessages replies and the cartel requests. ClearCards
    /// nulls these fields, apart from numPostBox, which it sets to -1.
    /// </summary>
    private int numPostBox;
    private MetaCartel cartelData;
    private List<MetaCartelMember> cartelMembers;
    private MetaCartelMember cartelMember;
    private List<MetaChatMessage> chatMessages;

    /// <summary>
    /// Public views of the change-tracking lists. SnapshotCards and ClearCards replace the
    /// underlying lists, so a list fetched before either call no longer receives changes.
    /// </summary>
    public List<MetaCard> OldCards
    {
        get
        {
            return oldCards;
        }
        internal set
        {
            oldCards = value;
        }
    }
    public List<MetaCard> NewCards
    {
        get
        {
            return newCards;
        }
        internal set
        {
            newCards = value;
        }
    }
    public List<MetaCard> DeletedCards
    {
        get
        {
            return deletedCards;
        }
        internal set
        {
            deletedCards = value;
        }
    }
    public List<MetaCard> ModifiedCards
    {
        get
        {
            return modifiedCards;
        }
        internal set
        {
            modifiedCards = value;
        }
    }
    /// <summary>
    /// Set to -1 by ClearCards and stays there until a PostBoxNumQ reply stores the server's count.
    /// </summary>
    public int NumPostBox
    {
        get
        {
            return numPostBox;
        }
        internal set
        {
            numPostBox = value;
        }
    }
    /// <summary>
    /// Set by ResponseCartel replies and read by GetCartelIcon. ClearCards sets it to null.
    /// </summary>
    public MetaCartel CartelData
    {
        get
        {
            return cartelData;
        }
        internal set
        {
            cartelData = value;
        }
    }
    public List<MetaCartelMember> CartelMembers
    {
        get
        {
            return cartelMembers;
        }
        internal set
        {
            cartelMembers = value;
        }
    }
    public MetaCartelMember CartelMember
    {
        get
        {
            return cartelMember;
        }
        internal set
        {
            cartelMember = value;
        }
    }
    public List<MetaChatMessage> ChatMessages
    {
        get
        {
            return chatMessages;
        }
        internal set
        {
            chatMessages = value;
        }
    }
    /// <summary>
    /// Chat caches recreated by ClearCards. Each get-all request sends the cache's chatHash, and
    /// its reply is merged back through DeltaChatMessages.
    /// </summary>
    public MetaChatCache globalChat;
    public MetaChatCache cartelChat;
    public MetaPrivateChatCache privateChat;
    /// <summary>
    /// Public field behind MissionStats. BuildExpressionParameterMap reads it directly, and
    /// ResponseMetaMissionStats replies update it by hash.
    /// </summary>
    public List<MetaMissionStat> missionStats;
    public List<MetaMissionStat> MissionStats
    {
        get
        {
            return missionStats;
        }
        internal set
        {
            missionStats = value;
        }
    }
    /// <summary>
    /// Replaced as a whole by each CartelMDQ reply.
    /// </summary>
    public List<MetaMissionStat> cartelMissionStats;
    public List<MetaMissionStat> CartelMissionStats
    {
        get
        {
            return cartelMissionStats;
        }
        internal set
        {
            cartelMissionStats = value;
        }
    }
    public List<DEPRECATED_MetaNewMission> DEPRECATED_missions;
    public List<DEPRECATED_MetaNewMission> DEPRECATED_Missions
    {
        get
        {
            return DEPRECATED_missions;
        }
        internal set
        {
            DEPRECATED_missions = value;
        }
    }
    private List<DEPRECATED_MetaStageResults> DEPRECATED_stageResults;
    public List<DEPRECATED_MetaStageResults> DEPRECATED_StageResults
    {
        get
        {
            return DEPRECATED_stageResults;
        }
        internal set
        {
            DEPRECATED_stageResults = value;
        }
    }
    private int DEPRECATED_totalDamage;
    public int DEPRECATED_TotalDamage
    {
        get
        {
            return DEPRECATED_totalDamage;
        }
        internal set
        {
            DEPRECATED_totalDamage = value;
        }
    }
    private List<DEPRECATED_MetaBoxStatus> DEPRECATED_boxStatuses;
    public List<DEPRECATED_MetaBoxStatus> DEPRECATED_BoxStatuses
    {
        get
        {
            return DEPRECATED_boxStatuses;
        }
        internal set
        {
            DEPRECATED_boxStatuses = value;
        }
    }
    private List<DEPRECATED_MetaStage> DEPRECATED_stages;
    public List<DEPRECATED_MetaStage> DEPRECATED_Stages
    {
        get
        {
            return DEPRECATED_stages;
        }
        internal set
        {
            DEPRECATED_stages = value;
        }
    }
    private string DEPRECATED_boxContent;
    public string DEPRECATED_BoxContent
    {
        get
        {
            return DEPRECATED_boxContent;
        }
        internal set
        {
            DEPRECATED_boxContent = value;
        }
    }
    /// <summary>
    /// RequestStartMission clears this before sending and the reply sets it, so null means no reply
    /// has been parsed yet.
    /// </summary>
    private MetaProceedPlayMission proceedPlayMission;
    public MetaProceedPlayMission ProceedPlayMission
    {
        get
        {
            return proceedPlayMission;
        }
        internal set
        {
            proceedPlayMission = value;
        }
    }
    /// <summary>
    /// Follows the same pattern as proceedPlayMission, but for RequestPvPAttackEnd.
    /// </summary>
    private MetaProceedEndMission proceedEndMission;
    public MetaProceedEndMission ProceedEndMission
    {
        get
        {
            return proceedEndMission;
        }
        internal set
        {
            proceedEndMission = value;
        }
    }
    /// <summary>
    /// Set from ResponseTroops replies and read by GetTroopsOwnedCount.
    /// </summary>
    private MetaTroops troops;
    public MetaTroops Troops
    {
        get
        {
            return troops;
        }
        internal set
        {
            troops = value;
        }
    }
    /// <summary>
    /// Null when the server sends "null" for an empty log, as handled in HandleMessages.
    /// </summary>
    public List<MetaBattleLog> battleLog;
    public List<MetaBattleLog> BattleLog
    {
        get
        {
            return battleLog;
        }
        internal set
        {
            battleLog = value;
        }
    }
    private List<MetaID> DEPRECATED_randomSquad;
    public List<MetaID> DEPRECATED_RandomSquad
    {
        get
        {
            return DEPRECATED_randomSquad;
        }
        internal set
        {
            DEPRECATED_randomSquad = value;
        }
    }
    /// <summary>
    /// Filled from the Connect reply in RequestServerStatus.
    /// </summary>
    private MetaConnectData serverConnectData;
    public MetaConnectData ServerConnectData
    {
        get
        {
            return serverConnectData;
        }
        internal set
        {
            serverConnectData = value;
        }
    }
    /// <summary>
    /// Stores the permutation query reply and is read back as ProfilePermutationEnum. It is -1
    /// (Unknown) after ClearCards or DebugRequestResetGameCentre, and 0 at the start of each login
    /// handler run.
    /// </summary>
    private int profilePermutation;
    public int ProfilePermutation
    {
        get { return profilePermutation; }
        internal set { profilePermutation = value; }
    }
    private string[] analyticData;
    public string[] AnalyticData
    {
        get
        {
            return analyticData;
        }
        internal set
        {
            analyticData = value;
        }
    }
    /// <summary>
    /// Strings from the GetClientData2Q reply.
    /// </summary>
    private string[] clientData;
    public string[] ClientData
    {
        get
        {
            return clientData;
        }
        internal set
        {
            clientData = value;
        }
    }
    /// <summary>
    /// Taken from the first string of the ChatFindChatRoom reply.
    /// </summary>
    private MetaID chatRoomID;
    public MetaID ChatRoomID
    {
        get
        {
            return chatRoomID;
        }
        internal set
        {
            chatRoomID = value;
        }
    }
    /// <summary>
    /// Shared by the ProfilePeek, VerifyCode, PvP find and revenge, and debug enemy requests. Each
    /// reply replaces it, and all of them except VerifyCode unpack its cards.
    /// </summary>
    private MetaProfilePeek profilePeek;
    public MetaProfilePeek ProfilePeek
    {
        get
        {
            return profilePeek;
        }
        internal set
        {
            profilePeek = value;
        }
    }
    /// <summary>
    /// Cleared before each PLBQ or PersonalLeagueQ request and filled by whichever reply arrives.
    /// </summary>
    private MetaPersonalLB lbPersonal;
    public MetaPersonalLB LBPersonal
    {
        get
        {
            return lbPersonal;
        }
        internal set
        {
            lbPersonal = value;
        }
    }
    private MetaPersonalLeague leaguePersonal;
    public MetaPersonalLeague LeaguePersonal
    {
        get
        {
            return leaguePersonal;
        }
        internal set
        {
            leaguePersonal = value;
        }
    }
    private MetaCartelLB lbCartel;
    public MetaCartelLB LBCartel
    {
        get
        {
            return lbCartel;
        }
        internal set
        {
            lbCartel = value;
        }
    }
    private MetaCartelLeague leagueCartel;
    public MetaCartelLeague LeagueCartel
    {
        get
        {
            return leagueCartel;
        }
        internal set
        {
            leagueCartel = value;
        }
    }
    private MetaPersonalLB lbRank;
    public MetaPersonalLB LBRank
    {
        get
        {
            return lbRank;
        }
        internal set
        {
            lbRank = value;
        }
    }
    /// <summary>
    /// Set by both the GenerateCode and the TransferProfile replies.
    /// </summary>
    private MetaTransferCode transferCode;
    public MetaTransferCode TransferCode
    {
        get
        {
            return transferCode;
        }
        internal set
        {
            transferCode = value;
        }
    }
    private MetaRawRewards rawRewards;
    public MetaRawRewards RawRewards
    {
        get
        {
            return rawRewards;
        }
        internal set
        {
            rawRewards = value;
        }
    }
    /// <summary>
    /// Raised by every CardsDirty assignment. ClearCards does not reset it.
    /// </summary>
    private int cardsVersion = 0;
    /// <summary>
    /// card version, meant to be something CardDefinitionManager can be instant dirty'd against without ruining save files.
    /// </summary>
    public static int CardsVersion
    {
        get
        {
            // Static so that caches can compare versions without holding the instance. Returns 0
            // when there is no valid instance.
            if( ProfileManager.ValidInstance() )
            {
                return ProfileManager.Instance.cardsVersion;
            }
            return 0;
        }
    }
    /// <summary>
    /// Write-only. Any assignment, true or false alike, bumps the version and so invalidates the
    /// per-type card caches and the expression map.
    /// </summary>
    public bool CardsDirty
    {
        set
        {
            cardsVersion++;
        }
    }
    #endregion

    /// <summary>
    /// Set when Connect or Time is sent. The ResponseTime handler subtracts the time elapsed since
    /// then from the server's stamp.
    /// </summary>
    private DateTime requestTimeStart;
        
    private Profile profile = new Profile();

    /// <summary>
    /// serverTime is the server clock at the moment localTime was taken, and GetServerTime
    /// extrapolates from this pair.
    /// </summary>
    private DateTime serverTime;
    private DateTime localTime;

    
    /// <summary>
    /// Resets the profile to a blank state before a fresh boot. It clears identity, profile, cards
    /// and change-tracking lists, inbox, cartel, chat, missions and most cached replies, and draws
    /// a new sessionRandom. WaitForInit calls it first, ahead of the Connect request.
    /// </summary>
    public void ClearCards()
    {
        profileID =     (MetaID)( string.Empty );
        sessionID =     (MetaID)( string.Empty );
        profileSecret = (MetaID)( string.Empty );
        profile = new Profile();

        cards = new List<MetaCard>();
        oldCards = new List<MetaCard>();
        newCards = new List<MetaCard>();
        deletedCards = new List<MetaCard>();
        modifiedCards = new List<MetaCard>();
        deltaCards = new List<MetaCard>();

        messages = new InboxStore();

        cartelOverviews = new List<MetaCartel>();
        cartelMembers = null;
        cartelMember = null;
        chatMessages = null;

        cartelChat = new MetaChatCache( false );
        globalChat = new MetaChatCache( false );
        privateChat = new MetaPrivateChatCache( false );

        missionStats = new List<MetaMissionStat>();
        cartelMissionStats = new List<MetaMissionStat>();
        NumPostBox = -1;
        CartelData = null;

        proceedPlayMission = null;
        proceedEndMission = null;

        analyticData = null;
        clientData = null;

        chatRoomID = null;
        profilePeek = null;

        troops = null;
        battleLog = null;

        DEPRECATED_randomSquad = null;
        profilePermutation = -1;

        lbPersonal = null;
        lbCartel = null;


        transferCode = null;
        rawRewards = null;

        // Random.value spans 0 to 1 inclusive, so this gives a string from "0" to "10000".
        sessionRandom = ( ( int )( UnityEngine.Random.value * 10000f ) ).ToString();

        // Creates, initialises and then points ServerDataManager at its server, in that order,
        // before any boot request goes through it.
        MonoSingletonAuto< ServerDataManager >.Create();
        MonoSingletonAuto< ServerDataManager >.Instance.Initialise();
        SetServer();
    }

    /// <summary>
    /// Groups keyed by name, plus their names in registration order. AllServerFileGroups hands out
    /// the ordered list itself.
    /// </summary>
    private Dictionary< string, ServerFileGroup > serverFileGroupMap = new Dictionary<string, ServerFileGroup>();
    private List< string > serverFileGroupIDs = new List< string >();

    public void AddServerFileGroup( string id, List< BootAction > bootActions )
    {
        // Replaces any group already stored under the same id.
        ServerFileGroup serverFileGroup = new ServerFileGroup( bootActions );
        serverFileGroupMap[ id ] = serverFileGroup;
        serverFileGroupIDs.AddUnique( id );
    }

    public ServerFileGroup GetServerFileGroup( string grp )
    {
        // The dictionary indexer throws KeyNotFoundException for an unregistered name.
        return serverFileGroupMap[ grp ];
    }

    /// <summary>
    /// Names of the groups WaitForInit loads, in order. WaitForInit iterates this directly, so it
    /// must be set before boot reaches the file stage.
    /// </summary>
    private List< string > bootFileGroups;
    public void SetBootFileGroups( List<string> groups )
    {
        bootFileGroups = groups;
    }

    public List< string > AllServerFileGroups()
    {
        return serverFileGroupIDs;
    }

    /// <summary>
    /// Clears every group's loaded flag so that the next RequestFiles_Async fetches and loads its
    /// files again.
    /// </summary>
    public void ResetBootFileGroups()
    {
        foreach( string grp in AllServerFileGroups() )
        {
            GetServerFileGroup( grp ).Reset();
        }
    }

    /// <summary>
    /// Handshake flag between request callbacks and WaitForInit. Each stage sets it false, queues
    /// its request and waits until a callback sets it true.
    /// </summary>
    public bool bootFlowResponse = false;
    /// <summary>
    /// Callback for the Connect, data-file hash and Profile stages, and for each file group's
    /// drain. It ignores its argument and reads ServerDataManager's error type. No error releases
    /// the waiting stage. A network error changes nothing, so the stage keeps waiting. Any other
    /// error sets ReportFailed, which makes WaitForInit stop.
    /// </summary>
    public void HandleServerBoot( bool error )
    {
        ServerDataManager.ServerErrorType type = MonoSingletonAuto< ServerDataManager >.Instance.GetErrorType();
        switch( type )
        {
        case ServerDataManager.ServerErrorType.None:
            bootFlowResponse = true;
        break;
        case ServerDataManager.ServerErrorType.NetworkError:
        break;
        default:
            logInStatus = LogInStatus.ReportFailed;
        break;
        }
    }
    /// <summary>
    /// Login-handler variant. Success releases the stage; Cancel and Error both set ReportFailed.
    /// </summary>
    public void HandleServerBoot( LoginHandler.LoginResult result )
    {
        if( result == LoginHandler.LoginResult.Success )
        {
            bootFlowResponse = true;
        }
        else
        {
            logInStatus = LogInStatus.ReportFailed;
        }
    }

    /// <summary>
    /// Boot coroutine. Each stage clears bootFlowResponse, queues its request and yields frame by
    /// frame until a callback sets the flag, and stops early once logInStatus becomes ReportFailed.
    /// The order is: connect, fetch data-file hashes, load each group named by SetBootFileGroups,
    /// log in, then fetch the profile. Finishing sets Complete, which Update turns into Ended.
    /// </summary>
    public IEnumerator WaitForInit()
    {
        ClearCards();
        logInStatus = LogInStatus.InProgress;

        {
            ZALVATIA.Utils.DebugTimeSpan span = new ZALVATIA.Utils.DebugTimeSpan( "[SDATA] RequestServerStatus" );
            bootFlowResponse = false;
            // The Connect reply also fills serverConnectData, and the request starts the clock
            // used by the ResponseTime handler.
            RequestServerStatus( HandleServerBoot );
            while( !bootFlowResponse ) { if( logInStatus == LogInStatus.ReportFailed ) { yield break; } yield return 0; }
            span.Log();
        }
        
        {
            ZALVATIA.Utils.DebugTimeSpan span = new ZALVATIA.Utils.DebugTimeSpan( "[SDATA] DataFileHashes" );
            bootFlowResponse = false;
            MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFileHashes( HandleServerBoot );
            while( !bootFlowResponse ) { if( logInStatus == LogInStatus.ReportFailed ) { yield break; } yield return 0; }
            span.Log();
        }

        // Each group waits on its own done/error pair instead of bootFlowResponse. An error ends
        // the coroutine without changing logInStatus here; that is left to HandleServerBoot, which
        // is passed in as the group's per-drain callback.
        foreach( string grp in bootFileGroups )
        {
            ZALVATIA.Utils.DebugTimeSpan span = new ZALVATIA.Utils.DebugTimeSpan( "[SDATA] LoadGameSpecificBootFiles " + grp );

            ProfileManager.ServerFileGroup group = GetServerFileGroup( grp );

            bool done = false;
            bool error = false;
            // StartCoroutine runs the group up to its first yield straight away, so an already
            // loaded group finishes and sets done before the loop below starts.
            StartCoroutine( group.RequestFiles_Async( HandleServerBoot, (bool err) => { done = true; error = err; } ) );
            while( !done ) { yield return null; }
            if( error ) { yield break; }
            
            span.Log();
        }
        
        {
            ZALVATIA.Utils.DebugTimeSpan span = new ZALVATIA.Utils.DebugTimeSpan( "[SDATA] LogIn" );
            bootFlowResponse = false;
            // LoginAsync reports through the LoginResult overload of HandleServerBoot. Without a
            // login handler it reports Error at once.
            LoginAsync( this.HandleServerBoot );
            while( !bootFlowResponse ) { if( logInStatus == LogInStatus.ReportFailed ) { yield break; } yield return 0; }
            span.Log();
        }

        {
            ZALVATIA.Utils.DebugTimeSpan span = new ZALVATIA.Utils.DebugTimeSpan( "[SDATA] Request Profile" );
            bootFlowResponse = false;
            // On success RequestProfile runs MetaConstsManager.ConcreteABTests before
            // HandleServerBoot releases this stage.
            RequestProfile( this.HandleServerBoot );
            while( !bootFlowResponse ) { if( logInStatus == LogInStatus.ReportFailed ) { yield break; } yield return 0; }
            span.Log();
        }

        logInStatus = LogInStatus.Complete;
    }

    /// <summary>
    /// Chooses the request's session value: the session ID once logged in, otherwise the profile
    /// ID, otherwise the literal "NewUser". sessionRandom is attached in every case.
    /// </summary>
    public void FillCardMessageRequest(CardMessageRequest cardMessageRequest)
    {
        if (sessionID.Valid())
        {
            cardMessageRequest.sessionID = (string)sessionID;
        }
        else
        {
            if (profileID.Valid())
            {
                cardMessageRequest.sessionID = (string)profileID;
            }
            else
            {
                cardMessageRequest.sessionID = "NewUser";
            }
        }
        cardMessageRequest.sessionRandom = sessionRandom;
    }

    /// <summary>
    /// Applies one server reply line, chosen by its integer "CID". Card replies go through AddCard
    /// or RemoveCard, which record the change lists, and then mark cards dirty so the caches
    /// rebuild. Other replies replace the matching cached state. Most payloads are JSON strings
    /// under "DataObject"; the cartel and time replies map the whole line instead. CIDs not listed
    /// here are ignored.
    /// </summary>
    public void HandleMessages( JsonData dataLine )
    {
        MetaMessageResponseID responseID = ( MetaMessageResponseID )( int )dataLine[ "CID" ];
        switch( responseID )
        {
            // generic responses

            case MetaMessageResponseID.ResponseCard:
            {
                MetaCard card = JsonMapper.ToObject<MetaCard>( (string)dataLine[ "DataObject" ] );
                AddCard( card );
                this.CardsDirty = true;
            }
            break;
            // A batch marks cards dirty once, after all of its cards have been applied.
            case MetaMessageResponseID.ResponseCards:
            {
                List<MetaCard> cards = JsonMapper.ToObject<List<MetaCard>>( (string)dataLine[ "DataObject" ] );
                foreach( MetaCard card in cards )
                {
                    AddCard( card );
                }
                this.CardsDirty = true;
            }
            break;
            case MetaMessageResponseID.ResponseMessages:
            {
                string messageJSON = (string)dataLine[ "DataObject" ];
                List<MetaMessage> messages = JsonMapper.ToObject<List<MetaMessage>>( messageJSON );
                foreach( MetaMessage message in messages )
                {
                    AddMessage( message );
                }
            }
            break;
            case MetaMessageResponseID.ResponseRemoveCard:
            {
                // RemoveCard ignores an unknown IID, but the version is still bumped below.
                CardMessageInternalID removeID = JsonMapper.ToObject< CardMessageInternalID >( (string)dataLine[ "DataObject" ] );
                RemoveCard( removeID.IID );
                this.CardsDirty = true;
            }
            break;

            // cartel responses
            
            case MetaMessageResponseID.ResponseCartelOverview:
            {
                //Fix for the Cartel list not properly clearing
                CardMessageResponseCartelOverview cardMessageResponse = JsonMapper.ToObject<CardMessageResponseCartelOverview>( dataLine.ToJson() );
                // A null Cartels array makes the overview list itself null, so callers of
                // GetCartelOverviews must handle null as well as an empty list.
                if( cardMessageResponse.Cartels == null )
                {
                    cartelOverviews = null;
                }
                else
                {
                    cartelOverviews = new List< MetaCartel >( cardMessageResponse.Cartels );
                }
            }
            break;
            case MetaMessageResponseID.ResponseCartel:
            {
                CardMessageResponseCartel cardMessageResponse = JsonMapper.ToObject< CardMessageResponseCartel >( dataLine.ToJson() );
                cartelData = cardMessageResponse.CartelData;
            }
            break;
            case MetaMessageResponseID.ResponseCartelMembers:
            {
                CardMessageResponseCartelMembers cardMessageResponse = JsonMapper.ToObject< CardMessageResponseCartelMembers >( dataLine.ToJson() );
                // The members are copied into a new list. A null Members array would make the List
                // constructor throw ArgumentNullException.
                cartelMembers = new List< MetaCartelMember >( cardMessageResponse.Members );
            }
            break;
            case MetaMessageResponseID.ResponseChatMessage:
            {
                string json = (string)dataLine[ "DataObject" ];
                List<MetaChatMessage> messages = JsonMapper.ToObject<List<MetaChatMessage>>(json);
                chatMessages = messages;
            }
            break;

            // player responses

            case MetaMessageResponseID.ResponseProfile:
            {
                string profileData = (string)dataLine[ "DataObject" ];
                profile = JsonMapper.ToObject<Profile>(profileData);
            }
            break;
            case MetaMessageResponseID.ResponseTroops:
            {
                string json = (string)dataLine[ "DataObject" ];
                troops = JsonMapper.ToObject<MetaTroops>(json);
            }
            break;
            case MetaMessageResponseID.ResponseBattleLog:
            {
                string json = (string)dataLine[ "DataObject" ];
                if( json == "null" )
                {
                    // this is a small hack, as there are no battlelogs, it just returns
                    // an empty property, but still counts as an array, so jsonmapper likes
                    // to throw an exception. 
                    battleLog = null;
                }
                else
                {
                    battleLog = JsonMapper.ToObject<List<MetaBattleLog>>(json);
                }
            }
            break;
            
            // server bookkeeping responses

            case MetaMessageResponseID.ResponseTime:
                // Estimates the server time at the moment of the reply as the server's stamp minus
                // the whole round trip since requestTimeStart. Example: sent at local 10:00:00 and
                // handled at 10:00:02 with a stamp of 12:00:05, this gives serverTime 12:00:03
                // against localTime 10:00:02. GetServerTime then adds the local time elapsed
                // since.
                TimeSpan timetaken = DateTime.UtcNow - requestTimeStart;
                CardMessageResponseServerTime stTimeData = JsonMapper.ToObject< CardMessageResponseServerTime >( dataLine.ToJson() );
                serverTime = new ServerTime( stTimeData.Time ).Time();
                localTime = DateTime.UtcNow;
                serverTime -= timetaken;
                break;

            // mission responses

            case MetaMessageResponseID.ResponseMetaMissionStats:
            {
                string json = (string)dataLine[ "DataObject" ];
                // Stored or replaced by hash through AddMissionStats.
                MetaMissionStat metaMissionStats = JsonMapper.ToObject<MetaMissionStat>(json);
                AddMissionStats(metaMissionStats);
            }
            break;
            case MetaMessageResponseID.ResponseRawRewards:
            {
                string json = (string)dataLine[ "DataObject" ];
                rawRewards = JsonMapper.ToObject<MetaRawRewards>(json);
            }
            break;
            case MetaMessageResponseID.ResponseCommand:
            {
                string messageName = (string)dataLine[ "DataObject" ];
                if( messageName == "CAMSD" ) // clear all mission stats data
                {
                    RemoveMissionStats( true, true );
                }
                else if( messageName == "CASMSD" ) // clear single mission stats data
                {
                    RemoveMissionStats( true, false );
                }
                else if( messageName == "CACMSD" ) // clear cartel mission stats data
                {
                    RemoveMissionStats( false, true );
                }
            }
            break;

            // session bookkeeping responses
            
            case MetaMessageResponseID.ResponseOpen:
            {
                // The nonce is checked only once a session exists, so before login any nonce is
                // accepted. A failed check throws a plain Exception out of HandleMessages.
                CardMessageResponseOpen crOpen = JsonMapper.ToObject< CardMessageResponseOpen >( dataLine.ToJson() );

                // if we have a session, check on the nonce
                if( sessionID != (MetaID)( string.Empty ) )
                {
                    if( !MonoSingletonAuto<ServerDataManager>.Instance.CheckRecMsgNonce( crOpen.nonce ) )
                    {
                        throw new Exception();
                    }
                }
            }
            break;
        }
    }

    #region Messages To Server

    /// <summary>
    /// First boot request. It sends the client version, device model and country, and the reply's
    /// DataObject becomes serverConnectData. Like RequestServerTime, it sets requestTimeStart.
    /// </summary>
    private void RequestServerStatus( ServerDataManager.ServerResponseDel del)
    {
        requestTimeStart = DateTime.UtcNow;
        string[] strs = new string[] { ClientVersion, ZALVATIAAnalyticsManager.GetDeviceModel(), ZALVATIAAnalyticsManager.GetCountry() };

        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Connect", new CardMessageMulti(strs), del, (JsonData dataLine) => 
        {
            string json = (string)dataLine["DataObject"];
            serverConnectData = JsonMapper.ToObject<MetaConnectData>(json);
        });
    }
    
    /// <summary>
    /// Logs in to an existing profile. The strings are client version, an empty slot, device model,
    /// country, social account ID and auth provider; the int carries the tweak version; the single
    /// MetaID is the stored profileSecret. The reply sets sessionID and analID from its first two
    /// strings. Its first int goes to ServerDataManager as the message nonce that ResponseOpen
    /// later checks.
    /// </summary>
    private void RequestLogIn2(string GameCentreID, string provider, ServerDataManager.ServerResponseDel del)
    {
        string[] strs = new string[1 + 5] 
        { 
            ClientVersion, 
            string.Empty,
            ZALVATIAAnalyticsManager.GetDeviceModel(), 
            ZALVATIAAnalyticsManager.GetCountry(), 
            GameCentreID,
            provider
        };
        int[] ints = new int[1] { MetaConstsManager.metaConsts.tweakVersion };

        MetaID[] MetaIDs = new MetaID[1] { profileSecret };
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LogIn", new CardMessageMulti(strs, ints, MetaIDs), del, (JsonData dataLine) => 
        {
            CardMessageResponseGeneric cmrg = JsonMapper.ToObject< CardMessageResponseGeneric >( dataLine.ToJson() );
            sessionID = (MetaID)cmrg.Strs[0];
            analID = (MetaID)cmrg.Strs[1];
            MonoSingletonAuto<ServerDataManager>.Instance.SetMsgNonce( cmrg.Ints[ 0 ] );
        });
    }

    /// <summary>
    /// Creates a profile with an empty name and the same device fields as login, plus the tweak
    /// version and beta-build flag as ints. The reply's four strings set profileID, sessionID,
    /// profileSecret and analID in that order, and its first int becomes the message nonce. SaveUID
    /// then stores the new ID and secret so a later LoadUID finds them. The social login handler
    /// also uses this request for its recover path.
    /// </summary>
    private void RequestCreateProfile2(string GameCentreID, string provider, ServerDataManager.ServerResponseDel del)
    {
        MetaUTF8String name = new MetaUTF8String( string.Empty );
        string[] strs = new string[]
        { 
            ClientVersion,
            name.SendString(),
            ZALVATIAAnalyticsManager.GetDeviceModel(),
            ZALVATIAAnalyticsManager.GetCountry(), 
            GameCentreID,
            provider
        };

        int[] ints = new int[] { MetaConstsManager.metaConsts.tweakVersion, DeviceSettings.BetaBuild };

        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CreateProfile", new CardMessageMulti(strs, ints), del, (JsonData dataLine) => 
        {
            CardMessageResponseGeneric cmrg = JsonMapper.ToObject< CardMessageResponseGeneric >( dataLine.ToJson() );
            profileID = (MetaID)cmrg.Strs[0];
            sessionID = (MetaID)cmrg.Strs[1];
            profileSecret = (MetaID)cmrg.Strs[2];
            analID = (MetaID)cmrg.Strs[3];
            MonoSingletonAuto<ServerDataManager>.Instance.SetMsgNonce( cmrg.Ints[ 0 ] );


            //Recovery code so we can get old profiles onto game center / google play storage
            MonoSingletonAuto<ServerDataManager>.Instance.SaveUID( profileID, profileSecret );
        });
    }

    /// <summary>
    /// Asks which ProfilePermutationEnum case applies to this social account and profile. The
    /// reply's first int is stored in profilePermutation.
    /// </summary>
    public void RequestQueryGameCentre2( string GameCentreID, string provider, ServerDataManager.ServerResponseDel del )
    {
        string[] strs = new string[ 2 ] { GameCentreID, provider };
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "QueryGameCentre", new CardMessageMulti( strs ), del, ( JsonData dataLine ) =>
        {
            CardMessageResponseGeneric cmrg = JsonMapper.ToObject< CardMessageResponseGeneric >( dataLine.ToJson() );
            profilePermutation = cmrg.Ints[ 0 ];
        } );
    }

    public void RequestServerTime(ServerDataManager.ServerResponseDel del)
    {
        // Restarts the round-trip clock so the ResponseTime handler subtracts this request's
        // delay.
        requestTimeStart = DateTime.UtcNow;
        
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Time", new CardMessageEmpty(), del);
    }
    public void RequestProfile(ServerDataManager.ServerResponseDel del)
    {
        // Delegates combined with += run in the order they were added, so ConcreteABTests runs on
        // success before the caller's callback.
        ServerDataManager.ServerResponseDel wrapperResponseHandler = ( bool err ) => { if( !err ) { MetaConstsManager.ConcreteABTests(); } };
        wrapperResponseHandler += del;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Profile", new CardMessageEmpty(), wrapperResponseHandler );
    }
    public void RequestProfileRename(string name, ServerDataManager.ServerResponseDel del)
    {
        MetaUTF8String metaName = new MetaUTF8String(name);
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ProfileRename", new CardMessageMulti(metaName.SendString()), del);
    }
    public void RequestProfileRegisterFB( string FBID, ServerDataManager.ServerResponseDel del )
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "RegisterFB", new CardMessageMulti( FBID ), del );
    }
    public void RequestGetCards(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("GetCards", new CardMessageEmpty(), del);
    }

    public void RequestPeekProfile(MetaID profileID, ServerDataManager.ServerResponseDel del)
    {
        // The peeked profile replaces profilePeek and has its cards unpacked when the reply is
        // parsed.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ProfilePeek", new CardMessageMulti(profileID), del, (JsonData dataLine) =>
        {
            profilePeek = JsonMapper.ToObject<MetaProfilePeek>((string)dataLine["DataObject"]);
            profilePeek.UnpackCards();
        });
    }
    public void RequestGetClientData(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick( "GetClientData2Q", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            CardMessageResponseGeneric cmrg = JsonMapper.ToObject< CardMessageResponseGeneric >( dataLine.ToJson() );
            clientData = cmrg.Strs;
        });
    }
    public void RequestSetClientData(string[] data, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick( "SetClientData2Q", new CardMessageMulti(data), del );
    }
    public void RequestRedeemInvite(string inviteCode, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RedeemInvite", new CardMessageMulti(inviteCode), del);
    }
    public void RequestSellTree(int treeIndex, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "SellTree", new CardMessageMulti(treeIndex), del );
    }
    
    // transfer code stuff
    
    public void RequestGenerateCode(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("GenerateCode", new CardMessageEmpty(), del, (JsonData dataLine) => 
        {
            transferCode = JsonMapper.ToObject<MetaTransferCode>((string)dataLine["DataObject"]);
        });
    }
    public void RequestVerifyCode(string code, string GameCentreID, string provider, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto< ServerDataManager >.Instance.AddMessage( "VerifyCode", new CardMessageMulti( new string[] { code, GameCentreID, provider } ), del, ( JsonData dataLine ) =>
        {
            profilePeek = JsonMapper.ToObject< MetaProfilePeek >( (string)dataLine[ "DataObject" ] );
        } );
    }
    public void RequestTransferProfile(string code, string GameCentreID, string provider, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto< ServerDataManager >.Instance.AddMessage( "TransferProfile", new CardMessageMulti( new string[] { code, GameCentreID, provider } ), del, ( JsonData dataLine ) =>
        {
            transferCode = JsonMapper.ToObject< MetaTransferCode >( (string)dataLine[ "DataObject" ] );
        } );
    }

    //Notifications
    public void RequestRegisterNotifications(int notifFlags, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RegisterNotifications", new CardMessageMulti(notifFlags), del);
    }
    // CARD MANIPULATION FUNCTIONS
    public void RequestLevelUp(MetaID internalID, int numLevels, bool immediate, ServerDataManager.ServerResponseDel del)
    {
        // Ints are sent as [immediate flag, numLevels], with the card's ID as the only MetaID.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LevelUp", new CardMessageMulti(new string[] { }, new int[] { immediate ? 1 : 0, numLevels }, new MetaID[] { internalID }), del);
    }
    public void RequestFinishLevelUp(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("FinishLevelUp", new CardMessageMulti(internalID), del);
    }
    public void RequestLevelUpSpecific(MetaID internalID, MetaID[] consumeIDs, bool immediate, ServerDataManager.ServerResponseDel del)
    {
        // The target ID goes first, followed by the IDs of the cards to consume, all in one MetaID
        // array.
        List<MetaID> metaIds = new List<MetaID>();
        metaIds.Add(internalID);
        metaIds.AddRange(consumeIDs);
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LevelUpSpecific", new CardMessageMulti(new string[] { }, new int[] { immediate ? 1 : 0 }, metaIds.ToArray()), del);
    }
    public void RequestMoveItems(MetaMultiMove[] metaMultiMove, ServerDataManager.ServerResponseDel del)
    {
        // The whole move list is serialised into a single JSON string.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("MoveItems", new CardMessageMulti(JsonMapper.ToJson(metaMultiMove)), del);
    }
    public void RequestSellCards(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("SellCards", new CardMessageMulti(internalIDs), del);
    }
    public void RequestCollectRewards(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CollectRewards", new CardMessageMulti(internalIDs), del);
    }

    //Buff
    public void RequestPrestige(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Prestige", new CardMessageMulti(internalID), del);
    }
    public void RequestSpinBuff(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("BuffSpin", new CardMessageMulti(internalID), del);
    }
    
    //Barracks
    public void RequestUseBarracks(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("UseBarracks", new CardMessageMulti(internalID), del);
    }
    public void RequestPickSquad( string friendlyID, ServerDataManager.ServerResponseDel del )
    {
        MonoSingletonAuto< ServerDataManager >.Instance.AddMessage( "PickSquad", new CardMessageMulti( friendlyID ), del );
    }
    public void RequestCoolBarracks( MetaID internalID, ServerDataManager.ServerResponseDel del )
    {
        MonoSingletonAuto< ServerDataManager >.Instance.AddMessage( "CoolBarracks", new CardMessageMulti( internalID ), del );
    }
    public void RequestGoldBarracks( MetaID internalID, ServerDataManager.ServerResponseDel del )
    {
        MonoSingletonAuto< ServerDataManager >.Instance.AddMessage( "GoldBarracks", new CardMessageMulti( internalID ), del );
    }
    
    // Building Cards
    public void RequestStartBuilding(string friendlyID, int gridX, int gridY, int angle, ServerDataManager.ServerResponseDel del)
    {
        // Grid position and rotation are sent as ints in the order x, y, angle.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("StartBuilding", new CardMessageMulti(friendlyID, new int[] { gridX, gridY, angle }), del);
    }
    public void RequestMoveLand(int[] gridXYHs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("MoveLand", new CardMessageMulti(gridXYHs), del);
    }
    public void RequestCollectCommodity(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CollectCommodity", new CardMessageMulti(internalIDs), del);
    }
    
    public void RequestUncoverArch(int[] gridXYs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("UncoverArch", new CardMessageMulti(gridXYs), del);
    }
    
    public void RequestAttachConsumable(MetaID internalID, string[] friendlyIDs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("AssignConsumable2", new CardMessageMulti( internalID, friendlyIDs ), del);
    }
    public void RequestAttachIIDs(MetaID internalID, MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("AssignIIDs", new CardMessageMulti(internalID, internalIDs), del);
    }
    
    public void RequestSpinBuildBuff(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("SpinBuildBuff", new CardMessageMulti(internalID), del);
    }

    public void RequestOverload(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Overload", new CardMessageMulti(internalID), del);
    }

    /// <summary>
    /// 0-15 directions and distance of path movement to move attached
    /// paths
    /// </summary>
    public void RequestMovePaths(int[] paths, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("MovePaths", new CardMessageMulti(paths), del);
    }

    public void RequestPurchaseItem(string itemID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseItem", new CardMessageMulti(itemID), del);
    }

    #region App Store
    public void RequestPurchasePreValidate(string productId, string currency, string formattedPrice, int quantity, ServerDataManager.ServerResponseDel del)
    {
        // The strings are product ID, currency and displayed price; quantity goes as the int.
        string[] str = new string[3] { productId, currency, formattedPrice };
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchasePreValidate", new CardMessageMulti(str, quantity), del);
    }

    /// <summary>
    /// Each store validation request sends that store's receipt fields as strings, followed by
    /// offerUID.
    /// </summary>
    public void RequestPurchaseValidateApple3(string receipt, string offerUID, string JSONData, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseValidateApple3", new CardMessageMulti( new string[] { receipt, offerUID, JSONData } ), del);
    }

    public void RequestRetryPurchaseValidateApple(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "PurchaseValidateApple", new CardMessageEmpty(), del );
    }

    public void RequestPurchaseValidateGoogle(string sig, string msg, string offerUID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "PurchaseValidateGoogle", new CardMessageMulti( new string[] { sig,msg,offerUID }), del);
    }

    public void RequestPurchaseValidateAmazon(string userId, string receiptId, string offerUID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "PurchaseValidateAmazon", new CardMessageMulti( new string[] { userId, receiptId, offerUID }), del);
    }
    #endregion

    // MISSION FUNCTIONS

    public void RequestAllMissionData(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("AllMissionDataQ", new CardMessageMulti(), del);
    }
    public void RequestMissionData(string[] hashes, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("MissionDataQ", new CardMessageMulti(hashes), del);
    }
    public void RequestStartMission(string missionHash, string JSONData, ServerDataManager.ServerResponseDel del )
    {
        // Cleared before sending, so a caller polling ProceedPlayMission sees null until the reply
        // is parsed.
        proceedPlayMission = null;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "StartMission", new CardMessageMulti( new string[] { missionHash, JSONData } ), del, (JsonData dataLine) =>
        {
            proceedPlayMission = JsonMapper.ToObject< MetaProceedPlayMission >( (string)dataLine[ "DataObject" ] );
        });
    }
    public void RequestEndMission(MetaEndMissionData data, string JSONData, ServerDataManager.ServerResponseDel del)
    {
        // The end data is serialised to JSON and sent ahead of the extra JSON string.
        MonoSingletonAuto< ServerDataManager >.Instance.AddMessage( "EndMission3", new CardMessageMulti( new string[] {  JsonMapper.ToJson( data ), JSONData } ), del );
    }
    public void RequestCartelMissionData(string hashe, MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        // The reply replaces cartelMissionStats as a whole.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelMDQ", new CardMessageMulti(hashe, internalIDs), del, (JsonData dataLine) =>
        {
            cartelMissionStats = JsonMapper.ToObject<List<MetaMissionStat>>( (string)dataLine[ "DataObject" ] );
        });
    }

    public void deprecated_RequestPvEShufflePath(ServerDataManager.ServerResponseDel del)
    {
        throw new System.Exception("Removed");
    }

    // POST BOX FUNCTIONS
    
    public void RequestPostBox(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PostBox", new CardMessageEmpty(), del);
    }
    public void RequestGlobalPost(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("GlobalPostBoxQ", new CardMessageEmpty(), del);
    }
    public void RequestPostBoxNum(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PostBoxNumQ", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            CardMessageResponseGeneric cmrg = JsonMapper.ToObject< CardMessageResponseGeneric >( dataLine.ToJson() );
            NumPostBox = cmrg.Ints[ 0 ];
        });
    }
    public void RequestActionPost(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        // On success the wrapper removes the posts from the inbox. Because it is added before del,
        // the caller's callback already sees them gone; on error nothing is removed.
        ServerDataManager.ServerResponseDel wrapperResponseHandler = (bool err) =>
        {
            if (!err)
            {
                //Hide post
                foreach (MetaID id in internalIDs)
                {
                    RemoveMessage(id);
                }
            }
        };
        wrapperResponseHandler += del;

        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ActionPost", new CardMessageMulti(internalIDs), wrapperResponseHandler);
    }
    public void RequestDismissPost(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        // Works the same way as RequestActionPost, but for the DismissPost message.
        ServerDataManager.ServerResponseDel wrapperResponseHandler = (bool err) =>
        {
            if (!err)
            {
                //Hide post
                foreach (MetaID id in internalIDs)
                {
                    RemoveMessage(id);
                }
            }
        };
        wrapperResponseHandler += del;
        
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DismissPost", new CardMessageMulti(internalIDs), wrapperResponseHandler );
    }
    public void RequestReadPost(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
    {
        // On success each post is stamped with the current estimated server time as its opened
        // date, before del runs.
        ServerDataManager.ServerResponseDel wrapperResponseHandler = ( bool err ) =>
        {
            if( !err )
            {
                //Mark post as opened
                foreach( MetaID id in internalIDs )
                {
                    FindMessage( id ).OpenedDate = new ServerTime( GetServerTime() );
                }
            }
        };
        wrapperResponseHandler += del;
        
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "ReadPost", new CardMessageMulti( internalIDs ), wrapperResponseHandler );
    }

    // CARTEL FUNCTIONS

    public void RequestCartelChatPutNew(string[] strs, ServerDataManager.ServerResponseDel del)
    {
        // Each chat line is re-encoded through MetaUTF8String before sending.
        List<string> metaStrs = new List<string>();
        foreach (string str in strs)
        {
            metaStrs.Add(new MetaUTF8String(str).SendString());
        }
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatPut2", new CardMessageMulti(metaStrs.ToArray()), del);
    }
    public void RequestCartelChatGetAll(int numMessages, ServerDataManager.ServerResponseDel del)
    {
        // Sends the cartel cache's chatHash with the message count and merges the reply into
        // cartelChat through DeltaChatMessages.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelChatGetAllQ", new CardMessageMulti(cartelChat.chatHash, numMessages), del, (JsonData dataLine) =>
        {
            MetaChatMessageAll metaChatMessages = JsonMapper.ToObject<MetaChatMessageAll>( (string)dataLine["DataObject"] );
            cartelChat.DeltaChatMessages(metaChatMessages);
        });
    }

    public void RequestCartelUpdateChat(MetaID[] messageInternalIDs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatGetItems", new CardMessageMulti(messageInternalIDs), del);
    }

    public void RequestCreateCartel2(string name, string motto, int icon, MetaCartel.Accessibility access, int minTrophies, ServerDataManager.ServerResponseDel del)
    {
        // Name and motto are encoded with MetaUTF8String.Encode; icon, access level and minimum
        // trophies go as ints in that order.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CreateCartel2", new CardMessageMulti(new string[] { MetaUTF8String.Encode( name ), MetaUTF8String.Encode( motto ) }, new int[] { icon, (int)access, minTrophies }), del);
    }

    public void RequestChangeCartelDetails2(string motto, int icon, MetaCartel.Accessibility access, int minTrophies, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChangeCartelDetails2", new CardMessageMulti(MetaUTF8String.Encode(motto), new int[] { icon, (int)access, minTrophies }), del);
    }

    public void RequestFindRandomCartels(int numToReturn, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RandomCartels", new CardMessageMulti(numToReturn), del);
    }

    public void RequestSearchCartel(string name, int numToReturn, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelSearch2", new CardMessageMulti(MetaUTF8String.Encode(name), numToReturn), del);
    }
    
    public void RequestLeaveCartel(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LeaveCartel", new CardMessageEmpty(), del);
    }

    public void RequestJoinCartel(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("JoinCartel", new CardMessageMulti(internalID), del);
    }

    public void RequestRequestJoinCartel(MetaID internalID, string requestMessage, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatRequestJoin", new CardMessageMulti(internalID, MetaUTF8String.Encode(requestMessage)), del);
    }

    public void RequestCartelData(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelDataQ", new CardMessageMulti(internalID), del);
    }

    public void RequestCartelMembers(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelMembers", new CardMessageMulti(internalID), del);
    }

    public void RequestCartelMember(ServerDataManager.ServerResponseDel del)
    {
        // Both the CartelMemberQ and CartelMemberUpdate replies replace cartelMember.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelMemberQ", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            cartelMember = JsonMapper.ToObject<MetaCartelMember>((string)dataLine["DataObject"]);
        });
    }

    public void RequestCartelMemberUpdate(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelMemberUpdate", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            cartelMember = JsonMapper.ToObject<MetaCartelMember>((string)dataLine["DataObject"]);
        });
    }

    public void RequestChangeCartelMemberRank(MetaID internalID, MetaCartelRank rank, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChangeCartelMemberRank", new CardMessageMulti(internalID, (int)rank), del);
    }

    public void RequestCartelInviteMember(MetaID profileID, string inviteMessage, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelInviteMember", new CardMessageMulti(profileID, MetaUTF8String.Encode(inviteMessage)), del);
    }

    public void RequestActionJoinCartelRequest(MetaID internalID, bool accept, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelActionRequest", new CardMessageMulti(internalID, accept ? 1 : 0), del);
    }

    public void DEPRECATED_RequestFillCardRequest(MetaID internalID, int requestIndex, ServerDataManager.ServerResponseDel del)
    {
        throw new MissingMethodException();
    }

    public void RequestCartelRequestTroops(string customMessage, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelRequestTroops", new CardMessageMulti(MetaUTF8String.Encode(customMessage)), del);
    }

    public void RequestCartelDonateTroops(MetaID internalID, string[] troopFIDs, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelDonateTroops", new CardMessageMulti(internalID, troopFIDs), del);
    }
    
    public void RequestCartelMotdPut(string msg, ServerDataManager.ServerResponseDel del)
    {
        string cleanMsg = new MetaUTF8String(msg).SendString();
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelMotdPut", new CardMessageMulti(cleanMsg), del);
    }
    #region pvp
    public void RequestPvPHeartBeat(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPHeartBeat", new CardMessageEmpty(), del);
    }
    public void RequestPvPGetTroopData(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPGetTroopData", new CardMessageEmpty(), del);
    }

    public void RequestPvPFindEnemy(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPFindEnemy", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            profilePeek = JsonMapper.ToObject<MetaProfilePeek>((string)dataLine["DataObject"]);
            profilePeek.UnpackCards();
        });
    }

    public void RequestPvPRevengeEnemy( MetaBattleLog blEntry, ServerDataManager.ServerResponseDel del )
    {
        // Identifies the fight by the entry's raw time stamp. The entry is marked Revenged only
        // when the reply is parsed.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPRevengeEnemy", new CardMessageMulti(blEntry.TimeStamp.RawString()), del, (JsonData dataLine) => 
        {
            profilePeek = JsonMapper.ToObject<MetaProfilePeek>((string)dataLine["DataObject"]);
            profilePeek.UnpackCards();
            blEntry.Revenged = true;
        });
    }

    public void RequestPvPShufflePath(ServerDataManager.ServerResponseDel del)
    {
        throw new System.Exception("Removed");
    }
    public void RequestPvPAttackStart(string JSONData, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPAttackStart", new CardMessageMulti(JSONData), del);
    }
    public void RequestPvPAttackEnd(MetaEndMissionData data, string JSONData, ServerDataManager.ServerResponseDel del)
    {
        // Cleared first, so null means the PvPAttackEnd2 reply has not been parsed yet.
        proceedEndMission = null;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPAttackEnd2", new CardMessageMulti(new string[] { JsonMapper.ToJson(data), JSONData }), del, (JsonData dataLine) =>
        {
            proceedEndMission = JsonMapper.ToObject<MetaProceedEndMission>((string)dataLine["DataObject"]);
        });
    }
    #endregion

    // AnalysticsManager Requests
    public void RequestLogGeneric(AnalyticsDataManager.EventMask eventID, string JSONData, ServerDataManager.ServerResponseDel del)
    {
        // Error events go through AddMessage as "Log"; every other event goes through
        // AddMessageQuick as "LogQ". Both carry the event ID and the JSON.
        switch (eventID)
        {
            case AnalyticsDataManager.EventMask.LogError:
                MonoSingletonAuto<ServerDataManager>.Instance.AddMessage( "Log", new CardMessageMulti( (int)eventID, JSONData ), del);
            break;
            default:
                MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick( "LogQ", new CardMessageMulti( (int)eventID, JSONData ), del);
            break;
        }
    }
    public void RequestLogValue(AnalyticsDataManager.EventMask eventID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LogValue", new CardMessageMulti((int)eventID), del);
    }

    // CHAT STUFF
    
    public void RequestFindChatRoom(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChatFindChatRoom", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            CardMessageResponseGeneric cmrg = JsonMapper.ToObject< CardMessageResponseGeneric >( dataLine.ToJson() );
            chatRoomID = (MetaID)cmrg.Strs[0];
        });
    }
    public void RequestGlobalChatPutNew(MetaID chatRoom, string[] strs, ServerDataManager.ServerResponseDel del)
    {
        List<string> metaStrs = new List<string>();
        foreach (string str in strs)
        {
            metaStrs.Add(new MetaUTF8String(str).SendString());
        }
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChatPut2", new CardMessageMulti(chatRoom, metaStrs.ToArray()), del);
    }
    public void RequestChatGetAll(MetaID chatRoom, int numMessages, ServerDataManager.ServerResponseDel del)
    {
        // Sends the global cache's chatHash, the message count and the room ID, then merges the
        // reply into globalChat.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("ChatGetAllQ", new CardMessageMulti(new string[1] { globalChat.chatHash }, new int[1] { numMessages }, new MetaID[1] { chatRoom }), del, (JsonData dataLine) =>
        {
            MetaChatMessageAll metaChatMessages = JsonMapper.ToObject<MetaChatMessageAll>((string)dataLine["DataObject"]);
            globalChat.DeltaChatMessages(metaChatMessages);
        });
    }
    public void RequestPrivateChatPutMessage(MetaID chatRoom, string[] strs, ServerDataManager.ServerResponseDel del)
    {
        List<string> metaStrs = new List<string>();
        foreach (string str in strs)
        {
            metaStrs.Add(new MetaUTF8String(str).SendString());
        }
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PrivateChatPutMessage", new CardMessageMulti(chatRoom, metaStrs.ToArray()), del);
    }
    public void RequestPrivateChatGetMessages(int numMessages, ServerDataManager.ServerResponseDel del)
    {
        // Uses privateChat's hash and merges the reply into privateChat.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PrivateChatGetMessagesQ", new CardMessageMulti(new string[1] { privateChat.chatHash }, new int[1] { numMessages }), del, (JsonData dataLine) =>
        {
            MetaChatMessageAll metaChatMessages = JsonMapper.ToObject<MetaChatMessageAll>((string)dataLine["DataObject"]);
            privateChat.DeltaChatMessages(metaChatMessages);
        });
    }

    public void RequestPrivateChatGetAllFriends(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PrivateChatGetAllFriendsQ", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            // Replies add friends to privateChat through AddFriends rather than replacing the
            // list.
            privateChat.AddFriends(JsonMapper.ToObject<List<MetaPrivateChatFriend>>( (string)dataLine["DataObject"] ));
        });
    }

    public void RequestPrivateChatGetFriends(List<MetaID> uids, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PrivateChatGetFriendsQ", new CardMessageMulti(uids.ToArray()), del, (JsonData dataLine) =>
        {
            privateChat.AddFriends(JsonMapper.ToObject<List<MetaPrivateChatFriend>>( (string)dataLine["DataObject"] ));
        });
    }

    public void RequestPrivateChatInviteFriend(MetaID uid, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PrivateChatInviteFriend", new CardMessageMulti(uid), del);
    }
    
    #region Leaderboards
    public void RequestPersonalLB(string lbName, ServerDataManager.ServerResponseDel del)
    {
        // Cleared first so that a caller can poll LBPersonal for the reply.
        lbPersonal = null;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PLBQ", new CardMessageMulti(lbName), del, (JsonData dataLine) =>
        {
            lbPersonal = JsonMapper.ToObject<MetaPersonalLB>((string)dataLine["DataObject"]);
        });
    }
    public void RequestCartelLB(string lbName, ServerDataManager.ServerResponseDel del)
    {
        lbCartel = null;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CLBQ", new CardMessageMulti(lbName), del, (JsonData dataLine) =>
        {
            lbCartel = JsonMapper.ToObject<MetaCartelLB>((string)dataLine["DataObject"]);
        });
    }

    public void RequestPersonalLeague(ServerDataManager.ServerResponseDel del)
    {
        // This reply also lands in lbPersonal, so LBPersonal holds whichever of this request and
        // RequestPersonalLB answered last.
        lbPersonal = null;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PersonalLeagueQ", new CardMessageEmpty(), del, (JsonData dataLine) =>
        {
            lbPersonal = JsonMapper.ToObject<MetaPersonalLB>((string)dataLine["DataObject"]);
        });
    }
    #endregion
        
    public void RequestPullGacha(string friendlyID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PullGacha", new CardMessageMulti(friendlyID), del);
    }

    public void RequestRainReward(int cashTotal, int specialTotal, ServerDataManager.ServerResponseDel del)
    {
        int[] values = new int[2] { cashTotal, specialTotal };

        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DailyReward", new CardMessageMulti(values), del);
    }
    public void RequestConstantReward(int rewardTypeIndex, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ConstantReward", new CardMessageMulti(rewardTypeIndex), del);
    }
    public void RequestConsumeOffer(string offerUID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ConsumeOffer", new CardMessageMulti(offerUID), del);
    }

    public void RequestQuestFinish(string questUID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("QuestFinish", new CardMessageMulti(questUID), del);
    }
    
    public void RequestDailyReward(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DailyReward", new CardMessageEmpty(), del);
    }
    public void RequestDailyStar(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DailyStar", new CardMessageEmpty(), del);
    }
    public void RequestRetentionReward(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RetentionReward", new CardMessageEmpty(), del);
    }
    public void RequestFreeGem(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("FreeGem", new CardMessageEmpty(), del);
    }
    public void RequestFreeSpeedup(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("FreeSpeedup", new CardMessageMulti(internalID), del);
    }
    public void RequestFreeCooldown(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("FreeCooldown", new CardMessageEmpty(), del);
    }
    public void RequestFreeXP(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("FreeXP", new CardMessageEmpty(), del);
    }
    public void RequestFreeAttackResourceBoost(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("FreeAttackBoost", new CardMessageEmpty(), del);
    }

    #region Debug Requests
    public void DebugRequestAddPost(bool card, string title, string body, string urlOrFriendly, string[] extras, bool autoAction, ServerDataManager.ServerResponseDel del)
    {
        List<string> temp = new List<string>();
        temp.Add(title);
        temp.Add(body);
        temp.Add(urlOrFriendly);
        temp.AddRange(extras);

        // The strings are title, body, URL or FID, then the extras; the ints are the card flag and
        // the auto-action flag.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugAddPost", new CardMessageMulti(temp.ToArray(), new int[2] { card ? 1 : 0, autoAction ? 1 : 0 }), del);
    }
    
    public void DebugRequestAddReward(string rewardString, ServerDataManager.ServerResponseDel del)
    {
        // Snapshots the cards first so that DeltaCards can report what the granted reward changed.
        SnapshotCards();
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugAddReward", new CardMessageMulti(rewardString), del);
    }
    public void DebugRequestTestFunction(string ip, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugTestFunction", new CardMessageMulti(ip), del);
    }
    public void DebugRequestTestFunction2(string ip, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugTestFunction2", new CardMessageMulti(ip), del);
    }
    public void DebugRequestAddReward(string[] rewardStrings, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugAddReward", new CardMessageMulti(rewardStrings), del);
    }
    public void DebugRequestDeleteCard(MetaID internalID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugRemoveCard", new CardMessageMulti(internalID), del);
    }
    public void DebugRequestRemoveAllCards(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugRemoveAllCards", new CardMessageEmpty(), del);
    }

    public void DebugRequestResetGameCentre(ServerDataManager.ServerResponseDel del)
    {
        // Resets the local permutation to Unknown (-1) straight away, before the server answers.
        profilePermutation = -1;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugResetGameCentre", new CardMessageEmpty(), del);
    }

    public void DebugRequestLevelUpSpecific(MetaID internalID, bool immediate, ServerDataManager.ServerResponseDel del)
    {
        // Builds a LevelUpSpecific request from owned cards. The target comes first, then, for
        // each levelUpCost entry, one owned card with that FID (the text before any ':') that has
        // not already been chosen. If any cost cannot be met it returns without sending, and del
        // is never called.
        MetaCard card = FindCard(internalID);
        CardDefinition cardDef = MonoSingletonAuto< CardDefinitionManager >.Instance.CardDefinition( card.FID );
        List< MetaCard > cardsConsumed = new List< MetaCard >();
        cardsConsumed.Add( card );
        foreach( string levelUpCost in cardDef.levelUpCost )
        {
            MetaCard foundCard = this.FindUpgradeCard( levelUpCost, cardsConsumed );
            if( foundCard == null )
            {
                return;
            }
            cardsConsumed.Add( foundCard );
        }
        // IDs keep the order they were chosen in, target first, matching what
        // RequestLevelUpSpecific sends.
        MetaID[] ids = cardsConsumed.Select( x => x.IID ).ToArray();
        MonoSingletonAuto< ServerDataManager >.Instance.AddMessage( "LevelUpSpecific", new CardMessageMulti( new string[] { }, new int[] { immediate ? 1 : 0 }, ids ), del );
    }
    public void DebugRequestResetAllMissions(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugResetAllMissions", new CardMessageEmpty(), del);
        // Clears the local mission stats immediately rather than waiting for the reply.
        missionStats = new List<MetaMissionStat>();
    }
    
    public void DebugRequestEmptyTroops(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugEmptyTroops", new CardMessageEmpty(), del);
    }
    
    public void DebugRequestPutAllPLB(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugPutAllPLB", new CardMessageEmpty(), del);
    }

    // cartel league leaderboard
    public void RequestCartelLeague(ServerDataManager.ServerResponseDel del)
    {
        throw new MissingMethodException();
    }

    public void RequestCartelLB( ServerDataManager.ServerResponseDel del )
    {
        throw new MissingMethodException();
    }

    public void RequestRankLB( ServerDataManager.ServerResponseDel del )
    {
        throw new MissingMethodException();
    }

    public void DebugRequestReportPvPState(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugReportPvPState", new CardMessageEmpty(), del);
    }

    public void DebugRequestPvPGetEnemy(string adminID, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugPvPGetEnemy", new CardMessageMulti(adminID), del, (JsonData dataLine) =>
        {
            profilePeek = JsonMapper.ToObject<MetaProfilePeek>((string)dataLine["DataObject"]);
            profilePeek.UnpackCards();
        });
    }

    #endregion
    #endregion
    
    // Need calling at least once per second to check on upgrade status....
    private void CheckUpgradeCards()
    {
        // Finishes upgrades locally. Each card whose timer is valid and has reached zero switches
        // to its definition's levelUpID, has LevelUpTime cleared, and gets the definition's
        // levelUpReward entries appended to its Rewards. The card version is bumped for each such
        // card, so the caches and expression map pick up the new FID. The edits happen in place on
        // the existing card objects and are not recorded in the change lists.
        foreach (MetaCard card in cards)
        {
            if ( card.ValidTimeTillUpgrade() && card.TimeTillUpgrade() == TimeSpan.Zero)
            {
                CardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(card.FID);
                CardsDirty = true;
                card.LevelUpTime = null;
                card.FID = cardDef.levelUpID;
                if (cardDef.levelUpReward != null)
                {
                    if (card.Rewards == null)
                    {
                        card.Rewards = cardDef.levelUpReward;
                    }
                    else
                    {
                        List<string> newRewards = new List<string>(card.Rewards);
                        newRewards.AddRange(cardDef.levelUpReward);
                        card.Rewards = newRewards.ToArray();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Server clock extrapolated from the last Time reply: serverTime plus the local UTC time
    /// elapsed since localTime. Before any Time reply both fields hold the default DateTime, so the
    /// result is the same instant as DateTime.UtcNow.
    /// </summary>
    public DateTime GetServerTime()
    {
        TimeSpan timeSinceServerTime = DateTime.UtcNow - localTime;
        return serverTime + timeSinceServerTime;
    }

    public string CreateTweakFileName()
    {
        // Joins "Tweak", the client version and ".JSON" into one string.
        return "Tweak" + ClientVersion + ".JSON";
    }

    public string GetName()
    {
        return profile.Name.ToString();
    }
    public MetaID GetUID()
    {
        return profileID;
    }
    public MetaID GetAnalID()
    {
        return analID;
    }
    public string GetFacebookID()
    {
        return profile.FaceBookID;
    }
    public int PersonalLeague()
    {
        // Returns the Value of the miscLeagueLevel card, or 0 when that card is not owned.
        MetaCard metaCard = FindCard( "miscLeagueLevel" );
        if( null != metaCard)
        {
            return metaCard.Value;
        }
        return 0;
    }
    public string InviteID()
    {
        return profile.InviteID;
    }
    public string AdminID()
    {
        return profile.AdminID;
    }
    public bool InviteUsed()
    {
        return profile.InviteUsed;
    }
    public bool HasBeatenTheBank()
    {
        return profile.DEPRECATED_BeatenTheBank;
    }
    public int IconLeaguePersonal()
    {
        return profile.DEPRECATED_IconLeaguePersonal;
    }
    public ServerTime HaloPersonal()
    {
        return profile.DEPRECATED_HaloPersonal;
    }
    public int RainDay()
    {
        return profile.DEPRECATED_RainDay;
    }
    public ServerTime RainLastTime()
    {
        return profile.DEPRECATED_RainLastTime;
    }
    public int InitialRewardIndex()
    {
        return profile.InitialRewardIndex;
    }
    public ServerTime InitialRewardTime()
    {
        return profile.InitialRewardTime;
    }
    public int ConstantRewardIndex()
    {
        return profile.ConstantRewardIndex;
    }
    public ServerTime ConstantRewardTime()
    {
        return profile.ConstantRewardTime;
    }
    public string[] ConsumedOffers()
    {
        return profile.ConsumedOffers;
    }
    public float Random()
    {
        return profile.Random;
    }
    /// <summary>
    /// Requests are allowed only after login has reached Ended and while ServerDataManager reports
    /// no fatal error.
    /// </summary>
    public bool SafeToRequest()
    {
        if( MonoSingletonAuto< ServerDataManager >.Instance.ServerErrorFatal() ) return false;
            
        if (logInStatus != ProfileManager.LogInStatus.Ended) return false;

        return true;
    }
    public List< MetaMessage > GetMessages( MetaMessage.InBoxGroup group )
    {
        return messages.GetMessages( ( int )group );
    }

    private void AddMessage( MetaMessage msg )
    {
        messages.AddMessage( msg );
    }
    private void RemoveMessage(MetaID uid)
    {
        messages.RemoveMessage(uid);
    }
    private MetaMessage FindMessage( MetaID uid )
    {
        return messages.FindMessage( uid );
    }
    
    /// <summary>
    /// Linear search by InternalID. A null list gives null.
    /// </summary>
    private MetaChatMessage FindChatMessage(List<MetaChatMessage> msgs, MetaID uid)
    {
        if (msgs == null)
        {
            return null;
        }
        foreach (MetaChatMessage msg in msgs)
        {
            if (msg.InternalID == uid)
            {
                return msg;
            }
        }
        return null;
    }

    #region Cards
    /// <summary>
    /// Returns the live list, not a copy. GetCards(type) and GetFriendlyCards, by contrast, build a
    /// fresh list on every call without using the per-type cache.
    /// </summary>
    public List< MetaCard > GetCards()
    {
        return cards;
    }
    public List<MetaCard> GetCards( string type )
    {
        List< MetaCard > cardsOfType = new List< MetaCard >();
        foreach( MetaCard card in cards )
        {
            if( card.Type() == type )
            {
                cardsOfType.Add( card );
            }
        }
        return cardsOfType;
    }
    public List<MetaCard> GetFriendlyCards( string friendlyID )
    {
        List< MetaCard > cardsOfType = new List< MetaCard >();
        foreach( MetaCard card in cards )
        {
            if( card.FID == friendlyID )
            {
                cardsOfType.Add( card );
            }
        }
        return cardsOfType;
    }

    /// <summary>
    /// Replaces any card with the same IID, or appends the card if it is new. The outer object is
    /// first replaced by a card parsed from its own J text. A replacement is recorded in
    /// modifiedCards and an addition in newCards, each as a MetaCard copy that DeltaCards and
    /// reward lists read later.
    /// </summary>
    void AddCard( MetaCard card )
    {
        card = JsonMapper.ToObject< MetaCard >( card.J );
        for( int i = 0; i < cards.Count; i++ )
        {
            if( cards[ i ].IID == card.IID )
            {
                cards[ i ] = card;
                modifiedCards.Add( new MetaCard( card ) );
                return;
            }
        }
        cards.Add( card );
        newCards.Add( new MetaCard( card ) );
    }
    /// <summary>
    /// Removes the first card with the IID and records a copy in deletedCards. An unknown IID is
    /// ignored.
    /// </summary>
    void RemoveCard( MetaID internalID )
    {
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].IID == internalID)
            {
                deletedCards.Add(new MetaCard(cards[i]));
                cards.RemoveAt(i);
                return;
            }
        }
    }

    #region Card List Changes
    // used for building reward list after a packet is dispatched to the server
    private List<MetaCard> oldCards = new List<MetaCard>();
    /// <summary>
    /// Cards added, removed or replaced since the last SnapshotCards. deltaCards is rebuilt on each
    /// DeltaCards call.
    /// </summary>
    private List<MetaCard> newCards = new List<MetaCard>();
    private List<MetaCard> deletedCards = new List<MetaCard>();
    private List<MetaCard> modifiedCards = new List<MetaCard>();
    private List<MetaCard> deltaCards = new List<MetaCard>();
    
    /// <summary>
    /// Copies every current card into oldCards and starts new empty change lists. Call it before
    /// sending a request whose card changes are to be reported.
    /// </summary>
    public void SnapshotCards()
    {
        // this destroys the records from the last run .... most recent one is all you want....
        oldCards = new List<MetaCard>();
        foreach( MetaCard card in cards )
        {
            oldCards.Add( new MetaCard( card ) );
        }
        newCards = new List<MetaCard>();
        deletedCards = new List<MetaCard>();
        modifiedCards = new List<MetaCard>();
        deltaCards = new List<MetaCard>();
    }
    /// <summary>
    /// Returns one entry per modified commodity card that existed at the last snapshot, with Value
    /// set to the new amount minus the old one. Example: gold at 1200 in the snapshot and 1500
    /// afterwards gives a delta of 300. Non-commodity cards and cards absent from the snapshot are
    /// left out. A card modified twice appears twice, each entry compared against the snapshot.
    /// </summary>
    public List<MetaCard> DeltaCards()
    {
        deltaCards = new List<MetaCard>();
        foreach( MetaCard modifiedCard in modifiedCards )
        {
            if( !modifiedCard.IsCommodityCard() )
            {
                continue;
            }

            MetaCard oldCard = FindIntIDInList( oldCards, modifiedCard.IID );
            if( oldCard == null )
            {
                continue;
            }

            MetaCard diff = new MetaCard(modifiedCard);
            diff.Value = modifiedCard.Value - oldCard.Value;
            deltaCards.Add(diff);
        }
        return deltaCards;
    }
    
    /// <summary>
    /// Linear search by IID. Returns null when nothing matches.
    /// </summary>
    public MetaCard FindCard( MetaID internalID )
    {
        for( int i = 0; i < cards.Count; i++ )
        {
            if( cards[ i ].IID == internalID )
            {
                return cards[ i ];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first card with the FID, so when several cards share an FID the earliest one in
    /// the list wins.
    /// </summary>
    public MetaCard FindCard(string friendlyID)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].FID == friendlyID)
            {
                return cards[i];
            }
        }
        return null;
    }

    private MetaCard FindIntIDInList(List<MetaCard> cards, MetaID internalID)
    {
        foreach (MetaCard card in cards)
        {
            if (card.IID == internalID)
            {
                return card;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first owned card whose FID matches the trimmed FID and that is not already in
    /// NotIn, so repeated calls can pick distinct cards to consume.
    /// </summary>
    public MetaCard FindUpgradeCard( string wantFID, List< MetaCard > NotIn )
    {
        wantFID = TrimFriendly( wantFID );
        foreach( MetaCard card in cards )
        {
            if( card.FID != wantFID )
            {
                continue;
            }

            if( NotIn.Contains( card ) )
            {
                continue;
            }

            return card;
        }
        return null;
    }

    /// <summary>
    /// Returns the text before the first ':', or the whole string when there is no colon. Example:
    /// "foo:2" gives "foo".
    /// </summary>
    private string TrimFriendly( string FID )
    {
        string[] splits = FID.Split(new char[] { ':' });
        return splits[0];
    }
    #endregion
    #endregion
        
    #region Mission
    /// <summary>
    /// Linear search by hash. Returns null when the list is null or nothing matches.
    /// </summary>
    public MetaMissionStat GetMissionStat( string hash )
    {
        if( missionStats == null )
            return null;

        foreach( MetaMissionStat missionStat in missionStats )
        {
            if( missionStat.Hash == hash )
            {
                return missionStat;
            }
        }
        return null;
    }
    /// <summary>
    /// Unlike GetMissionStat, a miss returns a new blank stat, and that stat is not added to the
    /// list.
    /// </summary>
    public MetaMissionStat GetMissionStatOrBlank( string hash )
    {
        foreach (MetaMissionStat missionStat in missionStats)
        {
            if (missionStat.Hash == hash)
            {
                return missionStat;
            }
        }
        return new MetaMissionStat();
    }
    /// <summary>
    /// Removes the stats of single missions, cartel missions or both, as the flags say. Matches are
    /// collected first and removed afterwards, because removing from missionStats inside its own
    /// foreach would throw. Stats whose hash has no mission data are kept.
    /// </summary>
    private void RemoveMissionStats( bool single, bool cartel )
    {
        List<MetaMissionStat> removeTheseStats = new List<MetaMissionStat>();
        foreach( MetaMissionStat missionStat in missionStats )
        {
            MetaMissionData missionData = MetaMissionsGlobalManager.Find( missionStat.Hash );
            if( null == missionData )
            {
                continue;
            }

            bool removeThis = false;
            if( cartel && missionData.IsCartel() )
            {
                removeThis = true;
            }
            if( single && missionData.IsSingle() )
            {
                removeThis = true;
            }

            if( removeThis )
            {
                removeTheseStats.Add( missionStat );
            }
        }

        foreach( MetaMissionStat stat in removeTheseStats )
        {
            missionStats.Remove( stat );
        }
    }
    /// <summary>
    /// Stores by hash: an existing stat with the same hash is replaced in place, otherwise the new
    /// one is appended.
    /// </summary>
    private void AddMissionStats(MetaMissionStat missionStat)
    {
        for( int i = 0; i < missionStats.Count; ++i )
        {
            if( missionStats[ i ].Hash == missionStat.Hash )
            {
                missionStats[ i ] = missionStat;
                return;
            }
        }
        
        missionStats.Add( missionStat );
    }
    #endregion

    #region commodityCards
    public int Commodity( string friendlyID )
    {
        // Returns the Value of the first card with that FID, or 0 when none is owned.
        MetaCard matchingCard = FindCard(friendlyID);
        if (matchingCard == null)
        {
            return 0;
        }
        return matchingCard.Value;
    }

    public int Gold()
    {
        return Commodity( "commodityGold" );
    }
    public int XP()
    {
        return Commodity( "commodityXP" );
    }

    /// <summary>
    /// Commodities held and storable, keyed by name without the "commodity" prefix (e.g. "Gold").
    /// </summary>
    public class CommoditySummary
    {
        public Dictionary<string, int> Stock = new Dictionary<string, int>();
        public Dictionary<string, int> Capacity = new Dictionary<string, int>();
    }
    /// <summary>
    /// Fills Stock from commodity card values and Capacity from each building's storage capacities,
    /// both keyed by name with "commodity" removed. Each addition goes on top of what
    /// MetaCommodityPerk.Value returns for that name from the dictionary so far. Buildings without
    /// a definition are skipped.
    /// </summary>
    public CommoditySummary GetCommoditySummary()
    {
        CommoditySummary summary = new CommoditySummary();
        foreach( MetaCard card in CommodityCards() )
        {
            string name = card.FID.Replace( "commodity", string.Empty );
            summary.Stock[ name ] = MetaCommodityPerk.Value( summary.Stock, name ) + card.Value;
        }
        foreach( MetaCard card in BuildingCards() )
        {
            BuildingCardDefinition def = BuildingCardDefinition.Definition( card );
            if( def == null ) continue;
            foreach( KeyValuePair<string, int> cap in def.GetStorageCapacities() )
            {
                string name = cap.Key.Replace( "commodity", string.Empty );
                summary.Capacity[ name ] = MetaCommodityPerk.Value( summary.Capacity, name ) + cap.Value;
            }
        }
        return summary;
    }
    #endregion

    /// <summary>
    /// Maps raw through a piecewise-linear table. It finds the i where from[i-1] &lt;= raw &lt;
    /// from[i] and interpolates between to[i-1] and to[i] using integer arithmetic. Example: from
    /// {0,10,20}, to {0,100,150} and raw 15 give 100 + 5*50/10 = 125. Values outside [from[0], last
    /// from), and tables with fewer than two entries, return raw unchanged, so raw 20 here stays
    /// 20. Only the shorter array's length is used.
    /// </summary>
    public int AttributeRemapValue(int raw, int[] from, int[] to)
    {
        int newValue = raw;
        int len = Mathf.Min(from.Length, to.Length);
        if (len >= 2)
        {
            for (int i = 1; i < len; i++)
            {
                if (raw >= from[i - 1] && raw < from[i])
                {
                    newValue = to[i - 1] + ((raw - from[i - 1]) * (to[i] - to[i - 1]) / (from[i] - from[i - 1]));
                    break;
                }
            }
        }
        return newValue;
    }

    public List<MetaCartel> GetCartelOverviews()
    {
        return cartelOverviews;
    }

    /// <summary>
    /// Returns -1 when no cartel data has been received.
    /// </summary>
    public int GetCartelIcon()
    {
        if( cartelData != null )
        {
            return cartelData.Icon;
        }
        return -1;
    }
    #region Login Handler

    private LoginHandler loginHandler;
    private ILoginDialogHandler dialogHandler;

    /// <summary>
    /// Creates the social login handler with LoginParams on the first call only, and clears the
    /// three error-notified flags at the same time.
    /// </summary>
    private void SetLoginHandler()
    {
        if( loginHandler == null )
        {
            {
                loginHandler = new LoginHandlerUnitySocial( this, LoginHandlerUnitySocial.LoginParams );
                ProfileError4Notified = false;
                ProfileError5Notified = false;
                ProfileError7Notified = false;
            }
        }
    }

    /// <summary>
    /// When one of these is true, the matching branch of the social login flow skips its dialog.
    /// The handler clears all three after a successful login.
    /// </summary>
    public bool ProfileError4Notified { get; set; }
    public bool ProfileError5Notified { get; set; }
    public bool ProfileError7Notified { get; set; }
    
    /// <summary>
    /// Returns the handler's auth provider string, or "A" when no handler exists.
    /// </summary>
    public string GetLoginHandlerAuthProvider()
    {
        if( loginHandler != null )
        {
            return loginHandler.AuthProvider;
        }
        return "A";
    }
    public string GetLoginHandlerKeyChainRecoveryKey()
    {
        if( loginHandler != null )
        {
            return loginHandler.GetKeyChainRecoveryKey();
        }
        return string.Empty;
    }
    public bool IsLoginHandlerExecuting()
    {
        if( loginHandler != null )
        {
            return loginHandler.IsExecuting;
        }
        return false;
    }
    /// <summary>
    /// Lets UI code show the login dialogs instead of native message boxes. ShowDialog1 and
    /// ShowDialog2 use it whenever it is set.
    /// </summary>
    public void SetDialogHandler( ILoginDialogHandler handler )
    {
        dialogHandler = handler;
    }
    #endregion

    /// <summary>
    /// Starts the login handler coroutine.  Script needs to check IsLoginHandlerExecuting flag to wait on login result.
    /// </summary>
    private void LoginAsync( LoginHandler.LoginDelegate del )
    {
        // Without a handler it reports Error synchronously instead of starting a coroutine.
        if( loginHandler != null )
        {
            StartCoroutine( loginHandler.Login( del ) );
        }
        else if( del != null )
        {
            del( LoginHandler.LoginResult.Error );
        }
    }

    public ProfilePermutationEnum GetProfilePermutationEnum()
    {
        // A plain cast, so -1 reads as Unknown and any number outside the enum passes through
        // unnamed.
        return (ProfilePermutationEnum)this.ProfilePermutation;
    }

    public bool IsProfileSecured()
    {
        // True for the five cases where the profile is linked, or where the auth account is linked
        // to this profile. It differs from DoesProfilePermutationInferSocialAccount by including
        // NoAuthAccountProfLinked and excluding AuthAccountLinkedProfNotLinked.
        ProfilePermutationEnum profilePerm = GetProfilePermutationEnum();
        switch( profilePerm )
        {
            case ProfilePermutationEnum.NoAuthAccountProfLinked:
            case ProfilePermutationEnum.AuthAccountJustLinkedToThisProf:
            case ProfilePermutationEnum.AuthAccountNotLinkedProfLinked:
            case ProfilePermutationEnum.AuthAccountLinkedToThisProf:
            case ProfilePermutationEnum.AuthAccountLinkedProfLinkedToOther:
                return true;
            default:
                return false;
        }
    }

    public bool IsProfileSecuredAgainstCurrentSocialAccount()
    {
        // True only in the two cases where the current auth account is linked to this very
        // profile.
        ProfilePermutationEnum profilePerm = GetProfilePermutationEnum();
        return ( profilePerm == ProfilePermutationEnum.AuthAccountJustLinkedToThisProf
                    || profilePerm == ProfilePermutationEnum.AuthAccountLinkedToThisProf );
    }

    public bool DoesProfilePermutationInferSocialAccount()
    {
        ProfilePermutationEnum profilePerm = GetProfilePermutationEnum();
        switch( profilePerm )
        {
            case ProfilePermutationEnum.AuthAccountJustLinkedToThisProf:
            case ProfilePermutationEnum.AuthAccountNotLinkedProfLinked:
            case ProfilePermutationEnum.AuthAccountLinkedProfNotLinked:
            case ProfilePermutationEnum.AuthAccountLinkedToThisProf:
            case ProfilePermutationEnum.AuthAccountLinkedProfLinkedToOther:
                return true;
            default:
                return false;
        }
    }

    public void ForceRestart()
    {
        // Puts login back to Stopped; Update moves it to InProgress on the next frame.
        logInStatus = LogInStatus.Stopped;
    }

    // Clear of the low bits, where each set bit switches one kind of notification off (bit 0: the
    // comeback reminders, 2: buildings, 3: squads, 7: research, 10: rewards).
    [Flags]
    public enum PushNotifIDMask
    {
        PlatformEnabled = 1 << 30,
        UserEnabled = 1 << 29,
    }

    /// <summary>
    /// Update moves Stopped to InProgress, Complete to Ended and ReportFailed to Failed. The other
    /// values change only when code outside Update sets them.
    /// </summary>
    public enum LogInStatus
    {
        Stopped,
        InProgress,
        Complete,
        Ended,
        Failed,
        ForceUpdate,
        UserCancel,

		ReportFailed,
        Initializing,
    }

    /// <summary>
    /// Values stored from the permutation query reply. Unknown (-1) matches the reset in
    /// ClearCards, and Unknown0 is the value each login handler run starts with.
    /// </summary>
    public enum ProfilePermutationEnum
    {
        Unknown = -1,
        Unknown0 = 0,
        NoAuthAccountProfNotLinked,
        NoAuthAccountProfLinked,
        AuthAccountJustLinkedToThisProf,
        AuthAccountNotLinkedProfLinked,
        AuthAccountLinkedProfNotLinked,
        AuthAccountLinkedToThisProf,
        AuthAccountLinkedProfLinkedToOther,
    }
    
    /// <summary>
    /// One boot step. funcEnum returns a file count for FileCount, and RequestFiles_Async runs
    /// funcLoad before it drains requested files.
    /// </summary>
    public struct BootAction
    {
        public Func<int> funcEnum;
        public Action funcLoad;
        public BootAction( Func<int> fe, Action fl )
        {
            funcEnum = fe;
            funcLoad = fl;
        }
    }

    /// <summary>
    /// Loads one boot group. Once the group has loaded without error, the loaded flag makes later
    /// RequestFiles_Async calls skip all work and report success; Reset clears the flag.
    /// </summary>
    public class ServerFileGroup
    {
        List< BootAction > fileActions;
        bool loaded = false;

        public ServerFileGroup( IList< BootAction > dels )
        {
            // Copies the delegates into a new list, so later changes to the caller's list do not
            // affect the group.
            fileActions = new List< BootAction >( dels );
        }

        public int FileCount
        {
            // Calls every enumerate delegate each time the property is read.
            get
            {
                if( fileActions == null )
                    return 0;
                int count = 0;
                foreach( BootAction action in fileActions )
                {
                    count += action.funcEnum();
                }
                return count;
            }
        }

        /// <summary>
        /// Runs every load delegate, then repeatedly asks ServerDataManager to drain requested data
        /// files. Whenever a drain reports more, it waits for that drain's callback, which also
        /// forwards the error to delA. It stops when a drain reports nothing more or on the first
        /// error. delB always receives the final error flag, and only an error-free run marks the
        /// group loaded.
        /// </summary>
        public IEnumerator RequestFiles_Async( System.Action<bool> delA, System.Action<bool> delB )
        {
            bool error = false;
            if( !loaded )
            {
                foreach( BootAction action in fileActions )
                {
                    action.funcLoad();// load local versions of the desired files
                }

                bool done;
                while( true )
                {
                    done = false;
                    bool more = true;
                    // The callback records the error and sets done. When the call returns false,
                    // the loop does not wait for the callback.
                    more = MonoSingletonAuto<ServerDataManager>.Instance.DrainRequestedDataFiles( ( bool err ) => { if( delA != null ) { delA( err ); } error = err; done = true; } );
                    if( more )
                    {
                        while( !done ) { yield return 0; }
                    }

                    if( !more || error ) break;
                }
            }
            if( delB != null ) { delB( error ); }
            if( !error )
            {
                loaded = true;
                GlobalStringCache.Log();
            }
        }

        public void Reset()
        {
            loaded = false;
        }
    }

    #region ExecutionHandlers
    /// <summary>
    /// Base class for login flows run as coroutines. Subclasses override Execute and wait on
    /// gotResponse, which request callbacks and dialog handlers set. lastDialogButtonClicked
    /// carries the index of the chosen button.
    /// </summary>
    public abstract class LoginHandler
    {
        public enum LoginResult
        {
            Success,
            Cancel,
            Error,
        }

        public delegate void DialogButtonClicked( string dialogId, int btnIndex );
        public delegate void LoginDelegate( LoginResult result );

        protected ProfileManager prof = null;
        protected bool gotResponse = false;
        protected int lastDialogButtonClicked = 0;
        private bool isExecuting = false;
        protected string authProvider;

        public LoginHandler( ProfileManager prof, string authProviderID )
        {
            this.prof = prof;
            this.authProvider = authProviderID;
            gotResponse = false;
            lastDialogButtonClicked = 0;
        }

        public string AuthProvider { get { return authProvider; } }

        public bool IsExecuting { get { return isExecuting; } }

        /// <summary>
        /// Wraps Execute so that IsExecuting is true while the flow runs. It steps the inner
        /// enumerator by hand and passes on each yielded value.
        /// </summary>
        public IEnumerator Login( LoginDelegate del )
        {
            isExecuting = true;
            IEnumerator execInterface = Execute( del );
            while( execInterface.MoveNext() )
            {
                yield return execInterface.Current;
            }

            isExecuting = false;
        }

        /// <summary>
        /// Default flow: reports Success immediately.
        /// </summary>
        protected virtual IEnumerator Execute(LoginDelegate del)
        {
            if( del != null ) { del( LoginResult.Success ); }
            yield break;
        }

        /// <summary>
        /// Shows a one-button dialog and clears gotResponse first, so the caller can wait on it.
        /// The strings are treated as TextManager keys only when the title is a known key;
        /// otherwise all are shown as given. Without a custom callback the click goes to
        /// OnDialogButtonClicked. The dialog goes to the profile's dialogHandler when one is set,
        /// otherwise to a native message box.
        /// </summary>
        protected void ShowDialog1( string dialogId, string title, string body, string btn1, DialogButtonClicked del = null )
        {
            if( TextManager.GetHasMessage( title ) )
            {
                title = TextManager.Msg( title );
                body = TextManager.Msg( body );
                btn1 = TextManager.Msg( btn1 );
            }
            if( del == null ) { del = OnDialogButtonClicked; }
            gotResponse = false;
            lastDialogButtonClicked = 0;
            if( prof.dialogHandler != null )
            {
                prof.dialogHandler.PresentMessageBox1( dialogId, title, body, btn1, del );
            }
            else
            {
                ShowNativeDialog1( dialogId, title, body, btn1, del );
            }
        }

        /// <summary>
        /// Two-button version of ShowDialog1; the button indexes are 0 and 1.
        /// </summary>
        protected void ShowDialog2( string dialogId, string title, string body, string btn1, string btn2, DialogButtonClicked del = null )
        {
            if( TextManager.GetHasMessage( title ) )
            {
                title = TextManager.Msg( title );
                body = TextManager.Msg( body );
                btn1 = TextManager.Msg( btn1 );
                btn2 = TextManager.Msg( btn2 );
            }
            if( del == null ) { del = OnDialogButtonClicked; }
            gotResponse = false;
            lastDialogButtonClicked = 0;
            if( prof.dialogHandler != null )
            {
                prof.dialogHandler.PresentMessageBox2( dialogId, title, body, btn1, btn2, del );
            }
            else
            {
                ShowNativeDialog2( dialogId, title, body, btn1, btn2, del );
            }
        }

        /// <summary>
        /// Default click handler. This is how a dialog releases a wait on gotResponse.
        /// </summary>
        protected void OnDialogButtonClicked( string dialogId, int btnIndex )
        {
            lastDialogButtonClicked = btnIndex;
            gotResponse = true;
        }

        /// <summary>
        /// The native box reports only the dialog ID, so its single button is forwarded as index 0.
        /// </summary>
        private void ShowNativeDialog1( string dialogId, string title, string body, string btn1, DialogButtonClicked del )
        {
            NativeDialog.MessageBox1( dialogId, title, body, NativeDialog.IconType.Alert, btn1,
                                              ( string id ) => { if( del != null ) { del( id, 0 ); } } );
        }

        /// <summary>
        /// The first and second native buttons are forwarded as indexes 0 and 1.
        /// </summary>
        private void ShowNativeDialog2( string dialogId, string title, string body, string btn1, string btn2, DialogButtonClicked del )
        {
            NativeDialog.MessageBox2( dialogId, title, body, NativeDialog.IconType.Alert, btn1, btn2,
                                              ( string id ) => { if( del != null ) { del( id, 0 ); } },
                                              ( string id ) => { if( del != null ) { del( id, 1 ); } } );
        }

        public string GetKeyChainRecoveryKey()
        {
            return "usv";
        }
    }

    /// <summary>
    /// Script needs to check IsLoginHandlerExecuting() flag to wait on login result.
    /// This is an unauthenticated (legacy unsecured) login handler.
    /// </summary>
    public sealed class LoginHandlerBasic : LoginHandler
    {
        public LoginHandlerBasic( ProfileManager prof ) : base( prof, "A" )
        { }

        /// <summary>
        /// Logs in with the stored profile ID and secret, or creates a profile when none is stored,
        /// without any social account ID. Any server error afterwards sets ReportFailed and reports
        /// Error; otherwise it reports Success.
        /// </summary>
        protected override IEnumerator Execute( LoginDelegate del )
        {
            prof.profilePermutation = ( int )ProfilePermutationEnum.Unknown0;

            MonoSingletonAuto<ServerDataManager>.Instance.LoadUID( out prof.profileID, out prof.profileSecret );

            gotResponse = false;
            if( prof.profileID.Valid() ) // existing profile - log in, otherwise create a new one
            {
                // The callbacks ignore err. Success is judged afterwards from ServerDataManager's
                // error type.
                prof.RequestLogIn2( string.Empty, authProvider, ( bool err ) => { gotResponse = true; } );
            }
            else
            {
                prof.RequestCreateProfile2( string.Empty, authProvider, ( bool err ) => { gotResponse = true; } );
            }
            while( !gotResponse ) { yield return null; }

            // Only the None error type counts as success; anything else, a network error included,
            // fails the login.
            if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None )
            {
                prof.logInStatus = LogInStatus.ReportFailed;
                if( del != null ) { del( LoginResult.Error ); }
                yield break;
            }

            if( del != null ) { del( LoginResult.Success ); }
            yield break;
        }
    }

    /// <summary>
    /// Login flow tied to a social platform account ID. It reads the ID, logs in or creates a
    /// profile, resolves three server profile errors with optional dialogs, queries the profile
    /// permutation and reports the result. Every failure sets ReportFailed and reports Error.
    /// </summary>
    public sealed class LoginHandlerUnitySocial : LoginHandler
    {
        /// <summary>
        /// The auth provider code plus TextManager keys for each dialog's title, body and buttons.
        /// </summary>
        public sealed class Params
        {
            public string authProvider;
            public string profError4Title;
            public string profError4Body;
            public string profError4Btn1;
            public string profError5Title;
            public string profError5Body;
            public string profError5Btn1;
            public string profError5Btn2;
            public string profError5AgainTitle;
            public string profError5AgainBody;
            public string profError5AgainBtn1;
            public string profError5AgainBtn2;
            public string profError5AdviseTitle;
            public string profError5AdviseBody;
            public string profError5AdviseBtn1;
            public string profError7Title;
            public string profError7Body;
            public string profError7Btn1;
            public Params( string authProvider, string profError4Title, string profError4Body, string profError4Btn1, string profError5Title, string profError5Body, string profError5Btn1, string profError5Btn2, string profError5AgainTitle, string profError5AgainBody, string profError5AgainBtn1, string profError5AgainBtn2, string profError5AdviseTitle, string profError5AdviseBody, string profError5AdviseBtn1, string profError7Title, string profError7Body, string profError7Btn1 )
            {
                this.authProvider = authProvider;
                this.profError4Title = profError4Title;
                this.profError4Body = profError4Body;
                this.profError4Btn1 = profError4Btn1;
                this.profError5Title = profError5Title;
                this.profError5Body = profError5Body;
                this.profError5Btn1 = profError5Btn1;
                this.profError5Btn2 = profError5Btn2;
                this.profError5AgainTitle = profError5AgainTitle;
                this.profError5AgainBody = profError5AgainBody;
                this.profError5AgainBtn1 = profError5AgainBtn1;
                this.profError5AgainBtn2 = profError5AgainBtn2;
                this.profError5AdviseTitle = profError5AdviseTitle;
                this.profError5AdviseBody = profError5AdviseBody;
                this.profError5AdviseBtn1 = profError5AdviseBtn1;
                this.profError7Title = profError7Title;
                this.profError7Body = profError7Body;
                this.profError7Btn1 = profError7Btn1;
            }
        }
        /// <summary>
        /// Parameters used by SetLoginHandler. ShowDialog1 and ShowDialog2 look the strings up as
        /// message keys.
        /// </summary>
        public static readonly Params LoginParams = new Params( "G"
                                                              , "SRVERR_TITLE_LoginProfileError4_Android"
                                                              , "SRVERR_BODY_LoginProfileError4_Android"
                                                              , "SRVERR_BTN_LoginProfileError4_Android"
                                                              , "SRVERR_TITLE_LoginProfileError5_Android"
                                                              , "SRVERR_BODY_LoginProfileError5_Android"
                                                              , "SRVERR_BTN1_LoginProfileError5_Android"
                                                              , "SRVERR_BTN2_LoginProfileError5_Android"
                                                              , "SRVERR_TITLE_LoginProfileError5Again_Android"
                                                              , "SRVERR_BODY_LoginProfileError5Again_Android"
                                                              , "SRVERR_BTN1_LoginProfileError5Again_Android"
                                                              , "SRVERR_BTN2_LoginProfileError5Again_Android"
                                                              , "SRVERR_TITLE_LoginProfileError5Advise_Android"
                                                              , "SRVERR_BODY_LoginProfileError5Advise_Android"
                                                              , "SRVERR_BTN1_LoginProfileError5Advise_Android"
                                                              , "SRVERR_TITLE_LoginProfileError7_Android"
                                                              , "SRVERR_BODY_LoginProfileError7_Android"
                                                              , "SRVERR_BTN_LoginProfileError7_Android" );

        /// <summary>
        /// Social account ID for the current run. It stays empty when no social helper instance is
        /// available.
        /// </summary>
        string authID = string.Empty;
        Params P;
        public LoginHandlerUnitySocial( ProfileManager prof, Params p ) : base( prof, p.authProvider ) { P = p; }

        protected override IEnumerator Execute( LoginDelegate del )
        {
            // Reset at the start of every run so that a permutation left over from an earlier
            // login is not used.
            prof.profilePermutation = ( int )ProfilePermutationEnum.Unknown0;
            gotResponse = false;
            authID = string.Empty;
            if( MetaConstsManager.metaConsts == null ) //never happens in normal scenarios, when the game is already running
            {
                Debug.LogError( "[LOGIN HANDLER] MetaConstsManager.metaConsts == null ???" );
                MonoSingletonAuto<ServerDataManager>.Instance.SetServerError( ServerDataManager.ServerErrorType.DataUpdate, string.Empty );
                prof.logInStatus = LogInStatus.ReportFailed;
                if( del != null ) { del( LoginResult.Error ); }
                yield break;
            }
            
            //retrieve auth ID (social platform ID)
            RequestSocialPlatformLogin();
            // RequestSocialPlatformLogin sets gotResponse before it returns, so this loop passes
            // at once.
            while( !gotResponse ) { yield return null; }
            MonoSingletonAuto<ServerDataManager>.Instance.LoadUID( out prof.profileID, out prof.profileSecret );
            if( prof.profileID.Valid() ) //We have a local profile
            {
                RequestLogIn( authID );
            }
            else
            {
                RequestCreateProfile( authID );
            }
            while( !gotResponse ) { yield return null; }

            //HANDLE SPECIAL ERROR RESPONSES
            if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ProfileError4 )
            {
                // Handled by creating a new profile for the social account, after a warning unless
                // ProfileError4Notified is set.
                Debug.Log( "[LOGIN HANDLER] ProfileError4 - Create new profile for non-linked social account." );
                if( !prof.ProfileError4Notified )
                {
                    PromptUserAboutToCreateAndLinkNewSocialAccountProfile();
                    while( !gotResponse ) { yield return null; }
                }
                RequestCreateProfile( authID );
                while( !gotResponse ) { yield return null; }
            }
            else if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ProfileError5 )
            {
                Debug.Log( "[LOGIN HANDLER] ProfileError5 - Prompt to replace non-secured profile with linked social account." );
                lastDialogButtonClicked = 0; //YES is zero index
                // Because the answer starts at 0, skipping the prompt (with ProfileError5Notified
                // set) leads straight to the recover path.
                if( !prof.ProfileError5Notified )
                {
                    // StartCoroutine runs the dialog coroutine up to its first yield at once, and
                    // ShowDialog2 clears gotResponse there. The wait below therefore holds until
                    // the final OnDialogButtonClicked call.
                    AskUserToReplaceUnsecuredProfileWithSocialAccountProfile();
                    while( !gotResponse ) { yield return null; }
                }
                // An answer of 0 replaces the local profile through RequestRecoverProfile with the
                // social ID. An answer of 1 logs in to the local profile with an empty social ID.
                if( lastDialogButtonClicked == 0 )
                {
                    RequestRecoverProfile( authID ); //CREATE/REPLACE
                }
                else
                {
                    RequestLogIn( string.Empty );
                }
                while( !gotResponse ) { yield return null; }
            }
            else if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ProfileError7 )
            {
                // Always ends with recovering the other profile. The prompt only informs the user,
                // and its button choice is not read.
                Debug.Log( "[LOGIN HANDLER] ProfileError7 - Automatically recover other social account linked profile." );
                if( !prof.ProfileError7Notified )
                {
                    PromptUserAboutToRecoverOtherSocialAccountProfile();
                    while( !gotResponse ) { yield return null; }
                }
                //Recover existing social-linked profile!
                RequestRecoverProfile( authID );
                while( !gotResponse ) { yield return null; }
            }
            
            // Any error left at this point, including one from the follow-up requests above, fails
            // the login.
            if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None )
            {
                prof.logInStatus = LogInStatus.ReportFailed;
                if( del != null ) { del( LoginResult.Error ); }
                yield break;
            }

            // The permutation query runs only after a successful login, create or recover.
            RequestQueryProfilePermutation(authID);
            while (!gotResponse) { yield return null; }

            if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None )
            {
                prof.logInStatus = LogInStatus.ReportFailed;
                if( del != null ) { del( LoginResult.Error ); }
                yield break;
            }

            Debug.Log( "[LOGIN HANDLER] Profile Permutation = " + prof.profilePermutation );
            // Clearing the flags here means the next login run shows any of these prompts again.
            prof.ProfileError4Notified = prof.ProfileError5Notified = prof.ProfileError7Notified = false;
            if( del != null ) { del( LoginResult.Success ); }
            yield break;
        }

        /// <summary>
        /// Reads the platform user ID synchronously and sets gotResponse before returning. Without
        /// a helper instance the ID stays empty and login continues without it.
        /// </summary>
        void RequestSocialPlatformLogin()
        {
            if (ZALVATIAUnitySocialHelper.ValidInstance( true ) == false)
            {
                Debug.LogError("[LOGIN HANDLER] RequestSocialPlatformLogin : no ZALVATIAUnitySocialHelper instance!");
                authID = string.Empty;
                gotResponse = true;
                return;
            }

            authID = ZALVATIAUnitySocialHelper.Instance.GetUserID();
            Debug.Log("[LOGIN HANDLER] authID = " + authID);
            gotResponse = true;
        }

        /// <summary>
        /// Stores the ID only when authenticated; a timeout or failure leaves authID as it was.
        /// gotResponse is set either way.
        /// </summary>
        void OnSocialAccountLoginResult( bool isAuthenticated, bool authTimeout, string id )
        {
            if( isAuthenticated )
            {
                authID = id;
            }

            Debug.Log( "[LOGIN HANDLER] authID = " + authID );
            gotResponse = true;
        }

        void RequestQueryProfilePermutation( string authID )
        {
            // Each request helper clears gotResponse before queuing, so Execute's next wait blocks
            // until this request's callback. The callback sets the flag whether or not there was
            // an error.
            gotResponse = false;
            prof.RequestQueryGameCentre2( authID, authProvider, ( bool err ) => { gotResponse = true; } );
        }
        
        void RequestCreateProfile( string authID )
        {
            // Clears the last server error first, so the error checks after the wait reflect only
            // this request.
            ClearLastReportedServerError();

            gotResponse = false;
            prof.RequestCreateProfile2( authID, authProvider, ( bool err ) => { gotResponse = true; } );
        }
        void RequestRecoverProfile( string authID )
        {
            // Sends the same CreateProfile request as RequestCreateProfile, with the social ID.
            ClearLastReportedServerError();

            gotResponse = false;
            prof.RequestCreateProfile2( authID, authProvider, ( bool err ) => { gotResponse = true; } );
        }
        void RequestLogIn( string authID )
        {
            ClearLastReportedServerError();

            gotResponse = false;
            prof.RequestLogIn2( authID, authProvider, ( bool err ) => { gotResponse = true; } );
        }

        void ClearLastReportedServerError()
        {
            MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
        }

        void PromptUserAboutToCreateAndLinkNewSocialAccountProfile()
        {
            string dialogId = "ProfileError4Warn";
            
            ShowDialog1( dialogId, P.profError4Title, P.profError4Body, P.profError4Btn1 );
        }

        void AskUserToReplaceUnsecuredProfileWithSocialAccountProfile()
        {
            // Runs the multi-step dialog as a separate coroutine on the profile manager, because
            // each ShowDialog call only opens a dialog and returns.
            prof.StartCoroutine( AskUserToReplaceUnsecuredProfileWithSocialAccountProfileAsync() );
        }

        /// <summary>
        /// Asks up to three times. First comes the initial question; an answer of 0 (yes) brings a
        /// second confirmation; a final answer of 1 (no) brings an advice box that forces the
        /// answer to 1. Only then does OnDialogButtonClicked publish the answer and release
        /// Execute's wait.
        /// </summary>
        IEnumerator AskUserToReplaceUnsecuredProfileWithSocialAccountProfileAsync()
        {
            string dialogId = "ProfileError5Ask";
            bool gotDialogResponse = false;
            int dialogButtonClicked = 0;
            //1. ARE YOU SURE?
            ShowDialog2( dialogId, P.profError5Title, P.profError5Body, P.profError5Btn1, P.profError5Btn2,
                               ( string id, int btnIndex ) => { dialogButtonClicked = btnIndex; gotDialogResponse = true; } );
            while( !gotDialogResponse ) { yield return null; }

            if( dialogButtonClicked == 0 ) //YES
            {
                //2. ASK AGAIN
                dialogId = "ProfileError5AskAgain";
                gotDialogResponse = false;
                ShowDialog2( dialogId, P.profError5AgainTitle, P.profError5AgainBody, P.profError5AgainBtn1, P.profError5AgainBtn2,
                                   ( string id, int btnIndex ) => { dialogButtonClicked = btnIndex; gotDialogResponse = true; } );
                while( !gotDialogResponse ) { yield return null; }
            }

            // Reached both by a no to the first question and by a no at the second confirmation.
            if( dialogButtonClicked == 1 ) //NO
            {
                //3. ADVISE
                dialogId = "ProfileError5Advise";
                gotDialogResponse = false;
                ShowDialog1( dialogId, P.profError5AdviseTitle, P.profError5AdviseBody, P.profError5AdviseBtn1,
                                   ( string id, int btnIndex ) => { dialogButtonClicked = 1; gotDialogResponse = true; } );
                while( !gotDialogResponse ) { yield return null; }
            }

            // Publishes the final answer through the shared fields that Execute reads.
            OnDialogButtonClicked( dialogId, dialogButtonClicked );
        }

        void PromptUserAboutToRecoverOtherSocialAccountProfile()
        {
            string dialogId = "ProfileError7Warn";
            
            ShowDialog1( dialogId, P.profError7Title, P.profError7Body, P.profError7Btn1 );
        }
    }

    /// <summary>
    /// Implemented by UI code and registered through SetDialogHandler. It must call del with the
    /// pressed button's index (0 or 1); until it does, the login flow keeps waiting on gotResponse.
    /// </summary>
    public interface ILoginDialogHandler
    {
        void PresentMessageBox1( string dialogId, string title, string body, string btn1, LoginHandler.DialogButtonClicked del );
        void PresentMessageBox2( string dialogId, string title, string body, string btn1, string btn2, LoginHandler.DialogButtonClicked del );
    }
    #endregion
}
