/*
 * Holds the tuning values read from the tweak file. MetaConstsManager parses that JSON with
 * LitJson into a single instance and stores it in MetaConstsManager.metaConsts. Fields are public
 * so that both the JSON mapping and the reflection pass in ConcreteABTests can reach them, which
 * means each field name must match its key in the file. Fields typed as MetaABTest or MetaABTest[]
 * hold several variants until ConcreteABTests picks one for each. The *ToHard arrays and
 * abilityWeaponScalingRemap are threshold/result tables read by PieceWiseLinear.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaConsts{

    /// <summary>
    /// lobby
    /// </summary>
    public int tweakVersion;

    /// <summary>
    /// Plain values copied straight from the tweak file by name. A key missing from the file leaves
    /// its field at the C# default: 0, false or null.
    /// </summary>
    public float crew1XPPercentage;
    public float crew2XPPercentage;
    public float playerCarExplosionDamage;
    public int helperCharacterAggression;
    public string timeFormatDH;
    public string timeFormatHM;
    public string timeFormatM;
    public string timeFormatMS;
    public string timeFormatS;
    public int languageTextEntryMaxWordLength;
    public string[] languageSortedAvailableList;

    public float uiElementGenericFadeInDuration;

    public float bragBlockerDuration_Gacha;
    public float bragBlockerDuration_Generic;
    public float bragBlockerDuration_Mission;
    public float bragBlockerDuration_Property;
    public float bragBlockerDuration_PVP;
    public float bragBlockerDuration_Volcano;
    public float bragBlockerDuration_DailyLogin;
    public float bragBlockerDuration_Quest;
    public float bragBlockerDuration_InboxGift;
    public float bragBlockerDuration_PVPDailyStars;
    public int cartelMaxMembers;
    public bool[] cartelLeaderPermit;
    public bool[] cartelElderPermit;
    public bool[] cartelMemberPermit;
    public int cartelMaxNameLength;
    public int cartelMaxMottoLength;
    public int cartelMaxSearchLength;
    public string cartelCostToCreate2;
    public int cartelMinMembersForMission;
    public int cartelCreateMinPlayerTrophy;
    public int cartelCreateMaxPlayerTrophy;
    public int cartelCreateMinTrophyStep;
    public int cartelMinHeroLevel;
    public int chatCartelMessagesRefresh_IntervalMin;
    public int chatCartelMessagesRefresh_IntervalMax;
    public int chatCartelMessagesRefresh_IntervalDelta;
    public int chatCartelMaxMessageCount;
    public int chatGlobalMessagesRefresh_IntervalMin;
    public int chatGlobalMessagesRefresh_IntervalMax;
    public int chatGlobalMessagesRefresh_IntervalDelta;
    public int chatGlobalMaxMessageCount;
    public int chatMaxMessageLength;
    public int chatNewPostCheck_IntervalMin;
    public int chatNewPostCheck_IntervalMax;
    public int chatNewPostCheck_IntervalDelta;
    public float chatDelayBeforeDeletion;
    public float chatLifetimeOfVisibleCardRequests;
    public int chatLifetimeBanMinDays;
    public bool gachaShowPurchaseConfirmation;
    public int healthTokensForRecovery;
    public int inboxNewPostCheck_IntervalMin;
    public int inboxNewPostCheck_IntervalMax;
    public int inboxNewPostCheck_IntervalDelta;
    public float inboxUnreadMessageLifetime;
    public float inboxReadMessageLifetime;
    public bool inboxClientCheckMsgCriteria;
    public float newsTimeLimitedMissionDuration;
    public int[] rankColours;
    public int[] abilityCardMasteryColours;
    public string jobListPromptCartelReward;
    public string jobListPromptSpecialReward;
    public int jobListLimitedCartelMissionsCount;
    public int jobListLimitedSpecialMissionsCount;
    public string[] jobListRecommendedCartelMissionUIDs;
    public string[] jobListRecommendedSpecialMissionUIDs;
    public string[] jobListVIPMissionUIDs;
    public int playerMaxNameLength;
    public string[] playerXPPurchaseItems;
    public string[] advertXPReward;
    public bool showAdPromptHealthRestoreiOS;
    public bool showAdPromptHealthRestoreAndroid;
    public bool showAdPromptHealthRestoreOther;
    public string watchAdvertReward;
    public bool enableAdAttributioniOS;
    public bool enableAdAttributionAndroid;
    public bool enableAdAttributionOther;
    public string fuseZone_exitLevel;
    public int[] VIPTokensPerGoldPack;

    public int purchaseChunkSize;
    public string[] iapIds;
    public string[] offerIapIds;

    public string[] costPerStaminaSeg;

    /// <summary>
    /// Read by TimeToHard as pairs laid out as threshold seconds, hard cost, threshold seconds,
    /// hard cost, with thresholds ascending. With {60,1,3600,20}, a 1830 s span falls between the
    /// pairs, interpolates to 10.5 and is rounded up to 11. A span under 60 s costs 1, and one of
    /// 3600 s or more yields -1. Before any of this, TimeToHard returns 0 when the rounded-up
    /// seconds are strictly below freeUpgradeTime, so 299.2 s with freeUpgradeTime 300 is not free.
    /// </summary>
    public int[] timeToHard;
    /// <summary>
    /// Same threshold/result layout as timeToHard, but CoolTimeToHard reads it with no
    /// freeUpgradeTime cutoff, so even short spans go through the table.
    /// </summary>
    public int[] coolTimeToHard;
    /// <summary>
    /// Threshold/result pairs whose thresholds are compared with the gold amount passed to
    /// GoldToHard. CommodityToHard reaches this table for the key "commodityGold".
    /// </summary>
    public int[] goldToHard;
    /// <summary>
    /// Same layout, read by OilToHard, which CommodityToHard reaches for the key "commodityOil".
    /// </summary>
    public int[] oilToHard;
    /// <summary>
    /// Same layout, read by ElixirToHard, which CommodityToHard reaches for the key
    /// "commodityElixir".
    /// </summary>
    public int[] elixirToHard;
    /// <summary>
    /// Same layout, read only through MedalToHard. CommodityToHard has no case for medals, so it
    /// returns 0 for any medal key.
    /// </summary>
    public int[] medalToHard;

    /// <summary>
    /// time under which time to hard instant is enabled
    /// </summary>
    public int freeUpgradeTime;

    public int buttonMostPopular;
    public int buttonBestValue;

    public int[] colourBlockCommon;
    public int[] colourBorderCommon;
    public int[] colourBlockUncommon;
    public int[] colourBorderUncommon;
    public int[] colourBlockRare;
    public int[] colourBorderRare;
    public int[] colourBlockEpic;
    public int[] colourBorderEpic;
    public int[] colourBlockLegendary;
    public int[] colourBorderLegendary;

    /// <summary>
    /// cell generation
    /// </summary>

    public int nextPlotUnlockCost;

    /// <summary>
    /// treasure
    /// </summary>

    public int minTreasureTime;
    public int maxTreasureTime;
    public int maxTreasureChests;


    /// <summary>
    /// Navigation UI
    /// </summary>
    
    public float architectSecondsToCash;

    public float architectUIPercentPerUnit;
    public float buildCancelRefund;
    public int delayBetweenSuccessiveCollects;
    public float safeExtortionThreshold;
    public int maxVisibleBuyStates;
    public int[] bottomStripRibbonOrder;
    public float delayToVisibleModeSwitch;
    public int costToShuffleAbilities;

    /// <summary> 
    /// lobby
    /// </summary>

    public string[] defaultDestructionDecks;
    public string[] filterRewardCards;
    public string[] filterRewardCards_ForceIn;
    public string[] characterStartingCards;
    public string[] tutorialBodyParts;

    /// <summary> 
    /// CHARACTERS!
    /// </summary>

    public string[] availableCharacterTypes;
    public string[] availableCharacterTypes_107;
    public string[] availableCharacterTypes_109;
    public string defaultPlayerCard;
    public string defaultPlayerCard_107;
    public string[] defaultCharacterAssets;
    public string[] defaultCharacterAssets_107;
    public string[] defaultCharacterAssets_109;
    public bool use107Characters;
    public bool use109Characters;
    public int[] fallbackBodyParts;
    public string fallbackBodyType;
    public string[] allBodyTypes;
    public string[] baseBodyTypeMaps;
    public string[] availableWeaponTypes;
    public string hydroShockDamageBonus;

    /// <summary>
    /// notifications
    /// </summary>

    public bool enableGameThriveAndroid;
    public bool enableGameThriveiOS;
    public float staminaFullNotifMinSeconds;
    public int comeBackShortNotifEnabled;
    public int comeBackMediumNotifEnabled;
    public int comeBackLongNotifEnabled;
    public float comeBackShortNotifHours;
    public float comeBackMediumNotifHours;
    public float comeBackLongNotifHours;
    public string[] comebackNotifText;
    public float[] comebackNotifDays;
    public string[] serverNotifsText;
    public int serverNotifsEnabled;
    public int[] serverNotifsUIOrder;
    public int defaultNotifFlags;

    /// <summary>
    /// save popups
    /// </summary>

    public bool savePopupsEnabled;
    public bool savePopupAfterPurchase;
    public bool savePopupAfterLevelUp;
    public int[] savePopupAtLevelUps;
    public int savePopupLevelIncrement;
    public float savePopupMainMenuDelay;
    public float savePopupIntervalHours;

    /// <summary>
    /// uncat
    /// </summary>

    public string appUpdateURL;
    public string appRateURL_iOS;
    public string optionsURL_Facebook;
    public string optionsURL_FAQ;
    public string optionsURL_Forums;
    public string optionsURL_Instagram;
    public string optionsURL_PrivacyPolicy;
    public string optionsURL_TermsOfService;
    public string optionsURL_Twitch;
    public string optionsURL_Twitter;
    public string optionsURL_Updates;
    public string optionsURL_YouTube;
    public string options_FacebookApp;
    public string options_ReportEmail;
    public int optionsHAS_VisibilityMask;
    public int raidSyncFrequency;
    public string tutorialMissionUID;
    public int specialMissionUnlockProgression;
    public int doMarmitePromptAtLevel;

    /// <summary>
    /// Device Settings
    /// </summary>

    public string[] devCapsOverride;

    public int devCapsMemDefaultYearMin;
    public int devCapsMemDefaultYearMid;
    public int devCapsMemDefaultLevelMin;
    public int devCapsMemDefaultLevelMid;
    public int devCapsMemDefaultLevelMax;

    public int devCapsPerfDefaultYearMin;
    public int devCapsPerfDefaultYearMid;
    public int devCapsPerfDefaultLevelMin;
    public int devCapsPerfDefaultLevelMid;
    public int devCapsPerfDefaultLevelMax;
    
    public int deviceSettings_LowMemFSDivisor;

    public float uiSpinnerVisDelay;
    public float commodityCycleDelay;
    public int minLevelForLevelAnimationOptions;
    public int minLevelForSquadMode;
    public int minLevelForGachaMode;

    /// <summary>
    /// Sign into a game center account? (http://docs.unity3d.com/ScriptReference/SocialPlatforms.Local-authenticated.html)
    /// </summary>

    public bool gameCenterAppPrompt;

    /// <summary>
    /// Timeout for attempt to commit high score (http://docs.unity3d.com/ScriptReference/SocialPlatforms.Local-ReportScoresSocialCallback.html)
    /// </summary>

    public float gameCenterPostScoreTimeout;
    public bool allowGoogleSignOut;

    public int amazonLoginStrategy;
    public float amazonToastTimeout;

    public float amazonSignInTimeout;

    public bool showProfileStatusDialogToConnect;
    public bool showProfileStatusDialogToDisconnect;

    public string[] socialAchievements;
    public string[] socialLeaderboards;

    /// <summary>
    /// Asset Manager
    /// </summary>

    public string loadPolicy;
    public bool assetManagerThrowOnNullBundle_FILE;
    public bool assetManagerfallbackToWWWLoader;

    /// <summary>
    /// PVP
    /// </summary>

    public int pvpChooseAttackTime;
    public int pvpAttackTime;
    public int pvpHeartbeatTime;
    public int pvpWinShieldTime;
    public int pvpLoseShieldTime;
    public int pvpGraceTime;
    public string[] pvpNewEnemyShuffleCost2;
    public int[] pvpNoobBash;
    public float pvpHQBonusMult;
    public float pvpProduceMult;
    public float pvpHQShare2;
    public int pvpBattleLogTimeout;
    public string[] pvpAttackCost;
    public int pvpShieldTimeUITolerance;

    public string[] excludeClientMissionVersions;

    /// <summary>
    /// Connectivity Issues
    /// </summary>

    public bool bootVerifyReceipts;
    public bool processConnectivity;
    public float retryConnectivityDelay;

    public bool checkTimeSync;
    public float maxTimeDrift;

    /// <summary>
    /// Rewards
    /// </summary>

    public string[] rewardForRedeem;
    public string[] rewardForInvite;

    public int inviteRewardAtLevel;
    public int inviteCodeLength;
    public float inviteMediaWaitTimeout;
    public int inviteEnabledSocialPlatformsMask;

    public string inviteAppLink;
    public string inviteFBPostImage;

    public bool enableDebugAdColonyAwards;

    public bool enableVideoAd;
    public bool enableVideoAd_512;
    public bool dumpResourcesVideoAd_1Gb;
    public bool dumpResourcesVideoAd_512;
    public bool enableAdsOnWiFiOnly;

    /// <summary>
    /// Armoured Cars!
    /// </summary>

    public string[] armouredCarMissionUIDs;
    public int armouredCarMinWaitTime;
    public int armouredCarMaxWaitTime;
    public int armouredCarMinAppearTime;
    public int armouredCarMaxAppearTime;

    /// <summary>
    /// Generating the city to visit
    /// <summary>
    public string[] mapModelPrefabs_v105;
    public string[] mapModelPrefabs_v108;

    public string specialPurchaseFGmaterial;
    public string specialPurchaseBGmaterial;

    public float canExtortThresHold;

    public int playerVIPTokensForPlatinumMissions;
    public string[] pvpVIPFreeConsumables;

    public string[] loadingScreenMap;

    public string beatTheBankMaterial1;
    public string beatTheBankMaterial2;
    public int beatTheBankNagInterval;
    public string[] cardCollectionFilterOut;

    public string[] hudWeaponRemap;

    public float baseShieldHealth;
    public float percentageShieldHealth;

    public int inactivityTimeOutSeconds;

    public string offerContentURL;

    public float leaderboardsValidDuration_Leaderboard;
    public float leaderboardsValidDuration_League;
    public string[] leaderboardsContentList;
    public string[] leaderboardsHOF_Content;
    public int leaderboardsNotifyVersion_HallOfFame;

    public string[] leaderboardsCartelTrophyRewards;
    public int leaderboardsCartelTrophyNumber;
    public int leaderboardsMinPlayerVisibilityLevel;
    public string[] activeOffers;
    public string[] offerContent;
    public bool enableOffers;
    public bool sdkEnableFuse;
    public bool sdkEnableTinyLoot;

    public bool debugTestDailyLogin;
    public bool showPrintFactory_iOS;
    public bool showPrintFactory_Android;

    public float dailyLoginMinHours;
    public float dailyLoginMinProgression;
    public float dailyLoginSwipeIncrement;
    public float dailyLoginSwipeDecrement;
    public float dailyLoginSwipeDistanceInches;

    public bool abilityWeaponScalingEnabled;
    /// <summary>
    /// Float threshold/result pairs read by AbilityWeaponScalingRemap through the float
    /// PieceWiseLinear. With {1,1,2,3}, a mult of 1.5 maps to 2, a mult below 1 maps to 1, and a
    /// mult of 2 or more gives -1.
    /// </summary>
    public float[] abilityWeaponScalingRemap;

    public string[] customizeCharacterAllowedParts;

    public bool canadaEnabled;
    public int canadaMinWaitTime;
    public int canadaMaxWaitTime;
    public int canadaMinAppearTime;
    public int canadaMaxAppearTime;
    public string[] canadaPremiumMissionUIDs;
    public string[] canadaNonPremiumMissionUIDs;
    public int canadaPremiumBuildings;
    public int canadaUnlockAtLevel;
    public int canadaShowAtLevel;

    public bool constantRewardsActive;
    public string[] constantRewardsVisibilityCriteria;

    public float autoplayInaccuracy;
    public float autoplayInitialTargetDelay;
    public float autoplayDuckProjectileDistance;
    public float autoplayDuckThreshold;
    public float autoplayPinTime;
    public float autoplayPostPinnedFirebackTime;

    public string[] damageElementNames;
    public int[] damageRedFactors;
    public int[] damageBlueFactors;
    public int[] damageGreenFactors;
    public int[] damagePurpleFactors;
    public int[] damageYellowFactors;

    /// <summary>
    /// Holds several float variants until ConcreteABTests calls Init on it. Read this and
    /// damageEnemyScale only after that call, and after the tweak file has been parsed.
    /// </summary>
    public MetaABTestFloat damagePlayerScale;
    public MetaABTestFloat damageEnemyScale;

    //AI Cartel Gold Boost
    public float goldSquadAttackBoost;
    public float goldSquadHPBoost;

    public string             missionUID_pvpBaseTest;
    public string             missionUID_pvpEnemy;
    public string[]           missionUID_FreeShufflePath;
    public string[]           missionUID_FarCamera;
    public string[]           missionUID_NoAdResourceBoost;
    public string[]           gachaPackTypes_PreBackpackUnlock;
    public string[]           gachaPackTypes_PostBackpackUnlock;


    /// <summary>
    /// player change backup
    /// </summary>

    public bool               profTransferEnabled;
    public bool               profTransferMakeBackup;
    public bool               profTransferSecretRestore;
    public int                profTransferSourceRoleMinLevel;
    public int                profTransferSourceRoleMaxLevel;
    public int                profTransferTargetRoleMinLevel;
    public int                profTransferTargetRoleMaxLevel;
    public string[]           profTransferPeekList;

    /// <summary>
    /// Squad UI
    /// </summary>

    public string[]             squadGroupList;
    public string[]             squadGroupListSortFields;

    public int[]                squadFullCard_ForcePose0;
    public int[]                squadFullCard_ForcePose1;
    public int[]                squadFullCard_ForcePose2;
    public int[]                squadFullCard_ForceReducedScale;
    public int[]                squadFullCard_ForceRotation;

    public float                squadHPScalePerPrestige;
    public float                squadAPScalePerPrestige;

    public string[]             squadGeneralSpinBuffCost;
    public int                  advertCoolReduction;

    public string[]             skillTreeReclaimCost;

    /// <summary>
    /// Troops
    /// </summary>

    public int                  troopMaxRequestMessageLength;
    public string[]             donateTroopRewards;
    public int                  donateTroopLimit;
    public int                  requestTroopTimeout;
    public string[]             troopDonateList;
    public int                  troopDelayBetweenServerChecks;

    public string[]             warFactroyResearchList;

    public string[]             confirmationCommoditySpend;
    public int                  confirmationArchUnlockHexPrompt;

    public int                  buildingGlobalMaxLimit;
    public string[]             buildingBoosterDefaultBoost;

    public string[]             buildingTypeFilters;

    public int                  buildingOverloadTime;

    public string               buildingInfoBoosterColour;
    public string               buildingInfoAttributeColour;

    public int                  advertTimeReduction;

    public string[]             rewardHUDFilterResource;
    public string[]             rewardHUDFilterLootTypes;
    public string[]             rewardHUDAtlasMapping;

    public int                  routeGenerationMaxBuildings;
    public string[]             routeGenerationSettings;

    public int                  hitPointsPerMedal;
    public string[]             hitPointsToMedals;

    /// <summary>
    /// Each element carries its own '?'-separated variants. ConcreteABTests initialises every
    /// element with the same random value, so every element must be non-null when it runs.
    /// </summary>
    public MetaABTestString[]   dailyLoginRewards;
    public int                  minLevelForDailyLoginRewards;

    public float                advertPvEResourceBoost;
    public float                advertPvPResourceBoost;

    /// <summary>
    /// Notifications
    /// </summary>

    public MetaABTestBool       enablePushLoginRewards;
    public int                  pushLoginRewardRepeatHours;
    /// <summary>
    /// These MetaABTestInt fields, like the MetaABTestBool above them, are resolved by the
    /// reflection pass in ConcreteABTests, which finds them by type alone, so no per-field
    /// registration is needed.
    /// </summary>
    public MetaABTestInt        pushLoginRewardNotifyMissedCycles;
    public MetaABTestInt        pushLoginRewardNumNotifications;
    public MetaABTestInt        retentionPullRewardNumNotifications;

    public int dailyStarsNeeded;
    public int freeGemsDurationInMinutes;
    public int freeGemsMissionWinsRequired;

    public long eventInhibitMask;
    public int[] damageToStars;
    // <summary>
    /// Themes
    /// </summary>
    public string[] themeNames;
    public string[] themeKeys;
    public string defaultTheme;
    public string defaultThemePVP;
    public string defaultThemePVE;
    /// <summary>
    /// Unlike the string[] fields, these two theme lists are List&lt;string&gt;; LitJson fills them
    /// from JSON arrays in the same way.
    /// </summary>
    public List<string> validThemesPVP;
    public List<string> validThemesPVE;

    /// <summary>
    /// Onboarding
    /// </summary>
    public string[] onboardingDefaultSkins;
    public string[] onboardingSquadSelection;
    public float onboardingPickSquadMaxHP;
    public float onboardingPickSquadMaxATK;

    /// <summary>
    /// Nags
    /// </summary>
    public int minSquadLevelNagInterval;
    public int minSquadPromoteNagInterval;
    public int minHeroPointsNagInterval;
    public int minGachaNagInterval;
    public int minGoldNagInterval;
    public int minAnyNagInterval;
    public int disableNagsHeroLevel;

    public string[] missionTutorials;

    /// <summary>
    /// Returned unchanged by MetaConstsManager.CDNRootURL, so callers get whatever the file holds,
    /// including null when the key is absent.
    /// </summary>
    public string cdnRootURL;
    public string cdnRootURLUncached;
    public string[] patchVersionMap;
    public float carrierDataCheckLimitMb;

    /// <summary>
    /// Resolved per element by ConcreteABTests; each element picks among its own '?'-separated
    /// variants.
    /// </summary>
    public MetaABTestString[] abMsgKeys;
    /// <summary>
    /// Single A/B string field. After ConcreteABTests it converts implicitly to the chosen variant,
    /// and before that it yields null.
    /// </summary>
    public MetaABTestString gemPurchase;

    public float aimAboveOff;
    public float aimAboveOn;

    public string[] splashHintKeys;
    public int splashHintDelay;
}
