/*
 * A Fader that also stores a Vector3 target alongside its fade value.
 */
using UnityEngine;

public class LookAtTargetFader : Fader
{
	public LookAtTargetFader()
	{
		target = Vector3.zero;
	}

	public Vector3 Target
	{
		get
		{
			return target;
		}
		set
		{
			target = value;
		}
	}

	protected Vector3 target;
}
