/*
 * Idle mode that switches the HUD to its None mode on entry, but only when a HUD controller
 * instance is valid, and otherwise does nothing.
 */
using UnityEngine;

public class GameMode_None : GameLogicMode
{
	public GameMode_None(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}

	public override void Begin(int prevMode)
	{
		if (MonoSingletonAuto<GunSquadHUDController>.ValidInstance())
		{
			GunSquadHUDController.SetMode(GunSquadHUDController.HUDMode.None);
		}
	}
	
	public override void Update()
	{

	}

	public override void End(int nextMode)
	{
	
	}
}
