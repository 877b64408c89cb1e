/*
 * Queues reasons to remind the player to secure their profile, then shows a reminder dialog on the
 * main menu. Shop-purchase and level-up events put an InvokeContext in a static queue that every
 * instance shares. Update waits until the main menu has been shown without a modal for a
 * configured delay. It then drains the queue until one context passes the config and profile
 * checks, and shows the dialog. The time of the last dialog is kept in PlayerPrefs and suppresses
 * further dialogs for a configured number of hours; a purchase clears that time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProfileSavedChecker : MonoBehaviour
{
    /// <summary>
    /// Seconds spent on the main menu with pending checks and no modal, counted only while all of
    /// these hold; set back to zero whenever any of them fails.
    /// </summary>
    private float timeInMainMenu;

    private ZALVATIA.EventSet.EventDelegate itemPurchasedDel;
    private ZALVATIA.EventSet.EventDelegate levelUpDel;

    public delegate void ProfileStatusDelegate(bool mustShowDialog);

    public enum InvokeContext
    {
        MadeAPurchase,
        LevelUp
    };

    /// <summary>
    /// Static, so contexts added through the public RegisterContextCheck are seen by every instance
    /// until they are drained or cleared.
    /// </summary>
    private static Queue<InvokeContext> pendingInvocations = new Queue<InvokeContext>(4);
    /// <summary>
    /// Zero means not yet loaded from PlayerPrefs; once loaded the value is at least one, so a
    /// loaded 'never shown' can be told apart from unloaded.
    /// </summary>
    private static long lastDialogTimeCache = 0;
    private static long LastDialogTimeTicks
    {
        get
        {
            if (lastDialogTimeCache == 0)
            {
                string lastDialogTicks = PlayerPrefs.GetString("SAVE_POPUP_TIMESTAMP", "0");
                long.TryParse(lastDialogTicks, out lastDialogTimeCache);
                // Adds one so a stored or unparsable "0" becomes 1 and is not reloaded; a stored T
                // becomes T+1, so the getter returns one tick more than was saved.
                lastDialogTimeCache++;
            }

            // A cache of 0 or 1 means no dialog has been recorded and reads as 0.
            return (lastDialogTimeCache > 1) ? lastDialogTimeCache : 0;
        }

        set
        {
            PlayerPrefs.SetString("SAVE_POPUP_TIMESTAMP", value.ToString());
            PlayerPrefs.Save();
            // Setting 0 empties the cache, so the next get reloads from PlayerPrefs.
            lastDialogTimeCache = value;
        }
    }

    private void Awake()
    {
        timeInMainMenu = 0;
        // Paired with RemoveEventListeners in OnDestroy; the delegates are kept in fields because
        // removal must pass the same instances that were added.
        AddEventListeners();
    }

    private void OnDestroy()
    {
        RemoveEventListeners();
    }

    private void Update()
    {
        if (CheckCanShowDialogOnMainMenu())
        {
            ShowNotSavedDialog();
        }
    }

    private void AddEventListeners()
    {
        itemPurchasedDel = (obj, args) => OnShopPurchase();
        EventManager.AddListener("OnShopPurchase", itemPurchasedDel);

        levelUpDel = (obj, args) => OnLevelUp(args as LevelUpEventArgs);
        EventManager.AddListener("OnLevelUp", levelUpDel);
    }

    private void RemoveEventListeners()
    {
        // Removal is skipped when the EventManager instance is no longer valid, and each delegate
        // is only removed if it was created.
        if (MonoSingletonAuto<EventManager>.ValidInstance())
        {
            if (itemPurchasedDel != null)
            {
                EventManager.RemoveListener("OnShopPurchase", itemPurchasedDel);
            }

            if (levelUpDel != null)
            {
                EventManager.RemoveListener("OnLevelUp", levelUpDel);
            }
        }
    }

    private void OnShopPurchase()
    {
        if (MetaConstsManager.metaConsts.savePopupAfterPurchase)
        {
            // Clears the last-shown time so the hour interval cannot suppress the dialog after a
            // purchase.
            ResetShownRecently();
            RegisterContextCheck(InvokeContext.MadeAPurchase);
        }
    }

    private void OnLevelUp(LevelUpEventArgs args)
    {
        if (args == null)
        {
            return;
        }

        int[] atLevels = MetaConstsManager.metaConsts.savePopupAtLevelUps;

        if (atLevels == null)
        {
            return;
        }

        // Checks each newly reached level; e.g. Level 4 and TargetLevel 7 check 5, 6 and 7. If
        // Level is already at or past TargetLevel, only TargetLevel is checked.
        int levelCursor = args.Level + 1;

        if (levelCursor > args.TargetLevel)
        {
            levelCursor = args.TargetLevel;
        }

        // Because the dialog on the main menu would be missed if marmite popup shows after coming back from a mission.
        for (int i = levelCursor; i <= args.TargetLevel; ++i)
        {
            if (i == MetaConstsManager.metaConsts.doMarmitePromptAtLevel)
            {
                // simply ignore the level up event for the Save Popup, since the Marmite popup will also open
                return;
            }
        }

        // The list's final entry is the cutoff: levels up to it must appear in the list, and later
        // levels fire every savePopupLevelIncrement levels. E.g. with list {3, 5, 10} and
        // increment 5, the check fires at 3, 5, 10, 15 and 20 but not at 12.
        int lastSetLevel = atLevels[atLevels.GetUpperBound(0)];

        for (; levelCursor <= args.TargetLevel; ++levelCursor)
        {
            if (levelCursor <= lastSetLevel)
            {
                for (int i = 0; i < atLevels.Length; ++i)
                {
                    if (levelCursor == atLevels[i])
                    {
                        // At most one LevelUp context is queued per event, however many matching
                        // levels were crossed.
                        RegisterContextCheck(InvokeContext.LevelUp);
                        return;
                    }
                }
            }
            else if ((levelCursor - lastSetLevel) % MetaConstsManager.metaConsts.savePopupLevelIncrement == 0)
            {
                RegisterContextCheck(InvokeContext.LevelUp);
                return;
            }
        }
    }

    private bool CheckCanShowDialogOnMainMenu()
    {
        // A dialog shown within the interval drops all pending reasons instead of deferring them.
        if (pendingInvocations.Count > 0 && ShownDialogRecently())
        {
            pendingInvocations.Clear();
        }

        if (pendingInvocations.Count > 0 && MonoSingleton<MenuController>.ValidInstance(false) && MenuController.GetMode() == MenuController.MenuModes.mainMenu && !UIRoot.IsModalActive())
        {
            timeInMainMenu += Time.deltaTime;

            if (timeInMainMenu < MetaConstsManager.metaConsts.savePopupMainMenuDelay)
            {
                return false;
            }

            // Drains contexts in order until one passes MustShowDialog; the rest are discarded
            // with it, so one dialog covers all queued reasons.
            do
            {
                InvokeContext cxt = pendingInvocations.Dequeue();

                if (MustShowDialog(cxt))
                {
                    pendingInvocations.Clear();
                    return true;
                }
            }
            while (pendingInvocations.Count > 0);
        }

        // Reached when the conditions fail or when every queued context was rejected, which also
        // leaves the queue empty.
        timeInMainMenu = 0;
        return false;
    }

    /// <summary>
    /// Evaluated at show time, so config changes made after queueing still apply. Returns true only
    /// when the profile is not secured, save popups are enabled and the flag for this context is
    /// set.
    /// </summary>
    private static bool MustShowDialog(InvokeContext context)
    {
        bool mustShowDialog = false;
        mustShowDialog = !MonoSingletonAuto<ProfileManager>.Instance.IsProfileSecured();

        if (!MetaConstsManager.metaConsts.savePopupsEnabled)
        {
            mustShowDialog = false;
        }

        if (mustShowDialog)
        {
            switch (context)
            {
                case InvokeContext.MadeAPurchase:
                    if (!MetaConstsManager.metaConsts.savePopupAfterPurchase)
                    {
                        mustShowDialog = false;
                    }

                    break;

                case InvokeContext.LevelUp:
                    if (!MetaConstsManager.metaConsts.savePopupAfterLevelUp)
                    {
                        mustShowDialog = false;
                    }

                    break;

                default:
                    mustShowDialog = false;

                    break;
            }
        }

        return mustShowDialog;
    }

    private static void ShowNotSavedDialog()
    {
        ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();

        if (dialog != null && MonoSingleton<MenuController>.ValidInstance(false))
        {
            // Records the time before showing, so ShownDialogRecently starts suppressing from this
            // moment.
            LastDialogTimeTicks = DateTime.Now.Ticks;

            dialog.SetActionHandler((x) =>
            {
                // The OK action starts sign-in only when the social helper reports the user as not
                // authenticated.
                if (!MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated())
                {
                    RequestGooglePlayLogin();
                }
            });

            dialog.SetCloseHandler(null);

            string title = TextManager.Msg("SAVEPOPUP_Title");
            string body = TextManager.Msg("SAVEPOPUP_Body_Android");
            string btnText = TextManager.Msg("BTN_OK");

            dialog.InvokeDialog(title, body, btnText, null, Layers.User_UIBluescreen);
        }
    }

    private static void RequestGooglePlayLogin()
    {
        MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.SignIn(null);
    }

    public static void RegisterContextCheck(InvokeContext context)
    {
        pendingInvocations.Enqueue(context);
    }

    private static bool ShownDialogRecently()
    {
        if (LastDialogTimeTicks == 0)
        {
            return false;
        }

        DateTime lastTime = new DateTime(LastDialogTimeTicks);
        // E.g. with savePopupIntervalHours 24, a dialog shown 10 hours ago counts as recent and
        // one shown 30 hours ago does not.
        float hoursElapsed = (float)(DateTime.Now - lastTime).TotalHours;
        return (hoursElapsed < MetaConstsManager.metaConsts.savePopupIntervalHours);
    }

    private static void ResetShownRecently()
    {
        LastDialogTimeTicks = 0;
    }
}
