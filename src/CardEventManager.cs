/*
 * Loads card event definitions and a card event schedule from two server data files, indexing
 * definitions by friendly ID and schedule entries by group name and then by start date. Lookups
 * read the maps built in the LoadData callbacks, so both callbacks must have run first. For a
 * group, the latest start date not in the future is chosen, and that date's entries form a
 * repeating cycle whose length is the sum of their durations. The offset into that cycle gives the
 * current entry and the time left until it ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardEventManager : MonoSingletonAuto<CardEventManager>
{
    public class ListCardEventScheduleItem
    {
        public List<CardEventScheduleItem> data;
    }

    public class ListCardEventItem
    {
        public List<CardEventItem> data;
    }

    private List<CardEventItem> cardEventItems;
    private Dictionary<string, CardEventItem> cardEventIDToItemMap;

    public List<CardEventScheduleItem> cardEventScheduleItems;
    public Dictionary<string, Dictionary<ServerTime, List<CardEventScheduleItem>>> cardEventGroupToDateAndScheduleMap;

    public CardEventManager()
    {

    }
    
    public int EnumerateData()
    {
        return 2;
    }

    public void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("CardEventDefinitions.JSON", (string data) =>
        {
            cardEventItems = data.ToObject<List<CardEventItem>, ListCardEventItem>(ZALVATIAJson.JsonLib.UnityJson);
            
            cardEventIDToItemMap = new Dictionary<string, CardEventItem>();
            foreach (CardEventItem eventItem in cardEventItems)
            {
                // A later definition with the same friendlyID overwrites an earlier one.
                cardEventIDToItemMap[eventItem.friendlyID] = eventItem;
            }
        });

        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("CardEventSchedule.JSON", (string data) =>
        {
            cardEventScheduleItems = data.ToObject<List<CardEventScheduleItem>, ListCardEventScheduleItem>(ZALVATIAJson.JsonLib.UnityJson);
            
            cardEventGroupToDateAndScheduleMap = new Dictionary<string, Dictionary<ServerTime, List<CardEventScheduleItem>>>();
            foreach (CardEventScheduleItem scheduleItem in cardEventScheduleItems)
            {
                string groupName = scheduleItem.groupName;
                ServerTime startDate = scheduleItem.StartDate();

                if (!cardEventGroupToDateAndScheduleMap.ContainsKey(groupName))
                {
                    // Each group's date map uses ServerTimeEqualityComparer to decide when two
                    // start dates are the same key.
                    cardEventGroupToDateAndScheduleMap[groupName] = new Dictionary<ServerTime, List<CardEventScheduleItem>>(new ServerTimeEqualityComparer());
                }

                if (!cardEventGroupToDateAndScheduleMap[groupName].ContainsKey(startDate))
                {
                    cardEventGroupToDateAndScheduleMap[groupName][startDate] = new List<CardEventScheduleItem>();
                }

                // Entries with the same group and start date are kept in file order, which is the
                // order the cycle is walked in later.
                cardEventGroupToDateAndScheduleMap[groupName][startDate].Add(scheduleItem);
            }
        });
    }

    public class EventDetails
    {
        public string groupName;
        public CardEventItem eventItem;
        public int durationMinutes;
        public DateTime endTime;
    }

    public List<EventDetails> ScheduledEventItems()
    {
        List<EventDetails> result = new List<EventDetails>();
        
        // Groups with no current entry return null and are left out; the map must already be built
        // by LoadData or the loop throws.
        foreach (var pair in cardEventGroupToDateAndScheduleMap)
        {
            var schedule = ScheduledEventItem(pair.Value);
            if (schedule != null)
                result.Add(schedule);
        }

        return result;
    }

    // Returns the active scheduled event for a specific schedule item. If one is not in the active time period, returns null.
    public EventDetails ScheduledEventItem(string groupName)
    {
        Dictionary<ServerTime, List<CardEventScheduleItem>> lookup;
        if (cardEventGroupToDateAndScheduleMap.TryGetValue(groupName, out lookup))
            return ScheduledEventItem(lookup);
        return null;
    }

    private EventDetails ScheduledEventItem(Dictionary<ServerTime, List<CardEventScheduleItem>> lookup)
    {
        List<KeyValuePair<ServerTime, List<CardEventScheduleItem>>> dates = new List<KeyValuePair<ServerTime, List<CardEventScheduleItem>>>();

        foreach (var pair in lookup)
        {
            // A group whose start dates all lie in the future yields null.
            if (pair.Key.IsInTheFuture())
                continue;

            dates.Add(pair);
        }

        if (dates.Count == 0)
            return null;

        // sort backwards so we get the most recent one.
        dates.Sort((x,y) => y.Key.Time().ToBinary().CompareTo(x.Key.Time().ToBinary()));

        // Now iterate on the most recent one until we find the one that matches a specific slot in time.
        var target = dates[0];
        ServerTime time = target.Key;
        List<CardEventScheduleItem> scheduleItems = target.Value;
        // The absolute span between this start date and server time, truncated to whole seconds.
        int dateDiff = (int) time.AbsSpanFromServer().TotalSeconds;

        int totalTimeInSeconds = 0;
        foreach (var scheduleItem in scheduleItems)
        {
            totalTimeInSeconds += scheduleItem.TotalMinutes() * 60;
        }

        // For example, entries of 30 and 60 minutes make a 5400 second cycle; a span of 7000
        // seconds leaves 1600 seconds into the current cycle. The summed durations must be nonzero
        // for the modulo.
        int cycleDateDiff = dateDiff % totalTimeInSeconds;

        foreach (var scheduleItem in scheduleItems)
        {
            int durationSeconds = scheduleItem.TotalMinutes() * 60;

            cycleDateDiff -= durationSeconds;
            // Tracing the example, 1600 minus 1800 is -200, so the 30 minute entry is current and
            // -200 means 200 seconds of it remain. An offset landing exactly on a boundary selects
            // the earlier entry.
            if (cycleDateDiff <= 0)
            {
                // We found our match.
                return new EventDetails
                {
                    groupName = scheduleItem.groupName,
                    eventItem = cardEventIDToItemMap[scheduleItem.friendlyID],
                    durationMinutes = scheduleItem.TotalMinutes(),
                    endTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime() + TimeSpan.FromSeconds(-cycleDateDiff),
                };
            }
        }

        // Logic went wrong.
        return null;
    }
}
