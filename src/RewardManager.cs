/*
 * Loads retention pull rewards from a server data file, then works out from the profile's first
 * login whether a reward is due today or how long until the next one. Both server time and
 * first-login time are cut to UTC midnight before days are counted, and
 * GetRewardTempleTimeRemaining builds on that day count. ConvertRewards turns an entry's reward
 * strings into type and amount pairs. The list stays empty until the LoadData callback runs.
 */
using System;
using System.Collections.Generic;

public class RewardManager : MonoSingletonAuto<RewardManager>
{
    /// <summary>
    /// Replaced as a whole by the LoadData callback, so readers take the current reference and
    /// check it for null.
    /// </summary>
    private static List<RewardEntry> pullRewards = new List<RewardEntry>();
    public static List<RewardEntry> PullRewards
    {
        get
        {
            return pullRewards;
        }
    }

    // MANDATORY
    public static int EnumerateData()
    {
        return 1;
    }

    public static void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("RetentionPull.JSON", delegate (string data)
        {
            pullRewards = ZALVATIAJson.ToObject<List<RewardEntry>, ListRewardEntry>(data, ZALVATIAJson.JsonLib.UnityJson);
        });
    }

    // calculates the number of days since first login.
    public static int GetRetentionDay()
    {
        DateTime dontCare, dontCareEither;
        return GetRetentionDayAndQuantisedDates(out dontCare, out dontCareEither);
    }

    public static int GetRetentionDayAndQuantisedDates(out DateTime nowDt, out DateTime firstLoginDt)
    {
        // the point at which we start counting days
        nowDt = QuantiseToDay(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
        firstLoginDt = QuantiseToDay(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().FirstLogin.Time());
        // Counts midnights crossed, not elapsed hours: a first login at 23:50 and a current time
        // of 00:10 the next day give 1.
        int num_days = (nowDt - firstLoginDt).Days;
        return num_days;
    }

    // Zero's the non-day based parts of the given DateTime
    public static DateTime QuantiseToDay(DateTime dt)
    {
        // Keeps the input's date parts as they are and only labels the result Utc; no time zone
        // conversion happens.
        return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Utc);
    }

    public static bool GetRewardTempleTimeRemaining(IslandCards islandCards, out TimeSpan timeRemaining, out RewardManager.RewardEntry rewards)
    {
        timeRemaining = new TimeSpan();
        rewards = null;

        if (islandCards == null)
        {
            return false;
        }

        List<RewardManager.RewardEntry> entries = PullRewards;
        if (entries == null)
        {
            return false;
        }

        DateTime nowDt, firstLoginDt;
        int retentionDay = GetRetentionDayAndQuantisedDates(out nowDt, out firstLoginDt);
        DateTime serverTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

        MetaCard card = islandCards.Card("misc", "miscPullRet");
        // The card's value is the day number last pulled, or -1 when the card is absent.
        int pulledDay = card == null ? -1 : card.Value;

        for (int i = 0; i < entries.Count; ++i)
        {
            RewardManager.RewardEntry entry = entries[i];
            if (entry == null)
                continue;

            if (retentionDay > entry.dayToPull)
                continue; // old news

            if (entry.dayToPull == pulledDay)
                continue; // already pulled

            // A due, unpulled entry returns false with rewards set, so callers tell "ready now"
            // from "nothing pending" by whether rewards is null.
            if (retentionDay == entry.dayToPull)
            {
                rewards = entry;
                return false;
            }

            // Example: with dayToPull 5 and server time 3 days 6 hours after the first-login
            // midnight, 1 day 18 hours remains and true is returned.
            DateTime nextTimeForEntry = firstLoginDt.AddDays(entry.dayToPull);
            timeRemaining = nextTimeForEntry - serverTime;
            if (timeRemaining.TotalSeconds > 0)
                return true;
        }
        return false;
    }

    public static List<KeyValuePair<string, int>> ConvertRewards(RewardEntry rewards)
    {
        if (rewards == null)
            return null;

        List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();

        string[] rewardKVP = rewards.reward;
        for (int i = 0; i < rewardKVP.Length; ++i)
        {
            string kvp = rewardKVP[i];
            // "gold:100" yields ("gold", 100); an entry without exactly one colon, with an empty
            // type or with a non-integer amount is skipped.
            string[] parts = kvp.Split(':');
            if (parts.Length != 2)
                continue;
            string type = parts[0];
            int amount;
            if (string.IsNullOrEmpty(type) || !int.TryParse(parts[1], out amount))
                continue;

            list.Add(new KeyValuePair<string, int>(type, amount));
        }

        return list;
    }

    [Serializable]
    public sealed class RewardEntry
    {
        public int dayToPull;
        public string[] reward;
    }

    public class ListRewardEntry
    {
        public List<RewardManager.RewardEntry> data;
    }
}
