using UnityEngine;
using ZALVATIA;

public class HitTimelineRestart : MonoBehaviour {
	TimelineController tlc;	

	// Use this for initialization
	void Start () {
		tlc = GetComponent<TimelineController>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Hit messages rewind the attached timeline to its start; without a TimelineController nothing
	/// happens.
	/// </summary>
	void Hit(HitInfo hitInfo)
	{
		if (tlc)
		{
			tlc.Time = 0;
		}
	}
}
