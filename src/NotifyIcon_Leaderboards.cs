/*
 * Polls the profile's personal league at most once per updateFrequency seconds and raises a
 * one-count notification when it differs from the last league seen, which player prefs keep across
 * sessions. Once raised, the flag stays set until Sync records the current league or Enable(false)
 * clears it.
 */
using System;

public sealed class NotifyIcon_Leaderboards {
    static bool enableCheck = true;
    static DateTime timeNextCheck = DateTime.Now;
    static bool inCheck = false;

    /// <summary>
    /// -1 means not yet loaded. The first check reads prefs, defaulting to the current league, so a
    /// first run shows no change.
    /// </summary>
    static int lastSeenLeague = -1;
    static bool haveNewLeague = false;

    public static void Enable(bool enable) {
        enableCheck = enable;
        if(false==enable) {
            haveNewLeague = false;
        }
    }
    public static void Sync() {
        haveNewLeague = false;
        lastSeenLeague = MonoSingletonAuto<ProfileManager>.Instance.PersonalLeague();
        PlayerPrefsHelper.WriteInt(preferenceKey, lastSeenLeague);
        timeNextCheck = DateTime.Now;
    }
    public static int GetLastSeenLeague() {
        return lastSeenLeague;
    }
    static readonly double updateFrequency = 10.0;//Check the league for changes this often (in seconds).
    static readonly string preferenceKey = "UI_Leaderboards_LastSeenLeague";
    public static int GetNotifyCount()
    {
        return GetHasNewLeague() ? 1 : 0;
    }
    public static bool GetHasNewLeague() {
        if (!haveNewLeague && enableCheck && !inCheck && timeNextCheck < DateTime.Now) {
            inCheck = true;
            int thisSeenLeague = MonoSingletonAuto<ProfileManager>.Instance.PersonalLeague();
            if(lastSeenLeague<0) {
                lastSeenLeague = PlayerPrefsHelper.ReadInt(preferenceKey, thisSeenLeague);
            }
            haveNewLeague = thisSeenLeague != lastSeenLeague;
            timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(updateFrequency);
            inCheck = false;
        }
        return haveNewLeague;
    }
}
