/*
 * Models a polyline through a list of points and returns positions along it by fraction of total
 * length. SetControlPoints copies the points and builds a table of cumulative distances. Position
 * searches that table for the segment holding a given distance, then interpolates within that
 * segment.
 */
using UnityEngine;
using System.Collections.Generic;

public class LinearPath
{
	private int			numControlPoints;
	private float		totalLength;
	private Vector3[]	controlPoint;
	/// <summary>
	/// Entry k is the distance along the path from the first point to point k, and an extra final
	/// entry repeats the total, so the array has one slot more than there are points.
	/// </summary>
	private float[]		segmentLength;

	public LinearPath(List<Vector3> cp)
	{
		SetControlPoints(cp);
	}

	public float TotalLength()
	{
		return totalLength;
	}

	public float LengthToSegment(int segment)
	{
		if ((segment >= 0) && (segment < numControlPoints))
		{
			return segmentLength[segment];
		}

		return 0.0f;
	}

	public void SetControlPoints(List<Vector3> cp)
	{
		numControlPoints = cp.Count;

		controlPoint = new Vector3[numControlPoints];
		segmentLength = new float[numControlPoints+1];

		totalLength = 0.0f;
		
		if (numControlPoints == 0)
		{
			return;
		}

		for (int i = 0; i < numControlPoints; ++i)
		{
			controlPoint[i] = cp[i];
		}

		segmentLength[0] = 0.0f;
		for (int k = 1; k < numControlPoints; ++k)
		{
			Vector3 d = controlPoint[k] - controlPoint[k - 1];
			float length = d.magnitude;
			totalLength += length;
			segmentLength[k] = totalLength;
		}
		segmentLength[numControlPoints] = totalLength;
	}

	public Vector3 Position(float t)
	{
		return PositionBinary(t);
	}

	private Vector3 PositionLinear(float t)
	{
		if (numControlPoints == 0)
		{
			return Vector3.zero; // Return error
		}

		if (numControlPoints == 1)
		{
			return controlPoint[0];
		}

		// Blending properties
		float time = ZALVATIA.Math.Limit(t, 0.0f, 1.0f);
		float distance = time * totalLength;

		// Find segment containing the control points to blend between
		int last = numControlPoints;
		// Scans for the segment that starts at or before distance and ends after it; a distance
		// equal to the total matches none, so last stays at the count and the final point is
		// returned.
		for (int k = 0; k < numControlPoints-1; ++k)
		{
			float segLen = segmentLength[k];
			float segNlen = segmentLength[k+1];
			if((distance >= segLen) && (distance < segNlen))
			{
				last = k;
				break;
			}
		}

		// Interpolate between control points
		if (last >= 0)
		{
			if (last < (numControlPoints-1))
			{
				float lastDist = segmentLength[last];
				float nextDist = segmentLength[last+1];
				Vector3 lastCp = controlPoint[last];
				Vector3 nextCp = controlPoint[last+1];
				float dist = nextDist - lastDist;
				float t1 = (dist != 0.0f) ? ((distance - lastDist) / dist) : 0.0f;
				return Vector3.Lerp(lastCp, nextCp, t1);
			}
			else
			{
				return controlPoint[numControlPoints-1];
			}
		}

		return controlPoint[0];
	}

	private Vector3 PositionBinary(float t)
	{
		if (numControlPoints == 0)
		{
			return Vector3.zero; // Return error
		}

		if (numControlPoints == 1)
		{
			return controlPoint[0];
		}

		// Blending properties
		float time = ZALVATIA.Math.Limit(t, 0.0f, 1.0f);
		float distance = time * totalLength;

		// Find segment containing the control points to blend between
		int last = numControlPoints;
		{
			int low = 0;
			int high = numControlPoints - 1;

			while (low <= high)
			{
				// Lower-bound search: last ends as the smallest index whose cumulative distance is
				// at least distance. For points (0,0,0), (3,0,0), (3,4,0) the table is 0, 3, 7,
				// and t 0.5 gives distance 3.5, so last becomes 2.
				int mid = low + ((high - low) >> 1);
				float midDistance = segmentLength[mid];
				if (midDistance < distance)
				{
					low = mid + 1;
				}
				else
				{
					last = mid;
					high = mid - 1;
				}
			}

			// Stepping back picks the start of the segment, so in the example 2 becomes 1; at
			// distance 0 the search finds index 0, which stays, so the first segment is used.
			if (last > 0)
			{
				--last;
			}
		}


		// Interpolate between control points
		if (last >= 0)
		{
			if (last < (numControlPoints - 1))
			{
				float lastDist = segmentLength[last];
				float nextDist = segmentLength[last + 1];
				Vector3 lastCp = controlPoint[last];
				Vector3 nextCp = controlPoint[last + 1];
				float dist = nextDist - lastDist;
				// In the example t1 is (3.5 - 3) / (7 - 3) = 0.125, giving (3, 0.5, 0); a
				// zero-length segment from repeated points gives t1 0 instead of dividing by zero.
				float t1 = (dist != 0.0f) ? ((distance - lastDist) / dist) : 0.0f;
				return Vector3.Lerp(lastCp, nextCp, t1);
			}
			else
			{
				return controlPoint[numControlPoints - 1];
			}
		}

		return controlPoint[0];
	}
};
