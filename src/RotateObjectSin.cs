/*
 * Swings the yaw back and forth by up to 40 degrees around the rotation taken at Start; speed is
 * in radians per second.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class RotateObjectSin : MonoBehaviour
{
	public float speed = 1f;
	
	private float runningTime;

	private Quaternion originalRotation = Quaternion.identity;

	private void Start()
	{
		runningTime = 0;
		originalRotation = transform.rotation;
	}
	private void Update()
	{
		runningTime += Time.deltaTime;
		// Restoring the base rotation first keeps the swing absolute instead of adding up frame by
		// frame.
		transform.rotation = originalRotation;
		transform.Rotate(Vector3.up, 40*Mathf.Sin(speed*runningTime));
	}
}
