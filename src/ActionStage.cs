/*
 * Manages one action stage: it finds the stage's ActionLocation and ActionTrigger children,
 * switches them on and off, and forwards cover point queries to the trigger. OnSceneReady must run
 * first, because every cover point method reads the trigger that EnumerateComponents stores.
 * Activate sends each enable and disable through ActionController and MissionManager. On a disable
 * it hands the stage to ConsumeStage. CalculateNumEnemies adds up the child counters' required
 * completions once, caps the total at a per-stage maximum, and keeps the result for NumEnemies.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

// ACTION_STAGE : Contains a single ACTION_LOCATION and ACTION_TRIGGER

public class ActionStage : MonoBehaviour
{
    ActionLocation actionLocation;
    ActionTrigger actionTrigger;

    /// <summary>
    /// coreEnabled records whether the GameObjects were last switched on, and gameEnabled whether
    /// the stage was last activated for gameplay; camera-only activation changes only coreEnabled.
    /// </summary>
    bool coreEnabled = false;
    bool gameEnabled = false;
    /// <summary>
    /// A value of -1 means the total has not been computed yet. Any other value is the cached
    /// result of CalculateNumEnemies.
    /// </summary>
    int numChildCompletions = -1;

    public IEnumerable<CoverPoint> CoverPoints()
    {
        return actionTrigger.CoverPoints();
    }

    /// <summary>
    /// This has to run before Activate and before the cover point queries, because they read
    /// actionTrigger.
    /// </summary>
    public void OnSceneReady()
    {
        EnumerateComponents();
        CalculateNumEnemies();
    }
    public void Activate(bool enable, CoverPoint cp = null, bool bStageChange = false)
    {
        Activate(enable, cp, false, bStageChange);
    }
    public void ActivateCamera(bool enable, CoverPoint cp = null, bool bStageChange = false)
    {
        Activate(enable, cp, true, bStageChange);
    }

    /// <summary>
    /// With no cover point given, an enable falls back to the trigger's first cover point. A
    /// disable keeps the null, because the cover point branch only runs when enabling.
    /// </summary>
    void Activate(bool enable, CoverPoint cp, bool cameraOnly, bool bStageChange = false)
    {
        CoverPoint useCoverPoint = cp;
        if (cp == null)
        {
            if (enable)
            {
                useCoverPoint = DefaultCoverPoint();
            }
        }

        if (!cameraOnly)
        {
            // add to list of new stages that were activated
            if (enable && gameEnabled != enable)
            {
                MissionManager.NewActionStage(this);

                // If the stage after this one is the end stage, every cover point here is set to
                // move on by itself.
                String stageUID = MonoSingleton<ActionController>.Instance.NextStageKey(this);
                if (stageUID == MonoSingleton<ActionController>.Instance.EndStageKey())
                {
                    foreach (var coverPoint in CoverPoints())
                        coverPoint.AutomaticMoveToNextCoverPoint = true;
                }
            }
            gameEnabled = enable;
        }

        // Camera-only calls also come through here, so they switch the GameObjects on and off
        // without changing gameEnabled.
        EnableCoreComponents(enable);

        if (enable)
        {
            if (!ContainsCoverPoint(useCoverPoint))
            {
                Debug.LogError("ActionStage : " + name + " doesn't contain coverpoint : " + useCoverPoint.name);
                Debug.Break();
            }
            if (!cameraOnly)
            {
                // The cover point is started as a preview only when it is the first cover point of
                // the whole action sequence.
                bool useAsPreview = (MonoSingleton<ActionController>.Instance.FirstCoverPoint() == useCoverPoint);
                useCoverPoint.InitiateCoverPoint(useAsPreview);

                useCoverPoint.ActivateCoverPointCamera(bStageChange);
            }
            else
            {
                useCoverPoint.ActivateCoverPointCamera(bStageChange);
            }

            // If the target-kills HUD is already visible, it is shown again.
            if (HUDManager.isShowing("HUD_TargetKills"))
                HUDManager.Show("HUD_TargetKills", true, true);
            
        }

        // Every disable, camera-only ones included, passes the stage to
        // ActionController.ConsumeStage.
        if (!enable)
        {
            MonoSingleton<ActionController>.Instance.ConsumeStage(this);
        }
    }

    void EnableCoreComponents(bool enable)
    {
        // Comparing against coreEnabled skips SetActive calls when the state would not change.
        if (enable != coreEnabled)
        {
            gameObject.SetActive(enable);
            actionLocation.gameObject.SetActive(enable);
            actionTrigger.gameObject.SetActive(enable);

            coreEnabled = enable;
        }
    }

    public int NumEnemies()
    {
        return numChildCompletions;
    }

    /// <summary>
    /// This overwrites each counter's required count with its enemy deck size. It does not reset
    /// the cached total that NumEnemies returns.
    /// </summary>
    public void CalculateNumEnemiesPVP()
    {
        ActionSceneCounter[] counters = gameObject.GetComponentsInChildren<ActionSceneCounter>(true);
        foreach (var counter in counters)
        {
            int deckSize = MissionManager.ActiveMissionInstance.MissionDecks.GetEnemyDeckSize(counter.pvpDeckName);
            counter.numCompletionsRequired = deckSize;
        }
    }

    /// <summary>
    /// The total is worked out once. Later calls return the cached value, including 0 when there
    /// are no counters. Because the trimming below changes the counters' numCompletionsRequired,
    /// recomputing would give different inputs.
    /// </summary>
    public int CalculateNumEnemies()
    {
        if (numChildCompletions != -1)
            return numChildCompletions;

        numChildCompletions = 0;
        // Passing true includes counters on inactive children, so a stage that starts disabled is
        // still counted.
        ActionSceneCounter[] counters = gameObject.GetComponentsInChildren<ActionSceneCounter>(true);
        if (counters.Length == 0)
            return numChildCompletions;

        foreach (var counter in counters)
        {
            numChildCompletions += counter.numCompletionsRequired;
        }

        // Unity's integer Random.Range excludes its upper bound, so the default cap falls between
        // 15 and 19.
        int nMaxStageEnemies = UnityEngine.Random.Range(15, 20); 
        if ((MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage != null) && 
            (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage.Length > 0))
        {
            // One positive entry sets a fixed cap. Two positive entries pick a random cap between
            // them, both ends included, which is why 1 is added to the upper bound.
            if (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage.Length == 1)
            {
                if (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0] > 0)
                    nMaxStageEnemies = MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0];
            }
            else if ((MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0] > 0) &&
                (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[1] > 0))
            {
                nMaxStageEnemies = UnityEngine.Random.Range(MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0], MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[1] + 1);
            }
        }
        

        // check if the enemy counts are too high
        if (numChildCompletions > nMaxStageEnemies)
        {
            // max enemies at this stage
            // don't let enemy count go above this max
            int avgCount = nMaxStageEnemies / counters.Length;
            // Example: a cap of 15 with counters of 2, 10 and 12 gives a total of 24 and avgCount
            // 15/3 = 5. Two counters are high and numEnemiesAllowed is 2, so 13 is left to share.
            // The first high counter gets 13/2 = 6 and the second gets the remaining 7, for 2 + 6
            // + 7 = 15.
            int counterHighCount = 0;
            int numEnemiesAllowed = 0;

            //first count the number of counters that have enemy counting too high and gather how many low-count enemies we will allow
            foreach (var counter in counters)
            {
                if (counter.numCompletionsRequired > avgCount)
                    counterHighCount++;
                else
                    numEnemiesAllowed += counter.numCompletionsRequired;
            }

            //now count the number of high-count enemies allowed according to how many low enemies are present
            if (counterHighCount > 0)
            {
                // Counters at or below the average keep their counts. Only the high counters share
                // what is left under the cap.
                int numEnemiesToAllocate = nMaxStageEnemies - numEnemiesAllowed;

                numChildCompletions = 0;

                foreach (var counter in counters)
                {
                    if (counter.numCompletionsRequired > avgCount)
                    {
                        // Dividing what is left by the number of high counters still to be handled
                        // lets the last one take any remainder from integer division.
                        counter.numCompletionsRequired = (numEnemiesToAllocate / counterHighCount);
                        // clamp to 1 enemy minimum
                        counter.numCompletionsRequired = Mathf.Max(counter.numCompletionsRequired, 1);
                        // Taking the assigned amount off and counting down counterHighCount keeps
                        // the next division based on what is actually still unassigned.
                        numEnemiesToAllocate -= counter.numCompletionsRequired;
                        counterHighCount--;
                    }

                    numChildCompletions += counter.numCompletionsRequired;
                }
            }
        }

        return numChildCompletions;
    }

    /// <summary>
    /// Only the first ActionLocation and first ActionTrigger found are kept, so the stage needs at
    /// least one of each among its children.
    /// </summary>
    void EnumerateComponents()
    {
        ActionLocation[] locations = GetComponentsInChildren<ActionLocation>(true);
        ActionTrigger[] triggers = GetComponentsInChildren<ActionTrigger>(true);
        CoverPoint[] coverPoints = GetComponentsInChildren<CoverPoint>(true);

        actionLocation = locations[0];
        actionTrigger = triggers[0];
    }
    public CoverPoint DefaultCoverPoint()
    {
        return actionTrigger.FirstCoverPoint();
    }
    public bool ContainsCoverPoint(CoverPoint cp)
    {
        return actionTrigger.ContainsCoverPoint(cp);
    }

    public CoverPoint[] SelectableCoverPoints(CoverPoint sourceCoverPoint)
    {
        if (actionTrigger)
            return actionTrigger.SelectableCoverPoints(sourceCoverPoint);

        return null;
    }

    /// <summary>
    /// Marking the last cover point in the flow as end-of-level makes IsEndStage return true for
    /// this stage.
    /// </summary>
    public void ForceEndStage()
    {
        IEnumerable<CoverPoint> cps = CoverPoints();
        if (cps != null)
        {
            List<CoverPoint> cplist = new List<CoverPoint>(cps);
            if (cplist.Count > 0) cplist[cplist.Count - 1].endOfLevelCoverPoint = true;
        }
    }

    public bool IsEndStage()
    {
        foreach (var cp in CoverPoints())
        {
            if (cp.IsEndOfLevelCoverPoint())
                return true;
        }

        return false;
    }

    public bool IsStartStage()
    {
        return (MonoSingleton<ActionController>.Instance.FirstStage() == this);
    }

    /// <summary>
    /// Components are added only to a GameObject with no children and no MonoBehaviours. The return
    /// value says whether anything was added.
    /// </summary>
    public static bool AddComponents(GameObject target)
    {
        if (target != null)
        {
            if (target.transform.childCount == 0)
            {
                MonoBehaviour[] monos = target.GetComponents<MonoBehaviour>();
                if (monos.Length == 0)
                {
                    target.AddComponent<ActionStage>();
                    target.AddComponent<ZALVATIA.DisabledOnLoad>();
                    target.AddComponent<ZALVATIA.PrefabLink>();
                    target.AddComponent<ZALVATIA.PrefabLink>();

                    return true;
                }
            }
        }

        return false;
    }

    public bool AttemptName()
    {
        // These locals do not touch the stage's fields. Without the includeInactive flag, only
        // active children are found.
        ActionLocation actionLocation = GetComponentInChildren<ActionLocation>();
        ActionTrigger actionTrigger = GetComponentInChildren<ActionTrigger>();

        if (actionLocation == null || actionTrigger == null)
            return false;

        // Example: a location named PF_ENV_x_y and a trigger named PF_TRG_a_b_c produce
        // PF_ACT_a_y_b_c.
        string[] locaStrings = actionLocation.name.Split('_');
        string[] trigStrings = actionTrigger.name.Split('_');

        if (locaStrings[0] != "PF") return false;
        if (locaStrings[1] != "ENV") return false;

        if (trigStrings[0] != "PF") return false;
        if (trigStrings[1] != "TRG") return false;

        // A name with too few underscore-separated parts throws IndexOutOfRangeException. It is
        // caught here, and the method returns false with the name left unchanged.
        try
        {
            gameObject.name = "PF_ACT_" + trigStrings[2] + "_" + locaStrings[3] + "_" + trigStrings[3] + "_" + trigStrings[4];
        }
        catch(Exception)
        {
            return false;
        }

        return true;
    }
}
