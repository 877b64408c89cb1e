/*
 * Slides the object along direction in local space each frame and snaps it back to startPosition
 * once any axis passes the cutoff.
 */
using UnityEngine;

public sealed class MeshMover : MonoBehaviour
{
	public Vector3 direction = new Vector3();
	public Vector3 cutoffPosition = new Vector3();
	public Vector3 startPosition = new Vector3();
	public bool    clampDeltaTime = false;

	//=========================================================================
	//=========================================================================
	void Start()
	{
	}
	
	//=========================================================================
	//=========================================================================
	void Update()
	{
		float deltaTime = Time.deltaTime;
		// Caps a single step at 0.05 s, so a long frame moves the object only a bounded distance.
		if (clampDeltaTime)
			deltaTime = Mathf.Min(deltaTime, 0.05f);

		Vector3 pos = transform.localPosition;
		pos += direction * deltaTime;

		// Only passing the cutoff on the positive side triggers a reset. With direction (0,2,0),
		// cutoff y 10 and a start at y 0, the reset comes after 5 s.
		if (pos.x > cutoffPosition.x || pos.y > cutoffPosition.y || pos.z > cutoffPosition.z)
		{
			pos = startPosition;
		}

		transform.localPosition = pos;
	}
}
