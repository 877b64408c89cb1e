/// <summary>
/// Schedules a notification for each gacha pack type that has a card definition and a card in the
/// profile, due when that card's TimeTillUpgrade elapses. A type is skipped when under ten seconds
/// remain. Besides the base checks, CanBeScheduled needs bit 1024 set on the server mask, that bit
/// clear in the profile's PushNotifs, and an HQ level of at least minLevelForGachaMode.
/// </summary>
public sealed class FreeGachaNotificationTask : ZALVATIANotificationTask
{
  public FreeGachaNotificationTask ()
  {
    
  }

  public override bool CanBeScheduled ()
  {
    if (!base.CanBeScheduled())
    {
      return false;
    }

    if ((MetaConstsManager.metaConsts.serverNotifsEnabled & 1024/*0x00000400*/) == 0)
    {
      return false;
    }

    if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs & 1024/*0x00000400*/) != 0)
    {
      return false;
    }

    if (MonoSingletonAuto<ProfileManager>.Instance.GetHQLevel() < MetaConstsManager.metaConsts.minLevelForGachaMode)
    {
      return false;
    }

    return true;
  }

  public override void Schedule (ZALVATIANotificationManager mgr)
  {
    string[] gachaPackIDs = MenuMode_Gacha.GetGachaPackTypes();
    foreach (string key in gachaPackIDs)
    {
      if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(key) != null)
      {
        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(key);
        if (card != null)
        {
          double timeToNext = card.TimeTillUpgrade().TotalSeconds;
          if (timeToNext >= 10)  // will get processed by server when we ask for updates
          {
            string text = "NOTIF_FreeGacha_Body";
            string action = "NOTIF_Default_Action";

            mgr.ScheduleLocalNotification("FreeGacha-" + key, timeToNext, 
              text, action, null, NotificationDraft.Priority.Low);
          }
        }
      }
    }
  }
}
