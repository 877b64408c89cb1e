/// <summary>
/// A component that runs a LogicControllerBase state machine: its Update drives the current mode.
/// </summary>
public class LogicController : UnityEngine.MonoBehaviour
{
	private LogicControllerBase logicController = new LogicControllerBase();

	public void RegisterLogicMode(int modeID, LogicModeBase.BeginDelegate begin = null, LogicModeBase.UpdateDelegate update = null, LogicModeBase.EndDelegate end = null, LogicModeBase.ChangeDelegate change = null)
	{
		logicController.RegisterLogicMode(modeID, begin, update, end, change);
	}

	public bool SetLogicMode(int modeID)
	{
		return logicController.SetLogicMode(modeID);
	}

	public int GetLogicMode()
	{
		return logicController.GetLogicMode();
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		logicController.UpdateController();
	}
}
