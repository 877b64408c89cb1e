using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A component that allowss the user to quickly jump to presetted camera views while debugging..
/// </summary>
[ExecuteInEditMode]
public class CameraViewPresets : MonoBehaviour {

	void Start () {
	
	}

	/// <summary>
	/// Runs in edit mode as well, because of ExecuteInEditMode, so the marker shows in the scene
	/// view.
	/// </summary>
	void Update ()
	{
		if ( (this.coverPointCamera != null) && (this.alwaysDebugDisplay == true) )
		{
			var coverPoint = this.coverPointCamera.transform.position;
			var debugSize = 0.25f;
			
			// Draws a red cross of half-size debugSize at the camera, plus a 100-unit blue line
			// along its view direction.
			Debug.DrawLine(coverPoint + Vector3.up * debugSize, coverPoint - Vector3.up * debugSize, Color.red);
			Debug.DrawLine(coverPoint + (Vector3.forward) * debugSize, coverPoint - (Vector3.forward) * debugSize, Color.red);
			Debug.DrawLine(coverPoint + (Vector3.left) * debugSize, coverPoint - (Vector3.left) * debugSize, Color.red);
			
			Debug.DrawLine(coverPoint , coverPoint + this.coverPointCamera.transform.forward * 100.0f, Color.blue);
		}
	}

	/// <summary>
	/// A list of the views that this presets system contains.
	/// </summary>
	public List<Camera> cameraViews = new List<Camera>();
	
	/// <summary>
	/// The camera that is tracking the cover point for hit detection. Will be set if it has been
	/// specified that we should do so.
	/// </summary>
	public Camera coverPointCamera;
	
	/// <summary>
	/// Idicates if we should always display the position of the coverpoint in the scene view.
	/// </summary>
	public bool alwaysDebugDisplay = false;
	
	
	
	//--------------------------------------
	// PUBLIC METHODS
	//--------------------------------------
	
	/// <summary>
	/// Attempts to set the target camera to be the same as the cover point camera.
	/// </summary>
	/// <param name='targetCamera'>
	/// Target camera to set.
	/// </param>
	public void SetCoverPointCamera(Camera targetCamera)
	{
		// Does nothing when no cover-point camera is set. Local values are copied, so both cameras
		// should share the same parent space.
		if (this.coverPointCamera != null)
		{
			this.coverPointCamera.transform.localPosition = targetCamera.transform.localPosition;
			this.coverPointCamera.transform.localRotation = targetCamera.transform.localRotation;
			this.coverPointCamera.fieldOfView = targetCamera.fieldOfView;
		}
	}
}
