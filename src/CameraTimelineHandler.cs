/*
 * Component that, on Start, switches the camera manager into Proxy mode, where the first active
 * camera proxy drives the camera.
 */
using UnityEngine;
using ZALVATIA;

public class CameraTimelineHandler : MonoBehaviour {
	
	public bool linkToPlayerTime = false;
	public bool preventbacktracking = false;
	public bool keepFinalCam = false;
	
	private bool hasBeenActive = false;
	private float startingFOV = -1;
	private Vector3 startingPos = Vector3.zero;
	private Quaternion startingRot = Quaternion.identity;
	
	void Start () {
		CameraManager.SetMode(CameraManager.CameraMode.Proxy);
	}
	
	void Update () {
	}
}
