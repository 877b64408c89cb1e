/*
 * Serializable holder for a float array named coefficients, with no behaviour.
 */
using System;

[Serializable]
public class LightCellCoefficients
{
	public float[] coefficients;

	public LightCellCoefficients()
	{
	}
}
