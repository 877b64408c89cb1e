using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Random numbers from UnityEngine.Random (so a seed set there applies), and a fast generator of
	/// its own for effects that need no reproducibility.
	/// </summary>
	public static class Rand
	{
		private static uint fastState = 2463534242u;

		/// <summary>
		/// 0 to 1.
		/// </summary>
		public static float RandomFloat()
		{
			return Random.value;
		}

		/// <summary>
		/// 0 to max.
		/// </summary>
		public static float RandomFloat(float max)
		{
			return Random.Range(0f, max);
		}

		public static float RandomFloat(float min, float max)
		{
			return Random.Range(min, max);
		}

		/// <summary>
		/// 0 up to but not including max.
		/// </summary>
		public static int RandomInt(int max)
		{
			return Random.Range(0, max);
		}

		/// <summary>
		/// min up to but not including max.
		/// </summary>
		public static int RandomInt(int min, int max)
		{
			return Random.Range(min, max);
		}

		/// <summary>
		/// 0 up to max from a xorshift generator.
		/// </summary>
		public static float RandomFastFloat(float max)
		{
			fastState ^= fastState << 13;
			fastState ^= fastState >> 17;
			fastState ^= fastState << 5;
			return (fastState & 0xFFFFFF) / 16777216f * max;
		}
	}
}
