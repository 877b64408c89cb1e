// Stand-in for Fabric's EventManager (Fabric audio middleware): audio is inert here, so a posted event
// plays nothing, but the manager keeps which events are playing (per game object) for IsEventActive.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		StopAll,
		Stop,
		PauseSound,
		UnpauseSound,
		SetVolume,
		SetPitch
	}

	public class EventManager
	{
		static EventManager instance;

		// The events playing, with the game objects they were posted on (null: posted on none).
		readonly Dictionary<string, List<GameObject>> active = new Dictionary<string, List<GameObject>>();

		public static EventManager Instance {
			get {
				if (instance == null) {
					instance = new EventManager();
				}
				return instance;
			}
		}

		public bool PostEvent(string eventName)
		{
			return PostEvent(eventName, EventAction.PlaySound, null, null);
		}

		public bool PostEvent(string eventName, GameObject parentGameObject)
		{
			return PostEvent(eventName, EventAction.PlaySound, null, parentGameObject);
		}

		public bool PostEvent(string eventName, EventAction eventAction)
		{
			return PostEvent(eventName, eventAction, null, null);
		}

		public bool PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
		{
			return PostEvent(eventName, eventAction, null, parentGameObject);
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter)
		{
			return PostEvent(eventName, eventAction, parameter, null);
		}

		bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			if (string.IsNullOrEmpty(eventName)) {
				return false;
			}
			List<GameObject> objects;
			// Volume, pitch and pause change only what is heard, and nothing is heard here.
			switch (eventAction) {
			case EventAction.PlaySound:
				if (!active.TryGetValue(eventName, out objects)) {
					objects = new List<GameObject>();
					active[eventName] = objects;
				}
				if (!objects.Contains(parentGameObject)) {
					objects.Add(parentGameObject);
				}
				break;
			case EventAction.StopSound:
			case EventAction.Stop:
				// On an object, only that object's instance stops; on none, every instance.
				if (parentGameObject != null && active.TryGetValue(eventName, out objects)) {
					objects.Remove(parentGameObject);
					if (objects.Count == 0) {
						active.Remove(eventName);
					}
				} else {
					active.Remove(eventName);
				}
				break;
			case EventAction.StopAll:
				active.Remove(eventName);
				break;
			}
			return true;
		}

		public bool IsEventActive(string eventName, GameObject parentGameObject)
		{
			List<GameObject> objects;
			if (eventName == null || !active.TryGetValue(eventName, out objects)) {
				return false;
			}
			if (parentGameObject == null) {
				return objects.Count > 0;
			}
			return objects.Contains(parentGameObject);
		}

		// Sets a parameter of a playing event; inert, as the audio is.
		public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject)
		{
		}

		// Stops every event (FabricManager.Stop).
		internal void StopAll()
		{
			active.Clear();
		}
	}
}
