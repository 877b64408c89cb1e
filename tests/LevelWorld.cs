using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// What the level tests share: the managers the boot makes, data files handed to the callbacks their
// managers queued (as ServerDataManager does when a file arrives), the player's own-base test
// mission, and the objects a level scene holds.
static class LevelWorld
{
	public const string BaseTest = "basetest";

	// A fresh world after the boot: managers made and started, a blank profile, tweak constants.
	public static void Boot()
	{
		PlayerLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
		ProjectGlobals.CreateManagers();
		PlayerLoop.RunFrame(0.01f);
		MetaConstsManager.metaConsts = new MetaConsts { missionUID_pvpBaseTest = BaseTest, pvpAttackTime = 60 };
		MonoSingletonAuto<MissionManager>.Instance.ClearMissionInstance();
		MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards.Clear();
		MonoSingletonAuto<ProfileManager>.Instance.ClearCards();
		Cards<BuildingCardDefinition>(new BuildingCardDefinition { friendlyID = "hq", cardType = "building" });
	}

	public static void Cards<T>(params CardDefinition[] defs) where T : CardDefinition
	{
		MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions<T>(defs);
	}

	// JSON written with single quotes.
	public static string Json(string text)
	{
		return text.Replace('\'', '"');
	}

	public static void Feed(Action loadData, string file, string json)
	{
		ServerDataManager sdm = MonoSingletonAuto<ServerDataManager>.Instance;
		sdm.ClearRequestedDataFiles();
		loadData();
		FieldInfo queue = typeof(ServerDataManager).GetField("dataFileQueue", BindingFlags.NonPublic | BindingFlags.Instance);
		((List<ServerDataManager.ServerDataFile>)queue.GetValue(sdm)).Find(f => f.fileName == file).del(Json(json));
	}

	public static void AIScripts(string json)
	{
		Feed(AIBrainManager.LoadData, "AIBehaviour.JSON", json);
	}

	// The own-base test mission, with a squad of the given size whose members have 100 hit points.
	public static MissionDecks StartMission(int squad = 0)
	{
		Cards<SquadCardDefinition>(new SquadCardDefinition { friendlyID = "hero", baseID = "hero", cardType = "squad", initialHitPoints = new[] { 100, 100 }, initialAttackPoints = new[] { 10, 10 }, hitPointsMod = 100, attackPointsMod = 100 });
		for (int i = 0; i < squad; i++) {
			MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards.Add(new MetaCard { FID = "hero", IID = (MetaID)("hero" + i) });
		}
		bool error = true;
		MonoSingletonAuto<MissionManager>.Instance.RequestProceedMission(BaseTest, e => error = e);
		Assert.False(error);
		return MissionManager.ActiveMissionInstance.MissionDecks;
	}

	// A spawner of the mission's deck, holding the given cards.
	public static EnemyBaseSpawn Spawner(string deck, params string[] cards)
	{
		MissionDecks decks = MissionManager.ActiveMissionInstance != null ? MissionManager.ActiveMissionInstance.MissionDecks : StartMission();
		decks.AddEnemyDeck(deck, new EnemyDeck(deck, cards, false));
		EnemyBaseSpawn spawn = new GameObject("Spawn_" + deck).AddComponent<EnemyBaseSpawn>();
		spawn.enemyDeck = deck;
		return spawn;
	}

	public static void Shoot(CharController target, float damage)
	{
		HitInfo hit = new HitInfo();
		hit.SetDamage(damage);
		hit.noXP = true;
		target.Hit(hit);
	}

	public static void Run(float seconds, float frame = 0.05f)
	{
		for (float t = 0f; t < seconds - 0.0001f; t += frame) {
			PlayerLoop.RunFrame(frame);
		}
	}

	static GameObject Camera(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<Camera>();
		return go;
	}

	// The level scene: its cameras, the squad's spawners (reserved in order, drawing from the squad
	// deck), the render settings and the level controller that starts the level.
	public static LevelController LoadLevel(int squadSpawners)
	{
		GameObject scene = new GameObject("LevelScene");
		scene.SetActive(false);
		LevelComponents components = scene.AddComponent<LevelComponents>();
		components.cameraViewMain = Camera("Main");
		components.cameraViewGame = Camera("Game");
		components.cameraViewScene = Camera("Scene");
		components.cameraViewSquad = Camera("Squad");
		components.cameraViewTransition = Camera("Transition");
		components.playerSpawners = new GameObject[squadSpawners];
		for (int i = 0; i < squadSpawners; i++) {
			PlayerBaseSpawn spawn = new GameObject("PlayerSpawn" + i).AddComponent<PlayerBaseSpawn>();
			spawn.initialReservationId = (RouteHandler.ReservationId)(i + 1);
			spawn.enemyDeck = "squad";
			spawn.gameObject.SetActive(false);
			components.playerSpawners[i] = spawn.gameObject;
		}
		scene.AddComponent<RenderSettingsController>();
		scene.SetActive(true);
		return new GameObject("Level").AddComponent<LevelController>();
	}
}
