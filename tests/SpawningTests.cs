/*
 * Builds a mission's enemy decks from its buildings' deck sets and checks what spawners then make
 * of them. A shared constructor loads one deck set with a level 1 and a level 2 entry, and each
 * test builds on it. The deck tests cover several things: how deck text is read per building
 * level, how buffs change cards, how random decks deal their cards, and how building health turns
 * into kills. The spawner tests cover retrying on a missing deck, the cap on living enemies, and
 * how proxies of a group share out their locators.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A mission's enemy decks are built from its buildings' deck sets (with their buffs); spawners draw
// the next card of their deck and make the enemy, again after it has died, as often as allowed.
public class SpawningTests
{
	/// <summary>
	/// The grunt AI script gives a killed grunt a 0.2 second death before it is gone. The level 1
	/// set has two decks written as name=cards and one bare entry, "bad", which has no deck name.
	/// </summary>
	public SpawningTests()
	{
		LevelWorld.Boot();
		LevelWorld.AIScripts("[{'aiKey':'grunt','aiString':'death:deathTime=0.2'}]");
		LevelWorld.Feed(MonoSingletonAuto<EnemyManager>.Instance.LoadData, "EnemyDeckSets.JSON",
			"[{'deckSetID':'tower','decks':['grunts=grunt|H:50|AI:grunt;grunt|H:60|AI:grunt','bad','snipers=sniper|H:80']}," +
			"{'deckSetID':'tower:LVL2','decks':[' grunts = boss:brute|H:900 ; ']}]");
	}

	/// <summary>
	/// Maximum health of the enemy the spawner currently holds; it is only valid while an enemy
	/// exists.
	/// </summary>
	static int Health(EnemyBaseSpawn spawn)
	{
		return (int)spawn.enemyController.healthComponent.MaxHealth;
	}

	[Fact]
	public void BuildingDecksFromTheDeckSetsSpawnAtItsSpawner()
	{
		// The enemyDecks entries name a locator and a deck; the enemyDeckBuffs entry doubles the
		// health of the grunts deck.
		LevelWorld.Cards<BuildingCardDefinition>(new BuildingCardDefinition { friendlyID = "tower", cardType = "building", level = 1, deckSet = "tower",
			enemyDecks = new[] { "gate:grunts", "roof:snipers" }, enemyDeckBuffs = new[] { "grunts:H:+100%" } });
		MetaCard tower = new MetaCard { FID = "tower", X = new[] { 3 }, Y = new[] { 4 } };
		MissionDecks decks = LevelWorld.StartMission();
		MonoSingletonAuto<EnemyDeckManager>.Instance.BuildEnemyDecks(decks, new[] { tower });
		// Each deck name is prefixed with the building's first grid cell, X 3 and Y 4, so two
		// towers would not share decks.
		Assert.Equal(new[] { "##X3##Y4__grunts", "##X3##Y4__snipers" }, decks.AssetDeckNames().OrderBy(n => n));

		EnemyBaseSpawn gate = new GameObject("gate").AddComponent<EnemyBaseSpawn>();
		gate.enemyDeck = tower.TargetEnemyDeckName("grunts");
		// With one respawn the spawner makes two enemies in all: the first, and one after it dies.
		gate.respawnCount = 1;
		gate.respawnTime = 0.5f;
		PlayerLoop.RunFrame(0.1f);
		int first = Health(gate);
		LevelWorld.Shoot(gate.enemyController, 500);
		// After 0.4 seconds the killed grunt's 0.2 second death has run out, and its spawner holds
		// no enemy during the respawn wait.
		LevelWorld.Run(0.4f);
		Assert.True(gate.enemy == null);
		LevelWorld.Run(0.2f);
		// Each card of a round once, with the building's buff: 50 and 60 hit points doubled.
		Assert.Equal(new[] { 100, 120 }, new[] { first, Health(gate) }.OrderBy(h => h));

		// The second kill uses up the only respawn, so two seconds later no enemy has come back.
		LevelWorld.Shoot(gate.enemyController, 500);
		LevelWorld.Run(2f);
		Assert.True(gate.enemy == null);
	}

	[Fact]
	public void DeckSetsAreReadForTheBuildingLevel()
	{
		EnemyManager enemies = MonoSingletonAuto<EnemyManager>.Instance;
		// At level 2, the deck set with the ":LVL2" suffix applies. Spaces around the name and
		// cards are trimmed and the empty card after ";" is dropped. "boss:" keeps its own prefix
		// instead of taking "enemy".
		Assert.Equal(new[] { "boss:brute|H:900" }, enemies.GetTokenizedImportEnemyDeck("tower", "enemy", 2)["grunts"]);
		Dictionary<string, IList<string>> level1 = enemies.GetTokenizedImportEnemyDeck("tower", "enemy", 1);
		// The bare "bad" entry yields no deck, and a building with no deck set gives null, not an
		// empty map.
		Assert.Equal(new[] { "grunts", "snipers" }, level1.Keys);
		Assert.Equal(new[] { "enemy:sniper|H:80" }, level1["snipers"]);
		Assert.Null(enemies.GetTokenizedImportEnemyDeck("keep", "enemy", 1));
	}

	[Fact]
	public void RandomDecksDealEachCardOncePerRoundAndSingleUseCardsOnce()
	{
		EnemyCard once = new EnemyCard("enemy:c|H:3") { consumeCard = true };
		EnemyDeck deck = new EnemyDeck("d", new[] { new EnemyCard("enemy:a|H:1"), new EnemyCard("enemy:b|H:2"), once }, true);
		// A random deck deals each card once per round, so the three pulls of the first round are
		// a, b and c in some order.
		List<string> round1 = new List<string> { deck.PullCard().name, deck.PullCard().name, deck.PullCard().name };
		List<string> round2 = new List<string> { deck.PullCard().name, deck.PullCard().name };
		Assert.Equal(new[] { "a", "b", "c" }, round1.OrderBy(n => n));
		Assert.Equal(new[] { "a", "b" }, round2.OrderBy(n => n));
		// The single-use card c is gone after round 1, which leaves two cards. Its own hit points
		// are untouched.
		Assert.Equal(2, deck.Count);
		Assert.Equal(3, once.hitPoints);
		Assert.Null(new EnemyDeck("e", new string[0], true).PullCard());
	}

	[Fact]
	public void BuffsChangeTheirDecksCardsByLevel()
	{
		EnemyDeck deck = new EnemyDeck("##X1##Y2__grunts", new[] { "enemy:a|H:100|DPS:10|DPS2:20|AGG:5|FRQ:2" }, false);
		// A buff for another deck name, or for a stat the deck does not take, is refused.
		Assert.False(deck.TryApplyBuffCard(new EnemyBuffCard("snipers:H:#1")));
		Assert.False(deck.TryApplyBuffCard(new EnemyBuffCard("grunts:XP:+5")));
		// At buff level 3 the health change applied is -20%, so 100 becomes 80. +5 is added to
		// both damage values (10 to 15 and 20 to 25). "#50" sets aggression to 50, and "x" leaves
		// the fire rate at 2.
		Assert.True(deck.TryApplyBuffCard(new EnemyBuffCard("grunts:H:+10%,-20%|DPS:+5|AGG:#50|FRQ:x", 3)));
		EnemyCard card = deck.PullCard();
		Assert.Equal(80, card.hitPoints);
		Assert.Equal(new[] { 15f, 25f, 50f, 2f }, new[] { card.dps, card.dps2, card.aggression, card.fireRate });
		// 20 is the mean of the card's two buffed damage values, 15 and 25.
		Assert.Equal(20f, deck.AverageDPS());
	}

	[Fact]
	public void DecksCountTheKillsABuildingsHealthIsWorth()
	{
		// Cards of 50 and 30 hit points take 3 kills to be worth 100 health. A card with no H
		// value counts for none.
		Assert.Equal(3, new EnemyDeck("d", new[] { "enemy:a|H:50", "enemy:b|H:30" }, false).CardCountFromHealth(100));
		Assert.Equal(0, new EnemyDeck("d", new[] { "enemy:a" }, false).CardCountFromHealth(100));
	}

	[Fact]
	public void SpawnerRetriesUntilItsDeckHasCards()
	{
		MissionDecks decks = LevelWorld.StartMission();
		EnemyBaseSpawn spawn = new GameObject("late").AddComponent<EnemyBaseSpawn>();
		spawn.enemyDeck = "late";
		LevelWorld.Run(0.5f);
		// The deck does not exist yet, so the spawner has not spawned but keeps trying until the
		// deck is added.
		Assert.False(spawn.hasSpawned);
		decks.AddEnemyDeck("late", new EnemyDeck("late", new[] { "enemy:a|H:10" }, false));
		LevelWorld.Run(0.3f);
		Assert.True(spawn.enemy != null);
	}

	[Fact]
	public void SpawnersWaitWhileTwelveEnemiesLive()
	{
		List<EnemyBaseSpawn> spawns = new List<EnemyBaseSpawn>();
		for (int i = 0; i < 13; i++) {
			spawns.Add(LevelWorld.Spawner("d" + i, "enemy:grunt|H:10|AI:grunt"));
		}
		LevelWorld.Run(0.5f);
		// Only 12 of the 13 spawners get an enemy while twelve live.
		Assert.Equal(12, spawns.Count(s => s.enemy != null));
		LevelWorld.Shoot(spawns.First(s => s.enemy != null).enemyController, 50);
		LevelWorld.Run(0.5f);
		// The kill frees a place for the thirteenth spawner, so twelve are alive again and every
		// spawner has now spawned once.
		Assert.Equal(12, spawns.Count(s => s.enemy != null));
		Assert.True(spawns.All(s => s.hasSpawned));
	}

	[Fact]
	public void ProxySpawnersOfAGroupTakeDifferentActiveLocators()
	{
		MissionDecks decks = LevelWorld.StartMission();
		decks.AddEnemyDeck("east", new EnemyDeck("east", new[] { "enemy:e|H:10" }, false));
		decks.AddEnemyDeck("west", new EnemyDeck("west", new[] { "enemy:w|H:10" }, false));
		GameObject group = new GameObject("Group");
		Vector3[] places = { Vector3.right, Vector3.left, Vector3.up };
		string[] names = { "east", "west", "north" };
		for (int i = 0; i < 3; i++) {
			SpawnLocator locator = new GameObject(names[i]).AddComponent<SpawnLocator>();
			locator.enemyDeck = names[i];
			locator.transform.parent = group.transform;
			locator.transform.position = places[i];
			// The north locator stays inactive, so the two proxies can only take east and west.
			locator.gameObject.SetActive(i < 2);
		}
		List<EnemyProxySpawn> proxies = new List<EnemyProxySpawn>();
		for (int i = 0; i < 2; i++) {
			GameObject proxy = new GameObject("Proxy" + i);
			proxy.transform.parent = group.transform;
			proxy.AddComponent<ActionElement>();
			proxies.Add(proxy.AddComponent<EnemyProxySpawn>());
		}
		group.AddComponent<SpawnGroupController>().AttachToBuilding(null);
		PlayerLoop.RunFrame(0.1f);

		Assert.Equal(new[] { "e", "w" }, proxies.Select(p => p.enemy.name).OrderBy(n => n));
		foreach (EnemyProxySpawn proxy in proxies) {
			// Each proxy's enemy stands at its locator's position and comes from that locator's
			// deck.
			Assert.Equal(proxy.enemy.name == "e" ? Vector3.right : Vector3.left, proxy.enemy.transform.position);
		}
	}
}
