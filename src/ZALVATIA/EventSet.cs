using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// The listeners of one named event: each is called with the sender and the event's arguments.
	/// </summary>
	public sealed class EventSet
	{
		public delegate void EventDelegate(MonoBehaviour obj, EventArgs args);

		private List<EventDelegate> listeners = new List<EventDelegate>();

		public void Add(EventDelegate listener)
		{
			if (listener != null && !listeners.Contains(listener))
			{
				listeners.Add(listener);
			}
		}

		public void Remove(EventDelegate listener)
		{
			listeners.Remove(listener);
		}

		/// <summary>
		/// Calls every listener registered when the call starts; a listener may remove itself.
		/// </summary>
		public void Invoke(MonoBehaviour obj, EventArgs args)
		{
			foreach (EventDelegate listener in listeners.ToArray())
			{
				listener(obj, args);
			}
		}
	}
}
