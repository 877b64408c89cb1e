/*
 * Holds one cover piece for each of an island's direction segments, plus a collapse timeline.
 * Callers can toggle a segment together with its filler objects, or fetch its object and pivot
 * marker. Segment numbers wrap like GridLocation directions, so -1 selects entry 5.
 */
using System;

using UnityEngine;

using ZALVATIA;

public class IslandCover : MonoBehaviour {

	public TimelineController collapseTimeline;
	public IslandCoverSegment[] coverSegments = new IslandCoverSegment[6];

	public TimelineController CollapseTimeline()
	{
		return collapseTimeline;
	}

	public void EnableSegment( int segment, bool state )
	{
		if(coverSegments != null)
		{
			// Null entries, segment objects and fillers are skipped rather than failing.
			IslandCoverSegment c = coverSegments[ (6 + (segment % 6)) % 6 ];

			if(c != null)
			{
				if(c.segment != null)
				{
					c.segment.SetActive( state );
				}

				if(c.filler != null)
				{
					for(int i=0; i<c.filler.Length; ++i)
					{
						if(c.filler[i] != null)
						{
							c.filler[i].SetActive( state );

						}
					}
				}
			}
		}
	}

	public GameObject GetSegment( int segment )
	{
		if(coverSegments != null)
		{
			IslandCoverSegment c = coverSegments[ (6 + (segment % 6)) % 6 ];
			
			if(c != null)
			{
				return c.segment;
			}
		}
		
		return null;
	}

	public IslandCoverPivot GetSegmentPivot( int segment )
	{
		GameObject segmentObject = GetSegment( segment );

		if( segmentObject != null )
		{
			// Looks for the pivot marker on the segment object or its children; returns null if
			// the segment or the marker is absent.
			IslandCoverPivot cp = segmentObject.GetComponentInChildren<IslandCoverPivot>();
			
			return cp;	
		}
		
		return null;
	}

}

[Serializable]
public class IslandCoverSegment
{
	public GameObject segment;
	public GameObject[] filler = new GameObject[2];


}
