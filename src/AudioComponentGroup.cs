/*
 * Instantiates a list of audio prefabs whenever the "OnLevelLoadBegin" event fires, and loads each
 * instance's root Fabric component into the FabricManager under a target named after the manager
 * and this object. Devices slower than an iPad2 get the NoMPEG list. The path of every loaded
 * component is recorded so that OnDestroy can unload them all; Start registers the listener and
 * OnDestroy removes it.
 */
using ZALVATIA;
using Fabric;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AudioComponentGroup : MonoBehaviour
{
	/// <summary>
	/// Entries look like "&lt;manager&gt;_&lt;group&gt;_&lt;component&gt;"; each level load appends
	/// again and nothing is removed before OnDestroy.
	/// </summary>
	private List<string> detachedComponentPaths = new List<string>();
	private EventSet.EventDelegate sceneReadyDel;
	private EventSet.EventDelegate levelLoadBeginDel;
	public List<GameObject> audioPrefabs = new List<GameObject>();
	public List<GameObject> audioPrefabsNoMPEG = new List<GameObject>();

	private void Start()
	{
		this.RegisterEventListeners();
	}

	private void OnDestroy()
	{
		this.RemoveEventListeners();
		this.DestroyDetachedAudioComponents();
	}

	private void RegisterEventListeners()
	{
		this.levelLoadBeginDel = new EventSet.EventDelegate(delegate(MonoBehaviour obj, EventArgs args)
		{
			this.OnLevelLoadBegin();
		});
		EventManager.AddListener("OnLevelLoadBegin", this.levelLoadBeginDel);
	}

	private void RemoveEventListeners()
	{
		EventManager.RemoveListener("OnLevelLoadBegin", this.levelLoadBeginDel);
	}

	private void OnLevelLoadBegin()
	{
		List<GameObject> prefabs = this.audioPrefabs;
		// Slower devices swap in the NoMPEG prefab list; the default list is used otherwise.
		if (DeviceSettings.PerfIsLessThan(Hardware.iDevice.iPad2))
		{
			prefabs = this.audioPrefabsNoMPEG;
		}
		this.DetachAudioComponents(prefabs);
	}

	private void DetachAudioComponents(List<GameObject> _audioPrefabs)
	{
		FabricManager fabricManager = FabricManager.Instance;
		GameObject groupObject = null;
		string loadTarget;
		List<Fabric.Component> detachedComponents = new List<Fabric.Component>();
		if (fabricManager)
		{
			groupObject = Helper.FindInChildren(fabricManager.gameObject, base.name);
			// For a manager named "Fabric" and this object named "Music", the target is
			// "Fabric_Music".
			loadTarget = fabricManager.name + "_" + base.name;
			foreach (GameObject audioPrefab in _audioPrefabs)
			{
				if (audioPrefab != null)
				{
					GameObject prefabInstance = UnityEngine.Object.Instantiate(audioPrefab);
					Hierarchy.TraverseApplyFunctor(prefabInstance, delegate(GameObject _obj)
					{
						// Strip the clone suffix on every object so fabricComponent.name in the stored
						// path matches the prefab's name.
						_obj.name = _obj.name.Replace("(Clone)", string.Empty);
						return true;
					});
					Fabric.Component fabricComponent = prefabInstance.GetComponent<Fabric.Component>();
					// Only a Fabric.Component on the instance root counts; instances without one
					// are neither recorded nor loaded.
					if (fabricComponent != null)
					{
						string componentPath = loadTarget + "_" + fabricComponent.name;
						this.detachedComponentPaths.Add(componentPath);
						detachedComponents.Add(fabricComponent);
					}
				}
			}
			foreach (Fabric.Component detachedComponent in detachedComponents)
			{
				fabricManager.LoadAsset(detachedComponent.gameObject, loadTarget);
			}
		}
	}

	private void DestroyDetachedAudioComponents()
	{
		FabricManager fabricManager = FabricManager.Instance;
		if (fabricManager)
		{
			foreach (string componentPath in this.detachedComponentPaths)
			{
				// Unloads by the same path string built when the component was detached.
				fabricManager.UnloadAsset(componentPath, false);
			}
		}
		// Runs even without a manager, so the list is always empty afterwards.
		this.detachedComponentPaths.Clear();
	}
}
