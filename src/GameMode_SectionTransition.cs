/*
 * Moves the camera to the next route section, runs the squad on, then hands over to SectionPlay.
 * Begin applies the section building's boosts and sizes the camera move from the section path
 * length. It also stops squad run-on and picks Shooter camera when the route is still at its start
 * pier, or FollowRoute otherwise. Update eases the camera along the section. Once the camera has
 * nearly arrived with little lag, Update switches to Shooter view, starts the run-on and posts
 * audio and the next-stage HUD, all once. Squad death ends the level at any point.
 */
using UnityEngine;
using ZALVATIA;
using Fabric;

public class GameMode_SectionTransition : GameLogicMode
{
	/// <summary>
	/// Elapsed and total time for the eased camera move; Begin recomputes timer1Max from the
	/// section length.
	/// </summary>
	float timer1;
	float timer1Max;

	float timer2;
	float timer2Max;

	EaseValue ease = new EaseValue();

	/// <summary>
	/// Makes the run-on, its audio and the HUD message fire once per transition.
	/// </summary>
	bool squadRunOnTriggered = false;
	/// <summary>
	/// Whether members start their run-on offset from the camera; false at the pier, where the
	/// camera is already in Shooter view.
	/// </summary>
	bool squadRunOnOffCamera = true;

	public GameMode_SectionTransition(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}
	
	public override void Begin(int prevMode)
	{
		timer1 = 0;
		timer1Max = 1.0f;
		
		BuildingController activeBuilding = gameCtrl.GetSectionBuilding();
		if (activeBuilding)
		{
			activeBuilding.ApplyBoosts();
			activeBuilding.SetBoostEffects();
		}
		
		RouteHandler rh = gameCtrl.CameraRouteHandler;
		if (rh != null)
		{
			float sectionLength = rh.GetSectionPathLength();
			if (sectionLength > 0)
			{
				// 15 units = .5s, 90 units == 1.0s. make it linear.

				float minTime = 0.50f;
				float maxTime = 1.00f;

				float minLen = 15f;
				float maxLen = 90f;
				
				if (ProjectGlobals.testShooty)
				{
					minTime *= 2.0f;
					maxTime *= 2.0f;
				}
				
				// Worked example: a 52.5-unit section gives blend (52.5 - 15) / 75 = 0.5, so
				// timer1Max = 0.5 + 0.5 * 0.5 = 0.75 s, or 1.5 s when testShooty doubles both
				// times; the length is limited to the 15–90 range first.
				sectionLength = Math.Limit(sectionLength, minLen, maxLen);
				float sectionBlend = (sectionLength - minLen) / (maxLen - minLen);
				timer1Max = minTime + ((maxTime - minTime) * sectionBlend);
			}
		}

		timer2 = 0;
		timer2Max = 1.0f;

		ease.SetType(EasingFunctions.EaseType.QuadEaseInOut);

		squadRunOnTriggered = false;
		gameCtrl.SetSquadRunOn(false, false);
		
		BuildingController nextBuilding;
		// At the pier the camera goes straight to the next building's shooter view, and members
		// later run on without the camera offset.
		bool beforePier = gameCtrl.IsCurrentRouteSectionAtPier(out nextBuilding);
		if (beforePier == true && nextBuilding != null)
		{
			MonoSingletonAuto<CameraManager>.Instance.ShooterCameraMode = nextBuilding.GetCameraViewType();
			CameraManager.SetMode(CameraManager.CameraMode.Shooter);
			squadRunOnOffCamera = false;
		}
		else
		{
			CameraManager.SetMode(CameraManager.CameraMode.FollowRoute);
			squadRunOnOffCamera = true;
		}
	}

	public override void Update()
	{
		if (MonoSingletonAuto<SquadController>.Instance.IsSquadDead(false))
		{
			MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.Complete);
			LevelController.EndLevel(LevelController.LevelExitReason.missionFail_squadDead);
			return;
		}

		// Once timer1 reaches timer1Max, the camera blend stays at its final value and this block
		// stops running.
		if (timer1 < timer1Max)
		{
			timer1 += Time.deltaTime;
			timer1 = Mathf.Min(timer1, timer1Max);
			
			float fr = ease.Calculate(timer1, timer1Max);
			fr = Math.Limit(fr, 0, 1);
			gameCtrl.SetRouteProgressCamera(fr);
		}

		float disttotarg = gameCtrl.CameraRouteHandler.GetDistanceToTargetPositioner();
		float lagDist = MonoSingletonAuto<CameraManager>.Instance.GetLagDistance();

		// Needs both the route target distance under 0.5 and the camera lag under 0.25; the flag
		// stops this from repeating in later frames.
		if (disttotarg < 0.5f && lagDist < 0.25f && squadRunOnTriggered == false)
		{
			BuildingController activeBuilding = gameCtrl.GetSectionBuilding();
			if (activeBuilding != null)
			{
				MonoSingletonAuto<CameraManager>.Instance.ShooterCameraMode = activeBuilding.GetCameraViewType();
				CameraManager.SetMode(CameraManager.CameraMode.Shooter);
			}

			gameCtrl.SetSquadRunOn(true, squadRunOnOffCamera);
			Fabric.EventManager.Instance.PostEvent("CS/Charge");

			if (activeBuilding != null)
			{
				// Reaching the home base swaps the mission music for the final-stage track.
				if (activeBuilding.BuildingSubType() == BuildingCardDefinition.buildingSubTypeHomeBase)
				{
					Fabric.EventManager.Instance.PostEvent("Music/Mission_FinalStage", EventAction.StopAll);
					Fabric.EventManager.Instance.PostEvent("Music/Mission_FinalStage");

					Fabric.EventManager.Instance.PostEvent("Music/Mission", EventAction.StopSound);
				}

				HUD_UI2D.ShowNextStage(activeBuilding.BuildingSubType(), activeBuilding);
			}

			squadRunOnTriggered = true;
		}

		// SquadRunOnFinished returns true as written, so SectionPlay starts in the same frame the
		// run-on is triggered.
		if (squadRunOnTriggered && gameCtrl.SquadRunOnFinished())
		{
			MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.SectionPlay);
		}

		MissionManager.UpdateLevelTimer();
	}

	public override void End(int nextMode)
	{

	}
}
