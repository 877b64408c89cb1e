/*
 * Adds a looping bob cycle on top of the Fader blend. SetScalarsFromGroundSpeed smooths the given
 * speed and interpolates a piecewise-linear table to get timeScalar and bobScalar. Update then
 * advances a 0..1 timer by timeScalar each frame. The two scale vectors are static constants
 * exposed read-only.
 */
using System;

using UnityEngine;

public class CameraBobFader : Fader
{
	public CameraBobFader()
	{
		timer = 0f;
		timeScalar = 1f;
		bobScalar = 1f;
		prevGroundSpeed = 0f;
	}

	public float Timer
	{
		get
		{
			return timer;
		}
		set
		{
			timer = value;
		}
	}

	public float TimeScalar
	{
		get
		{
			return timeScalar;
		}
		set
		{
			timeScalar = value;
		}
	}

	public float BobScalar
	{
		get
		{
			return bobScalar;
		}
		set
		{
			bobScalar = value;
		}
	}

	public Vector3 SpineScale
	{
		get
		{
			return spineScale;
		}
	}

	public Vector3 CameraScale
	{
		get
		{
			return cameraScale;
		}
	}

	/// <summary>
	/// Meant to be called once per frame: the speed first moves 10% of the way from the previous
	/// smoothed value, so a jump from 0 to 6 gives 0.6 on the first call. The table is then walked
	/// pairwise until the smoothed speed is at or below an entry's speed. For example, 4.5 lies
	/// between 3 and 6, so alpha is 0.5, giving timeScalar 0.875 and bobScalar 0.75.
	/// </summary>
	public void SetScalarsFromGroundSpeed(float groundSpeed)
	{
		// Fewer than two entries leave no interval to interpolate, so both scalars are set to
		// zero.
		if (speedMapping.Length < 2)
		{
			timeScalar = 0f;
			bobScalar = 0f;
			return;
		}
		groundSpeed = Mathf.Lerp(prevGroundSpeed, groundSpeed, 0.1f);
		prevGroundSpeed = groundSpeed;
		int i = 0;
		SpeedMapping fromMapping = speedMapping[i++];
		while (true)
		{
			SpeedMapping toMapping = speedMapping[i];
			// A negative groundSpeed marks the end of the table; faster speeds hold the last real
			// entry's values, so a speed of 8 gives 1 and 1.
			if (toMapping.groundSpeed < 0f)
			{
				timeScalar = fromMapping.timeScalar;
				bobScalar = fromMapping.bobScalar;
				break;
			}
			// Skipping entries with equal speeds avoids a divide by zero. A speed below the first
			// entry gives a negative alpha, which is clamped to 0.
			if (groundSpeed <= toMapping.groundSpeed && toMapping.groundSpeed != fromMapping.groundSpeed)
			{
				float alpha = (groundSpeed - fromMapping.groundSpeed) / (toMapping.groundSpeed - fromMapping.groundSpeed);
				alpha = ZALVATIA.Math.Limit(alpha, 0f, 1f);
				timeScalar = Mathf.Lerp(fromMapping.timeScalar, toMapping.timeScalar, alpha);
				bobScalar = Mathf.Lerp(fromMapping.bobScalar, toMapping.bobScalar, alpha);
				break;
			}
			fromMapping = toMapping;
			i++;
		}
	}

	public override void Update()
	{
		base.Update();

		// Subtracting 1 rather than resetting keeps the overshoot, so the cycle phase stays
		// continuous across the wrap.
		timer += timeScalar * Time.deltaTime;
		if (timer > 1f)
		{
			timer -= 1f;
		}

		return;
	}

	protected struct SpeedMapping
	{
		public SpeedMapping(float p1, float p2, float p3)
		{
			groundSpeed = p1;
			timeScalar = p2;
			bobScalar = p3;
			return;
		}

		public float groundSpeed;
		public float timeScalar;
		public float bobScalar;
	}

	protected float timer;
	protected float maxGroundSpeed = 0f;
	protected float timeScalar;
	protected float bobScalar;
	protected float prevGroundSpeed;
	/// <summary>
	/// Rows are groundSpeed, timeScalar, bobScalar in ascending speed order, ending with a negative
	/// sentinel row.
	/// </summary>
	protected static CameraBobFader.SpeedMapping[] speedMapping = new CameraBobFader.SpeedMapping[]
	{
		new CameraBobFader.SpeedMapping(0f, 0f, 0f),
		new CameraBobFader.SpeedMapping(3f, 0.75f, 0.5f),
		new CameraBobFader.SpeedMapping(6f, 1f, 1f),
		new CameraBobFader.SpeedMapping(-1f, -1f, -1f)
	};

	protected static Vector3 spineScale = new Vector3(0.02f, 0.04f, 0f);
	protected static Vector3 cameraScale = new Vector3(0.006f, 0.003f, 0f);
}
