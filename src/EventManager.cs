using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// The game's own event hub: listeners register by event name and BroadcastEvent calls them with
/// the sender and arguments. (Audio events go through Fabric.EventManager instead.)
/// </summary>
public sealed class EventManager : MonoSingletonAuto<EventManager>
{
	private Dictionary<string, EventSet> events = new Dictionary<string, EventSet>();

	public static void AddListener(string eventName, EventSet.EventDelegate listener)
	{
		EventSet set;
		if (!Instance.events.TryGetValue(eventName, out set))
		{
			set = new EventSet();
			Instance.events[eventName] = set;
		}
		set.Add(listener);
	}

	public static void RemoveListener(string eventName, EventSet.EventDelegate listener)
	{
		EventSet set;
		if (Instance.events.TryGetValue(eventName, out set))
		{
			set.Remove(listener);
		}
	}

	public static void BroadcastEvent(string eventName)
	{
		BroadcastEvent(eventName, null, EventArgs.Empty);
	}

	public static void BroadcastEvent(string eventName, MonoBehaviour obj)
	{
		BroadcastEvent(eventName, obj, EventArgs.Empty);
	}

	public static void BroadcastEvent(string eventName, MonoBehaviour obj, EventArgs args)
	{
		EventSet set;
		if (Instance.events.TryGetValue(eventName, out set))
		{
			set.Invoke(obj, args);
		}
	}
}
