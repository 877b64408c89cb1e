using UnityEngine;

/// <summary>
/// A decaying camera shake: after ActivateShake, UpdateShake swings shakeOffset along shakeAngle (in
/// the view plane) at full strength for shakeHold seconds, then fades it out over the duration.
/// ResetShake sets the scales applied to later shakes and stops the current one.
/// </summary>
public sealed class CamShake
{
	// Swings per second.
	private const float Frequency = 12f;

	public float shakeAngle = 0f;
	public float shakeHold = 0f;
	public Vector3 shakeOffset = Vector3.zero;
	// World-space shake that the user builds from shakeOffset.
	public Vector3 vShake = Vector3.zero;

	private float durationScale = 1f;
	private float magnitudeScale = 1f;
	private float duration;
	private float magnitude;
	private float timer;
	private bool active;

	public void ActivateShake(float duration, float magnitude)
	{
		this.duration = duration * durationScale;
		this.magnitude = magnitude * magnitudeScale;
		shakeHold = this.duration * 0.25f;
		timer = 0f;
		active = this.duration > 0f;
	}

	public void ResetShake(float durationScale, float magnitudeScale)
	{
		this.durationScale = durationScale;
		this.magnitudeScale = magnitudeScale;
		active = false;
		timer = 0f;
		shakeOffset = Vector3.zero;
	}

	/// <summary>
	/// Moves the shake on by a frame; false (and no offset) once it is over.
	/// </summary>
	public bool UpdateShake()
	{
		if (!active)
		{
			shakeOffset = Vector3.zero;
			return false;
		}
		timer += Time.deltaTime;
		if (timer >= shakeHold + duration)
		{
			active = false;
			shakeOffset = Vector3.zero;
			return false;
		}
		float strength = timer < shakeHold ? magnitude : magnitude * (1f - (timer - shakeHold) / duration);
		float swing = Mathf.Sin(timer * Frequency * 2f * Mathf.PI) * strength;
		shakeOffset = new Vector3(Mathf.Cos(shakeAngle) * swing, Mathf.Sin(shakeAngle) * swing, 0f);
		return true;
	}
}
