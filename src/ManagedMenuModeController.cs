using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu's state machine: owns a ManagedMenuMode per menu mode and registers each mode with the
/// controller once the scene groups holding its scenes are loaded (with the server data files those
/// groups need), waking it then. Entering a mode loads its groups first and afterwards unloads the
/// groups its own group is not compatible with.
/// </summary>
public sealed class ManagedMenuModeController : LogicControllerBase
{
	private Dictionary<int, ManagedMenuMode> managedModes = new Dictionary<int, ManagedMenuMode>();
	// Scene group ID -> scene groups to remove when a mode of that group is entered.
	private Dictionary<string, List<string>> groupsToRemove = new Dictionary<string, List<string>>();
	// Scene group ID -> server data file groups that must be loaded with it.
	private Dictionary<string, List<string>> serverDataGroups = new Dictionary<string, List<string>>();

	public void AddManagedMode<T>(MenuController.MenuModes mode) where T : MenuMode
	{
		managedModes[(int)mode] = new ManagedMenuMode<T>(mode);
	}

	/// <summary>
	/// Registers a mode at once, for modes that need no scenes.
	/// </summary>
	public void RegisterModeWithController(MenuController.MenuModes mode)
	{
		managedModes[(int)mode].RegisterMode(this);
	}

	/// <summary>
	/// Entering a mode of groupID removes every group of groups that is not in compatibleGroups.
	/// </summary>
	public void SetModeGroupCompatibility(string groupID, List<string> groups, List<string> compatibleGroups)
	{
		groupsToRemove[groupID] = groups.FindAll(g => !compatibleGroups.Contains(g));
	}

	public void SetModeGroupServerDataGroups(string groupID, List<string> serverGroups)
	{
		serverDataGroups[groupID] = serverGroups;
	}

	/// <summary>
	/// The registered mode of the given type, or null.
	/// </summary>
	public LogicModeBase RawLogicMode(Type type)
	{
		foreach (LogicModeBase mode in RegisteredModes())
		{
			if (type.IsInstanceOfType(mode))
			{
				return mode;
			}
		}
		return null;
	}

	public string[] ScenesFromMode(MenuController.MenuModes mode)
	{
		ManagedMenuMode managed;
		string[] scenes = managedModes.TryGetValue((int)mode, out managed) ? managed.EnumerateScenes() : null;
		return scenes ?? new string[0];
	}

	/// <summary>
	/// The first scene of the mode, or an empty string for a mode without scenes.
	/// </summary>
	public string PrimarySceneFromMode(MenuController.MenuModes mode)
	{
		string[] scenes = ScenesFromMode(mode);
		return scenes.Length > 0 ? scenes[0] : string.Empty;
	}

	/// <summary>
	/// Loads the group's server data files and scenes, then registers and wakes every mode with
	/// scenes in the group.
	/// </summary>
	public IEnumerator LoadScenesAndModes(string groupID)
	{
		MenuController ctrl = MonoSingleton<MenuController>.Instance;
		List<string> dataGroups;
		if (serverDataGroups.TryGetValue(groupID, out dataGroups))
		{
			foreach (string dataGroup in dataGroups)
			{
				bool error = false;
				ProfileManager.ServerFileGroup files = MonoSingletonAuto<ProfileManager>.Instance.GetServerFileGroup(dataGroup);
				yield return ctrl.StartCoroutine(files.RequestFiles_Async(null, delegate(bool err) { error = err; }));
				if (error)
				{
					Debug.LogError("ManagedMenuModeController: server data group " + dataGroup + " failed for " + groupID);
					yield break;
				}
			}
		}

		yield return ctrl.StartCoroutine(MonoSingleton<MenuControllerScenes>.Instance.Load(groupID));

		foreach (KeyValuePair<int, ManagedMenuMode> pair in new List<KeyValuePair<int, ManagedMenuMode>>(managedModes))
		{
			if (IsRegistered(pair.Key) || !GroupsOfMode(pair.Value).Contains(groupID))
			{
				continue;
			}
			pair.Value.RegisterMode(this);
			pair.Value.SetGroupsToRemoveOnEntry(RemovedOnEntry(pair.Value));
			MenuMode mode = pair.Value.RegisteredMode();
			mode.Awake(ctrl);
			yield return ctrl.StartCoroutine(mode.Awake_Async(ctrl));
		}
	}

	/// <summary>
	/// Loads what nextMode needs, changes to it, then unloads the groups it is not compatible with.
	/// </summary>
	public IEnumerator LoadScenesAndChangeMode(MenuController.MenuModes thisMode, MenuController.MenuModes nextMode)
	{
		MenuController ctrl = MonoSingleton<MenuController>.Instance;
		ManagedMenuMode next;
		managedModes.TryGetValue((int)nextMode, out next);
		List<string> nextGroups = next != null ? GroupsOfMode(next) : new List<string>();
		foreach (string group in nextGroups)
		{
			if (!IsRegistered((int)nextMode) || !MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded(group))
			{
				yield return ctrl.StartCoroutine(LoadScenesAndModes(group));
			}
		}

		MenuController.ForceSetMode(nextMode);

		string[] removeGroups = next != null ? next.GroupsToRemoveOnEntry() : null;
		if (removeGroups == null)
		{
			yield break;
		}
		foreach (string group in removeGroups)
		{
			if (nextGroups.Contains(group) || !MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded(group))
			{
				continue;
			}
			foreach (KeyValuePair<int, ManagedMenuMode> pair in managedModes)
			{
				if (pair.Key != CurrentMode && IsRegistered(pair.Key) && GroupsOfMode(pair.Value).Contains(group))
				{
					pair.Value.DeRegisterMode(this);
				}
			}
			bool destroy = MonoSingletonAuto<DeviceSettings>.Instance.UseNonResidentUI;
			yield return ctrl.StartCoroutine(MonoSingleton<MenuControllerScenes>.Instance.Unload_Async(group, destroy));
		}
	}

	/// <summary>
	/// Shuts every registered mode down (releasing its transitions) and leaves none registered.
	/// </summary>
	public void Shutdown()
	{
		foreach (LogicModeBase mode in RegisteredModes())
		{
			mode.Shutdown();
			DeRegisterLogicMode(mode.ModeID);
		}
	}

	/// <summary>
	/// Deregisters the managed modes still registered and forgets every mode and group setting.
	/// </summary>
	public void Release()
	{
		foreach (KeyValuePair<int, ManagedMenuMode> pair in managedModes)
		{
			if (IsRegistered(pair.Key))
			{
				pair.Value.DeRegisterMode(this);
			}
		}
		managedModes.Clear();
		groupsToRemove.Clear();
		serverDataGroups.Clear();
	}

	private List<string> GroupsOfMode(ManagedMenuMode managed)
	{
		string[] scenes = managed.EnumerateScenes();
		if (scenes == null || scenes.Length == 0)
		{
			return new List<string>();
		}
		return MonoSingleton<MenuControllerScenes>.Instance.GroupIDsForScenes(scenes);
	}

	private string[] RemovedOnEntry(ManagedMenuMode managed)
	{
		List<string> ownGroups = GroupsOfMode(managed);
		List<string> removed = new List<string>();
		foreach (string group in ownGroups)
		{
			List<string> list;
			if (groupsToRemove.TryGetValue(group, out list))
			{
				foreach (string g in list)
				{
					if (!ownGroups.Contains(g))
					{
						removed.AddUnique(g);
					}
				}
			}
		}
		return removed.ToArray();
	}
}
