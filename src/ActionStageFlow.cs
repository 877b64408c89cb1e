/*
 * Holds a start stage, an end stage, a map from each stage to an array of stages, and a pool list
 * that refills itself from a copy taken at construction.
 */
using System.Collections.Generic;

public class ActionStageFlow
{
	private string startStage;

	private string endStage;

	private Dictionary<string, string[]> stageFlow;

	private List<string> initialPoolStages;

	private List<string> poolStages;

	private ActionStageFlow()
	{
	}

	public ActionStageFlow(string _startStage, string _endStage, Dictionary<string, string[]> _stageFlow, List<string> _poolStages)
	{
		startStage = _startStage;
		endStage = _endStage;
		stageFlow = _stageFlow;
		poolStages = _poolStages;
		// poolStages keeps the caller's list, while this separate copy survives when entries are
		// removed from it.
		initialPoolStages = new List<string>();
		initialPoolStages.AddRange(_poolStages);
	}

	public List<string> PoolStages()
	{
		// The live list is returned, so a caller's removals persist until it is empty, at which
		// point it is refilled from the saved copy.
		if (poolStages.Count == 0)
		{
			poolStages.AddRange(initialPoolStages);
		}
		return poolStages;
	}

	public string StartStage()
	{
		return startStage;
	}

	public string EndStage()
	{
		return endStage;
	}

	public Dictionary<string, string[]> StageFlow()
	{
		return stageFlow;
	}
}
