/*
 * Schedules one local notification for each squad card whose promotion is still running, due when
 * it ends. Schedule fills membersBeingPromoted from the profile's squad cards that have at least
 * ten seconds left and a squad definition. It sends one message per member with its number, title
 * and new rank, then clears the list. CanBeScheduled adds bit 8, which must be enabled on the
 * server mask and clear in the profile's opt-out bits, to the base checks.
 */
using System.Collections.Generic;

public sealed class FinishedSquadPromoteNotificationTask : ZALVATIANotificationTask
{
  private class MemberInfo
  {
    private SquadCardDefinition def = null;

    public MemberInfo (SquadCardDefinition def, double secondsLeft)
    {
      this.def = def;
      SecondsLeft = secondsLeft;
    }

    public double SecondsLeft { get; private set; }
    public string BaseID { get { return def.baseID; } }
    /// <summary>
    /// One above the definition rank, and GetLocalisedRank looks up RANKNAME_ with this value, so
    /// definition rank 2 gives RANKNAME_3.
    /// </summary>
    public int Rank { get { return def.rank+1; } }

    public string GetFullLocalisedName ()
    {
      var baseName = string.Format("CTITLE_{0}", def.baseID);
      var numberKey = string.Format("CNUMBER_{0}", def.baseID);

      // Puts the CNUMBER_ text for the base ID first, then a space, then its CTITLE_ text.
      return string.Format("{0} {1}", TextManager.Msg(numberKey), TextManager.Msg(baseName));
    }

    public string GetLocalisedRank ()
    {
      return TextManager.Msg("RANKNAME_" + Rank);
    }
  }

  private List<MemberInfo> membersBeingPromoted = new List<MemberInfo>(8);

  public FinishedSquadPromoteNotificationTask ()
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
    membersBeingPromoted.Clear();

    MetaCard[] squadCards = MonoSingletonAuto<ProfileManager>.Instance.SquadCards();
    if (squadCards != null)
    {
      foreach (MetaCard card in squadCards)
      {
        System.TimeSpan timeLeft;
        if (card.UnderConstruction(out timeLeft))
        {
          var seconds = timeLeft.TotalSeconds;
          if (seconds >= 10)  // will get processed by server when we ask for updates
          {
            SquadCardDefinition squadDef = MonoSingletonAuto<CardDefinitionManager>.Instance
              .CardDefinition<SquadCardDefinition>(card.FID);
            
            if (squadDef != null)
            {
              membersBeingPromoted.Add(new MemberInfo(squadDef, seconds));
            }
          }
        }
      }
    }

    foreach (MemberInfo member in membersBeingPromoted)
    {
      string fullName = member.GetFullLocalisedName();
      string text = TextManager.Msg("NOTIF_FinishFirstSquadPromote_Body").Replace("<NAME>", fullName).Replace("<RANK>", member.GetLocalisedRank());
      string action = TextManager.Msg("NOTIF_Default_Action");

      // Keyed by base ID, so two cards sharing a base ID give the same notification id.
      mgr.ScheduleLocalNotification("SquadMemberPromote-" + member.BaseID, member.SecondsLeft,
        text, action, null, NotificationDraft.Priority.Low, true);
    }

    membersBeingPromoted.Clear();
  }
}
