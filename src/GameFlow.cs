/*
 * Drives the game's top-level lifecycle as a chain of coroutines, all hosted on the
 * GameFlowController singleton. GameShell loops forever: it runs Boot, then alternates between the
 * front-end menu stage and a level stage until GameFlowController.ForceRestart is raised, and then
 * it starts again from Boot with a higher boot count. Boot loads the splash screen, waits for
 * server login, applies patches or a content update, then makes a series of server requests. Each
 * request is awaited by polling a completion flag that its callback sets, and any failure jumps to
 * a shared error path that waits for ForceRestart before retrying. LoadLevel and UnloadLevel
 * manage scene groups for both the front end and gameplay, and RunLevel wraps a level with
 * optional interstitial ad handling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using ZALVATIA.Utils;


/// <summary>
/// This script controls the overall flow of the game, from Boot to completion. 
/// When we reach a particular stage in the gameflow (eg loading a game), we run
/// a coroutine for that stage.
/// </summary>
public class GameFlow
{
    /// <summary>
    /// Holds only the most recent stage's timer; each StartStageTimer call replaces it.
    /// </summary>
    private static DebugTimeSpan stageTimer = null;
    /// <summary>
    /// Non-null only during the first GameShell pass (boot count 0); LogFirstBootToUITimer reports
    /// it once the front-end menu is active.
    /// </summary>
    private static DebugTimeSpan firstBootToUITimer = null;
    /// <summary>
    /// Incremented only when a level run from GameShell ends without ForceRestart. It is never
    /// reset here, so it keeps counting across shell restarts.
    /// </summary>
    private static int gameCycleCount = 0;
    /// <summary>
    /// Mirrors GameShell's bootCount at the top of each pass: 0 on first boot, 1 after the first
    /// restart, and so on.
    /// </summary>
    private static int shellCycleCount = 0;

    /// <summary>
    /// This static class has no MonoBehaviour of its own, so every coroutine runs on the
    /// GameFlowController singleton. Their lifetime is therefore tied to that object.
    /// </summary>
    public static Coroutine StartCoroutine(IEnumerator routine)
    {
        return MonoSingleton<GameFlowController>.Instance.StartCoroutine(routine);
    }


    /// <summary>
    /// Builds the label from a fixed prefix and the stage name; for example "PreBoot" gives
    /// "[SDATA] PreBoot ".
    /// </summary>
    private static void StartStageTimer(string stageName)
    {
        stageTimer = new DebugTimeSpan("[SDATA] " + stageName + " ");
    }

    private static void LogStageTimer()
    {
    }

    /// <summary>
    /// We make this distiction because we want the first Boot to UI
    /// time to be distinct from our subsequent boot to UI times.
    /// </summary>
    /// <param name="bootCount"></param>
    private static void StartFirstBootToUITimer(int bootCount)
    {
        // Cleared first so that on any later boot the field stays null and LogFirstBootToUITimer
        // does nothing.
        firstBootToUITimer = null;

        // Only boot count 0 creates the timer; a restart with bootCount 1 leaves it null.
        if (bootCount == 0)
        {
            firstBootToUITimer = new DebugTimeSpan("[SDATA] First boot to UI");
        }
    }

    /// <summary>
    /// Does nothing on every boot after the first, because StartFirstBootToUITimer left the field
    /// null.
    /// </summary>
    private static void LogFirstBootToUITimer()
    {
        if (firstBootToUITimer != null)
        {
            firstBootToUITimer.Log();
        }
    }

    /// <summary>
    /// Read-only access to the count of completed GameShell level runs.
    /// </summary>
    public static int GameCycleCount()
    {
        return gameCycleCount;
    }

    /// <summary>
    /// Read-only access to the boot count of the current GameShell pass.
    /// </summary>
    public static int ShellCycleCount()
    {
        return shellCycleCount;
    }


    /// <summary>
    /// Top-level coroutine that never finishes on its own. Each outer pass runs Boot, then the
    /// front end and level loop, and starts over with bootCount increased by one whenever
    /// ForceRestart is set.
    /// </summary>
    public static IEnumerator GameShell()
    {
        // Runs once before the boot loop, so a shell restart does not repeat the download.
        yield return StartCoroutine(DownloadObb.DownloadObb_Async());

        int bootCount = 0;

        while (true)
        {
            // Published before Boot runs, so other code sees the current pass's boot count during
            // boot.
            shellCycleCount = bootCount;

            StartStageTimer("PreBoot");

            StartFirstBootToUITimer(bootCount);
            // Restart hooks run before Boot on every pass, including the first.
            MonoSingleton<GameFlowController>.Instance.OnGameShellRestart();
            MonoSingletonAuto<MissionManager>.Instance.PreBoot();

            LogStageTimer();

            DebugTimeSpan initialBootTimer = new DebugTimeSpan("[SDATA] - First Boot To UI");

            // Always make sure that this coroutine is called through GameFlowController
            yield return MonoSingleton<GameFlowController>.Instance.StartFlowStage(
                GameFlow.Boot(bootCount), "Boot");

            // Runs only after Boot has fully returned, which means the tutorial and every boot
            // request have finished.
            MonoSingletonAuto<MissionManager>.Instance.OnBoot();

            // Alternates the front end and a level until ForceRestart is raised after either
            // stage.
            while (true)
            {
                yield return MonoSingleton<GameFlowController>.Instance.
                    StartFlowStage(RunFrontend(), "FrontEnd");

                // A restart raised in the menu skips the level and falls through to a fresh Boot.
                if (GameFlowController.ForceRestart)
                {
                    break;
                }

                // Passes true so ads may follow the level; the tutorial path in PlayTutorial
                // passes false.
                yield return MonoSingleton<GameFlowController>.Instance.
                    StartFlowStage(GameFlow.RunLevel(true), "MainGame");  

                if (GameFlowController.ForceRestart)
                {
                    break;
                }
                else
                {
                    // Counted only when the level ended without a restart request.
                    gameCycleCount++;
                }
            }

            // Called on each exit from the inner loop, before bootCount grows and Boot runs again.
            MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerProfileChanging();

            // A non-zero count makes the next Boot unload the menu scenes and wait for the old
            // splash screen to disappear.
            bootCount++;
        }
    }

    /// <summary>
    /// Boot sequence, retried inside its own loop. The loop continues after a server error or
    /// failed login, and it breaks only when the tutorial stage finishes without ForceRestart.
    /// </summary>
    public static IEnumerator Boot(int bootCount)
    {
        // Starts at 30 and rises by 10 each time ServerBootTime reaches it; for example, at 30 it
        // becomes 40, then 50 at 40. It is reset to 30 on each attempt.
        float bootWaitThreshold = 30;

        // On a restart, the previous session's menu scenes must be unloaded before a new splash is
        // loaded.
        if (bootCount > 0)
        {
            StartStageTimer("BootUnload");
            yield return GameFlow.StartCoroutine(MenuController.UnloadScenes(true));
            LogStageTimer();
        }

        // Set once per Boot call, before the retry loop. Each attempt later calls
        // ResetBootFileGroups on the profile manager.
        MonoSingletonAuto<ProfileManager>.Instance.SetBootFileGroups(new List<string>() { "Boot1", "Boot2" });

        // Each pass is one boot attempt. continue retries from the splash screen, and break ends
        // Boot.
        while (true)
        {
            StartStageTimer("PreSplash");

            MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(AnalyticsDataManager.gamePoints_Boot, string.Empty, 0, 0, string.Empty);

            EventManager.BroadcastEvent("OnBeginBootFlow");

            MenuController.OnBeginBootFlow();

            // Cleared at the start of each attempt so a restart request from earlier does not
            // immediately satisfy the waits further on.
            GameFlowController.ForceRestart = false;
            GameFlowController.InitInactivityTimeOut();

            bootWaitThreshold = 30;

            // This prevents transitions from slipping through the cracks.
            TransitionManager.ForceStopTransition();

            // Only on a restart can an old SplashScreen instance still exist. Waiting for it to go
            // keeps the old and new splash from overlapping.
            if (bootCount > 0)
            {
                while (MonoSingleton<SplashScreen>.ValidInstance(false))
                {
                    yield return Core.WaitForEndOfFrame;
                }
            }

            // Awaited here, so the splash scene is loaded before LogoComplete is polled.
            yield return GameFlow.StartCoroutine(SceneHelper.LoadSceneAdditive("SplashScreen"));

            LogStageTimer();

            // Waits every frame until the logo part of the splash has finished.
            while (!MonoSingleton<SplashScreen>.Instance.LogoComplete())
            {
                yield return null;
            }

            StartStageTimer("LoadGlobalScenes");

            MonoSingleton<SplashScreen>.Instance.SetProgressBarStage(SplashScreen.ProgressStage.serverData);
            // The boot camera is turned off once the splash screen is up.
            MonoSingleton<GameFlowController>.Instance.bootCamera.gameObject.SetActive(false);
            // Not awaited here. Completion is checked much later through GlobalScenesReady, so
            // scene loading overlaps the login wait.
            GameFlow.StartCoroutine(ZALVATIA.GlobalSceneData.LoadGlobalScenes(MonoSingleton<GameFlowController>.Instance.globalScenesPrefab));
            GameFlowController.OnBeginLoadServerData();
            MonoSingletonAuto<ProfileManager>.Instance.ForceRestart();
            MonoSingletonAuto<ProfileManager>.Instance.ResetBootFileGroups();
            ServerErrorHandler.RegisterServerRetryHandler();
            // Not awaited; login progress is observed by polling logInStatus in the loop below.
            GameFlow.StartCoroutine(MonoSingletonAuto<ProfileManager>.Instance.WaitForInit());
            LogStageTimer();
            StartStageTimer("WaitForProfile");

            // Wait for the profile manager to complete requesting data from the server.

            int patchUpdateValidity = -1;

            // Keeps waiting while the status is InProgress, Complete or Initializing. Complete is
            // a waiting state here, and any other status ends the loop.
            while ((MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.InProgress)
                || (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.Complete)
                || (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.Initializing))
            {
                GameFlowController.UpdateServerBootTime();

                // The value is -1 when unknown, 0 when no patch is needed and 1 when one is. Once
                // it leaves -1 it is not queried again.
                if (patchUpdateValidity == -1) // Retried until the metaconsts are available.
                {
                    // ValidPatchUpdatePath returns -1 until the metaconsts exist, so this retries
                    // every frame until server data arrives.
                    patchUpdateValidity = GameFlow.ValidPatchUpdatePath();

                    if (patchUpdateValidity == 0)
                    {
                        // Tells the splash screen that no patch update is coming for this boot.
                        MonoSingleton<SplashScreen>.Instance.SetValidContentUpdate(false);
                    }
                }

                yield return Core.WaitForEndOfFrame;

                if (GameFlowController.ServerBootTime >= bootWaitThreshold)
                {
                    bootWaitThreshold += 10;
                }
            }

            // Cancelling login quits the application and ends the coroutine.
            if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.UserCancel)
            {
                Application.Quit();
                yield break;
            }

            // Ended is the only status that continues the boot. Any other status goes to the else
            // branch, which shows an error and retries.
            if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.Ended)
            {
                LogStageTimer();

                StartStageTimer("PostBootAwake");

                // These settings depend on the metaconsts, which are only guaranteed after login
                // has ended.
                MonoSingletonAuto<DeviceSettings>.Instance.ApplyTweakSheetProperties();
                MonoSingleton<DebugGlobal>.Instance.SetDeviceSettings();
                MonoSingletonAuto<AssetManager>.Instance.SetLoadPolicy(MetaConstsManager.metaConsts.loadPolicy);

                MenuController.SpinnerVisDelay = MetaConstsManager.metaConsts.uiSpinnerVisDelay;

                RemapABTestMsgKeys();

                LogStageTimer();

                StartStageTimer("SplashWait");

                // Blocks until the player dismisses any pending-maintenance dialog.
                yield return GameFlow.StartCoroutine(ServerMaintainanceCheck());

                LogStageTimer();

                // The same patchContent flag makes ValidPatchUpdatePath return 0, so the splash
                // only expects a patch when this branch is taken.
                if (MonoSingleton<DebugGlobal>.Instance.patchContent)
                {
                    StartStageTimer("UpdatePatches");

                    yield return GameFlow.StartCoroutine(UpdatePatches());

                    LogStageTimer();
                }
                else
                {
                    StartStageTimer("UpdateContent");

                    yield return GameFlow.StartCoroutine(UpdateContent());

                    LogStageTimer();
                }

                // Waits for the global scenes load started before the login wait.
                while (!ZALVATIA.GlobalSceneData.GlobalScenesReady)
                {
                    yield return Core.WaitForEndOfFrame;
                }

                // There are exactly seven StepServerExtraProgress calls below, one after each of:
                // common components, notifications, mission boot, island cards, barracks cards,
                // global post and the profile-changed analytics. Together they add up to 1.
                float extraRequestStep = 1f / 7; // We have seven more requests to track...

                StartStageTimer("LoadCommonComponents");

                yield return GameFlow.StartCoroutine(MonoSingleton<GameFlowController>.Instance.LoadCommonComponents());

                LogStageTimer();

                // First of the seven progress steps.
                MonoSingleton<SplashScreen>.Instance.StepServerExtraProgress(extraRequestStep);

                StartStageTimer("SyncNotificationSettings");

                MonoSingleton<ZALVATIANotificationManager>.Instance.RegisterPushNotifications(); 

                LogStageTimer();

                MonoSingleton<SplashScreen>.Instance.StepServerExtraProgress(extraRequestStep);

                // Shared by every request below. requestComplete is reset before each request, and
                // requestError only needs resetting where an earlier request may have set it.
                bool requestComplete = false;
                bool requestError = false;

                // The callback sets both flags; the loop below polls them once per frame.
                MonoSingletonAuto<MissionManager>.Instance.OnBoot_Async(delegate(bool err)
                    {
                        requestComplete = true;
                        requestError = err;
                    });

                while (!requestComplete)
                {
                    yield return null;
                }

                if (requestError)
                {
                    // A failed request skips the rest of the attempt and goes to the shared
                    // failure handling at BootFlowFail.
                    goto BootFlowFail;
                }

                MonoSingleton<SplashScreen>.Instance.StepServerExtraProgress(extraRequestStep);

                requestComplete = false;
                // Reuses requestComplete, which is reset just above. requestError is still false
                // here because a true value would have jumped away.
                MonoSingletonAuto<IslandManager>.Instance.ValidateIslandCards(delegate(bool err)
                    {
                        requestComplete = true;
                        requestError = err;
                    });

                while (!requestComplete)
                {
                    yield return null;
                }

                if (requestError)
                {
                    goto BootFlowFail;
                }

                MonoSingleton<SplashScreen>.Instance.StepServerExtraProgress(extraRequestStep);

                requestComplete = false;
                // Same request pattern as the island card validation above.
                MonoSingletonAuto<SquadManager>.Instance.ValidateBarracksCards(delegate(bool err)
                    {
                        requestComplete = true;
                        requestError = err;
                    });

                while (!requestComplete)
                {
                    yield return null;
                }

                if (requestError)
                {
                    goto BootFlowFail;
                }

                MonoSingleton<SplashScreen>.Instance.StepServerExtraProgress(extraRequestStep);

                LogStageTimer();

                StartStageTimer("InitAdvertisingAndOffers");

                // Broadcast only after every validation request above has succeeded.
                EventManager.BroadcastEvent("OnBootResourcesLoaded");

                MonoSingletonAuto<ZALVATIAAdjustManager>.Instance.Init();
            
                // Advertising initialization.
                HockeyAppAndroid.playerID = MonoSingletonAuto<ProfileManager>.Instance.InviteID().ToString();
                // Chooses and initialises the ad network; the player's invite ID is used as the
                // user identifier.
                GameFlow.InitAdvertising();

                // Offer initialization
                MonoSingletonAuto<OfferManager>.Instance.InitOffers();

                ZALVATIAFacebookManager.Init();
                ZALVATIATwitterManager.Init();

                LogStageTimer();
                StartStageTimer("GlobalPostAndSync");

                // Both flags are reset because the callbacks share them with the earlier requests.
                requestComplete = false;
                requestError = false;

                // The global post request follows the same callback and polling pattern; an error
                // jumps to BootFlowFail.
                MonoSingletonAuto<ProfileManager>.Instance.RequestGlobalPost(new ServerDataManager.ServerResponseDel((bool error) =>
                {
                    requestComplete = true;
                    requestError = error;
                }));

                while (!requestComplete)
                {
                    yield return null;
                }

                if (requestError)
                {
                    goto BootFlowFail;
                }

                MonoSingleton<SplashScreen>.Instance.StepServerExtraProgress(extraRequestStep);

                LogStageTimer();
                StartStageTimer("MopNProp");

                // Social leaderboard and achievement remaps come from the server metaconsts.
                MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.SetLeaderboardRemaps(MetaConstsManager.metaConsts.socialLeaderboards);
                MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.SetAchievementRemaps(MetaConstsManager.metaConsts.socialAchievements);

                requestComplete = false;
                // Started as a separate coroutine; completion is still observed through
                // requestComplete.
                GameFlow.StartCoroutine(MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerProfileChanged_Async((bool error) =>
                {
                    requestComplete = true;
                    requestError = error;
                }));
                while (!requestComplete)
                {
                    yield return null;
                }

                MonoSingleton<SplashScreen>.Instance.StepServerExtraProgress(extraRequestStep);

                IAPManager.PurchaseEventDel purchaseDel = new IAPManager.PurchaseEventDel(MonoSingletonAuto<PurchaseManager>.Instance.PurchaseEventHandler);

                // Regular IAP IDs come first, followed by the offer IAP IDs.
                string[] consumableIds = MetaConstsManager.metaConsts.iapIds.Concat(MetaConstsManager.metaConsts.offerIapIds).ToArray();

                MonoSingletonAuto<IAPManager>.Instance.Init(purchaseDel, consumableIds, null, null);

                //Apply property tweaking for debugging if any
                DebugGlobal.PropDebugTweaks();

                LogStageTimer();


                // Lets the progress bar finish animating before the splash is removed.
                while (MonoSingleton<SplashScreen>.Instance.ProgressBarBusy())
                {
                    yield return null;
                }

                // Unloads the splash after a four-frame delay.
                yield return GameFlow.StartCoroutine(UnloadSplashScreen());

                yield return MonoSingleton<GameFlowController>.Instance.
                    StartFlowStage(PlayTutorial(), "PlayTutorial");

                // If the tutorial raised ForceRestart, the whole boot attempt runs again within
                // this same Boot call.
                if (GameFlowController.ForceRestart)
                {
                    continue;
                }

                // The only normal way out of the retry loop.
                break;
            }
            else
            {
                // Reached for any status other than Ended or UserCancel. The error is shown, the
                // splash is unloaded and the attempt restarts.
                yield return Core.WaitForEndOfFrame;
                yield return GameFlow.StartCoroutine(ShowBootError());
                SceneHelper.UnloadScene("SplashScreen");
                yield return Core.WaitForEndOfFrame;
                continue;
            }

            // Reached only through goto from a failed server request. The error is processed, then
            // the coroutine waits for ForceRestart, unloads the splash and loops back for a new
            // attempt.
            BootFlowFail:

            ServerErrorHandler.ProcessServerError();

            // ProcessServerError is expected to set ForceRestart; until it is set, the coroutine
            // waits here.
            while (!GameFlowController.ForceRestart)
            {
                yield return null;
            }

            yield return GameFlow.StartCoroutine(UnloadSplashScreen());
        }

        // Waits two frames before returning control to GameShell.
        for (int i = 0; i < 2; ++i)
        {
            yield return Core.WaitForEndOfFrame;
        }
    }

    /// <summary>
    /// Waits four frames before unloading, so the splash's last frames can still render.
    /// </summary>
    private static IEnumerator UnloadSplashScreen()
    {
        for (int i = 0; i < 4; ++i)
        {
            yield return Core.WaitForEndOfFrame;
        }

        SceneHelper.UnloadScene("SplashScreen");
    }

    /// <summary>
    /// Runs the first-play tutorial missions, if any, before GameShell reaches the front end. It
    /// sets ForceRestart from each request's error result so Boot can retry.
    /// </summary>
    private static IEnumerator PlayTutorial()
    {
        // The tutorial status must be read from the server before GetActive can answer.
        yield return StartCoroutine(MonoSingletonAuto<TutorialEventManager>.Instance.ReadStatus_Async());

        // Consume any tutorial mission that does not pass the check
        MonoSingletonAuto<TutorialEventManager>.Instance.CheckConsumeMissionTutorials();

        string firstPlayState = "firstPlay";
        // Null means there is no first-play tutorial to run, and the coroutine ends at once.
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive(firstPlayState);
        // The very first tutorial: played when the player first enters the game
        if (tutorialData != null)
        {            
            // A one-item list; the PostBoot file group must be fetched before any tutorial mission
            // starts.
            List<string> serverGroups = new List<string>() { "PostBoot" };
            foreach (string grp in serverGroups)
            {
                ProfileManager.ServerFileGroup group = MonoSingletonAuto<ProfileManager>.Instance.GetServerFileGroup(grp);

                bool done = false;
                bool error = false;
                
                // Started without yield and observed through the done flag set by the callback.
                GameFlow.StartCoroutine(group.RequestFiles_Async(null, delegate(bool err) 
                                                                       {
                                                                           done = true;
                                                                           error = err;
                                                                       }));
                
                while (!done) { yield return null; }

                // Mirrors the result into ForceRestart, so success clears it and failure makes
                // Boot continue its retry loop.
                GameFlowController.ForceRestart = error;
                if (error)
                {
                    yield break;
                }
            }

            // The first data entry of the tutorial record is used as the mission UID.
            string missionUID = tutorialData.data[0];
            bool responseComplete = false;
            bool responseError = false;
            // The HUD groups are created once, before the first tutorial level runs.
            HUDManager.instance.CreateHUDGroup("FrontEnd");
            HUDManager.instance.CreateHUDGroup("InGameCommon");
            HUDManager.instance.CreateHUDGroup("InGameSpecific");

            // Repeats start, proceed and level while a first-play tutorial is still active,
            // possibly with a new mission each time.
            while (true)
            {
                responseComplete = false;
                // responseComplete is reset before each request so the poll below waits for this
                // request's own callback.
                MonoSingletonAuto<MissionManager>.Instance.RequestStartMission(missionUID, delegate (bool b)
                {
                    responseComplete = true;
                    responseError = b;
                });

                while (!responseComplete) { yield return null; }

                // On failure, the coroutine ends with ForceRestart set.
                GameFlowController.ForceRestart = responseError;
                if (responseError)
                {
                    yield break;
                }

                responseComplete = false;
                MonoSingletonAuto<MissionManager>.Instance.RequestProceedMission(missionUID, delegate (bool c)
                {
                    responseComplete = true;
                    responseError = c;
                });

                while (!responseComplete) { yield return null; }

                GameFlowController.ForceRestart = responseError;
                if (responseError)
                {
                    yield break;
                }

                // Runs the level with ads disabled.
                yield return MonoSingleton<GameFlowController>.Instance.
                    StartFlowStage(GameFlow.RunLevel(false), "MainGame");

                // In case tutorial validation conditions change (eg, tutorial mission is already Done in the previous run)
                MonoSingletonAuto<TutorialEventManager>.Instance.CheckConsumeMissionTutorials();

                // Re-evaluate tutorial state: if no "tutorial mission" is set, stop; otherwise repeat
                tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive(firstPlayState);
                // The loop ends once GetActive reports no active tutorial; otherwise the next UID
                // comes from the refreshed data.
                if (tutorialData == null)
                {
                    yield break;
                }
            }            
        }
    }



    /// <summary>
    /// ForceRestart is cleared first so that only a restart raised after this error is processed
    /// ends the wait.
    /// </summary>
    private static IEnumerator ShowBootError()
    {
        GameFlowController.ForceRestart = false;

        ServerErrorHandler.ProcessServerError();

        while (!GameFlowController.ForceRestart)
        {
            yield return Core.WaitForEndOfFrame;
        }
    }


    /// <summary>
    /// Shows a blocking notice when the server reports scheduled downtime; otherwise it returns at
    /// once.
    /// </summary>
    private static IEnumerator ServerMaintainanceCheck()
    {
        MetaConnectData connectData = MonoSingletonAuto<ProfileManager>.Instance.ServerConnectData;

        if (connectData.ScheduleDown)
        {
            string dlgTitle = TextManager.Msg("SRVERR_TITLE_PendingMaintainance");
            string dlgBody = TextManager.Msg("SRVERR_BODY_PendingMaintainance");

            string dlgButton = TextManager.Msg("SRVERR_BTN_PendingMaintainance");

            DateTime currentTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            DateTime downStartTime = connectData.DownDateTime.LocalTime();
            DateTime upTime = connectData.UpDateTime.LocalTime();
            // Time remaining until the downtime starts, measured from server time.
            TimeSpan deltaTime = downStartTime - currentTime;

            // TimeSpan.Minutes is only the minutes component, 0 to 59; a gap of 1 hour 5 minutes
            // fills in 5.
            dlgBody = dlgBody.Replace("<TimeTillDown>", deltaTime.Minutes.ToString()) ;
            dlgBody = dlgBody.Replace("<UpTime>", upTime.ToString());

            bool dialogActive = true;

            // The dialog callback clears dialogActive, and the loop below waits for it.
            NativeDialog.MessageBox1("serverError", dlgTitle, dlgBody, NativeDialog.IconType.Alert, dlgButton, delegate(string id)
                    {
                        dialogActive = false;
                    });

            while (dialogActive == true)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Loads the front-end scenes, runs the menu until it stops, then unloads them.
    /// </summary>
    public static IEnumerator RunFrontend()
    {
        Stopwatch loadTimer = new Stopwatch();
        string levelName = "FrontEnd";

        loadTimer.Start();

        MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(AnalyticsDataManager.gamePoints_LoadingUI, string.Empty, 0, 0, string.Empty);

        // LoadLevel can return early if ForceRestart is raised while loading.
        yield return GameFlow.StartCoroutine(GameFlow.LoadLevel(levelName));

        // On a restart request the menu is skipped, but the resource wait and unload below still
        // run.
        if (!GameFlowController.ForceRestart)
        {
            MenuController.Activate(true);

            // An initial menu mode is set only if none has been chosen yet.
            if (MenuController.GetMode() == MenuController.MenuModes.noMode)
            {
                yield return GameFlow.StartCoroutine(MenuController.SetFrontendInitialMode());
            }

            // Reports the first boot-to-UI time; this only has an effect on the first boot.
            LogFirstBootToUITimer(); // This is the end of our UI timer.

            // The menu runs until MenuRunning turns false, for example when a level is chosen.
            while (MenuController.MenuRunning)
            {
                yield return Core.WaitForEndOfFrame;
            }
        }

        // Scenes are unloaded only after the menu's resource work has finished.
        while (MonoSingleton<MenuController>.Instance.ResourceBusy())
        {
            yield return Core.WaitForEndOfFrame;
        }

        yield return GameFlow.StartCoroutine(GameFlow.UnloadLevel(levelName));        
    }


    /// <summary>
    /// Loads a level's scene group behind the loading screen with high background loading priority.
    /// The priority is restored afterwards, and OnLevelLoadFinalised is broadcast whether or not
    /// loading was needed.
    /// </summary>
    public static IEnumerator LoadLevel(string levelName)
	{
        // Saved so the priority can be restored once loading is done.
        ThreadPriority originalPriority = Application.backgroundLoadingPriority;
        
        Application.backgroundLoadingPriority = ThreadPriority.High;

        bool sceneReady = false;

        SceneGroup scenes = MonoSingleton<LevelData>.Instance.GetSceneGroup(levelName);

		// An already loaded group skips all loading work.
		if (!scenes.Loaded)
        {
            ZALVATIARemoteLog.Log("Load Level : " + levelName);
            // The listener is registered before loading starts, so an early OnSceneReady is not
            // missed.
            ZALVATIA.EventSet.EventDelegate del = new ZALVATIA.EventSet.EventDelegate(delegate(MonoBehaviour obj, EventArgs args)
                {
                    sceneReady = true;
                });
            EventManager.AddListener("OnSceneReady", del);

			// The loading screen must be up before the transition is stopped and the scenes start
			// loading.
			yield return StartCoroutine(LoadingScreen.Load(levelName));

            TransitionManager.ForceStopTransition();

            // Give last minute transitions some time to finish before unloading and proceeding.
            yield return Core.WaitForEndOfFrame;
            yield return Core.WaitForEndOfFrame;

            yield return StartCoroutine(MonoSingleton<LoadingScreen>.Instance.RunTitleAnimation());

            // Starts the load without waiting; completion is polled below.
            scenes.LoadAsync();

			while (!scenes.Loaded)
            {
				yield return Core.WaitForEndOfFrame;
			}

            // Both the group's Loaded flag and the OnSceneReady event are required before
            // continuing.
            while (!sceneReady)
            {
                yield return Core.WaitForEndOfFrame;
            }

            // The same delegate instance is removed, so the listener does not pile up across
            // loads.
            EventManager.RemoveListener("OnSceneReady", del);

            // The front end gets no fog, LOD 1000 and no 3D HUD camera. Every other level gets LOD
            // 300 with the 3D HUD camera on.
            if (levelName == "FrontEnd")
            {
                RenderSettings.fogDensity = 0;
                MonoSingletonAuto<ShaderManager>.Instance.SetGlobalMaximumLOD(1000);
                HUDManager.instance.Disable3DHUDCamera();
            }
            else
            {
                MonoSingletonAuto<ShaderManager>.Instance.SetGlobalMaximumLOD(300);
                HUDManager.instance.Enable3DHUDCamera();
            }
            // Warmup shader collection 
            // Shaders need to warmup after switching
            MonoSingletonAuto<ShaderManager>.Instance.WarmupShaderVariantCollection(levelName);

			// The loading screen is unloaded only after the shader warmup has been requested.
			yield return StartCoroutine(LoadingScreen.Unload());

            yield return StartCoroutine(ZALVATIA.Core.UnloadUnusedAssets());
		}

        Application.backgroundLoadingPriority = originalPriority;

        // This will allow the LevelHud to locate itself.
        EventManager.BroadcastEvent("OnLevelLoadFinalised", MonoSingleton<LevelController>.Instance);
    }

    /// <summary>
    /// Unloads a scene group if LevelData returns one, then frees unused assets.
    /// </summary>
    public static IEnumerator UnloadLevel(string levelName)
	{
        SceneGroup scenes = MonoSingleton<LevelData>.Instance.GetSceneGroup(levelName);

		// A null group is skipped, but the frame wait and asset unload still run.
		if (scenes != null)
        {
            scenes.Unload();
        }

        yield return Core.WaitForEndOfFrame;
        yield return StartCoroutine(ZALVATIA.Core.UnloadUnusedAssets());
	}

    /// <summary>
    /// Loads and runs the level named by GameFlowController.LevelToLoad, waits until it ends,
    /// unloads it, and may show an interstitial ad.
    /// </summary>
    public static IEnumerator RunLevel(bool canShowAds)
    {
        // This is also used as a level runner for the first play tutorial.
        bool adAvailable = false;

        string adZone = MetaConstsManager.metaConsts.fuseZone_exitLevel;

        if (canShowAds)
        {
            // The callback is static and is cleared after loading, so only availability reported
            // during the load counts.
            ZALVATIAAdManager.OnInterstitialAvailable = delegate(bool available)
            {
                adAvailable = available;
            };
            MonoSingletonAuto<ZALVATIAAdManager>.Instance.IsInterstitialAvailable(adZone);
        }

        Stopwatch loadTimer = new Stopwatch();
        loadTimer.Start();

        // Read once, so the same level is unloaded even if LevelToLoad changes during play.
        string currentLevel = GameFlowController.LevelToLoad;

        MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(AnalyticsDataManager.gamePoints_LoadingGame, string.Empty, 0, 0, string.Empty);

        yield return GameFlow.StartCoroutine(LoadLevel(currentLevel));

        ZALVATIAAdManager.OnInterstitialAvailable = null;

        MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(AnalyticsDataManager.gamePoints_PlayGame, string.Empty, 0, 0, string.Empty);

        // The level runs until LevelController.LevelRunning turns false.
        while (LevelController.LevelRunning)
        {
            yield return null;
        }

        // Precache ad immediately in case it is ready to play
        if (adAvailable)
        {
            // Caching is requested before the unload so the ad can be ready by the time the scenes
            // are gone.
            MonoSingletonAuto<ZALVATIAAdManager>.Instance.CacheInterstitialAd(adZone);            
        }
        
        // Unload level scenes before showing any interstitial ad to reduce memory pressure
        yield return StartCoroutine(UnloadLevel(currentLevel));

        // Play the precached ad
        if (adAvailable)
        {
            bool adFinished = false;
            bool adClicked = false;
            // Static callbacks are set just before showing the ad.
            ZALVATIAAdManager.OnInterstitialFinished = delegate()
            {
                adFinished = true;
            };
            ZALVATIAAdManager.OnInterstitialClicked = delegate()
            {
                adClicked = true;
            };
            MonoSingletonAuto<ZALVATIAAdManager>.Instance.ShowInterstitialAd(adZone);
            // Only the finished callback ends the wait.
            while (!adFinished)
            {
                yield return null;
            }
            // Cleared so a later ad callback does not write to this finished coroutine's variable.
            ZALVATIAAdManager.OnInterstitialFinished = null;
        }
    }


    /// <summary>
    /// Brings installed patch data up to the version the build expects. A flag file marks a patch
    /// in progress, and any error stops the app with a dialog. It then always runs the base content
    /// package update.
    /// </summary>
    private static IEnumerator UpdatePatches()
    {
        bool done = false;

        string platform = MonoSingletonAuto<AssetManager>.Instance.ResolveContentPlatform();
        string project = "RaidHQ";
        string patchFilterVersion = GameFlow.ResolvePatchFilterVersion();
        string cdnRootURL = MetaConstsManager.CDNRootURL();
        string patchInstalledVersion = MonoSingletonAuto<AssetManager>.Instance.ReadPatchDataVersion(platform);

        // Key is the version to patch from and Value the version to patch to.
        KeyValuePair<string, string> patchUpdatePath = MonoSingletonAuto<AssetManager>.Instance.ResolvePatchUpdatePath(patchInstalledVersion, patchFilterVersion, MetaConstsManager.metaConsts.patchVersionMap);

        string patchOldVersion = patchUpdatePath.Key;
        string patchNewVersion = patchUpdatePath.Value;

        // The flag file survives an interrupted patch. Setting old to "0" and installed to "XXXX"
        // forces a full patch, because "XXXX" never equals the target version.
        if (MonoSingletonAuto<AssetManager>.Instance.CheckPatchFlagFile())
        {
            // Flag file is present, so a conflicting 
            // previous patching may have left a partial install
            // let's start from scratch...
            patchOldVersion = "0";
            patchInstalledVersion = "XXXX";
        }

        // Patching happens only when the installed version differs from the target.
        if (patchInstalledVersion != patchNewVersion)
        {
            // Mark the time patch process starts
            DateTime startTime = DateTime.Now;
            bool carrierCheck = false;
            MonoSingletonAuto<AnalyticsDataManager>.Instance.PatchInfo("begin", string.Empty);

            MonoSingleton<SplashScreen>.Instance.SetProgressBarStage(SplashScreen.ProgressStage.patchUpdate);
            // Two frames let the splash show the patch stage before work begins.
            yield return Core.WaitForEndOfFrame;
            yield return Core.WaitForEndOfFrame;

            AssetManager.PatchApplyStatus status = null;

            // touch the flag file to make sure it is actually there (could be a new remote package without flag file in root)
            MonoSingletonAuto<AssetManager>.Instance.DeletePatchFlagFile();
            // Written before patching starts and deleted only after success, so a crash mid-patch
            // leaves it in place for the next boot.
            MonoSingletonAuto<AssetManager>.Instance.WritePatchFlagFile(patchOldVersion, patchNewVersion);
            // Runs as its own coroutine; the callback reports each state and sets done on
            // completion or on either error.
            GameFlow.StartCoroutine(MonoSingletonAuto<AssetManager>.Instance.UpdatePatches_Async(
                cdnRootURL, project, platform,
                patchOldVersion, patchNewVersion,
                delegate(AssetManager.PatchApplyStatus state)
                    {
                        status = state;
                        if (state.statusCode == AssetManager.PatchApplyStatusCode.VersionInfo)
                        {
                            MonoSingletonAuto<AnalyticsDataManager>.Instance.PatchInfo("version", state.oldVersion + ":" + state.newVersion);
                            MonoSingleton<SplashScreen>.Instance.SetPatchVersions(state.oldVersion, state.newVersion);
                        }

                        if (state.statusCode == AssetManager.PatchApplyStatusCode.Complete
                            || state.statusCode == AssetManager.PatchApplyStatusCode.ErrorGeneric
                            || state.statusCode == AssetManager.PatchApplyStatusCode.ErrorNoDiscSpace)
                        {
                            done = true;
                        }

                        // At the header stage the patch continues by default, unless the size
                        // check below pauses it.
                        if (state.statusCode == AssetManager.PatchApplyStatusCode.HeaderDownloaded)
                        {
                            state.continuePatch = true; // default behaviour implies patch continues

                            if (!carrierCheck) // Only want to do this once.
                            {
                                carrierCheck = true;
                                // Converts the megabyte limit to bytes; for example, 50 MB gives
                                // 52,428,800.
                                if (!CarrierDataSizeCheck(state.totalDownloadSize, (int)(MetaConstsManager.metaConsts.carrierDataCheckLimitMb * 1024.0f * 1024.0f)))
                                {
                                    // Converts bytes to megabytes for display; 125,829,120 bytes
                                    // gives 120.0.
                                    float totalInMb = state.totalDownloadSize / (1024.0f * 1024.0f);

                                    string downloadMb = totalInMb.ToString("n1");

                                    // The patch waits while continuePatch is false. Pressing the
                                    // dialog button sets it back to true.
                                    state.continuePatch = false; // checked asynchronously, in a popup

                                    string title = TextManager.Msg("PATCHERR_TITLE_SizeCheck");
                                    string body = TextManager.Msg("PATCHERR_BODY_SizeCheck").Replace("<DATASIZE>", downloadMb);
                                    string btn = TextManager.Msg("PATCHERR_BTN_SizeCheck");

                                    NativeDialog.MessageBox1("patcherr", title, body, NativeDialog.IconType.Alert, btn, delegate(string str)
                                        {
                                            state.continuePatch = true;
                                        });

                                }

                            }


                        }


                        // Download counts for 75% of the bar and apply for 25%; a full download
                        // with apply at 0.4 passes 0.75 and 0.1.
                        MonoSingleton<SplashScreen>.Instance.SetPatchProgress(state.downloadProgress * 0.75f, state.applyProgress * 0.25f);
                    }));

            while (!done)
            {
                yield return null;
            }

            // If we don't provide a pause here, we'll cut off the patch all-done process.
            for (int i = 0; i < 30; ++i)
            {
                // This loop waits 30 frames in total.
                yield return Core.WaitForEndOfFrame;
            }

            // Mark the patch completed time
            if (status.statusCode == AssetManager.PatchApplyStatusCode.ErrorNoDiscSpace
                || status.statusCode == AssetManager.PatchApplyStatusCode.ErrorGeneric)
            {
                // Either error is reported to analytics before its dialog is shown.
                MonoSingletonAuto<AnalyticsDataManager>.Instance.PatchInfo("error", status.statusCode.ToString());
            }

            if (status.statusCode == AssetManager.PatchApplyStatusCode.Complete)
            {
                // The duration is wall-clock time from the start of the patch to completion.
                string duration = (DateTime.Now - startTime).ToString();
                MonoSingletonAuto<AnalyticsDataManager>.Instance.PatchInfo("end", duration);
            }

            // The dialog's button quits the app, and the loop below keeps the boot from ever
            // continuing.
            if (status.statusCode == AssetManager.PatchApplyStatusCode.ErrorNoDiscSpace)
            {
                string title = TextManager.Msg("PATCHERR_TITLE_NoDiscSpace");
                string body = TextManager.Msg("PATCHERR_BODY_NoDiscSpace");
                string btn = TextManager.Msg("PATCHERR_BTN_NoDiscSpace");
                NativeDialog.MessageBox1("patcherr", title, body, NativeDialog.IconType.Alert, btn, delegate(string str)
                    {
                        Application.Quit();
                    });

                while (true)
                {
                    yield return null;
                }
            }

            // Same stopping behaviour as the disc-space error.
            if (status.statusCode == AssetManager.PatchApplyStatusCode.ErrorGeneric)
            {
                string title = TextManager.Msg("PATCHERR_TITLE_GenericError");
                string body = TextManager.Msg("PATCHERR_BODY_GenericError");
                string btn = TextManager.Msg("PATCHERR_BTN_GenericError");
                NativeDialog.MessageBox1("patcherr", title, body, NativeDialog.IconType.Alert, btn, delegate(string str)
                    {
                        Application.Quit();
                    });

                while (true)
                {
                    yield return null;
                }
            }

            // Reached only on Complete, because both error branches never return; removing the
            // flag marks the install as whole.
            MonoSingletonAuto<AssetManager>.Instance.DeletePatchFlagFile();

        }

        // The base content package update runs whether or not a patch was applied.
        done = false;

        string[] contentPackages = new string[] { "00_base" };

        GameFlow.StartCoroutine(MonoSingletonAuto<AssetManager>.Instance.UpdatePatchContent(contentPackages, platform, delegate(AssetManager.ContentUpdateResult result)
            {
                done = true;
            }));

        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Returns the patch data version the client was built with.
    /// </summary>
    static private string ResolvePatchFilterVersion()
    {
        // Let's use what the client was built with (via script generation):
        return PatchDataVersion.Version;
    }

    /// <summary>
    /// Returns true when the size is under the limit. Above the limit it returns false only on a
    /// carrier data network; for example, 80 MB against a 50 MB limit is true on wifi and false on
    /// mobile data.
    /// </summary>
    static private bool CarrierDataSizeCheck(int totalSize, int maxSize)
    {
        if (totalSize < maxSize)
        {
            return true; // No problem! ...
        }

        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns -1 before the metaconsts are loaded, 0 when patch content is off or the install is
    /// current, and 1 when a patch is needed. It uses the same version rules as UpdatePatches.
    /// </summary>
    static private int ValidPatchUpdatePath()
    {
        if (MetaConstsManager.metaConsts == null)
        {
            return -1;
        }

        // Patch updates only run when patch content is enabled.
        if(!MonoSingleton<DebugGlobal>.Instance.patchContent)
        {
            return 0;
        }

        string platform = MonoSingletonAuto<AssetManager>.Instance.ResolveContentPlatform();

        string patchFilterVersion = GameFlow.ResolvePatchFilterVersion();

        string patchInstalledVersion = MonoSingletonAuto<AssetManager>.Instance.ReadPatchDataVersion(platform);

        KeyValuePair<string, string> patchUpdatePath = MonoSingletonAuto<AssetManager>.Instance.ResolvePatchUpdatePath(patchInstalledVersion, patchFilterVersion, MetaConstsManager.metaConsts.patchVersionMap);

        string patchOldVersion = patchUpdatePath.Key;

        string patchNewVersion = patchUpdatePath.Value;

        // A leftover flag file always means a patch is needed, matching the forced restart in
        // UpdatePatches.
        if (MonoSingletonAuto<AssetManager>.Instance.CheckPatchFlagFile())
        {
            return 1; // Yes, patch update is valid...
        }

        if (patchInstalledVersion != patchNewVersion)
        {
            return 1;
        }

        return 0; // No, patch update is not valid...
    }

    /// <summary>
    /// Runs the asset manager's content update for the base package and waits for a final result.
    /// </summary>
    private static IEnumerator UpdateContent()
    {
        // This is a little awkard because language needs consideration. 
        // The format is package name followed by length of hash.
        string[] localContentPackages = new string[] { "00_base|" };
        // The remote package list is empty, so only the local base package is checked.
        string[] remoteContentPackages = new string[] {  };
        bool done = false;

        AssetManager.ContentUpdateResult result = AssetManager.ContentUpdateResult.none;

        GameFlow.StartCoroutine(MonoSingletonAuto<AssetManager>.Instance.UpdateContent(localContentPackages, remoteContentPackages, string.Empty, delegate(AssetManager.ContentUpdateResult _result)
            {
                // successStartingInstall leaves done unset, so this coroutine keeps waiting.
                if (_result == AssetManager.ContentUpdateResult.successStartingInstall)
                {
                    // This result tells us that the flow is being interrupted because the
                    // game is beginning the install of something that requires a restart
                    // once the process has completed. So for the moment we just want to
                    // quit the Boot flow as if there was never a need to update content. When
                    // the install has finished a final capping o the install operation will
                    // be performed.
                }
                else
                {
                    result = _result;
                    done = true;
                }
            }));

        // Waits for any result other than successStartingInstall.
        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Converts each A/B message key from the metaconsts to a string and hands the list to the text
    /// manager; nothing happens if the array is null.
    /// </summary>
    private static void RemapABTestMsgKeys()
    {
        if (MetaConstsManager.metaConsts.abMsgKeys != null)
        {
            string[] abMsgKeys = new string[MetaConstsManager.metaConsts.abMsgKeys.Length];

            for (int i = 0; i < MetaConstsManager.metaConsts.abMsgKeys.Length; ++i)
            {
                abMsgKeys[i] = MetaConstsManager.metaConsts.abMsgKeys[i].ToString();
            }

            TextManager.SetMsgKeyRemaps(abMsgKeys);
        }
    }

    /// <summary>
    /// Picks an ad network value, possibly from the "ads" build tweak, and initialises the ad
    /// manager with the player's invite ID.
    /// </summary>
    private static void InitAdvertising()
    {
        // If not set in build tweaks, use AdColony as default
        ZALVATIAAdNetworks adNetwork = ZALVATIAAdNetworks.AdColony;

        // Looks up buildTweaks value to determine which ad network to use.
        string buildTweakValue = BuildTweaks.GetValue("ads");
        if (!string.IsNullOrEmpty(buildTweakValue))
        {
            // Enum.Parse throws ArgumentException if the tweak value does not match a member name.
            adNetwork = (ZALVATIAAdNetworks)Enum.Parse(typeof(ZALVATIAAdNetworks), buildTweakValue);
        }

        adNetwork = ZALVATIAAdNetworks.Fuseboxx;

        // The player's invite ID, as a string, is passed as the ad user identifier.
        MonoSingletonAuto<ZALVATIAAdManager>.Instance.Initialize(adNetwork, MonoSingletonAuto<ProfileManager>.Instance.InviteID().ToString());
    }
}
