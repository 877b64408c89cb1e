/*
 * Animates a component's scale along an easing curve from a start to an end value over a duration,
 * after an optional delay. BeginScale resets the timer and applies the first frame right away.
 * Update re-evaluates the curve, counts down the delay, advances the timer and fires the optional
 * completion callback once. The scale goes to the UIElement on the same object, or to each direct
 * child transform if there is none.
 */
using ZALVATIA;
using System;
using UnityEngine;

public class UIScaler : MonoBehaviour
{
	/// <summary>
	/// Keeps the applied scale above zero even when an easing overshoots or ends at 0.
	/// </summary>
	private static readonly float minScaleLimit = 0.0001f;
	private float start;
	private float delay;
	private float timer;
	private float scale;
	private UIElement element;
	private System.Action onComplete;
	private bool onCompleteFired;
	private EaseValue easeValue = new EaseValue();
	/// <summary>
	/// With these defaults, Update animates from 0 to 1 over one second even before BeginScale is
	/// called.
	/// </summary>
	private float end = 1f;
	private float duration = 1f;

	private void Awake()
	{
		element = GetComponent<UIElement>();
	}

	public void OnComplete(System.Action action)
	{
		onComplete = action;
	}

	/// <summary>
	/// Grows from 0.7 to 1 with a back-ease, which overshoots past 1 before settling.
	/// </summary>
	public void BeginScaleIn(float duration = 0.15f, float delay = 0f)
	{
		BeginScale(EasingFunctions.EaseType.BackEaseOut, 0.7f, 1f, duration, delay);
	}

	public void BeginScaleOut(float duration = 0.15f, float delay = 0f)
	{
		BeginScale(EasingFunctions.EaseType.BackEaseIn, 1f, 0.7f, duration, delay);
	}

	public void BeginScale(EasingFunctions.EaseType type, float start, float end, float duration, float delay = 0f)
	{
		this.start = start;
		this.end = end;
		this.duration = duration;
		this.delay = delay;
		timer = 0f;
		// Re-arms the completion callback; the callback itself is kept from the last OnComplete
		// call.
		onCompleteFired = false;
		easeValue.SetType(type);
		scale = CalculateScale(timer);
		ApplyScale();
	}

	public bool IsScalingOut()
	{
		// True for any animation ending at 0.7 or below, which includes BeginScaleOut.
		return end <= 0.7f;
	}

	private float CalculateScale(float time)
	{
		// Reads the timer field instead of the time parameter; every caller passes that same
		// field. For BeginScaleIn at timer 0, this evaluates start 0.7 with a change of 0.3 over
		// the duration.
		float value = easeValue.Calculate(timer, start, end - start, duration);
		value = Mathf.Max(minScaleLimit, value);
		return value;
	}

	private void Update()
	{
		float newScale = CalculateScale(timer);
		if (newScale != scale)
		{
			scale = newScale;
		}
		ApplyScale();
		// While a delay remains, the timer doesn't advance, so the scale holds at its start value.
		if (delay > 0f)
		{
			delay = Mathf.Max(0f, delay - Time.deltaTime);
		}
		else
		{
			timer += Time.deltaTime;
			if (timer >= duration)
			{
				// Clamping the timer to the duration holds the scale at its end value on every
				// later frame.
				timer = duration;
				if (!onCompleteFired)
				{
					onCompleteFired = true;
					if (onComplete != null)
					{
						onComplete();
					}
				}
			}
		}
	}

	/// <summary>
	/// A UIElement gets a 2D scale; without one, each direct child gets a uniform 3D scale, and
	/// deeper descendants follow through their parents.
	/// </summary>
	private void ApplyScale()
	{
		if (element != null)
		{
			element.Scale = new Vector2(scale, scale);
		}
		else
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				if (child != null)
				{
					child.localScale = new Vector3(scale, scale, scale);
				}
			}
		}
	}
}
