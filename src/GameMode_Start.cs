/*
 * Sets up a level, then waits at least five seconds before play. Begin creates the squad,
 * initialises the route sections and places the first intro prefab at the current cell's ground.
 * It also resets the camera, HUD, render settings, enemy list and quality, sets the level time
 * limit, and starts mission music and ambience. Update counts down until the camera has left Proxy
 * mode. It then either steps to the next section and transitions, going through Tutorial on
 * onboarding level 1, or enters SectionPlay while the current section still has work.
 */
using UnityEngine;
using Fabric;

public class GameMode_Start : GameLogicMode
{
	float timer;

	public GameMode_Start(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}
	
	public override void Begin(int prevMode)
	{
		// The squad must exist before InitRouteSection, because that call initialises every
		// member's route handler.
		MonoSingletonAuto<SquadController>.Instance.CreateSquad();
	
		gameCtrl.InitRouteSection();

		if (MonoSingleton<GameResourceHolder>.Instance && MonoSingleton<GameResourceHolder>.Instance.introPrefabs.Count > 0)
		{
			Transform berthPosition = MonoSingletonAuto<GunSquadGameController>.Instance.CurrentGridCellGroundTransform();

			if (berthPosition != null)
			{
				Vector3 pos = berthPosition.position;
				Quaternion rot = berthPosition.rotation;
				RouteSection rs = gameCtrl.GetRouteSection(0);
				if (rs != null)
				{
					// Faces the intro along the first section's positioner, whose rot is in
					// radians and is turned into degrees around Y.
					rot = Quaternion.Euler(0, rs.positioner.rot * Mathf.Rad2Deg, 0);
				}

				Object.Instantiate(MonoSingleton<GameResourceHolder>.Instance.introPrefabs[0], pos, rot);
			}
		}
		
		timer = 5.0f;

		CameraManager.ResetMode(MonoSingletonAuto<GunSquadSettings>.Instance.CameraMode);

		GunSquadHUDController.SetMode(GunSquadHUDController.HUDMode.Game);

		RenderSettingsComponent.Mode renderMode = MonoSingletonAuto<LevelBuilder>.Instance.GetRequiredRenderSettingsMode();
		MonoSingleton<RenderSettingsController>.Instance.SetRenderSettingsMode(renderMode, false);

		EnemyManager.ClearEnemyList();

		QualitySettings.shadowDistance = 50.0f;
		Shader.globalMaximumLOD = 200;

		// PVP sessions use the remaining attack time and the PVP base test mission uses the
		// configured attack time; any other mission gets 180 seconds, and only that branch passes
		// true.
		if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen() == true)
		{
			MissionManager.SetLevelTime(MonoSingletonAuto<PVPManager>.Instance.GetPVPRemainingAttackTime(), false);
		}
		else if (MissionManager.ActiveMissionInstance != null && MissionManager.ActiveMissionInstance.missionUID == MetaConstsManager.metaConsts.missionUID_pvpBaseTest)
		{
			MissionManager.SetLevelTime(MetaConstsManager.metaConsts.pvpAttackTime, false);
		}
		else
		{
			MissionManager.SetLevelTime(180, true);
		}

		// Play the mission music
		Fabric.EventManager.Instance.PostEvent("Music/Mission", EventAction.StopAll);
		Fabric.EventManager.Instance.PostEvent("Music/Mission");

		Fabric.EventManager.Instance.PostEvent("Amb/Island");
	}

	public override void Update()
	{
		timer -= Time.deltaTime;
		
		// The countdown must pass zero and the camera must be out of Proxy mode; the level timer
		// still updates while waiting.
		if (timer < 0 && CameraManager.GetMode() != CameraManager.CameraMode.Proxy)
		{
			if (gameCtrl.SectionFinished() == true)
			{
				gameCtrl.StepRouteSection();

				if(HUD_UI2D.onBoardingLevel != 1)
					MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.SectionTransition);
				else
					MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.Tutorial);
			}
			else
			{
				MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.SectionPlay);
			}
		}

		MissionManager.UpdateLevelTimer();
	}

	public override void End(int nextMode)
	{
		// Squad controllers are refreshed on leaving Start, whichever mode comes next.
		MonoSingletonAuto<SquadController>.Instance.RefreshSquadControllers(true);
	}
}
