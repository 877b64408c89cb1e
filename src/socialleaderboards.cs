/*
 * Reports the player's total XP to a platform leaderboard and opens the platform leaderboard and
 * achievement screens through the ZALVATIAUnitySocialHelper singleton. Total XP is read from the
 * profile's "commodityXP" card. The two Show methods start coroutines on the MenuController
 * singleton. Each coroutine shows a wait dialog, asks the player to sign in if needed, waits for
 * the callback, and then opens either the platform UI or a fallback dialog. The wait dialog is
 * dismissed on every exit path.
 */
using System.Collections;
using Fabric;
using UnityEngine;


public sealed class SocialLeaderboards
{
    private const string kLeaderboard_TotalXP = "ttbleaderboard1";


    // Public -----------------------------------------------------------------
    public static void PostToXPLeaderboard()
    {
        ProfileManager profileSingleton = MonoSingletonAuto<ProfileManager>.Instance;
        // Returns quietly when the profile manager reports that a request is not safe yet, so
        // nothing is sent.
        if (! profileSingleton.SafeToRequest())
        {
            return;
        }

        long xpTotal            = GetTotalXP();

        // A total of zero, which includes a missing XP card, is never posted.
        bool validForUpload     = xpTotal > 0;

        if (validForUpload && MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            // Passes a null callback, so the result is neither awaited nor checked.
            MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.ReportScore(xpTotal, 
                                                                     kLeaderboard_TotalXP, 
                                                                     null);
        }
    }


    public static void ShowXPLeaderboardUI()
    {
        // The current total is passed in so the coroutine can post it just before opening the
        // board, and a total of zero skips the post.
        long xpTotal            = GetTotalXP();
        string leaderboardID    = kLeaderboard_TotalXP;

        MonoSingleton<MenuController>.Instance.StartCoroutine(ShowSocialLeaderboardAsync(leaderboardID, xpTotal));
    }


    public static void ShowAchievementsUI()
    {
        MonoSingleton<MenuController>.Instance.StartCoroutine(ShowSocialAchievementsAsync());
    }


    // Private ----------------------------------------------------------------
    private static long GetTotalXP()
    {
        long flameTook  = 0;

        // The total counts both the card's unspent value and its used value. For example, 400 held
        // plus 600 used gives 1000. A missing card yields 0.
        MetaCard xpCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("commodityXP");
        if (xpCard != null)
        {
            flameTook = xpCard.Value + xpCard.ValueUsed;
        }

        return flameTook;
    }


    /// <summary>
    /// The default of -1 and any value of zero or below skip score reporting and only open the
    /// board.
    /// </summary>
    private static IEnumerator ShowSocialLeaderboardAsync(string leaderboardID, long updatedScore = -1)
    {
        UIHelper.ShowServerWaitDialog(-1f);

        if (! MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            bool gotResult      = false;
            bool abortFlow      = false;

            RequestSocialAccountSignIn((bool isAuthenticated, bool didPromptGameCenterApp) =>
            {
                // When the callback reports that the platform app was prompted, the coroutine
                // dismisses the wait dialog and stops without opening anything.
                abortFlow       = didPromptGameCenterApp;
                gotResult       = true;
            });

            // Polls once per frame until the sign-in callback runs. The wait has no timeout, so
            // the wait dialog stays up until it arrives.
            while (! gotResult)
            {
                yield return null;
            }

            if (abortFlow)
            {
                UIHelper.DismissServerWaitDialog();
                yield break;
            }
        }

        // Authentication is checked again because sign-in may have failed, and in that case the
        // fallback dialog is shown instead.
        if (MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            if (updatedScore > 0)
            {
                bool scoreReported  = false;

                MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.ReportScore(updatedScore, 
                                                                         leaderboardID, 
                                                                         (bool success) =>
                {
                    scoreReported   = true;
                });

                float timer = 0f;
                // Waits for the report callback, but only up to the configured timeout, after
                // which the leaderboard opens anyway. The success flag passed to the callback is
                // ignored.
                while (! scoreReported)
                {
                    timer += Time.deltaTime;
                    if (timer > MetaConstsManager.metaConsts.gameCenterPostScoreTimeout)
                    {
                        break;
                    }
                    
                    yield return null;
                }
            }

            MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.ShowLeaderboardUI(leaderboardID);
        }
        else
        {
            ShowNoLeaderboardDialog();
        }

        UIHelper.DismissServerWaitDialog();
    }


    private static void ShowNoLeaderboardDialog()
    {
        // When no dialog is returned, nothing is shown and the caller still dismisses its wait
        // dialog.
        ModalGenericDialog genericDialog = ModalGenericDialog.FetchDialog();
        if (genericDialog != null)
        {
            // Clears the action and close handlers so the informational dialog carries none from
            // earlier use.
            genericDialog.SetActionHandler(null);
            genericDialog.SetCloseHandler(null);

            string title    = TextManager.Msg("LBOARD_NoGameCenter_Title");
            // The body text is looked up with a different key family than the title and button
            // text.
            string bodyText = TextManager.Msg("LBOARD_NoGooglePlay_Body");
            string okText   = TextManager.Msg("LBOARD_NoGameCenter_Btn");

            genericDialog.InvokeDialog(title, bodyText, okText, null, Layers.User_UIBluescreen);
        }
    }


    private static IEnumerator ShowSocialAchievementsAsync()
    {
        UIHelper.ShowServerWaitDialog(-1f);

        if (!MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            bool gotResult  = false;
            bool abortFlow  = false;

            RequestSocialAccountSignIn((bool isAuthenticated, bool didPromptGameCenterApp) =>
            {
                abortFlow   = didPromptGameCenterApp;
                gotResult   = true;
            });

            while (!gotResult)
            {
                yield return null;
            }

            if (abortFlow)
            {
                UIHelper.DismissServerWaitDialog();
                yield break;
            }
        }

        if (MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.ShowAchievementUI();
        }
        else
        {
            ShowNoAchievementDialog();
        }

        UIHelper.DismissServerWaitDialog();
    }


    private static void ShowNoAchievementDialog()
    {
        ModalGenericDialog genericDialog = ModalGenericDialog.FetchDialog();
        if (genericDialog != null)
        {
            genericDialog.SetActionHandler(null);
            genericDialog.SetCloseHandler(null);

            string title    = TextManager.Msg("ACHIEVEMENT_NoGooglePlay_Title");
            string bodyText = TextManager.Msg("ACHIEVEMENT_NoGooglePlay_Body");
            string okText   = TextManager.Msg("ACHIEVEMENT_NoGooglePlay_Btn");

            genericDialog.InvokeDialog(title, bodyText, okText, null, Layers.User_UIBluescreen);
        }
    }


    /// <summary>
    /// Adapts the helper's three-argument sign-in callback to the two-argument form the coroutines
    /// expect. It forwards isAuthenticated, always passes false as the second argument, and drops
    /// authTimeout and authID. A null delegate is tolerated.
    /// </summary>
    private static void RequestSocialAccountSignIn(System.Action<bool, bool> del)
    {
        bool disableBuiltInSingIn = false;

        // Sign-in is requested at the AfterInitComplete stage with disableBuiltInSingIn set to
        // false.
        MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.SignIn((bool isAuthenticated, bool authTimeout, string authID) =>
        {
            if (del != null)
            {
                del(isAuthenticated, false);
            }
        },
        ZALVATIAUnitySocialHelper.InitCallbackStage.AfterInitComplete,
        disableBuiltInSingIn);
    }
}
