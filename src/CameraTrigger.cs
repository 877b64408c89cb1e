/*
 * Inspector-serialisable settings for tracking the player and for moving to a cover point, held by
 * a trigger component whose entry points carry the TriggerFunction attribute.
 */
using UnityEngine;
using ZALVATIA;

[System.Serializable]
public class TrackPlayerInfo
{
	public GameObject mayaCamera;
	public Camera endCamera;
	public float easeOutTime;
	public float initialVFOV;
}

[System.Serializable]
public class MoveToCoverPointInfo
{
	public Camera endCamera;
	public float runningTime;
	public bool useRunMotion;
	public bool relativeToPlayer = true;
}

public class CameraTrigger : MonoBehaviour {
	
	public TrackPlayerInfo trackPlayerInfo;
	public MoveToCoverPointInfo moveToCoverPointInfo;
	
	void Start ()
	{
	}
	
	virtual public void Update ()
	{
	}
	
	[TriggerFunction]
	public void StartTrackingPlayer() {
	}
	
	[TriggerFunction]
	virtual public void MoveToCoverPoint(bool bForceInitialPosition = false)
	{
	}
	
	/// <summary>
	/// Reads the cover point info's end camera; subclasses override this getter and setter to use
	/// their own data.
	/// </summary>
	virtual public Camera GetEndCamera()
	{
		return moveToCoverPointInfo.endCamera;
	}
	
	virtual public void SetEndCamera(Camera cam)
	{
		moveToCoverPointInfo.endCamera = cam;
	}
}
