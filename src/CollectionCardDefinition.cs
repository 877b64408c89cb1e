using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// Used for holding collection card definitions, for collection UI info
[Serializable]
public class CollectionCardDefinition : CardDefinition
{
    public string[] collectionIDs;      // references to all collection IDs. New collections == new video poker levels
    public int[] collectionRanks;
    public string[] collectionRewards;  // rewards associated hookups to the description of the cards
    public int tree;
    public string cardIcon;

    // The values of tree: the card's collection tree.
    public static class Tree
    {
        public const int Normal = 0;
        public const int Legendary = 1;
    }

    /// <summary>
    /// Fills the four values for the collection screen. collectionRewards is indexed by position in
    /// the sorted rank list, so it must be listed in ascending rank order to line up.
    /// </summary>
    public void GetUIInfo(out bool rewardsToBeCollected, out bool allComplete, out int rankToAchieve, out string rewardToAchieve)
    {
        rewardsToBeCollected = false;
        allComplete = false;
        rewardToAchieve = string.Empty;
        rankToAchieve = 0;

        List<int> collectionRanksSorted = new List<int>(collectionRanks);
        collectionRanksSorted.Sort((x, y) => x.CompareTo(y)); // low to high so that ranks are sequential from bottom to top

        int index = 0; // default starting index

        MetaCard[] collectionCards = MonoSingletonAuto<ProfileManager>.Instance.CollectionCards();
        // No profile entry for this card means nothing is earned yet, so index stays 0, the lowest
        // rank.
        int collectionCardIndex = collectionCards.FindIndex(0, x => x.FID == friendlyID);
        if (collectionCardIndex >= 0)
        {
            MetaCard collectionCard = collectionCards[collectionCardIndex];
            rewardsToBeCollected = collectionCard.Rewards != null && collectionCard.Rewards.Length > 0;

            if (collectionCard.CollectedRanks != null && collectionCard.CollectedRanks.Length > 0)
            // even if the default index is 0, we might be finished
            // also this becomes redundant if our ranks only go up for completion of levels
            {
                List<int> rewardHistorySorted = new List<int>(collectionCard.CollectedRanks);
                rewardHistorySorted.Sort((x, y) => x.CompareTo(y)); // same low to high comparison
                // With rewards waiting, index stays on the last earned rank so the screen shows
                // what was just earned; otherwise it moves one step past it.
                if (rewardsToBeCollected)
                {
                    var lastEarnedRank = rewardHistorySorted.Last();                       // last rank earned 
                    int indexOfLastEarnedRank = collectionRanksSorted.FindIndex(x => x == lastEarnedRank);    // index of last rank earned for the current collection
                    if (indexOfLastEarnedRank >= 0)
                    {
                        index = indexOfLastEarnedRank;  // Last rank you have earned not the next number to earn (see else condition below) to get the right description
                    }
                }
                else
                {
                    var lastEarnedRank = rewardHistorySorted.Last();                       // last rank earned 
                    int indexOfLastEarnedRank = collectionRanksSorted.FindIndex(x => x == lastEarnedRank);    // index of last rank earned for the current collection
                    if (indexOfLastEarnedRank >= 0)
                    {
                        // Need to check if this index is displayable in the collection UI array
                        index = Mathf.Min(collectionRanksSorted.Count - 1, indexOfLastEarnedRank + 1); // if this is the last card then select it 
                    }

                    // allComplete is only worked out when no rewards are waiting; otherwise it
                    // stays false.
                    allComplete = true;
                    foreach (var rank in collectionRanksSorted)
                    {
                        if (!rewardHistorySorted.Contains(rank))
                        {
                            allComplete = false; // we didn't find the current  ranks in the reward history, thus incomplete
                            break;
                        }
                    }
                }
            }

            if (rewardsToBeCollected)
            {
                int totalReward = 0;
                // Rewards are "name:amount" strings, and only entries named like the first are
                // summed, e.g. "coins:10","coins:5","gems:2" gives "coins:15". int.Parse throws on
                // a missing or non-numeric amount.
                string rewardName = collectionCard.Rewards[0].Split(':')[0];
                foreach (var reward in collectionCard.Rewards)
                {
                    string[] splitName = reward.Split(':');
                    if (splitName[0] == rewardName)
                    {
                        totalReward += int.Parse(splitName[1]);
                    }
                }
                rewardToAchieve = string.Format("{0}:{1}", rewardName, totalReward);
            }
            else
            {
                rewardToAchieve = allComplete ? string.Empty : collectionRewards[index];
            }
        }
        else
        {
            rewardToAchieve = collectionRewards[index]; // set the default view given index, we haven't earned a card yet
        }
        // Needs at least one rank. A complete collection still reports the top rank here.
        rankToAchieve = collectionRanksSorted[index]; // all paths lead here
    }
}
