/*
 * Describes one mission and answers time-based questions about it using the server clock from
 * ProfileManager. Time is counted in seconds since startDate, and cycleTime, visCycle and
 * playCycle fold that count into a repeating cycle by remainder. The visibility and play schedules
 * are boundary lists that BuildData builds starting at 0. Shared private helpers find the current
 * interval in a schedule to decide whether it is active, how long it has run and how long it has
 * left. ToString combines these with the player's stored stage stats into a debug summary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MetaMissionData
{
    public string name;
    public string hash;
    public string hashGroup;
    public string missionType;
    public ServerTime startDate;
    public ServerTime endDate;
    /// <summary>
    /// Seconds: BuildData stores the raw minute value times 60. Zero or less means the mission does
    /// not reset.
    /// </summary>
    public int cycleTime;
    /// <summary>
    /// Boundaries in seconds within visCycle. For example [0, 600, 900] makes positions 0 to 599
    /// visible and 600 to 899 hidden.
    /// </summary>
    public List<int> visSched;
    public int visCycle;
    public List<int> playSched;
    public int playCycle;
    public List<MetaStageData> stages;
    public string modeType;
    public string missionDescription;
    public string[] squadReq;

    public override string ToString()
    {
        string s = string.Empty;

        s += string.Format("{0}\n", name);

        s += string.Format("Stages {0}\n", stages.Count);

        s += string.Format("Start {0}\n", startDate);
        s += string.Format("End {0}\n", endDate);

        if (HasResetPeriod())
        {
            s += string.Format("CycleStart {0}\n", CycleTimeStamp());
            s += string.Format("Cycle Time Left\n{0}\n", CycleTimeLeft());
        }

        MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(hash);

        if (stat == null)
        {
            s += ("Stats not found\n");
        }
        else
        {
            // stat.Stage indexes stages directly, so it must lie within the list.
            MetaStageData stage = stages[stat.Stage];

            // PlaysLeft and WinsLeft return -1 for an unlimited limit, which is printed as a word
            // instead of a count.
            int playsLeft = stage.PlaysLeft(stat);
            if (playsLeft == -1)
                s += ("Unlimited plays\n");
            else
                s += string.Format("Plays left {0}\n", playsLeft);

            int winsLeft = stage.WinsLeft(stat);
            if (winsLeft == -1)
                s += ("Unlimited wins\n");
            else
                s += (string.Format("Wins left {0}\n", winsLeft));

            // Null means the stage is neither playable nor replayable, or the chosen cost array
            // was never loaded; empty means no cost entries.
            string[] playCost = stage.PlayCost(stat);
            if (playCost == null)
                playCost = new string[] { "Broken" };

            if (playCost.Length == 0)
                playCost = new string[] { "Free" };

            if (stage.Playable(stat))
                s += string.Format("PlayCost\n{0}\n", playCost);
            else if (stage.RePlayable(stat))
                s += string.Format("RePlayCost\n{0}\n", playCost);
            else
                s += string.Format("UnPlayable\n");

            if (stage.Hidden(stat))
                s += ("Hidden\n");
        }

        return s;
    }

    /// <summary>
    /// Returns the index of the first boundary above the position. An odd index falls in an active
    /// interval and an even one in an inactive interval; -1 means the position is at or past the
    /// last boundary.
    /// </summary>
    private int GetIndex(List<int> sched, double secondsFromCycle)
    {
        for (int i = 0; i < sched.Count; i++)
        {
            if (secondsFromCycle < sched[i])
            {
                return i;
            }
        }

        return -1;
    }

    private double SecondsFromStart()
    {
        DateTime dtNow = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

        TimeSpan delta = dtNow.Subtract(startDate.Time());

        return delta.TotalSeconds;
    }

    /// <summary>
    /// C# remainder keeps the sign, so a time before startDate stays negative, GetIndex returns 0
    /// and the mission counts as inactive.
    /// </summary>
    private double SecondsFromCycle(int cycle, double secondsFromStart)
    {
        return secondsFromStart % cycle;
    }

    public bool HasResetPeriod()
    {
        return cycleTime > 0;
    }

    public ServerTime CycleTimeStamp()
    {
        if (HasResetPeriod())
        {
            // Example: cycleTime 3600 and 9000 seconds since start give div 2, so the current
            // cycle began 7200 seconds after startDate.
            int div = (int)Math.Floor(SecondsFromStart() / cycleTime);
            int cycleStart = div * cycleTime;
            return new ServerTime(startDate.Time().AddSeconds(cycleStart));
        }

        return startDate;
    }

    /// <summary>
    /// Example: cycleTime 3600 and 9000 seconds since start leave 3600 - 1800 = 1800 seconds.
    /// </summary>
    public TimeSpan CycleTimeLeft()
    {
        double secondsFromCycle = SecondsFromCycle(cycleTime, SecondsFromStart());

        double seconds = cycleTime - secondsFromCycle;

        return new System.TimeSpan((long)(seconds * TimeSpan.TicksPerSecond));
    }

    private TimeSpan GetPeriodElapsed(int cycle, List<int> sched)
    {
        double secondsFromCycle = SecondsFromCycle(cycle, SecondsFromStart());

        int idx = GetIndex(sched, secondsFromCycle);

        // With sched [0, 600, 900] and position 700, idx is 2, so 700 - 600 = 100 seconds have
        // elapsed.
        double secs = secondsFromCycle - sched[idx - 1];

        return new System.TimeSpan((long)(secs * TimeSpan.TicksPerSecond));
    }

    private TimeSpan GetPeriodLeft(int cycle, List<int> sched)
    {
        double secondsFromCycle = SecondsFromCycle(cycle, SecondsFromStart());

        int idx = GetIndex(sched, secondsFromCycle);

        // With the same schedule and position this gives 900 - 700 = 200 seconds.
        double secs = sched[idx] - secondsFromCycle;

        return new System.TimeSpan((long)(secs * TimeSpan.TicksPerSecond));
    }

    private bool IsActive(int cycle, List<int> sched)
    {
        double secondsFromCycle = SecondsFromCycle(cycle, SecondsFromStart());

        int idx = GetIndex(sched, secondsFromCycle);

        return ((idx & 1) == 1);
    }

    public bool IsVisible()
    {
        return (IsActive(visCycle, visSched));
    }

    public TimeSpan GetVisPeriodElapsed()
    {
        return GetPeriodElapsed(visCycle, visSched);
    }

    public TimeSpan GetVisPeriodLeft()
    {
        return GetPeriodLeft(visCycle, visSched);
    }

    public bool IsPlayable()
    {
        return (IsActive(playCycle, playSched));
    }

    public TimeSpan GetPlayPeriodElapsed()
    {
        return GetPeriodElapsed(playCycle, playSched);
    }

    public TimeSpan GetPlayPeriodLeft()
    {
        return GetPeriodLeft(playCycle, playSched);
    }

    public bool IsCartel()
    {
        return missionType == "cartel";
    }

    public bool IsSingle()
    {
        return missionType == "single";
    }

    public bool IsModeSingle()
    {
        return modeType == "single";
    }

    public bool IsModeCycling()
    {
        return modeType == "cycling";
    }

    public bool IsModeLadder()
    {
        return modeType == "ladder";
    }
}
