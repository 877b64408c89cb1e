/*
 * Base class for one AI behaviour. Evaluate stores a weight, either a forced value or the result
 * of EvaluateWeight. ActivateAction and DeactivateAction switch the owned logic controller between
 * the inactive mode 1 and a stored primary mode. UpdateFromBrain and LateUpdateFromBrain run up to
 * three pairs of hooks, chosen by the updateStates flags. Subclasses call the base
 * InitialiseAction, which registers mode 1, then register their own modes and choose one with
 * SetPrimaryLogicMode.
 */
using System;
using UnityEngine;

public class AIAction
{
	/// <summary>
	/// Each value is its own bit, so groups can be combined. The default, Update alone, runs only
	/// BrainUpdate and BrainLateUpdate.
	/// </summary>
	[Flags]
	public enum ActionUpdateState
	{
		Update = 1,
		AwakeUpdate = 2,
		ActiveUpdate = 4
	}

	/// <summary>
	/// BasicStatus gives FORCE_ACTIVE, FORCE_ACTIVE_NO_OTHERS and FORCE_REMOVE their own labels.
	/// BACKGROUND is one below BASE.
	/// </summary>
	public enum ActionWeights
	{
		FORCE_REMOVE = -99999,
		NEVER = -1,
		BASE = 1000,
		ROUTE_FOLLOW = 1010,
		ROUTE_COVER = 1011,
		PATROL = 1050,
		FIRE = 1075,
		MOVETO = 1080,
		COWER = 1085,
		SUMMON = 1090,
		INTRO = 1450,
		HIT = 1500,
		DEATH = 2000,
		DEATH_FLEE = 2001,
		BACKGROUND = 999,
		FORCE_ACTIVE = 99999,
		FORCE_ACTIVE_NO_OTHERS = 999999
	}

	protected AIBrainManager.ActionModes primaryActionMode;

	protected LogicControllerBase logicController = new LogicControllerBase();

	/// <summary>
	/// Stays -1 until Evaluate first runs.
	/// </summary>
	public int actionWeight = -1;

	public string evaluateWeightReason = "UNKNOWN";

	public AIAction.ActionUpdateState updateStates = AIAction.ActionUpdateState.Update;

	public RuntimeAnimatorController animController;

	public AIBrain ownerBrain;

	public bool removeMeFromBrain;

	public AIAction()
	{
	}

	/// <summary>
	/// The owner argument is ignored, so ownerBrain is set only through SetActionOwnerBrain.
	/// </summary>
	public AIAction(AIBrain owner)
	{
	}

	public int ActionWeight()
	{
		return this.actionWeight;
	}

	public LogicControllerBase LogicController()
	{
		return this.logicController;
	}

	public virtual void InitialiseAction()
	{
		// Mode 1 is the inactive mode that SetPrimaryLogicMode and DeactivateAction fall back to.
		this.logicController.RegisterLogicMode(1, new ALM_Inactive());
	}

	public virtual void LateInit()
	{
	}

	/// <summary>
	/// Only records the primary mode and parks the controller in mode 1. The switch to the new mode
	/// waits for ActivateAction.
	/// </summary>
	protected void SetPrimaryLogicMode(AIBrainManager.ActionModes newPrimaryLogicMode)
	{
		this.logicController.SetLogicMode(1);
		this.primaryActionMode = newPrimaryLogicMode;
	}

	protected virtual bool RemoveActionOnDeactivate()
	{
		return false;
	}

	public void ActivateAction()
	{
		// Switches only from mode 1, so activating an action that is already active does not
		// restart its mode. A primary mode of 0 or Inactive leaves it in mode 1.
		if (this.logicController.CurrentMode == 1 && this.primaryActionMode != 0 && this.primaryActionMode != AIBrainManager.ActionModes.Inactive)
		{
			this.logicController.SetLogicMode((int)this.primaryActionMode);
		}
	}

	public virtual void OnRemove()
	{
	}

	public void DeactivateAction()
	{
		if (this.logicController.CurrentMode != 1)
		{
			this.logicController.SetLogicMode(1);
		}
		// Recomputed on every deactivation. It is false unless a subclass overrides
		// RemoveActionOnDeactivate.
		this.removeMeFromBrain = this.RemoveActionOnDeactivate();
	}

	/// <summary>
	/// Evaluate(5000) stores 5000 without calling EvaluateWeight. Because -1 means "not forced",
	/// passing -1 (NEVER) still runs EvaluateWeight.
	/// </summary>
	public int Evaluate(int forcedWeight = -1)
	{
		if (forcedWeight != -1)
		{
			this.actionWeight = forcedWeight;
		}
		else
		{
			this.actionWeight = this.EvaluateWeight();
		}
		return this.actionWeight;
	}

	protected virtual int EvaluateWeight()
	{
		return 0;
	}

	public virtual void UpdateFromBrain()
	{
		// Hooks run in a fixed order. With updateStates of Update|ActiveUpdate (5), BrainUpdate
		// runs, then BrainActiveUpdate.
		if ((this.updateStates & AIAction.ActionUpdateState.Update) > 0)
		{
			this.BrainUpdate();
		}
		if ((this.updateStates & AIAction.ActionUpdateState.AwakeUpdate) > 0)
		{
			this.BrainAwakeUpdate();
		}
		if ((this.updateStates & AIAction.ActionUpdateState.ActiveUpdate) > 0)
		{
			this.BrainActiveUpdate();
		}
	}

	public virtual void LateUpdateFromBrain()
	{
		if ((this.updateStates & AIAction.ActionUpdateState.Update) > 0)
		{
			this.BrainLateUpdate();
		}
		if ((this.updateStates & AIAction.ActionUpdateState.AwakeUpdate) > 0)
		{
			this.BrainAwakeLateUpdate();
		}
		if ((this.updateStates & AIAction.ActionUpdateState.ActiveUpdate) > 0)
		{
			this.BrainActiveLateUpdate();
		}
	}

	public virtual void BrainAwakeUpdate()
	{
	}

	public virtual void BrainUpdate()
	{
	}

	public virtual void BrainActiveUpdate()
	{
	}

	public virtual void BrainAwakeLateUpdate()
	{
	}

	public virtual void BrainLateUpdate()
	{
	}

	public virtual void BrainActiveLateUpdate()
	{
	}

	public virtual void OnNewCoverPoint(BuildingController buildingController)
	{
	}

	public virtual void UserEvent(string id, object data)
	{
	}

	public virtual string ActionName()
	{
		return "AIAction - BASE";
	}

	public virtual string ActionTokenName()
	{
		return "unset";
	}

	public void SetActionOwnerBrain(AIBrain owner)
	{
		this.ownerBrain = owner;
	}

	public string BasicStatus()
	{
		string logicModeName = "NO LOGIC MODE";
		if (this.logicController != null)
		{
			// The int is cast to the mode enum. A number with no named member prints as the number
			// itself.
			logicModeName = ((AIBrainManager.ActionModes)this.logicController.CurrentMode).ToString();
		}
		string weightLabel = string.Format("[{0}]", this.ActionWeight());
		if (this.ActionWeight() == (int)ActionWeights.FORCE_ACTIVE)
		{
			weightLabel = "[FActv]";
		}
		else if (this.ActionWeight() == (int)ActionWeights.FORCE_ACTIVE_NO_OTHERS)
		{
			weightLabel = "[FExcl]";
		}
		else if (this.ActionWeight() == (int)ActionWeights.FORCE_REMOVE)
		{
			weightLabel = "[Remove]";
		}
		// A weight of 1075 on the base class gives "[1075] AIAction - BASE Logic '<mode>'".
		return string.Format("{0} {1} Logic '{2}'", weightLabel, this.ActionName(), logicModeName);
	}

	public virtual string ActionStatus()
	{
		return this.BasicStatus();
	}

	public virtual bool ActionProcessHit(HitInfo hitInfo)
	{
		return false;
	}

	public virtual void Message_LocationReached(bool lastNode)
	{
	}

	public virtual void Message_NewLocationSet()
	{
	}

	public virtual void OnAnimEvent_AIBrainHandler(int i)
	{
	}

	public virtual void OnAnimEvent_AIBrainHandler(string s)
	{
	}

	public virtual void PostWeaponAdd()
	{
	}
}
