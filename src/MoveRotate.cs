/*
 * Swings the object along moveVector on a sine around its start position and spins it about
 * rotateVector. It stands still, with time held at zero, while UIGame has no instance. When a
 * camera can be found, the spin is replaced by a tilt about x that depends on the camera's
 * distance in z.
 */
using UnityEngine;

public class MoveRotate : MonoBehaviour {
	public Vector3 moveVector;
	public float moveSpeed;
	public Vector3 rotateVector;
	public float rotateSpeed;
	private float time;
	private Vector3 startPosition;
	private Quaternion startRotation;

	// Use this for initialization
	void Start () {
		time = 0;
		startPosition = gameObject.transform.position;
		startRotation = gameObject.transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {
		time += Time.deltaTime;

		// Resetting time here makes motion start from the rest pose once UIGame exists.
		if( UIGame.Instance == null)
		{
			time = 0;
			return;
		}

		gameObject.transform.position = startPosition + new Vector3(moveVector.x * Mathf.Sin(time * moveSpeed), moveVector.y * Mathf.Sin(time * moveSpeed), moveVector.z * Mathf.Sin (time * moveSpeed));
		gameObject.transform.rotation = startRotation * Quaternion.AngleAxis(time * rotateSpeed, rotateVector);

		Camera useCam = null;

		if( MenuController.GetMode() == MenuController.MenuModes.mainMenu)
		{
			useCam = UIGame.Instance.Camera3D;
		}
		else
		{
			useCam = MenuController.GetMap3DCamera();
		}

		if( useCam != null)
		{
			// This overwrites the spin set above: a camera 10 units further along z than the
			// object gives a 5 degree tilt about x.
			gameObject.transform.rotation = startRotation * Quaternion.AngleAxis(0.5f*(useCam.transform.position.z - gameObject.transform.position.z), new Vector3(1,0,0));
		}
	}
}
