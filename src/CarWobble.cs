using UnityEngine;

/// <summary>
/// Rocks a car on its springs when it is shot (the "WobbleCar" message HitInfoCarRedirector
/// sends): a tilt away from the hit that dies down over time. Cleared wobbleActive turns it off.
/// </summary>
public class CarWobble : MonoBehaviour
{
	public bool wobbleActive = true;
	private const float maxAngle = 4f;
	private const float frequency = 12f;
	private const float damping = 3f;

	private Quaternion restRotation;
	private Vector3 axis = Vector3.right;
	private float amplitude;
	private float time;

	private void Start()
	{
		restRotation = transform.localRotation;
	}

	public void WobbleCar(HitInfo hitInfo)
	{
		if (!wobbleActive)
		{
			return;
		}

		// Tilts about the horizontal axis across the line from the hit to the car.
		Vector3 away = transform.position - hitInfo.hitPoint;
		away.y = 0f;
		if (away.sqrMagnitude > 0.0001f)
		{
			axis = transform.InverseTransformDirection(Vector3.Cross(Vector3.up, away.normalized));
		}
		amplitude = maxAngle;
		time = 0f;
	}

	private void Update()
	{
		if (amplitude <= 0f)
		{
			return;
		}

		if (!wobbleActive)
		{
			amplitude = 0f;
			transform.localRotation = restRotation;
			return;
		}

		time += Time.deltaTime;
		float current = amplitude * (float)System.Math.Exp(-damping * time);
		if (current < 0.01f)
		{
			amplitude = 0f;
			transform.localRotation = restRotation;
			return;
		}
		transform.localRotation = restRotation * Quaternion.AngleAxis(current * Mathf.Sin(time * frequency), axis);
	}
}
