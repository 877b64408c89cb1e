/*
 * Moves a raw 0..1 fade toward 1 while enabled and toward 0 while disabled, at 1/fadeTime per
 * second, or 1/fastFadeTime while fastFade is set. It keeps an eased copy of the raw value using
 * the selected easing type, and Fade returns that eased copy.
 */
using UnityEngine;

using ZALVATIA;

public class Fader
{
	public const float epsilon = 0.0001f;

	public Fader()
	{
		enabled = false;
		fade = 0f;
		fadeTime = 0.25f;
		fastFade = false;
		fastFadeTime = 0.1f;
		easedFade = 0f;
		ease = new EaseValue();
		if (ease != null)
		{
			ease.SetType(easeType);
		}
	}

	public bool Enabled
	{
		get
		{
			return enabled;
		}
		set
		{
			enabled = value;
		}
	}

	public float Fade
	{
		get
		{
			return easedFade;
		}
		set
		{
			// Setting Fade jumps the raw value and recomputes the eased copy at once. The getter
			// returns the eased value, so reading Fade back can differ from the value set unless
			// the ease is linear.
			if (fade != value)
			{
				fade = value;
				if (ease != null && easeType != EasingFunctions.EaseType.Linear)
				{
					easedFade = ease.Calculate(fade, 1f);
				}
				else
				{
					easedFade = fade;
				}
			}
		}
	}

	public float FadeRaw
	{
		get
		{
			return fade;
		}
	}

	public float FadeTime
	{
		get
		{
			return fadeTime;
		}
		set
		{
			fadeTime = value;
		}
	}

	public bool FastFade
	{
		get
		{
			return fastFade;
		}
		set
		{
			fastFade = value;
		}
	}

	public float FastFadeTime
	{
		get
		{
			return fastFadeTime;
		}
		set
		{
			fastFadeTime = value;
		}
	}

	public EasingFunctions.EaseType EaseType
	{
		get
		{
			return easeType;
		}
		set
		{
			easeType = value;
			if(ease != null)
			{
				ease.SetType(easeType);
			}
		}
	}

	public virtual void Update()
	{
		float actualFadeTime;
		if (fastFade)
		{
			actualFadeTime = fastFadeTime;
		}
		else
		{
			actualFadeTime = fadeTime;
		}
		// A zero fade time gives a rate of 0, which freezes the fade instead of dividing by zero.
		float fadeRate = actualFadeTime != 0f ? 1f / actualFadeTime : 0f;
		if (enabled)
		{
			fade += Time.deltaTime * fadeRate;
			// Snapping within epsilon of an end clamps any overshoot and clears fastFade, so fast
			// mode lasts until one end is reached. For example, a fadeTime of 0.25 at 60 fps takes
			// 15 frames to go from 0 to 1.
			if (fade > 1f - epsilon)
			{
				fade = 1f;
				fastFade = false;
			}
		}
		else
		{
			fade -= Time.deltaTime * fadeRate;
			if (fade < epsilon)
			{
				fade = 0f;
				fastFade = false;
			}
		}

		if (ease != null && easeType != EasingFunctions.EaseType.Linear)
		{
			easedFade = ease.Calculate(fade, 1f);
		}
		else
		{
			easedFade = fade;
		}
	}

	protected bool enabled;
	protected float fade;
	protected float fadeTime;
	protected bool fastFade;
	protected float fastFadeTime;
	protected bool easeEnabled;
	protected float easedFade;
	protected EaseValue ease;
	protected EasingFunctions.EaseType easeType;
}
