// The device's part of each frame in the Unity stand-in: PlayerLoop.RunFrame calls Device.NextFrame
// first, which steps the input state that the host fed in and runs the callbacks that a device
// service (scene loads, the store, the SDK stand-ins) delivers on a later frame, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Device
	{
		static List<Action> pending = new List<Action>();

		// Runs action at the start of the next frame.
		internal static void Post(Action action)
		{
			lock (pending) {
				pending.Add(action);
			}
		}

		internal static void NextFrame()
		{
			Input.NextFrame();
			Action[] due;
			lock (pending) {
				due = pending.ToArray();
				pending.Clear();
			}
			foreach (Action action in due) {
				try {
					action();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		internal static void Reset()
		{
			lock (pending) {
				pending.Clear();
			}
			Input.Reset();
			TouchScreenKeyboard.Reset();
			Application.Reset();
			SceneManagement.SceneManager.Reset();
			Resources.Reset();
		}
	}
}
