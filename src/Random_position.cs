using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Each time the object is enabled, it is placed at a random local offset within plus or minus
/// randomOffset on each axis and given a random yaw.
/// </summary>
public sealed class Random_position : MonoBehaviour
{
	public float randomOffsetX = 1f;
	public float randomOffsetY = 1f;
	public float randomOffsetZ = 1f;
	private void OnEnable()
	{
		base.transform.localPosition = new Vector3(UnityEngine.Random.Range(this.randomOffsetX, -this.randomOffsetX), UnityEngine.Random.Range(this.randomOffsetY, -this.randomOffsetY), UnityEngine.Random.Range(this.randomOffsetZ, -this.randomOffsetZ));
		// The int overload excludes 360, so yaw is a whole degree from 0 to 359.
		base.transform.localEulerAngles = new Vector3(0f, UnityEngine.Random.Range(0, 360), 0f);
	}
}
