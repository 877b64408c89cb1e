/*
 * Acts as the server side of data loading. A manager's LoadData queues a request for a named file
 * in ServerDataManager's private dataFileQueue. DataFile finds that entry by reflection, removes
 * it and calls its callback with the given JSON. Message wraps a payload as a server line and
 * passes it to ProfileManager.HandleMessages; Cards uses it to send card lists. CardsAndConsts
 * shows the order the queue needs: each LoadData comes before the DataFile that answers it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// Hands data files and server messages to the game the way ServerDataManager hands them on, for
// the tests of jobs that run without the game server.
static class GameFeed
{
	// A fresh engine world, an empty data folder and an empty data file queue.
	public static void Reset()
	{
		// Each reset points GAME_DATA_PATH at a new, not yet created folder under the temp path,
		// so no test reads another's saved files.
		PlayerLoop.Reset();
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
		MonoSingletonAuto<ServerDataManager>.Instance.ClearRequestedDataFiles();
	}

	// Answers the queued request for the data file name with json, as DrainRequestedDataFiles does.
	public static void DataFile(string name, string json)
	{
		// dataFileQueue is private, so it is read by reflection; the name must match the field in
		// ServerDataManager.
		FieldInfo field = typeof(ServerDataManager).GetField("dataFileQueue", BindingFlags.Instance | BindingFlags.NonPublic);
		List<ServerDataManager.ServerDataFile> queue = (List<ServerDataManager.ServerDataFile>)field.GetValue(MonoSingletonAuto<ServerDataManager>.Instance);
		// Only the first queued request with that name is answered; with none, the test fails here
		// rather than silently loading nothing.
		ServerDataManager.ServerDataFile file = queue.Find(f => f.fileName == name);
		if (file == null)
		{
			throw new InvalidOperationException("no request for " + name);
		}
		// The entry is taken off before its callback runs, so the same request cannot be answered
		// twice.
		queue.Remove(file);
		file.del(json);
	}

	// The card definitions and meta constants, loaded by their managers.
	public static void CardsAndConsts(string tweaks)
	{
		// Cards load before constants, and ConcreteABTests is called only once the tweak file has
		// been handed in. The tweak file's name comes from ProfileManager rather than a fixed
		// string.
		MonoSingletonAuto<CardDefinitionManager>.Instance.LoadData();
		DataFile("AllTheCards2.JSON", AllTheCards);
		MetaConstsManager.LoadData();
		DataFile(MonoSingletonAuto<ProfileManager>.Instance.CreateTweakFileName(), tweaks);
		MetaConstsManager.ConcreteABTests();
	}

	// The server's card list message, each card in the "J" form that AddCard reads.
	public static void Cards(params string[] cards)
	{
		// Each card becomes an object with the card under "J"; for example, Cards("x") sends the
		// payload [{"J":"x"}], and no cards sends [].
		List<string> wrapped = new List<string>();
		foreach (string card in cards)
		{
			wrapped.Add(LitJson.JsonMapper.ToJson(new Dictionary<string, string> { { "J", card } }));
		}
		Message(MetaMessageResponseID.ResponseCards, "[" + string.Join(",", wrapped) + "]");
	}

	public static void Message(MetaMessageResponseID id, string dataObject)
	{
		// The message id goes under CID as an int and the payload under DataObject as a string.
		LitJson.JsonData line = new LitJson.JsonData();
		line["CID"] = (int)id;
		line["DataObject"] = dataObject;
		MonoSingletonAuto<ProfileManager>.Instance.HandleMessages(line);
	}

	// A server time that many seconds from now.
	public static string At(double seconds)
	{
		// Round-trip "o" format in UTC; a negative count gives a time in the past.
		return DateTime.UtcNow.AddSeconds(seconds).ToString("o");
	}

	/// <summary>
	/// A small catalogue whose cards link through baseID and levelUpID, with costs, requirements
	/// and rewards written as "card:amount" strings.
	/// </summary>
	public const string AllTheCards = """
{
"heroCardDefinitions":[{"friendlyID":"heroCommander_1","cardType":"hero","level":1},{"friendlyID":"heroCommander_3","cardType":"hero","level":3}],
"squadCardDefinitions":[
{"friendlyID":"squadRifle","cardType":"squad","baseID":"squadRifle","initialHitPoints":[100,300],"initialAttackPoints":[20,40],"initialWeapon":["weaponRifle"],"validBuffs":["buffDamage","buffHealth"]},
{"friendlyID":"squadRifle_1_1","cardType":"squad","baseID":"squadRifle","rank":1,"level":1,"levelUpID":"squadRifle_1_2","levelUpCost":["commodityGold:250"],"levelUpTime":1800,"hitPointsMod":150,"attackPointsMod":100},
{"friendlyID":"squadRifle_1_2","cardType":"squad","baseID":"squadRifle","rank":1,"level":2,"levelUpID":"squadRifle_2_1"},
{"friendlyID":"squadRifle_2_1","cardType":"squad","baseID":"squadRifle","rank":2,"level":1,"levelUpID":"squadRifle_1_1"}],
"commodityCardDefinitions":[{"friendlyID":"commodityGold","cardType":"commodity"},{"friendlyID":"commodityOil","cardType":"commodity"},{"friendlyID":"commodityGem","cardType":"commodity"}],
"buildingCardDefinitions":[
{"friendlyID":"buildingHQ","cardType":"building","name":"BNAME_HQ","level":0},
{"friendlyID":"buildingHQ_1","cardType":"building","baseID":"buildingHQ","name":"BNAME_HQ","level":1,"buildingSubType":"HomeBase","levelUpID":"buildingHQ_2","levelUpCost":["commodityGold:1000"],"levelUpTime":3600},
{"friendlyID":"buildingHQ_2","cardType":"building","baseID":"buildingHQ","name":"BNAME_HQ","level":2,"buildingSubType":"HomeBase"},
{"friendlyID":"buildingGoldMine","cardType":"building","level":0,"buildingLimit":["1:1","2:3"]},
{"friendlyID":"buildingGoldMine_1","cardType":"building","baseID":"buildingGoldMine","name":"BNAME_Mine","level":1,"levelUpID":"buildingGoldMine_2","levelUpCost":["commodityGold:250","commodityOil:50"],"levelUpTime":1800,"levelUpReward":["commodityXP:5"],"produceFID":"commodityGold","produceRate":240,"produceCap":100},
{"friendlyID":"buildingGoldMine_2","cardType":"building","baseID":"buildingGoldMine","name":"BNAME_Mine","level":2,"levelUpID":"buildingGoldMine_3","requirements":["buildingHQ:2"],"produceFID":""},
{"friendlyID":"buildingGoldMine_3","cardType":"building","baseID":"buildingGoldMine","level":3},
{"friendlyID":"buildingBarracks_1","cardType":"building","baseID":"buildingBarracks","level":1,"levelUpID":"buildingHQ_2","requirements":["heroLevel:3"]}],
"placementCardDefinitions":[{"friendlyID":"placementTree","cardType":"placement"}],
"islandCardDefinitions":[{"friendlyID":"islandHome","cardType":"island"}],
"collectionCardDefinitions":[{"friendlyID":"collectionMedals","cardType":"collection"}],
"miscCardDefinitions":[{"friendlyID":"miscQuest","cardType":"misc"},{"friendlyID":"miscGachaFree","cardType":"misc"}],
"attributeCardDefinitions":[{"friendlyID":"attributeBuilders_1","cardType":"attribute","level":1,"modValue":1},{"friendlyID":"attributeTank_1","cardType":"attribute","level":1,"levelUpTime":600,"costs":["commodityGold:20","commodityOil:5"]}],
"barrackCardDefinitions":[{"friendlyID":"barrackSquadA_0","cardType":"barrack","baseID":"barrackSquadA","level":0},{"friendlyID":"barrackSquadA_1","cardType":"barrack","baseID":"barrackSquadA","level":1},
{"friendlyID":"barrackSquadB_0","cardType":"barrack","baseID":"barrackSquadB","level":0},{"friendlyID":"barrackSquadC_0","cardType":"barrack","baseID":"barrackSquadC","level":0}]
}
""";
}
