using ZALVATIA;
using Fabric;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AudioComponentGroup : MonoBehaviour
{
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
		// Unhook first so a late load event cannot add components after the unload below.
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
		List<GameObject> list = this.audioPrefabs;
		// Devices slower than an iPad 2 get the set without MPEG audio.
		if (DeviceSettings.PerfIsLessThan(Hardware.iDevice.iPad2))
		{
			list = this.audioPrefabsNoMPEG;
		}
		this.DetachAudioComponents(list);
	}

	private void DetachAudioComponents(List<GameObject> _audioPrefabs)
	{
		FabricManager instance = FabricManager.Instance;
		GameObject groupObject = null;
		string text;
		List<Fabric.Component> list = new List<Fabric.Component>();
		if (instance)
		{
			groupObject = Helper.FindInChildren(instance.gameObject, base.name);
			// Load target inside the manager; each unload path extends it with the component name.
			text = instance.name + "_" + base.name;
			foreach (GameObject current in _audioPrefabs)
			{
				if (current != null)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(current);
					Hierarchy.TraverseApplyFunctor(gameObject, delegate(GameObject _obj)
					{
						// Strip the clone suffix on every object so component.name in the stored
						// path matches the prefab's name.
						_obj.name = _obj.name.Replace("(Clone)", string.Empty);
						return true;
					});
					Fabric.Component component = gameObject.GetComponent<Fabric.Component>();
					if (component != null)
					{
						// The same string is later passed to UnloadAsset, e.g. manager "Audio",
						// group "Music", component "Theme" gives "Audio_Music_Theme".
						string item = text + "_" + component.name;
						this.detachedComponentPaths.Add(item);
						list.Add(component);
					}
				}
			}
			foreach (Fabric.Component current2 in list)
			{
				instance.LoadAsset(current2.gameObject, text);
			}
		}
	}

	private void DestroyDetachedAudioComponents()
	{
		FabricManager instance = FabricManager.Instance;
		if (instance)
		{
			foreach (string current in this.detachedComponentPaths)
			{
				instance.UnloadAsset(current, false);
			}
		}
		this.detachedComponentPaths.Clear();
	}
}
