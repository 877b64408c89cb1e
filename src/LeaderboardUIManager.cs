/*
 * Holds the league table loaded from Leagues.JSON, maps a major/minor league pair to an index into
 * it, and builds localized league names from a template. It also stores when leaderboard and
 * league data were last fetched, so callers can throttle server requests by pairing each
 * GetDo...Fetch check with the matching Record...Fetch. A hall-of-fame notification compares a
 * version kept in player prefs with the current meta constant.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


public sealed class LeaderboardUIManager : MonoSingletonAuto<LeaderboardUIManager> {
    [Serializable]
    public sealed class LeagueInfo {
        public string name;
        public int min;
        public int max;
        public int demotion;
        public int promotion;
        public int winGold;
        public int winElixer;
        public int winOil;
        public string[] winFromStars;
    }
    /// <summary>
    /// Stays null until the LoadData callback runs, so lookups return null before then.
    /// </summary>
    List<LeagueInfo> leagueInfoList;
    [Serializable]
    public sealed class ListLeagueInfo {
        public List<LeagueInfo> data;
    }

    /// <summary>
    /// Keyed by "cartel" or "player" followed by the leaderboard name, so a cartel board and a
    /// player board with the same name keep separate times.
    /// </summary>
    public Dictionary<string, System.DateTime> lastServerFetchLeaderboard = new Dictionary<string, DateTime>();
    /// <summary>
    /// An old start date keeps the elapsed time large until RecordLeagueFetch sets it.
    /// </summary>
    public System.DateTime lastServerFetchLeague = new DateTime(2000, 1, 1);

    public LeaderboardUIManager() : base() {}

    public int EnumerateData() {
        return 1;
    }

    public void LoadData() {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("Leagues.JSON", (data) => {
            leagueInfoList = ZALVATIAJson.ToObject<List<LeagueInfo>, ListLeagueInfo>(data, ZALVATIAJson.JsonLib.UnityJson);
        });
    }

    //If last fetch is older than MetaConstsManager.metaConsts.leaderboardsValidDuration_Leaderboard minutes, return true (do fetch).
    public bool GetDoLeaderboardFetch(string lbName, bool isCartelLB) {
        string lbKey = string.Format("{0}{1}", isCartelLB ? "cartel":"player", lbName);
        DateTime lastFetchDate;
        if(this.lastServerFetchLeaderboard.TryGetValue(lbKey, out lastFetchDate)) {
            return (DateTime.Now - lastFetchDate).TotalMinutes > MetaConstsManager.metaConsts.leaderboardsValidDuration_Leaderboard;
        }
        // A leaderboard with no recorded fetch always needs one.
        return true;
    }
    public void RecordLeaderboardFetch(string lbName, bool isCartelLB) {
        string lbKey = string.Format("{0}{1}", isCartelLB ? "cartel":"player", lbName);
        this.lastServerFetchLeaderboard[lbKey] = DateTime.Now;
    }

    //If last fetch is older than MetaConstsManager.metaConsts.leaderboardsValidDuration_League minutes, return true (do fetch).
    public bool GetDoLeagueFetch() {
        return (DateTime.Now - this.lastServerFetchLeague).TotalMinutes > MetaConstsManager.metaConsts.leaderboardsValidDuration_League;
    }
    public void RecordLeagueFetch() {
        this.lastServerFetchLeague = DateTime.Now;
    }

    /// <summary>
    /// Majors at or below 0 map to index 0 and majors of 8 or above map to 22. Between them each
    /// major takes three slots after index 0, so major 3 with minor 2 gives 1+(2*3)+2 = 9. Minor is
    /// not range-checked.
    /// </summary>
    public int GetLeagueIndex(int major, int minor) {
        if(major<=0)
            return 0;
        if(major >= 8)
            return 22;
        return 1+(major-1)*3+minor;
    }

    public LeagueInfo GetLeagueInfo(int major, int minor) {
        int index = GetLeagueIndex(major, minor);
        return GetLeagueInfo(index);
    }
    public LeagueInfo GetLeagueInfo(int leagueIndex) {
        // Returns null when the list is not loaded or the index falls outside it.
        if(leagueInfoList!=null && leagueIndex >= 0 && leagueIndex < leagueInfoList.Count) {
            return leagueInfoList[leagueIndex];
        }
        return null;
    }

    public string GetLeagueName(int leagueIndex, string template) {
        int major;
        int minor;
        MenuMode_Helpers.DecomposeLeagueIndex(leagueIndex, out major, out minor);
        return GetLeagueName(major, minor, template);
    }

    public string GetLeagueName(int major, int minor, string template) {
        string res = template;
        res = res.Replace("<MAJOR>", TextManager.Msg(string.Format("LEADERBOARDS_LeagueName_{0}", major)));
        // A negative minor removes the <MINOR> token, leaving only the major name.
        res = res.Replace("<MINOR>", minor >= 0 ? TextManager.Msg(string.Format("LEADERBOARDS_SubLeagueName_{0}", minor)) : string.Empty);
        return res;
    }

    /// <summary>
    /// -1 means prefs have not been read yet this session.
    /// </summary>
    public int lastNotifyVersion_HallOfFame = -1;
    public bool GetShowNotify_HallOfFame() {
        if(lastNotifyVersion_HallOfFame == -1) {
            // The first read defaults to the current meta version, so a player with no stored
            // value sees no notification. Writing it back stores that baseline.
            lastNotifyVersion_HallOfFame = PlayerPrefsHelper.ReadInt("Leaderboards_NV_HallOfFame", MetaConstsManager.metaConsts.leaderboardsNotifyVersion_HallOfFame);
            PlayerPrefsHelper.WriteInt("Leaderboards_NV_HallOfFame", lastNotifyVersion_HallOfFame);
        }
        // True while the stored version differs from the current one, until ResetNotify_HallOfFame
        // stores the current version.
        return !(lastNotifyVersion_HallOfFame == MetaConstsManager.metaConsts.leaderboardsNotifyVersion_HallOfFame);
    }
    public void ResetNotify_HallOfFame() {
        lastNotifyVersion_HallOfFame = MetaConstsManager.metaConsts.leaderboardsNotifyVersion_HallOfFame;
        PlayerPrefsHelper.WriteInt("Leaderboards_NV_HallOfFame", lastNotifyVersion_HallOfFame);
    }
}
