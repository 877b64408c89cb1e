/*
 * Plays short levels through LevelWorld in fixed frames of game time and checks how a level ends:
 * the squad dies, the clock runs out, or the player quits. It also checks the mission lookup, the
 * star thresholds and the medals that killed defenders drop. The constructor boots a fresh world
 * and feeds the AI scripts, giving squad members the squaddeath script with deathTime=0.5 and
 * grunts a death script. Tests that play a level call StartLevel first. It registers the squad
 * cards, starts the base test mission, loads a scene with one spawner per member, and runs half a
 * second until the level plays.
 */
using UnityEngine;
using Xunit;

// A level runs from its scene: the game controller starts it, the squad spawns from its reserved
// spawners, and the level ends when the squad is dead or the clock runs out (or the player quits).
public class LevelEndTests
{
	GunSquadGameController game;
	SquadController squad;

	public LevelEndTests()
	{
		LevelWorld.Boot();
		LevelWorld.AIScripts("[{'aiKey':'gs_squad_attacker','aiString':'squadhit squaddeath:deathTime=0.5'},{'aiKey':'grunt','aiString':'death'}]");
		game = MonoSingletonAuto<GunSquadGameController>.Instance;
		squad = MonoSingletonAuto<SquadController>.Instance;
	}

	void StartLevel(int squadSize)
	{
		LevelWorld.StartMission(squadSize);
		LevelWorld.LoadLevel(squadSize);
		LevelWorld.Run(0.5f);
		Assert.True(LevelController.IsLevelPlaying());
		Assert.Equal(GunSquadGameController.GameMode.Start, game.GetMode());
	}

	[Fact]
	public void LevelFailsOnceTheWholeSquadHasDied()
	{
		StartLevel(2);
		// After five seconds the mode has left Start, and the squad holds hero0 and hero1 in the
		// order their cards were selected.
		LevelWorld.Run(5f);
		Assert.NotEqual(GunSquadGameController.GameMode.Start, game.GetMode());
		Assert.Equal(new[] { "hero0", "hero1" }, squad.GetSquad().ConvertAll(m => m.MetaCard().IID.ToString()));

		// 1000 damage is far beyond the 100 hit points each member gets.
		LevelWorld.Shoot(squad.GetSquad()[0], 1000);
		LevelWorld.Run(0.6f);
		// The wait of 0.6 s goes past the 0.5 s death time, yet one member down is not a dead
		// squad.
		Assert.False(squad.IsSquadDead());

		LevelWorld.Shoot(squad.GetSquad()[1], 1000);
		LevelWorld.Run(0.2f);
		// The second kill ends the level within 0.2 s, with the squad-dead reason.
		Assert.Equal(GunSquadGameController.GameMode.Complete, game.GetMode());
		Assert.Equal(LevelController.LevelExitReason.missionFail_squadDead, LevelController.ExitReason);
		Assert.False(LevelController.IsLevelPlaying());
		// The end swaps the mission music for the fail music.
		Assert.False(Fabric.EventManager.Instance.IsEventActive("Music/Mission", null));
		Assert.True(Fabric.EventManager.Instance.IsEventActive("Music/Mission_Fail", null));

		// Ending the level again does not replace the exit reason recorded first.
		LevelController.EndLevel(LevelController.LevelExitReason.missionComplete);
		Assert.Equal(LevelController.LevelExitReason.missionFail_squadDead, LevelController.ExitReason);
	}

	[Fact]
	public void LevelTimesOutWhenItsClockRunsDown()
	{
		// The own-base test is timed like a raid, on real time: a paused game does not stop it.
		MetaConstsManager.metaConsts.pvpAttackTime = 3;
		// The clock is 3 seconds. After 1.8 s the remaining 1.2 s shows as "0:02". At 2.3 s there
		// is still no exit reason, and at 3.3 s the level has timed out.
		StartLevel(1);
		Time.timeScale = 0f;
		LevelWorld.Run(1.8f);
		Assert.Equal("0:02", MissionManager.GetLevelTimeAsString());
		LevelWorld.Run(0.5f);
		Assert.Equal(LevelController.LevelExitReason.none, LevelController.ExitReason);
		LevelWorld.Run(1f);
		Assert.Equal(GunSquadGameController.GameMode.Complete, game.GetMode());
		Assert.Equal(LevelController.LevelExitReason.missionFail_timeOut, LevelController.ExitReason);
	}

	[Fact]
	public void PausableClockStopsWithGameTime()
	{
		StartLevel(1);
		// 125 seconds shows as "2:05". The true flag makes this clock pausable, so with timeScale
		// at 0 it holds at "2:05". With timeScale at 1, one second brings it to "2:04" and one
		// second elapsed.
		MissionManager.SetLevelTime(125f, true);
		Time.timeScale = 0f;
		LevelWorld.Run(1f);
		Assert.Equal("2:05", MissionManager.GetLevelTimeAsString());
		Time.timeScale = 1f;
		LevelWorld.Run(1f);
		Assert.Equal("2:04", MissionManager.GetLevelTimeAsString());
		Assert.Equal(1f, MissionManager.MissionTimeElapsed(), 3);
	}

	[Fact]
	public void QuittingAbandonsTheLevelOrElseTheGame()
	{
		StartLevel(1);
		// With a level running, QuitGame abandons the level and does not ask the player loop to
		// quit.
		LevelController.QuitGame();
		Assert.Equal(LevelController.LevelExitReason.missionQuit, LevelController.ExitReason);
		Assert.False(PlayerLoop.QuitRequested);

		Object.Destroy(LevelController.Instance.gameObject);
		// The frame lets the Destroy take effect before QuitGame runs without a level controller.
		// This time the player loop is asked to quit.
		PlayerLoop.RunFrame(0.1f);
		LevelController.QuitGame();
		Assert.True(PlayerLoop.QuitRequested);
	}

	[Fact]
	public void UnknownMissionDoesNotStart()
	{
		bool error = false;
		// The callback has already run when RequestProceedMission returns, and it reports the
		// error.
		MonoSingletonAuto<MissionManager>.Instance.RequestProceedMission("nosuch", e => error = e);
		Assert.True(error);
		Assert.Null(MissionManager.ActiveMissionInstance);
	}

	[Fact]
	public void StarsCountTheDamageThresholdsReached()
	{
		MissionManager missions = MonoSingletonAuto<MissionManager>.Instance;
		MetaConstsManager.metaConsts.damageToStars = new[] { 25, 50, 75, 100 };
		// With thresholds 25, 50, 75 and 100, the damage values 24, 49, 74 and 100 give 0, 1, 2
		// and 3 stars.
		Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { missions.DamageToStars(24), missions.DamageToStars(49), missions.DamageToStars(74), missions.DamageToStars(100) });
		MetaConstsManager.metaConsts.damageToStars = null;
		// Without a threshold array, even 100 damage gives no stars.
		Assert.Equal(0, missions.DamageToStars(100));
	}

	[Fact]
	public void KilledDefendersDropMedalsByTheirHitPoints()
	{
		// 50 hit points make one medal, and the "elite:200" entry is paired with the elite enemy,
		// whose card uses the elite key.
		MetaConstsManager.metaConsts.hitPointsPerMedal = 50;
		MetaConstsManager.metaConsts.hitPointsToMedals = new[] { "elite:200" };
		// The medal prefab, kept (as an asset is) out of the running scene.
		GameObject assets = new GameObject("Assets");
		assets.SetActive(false);
		GameObject medal = new GameObject("Medal");
		medal.transform.parent = assets.transform;
		medal.AddComponent<RewardMedal>();
		UITextBlockCustom text = new GameObject("Value").AddComponent<UITextBlockCustom>();
		text.transform.parent = medal.transform;
		GameObject holder = new GameObject("Resources");
		// The holder is filled while inactive, so its prefab list is already set when it becomes
		// active and Unity runs its Awake.
		holder.SetActive(false);
		holder.AddComponent<GameResourceHolder>().enemyRewardPrefabs.Add(new AssetKeyValuePair { key = "Undefined", value = medal });
		holder.SetActive(true);

		EnemyBaseSpawn grunt = LevelWorld.Spawner("grunts", "enemy:grunt|H:160|AI:grunt");
		EnemyBaseSpawn elite = LevelWorld.Spawner("elites", "enemy:elite|H:500|AI:grunt");
		// One frame lets both spawners bring out their enemies before they are hit.
		PlayerLoop.RunFrame(0.1f);
		foreach (EnemyBaseSpawn spawn in new[] { grunt, elite }) {
			HitInfo hit = new HitInfo();
			hit.SetDamage(1000);
			spawn.enemyController.Hit(hit);
		}
		string[] values = System.Array.ConvertAll(Object.FindObjectsOfType<RewardMedal>(), m => m.GetComponentInChildren<UITextBlockCustom>().Text);
		// Of the two enemies, with 160 and 500 hit points, the medal texts must be "2" and "3"
		// between them. Empty texts are dropped, and the values are sorted so the order in which
		// objects were found does not matter.
		Assert.Equal(new[] { "2", "3" }, System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(values, v => v != null && v.Length > 0), v => v));
	}
}
