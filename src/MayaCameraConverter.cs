/*
 * Lines up this camera with a camera node from an imported scene and converts that node's angle of
 * view into fieldOfView.
 */
using UnityEngine;

public class MayaCameraConverter : MonoBehaviour {

	public GameObject mayaCamera;

    public float mayaCameraAngleOfView;

    void Start () {
        if (mayaCamera != null)
        {
            Transform t = GetComponent<Camera>().transform;
            t.position = mayaCamera.transform.position;
            // The extra 180-degree turn about Y points this camera the opposite way from the
            // node's forward.
            t.rotation = mayaCamera.transform.rotation * Quaternion.Euler (new Vector3 (0f,180f,0f));
            // Parenting after copying the pose keeps the camera on the node as the node moves.
            t.parent = mayaCamera.transform;
        }
        // Only an angle greater than 0 gets through this check, as the error text asks.
        if (mayaCameraAngleOfView > 0f)
        {
		    // For example, an angle of 54.43 gives a fieldOfView of 54.43 * 0.596 = 32.44.
		    GetComponent<Camera>().fieldOfView = (mayaCameraAngleOfView * 0.596f);
        }
        else
        {
            Debug.LogError("mayaCameraAngleOfView should be greater than 0. It's = " + mayaCameraAngleOfView);
        }
	}
	
}
