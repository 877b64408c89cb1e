/*
 * Editor mode that only sets the shadow draw distance to 150 on entry; its update and exit do
 * nothing.
 */
using UnityEngine;

public class GameMode_Editor : GameLogicMode
{
	public GameMode_Editor(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}

	public override void Begin(int prevMode)
	{
		QualitySettings.shadowDistance = 150.0f;
	}
	
	public override void Update()
	{

	}

	public override void End(int nextMode)
	{
	
	}
}
