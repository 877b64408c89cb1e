/*
 * Wraps a MenuMode subclass so a controller can create, register and tear down one instance per
 * mode ID. The generic class makes an instance in its constructor and caches that instance's scene
 * list. It registers the instance under the integer mode ID. On deregistration it calls Shutdown,
 * removes the instance and drops the reference, so a later RegisterMode builds a fresh instance.
 * The abstract base lets callers hold wrappers of mixed types; its defaults return null or do
 * nothing.
 */
using System;

public abstract class ManagedMenuMode
{
	public virtual string[] EnumerateScenes()
	{
		return null;
	}

	public virtual void RegisterMode(LogicControllerBase ctrl)
	{
	}

	public virtual void DeRegisterMode(LogicControllerBase ctrl)
	{
	}

	public virtual void SetGroupsToRemoveOnEntry(string[] groupIDs)
	{
	}

	public virtual string[] GroupsToRemoveOnEntry()
	{
		return null;
	}

	public virtual MenuMode RegisteredMode()
	{
		return null;
	}
}

public class ManagedMenuMode<T> : ManagedMenuMode where T : MenuMode
{
	private MenuController.MenuModes modeID;
	private T menuMode;
	private string[] modeScenes;
	private string[] groupsToRemoveOnEntry;

	public ManagedMenuMode(MenuController.MenuModes mode)
	{
		this.menuMode = (T) Activator.CreateInstance(typeof(T));
		// Taken once from the first instance and never cleared, so the scene list outlives
		// DeRegisterMode and later instances are not asked again.
		this.modeScenes = this.menuMode.EnumerateScenes();
		this.modeID = mode;
	}

	public override string[] EnumerateScenes()
	{
		return modeScenes;
	}

	public override void RegisterMode(LogicControllerBase ctrl)
	{
		if (this.menuMode == null)
		{
			this.menuMode = (T) Activator.CreateInstance(typeof(T));
		}
		ctrl.RegisterLogicMode((int)(this.modeID), this.menuMode);
	}

	public override void DeRegisterMode(LogicControllerBase ctrl)
	{
		// Needs a live instance from construction or RegisterMode; the reference is cleared below,
		// so a second call with no re-registration has nothing to shut down.
		this.menuMode.Shutdown(MonoSingleton<MenuController>.Instance);
		ctrl.DeRegisterLogicMode((int)this.modeID);
		this.menuMode = null;
	}

	public override MenuMode RegisteredMode()
	{
		return this.menuMode;
	}

	public override void SetGroupsToRemoveOnEntry(string[] groupIDs)
	{
		this.groupsToRemoveOnEntry = groupIDs;
	}

	public override string[] GroupsToRemoveOnEntry()
	{
		return this.groupsToRemoveOnEntry;
	}
}
