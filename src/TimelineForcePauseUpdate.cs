/*
 * At Start, sets EnableRealtimeUpdate on the time modifier component of each controller in
 * timelineList.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

public class TimelineForcePauseUpdate : MonoBehaviour
{
	public List<TimelineController> timelineList = new List<TimelineController>();
	
	// Use this for initialization
	void Start ()
	{
		foreach( TimelineController controller in timelineList )
		{
			controller.GetTimeModifierComponent().EnableRealtimeUpdate = true;
		}
	}
}
