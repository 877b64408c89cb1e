/*
 * Extends the notification manager with push registration, permission-dialog handling and syncing
 * of the profile's PushNotifs bits with the server. UserEnabled records the player's in-game
 * consent, and PlatformEnabled records that consent plus device permission. Scheduling is enabled
 * to match these bits. TrySyncNotificationSettings runs the sync as a coroutine on MenuController
 * and polls until the server reply arrives. ShowAskPermissionNativeDialog stores a PlayerPrefs
 * flag per dialog ID once the player declines or registration succeeds, and
 * CanShowAskPermissionNativeDialog checks that flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

public static class ZALVATIANotificationManagerExtensionMethods
{
  public static void RegisterPushNotifications (this ZALVATIANotificationManager mgr)
  {
    int PushNotifsBitmask = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs;
    // Without the UserEnabled bit, the push service is not initialised and no tags are sent.
    bool userAllowsNotifications = ((PushNotifsBitmask & (int)ProfileManager.PushNotifIDMask.UserEnabled) != 0);
    if (userAllowsNotifications)
    {
      MonoSingletonAuto<ZALVATIAGameThrive>.Instance.Init(true);

      Dictionary<string, string> tags = GenerateGameThriveTags();
      ZALVATIAGameThrive.SendTags(tags);
    }
  }

  private static Dictionary<string, string> GenerateGameThriveTags ()
  {
    Dictionary<string, string> tags = new Dictionary<string, string>();

    string inviteID = MonoSingletonAuto<ProfileManager>.Instance.InviteID();
    // The tags sent to the push service carry only the profile's invite ID.
    tags["InviteID"] = inviteID.ToString();

    return tags;
  }

  private static void SyncNotificationSettings (this ZALVATIANotificationManager mgr, ServerDataManager.ServerResponseDel del)
  {
    int PushNotifsBitmask = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs;
    bool userAllowsNotifications = ((PushNotifsBitmask & (int)ProfileManager.PushNotifIDMask.UserEnabled) != 0);
    bool deviceCanUseNotifications = userAllowsNotifications && mgr.HasUserPermission();
    int notifBitToSet = deviceCanUseNotifications ? (int)ProfileManager.PushNotifIDMask.PlatformEnabled : 0;
    // Clears PlatformEnabled and sets it back only when both consent and device permission hold.
    // For example, UserEnabled|PlatformEnabled with permission revoked becomes UserEnabled alone.
    PushNotifsBitmask = (PushNotifsBitmask & ~((int)ProfileManager.PushNotifIDMask.PlatformEnabled)) | notifBitToSet;

    bool schedulingEnabled = deviceCanUseNotifications && userAllowsNotifications;
    mgr.EnableScheduling(schedulingEnabled);

    // The server is contacted only when the bits changed; otherwise the callback runs at once with
    // no error.
    bool dataChanged = (PushNotifsBitmask != MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs);
    if (dataChanged)
    {
      MonoSingletonAuto<ProfileManager>.Instance.RequestRegisterNotifications(PushNotifsBitmask, (bool error) => {
        del.Invoke(error);
      });
    }
    else
    {
      del.Invoke(false);
    }
  }

  public static void TrySyncNotificationSettings (this ZALVATIANotificationManager mgr)
  {
    // Without a valid MenuController there is no coroutine host, so the sync is skipped.
    if (MonoSingleton<MenuController>.ValidInstance())
    {
      MonoSingleton<MenuController>.Instance.StartCoroutine(TrySyncNotificationSettings_Async(mgr));
    }
  }

  private static IEnumerator TrySyncNotificationSettings_Async (ZALVATIANotificationManager mgr)
  {
    bool requestComplete = false;
    bool requestError = false;

    SyncNotificationSettings(mgr, (bool error) => {
      requestError = error;
      requestComplete = true;
    });

    // Waits frame by frame for the callback, which may arrive on a later frame.
    while (!requestComplete)
    {
      yield return null;
    }

    if (requestError)
    {
      ServerErrorHandler.ProcessServerError();
    }
  }

  public static IEnumerator RegisterNotificationFlow_Async (this ZALVATIANotificationManager mgr, ServerDataManager.ServerResponseDel del)
  {
    int defaultSettings = MetaConstsManager.metaConsts.defaultNotifFlags;
    // Registration sets UserEnabled on top of the server defaults, and adds PlatformEnabled only
    // when the device grants permission.
    int notifFlags = defaultSettings | (int)ProfileManager.PushNotifIDMask.UserEnabled;

    MonoSingletonAuto<ZALVATIAGameThrive>.Instance.Init(true);

    bool deviceCanUseNotifications = mgr.HasUserPermission();
    if (deviceCanUseNotifications)
    {
      notifFlags |= (int)ProfileManager.PushNotifIDMask.PlatformEnabled;
    }

    if (deviceCanUseNotifications)
    {
      Dictionary<string, string> tags = GenerateGameThriveTags();
      ZALVATIAGameThrive.SendTags(tags);
    }

    mgr.EnableScheduling(deviceCanUseNotifications);

    bool requestComplete = false;
    bool requestError = false;
    
    MonoSingletonAuto<ProfileManager>.Instance.RequestRegisterNotifications(notifFlags, (bool error) => {
      requestComplete = true;
      requestError = error;
    });

    while (!requestComplete)
    {
      yield return null;
    }

    // The caller's callback receives the server error flag once the request has finished.
    del.Invoke(requestError);
  }

  public static bool CanShowAskPermissionNativeDialog (this ZALVATIANotificationManager mgr, int dialogAskID = 1)
  {
    if (HasGameGivenNotificationPermission(mgr))
    {
      return false;
    }

    string key = GetNativeDialogAskIDKey(dialogAskID);

    // Once the flag for this ID is stored, the dialog is not offered again; a different
    // dialogAskID gives a fresh key.
    if (PlayerPrefsHelper.ReadBool(key, false))
    {
      return false;
    }

    return true;
  }

  public static bool HasGameGivenNotificationPermission (this ZALVATIANotificationManager mgr)
  {
    int notificationBits = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs;
    bool given = ((notificationBits & (int)ProfileManager.PushNotifIDMask.UserEnabled) != 0);

    return given;
  }

  public static void ShowAskPermissionNativeDialog (this ZALVATIANotificationManager mgr, int dialogAskID = 1, Action<bool, int> del = null)
  {
    string title = TextManager.Msg("NOTIFDIALOG_AskPerm_Title");
    string body = TextManager.Msg("NOTIFDIALOG_AskPerm_Body");
    string txt1 = TextManager.Msg("NOTIFDIALOG_AskPerm_Btn1");
    string txt2 = TextManager.Msg("NOTIFDIALOG_AskPerm_Btn2");

    NativeDialog.MessageBox2("AskNotifPerm", title, body
      , NativeDialog.IconType.Alert, txt1, txt2, (btnID) => {
        // Declining stores the asked flag at once and reports false with button 1.
        UnityEngine.Debug.Log("[ZALVATIANotificationManager] Permission Dialog : Btn1 : No, Thanks");
        string key = GetNativeDialogAskIDKey(dialogAskID);
        PlayerPrefsHelper.WriteBool(key, true);

        if (del != null)
        {
          del(false, 1);
        }
      }, (btnID) => {
        UnityEngine.Debug.Log("[ZALVATIANotificationManager] Permission Dialog : Btn2 : Yes, Please");

        UIHelper.ShowServerWaitDialog();
        MonoSingleton<MenuController>.Instance.StartCoroutine(
          RegisterNotificationFlow_Async(MonoSingleton<ZALVATIANotificationManager>.Instance, (error) => {
            UIHelper.DismissServerWaitDialog();

            if (error)
            {
              ServerErrorHandler.ProcessServerError();
            }
            else
            {
              // The asked flag is stored only on success, so a failed registration leaves the
              // dialog available.
              string key = GetNativeDialogAskIDKey(dialogAskID);
              PlayerPrefsHelper.WriteBool(key, true);
            }
            
            if (del != null)
            {
              del(error, 2);
            }
          })
        );
      });
  }

  private static string GetNativeDialogAskIDKey (int dialogAskID = 1)
  {
    return string.Format("AskedNotifDialog-{0}", dialogAskID.ToString());
  }
}
