// Stand-in for EasyTouch (touch gesture plugin): a small working replacement. Each frame it reads the
// engine's touches (UnityEngine.Input; with no touch, the left mouse button as finger 0) and raises
// On_TouchStart when a finger goes down, On_TouchDown on each later frame it stays down and On_TouchUp
// when it lifts, with a Gesture telling the finger, its position and where it started. Like the plug-in,
// which runs before the game's scripts, it reads the input at the start of each frame once the game has
// subscribed.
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

public static class EasyTouch
{
	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchDownHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);

	static TouchStartHandler touchStart;
	static TouchDownHandler touchDown;
	static TouchUpHandler touchUp;
	// Where each finger that is down started.
	static readonly Dictionary<int, Vector2> starts = new Dictionary<int, Vector2>();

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
		if (Device.EveryFrame(ReadInput)) {
			starts.Clear();
		}
	}

	static void ReadInput()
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

	static void Began(int finger, Vector2 position)
	{
		starts[finger] = position;
		if (touchStart != null) {
			touchStart(MakeGesture(finger, position));
		}
	}

	static void Held(int finger, Vector2 position)
	{
		if (!starts.ContainsKey(finger)) {
			Began(finger, position);
			return;
		}
		if (touchDown != null) {
			touchDown(MakeGesture(finger, position));
		}
	}

	static void Ended(int finger, Vector2 position)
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

	static Gesture MakeGesture(int finger, Vector2 position)
	{
		Gesture gesture = new Gesture();
		gesture.fingerIndex = finger;
		gesture.position = position;
		gesture.startPosition = starts[finger];
		return gesture;
	}
}
