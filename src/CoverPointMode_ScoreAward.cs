/*
 * Logic mode subclass whose Begin, Update and End hooks do nothing.
 */
using UnityEngine;

public sealed class CoverPointMode_ScoreAward : LogicMode
{
	public override void Begin(int prevMode)
	{
	}

	public override void Update()
	{
	}

	public override void End(int nextMode)
	{
	}
}
