using System;
using System.Collections.Generic;
using UnityEngine;

// ACTION_TRIGGER : The core exterior trigger for ACTION_STAGE

public class ActionTrigger : MonoBehaviour
{
    public enum CoverPointFlowType
    {
        CP_Consecutive, // List of CPs - progress through them, ending at the last one
        CP_Random,      // List of CPs, randomly selected for next CP, from index list flowRangeMin (if set) up until the last
        CP_Looping      // List of CPs looping. Starting with the first, flowRangeMin (if set) through the end of the list, looping back to flowRangeMin.
    }

    public MoveToCoverPointInfo moveToDeathCamInfo;

    public CoverPointFlowType coverpointFlowType = CoverPointFlowType.CP_Consecutive;
    public CoverPoint[] coverPointFlow = new CoverPoint[0];
    /// <summary>
    /// One shared result array is reused, so a later call overwrites what an earlier caller holds.
    /// </summary>
    private CoverPoint[] coverPointFlowResult = new CoverPoint[1];
    /// <summary>
    /// Below 0 means the range starts at index 0.
    /// </summary>
    public int flowRangeMin = -1; //we support going from a range of cover points, not necessarily the first inside a random flow
    private int actionPointsTriggered = 0;

    public bool breakEndlessFlow = false;

    void Start()
    {
        ConnectCoverPoints();
        actionPointsTriggered = 0;
    }

    public CoverPoint[] SelectableCoverPoints(CoverPoint sourceCoverPoint)
    {
        // Looping and random flows never end alone; breakEndlessFlow stops them by returning null.
        if (IsEndlessCoverPointFlow() && breakEndlessFlow)
            return null;

        actionPointsTriggered++;
        switch (coverpointFlowType)
        {
            case CoverPointFlowType.CP_Consecutive:
                return SelectableCoverPointsConsecutive(sourceCoverPoint);
            case CoverPointFlowType.CP_Looping:
                return SelectableCoverPointsLooping(sourceCoverPoint);
            case CoverPointFlowType.CP_Random:
                return SelectableCoverPointsRandom(sourceCoverPoint);
        }

        return SelectableCoverPointsConsecutive(sourceCoverPoint);
    }

    CoverPoint[] SelectableCoverPointsConsecutive(CoverPoint sourceCoverPoint)
    {
        bool doDebug = false;
        if (doDebug)
        {
            Debug.Log("SelectableCoverPointsConsecutive");
            if (sourceCoverPoint != null)
                Debug.Log("SelectableCoverPointsConsecutive " + sourceCoverPoint.name);

            Debug.Log("SelectableCoverPointsConsecutive coverPointFlow size is " + coverPointFlow.Length);
            for (int ii = 0; ii < coverPointFlow.Length; ii++)
            {
                if (coverPointFlow[ii] != null)
                    Debug.Log("SelectableCoverPointsConsecutive coverPointFlow[" + ii + "] = " + coverPointFlow[ii].name);
                else
                    Debug.Log("SelectableCoverPointsConsecutive coverPointFlow[" + ii + "] = NULL");
            }
        }

        int index = Array.FindIndex(coverPointFlow, x => x == sourceCoverPoint);

        if (doDebug)
            Debug.Log("SelectableCoverPointsConsecutive Index is " + index);

        if (index == -1) // source point not in list
            return null;
        // The last cover point has no successor in a consecutive flow.
        if (index == (coverPointFlow.Length - 1)) // is at end of list - invalid state shouldnt happen
            return null;

        coverPointFlowResult[0] = coverPointFlow[index + 1];
        return coverPointFlowResult;
    }

    CoverPoint[] SelectableCoverPointsLooping(CoverPoint sourceCoverPoint)
    {
        int index = Array.FindIndex(coverPointFlow, x => x == sourceCoverPoint);
        if (index == -1) // source point not in list
            return null;

        int maxIndex = coverPointFlow.Length - 1;
        int minIndex = flowRangeMin >= 0 ? flowRangeMin : 0;

        // Example: 5 points with flowRangeMin 2 go 0,1,2,3,4,2,3,4 and so on.
        if (index >= maxIndex)
            index = minIndex;
        else
            index++;

        coverPointFlowResult[0] = coverPointFlow[index];
        return coverPointFlowResult;
    }

    CoverPoint[] SelectableCoverPointsRandom(CoverPoint sourceCoverPoint)
    {
        // With fewer than 3 points the random range would be empty, so looping order is used.
        if (coverPointFlow.Length < 3)
            return SelectableCoverPointsLooping(sourceCoverPoint);

        int index = Array.FindIndex(coverPointFlow, x => x == sourceCoverPoint);
        if (index == -1) // source point not in list
            return null;

        int minIndex = flowRangeMin >= 0 ? flowRangeMin : 0;
        int maxIndex = coverPointFlow.Length - 1;
        int indexRange = maxIndex - minIndex;

        // Int Range excludes indexRange, so the step is 1 to indexRange-1 and never 0.
        int newIndex = UnityEngine.Random.Range(1, indexRange); //don't let us go to a location behind us

        index = index + newIndex;
        // Example: 6 points, min 1, range 5; from index 4 with step 3 we get 7, wrapped to 2.
        // Starting before min can still land below min.
        if (index > maxIndex)
            index -= indexRange + 1;

        coverPointFlowResult[0] = coverPointFlow[index];
        return coverPointFlowResult;
    }

    public bool IsEndlessCoverPointFlow()
    {
        return (coverpointFlowType != CoverPointFlowType.CP_Consecutive);
    }

    public CoverPoint FirstCoverPoint()
    {
        if (coverPointFlow.Length > 0)
            return coverPointFlow[0];
        return null;
    }

    public IEnumerable<CoverPoint> CoverPoints()
    {
        return coverPointFlow;
    }
    public bool ContainsCoverPoint(CoverPoint cp)
    {
        return Array.Find(coverPointFlow, x => x == cp) != null;
    }
    void ConnectCoverPoints()
    {
        if (coverPointFlow.Length > 0)
        {
            CoverPoint last = coverPointFlow[coverPointFlow.Length - 1];
            // In an endless flow the last point also auto-advances; in a consecutive flow it stops
            // there.
            if (coverpointFlowType != CoverPointFlowType.CP_Consecutive)
                last = null;

            foreach (CoverPoint point in coverPointFlow)
            {
                if (point != last)
                    point.AutomaticMoveToNextCoverPoint = true;
            }
        }
    }
}
