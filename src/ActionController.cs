using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Runs a level built from action stages: the stages under it are played in order (their
/// names' order), each stage's trigger decides which of its cover points can follow, and the
/// last cover point of a stage leads to the first of the next. Stages are switched on as play
/// reaches them and consumed when left.
/// </summary>
public sealed class ActionController : MonoSingleton<ActionController>
{
	private List<ActionStage> stages = new List<ActionStage>();
	private HashSet<ActionStage> consumedStages = new HashSet<ActionStage>();
	private ActionStage currentStage;

	private EventSet.EventDelegate onLevelReady;

	private void Start()
	{
		onLevelReady = delegate(MonoBehaviour obj, EventArgs args) { OnLevelReady(); };
		EventManager.AddListener("OnLevelReady", onLevelReady);
	}

	public override void OnDestroy()
	{
		if (onLevelReady != null)
		{
			EventManager.RemoveListener("OnLevelReady", onLevelReady);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Finds the stages, lets each count its enemies and starts the first one.
	/// </summary>
	private void OnLevelReady()
	{
		EnumerateStages();
		foreach (ActionStage stage in stages)
		{
			stage.OnSceneReady();
		}

		ActionStage first = FirstStage();
		if (first != null)
		{
			currentStage = first;
			first.Activate(true, null, true);
		}
	}

	private void EnumerateStages()
	{
		stages.Clear();
		consumedStages.Clear();
		stages.AddRange(GetComponentsInChildren<ActionStage>(true));
		stages.Sort(delegate(ActionStage a, ActionStage b) { return string.CompareOrdinal(a.name, b.name); });

		// A stage marked as the end stage is played last whatever its name.
		ActionStage end = stages.Find(s => s.IsEndStage());
		if (end != null)
		{
			stages.Remove(end);
			stages.Add(end);
		}
	}

	private ActionStage StageOf(CoverPoint cp)
	{
		if (cp == null)
		{
			return null;
		}
		foreach (ActionStage stage in stages)
		{
			if (stage.ContainsCoverPoint(cp))
			{
				return stage;
			}
		}
		return null;
	}

	/// <summary>
	/// The next stage in order that has not been played through already.
	/// </summary>
	private ActionStage StageAfter(ActionStage stage)
	{
		int index = stages.IndexOf(stage);
		if (index < 0)
		{
			return null;
		}
		for (int i = index + 1; i < stages.Count; i++)
		{
			if (!consumedStages.Contains(stages[i]))
			{
				return stages[i];
			}
		}
		return null;
	}

	public ActionStage FirstStage()
	{
		if (stages.Count == 0)
		{
			EnumerateStages();
		}
		return stages.Count > 0 ? stages[0] : null;
	}

	public CoverPoint FirstCoverPoint()
	{
		ActionStage first = FirstStage();
		return first != null ? first.DefaultCoverPoint() : null;
	}

	/// <summary>
	/// The key (name) of the stage played after this one; empty after the last stage.
	/// </summary>
	public string NextStageKey(ActionStage stage)
	{
		ActionStage next = StageAfter(stage);
		return next != null ? next.name : string.Empty;
	}

	public string EndStageKey()
	{
		return stages.Count > 0 ? stages[stages.Count - 1].name : string.Empty;
	}

	/// <summary>
	/// The cover points the player can choose after this one: the trigger's choice within the
	/// stage, or the first cover point of the next stage when the stage has none left.
	/// </summary>
	public CoverPoint[] SelectableCoverPoints(CoverPoint cp)
	{
		ActionStage stage = StageOf(cp);
		if (stage == null)
		{
			return new CoverPoint[0];
		}

		CoverPoint[] inStage = stage.SelectableCoverPoints(cp);
		if (inStage != null && Array.Exists(inStage, x => x != null))
		{
			return inStage;
		}

		ActionStage next = StageAfter(stage);
		if (next != null)
		{
			return new CoverPoint[] { next.DefaultCoverPoint() };
		}
		return new CoverPoint[0];
	}

	/// <summary>
	/// Starts the cover point; moving into another stage first switches the old stage off.
	/// </summary>
	public void ActivateCoverPoint(CoverPoint cp)
	{
		ActionStage stage = StageOf(cp);
		if (stage == null)
		{
			cp.InitiateCoverPoint();
			return;
		}

		if (stage != currentStage)
		{
			ActionStage previous = currentStage;
			currentStage = stage;
			if (previous != null)
			{
				previous.Activate(false);
			}
			stage.Activate(true, cp, true);
		}
		else
		{
			cp.InitiateCoverPoint(cp == FirstCoverPoint());
		}
	}

	public void ActivateCoverPointCamera(CoverPoint cp)
	{
		ActionStage stage = StageOf(cp);
		if (stage != null)
		{
			stage.ActivateCamera(true, cp);
		}
		else
		{
			cp.ActivateCoverPointCamera();
		}
	}

	/// <summary>
	/// Play moves from one cover point to the next: the stage of the new point is the one whose
	/// text tokens are shown.
	/// </summary>
	public void OnSelectNextCoverPoint(CoverPoint from, CoverPoint to)
	{
		ActionStage stage = StageOf(to);
		if (stage != null)
		{
			MonoSingletonAuto<ActionStageManager>.Instance.SetTokenizingStage(stage);
		}
	}

	/// <summary>
	/// A cover point that is left must be fought through again if play comes back to it.
	/// </summary>
	public void DeActivateResetsCoverPoint(CoverPoint cp)
	{
		if (cp != null && cp.actionSceneScript != null)
		{
			cp.actionSceneScript.ResetActionSceneCompleteStatus();
		}
	}

	public void ConsumeStage(ActionStage stage)
	{
		consumedStages.Add(stage);
		if (currentStage == stage)
		{
			currentStage = null;
		}
	}

	/// <summary>
	/// The highlight text of a cover point: its text entry from the level's cover point texts,
	/// else its text key looked up, else the text as written.
	/// </summary>
	public string CoverPointSelectionText(CoverPoint cp)
	{
		string key = cp.coverpointHighlightText;
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}

		string text;
		if (MonoSingletonAuto<CoverPointManager>.Instance.coverpointTextDictionary.TryGetValue(key, out text))
		{
			return text;
		}
		if (TextManager.GetHasMessage(key))
		{
			return TextManager.Msg(key);
		}
		return key;
	}
}
