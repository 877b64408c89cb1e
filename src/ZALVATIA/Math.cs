using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Maths helpers: clamping, distances in the ground (XZ) plane, rounding to decimals and angles in
	/// radians kept within -PI to PI.
	/// </summary>
	public static class Math
	{
		public static float Limit(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float magnitudeXZ(Vector3 v)
		{
			return Mathf.Sqrt(sqrMagnitudeXZ(v));
		}

		public static float sqrMagnitudeXZ(Vector3 v)
		{
			return v.x * v.x + v.z * v.z;
		}

		/// <summary>
		/// value rounded to the given number of decimals.
		/// </summary>
		public static float Round(float value, int decimals)
		{
			return (float)System.Math.Round(value, decimals, System.MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// value cut (towards zero) to the given number of decimals.
		/// </summary>
		public static float Truncate(float value, int decimals)
		{
			double scale = System.Math.Pow(10, decimals);
			return (float)(System.Math.Truncate(value * scale) / scale);
		}

		/// <summary>
		/// The same angle (radians) within -PI to PI.
		/// </summary>
		public static float MakeAngleBiPolar(float angle)
		{
			float twoPi = 2f * Mathf.PI;
			angle %= twoPi;
			if (angle > Mathf.PI)
			{
				angle -= twoPi;
			}
			else if (angle <= -Mathf.PI)
			{
				angle += twoPi;
			}
			return angle;
		}

		/// <summary>
		/// The signed shortest turn (radians) from angle from to angle to.
		/// </summary>
		public static float AngleDiff(float from, float to)
		{
			return MakeAngleBiPolar(to - from);
		}

		/// <summary>
		/// The angle a fraction t of the shortest turn from from to to.
		/// </summary>
		public static float InterpAngle(float from, float to, float t)
		{
			return MakeAngleBiPolar(from + AngleDiff(from, to) * t);
		}
	}
}
