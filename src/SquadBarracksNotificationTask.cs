/*
 * Schedules at most two barrack-cooldown notifications: one when the soonest squad finishes,
 * naming it, and a general one when the last finishes if two or more are cooling down. Schedule
 * collects barracks whose card has more than ten seconds left before its first time stamp. It
 * sorts them by seconds left, ascending, and clears the list after scheduling. CanBeScheduled uses
 * bit 8, the same bit as the squad-promotion task, on the server mask and in the profile's opt-out
 * bits.
 */
using System.Collections.Generic;

public sealed class SquadBarracksNotificationTask : ZALVATIANotificationTask
{
  private class SquadInfo
  {
    private BarrackCardDefinition def = null;
    private int squadIndex = -1;

    public SquadInfo (BarrackCardDefinition def, double secondsLeft, int squadIndex)
    {
      this.def = def;
      SecondsLeft = secondsLeft;
      this.squadIndex = squadIndex;
    }

    public double SecondsLeft { get; private set; }
    public string BaseID { get { return def.baseID; } }
    public int UpgradedLevel { get { return def.level+1; } }

    public string GetLocalisedName ()
    {
      int upgradedLevel = def.level + 1;
      // The CTITLE_ text may hold a <LEVEL> placeholder, which is filled with the definition level
      // plus one.
      string name = TextManager.Msg(string.Format("CTITLE_{0}", def.baseID))
        .Replace("<LEVEL>", upgradedLevel.ToString());
      return name;
    }
  }

  private List<SquadInfo> squadsCoolingDown = new List<SquadInfo>(8);

  public SquadBarracksNotificationTask ()
  {

  }

  public override bool CanBeScheduled ()
  {
    if (!base.CanBeScheduled())
    {
      return false;
    }

    if ((MetaConstsManager.metaConsts.serverNotifsEnabled & 8/*0x00000008*/) == 0)
    {
      return false;
    }

    if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs & 8/*0x00000008*/) != 0)
    {
      return false;
    }

    return true;
  }

  public override void Schedule (ZALVATIANotificationManager mgr)
  {
    squadsCoolingDown.Clear();

    List<KeyValuePair<MetaCard, BarrackCardDefinition>> barracks = BarrackCardDefinition.BuildBarrackList();
    if (barracks != null)
    {
      int squadIndex = 0;
      foreach (KeyValuePair<MetaCard, BarrackCardDefinition> barrack in barracks)
      {
        MetaCard card = barrack.Key;
        if (card != null)
        {
          squadIndex++;

          double secondsLeft = GetSecondsUntilCooldown(card);
          // Strictly more than ten seconds here, whereas the other tasks accept exactly ten.
          if (secondsLeft > 10)
          {
            squadsCoolingDown.Add(new SquadInfo(barrack.Value, secondsLeft, squadIndex));
          }
        }
      }
    }

    // Ascending order puts the soonest cooldown at index 0 and the latest at the end; with only
    // one squad, just the first notification is sent.
    squadsCoolingDown.Sort((SquadInfo x, SquadInfo y) => {
      return x.SecondsLeft.CompareTo(y.SecondsLeft);
    });

    if (squadsCoolingDown.Count >= 1)
    {
      SquadInfo squad = squadsCoolingDown[0];
      string squadName = squad.GetLocalisedName();
      string text = TextManager.Msg("NOTIF_FinishFirstBarrackCooldown_Body").Replace("<NAME>", squadName);
      string action = TextManager.Msg("NOTIF_Default_Action");

      mgr.ScheduleLocalNotification("FirstSquadCooldown-" + squad.BaseID, squad.SecondsLeft,
        text, action, null, NotificationDraft.Priority.Low, true);
    }

    if (squadsCoolingDown.Count >= 2)
    {
      SquadInfo squad = squadsCoolingDown[squadsCoolingDown.Count - 1];
      string text = TextManager.Msg("NOTIF_FinishLastBarrackCooldown_Body");
      string action = TextManager.Msg("NOTIF_Default_Action");

      mgr.ScheduleLocalNotification("LastSquadCooldown-" + squad.BaseID, squad.SecondsLeft,
        text, action, null, NotificationDraft.Priority.Low, true);
    }

    squadsCoolingDown.Clear();
  }

  /// <summary>
  /// Reads the span from the first time stamp to server time; a card with no time stamps gives 0,
  /// which the caller then skips.
  /// </summary>
  private double GetSecondsUntilCooldown (MetaCard card)
  {
    if ((card.TimeStamps != null) && (card.TimeStamps.Length > 0))
    {
      return card.TimeStamps[0].SpanToServer().TotalSeconds;
    }

    return 0;
  }
}
