/*
 * Empty logic mode, registered as mode 1 so an inactive action runs no logic.
 */
using UnityEngine;

public class ALM_Inactive : LogicMode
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
