/*
 * Schedules one local notification for each building card still under construction, due when its
 * build finishes. Schedule rebuilds buildingsInProgress from the profile's building cards,
 * skipping cards with under ten seconds left or without a definition. It then words each entry as
 * a first build or an upgrade and clears the list again. CanBeScheduled adds a server switch bit
 * and a per-profile opt-out bit, both 4, to the base checks.
 */
using System.Collections.Generic;

public sealed class FinishedBuildingNotificationTask : ZALVATIANotificationTask
{
  private class BuildingInfo
  {
    private BuildingCardDefinition def = null;

    public BuildingInfo (BuildingCardDefinition def, double secondsLeft)
    {
      this.def = def;
      SecondsLeft = secondsLeft;
    }

    public double SecondsLeft { get; private set; }
    public string Name { get { return def.name; } }
    /// <summary>
    /// Shown level is one above the definition's level, so definition level 0 reads as level 1,
    /// which Schedule treats as a first build.
    /// </summary>
    public int Level { get { return def.level+1; } }
  }

  private List<BuildingInfo> buildingsInProgress = new List<BuildingInfo>(8);

  public FinishedBuildingNotificationTask ()
  {

  }

  public override bool CanBeScheduled ()
  {
    if (!base.CanBeScheduled())
    {
      return false;
    }

    // The server mask must have this bit set, while the same bit set in the profile's PushNotifs
    // turns this task off.
    if ((MetaConstsManager.metaConsts.serverNotifsEnabled & 4/*0x00000004*/) == 0)
    {
      return false;
    }

    if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs & 4/*0x00000004*/) != 0)
    {
      return false;
    }

    return true;
  }

  public override void Schedule (ZALVATIANotificationManager mgr)
  {
    buildingsInProgress.Clear();

    MetaCard[] buildingCards = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
    if (buildingCards != null)
    {
      foreach (MetaCard card in buildingCards)
      {
        System.TimeSpan timeLeft;
        if (card.UnderConstruction(out timeLeft))
        {
          var seconds = timeLeft.TotalSeconds;
          if (seconds >= 10)  // will get processed by server when we ask for updates
          {
            BuildingCardDefinition buildingDef = BuildingCardDefinition.Definition(card);
            if (buildingDef != null)
            {
              buildingsInProgress.Add(new BuildingInfo(buildingDef, seconds));
            }
          }
        }
      }
    }

    if (buildingsInProgress.Count > 0)
    {
      string action = TextManager.Msg("NOTIF_Default_Action");

      foreach (BuildingInfo info in buildingsInProgress)
      {
        string name = TextManager.Msg(info.Name);

        string text;
        if (info.Level == 1)
        {
          text = TextManager.Msg("NOTIF_FinishFirstBuild_Body")
            .Replace("<NAME>", name)
            .Replace("<LEVEL>", info.Level.ToString());
        }
        else
        {
          text = TextManager.Msg("NOTIF_FinishUpgradeBuild_Body")
            .Replace("<NAME>", name)
            .Replace("<LEVEL>", info.Level.ToString());
        }

        // The id embeds the localised name, so two buildings with the same localised name produce
        // the same id.
        mgr.ScheduleLocalNotification("BuildComplete-" + name, info.SecondsLeft, 
          text, action, null, NotificationDraft.Priority.Low, true);
      }
    }

    buildingsInProgress.Clear();
  }
}
