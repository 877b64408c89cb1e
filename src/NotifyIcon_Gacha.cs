/*
 * Computes the gacha notification count from two checks. One is whether a scheduled card event
 * differs from the last one marked as seen. The other is whether a free pack can be claimed. Seen
 * event IDs are cached in memory and in PlayerPrefs. Sync marks the current events as seen, and
 * GetHasNewEvent rescans at most once every updateFrequency seconds.
 */
using System.Collections.Generic;
using System;

public sealed class NotifyIcon_Gacha
{
    static bool enableCheck = true;
    /// <summary>
    /// Starts at type initialization, so the first GetHasNewEvent call normally scans.
    /// </summary>
    static DateTime timeNextCheck = DateTime.Now;
    static bool inCheck = false;
    /// <summary>
    /// In-memory cache of the last seen event friendly ID for each group, backed by PlayerPrefs
    /// under preferenceKeyPrefix plus the group name.
    /// </summary>
    static Dictionary<string, string> lookupGroupNameToEventFID = new Dictionary<string, string>();
    static bool haveNewEvent = false;

    static readonly double updateFrequency = 60.0;
    static readonly string preferenceKeyPrefix = "UI_Gacha_LastSeenCardEventUID_";

    public static void Enable(bool enable)
    {
        enableCheck = enable;
    }

    /// <summary>
    /// Clears the new-event flag and records each group's current scheduled event ID in the cache
    /// and in PlayerPrefs. Groups with a card definition are skipped, as in GetHasNewEvent.
    /// </summary>
    public static void Sync()
    {
        haveNewEvent = false;
        foreach (string groupName in MenuMode_Gacha.GetGachaPackTypes())
        {
            if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(groupName) != null)
                continue;

            CardEventManager.EventDetails eventDetails = MonoSingletonAuto<CardEventManager>.Instance.ScheduledEventItem(groupName);
            //store the last seen eventItem UID locally
            if (eventDetails != null)
            {
                lookupGroupNameToEventFID[groupName] = eventDetails.eventItem.friendlyID;
                string uidKey = preferenceKeyPrefix + groupName;
                PlayerPrefsHelper.WriteString(uidKey, eventDetails.eventItem.friendlyID);
            }
        }
    }

    /// <summary>
    /// Returns 0, 1 or 2: one for a new event and one for a free pack.
    /// </summary>
    public static int GetNotifyCount()
    {
        return (GetHasNewEvent() ? 1 : 0) + (GetHasFreeGachaAvailable() ? 1 : 0);
    }

    /// <summary>
    /// A throttled scan that runs at most once per updateFrequency seconds, and not at all once the
    /// flag is set, so a true result stays true until Sync. A group's seen ID is loaded from
    /// PlayerPrefs on first use. Any scheduled event whose ID differs from the seen ID sets the
    /// flag.
    /// </summary>
    public static bool GetHasNewEvent()
    {
        if (!haveNewEvent && enableCheck && !inCheck && timeNextCheck < DateTime.Now)
        {
            inCheck = true;
            foreach (string groupName in MenuMode_Gacha.GetGachaPackTypes())
            {
                if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(groupName) != null)
                    continue;

                string lastSeenEventUID = string.Empty;
                if (!lookupGroupNameToEventFID.TryGetValue(groupName, out lastSeenEventUID))
                {
                    string uidKey = preferenceKeyPrefix + groupName;
                    lastSeenEventUID = PlayerPrefsHelper.ReadString(uidKey, string.Empty);
                    lookupGroupNameToEventFID[groupName] = lastSeenEventUID;
                }

                CardEventManager.EventDetails eventDetails = MonoSingletonAuto<CardEventManager>.Instance.ScheduledEventItem(groupName);
                if (eventDetails != null && eventDetails.eventItem.friendlyID != lastSeenEventUID)
                {
                    haveNewEvent = true;
                }
            }
            timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(updateFrequency);
            inCheck = false;
        }
        return haveNewEvent;
    }

    /// <summary>
    /// Returns true when no card is found, or when its TimeTillUpgrade is zero or less.
    /// </summary>
    static bool GetHasFreeGachaAvailable(string friendlyID)
    {
        MetaCard cardForEvent = MonoSingletonAuto<ProfileManager>.Instance.FindCard(friendlyID);
        if (cardForEvent == null)
        {
            //if they don't own the card for this event then we can give them a free chest right away
            return true;
        }
        else if (cardForEvent.TimeTillUpgrade().TotalSeconds <= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The shortest wait until a free pack of some pack type: zero when one is free now. False when
    /// no pack type gives free packs.
    /// </summary>
    public static bool GetTimeUntilFreeGachaAvailable(out TimeSpan timeUntil)
    {
        bool found = false;
        timeUntil = TimeSpan.MaxValue;
        foreach (string groupName in MenuMode_Gacha.GetGachaPackTypes())
        {
            if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(groupName) == null)
                continue;

            MetaCard cardForEvent = MonoSingletonAuto<ProfileManager>.Instance.FindCard(groupName);
            // A card that is not owned counts as a zero wait. For example, one wait of 30 minutes
            // plus one unowned card gives zero.
            TimeSpan wait = cardForEvent == null ? TimeSpan.Zero : cardForEvent.TimeTillUpgrade();
            if (wait < timeUntil)
                timeUntil = wait;
            found = true;
        }
        if (!found)
            timeUntil = TimeSpan.Zero;
        return found;
    }

    /// <summary>
    /// Only pack types that have a card definition count here, which is the opposite set from the
    /// one the event checks use.
    /// </summary>
    public static bool GetHasFreeGachaAvailable()
    {
        foreach (string groupName in MenuMode_Gacha.GetGachaPackTypes())
        {
            if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(groupName) != null && GetHasFreeGachaAvailable(groupName))
                return true;
        }
        return false;
    }
}
