/// <summary>
/// One mode of a LogicControllerBase state machine. Built from delegates (Begin, Update, End and an
/// optional Change test), or subclassed through LogicMode with the virtual methods overridden.
/// </summary>
public class LogicModeBase
{
	public delegate void BeginDelegate(int prevMode);
	public delegate void UpdateDelegate();
	public delegate void EndDelegate(int nextMode);
	public delegate bool ChangeDelegate(int nextMode);

	private BeginDelegate beginDelegate;
	private UpdateDelegate updateDelegate;
	private EndDelegate endDelegate;
	private ChangeDelegate changeDelegate;

	/// <summary>
	/// The ID this mode is registered under, and the modes it came from and is going to.
	/// </summary>
	public int ModeID { get; internal set; }
	public int PreviousModeID { get; internal set; }
	public int NextModeID { get; internal set; }

	protected LogicModeBase()
	{
		ModeID = PreviousModeID = NextModeID = LogicControllerBase.NoMode;
	}

	public LogicModeBase(BeginDelegate begin, UpdateDelegate update, EndDelegate end, ChangeDelegate change) : this()
	{
		beginDelegate = begin;
		updateDelegate = update;
		endDelegate = end;
		changeDelegate = change;
	}

	public virtual void Begin(int prevMode)
	{
		if (beginDelegate != null)
		{
			beginDelegate(prevMode);
		}
	}

	public virtual void Update()
	{
		if (updateDelegate != null)
		{
			updateDelegate();
		}
	}

	public virtual void LateUpdate()
	{
	}

	public virtual void End(int nextMode)
	{
		if (endDelegate != null)
		{
			endDelegate(nextMode);
		}
	}

	/// <summary>
	/// Asked before the controller leaves this mode for nextMode; false holds the change.
	/// </summary>
	public virtual bool Change(int nextMode)
	{
		return changeDelegate == null || changeDelegate(nextMode);
	}

	public virtual void Shutdown()
	{
	}
}
