/*
 * Loads mission definitions from two server data files and turns their flat rows into
 * MetaMissionData objects kept in the static missions list. LoadData requests both files, and each
 * callback parses its JSON and runs the matching builder. BuildData walks the rows in order. A row
 * with a hash opens a new mission, every row extends that mission's schedules, and a row naming an
 * island card adds a stage. Placements are written as edits against the previous stage on the same
 * island card and are snapshotted per stage. BuildDataExtra then attaches winnable lists to
 * placements of missions found by hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MetaMissionsGlobalManager
{
    /// <summary>
    /// One row of the mission file; a row without a hash continues the mission opened by the most
    /// recent hashed row.
    /// </summary>
    [Serializable]
    public class RawMissionData
    {
        public string name;
        public string hash;
        public string hashGroup;
        public string missionType;
        public string startDate;
        public string endDate;
        public int visSched;
        public int playSched;
        public int cycleTime;
        public int skillLevel;
        public string islandCardFID;
        public string[] islandChat;
        public string forcePierChat;
        public string[] placementCardXYAs;
        public string[] placementAttributeXYN;
        public string[] visRequirement;
        public string[] playCost;
        public string[] replayCost;
        public string[] winReward;
        public string[] winResources;
        public string[] displayReward;
        public string[] pathRewards;
        public string[] hqRewards;
        public int[] numPathBuildings;
        public int islandIndex;
        public int playLimit;
        public int winLimit;
        public bool hideIfPlayed;
        public bool hideIfWon;
        public string[] skillResetCost;
        public int bossHealth;
        public int bossLimit;
        public bool hideIfBoss;
        public string lightingConditions;
        public string modeType;
        public string missionDescription;
    }

    /// <summary>
    /// One entry of the extra file: BuildDataExtra resolves H through Find, uses S as a stage index
    /// and applies each P entry.
    /// </summary>
    [Serializable]
    public class RawMissionExtaData
    {
        public string H;
        public int S;
        public RawPlacementExtaData[] P;
    }

    /// <summary>
    /// XY is parsed as "x:y"; W becomes the winnable list of the matching placement.
    /// </summary>
    [Serializable]
    public class RawPlacementExtaData
    {
        public string XY;
        public string[] W;
    }

    private static List<RawMissionData> items = null;
    private static List<RawMissionExtaData> extraItems = null;
    /// <summary>
    /// Null until BuildData runs. Each call replaces the list, so references taken earlier keep the
    /// old missions.
    /// </summary>
    public static List<MetaMissionData> missions = null;

    public class ListRawMissionData
    {
        public List<RawMissionData> data;
    }

    public class ListRawMissionExtaData
    {
        public List<RawMissionExtaData> data;
    }

    /// <summary>
    /// Matches the two data files requested by LoadData.
    /// </summary>
    public static int EnumerateData()
    {
        return 2;
    }

    public static void LoadData()
    {
        items = new List<RawMissionData>();

        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("AllTheMissions.JSON", (data) => {
            items = ZALVATIAJson.ToObject<List<RawMissionData>, ListRawMissionData>(data, ZALVATIAJson.JsonLib.UnityJson);
            BuildData();
        });

        // BuildDataExtra resolves hashes against missions, so its results depend on the mission
        // file's callback having already run BuildData.
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("MissionsExtra.JSON", (data) =>
        {
            extraItems = ZALVATIAJson.ToObject<List<RawMissionExtaData>, ListRawMissionExtaData>(data, ZALVATIAJson.JsonLib.UnityJson);
            BuildDataExtra();
        });
    }

    public static void BuildData()
    {
        missions = new List<MetaMissionData>();

        DateTime dtNow = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

        // These locals carry state across rows: the open mission, and the running placement and
        // attribute lists for the current island card.
        MetaMissionData mission = null;
        List<MetaIslandPlacementData> placementsKey = null;
        List<MetaIslandPlacementData> attributesKey = null;
        string islandCardKey = string.Empty;
        for (int i = 0; i < items.Count; i++)
        {
            RawMissionData raw = items[i];

            // A hashed row starts a new mission and resets the placement lists; rows without a
            // hash fall through and extend the current mission.
            if (!string.IsNullOrEmpty(raw.hash))
            {
                mission = new MetaMissionData();
                placementsKey = new List<MetaIslandPlacementData>();
                attributesKey = new List<MetaIslandPlacementData>();
                islandCardKey = string.Empty;
                
                mission.stages = new List<MetaStageData>();
                mission.name = raw.name;
                mission.hash = raw.hash;
                mission.hashGroup = raw.hashGroup;
                mission.missionType = raw.missionType;
                mission.modeType = raw.modeType;
                mission.missionDescription = raw.missionDescription;
                mission.startDate = new ServerTime(string.Empty);
                mission.startDate.SetFromSSUKDate(raw.startDate);
                mission.endDate = new ServerTime(string.Empty);
                mission.endDate.SetFromSSUKDate(raw.endDate);
                // Raw cycle and schedule values are in minutes; stored values are in seconds.
                mission.cycleTime = raw.cycleTime * 60;
                // Each row appends a cumulative boundary after the initial 0. For example, rows
                // with visSched 10 then 5 give [0, 600, 900] and visCycle 900.
                mission.visSched = new List<int>() { 0 };
                mission.visCycle = 0;
                mission.playSched = new List<int>() { 0 };
                mission.playCycle = 0;

                missions.Add(mission);
            }

            mission.visCycle += raw.visSched * 60;
            mission.visSched.Add(mission.visCycle);

            mission.playCycle += raw.playSched * 60;
            mission.playSched.Add(mission.playCycle);

            // Only rows naming an island card create a stage, so a row can extend the schedules
            // without adding a stage.
            if (!string.IsNullOrEmpty(raw.islandCardFID))
            {
                // Placements accumulate across consecutive stages on the same island card;
                // switching to another card starts from empty lists.
                if (islandCardKey != raw.islandCardFID)
                {
                    placementsKey = new List<MetaIslandPlacementData>();
                    attributesKey = new List<MetaIslandPlacementData>();
                    islandCardKey = raw.islandCardFID;
                }

                MetaStageData stage = new MetaStageData();
                stage.skillLevel = raw.skillLevel;
                stage.islandCardFID = raw.islandCardFID;
                stage.islandChat = raw.islandChat;
                stage.forcePierChat = raw.forcePierChat;
                stage.visRequirement = raw.visRequirement;
                stage.playCost = raw.playCost;
                stage.replayCost = raw.replayCost;
                stage.winReward = raw.winReward;
                stage.winResources = raw.winResources;
                stage.displayReward = raw.displayReward;
                stage.islandIndex = raw.islandIndex;
                stage.playLimit = raw.playLimit;
                stage.winLimit = raw.winLimit;
                stage.hideIfPlayed = raw.hideIfPlayed;
                stage.hideIfWon = raw.hideIfWon;
                stage.skillResetCost = raw.skillResetCost;
                stage.bossHealth = raw.bossHealth;
                stage.bossLimit = raw.bossLimit;
                stage.hideIfBoss = raw.hideIfBoss;
                stage.lightingConditions = raw.lightingConditions;
                stage.pathRewards = ResolvePathRewards(raw.pathRewards);
                stage.hqRewards = ResolvePathRewards(raw.hqRewards);
                stage.numPathBuildings = raw.numPathBuildings;
                
                if (raw.placementCardXYAs != null)
                {
                    foreach (string cardPlacementRaw in raw.placementCardXYAs)
                    {
                        // Each entry has the form "FID:x:y:a". int.Parse throws on a non-numeric
                        // field, and a short entry throws on indexing.
                        string[] cardPlacement = cardPlacementRaw.Split(':');

                        string friendlyID = cardPlacement[0];
                        int posX = int.Parse(cardPlacement[1]), posY = int.Parse(cardPlacement[2]), posA = int.Parse(cardPlacement[3]);

                        // Entries act as edits keyed by position and angle. A new position adds
                        // the card, the same card at an existing position removes it, and a
                        // different card replaces it. For example, "A:1:2:0" adds A, and a later
                        // stage on that island with the same entry removes it.
                        int cardPlacementIdx = FindPlacement(placementsKey, posX, posY, posA);

                        if (cardPlacementIdx == -1)
                        {
                            MetaIslandPlacementData meta = new MetaIslandPlacementData();

                            meta.cardFID = friendlyID;
                            meta.xya = new int[] { posX, posY, posA };

                            placementsKey.Add(meta);
                        }
                        else if (placementsKey[cardPlacementIdx].cardFID == friendlyID)
                        {
                            placementsKey.RemoveAt(cardPlacementIdx);
                        }
                        else
                        {
                            placementsKey[cardPlacementIdx].cardFID = friendlyID;
                        }
                    }
                }

                if (raw.placementAttributeXYN != null)
                {
                    // Attributes follow the same add, remove and replace rules as cards, in their
                    // own list.
                    foreach (string attributePlacementRaw in raw.placementAttributeXYN)
                    {
                        string[] attributePlacement = attributePlacementRaw.Split(':');

                        string friendlyID = attributePlacement[0];
                        int posX = int.Parse(attributePlacement[1]), posY = int.Parse(attributePlacement[2]), posA = int.Parse(attributePlacement[3]);

                        int attributeIdx = FindPlacement(attributesKey, posX, posY, posA);
                        
                        if (attributeIdx == -1)
                        {
                            MetaIslandPlacementData meta = new MetaIslandPlacementData(friendlyID, posX, posY, posA);
                            attributesKey.Add(meta);
                        }
                        else if (attributesKey[attributeIdx].cardFID == friendlyID)
                        {
                            attributesKey.RemoveAt(attributeIdx);
                        }
                        else
                        {
                            attributesKey[attributeIdx].cardFID = friendlyID;
                        }
                    }
                }
                
                // Clones give each stage its own snapshot, so later edits to the running lists,
                // and winnable values set by BuildDataExtra, do not leak between stages.
                stage.placements = placementsKey.Select(x => x.Clone()).ToArray();
                stage.attributes = attributesKey.Select(x => x.Clone()).ToArray();

                mission.stages.Add(stage);
            }
        }
    }

    public static void BuildDataExtra()
    {
        foreach (RawMissionExtaData data in extraItems)
        {
            // Extra entries whose hash matches no mission are skipped.
            MetaMissionData mission = MetaMissionsGlobalManager.Find(data.H);

            if (mission == null)
                continue;

            foreach (RawPlacementExtaData placement in data.P)
            {
                // Only x and y are compared, not the angle, and only the first matching placement
                // of stage S receives W.
                int posX = int.Parse(placement.XY.Split(':')[0]);
                int posY = int.Parse(placement.XY.Split(':')[1]);

                foreach (MetaIslandPlacementData meta in mission.stages[data.S].placements)
                {
                    if (meta.xya[0] != posX)
                        continue;

                    if (meta.xya[1] != posY)
                        continue;

                    meta.winnable = placement.W;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Splits each string on ';' into its own list, so "a;b" becomes [a, b]; null input gives an
    /// empty list rather than null.
    /// </summary>
    static List<List<string>> ResolvePathRewards(string[] rawRewards)
    {
        List<List<string>> result = new List<List<string>>();
        if (rawRewards != null)
        {            
            foreach (string list in rawRewards)
            {
                string[] rewards = list.Split(';');
                List<string> re = new List<string>(rewards.Length);
                re.AddRange(rewards);
                result.Add(re);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the first index that matches x, y and angle, or -1.
    /// </summary>
    static int FindPlacement(List<MetaIslandPlacementData> placements, int posX, int posY, int posA)
    {
        for (int i = 0; i < placements.Count; i++)
        {
            if (placements[i].xya[0] != posX)
                continue;

            if (placements[i].xya[1] != posY)
                continue;

            if (placements[i].xya[2] != posA)
                continue;

            return i;
        }

        return -1;
    }

    /// <summary>
    /// Linear search that returns the first mission with that hash, or null.
    /// </summary>
    public static MetaMissionData Find(string hash)
    {
        foreach(MetaMissionData mission in missions)
        {
            if (mission.hash == hash)
                return mission;
        }

        return null;
    }
}
