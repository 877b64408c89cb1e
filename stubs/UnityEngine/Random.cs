// Stand-in for UnityEngine.Random (Unity engine): a seedable xorshift128 random generator.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The engine's global random generator: one shared sequence, restarted by setting seed.
	/// </summary>
	public static class Random
	{
		static int s_Seed;
		static uint s_X, s_Y, s_Z, s_W;

		static Random()
		{
			seed = Environment.TickCount;
		}

		// Setting the seed restarts the sequence; reading it gives the seed last set.
		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_X = (uint)value;
				s_Y = s_X * 1812433253u + 1u;
				s_Z = s_Y * 1812433253u + 1u;
				s_W = s_Z * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y;
			s_Y = s_Z;
			s_Z = s_W;
			s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
			return s_W;
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// A float in [min, max], both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// An int in [min, max), max excluded; min when the two are equal; (max, min] when max is below min.
		public static int Range(int min, int max)
		{
			if (min < max)
				return min + (int)(Next() % (uint)(max - min));
			if (min > max)
				return min - (int)(Next() % (uint)(min - max));
			return min;
		}

		// The old name of Range.
		public static float RandomRange(float min, float max)
		{
			return Range(min, max);
		}

		// A point uniformly spread over the surface of the unit sphere.
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float phi = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * Mathf.Cos(phi), r * Mathf.Sin(phi), z);
			}
		}

		// A point uniformly spread inside the unit sphere.
		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
		}
	}
}
