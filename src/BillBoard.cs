using UnityEngine;

/// <summary>
/// Keeps its object turned to face the camera it is given (the main camera when none is).
/// </summary>
public class BillBoard : MonoBehaviour
{
	public Camera m_Camera;

	private void LateUpdate()
	{
		Camera cam = m_Camera != null ? m_Camera : Camera.main;
		if (cam == null)
		{
			return;
		}

		Transform camTransform = cam.transform;
		transform.LookAt(transform.position + camTransform.rotation * Vector3.forward, camTransform.rotation * Vector3.up);
	}
}
