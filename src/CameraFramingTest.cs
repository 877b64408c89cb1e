using UnityEngine;

/// <summary>
/// Puts spheres at createPos and ±sphereRadius along z, then pitches the main camera by rotX and
/// backs it off so the span between the outer spheres fills vFOV.
/// </summary>
public class CameraFramingTest : MonoBehaviour
{
	public float sphereRadius = 45.0f;	// altitude
	public float rotX = 45.0f;	// viewing angle
	public float vFOV = 60.0f;	// field of view, in degrees
	public Vector3 createPos = new Vector3( 0 , 48, 150 );

	Camera camera;
	GameObject sphere, s0,s1,s2;
	public float d;

	// Use this for initialization
	void Start( )
	{
		camera = Camera.main;
		Vector3 v3Forward = Vector3.forward;

		s0 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		s0.transform.position = createPos;
		s0.transform.localScale = new Vector3(10,10,10);

		s1 = GameObject.CreatePrimitive( PrimitiveType.Sphere );
		s1.transform.position = createPos + v3Forward * sphereRadius;
		s1.transform.localScale = new Vector3(10,10,10);

		s2 = GameObject.CreatePrimitive( PrimitiveType.Sphere );
		s2.transform.position = createPos - v3Forward * sphereRadius;
		s2.transform.localScale = new Vector3(10,10,10);
	}

	void Update( )
	{
		Vector3 v3Forward = Vector3.forward;
		s0.transform.position = createPos;
		s1.transform.position = createPos + v3Forward * sphereRadius;
		s2.transform.position = createPos - v3Forward * sphereRadius;


		// Main Camera Horizontal aspect FOV
		float fov = camera.fieldOfView;               // vertical oriented FOV
		float fovRad = fov * Mathf.Deg2Rad;
		float aspect = Screen.width / (float) Screen.height;
		float hFOV = 2 * Mathf.Atan( Mathf.Tan( fovRad * 0.5f ) * aspect );


		// Frame the sphere using the vertical FOV
		fov = vFOV;
		fovRad = fov * Mathf.Deg2Rad;
		float tanFov = Mathf.Tan( fovRad * 0.5f );
		// A vFOV of 0 gives a zero tangent; the frame is skipped rather than dividing by it.
		if( tanFov == 0 )
			return;
		float fovScale = 1 / tanFov;
		float cameraRotRad = (90 - rotX) * Mathf.Deg2Rad;
		float cosCameraRot = Mathf.Cos( cameraRotRad );
		float tanHi = Mathf.Tan( cameraRotRad + fovRad*0.5f );
		float tanLo = Mathf.Tan( cameraRotRad - fovRad*0.5f );
		float sinCameraRot = Mathf.Sin( cameraRotRad );
		// Distance that fits the 2·radius span between the rays at the two FOV edges. Example:
		// rotX 45, vFOV 60, radius 45 gives tanHi = tan 75° ≈ 3.732, tanLo = tan 15° ≈ 0.268, d ≈
		// 90 / (0.707·3.464) ≈ 36.7. cameraZ is then ≈ 36.7·0.518 − 45 ≈ −26.0.
		d = (sphereRadius * 2f) / ( cosCameraRot * (tanHi - tanLo) );

		// Set the camera translation based on the above distance.
		// The camera placement must also account for the Y and Z offsets of the sphere from median, after rotation.

		// first, calculate the basic Z distance (prior to rotation)
		// The sphereRadius is assumed to be already inset, and only half of the radius is visible on each field of view

		float cameraZ = d * (sinCameraRot - cosCameraRot*tanLo) - sphereRadius;

		// now apply that Z in the direction of the camera's rotation, to get the camera location
		Vector3 pos = createPos + v3Forward * cameraZ;

		// The focal point the camera looks at
		Vector3 focalPoint = pos;



		Vector3 forward = Vector3.forward;
		// Forward here is always Vector3.forward, so lookAngleY is 0.
		float lookAngleY = Mathf.Atan2( forward.x, forward.z ) * Mathf.Rad2Deg;
		Quaternion lookRot = Quaternion.Euler( rotX, lookAngleY, 0 );
		Vector3 camRot = lookRot * Vector3.forward;
		// The camera sits d back from the focal point along its view direction, so it looks
		// straight at that point.
		Vector3 camPos = focalPoint - (camRot * d);

		// final camera position and rotation
		camera.transform.position = camPos;
		camera.transform.rotation = lookRot;

		// draw the focal length vector
		Debug.DrawLine( focalPoint, camPos, Color.yellow);



		// Draw the vertical fov
		Quaternion rotLowerFov = Quaternion.Euler( rotX - vFOV * 0.5f, lookAngleY, 0 );
		Quaternion rotUpperFov = Quaternion.Euler( rotX + vFOV * 0.5f, lookAngleY, 0 );
		Vector3 fovVecUp = rotUpperFov * Vector3.forward;
		Vector3 fovVecDown = rotLowerFov * Vector3.forward;
		Debug.DrawLine( camPos, camPos + (fovVecUp * 250), Color.green );
		Debug.DrawLine( camPos, camPos + (fovVecDown * 250), Color.green );
		Debug.DrawLine( focalPoint-Vector3.forward*5, focalPoint+Vector3.forward*5, Color.red );
		Debug.DrawLine( focalPoint-Vector3.up*5,focalPoint+Vector3.up*5, Color.red );
	}
}
