/*
 * Holds one mission stage and the rules that turn a player's MetaMissionStat into play state.
 * Limits use -1 for unlimited. The PlaysLeft, WinsLeft and BossesLeft counts feed Hidden, Playable
 * and RePlayable, and PlayCost chooses a cost array using the last two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MetaStageData
{
    public int skillLevel;
    public string[] winReward;
    public string[] winResources;
    public string[] displayReward;
    public MetaIslandPlacementData[] placements;
    public MetaIslandPlacementData[] attributes;
    public List<List<string>> pathRewards;
    public List<List<string>> hqRewards;
    public int[] numPathBuildings;
    public string[] playCost;
    public string[] replayCost;
    public string islandCardFID;
    public string[] islandChat;
    public string forcePierChat;
    public string[] visRequirement;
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

    /// <summary>
    /// An index past the end returns null instead of throwing. HQRewards follows the same rule, and
    /// NumPathBuildings returns 0 instead.
    /// </summary>
    public List<string> PathRewards(int idx)
    {
        if (idx >= pathRewards.Count)
        {
            return null;
        }

        return pathRewards[idx];
    }

    public List<string> HQRewards(int idx)
    {
        if (idx >= hqRewards.Count)
        {
            return null;
        }

        return hqRewards[idx];
    }

    public int NumPathBuildings(int idx)
    {
        if (idx >= numPathBuildings.Length)
        {
            return 0;
        }

        return numPathBuildings[idx];
    }

    /// <summary>
    /// Returns -1 for unlimited, 0 once used up and otherwise the remainder; playLimit 3 with 1
    /// play gives 2.
    /// </summary>
    public int PlaysLeft(MetaMissionStat stat)
    {
        if (playLimit == -1)
            return -1;

        if (stat.Played >= playLimit)
            return 0;

        return playLimit - stat.Played;
    }

    public int WinsLeft(MetaMissionStat stat)
    {
        if (winLimit == -1)
            return -1;

        if (stat.Won >= winLimit)
            return 0;

        return winLimit - stat.Won;
    }

    /// <summary>
    /// bossHealth -1 marks a stage without bosses.
    /// </summary>
    public bool ThereAreBosses()
    {
        if (bossHealth == -1)
            return false;

        return true;
    }

    public int BossesLeft(MetaMissionStat stat)
    {
        if (bossLimit == -1)
            return -1;

        if (stat.KilledBoss >= bossLimit)
            return 0;

        return bossLimit - stat.KilledBoss;
    }

    /// <summary>
    /// Hidden when any limit is used up and its matching hide flag is set; an unlimited limit
    /// reports -1 and so never hides.
    /// </summary>
    public bool Hidden(MetaMissionStat stat)
    {
        if (PlaysLeft(stat) == 0 && hideIfPlayed)
            return true;

        if (WinsLeft(stat) == 0 && hideIfWon)
            return true;

        if (BossesLeft(stat) == 0 && hideIfBoss)
            return true;

        return false;
    }

    /// <summary>
    /// Unlimited limits report -1 and so pass; the boss limit is checked only when the stage has
    /// bosses.
    /// </summary>
    public bool Playable(MetaMissionStat stat)
    {
        if (PlaysLeft(stat) == 0)
            return false;

        if (WinsLeft(stat) == 0)
            return false;

        if (ThereAreBosses() && BossesLeft(stat) == 0)
            return false;

        return true;
    }

    /// <summary>
    /// Replay applies only once normal play is closed and a non-empty replayCost exists.
    /// </summary>
    public bool RePlayable(MetaMissionStat stat)
    {
        if (Playable(stat))
            return false;

        if (replayCost == null || replayCost.Count() == 0)
            return false;

        return true;
    }

    /// <summary>
    /// Returns null when the stage is neither playable nor replayable.
    /// </summary>
    public string[] PlayCost(MetaMissionStat stat)
    {
        if (Playable(stat))
            return playCost;

        if (RePlayable(stat))
            return replayCost;

        return null;
    }
}
