// Support for the SDK stand-ins (not a stand-in itself): runs a callback on the next frame of the player
// loop, the way a device SDK answers a call later rather than inside it. A hidden object created on
// first use runs the queued callbacks in its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StubSupport
{
	internal static class NextFrame
	{
		static readonly List<Action> queue = new List<Action>();
		static Runner runner;

		class Runner : MonoBehaviour
		{
			void Update()
			{
				Action[] due = queue.ToArray();
				queue.Clear();
				foreach (Action action in due) {
					try {
						action();
					} catch (Exception e) {
						Debug.LogException(e);
					}
				}
			}

			void OnDestroy()
			{
				if (runner == this) {
					runner = null;
					queue.Clear();
				}
			}
		}

		public static void Post(Action action)
		{
			if (runner == null) {
				GameObject go = new GameObject("~SdkCallbacks");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			queue.Add(action);
		}
	}
}
