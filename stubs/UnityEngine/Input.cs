// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity engine): the per-frame input
// state of a touch device. The host (the start program or a test) feeds it as a device would, between
// frames: PressKey/ReleaseKey, SetMousePosition/PressMouseButton/ReleaseMouseButton, and
// BeginTouch/MoveTouch/EndTouch (the first finger also drives mouse button 0, as the engine simulates
// the mouse with touches). Each frame (Device.NextFrame) applies at most one press or release per key
// or button, so GetKeyDown/GetMouseButtonDown are true for one frame only, and gives each finger its
// phase: Began, then Moved or Stationary, then Ended for one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// A key or button: the presses and releases the host fed in, and this frame's state.
		class Switch
		{
			public Queue<bool> fed = new Queue<bool>();
			public bool last;
			public bool held, down, up;

			public void Feed(bool press)
			{
				if (press != last) {
					last = press;
					fed.Enqueue(press);
				}
			}

			public void Step()
			{
				down = up = false;
				if (fed.Count > 0) {
					held = fed.Dequeue();
					down = held;
					up = !held;
				}
			}
		}

		class Finger
		{
			public int id;
			public Vector2 position;
			public Vector2 framePosition;
			public bool reported;
			public bool ending;
			public TouchPhase phase;
		}

		static Dictionary<KeyCode, Switch> keys = new Dictionary<KeyCode, Switch>();
		static Switch[] mouseButtons = { new Switch(), new Switch(), new Switch() };
		static List<Finger> fingers = new List<Finger>();
		static Vector2 mouseFed;
		static Touch[] frameTouches = new Touch[0];

		public static Vector3 mousePosition { get; private set; }

		public static Touch[] touches {
			get { return (Touch[])frameTouches.Clone(); }
		}

		public static int touchCount {
			get { return frameTouches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= frameTouches.Length) {
				throw new ArgumentException("Index out of bounds.");
			}
			return frameTouches[index];
		}

		public static bool GetKey(KeyCode key)
		{
			return Key(key).held;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Key(key).down;
		}

		public static bool GetMouseButton(int button)
		{
			return Mouse(button).held;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Mouse(button).down;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Mouse(button).up;
		}

		static Switch Key(KeyCode key)
		{
			Switch s;
			if (!keys.TryGetValue(key, out s)) {
				s = new Switch();
				keys[key] = s;
			}
			return s;
		}

		static Switch Mouse(int button)
		{
			if (button < 0 || button >= mouseButtons.Length) {
				throw new ArgumentException("Invalid mouse button index.");
			}
			return mouseButtons[button];
		}

		// Host calls: what the device feels between two frames.

		public static void PressKey(KeyCode key)
		{
			Key(key).Feed(true);
		}

		public static void ReleaseKey(KeyCode key)
		{
			Key(key).Feed(false);
		}

		// Pixels from the bottom left of the screen.
		public static void SetMousePosition(Vector2 position)
		{
			mouseFed = position;
		}

		public static void PressMouseButton(int button)
		{
			Mouse(button).Feed(true);
		}

		public static void ReleaseMouseButton(int button)
		{
			Mouse(button).Feed(false);
		}

		// A finger touches the screen at position (pixels from the bottom left).
		public static void BeginTouch(int fingerId, Vector2 position)
		{
			if (fingers.Exists(f => f.id == fingerId && !f.ending)) {
				MoveTouch(fingerId, position);
				return;
			}
			bool first = !fingers.Exists(f => !f.ending);
			fingers.Add(new Finger { id = fingerId, position = position, framePosition = position });
			if (first) {
				mouseFed = position;
				PressMouseButton(0);
			}
		}

		public static void MoveTouch(int fingerId, Vector2 position)
		{
			Finger finger = fingers.Find(f => f.id == fingerId && !f.ending);
			if (finger == null) {
				return;
			}
			finger.position = position;
			if (finger == fingers.Find(f => !f.ending)) {
				mouseFed = position;
			}
		}

		public static void EndTouch(int fingerId)
		{
			Finger finger = fingers.Find(f => f.id == fingerId && !f.ending);
			if (finger == null) {
				return;
			}
			bool first = finger == fingers.Find(f => !f.ending);
			finger.ending = true;
			if (first) {
				ReleaseMouseButton(0);
			}
		}

		// Called by Device.NextFrame at the start of each frame.
		internal static void NextFrame()
		{
			foreach (Switch s in keys.Values) {
				s.Step();
			}
			foreach (Switch s in mouseButtons) {
				s.Step();
			}
			mousePosition = mouseFed;
			fingers.RemoveAll(f => f.phase == TouchPhase.Ended);
			List<Touch> list = new List<Touch>();
			foreach (Finger f in fingers) {
				if (!f.reported) {
					f.reported = true;
					f.phase = TouchPhase.Began;
				} else if (f.ending) {
					f.phase = TouchPhase.Ended;
				} else {
					f.phase = f.position == f.framePosition ? TouchPhase.Stationary : TouchPhase.Moved;
				}
				list.Add(new Touch { fingerId = f.id, position = f.position, phase = f.phase });
				f.framePosition = f.position;
			}
			frameTouches = list.ToArray();
		}

		internal static void Reset()
		{
			keys.Clear();
			mouseButtons = new Switch[] { new Switch(), new Switch(), new Switch() };
			fingers.Clear();
			mouseFed = Vector2.zero;
			mousePosition = Vector3.zero;
			frameTouches = new Touch[0];
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	// The keys of a keyboard, with the engine's values.
	public enum KeyCode
	{
		Escape = 27,
		F = 102,
		H = 104,
		L = 108,
		R = 114,
		T = 116,
		W = 119
	}
}
