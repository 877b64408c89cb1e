// Stand-in for EasyTouch (touch gesture plugin): a small working replacement. Each frame it reads the
// engine's touches (UnityEngine.Input; with no touch, the left mouse button as finger 0) and raises
// On_TouchStart when a finger goes down, On_TouchDown on each later frame it stays down and On_TouchUp
// when it lifts, with a Gesture telling the finger, its position and where it started. A hidden object
// that does this is created when the game first subscribes.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One finger's touch as EasyTouch reports it.</summary>
public class Gesture
{
	public int fingerIndex;
	public Vector2 position;
	public Vector2 startPosition;
}

public class EasyTouch : MonoBehaviour
{
	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchDownHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);

	static TouchStartHandler touchStart;
	static TouchDownHandler touchDown;
	static TouchUpHandler touchUp;
	static EasyTouch instance;

	// Where each finger that is down started.
	readonly Dictionary<int, Vector2> starts = new Dictionary<int, Vector2>();

	public static event TouchStartHandler On_TouchStart {
		add { touchStart += value; EnsureInstance(); }
		remove { touchStart -= value; }
	}

	public static event TouchDownHandler On_TouchDown {
		add { touchDown += value; EnsureInstance(); }
		remove { touchDown -= value; }
	}

	public static event TouchUpHandler On_TouchUp {
		add { touchUp += value; EnsureInstance(); }
		remove { touchUp -= value; }
	}

	static void EnsureInstance()
	{
		if (instance == null) {
			GameObject go = new GameObject("~EasyTouch");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			instance = go.AddComponent<EasyTouch>();
		}
	}

	void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}

	void Update()
	{
		if (Input.touchCount > 0) {
			for (int i = 0; i < Input.touchCount; i++) {
				Touch touch = Input.GetTouch(i);
				switch (touch.phase) {
				case TouchPhase.Began:
					Began(touch.fingerId, touch.position);
					break;
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					Held(touch.fingerId, touch.position);
					break;
				default:
					Ended(touch.fingerId, touch.position);
					break;
				}
			}
		} else {
			Vector2 mouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			if (Input.GetMouseButtonDown(0)) {
				Began(0, mouse);
			} else if (Input.GetMouseButton(0)) {
				Held(0, mouse);
			} else if (Input.GetMouseButtonUp(0) || starts.ContainsKey(0)) {
				Ended(0, mouse);
			}
		}
	}

	void Began(int finger, Vector2 position)
	{
		starts[finger] = position;
		if (touchStart != null) {
			touchStart(MakeGesture(finger, position));
		}
	}

	void Held(int finger, Vector2 position)
	{
		if (!starts.ContainsKey(finger)) {
			Began(finger, position);
			return;
		}
		if (touchDown != null) {
			touchDown(MakeGesture(finger, position));
		}
	}

	void Ended(int finger, Vector2 position)
	{
		if (!starts.ContainsKey(finger)) {
			return;
		}
		Gesture gesture = MakeGesture(finger, position);
		starts.Remove(finger);
		if (touchUp != null) {
			touchUp(gesture);
		}
	}

	Gesture MakeGesture(int finger, Vector2 position)
	{
		Gesture gesture = new Gesture();
		gesture.fingerIndex = finger;
		gesture.position = position;
		gesture.startPosition = starts[finger];
		return gesture;
	}
}
