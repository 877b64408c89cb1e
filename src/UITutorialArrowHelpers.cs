/*
 * Decides which tutorial step each menu should point at and runs the main-menu tutorial chain, all
 * through the TutorialEventManager singleton. GetFocusOn_MainMenu scans a fixed priority list,
 * returns the first active step and writes its id with SetActiveTutorialID;
 * GetFocusOn_BottomStripMode reads an id back with GetActiveTutorialID and picks a menu mode from
 * its prefix. The static tutorialType adds or overrides choices in both.
 * LaunchTutorialInsteadOfMenuMode tries the tutorial dialogs in order and, when none starts,
 * counts toward nag dialogs.
 */
using System.Collections.Generic;
using UnityEngine;


public class UITutorialArrowHelpers
{
  
  public enum TutorialType
  {
    None = 0,
    Undefined = 1,
    Quests = 2,
    HeroPoints = 3,
    PVPShip = 4,
    JoinCartel = 5,
    UpgradeHQ = 6,
    FreeGacha = 7,
    PickSquadCard = 8,
    FreeGems = 9,
    SquadBuilder1 = 10,
    SquadBuilder2 = 11,
    SquadBuilder3 = 12
  }

  /// <summary>
  /// Public and never assigned in this class; it gates the extra steps in GetFocusOn_MainMenu and
  /// the gacha choice in GetFocusOn_BottomStripMode.
  /// </summary>
  public static TutorialType tutorialType = TutorialType.None;

  public static bool GetFocusOn_Tutorial_TextInput()
  {
    // True while the selectHomeState step is active.
    return MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("selectHomeState");
  }

  public static TutorialEventManager.TutorialData GetFocusOn_MainMenu()
  {
    // List order is priority: the first step GetActive returns data for wins, so a new step must
    // go in at its place in this order.
    List<string> tutorialList = new List<string> {
      "buildTurretOnPath",
      "upgradeTurret",
      "pierPVPUnlock",
      "playMission2_1",
      "playMission3_1",
      "secondBuilder_1",
      "buildMine_1",
      "buildStorage_1",
      "playMissionD_1",
      "enterName_1",
      "pickSquadCard_1",
      "playBootCamp_1",
      "upgradeSquad_1",
      "playAdvBootCamp_1",
      "upgradeSquadB_1",
      "playMission4_1",
      "promoteSquad_1"
    };

    TutorialEventManager.TutorialData activeTutorialData = null;

    foreach(var idFriendly in tutorialList)
    {
      activeTutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive(idFriendly);

      if(activeTutorialData != null)
      {
        MonoSingletonAuto<TutorialEventManager>.Instance.SetActiveTutorialID(idFriendly);
        return activeTutorialData;
      }
    }

    // Reached only when no listed step is active; upgradeHQ_1 and freeGems are checked only when
    // tutorialType asks for them.
    if (tutorialType == TutorialType.UpgradeHQ)
    {
      activeTutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("upgradeHQ_1");

      if (activeTutorialData != null)
      {
        MonoSingletonAuto<TutorialEventManager>.Instance.SetActiveTutorialID(activeTutorialData.friendlyID);
        return activeTutorialData;
      }
    }

    if (tutorialType == TutorialType.FreeGems)
    {
      activeTutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("freeGems");

      if (activeTutorialData != null)
      {
        MonoSingletonAuto<TutorialEventManager>.Instance.SetActiveTutorialID(activeTutorialData.friendlyID);
        return activeTutorialData;
      }
    }

    // With no step found the active id is cleared, except for the HeroPoints and PickSquadCard
    // types, which keep whatever id was set before.
    if (tutorialType != TutorialType.HeroPoints && tutorialType != TutorialType.PickSquadCard)
      MonoSingletonAuto<TutorialEventManager>.Instance.SetActiveTutorialID(null);

    return null;
  }

  public static string GetFocusOn_ArchipelagoMissions()
  {
    // The first data entry is the mission key; null when there is no mission step, no data array
    // or an empty one.
    TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission();
    if (tutorialData != null && tutorialData.data != null && tutorialData.data.Length > 0)
      return tutorialData.data[0];
    return null;
  }

  public static string GetFocusOn_Archipelago(bool forcePVPShip = false)
  {
    // A tutorial mission wins over the PVP ship; missionUID_pvpEnemy is returned only when forced
    // or when DoPVPShip(false) is true.
    string missionKey = GetFocusOn_ArchipelagoMissions();
    if (missionKey != null)
      return missionKey;
    else if (forcePVPShip || TutorialDialog.DoPVPShip(false))
      return MetaConstsManager.metaConsts.missionUID_pvpEnemy;
    return null;
  }

  public static MenuController.MenuModes GetFocusOn_BottomStripMode()
  {
    // Checks run in order: FreeGacha type, squad steps, ids that are empty or start with play
    // (archipelago only when a mission key exists), then build-style prefixes. Examples with no
    // squad step active: buildMine_1 gives mainMenu, playMission2_1 with a mission key gives
    // archipelago, enterName_1 gives noMode.
    if (tutorialType == TutorialType.FreeGacha)
      return MenuController.MenuModes.gacha;
    if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("upgradeSquad") || MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("promoteSquad") || MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeSquadB_1"))
      return MenuController.MenuModes.squad;
    string tutorialID = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID();
    if (string.IsNullOrEmpty(tutorialID) || tutorialID.StartsWith("play"))
    {
      string missionKey = GetFocusOn_ArchipelagoMissions();
      if (missionKey != null)
        return MenuController.MenuModes.archipelago;
    }
    if (!string.IsNullOrEmpty(tutorialID) && (tutorialID.StartsWith("build") || tutorialID.StartsWith("upgradeHQ") || tutorialID.StartsWith("upgradeTurret") || tutorialID.StartsWith("secondBuilder")))
      return MenuController.MenuModes.mainMenu;
    return MenuController.MenuModes.noMode;
  }

  public static TutorialEventManager.TutorialData GetFocusOn_SquadMember()
  {
    // Priority order for the squad member focus; null when none of the five checks finds an active
    // step.
    TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveEither("upgradeSquad");
    if (tutorialData != null)
      return tutorialData;
    tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("playAdvBootCamp_1");
    if (tutorialData != null)
      return tutorialData;
    tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("upgradeSquadB_1");
    if (tutorialData != null)
      return tutorialData;
    tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("playMission4_1");
    if (tutorialData != null)
      return tutorialData;
    tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveEither("promoteSquad");
    return tutorialData;
  }

  /// <summary>
  /// Every path returns false, so the caller always goes on to open the mode. Pending mission
  /// tutorials are checked for every mode; the dialog chain runs only for mainMenu with
  /// debugNewTutorial set.
  /// </summary>
  public static bool LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes mode)
  {
    MonoSingletonAuto<TutorialEventManager>.Instance.CheckConsumeMissionTutorials();

    if (mode == MenuController.MenuModes.mainMenu && MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial)
    {
      // The first Do call that returns true ends the chain and later steps are not tried, so the
      // order here is priority.
      if (TutorialDialog.DoBuildTurret())
      {
        return false;
      }
      if (TutorialDialog.DoPlayMission2())
      {
        return false;
      }
      if (TutorialDialog.DoUpgradeTurret())
      {
        return false;
      }
      if (TutorialDialog.DoPierPVPUnlock())
      {
        return false;
      }
      if (TutorialDialog.DoPlayMission3_1())
      {
        return false;
      }
      if (TutorialDialog.DoSecondBuilder_1())
      {
        return false;
      }
      if (TutorialDialog.DoBuildMine_1())
      {
        return false;
      }
      if (TutorialDialog.DoBuildStorage_1())
      {
        return false;
      }
      if (TutorialDialog.DoPlayMissionD_1())
      {
        return false;
      }
      if (TutorialDialog.DoEnterName_1())
      {
        return false;
      }
      if (TutorialDialog.DoPickSquadCard_1())
      {
        return false;
      }
      if (TutorialDialog.DoFreeGems())
      {
        return false;
      }
      if (TutorialDialog.DoPlayBootCamp_1())
      {
        return false;
      }
      if (TutorialDialog.DoQuests_1())
      {
        return false;
      }
      if (TutorialDialog.DoPushRequests())
      {
        return false;
      }
      if (TutorialDialog.DoUpgradeHQ_1())
      {
        return false;
      }
      if (TutorialDialog.DoUpgradeSquad_1())
      {
        return false;
      }
      if (TutorialDialog.DoPlayAdvBootCamp_1())
      {
        return false;
      }
      if (TutorialDialog.DoUpgradeSquadB_1())
      {
        return false;
      }
      if (TutorialDialog.DoPlayMission4_1())
      {
        return false;
      }
      if (TutorialDialog.DoPromoteSquad())
      {
        return false;
      }
      if (TutorialDialog.DoJoinCartel())
      {
        return false;
      }
      if (TutorialDialog.DoRateGame())
      {
        return false;
      }
      // Nags and saving prefs happen only when no dialog in the chain returned true.
      UITutorialArrowHelpers.CheckTutorialNags();
      MonoSingletonAuto<TutorialEventManager>.Instance.SavePrefs();
    }
    return false;
  }

  static bool CheckTutorialNags()
  {
    // Players at or above disableNagsHeroLevel leave here before any counter moves.
    if (MonoSingletonAuto<ProfileManager>.Instance.GetHeroXPLevel() >= MetaConstsManager.metaConsts.disableNagsHeroLevel)
      return false;
    MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadLevelNag++;
    MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadPromoteNag++;
    MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceHeroPointsNag++;
    MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceGachaNag++;
    MonoSingletonAuto<TutorialEventManager>.Instance.mainMenuSinceGoldNag++;
    MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag++;
    // Shared gate: missionsSinceAnyNag must exceed minAnyNagInterval. With an interval of 3, the
    // first three counted calls return here and the fourth reaches the nags; the per-nag counters
    // keep growing meanwhile.
    if (MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag <= MetaConstsManager.metaConsts.minAnyNagInterval)
      return false;
    // Each nag is tried only when its own counter exceeds its interval, since && skips the dialog
    // call otherwise; a nag that returns true resets its own counter and the shared one, and ends
    // the checks.
    if (MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceGachaNag > MetaConstsManager.metaConsts.minGachaNagInterval && TutorialDialog.DoGachaNag())
    {
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceGachaNag = 0;
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag = 0;
      return true;
    }
    if (MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadLevelNag > MetaConstsManager.metaConsts.minSquadLevelNagInterval && TutorialDialog.DoSquadLevelNag())
    {
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadLevelNag = 0;
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag = 0;
      return true;
    }
    if (MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadPromoteNag > MetaConstsManager.metaConsts.minSquadPromoteNagInterval && TutorialDialog.DoSquadPromoteNag())
    {
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSquadPromoteNag = 0;
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag = 0;
      return true;
    }
    if (MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceHeroPointsNag > MetaConstsManager.metaConsts.minHeroPointsNagInterval && TutorialDialog.DoHeroPointsNag())
    {
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceHeroPointsNag = 0;
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag = 0;
      return true;
    }
    if (MonoSingletonAuto<TutorialEventManager>.Instance.mainMenuSinceGoldNag > MetaConstsManager.metaConsts.minGoldNagInterval && TutorialDialog.DoGoldNag())
    {
      MonoSingletonAuto<TutorialEventManager>.Instance.mainMenuSinceGoldNag = 0;
      MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAnyNag = 0;
      return true;
    }
    return false;
  }
}
