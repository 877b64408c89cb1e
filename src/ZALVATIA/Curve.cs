using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// A Catmull-Rom spline through its control points; Position(t) walks it from the first point
	/// (t = 0) to the last (t = 1), each segment taking an equal share of t.
	/// </summary>
	public sealed class Curve
	{
		private Vector3[] points = new Vector3[0];

		public int NumControlPoints
		{
			get { return points.Length; }
			set { System.Array.Resize(ref points, Mathf.Max(0, value)); }
		}

		public void SetControlPoint(int index, Vector3 point)
		{
			points[index] = point;
		}

		/// <summary>
		/// The point at t (0 to 1) and the segment it lies on.
		/// </summary>
		public Vector3 Position(float t, out int segment)
		{
			segment = 0;
			if (points.Length == 0)
			{
				return Vector3.zero;
			}
			if (points.Length == 1)
			{
				return points[0];
			}
			int segments = points.Length - 1;
			float s = Mathf.Clamp01(t) * segments;
			segment = Mathf.Min((int)s, segments - 1);
			float u = s - segment;
			Vector3 p0 = points[Mathf.Max(segment - 1, 0)];
			Vector3 p1 = points[segment];
			Vector3 p2 = points[segment + 1];
			Vector3 p3 = points[Mathf.Min(segment + 2, points.Length - 1)];
			float u2 = u * u;
			float u3 = u2 * u;
			return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
		}
	}
}
