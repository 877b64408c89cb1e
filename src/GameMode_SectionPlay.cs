using UnityEngine;

/// <summary>
/// The fight at one building of the route: the section's building is woken and attacked; when it
/// falls the game moves to the next attack of the section, to the next section, or, after the
/// last building of the route, completes the mission. A dead squad fails it.
/// </summary>
public class GameMode_SectionPlay : GameLogicMode
{
	public GameMode_SectionPlay(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}

	public override void Begin(int prevMode)
	{
		gameCtrl.SetRouteProgress(1.0f);
		gameCtrl.ActivateAttack();
	}

	public override void Update()
	{
		if (MonoSingletonAuto<SquadController>.Instance.IsSquadDead(false))
		{
			gameCtrl.SetMode(GunSquadGameController.GameMode.Complete);
			LevelController.EndLevel(LevelController.LevelExitReason.missionFail_squadDead);
			return;
		}

		gameCtrl.ActivateAttack();

		BuildingController building = gameCtrl.GetSectionBuilding(false);
		bool attackDone = building == null || building.Destroyed;
		if (attackDone)
		{
			if (gameCtrl.GameFinished())
			{
				gameCtrl.SetMode(GunSquadGameController.GameMode.Complete);
				LevelController.EndLevel(LevelController.LevelExitReason.missionComplete);
				return;
			}

			if (gameCtrl.SectionFinished())
			{
				gameCtrl.StepRouteSection();
				gameCtrl.SetMode(GunSquadGameController.GameMode.SectionTransition);
			}
			else
			{
				gameCtrl.StepRouteSectionAttackIndex();
				gameCtrl.SetMode(GunSquadGameController.GameMode.SectionAttackTransition);
			}
			return;
		}

		MissionManager.UpdateLevelTimer();
	}

	public override void End(int nextMode)
	{
		gameCtrl.SetActiveBuilding(null);
	}
}
