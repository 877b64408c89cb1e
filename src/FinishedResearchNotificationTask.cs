/// <summary>
/// Schedules research-complete notifications for one research list, chosen at construction:
/// WarFactory reads warFactroyResearchList and HQTroops reads troopDonateList. For each ID, the
/// part before the first underscore is matched as a prefix against the FIDs of the profile's
/// attribute cards, and the first match is used. For example, ID "Tank_Armor" matches the first
/// card whose FID starts with "Tank". A matched card with at least ten seconds of construction left
/// and an attribute definition gets a notification showing the CTITLE name of that prefix and the
/// definition level plus one, keyed by FID. CanBeScheduled adds checks on bit 128.
/// </summary>
public sealed class FinishedResearchNotificationTask : ZALVATIANotificationTask
{
  public enum ResearchType
  {
    WarFactory,
    HQTroops,
  }

  private ResearchType researchType;
  private readonly char[] cardNameSeparator = new char[]{'_'};

  public FinishedResearchNotificationTask (ResearchType researchType)
  {
    this.researchType = researchType;
  }

  public override bool CanBeScheduled ()
  {
    if (!base.CanBeScheduled())
    {
      return false;
    }

    if ((MetaConstsManager.metaConsts.serverNotifsEnabled & 128/*0x00000080*/) == 0)
    {
      return false;
    }

    if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs & 128/*0x00000080*/) != 0)
    {
      return false;
    }

    return true;
  }

  public override void Schedule (ZALVATIANotificationManager mgr)
  {
    string[] cardIDs = GetResearchCardIDs();
    if (cardIDs == null)
    {
      return;
    }

    MetaCard[] attributeCards = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
    if (attributeCards == null)
    {
      return;
    }

    foreach (string cardID in cardIDs)
    {
      MetaCard card = null;

      string[] splitBaseFID = cardID.Split(cardNameSeparator, 2);
      int index = CollectionExtensionMethods.FindIndex(attributeCards, 0, (x) => { return x.FID.StartsWith(splitBaseFID[0]); });
      if (index >= 0)
      {
        card = attributeCards[index];
      }

      System.TimeSpan timeLeft;
      if ((card != null) && card.UnderConstruction(out timeLeft))
      {
        var seconds = timeLeft.TotalSeconds;
        if (seconds >= 10)  // will get processed by server when we ask for updates
        {
          AttributeCardDefinition attributeDef = MonoSingletonAuto<CardDefinitionManager>.Instance
            .CardDefinition<AttributeCardDefinition>(card.FID);

          if (attributeDef != null)
          {
            int level = attributeDef.level + 1;

            string name = TextManager.Msg(string.Format("CTITLE_{0}", splitBaseFID[0]));
            string text = TextManager.Msg("NOTIF_ResearchComplete_Body")
              .Replace("<NAME>", name)
              .Replace("<LEVEL>", level.ToString());

            string action = TextManager.Msg("NOTIF_Default_Action");

            mgr.ScheduleLocalNotification("Researched-" + card.FID, seconds,
              text, action, null, NotificationDraft.Priority.Low, true);
          }
        }
      }
    }
  }

  private string[] GetResearchCardIDs ()
  {
    switch (researchType)
    {
      case ResearchType.WarFactory:
      {
        return MetaConstsManager.metaConsts.warFactroyResearchList;
      }

      case ResearchType.HQTroops:
      {
        return MetaConstsManager.metaConsts.troopDonateList;
      }
    }

    return null;
  }
}
