/*
 * Shows the first-play tutorial dialog and moves to SectionTransition once it closes or fails to
 * open; pressing A meanwhile triggers the dialog's click, and leaving the mode closes it.
 */
using UnityEngine;

public class GameMode_Tutorial : GameLogicMode
{
	private GameTutorialDialog dialog = null;

	public GameMode_Tutorial(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}
	
	public override void Begin(int prevMode)
	{
		dialog = GameTutorialDialog.OpenFirstPlay();
	}
	
	public override void Update()
	{
		if (dialog == null || dialog.IsActiveV() == false)
		{
			MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.SectionTransition);
		}
		else if (AIBrain.PressDown(AIBrain.E_Buttons.A))
		{
			dialog.DoOnClick();
		}
	}
	
	public override void End(int nextMode)
	{
		GameTutorialDialog.CloseTutorialDialog();
	}
}
