/*
 * Half-second mode that blends camera and squad route progress from 0 to 1, then hands over to
 * SectionPlay; if the squad dies at any point, the level ends instead.
 */
using UnityEngine;

public class GameMode_SectionAttackTransition : GameLogicMode
{
	private const float attackBlendTime = 0.5f;

	private float timer;

	public GameMode_SectionAttackTransition(GunSquadGameController gameCtrl)
	{
		this.gameCtrl = gameCtrl;
	}
	
	public override void Begin(int prevMode)
	{
		timer = 0;
	}

	public override void Update()
	{
		if (MonoSingletonAuto<SquadController>.Instance.IsSquadDead(false))
		{
			MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.Complete);
			LevelController.EndLevel(LevelController.LevelExitReason.missionFail_squadDead);
			return;
		}

		timer += Time.deltaTime;

		// The fraction is capped at 1, e.g. after 0.25 s it is 0.25 / 0.5 = 0.5.
		float fr = timer / attackBlendTime;
		fr = Mathf.Min(fr, 1.0f);

		gameCtrl.SetRouteProgress(fr);

		if (timer > attackBlendTime)
		{
			MonoSingletonAuto<GunSquadGameController>.Instance.SetMode(GunSquadGameController.GameMode.SectionPlay);
		}

		MissionManager.UpdateLevelTimer();
	}

	public override void End(int nextMode)
	{
	
	}
}
