using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A state machine of modes registered by integer ID: one mode is current; changing mode ends the
/// current one and begins the next, and the owner drives the current mode with UpdateController and
/// LateUpdateController.
/// </summary>
public class LogicControllerBase
{
	public const int NoMode = -1;

	private Dictionary<int, LogicModeBase> modes = new Dictionary<int, LogicModeBase>();
	private int currentMode = NoMode;
	private float modeStartTime;

	public int CurrentMode
	{
		get { return currentMode; }
	}

	public void RegisterLogicMode(int modeID, LogicModeBase mode)
	{
		mode.ModeID = modeID;
		modes[modeID] = mode;
	}

	public void RegisterLogicMode(int modeID, LogicModeBase.BeginDelegate begin = null, LogicModeBase.UpdateDelegate update = null, LogicModeBase.EndDelegate end = null, LogicModeBase.ChangeDelegate change = null)
	{
		RegisterLogicMode(modeID, new LogicModeBase(begin, update, end, change));
	}

	public void DeRegisterLogicMode(int modeID)
	{
		modes.Remove(modeID);
		if (currentMode == modeID)
		{
			currentMode = NoMode;
		}
	}

	public int GetLogicMode()
	{
		return currentMode;
	}

	/// <summary>
	/// The registered mode object for an ID, or null.
	/// </summary>
	public LogicModeBase RawLogicMode(int modeID)
	{
		LogicModeBase mode;
		modes.TryGetValue(modeID, out mode);
		return mode;
	}

	/// <summary>
	/// The current mode object, or null.
	/// </summary>
	public LogicModeBase RawLogicMode()
	{
		return RawLogicMode(currentMode);
	}

	public bool IsRegistered(int modeID)
	{
		return modes.ContainsKey(modeID);
	}

	protected IEnumerable<LogicModeBase> RegisteredModes()
	{
		return new List<LogicModeBase>(modes.Values);
	}

	/// <summary>
	/// Moves to modeID unless it is the current mode already; true when the mode changed.
	/// </summary>
	public bool SetLogicMode(int modeID)
	{
		return modeID != currentMode && EnterMode(modeID);
	}

	/// <summary>
	/// Asks the current mode first: a mode whose Change returns false holds the change (it carries
	/// it out later itself). Returns whether the mode changed.
	/// </summary>
	public bool ChangeLogicMode(int modeID)
	{
		LogicModeBase current = RawLogicMode(currentMode);
		if (current != null)
		{
			current.NextModeID = modeID;
			if (!current.Change(modeID))
			{
				return false;
			}
		}
		return EnterMode(modeID);
	}

	/// <summary>
	/// Moves to modeID without asking the current mode, even when it is the current mode.
	/// </summary>
	public void ForceLogicMode(int modeID)
	{
		EnterMode(modeID);
	}

	/// <summary>
	/// Ends and begins the current mode again, restarting its clock.
	/// </summary>
	public void RestartLogicMode()
	{
		if (currentMode != NoMode)
		{
			EnterMode(currentMode);
		}
	}

	public void ResetLogicMode()
	{
		RestartLogicMode();
	}

	private bool EnterMode(int modeID)
	{
		if (!modes.ContainsKey(modeID))
		{
			Debug.LogError("LogicController: mode " + modeID + " is not registered");
			return false;
		}
		int prevMode = currentMode;
		LogicModeBase current = RawLogicMode(prevMode);
		if (current != null)
		{
			current.NextModeID = modeID;
			current.End(modeID);
		}
		LogicModeBase next = modes[modeID];
		currentMode = modeID;
		modeStartTime = Time.time;
		next.PreviousModeID = prevMode;
		next.NextModeID = NoMode;
		next.Begin(prevMode);
		return true;
	}

	public void UpdateController()
	{
		LogicModeBase current = RawLogicMode(currentMode);
		if (current != null)
		{
			current.Update();
		}
	}

	public void LateUpdateController()
	{
		LogicModeBase current = RawLogicMode(currentMode);
		if (current != null)
		{
			current.LateUpdate();
		}
	}

	/// <summary>
	/// True once the current mode has run for at least seconds (game time).
	/// </summary>
	public bool LogicModeTimeElapsed(float seconds)
	{
		return Time.time - modeStartTime >= seconds;
	}
}
