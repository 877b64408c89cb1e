/*
 * Stores two floats that are always set as a pair; val clamps va to at least zero, while valraw
 * and syncval return va and vs unchanged.
 */
using UnityEngine;

public class CA
{
	private float va;

	private float vs;

	public CA(float c, float s)
	{
		va = c;
		vs = s;
	}

	public void Set(float c, float s)
	{
		va = c;
		vs = s;
	}

	public float val()
	{
		return Mathf.Max(va, 0f);
	}

	public float valraw()
	{
		return va;
	}

	public float syncval()
	{
		return vs;
	}
}
