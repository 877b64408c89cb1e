/*
 * Keeps a static per-slot table of upcoming reward entries, each holding a slot, an absolute local
 * due time and a text key. AddFutureReward creates an entry the first time a slot is seen and
 * re-arms that same entry on later calls. RemovePendingRewards only clears each entry's Enabled
 * flag, so entries stay in the table and can be re-armed later.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public sealed class ConstantRewardNotificationTask : ZALVATIANotificationTask
{
  public ConstantRewardNotificationTask ()
  {

  }

  private sealed class RewardEntry
  {
  public bool Enabled { get; set; }
  public int Slot { get; private set; }
  public DateTime RewardTime { get; private set; }
  public string BodyText { get; private set; }

  /// <summary>
  /// Slot 0 picks the initial-reward text key, and every other slot picks the constant-reward key.
  /// </summary>
  public void Set (int rewardSlot, double secondsFromNow)
  {
    string textMsg = (rewardSlot == 0) ? "NOTIF_InitialReward_Body" : "NOTIF_ConstReward_Body";
    Set(rewardSlot, textMsg, secondsFromNow);
  }

  public void Set (int rewardSlot, string textMsg, double secondsFromNow)
  {
    Enabled = true;
    Slot = rewardSlot;
    // Stored as an absolute local time, so 3600 seconds set at 10:00 gives 11:00.
    RewardTime = System.DateTime.Now.AddSeconds(secondsFromNow);
    BodyText = textMsg;
  }

  public bool IsPremiumReward ()
  {
    return (Slot == 0);
  }

  public bool IsConstantReward ()
  {
    return (!IsPremiumReward());
  }
}

  /// <summary>
  /// Keyed by slot, so a slot holds at most one entry, shared across all instances.
  /// </summary>
  private static Dictionary<int, RewardEntry> futureRewards = new Dictionary<int, RewardEntry>(4);

  public static void RemovePendingRewards ()
  {
    foreach (RewardEntry fr in futureRewards.Values)
    {
      fr.Enabled = false;
    }
  }

  public static void AddFutureReward (int rewardSlot, double secondsFromNow)
  {
    RewardEntry entry;
    if (!futureRewards.TryGetValue(rewardSlot, out entry))
    {
      entry = new RewardEntry();
      futureRewards.Add(rewardSlot, entry);
    }

    if (entry != null)
    {
      entry.Set(rewardSlot, secondsFromNow);
    }
  }
}
