using UnityEngine;
using Fabric;

/// <summary>
/// The mission is over: the HUD is put away, the mission music gives way to the win or fail
/// music, and the game waits here while the level exits.
/// </summary>
public class GameMode_Complete : GameLogicMode
{
	private bool resultMusicPlayed;

	public GameMode_Complete(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}

	public override void Begin(int prevMode)
	{
		gameCtrl.SetSquadRunOn(false, false);
		gameCtrl.SetActiveBuilding(null);

		if (MonoSingletonAuto<GunSquadHUDController>.ValidInstance())
		{
			GunSquadHUDController.SetMode(GunSquadHUDController.HUDMode.None);
		}

		Fabric.EventManager.Instance.PostEvent("Music/Mission", EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_FinalStage", EventAction.StopSound);
		resultMusicPlayed = false;
	}

	/// <summary>
	/// Callers switch to this mode just before ending the level, so the result is known from the
	/// next update on.
	/// </summary>
	public override void Update()
	{
		if (!resultMusicPlayed && LevelController.ExitReason != LevelController.LevelExitReason.none)
		{
			bool won = LevelController.ExitReason == LevelController.LevelExitReason.missionComplete;
			Fabric.EventManager.Instance.PostEvent(won ? "Music/Mission_Complete" : "Music/Mission_Fail");
			resultMusicPlayed = true;
		}
	}

	public override void End(int nextMode)
	{
	}
}
