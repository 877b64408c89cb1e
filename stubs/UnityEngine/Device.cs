// The device's part of each frame in the Unity stand-in: PlayerLoop.RunFrame calls Device.NextFrame
// first, which steps the input state that the host fed in (then the input plug-ins) and runs the
// callbacks that a device service (scene loads, the store, the SDK stand-ins) delivers on a later
// frame, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Device
	{
		static List<Action> pending = new List<Action>();
		static List<Action> everyFrame = new List<Action>();

		// Runs action at the start of the next frame.
		internal static void Post(Action action)
		{
			lock (pending) {
				pending.Add(action);
			}
		}

		// Runs action at the start of every frame, after the input step, as a plug-in that reads input
		// before the game's scripts; true when it was not running yet.
		internal static bool EveryFrame(Action action)
		{
			if (everyFrame.Contains(action)) {
				return false;
			}
			everyFrame.Add(action);
			return true;
		}

		internal static void NextFrame()
		{
			Input.NextFrame();
			foreach (Action action in everyFrame.ToArray()) {
				action();
			}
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
			everyFrame.Clear();
			Input.Reset();
			TouchScreenKeyboard.Reset();
			Application.Reset();
			SceneManagement.SceneManager.Reset();
			Resources.Reset();
		}
	}
}
