/*
 * Camera trigger that keeps a spline through its listed points, with the start and end cameras'
 * positions slotted in next to the first and last points. Control points are rebuilt on Start and
 * on every gizmo draw, so editor edits show at once as a blue curve with red spheres at the listed
 * points. A debug flag fires the move once from the inspector, and the end camera getter and
 * setter use the spline info instead of the base cover point info.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

[System.Serializable]
public class SplineToCoverPointInfo
{
	public Camera startCamera;
	public Camera endCamera;
	public float runningTime;
	public ZALVATIA.Curve spline = new ZALVATIA.Curve();
}

public class CameraTriggerSpline : CameraTrigger {
	
	public bool debugTriggerIt = false;
	public SplineToCoverPointInfo splineToCoverPointInfo;
		
	public List<Vector3> points = new List<Vector3>();
	
	void Start ()
	{
		SetSplineControlPoints();
	}
	
	override public void Update()
	{
		if (debugTriggerIt)
		{
			// Cleared before the call, so setting the flag once fires one move.
			debugTriggerIt = false;
			MoveToCoverPoint();
		}
	}

	override public Camera GetEndCamera()
	{
		return splineToCoverPointInfo.endCamera;
	}
	
	override public void SetEndCamera(Camera cam)
	{
		splineToCoverPointInfo.endCamera = cam;
	}
	
	[TriggerFunction]
	override public void MoveToCoverPoint(bool bForceInitialPosition = false)
	{
		if (!splineToCoverPointInfo.endCamera) return;
	}
	
	void SetSplineControlPoints()
	{
		int pointNum = points.Count;
		// The spline size counts every listed point plus one for each camera that is set.
		int totalNum = pointNum;
		
		if (splineToCoverPointInfo.startCamera) totalNum++;
		if (splineToCoverPointInfo.endCamera) totalNum++;
		
		if (totalNum == 0)
		return;
		
		splineToCoverPointInfo.spline.NumControlPoints = totalNum;		
		
		totalNum = 0;
		Vector3 point;
	
		// Fill order is first point, start camera, middle points, end camera, last point; e.g.
		// three points with both cameras give p0, start, p1, end, p2.
		for (int i=0; i<pointNum; i++)
		{
			if (i == 0)
			{
				point = points[i];
				splineToCoverPointInfo.spline.SetControlPoint(totalNum, point);
				totalNum++;

				if (splineToCoverPointInfo.startCamera)
				{
					point = splineToCoverPointInfo.startCamera.transform.position;
					splineToCoverPointInfo.spline.SetControlPoint(totalNum, point);
					totalNum++;
				}
			}
			else if (i == pointNum-1)
			{
				if (splineToCoverPointInfo.endCamera)
				{
					point = splineToCoverPointInfo.endCamera.transform.position;
					splineToCoverPointInfo.spline.SetControlPoint(totalNum, point);
					totalNum++;
				}
				
				point = points[i];
				splineToCoverPointInfo.spline.SetControlPoint(totalNum, point);
				totalNum++;
			}
			else
			{
				point = points[i];
				splineToCoverPointInfo.spline.SetControlPoint(totalNum, point);
				totalNum++;				
			}
		}
	}
	
	void OnDrawGizmos()
	{
		SetSplineControlPoints();
		RenderSpline(splineToCoverPointInfo.spline);
		RenderControlPoints(gameObject.transform.localPosition, points);
	}
	
	void RenderSpline(ZALVATIA.Curve iSpline)
	{
		Gizmos.color = Color.blue;
				
		int segmentNum;
		// The step gives ten line segments per listed point over the curve parameter 0 to 1; e.g.
		// four points give a step of 0.025 and 40 lines.
		float max = 1.0f / (10 * points.Count);
		float i = 0.0f;
		Vector3 position0, position1;
		while (i < 1.0f)
		{
			position0 = iSpline.Position(i, out segmentNum);
			position1 = iSpline.Position(i + max, out segmentNum);
			Gizmos.DrawLine(position0, position1);
			i += max;
		}
	}
	
	void RenderControlPoints(Vector3 org, List<Vector3> pointlist)
	{
		Gizmos.color = Color.red;
		
		foreach (Vector3 myV3 in pointlist)
		{
			// Spheres mark the listed points as given, not the camera positions.
			Gizmos.DrawSphere(myV3, 0.5f);
		}		
	}
}
