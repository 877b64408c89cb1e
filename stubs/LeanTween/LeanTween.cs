// Stand-in for LeanTween (tweening library): a small working replacement. Tweens move a transform or
// feed a value to a callback over the frames of the player loop, eased, after an optional delay, then
// call their on-complete callback. A hidden driver object created on first use advances them each Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	linear,
	easeOutCubic,
	easeInOutCubic,
	easeOutExpo,
	easeOutBounce
}

/// <summary>One tween: what it drives, its end points, timing, easing and callback.</summary>
public class LTDescr
{
	internal enum Kind
	{
		Move,
		MoveLocal,
		ValueFloat,
		ValueVector3,
		ValueColor
	}

	static int lastId;

	public int id;
	public Vector3 from;
	public Vector3 to;

	internal Kind kind;
	internal GameObject target;
	internal float time;
	internal float delay;
	internal float passed;
	internal bool started;
	internal bool done;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal Action onComplete;
	internal Action<float> onFloat;
	internal Action<Vector3> onVector3;
	internal Action<Color> onColor;
	internal Color fromColor;
	internal Color toColor;

	internal LTDescr(Kind kind, GameObject target, float time)
	{
		id = ++lastId;
		this.kind = kind;
		this.target = target;
		this.time = time;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		ease = easeType;
		return this;
	}

	// A delayed move takes its start point when the delay is over.
	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		if (delay > 0f) {
			started = false;
		}
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	// Stops the tween where it is; its on-complete callback is not called.
	public void cancel()
	{
		done = true;
	}

	// Takes the start point of a move from the transform, when the tween begins.
	internal void Begin()
	{
		started = true;
		if (kind == Kind.Move) {
			from = target.transform.position;
		} else if (kind == Kind.MoveLocal) {
			from = target.transform.localPosition;
		}
	}

	// Advances by dt seconds; returns false once the tween is over.
	internal bool Advance(float dt)
	{
		if (done || target == null) {
			return false;
		}
		if (delay > 0f) {
			delay -= dt;
			if (delay > 0f) {
				return true;
			}
			dt = -delay;
			delay = 0f;
		}
		if (!started) {
			Begin();
		}
		passed += dt;
		float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
		Apply(LeanTween.Ease(ease, ratio));
		if (ratio < 1f) {
			return true;
		}
		done = true;
		if (onComplete != null) {
			onComplete();
		}
		return false;
	}

	void Apply(float t)
	{
		switch (kind) {
		case Kind.Move:
			target.transform.position = from + (to - from) * t;
			break;
		case Kind.MoveLocal:
			target.transform.localPosition = from + (to - from) * t;
			break;
		case Kind.ValueFloat:
			onFloat(from.x + (to.x - from.x) * t);
			break;
		case Kind.ValueVector3:
			onVector3(from + (to - from) * t);
			break;
		case Kind.ValueColor:
			onColor(new Color(fromColor.r + (toColor.r - fromColor.r) * t, fromColor.g + (toColor.g - fromColor.g) * t,
				fromColor.b + (toColor.b - fromColor.b) * t, fromColor.a + (toColor.a - fromColor.a) * t));
			break;
		}
	}
}

/// <summary>Starts, cancels and queries tweens; eases their progress.</summary>
public static class LeanTween
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static Driver driver;

	/// <summary>The hidden component whose Update advances every tween.</summary>
	class Driver : MonoBehaviour
	{
		void Update()
		{
			foreach (LTDescr tween in tweens.ToArray()) {
				if (!tween.Advance(Time.deltaTime)) {
					tweens.Remove(tween);
				}
			}
		}

		void OnDestroy()
		{
			if (driver == this) {
				driver = null;
				tweens.Clear();
			}
		}
	}

	static LTDescr Add(LTDescr tween)
	{
		if (driver == null) {
			GameObject go = new GameObject("~LeanTween");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			driver = go.AddComponent<Driver>();
		}
		tweens.Add(tween);
		return tween;
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		LTDescr tween = new LTDescr(LTDescr.Kind.Move, gameObject, time);
		tween.to = to;
		tween.Begin();
		return Add(tween);
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		LTDescr tween = new LTDescr(LTDescr.Kind.MoveLocal, gameObject, time);
		tween.to = to;
		tween.Begin();
		return Add(tween);
	}

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		LTDescr tween = new LTDescr(LTDescr.Kind.ValueFloat, gameObject, time);
		tween.onFloat = callOnUpdate;
		tween.from = new Vector3(from, 0f, 0f);
		tween.to = new Vector3(to, 0f, 0f);
		tween.started = true;
		return Add(tween);
	}

	public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
	{
		LTDescr tween = new LTDescr(LTDescr.Kind.ValueVector3, gameObject, time);
		tween.onVector3 = callOnUpdate;
		tween.from = from;
		tween.to = to;
		tween.started = true;
		return Add(tween);
	}

	public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
	{
		LTDescr tween = new LTDescr(LTDescr.Kind.ValueColor, gameObject, time);
		tween.onColor = callOnUpdate;
		tween.fromColor = from;
		tween.toColor = to;
		tween.started = true;
		return Add(tween);
	}

	// Cancels the tween of that id, if it runs on that object.
	public static void cancel(GameObject gameObject, int uniqueId)
	{
		foreach (LTDescr tween in tweens) {
			if (tween.id == uniqueId && tween.target == gameObject) {
				tween.cancel();
			}
		}
	}

	public static bool isTweening(GameObject gameObject)
	{
		foreach (LTDescr tween in tweens) {
			if (!tween.done && tween.target == gameObject) {
				return true;
			}
		}
		return false;
	}

	// The eased progress for a linear progress t in [0, 1].
	internal static float Ease(LeanTweenType type, float t)
	{
		switch (type) {
		case LeanTweenType.easeOutCubic:
			t -= 1f;
			return t * t * t + 1f;
		case LeanTweenType.easeInOutCubic:
			if (t < 0.5f) {
				return 4f * t * t * t;
			}
			t = 2f * t - 2f;
			return 0.5f * t * t * t + 1f;
		case LeanTweenType.easeOutExpo:
			return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		case LeanTweenType.easeOutBounce:
			if (t < 1f / 2.75f) {
				return 7.5625f * t * t;
			}
			if (t < 2f / 2.75f) {
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f) {
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		default:
			return t;
		}
	}
}
