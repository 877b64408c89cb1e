/*
 * Each curve divides t by d, or by half of d for the in-out curves, to get the fraction of time
 * passed, shapes that fraction, then scales the result by c and adds b. Ease selects a curve by
 * EaseType and passes the arguments through unchanged. Most curves divide by d with no check, so a
 * caller such as EaseValue deals with d <= 0 and with t outside 0 to d first. The Bounce curves
 * have no EaseType value, so Ease never selects them.
 */
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Easing curves in the usual (t, b, c, d) form: the value at time t of a move that starts at b,
	/// changes by c and lasts d.
	/// </summary>
	public static class EasingFunctions
	{
		public enum EaseType
		{
			Linear,
			QuadEaseInOut,
			CubicEaseIn,
			CubicEaseOut,
			QuintEaseOut,
			ExpoEaseInOut,
			CircEaseIn,
			CircEaseOut,
			ElasticEaseIn,
			BackEaseIn,
			BackEaseOut
		}

		// How far the Back curves pull back past the start (about 10%).
		private const float BackOvershoot = 1.70158f;

		public static float Ease(EaseType type, float t, float b, float c, float d)
		{
			switch (type)
			{
			case EaseType.QuadEaseInOut: return QuadEaseInOut(t, b, c, d);
			case EaseType.CubicEaseIn: return CubicEaseIn(t, b, c, d);
			case EaseType.CubicEaseOut: return CubicEaseOut(t, b, c, d);
			case EaseType.QuintEaseOut: return QuintEaseOut(t, b, c, d);
			case EaseType.ExpoEaseInOut: return ExpoEaseInOut(t, b, c, d);
			case EaseType.CircEaseIn: return CircEaseIn(t, b, c, d);
			case EaseType.CircEaseOut: return CircEaseOut(t, b, c, d);
			case EaseType.ElasticEaseIn: return ElasticEaseIn(t, b, c, d);
			case EaseType.BackEaseIn: return BackEaseIn(t, b, c, d);
			case EaseType.BackEaseOut: return BackEaseOut(t, b, c, d);
			// Linear, and any value outside the enum, fall through to here.
			default: return Linear(t, b, c, d);
			}
		}

		public static float Linear(float t, float b, float c, float d)
		{
			return c * t / d + b;
		}

		public static float QuadEaseInOut(float t, float b, float c, float d)
		{
			// Measures t in half-durations, so t < 1 is the first half. For example, t = d gives
			// 2, then 1, and the result is c + b.
			t /= d * 0.5f;
			if (t < 1f)
			{
				return c * 0.5f * t * t + b;
			}
			t -= 1f;
			return -c * 0.5f * (t * (t - 2f) - 1f) + b;
		}

		public static float CubicEaseIn(float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t * t + b;
		}

		public static float CubicEaseOut(float t, float b, float c, float d)
		{
			// Shifting the fraction to run from -1 to 0 makes the cube climb to 0. At t = 0 the
			// result is b.
			t = t / d - 1f;
			return c * (t * t * t + 1f) + b;
		}

		public static float QuintEaseOut(float t, float b, float c, float d)
		{
			t = t / d - 1f;
			return c * (t * t * t * t * t + 1f) + b;
		}

		public static float ExpoEaseInOut(float t, float b, float c, float d)
		{
			// The power curves never reach exactly 0 or 1. At t = 0 the first branch would still
			// give about 0.0005c, so both ends are returned directly.
			if (t <= 0f)
			{
				return b;
			}
			if (t >= d)
			{
				return b + c;
			}
			t /= d * 0.5f;
			if (t < 1f)
			{
				return c * 0.5f * Mathf.Pow(2f, 10f * (t - 1f)) + b;
			}
			return c * 0.5f * (2f - Mathf.Pow(2f, -10f * (t - 1f))) + b;
		}

		public static float CircEaseIn(float t, float b, float c, float d)
		{
			t /= d;
			// Past t = d, 1 - t*t goes negative. Clamping it to 0 gives c + b instead of NaN.
			return -c * (Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) - 1f) + b;
		}

		public static float CircEaseOut(float t, float b, float c, float d)
		{
			t = t / d - 1f;
			return c * Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) + b;
		}

		public static float ElasticEaseIn(float t, float b, float c, float d)
		{
			if (t <= 0f)
			{
				return b;
			}
			t /= d;
			if (t >= 1f)
			{
				return b + c;
			}
			// The sine runs with a period of 0.3 of the duration. Shifting it by a quarter period
			// makes it -1 at the end, so the curve lands on b + c.
			float period = d * 0.3f;
			float shift = period / 4f;
			t -= 1f;
			return -(c * Mathf.Pow(2f, 10f * t) * Mathf.Sin((t * d - shift) * (2f * Mathf.PI) / period)) + b;
		}

		public static float BackEaseIn(float t, float b, float c, float d)
		{
			t /= d;
			// The result stays below b until the fraction passes about 0.62. At a fraction of 1 it
			// is exactly c + b.
			return c * t * t * ((BackOvershoot + 1f) * t - BackOvershoot) + b;
		}

		public static float BackEaseOut(float t, float b, float c, float d)
		{
			t = t / d - 1f;
			return c * (t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f) + b;
		}

		public static float BounceEaseIn(float t, float b, float c, float d)
		{
			// Mirrors BounceEaseOut in both time and value: runs it on d - t and subtracts the
			// result from c.
			return c - BounceEaseOut(d - t, 0f, c, d) + b;
		}

		public static float BounceEaseOut(float t, float b, float c, float d)
		{
			t /= d;
			// Four parabolic arcs, split at 1, 2 and 2.5 parts of 2.75. 7.5625 is 2.75 squared, so
			// the first arc reaches c exactly at t = 1/2.75.
			if (t < 1f / 2.75f)
			{
				return c * (7.5625f * t * t) + b;
			}
			if (t < 2f / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return c * (7.5625f * t * t + 0.75f) + b;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return c * (7.5625f * t * t + 0.9375f) + b;
			}
			t -= 2.625f / 2.75f;
			return c * (7.5625f * t * t + 0.984375f) + b;
		}
	}
}
