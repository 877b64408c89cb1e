using System;
using System.Collections.Generic;
using UnityEngine;

// A PvE raid on a small test island, set up as the game sets it up: the boot's data files handed
// to the managers that ask for them, the mission proceeded by MissionManager and its island built
// by LevelBuilder as LevelController builds it. The island has radius 5 around column 6, row 6,
// with a pier at column 6, row 11 and grass ("G01") everywhere unless the test says otherwise.
static class Raid
{
	static string Json(string text)
	{
		return text.Replace('\'', '"');
	}

	public const string Pier = ",'pierLocation':['6,11']";

	// Boot data: card definitions (every type the manager reads needs one), ground pieces and
	// decorations, the tweak file, the general buffs, the squad's skill and no AI scripts.
	public static void Boot(string metaConsts = "{'pvpHQShare2':0.5}", string buffs = "[]", string island = null)
	{
		UnityEngine.Random.seed = 1;
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "raid-" + Guid.NewGuid()));
		ProfileManager.Instance.ClearCards();
		MissionManager.Instance.PreBoot();
		ServerDataManager.Instance.ClearRequestedDataFiles();
		CardDefinitionManager.Instance.LoadData();
		LevelBuilder.Instance.LoadData();
		BuffManager.Instance.LoadData();
		MetaConstsManager.LoadData();
		MetaMissionsGlobalManager.LoadData();
		SquadSkillManager.Instance.LoadData();
		AIBrainManager.LoadData();

		string building = "{'cardType':'building','assetPath':'b.prefab','layout':[-1],'attackableType':'RouteOnly','element':'RED',";
		GameFeed.DataFile("AllTheCards2.JSON", Json("{'heroCardDefinitions':[{'friendlyID':'hero1','cardType':'hero'}]," +
			"'squadCardDefinitions':[{'friendlyID':'squad1','baseID':'squad1','cardType':'squad','initialHitPoints':[300,300],'hitPointsMod':100,'initialAttackPoints':[100,100],'attackPointsMod':100,'validBuffs':['buffAtk','buffHP'],'initialSkill':['skillBlast']}]," +
			"'commodityCardDefinitions':[{'friendlyID':'commodityGold','cardType':'commodity'}]," +
			"'buildingCardDefinitions':[" +
			building + "'friendlyID':'buildingHQ_1','baseID':'buildingHQ_1','buildingType':'Base','buildingSubType':'HomeBase','hitPoints':1000}," +
			building + "'friendlyID':'buildingStore_1','baseID':'buildingStore_1','buildingType':'Resource','buildingSubType':'Storage','hitPoints':300}," +
			building + "'friendlyID':'buildingWall_1','baseID':'buildingWall_1','buildingType':'Defence','buildingSubType':'Wall','hitPoints':200}]," +
			"'placementCardDefinitions':[{'friendlyID':'placementRock','cardType':'placement'}]," +
			"'islandCardDefinitions':[{'friendlyID':'islandTest','cardType':'island','hexGridCenter':[6,6],'hexIslandRadius':5" + (island ?? Pier + Map()) + "}]," +
			"'collectionCardDefinitions':[{'friendlyID':'collection1','cardType':'collection'}]," +
			"'miscCardDefinitions':[{'friendlyID':'miscIslandPath','cardType':'misc'}]," +
			"'attributeCardDefinitions':[{'friendlyID':'attributeLandSeg3_0','cardType':'attribute'}]," +
			"'barrackCardDefinitions':[{'friendlyID':'barrack1','cardType':'barrack'}]}"));
		GameFeed.DataFile("GroundKitPieces.JSON", Json("[{'friendlyID':'groundGrass','shortID':'G01'},{'friendlyID':'groundLava','shortID':'B01'}]"));
		GameFeed.DataFile("IslandDecorations.JSON", "[]");
		GameFeed.DataFile("GeneralBuffCards.JSON", Json(buffs));
		GameFeed.DataFile("SquadSkills.JSON", Json("[{'friendlyID':'skillBlast','tense':'active','duration':5,'effectName':'blast','damageElement':'BLUE','attackScale':2,'targets':['building'],'buffs':['buffSkill'],'buffValues':[30]}]"));
		GameFeed.DataFile("AIBehaviour.JSON", "[]");
		GameFeed.DataFile(ProfileManager.Instance.CreateTweakFileName(), Json(metaConsts));
		MetaConstsManager.ConcreteABTests();
	}

	// The island's map: every cell within 5 of the centre, with the ground the function gives
	// (null leaves the cell out).
	public static string Map(Func<int, int, string> ground = null)
	{
		List<string> map = new List<string>();
		Hex centre = new Hex(new GridLocation(6, 6));
		for (int column = 0; column <= 12; column++)
		{
			for (int row = 0; row <= 12; row++)
			{
				string code = ground != null ? ground(column, row) : "G01";
				if (code != null && Hex.Distance(new Hex(new GridLocation(row, column)), centre) <= 5)
				{
					map.Add(string.Format("'{0}:{1}:0:{2}'", column, row, code));
				}
			}
		}
		return ",'map':[" + string.Join(",", map) + "]";
	}

	// Proceeds the mission with the buildings placed ("fid:column:row:angle") and builds its
	// island under a level root.
	public static IslandCards Start(params string[] placements)
	{
		GameFeed.DataFile("AllTheMissions.JSON", Json("[{'name':'m','hash':'m1','islandCardFID':'islandTest','numPathBuildings':[1,1,1,1,1,1],'placementCardXYAs':['" + string.Join("','", placements) + "']}]"));
		GameFeed.DataFile("MissionsExtra.JSON", "[]");
		bool error = true;
		MissionManager.Instance.RequestProceedMission("m1", e => error = e);
		if (error)
		{
			throw new InvalidOperationException("mission did not proceed");
		}
		IslandCards islandCards = MissionManager.GetIslandCards();
		GameObject level = new GameObject("Level");
		// The level scene's controller (its Start, which loads and builds the level, waits for a frame).
		level.AddComponent<LevelController>();
		LevelBuilder.Instance.BuildLevel(level, islandCards, false);
		return islandCards;
	}

	// The squad card picked for the raid (as the squad screen picks it), with the buffs given as
	// indices into its validBuffs (0 buffAtk, 1 buffHP); its skill is skillBlast.
	public static MetaCard PickSquad(params int[] buffs)
	{
		MetaCard card = new MetaCard();
		card.FID = "squad1";
		card.IID = (MetaID)"squad1_1";
		card.U = buffs;
		MissionManager.Instance.selectedSquadCards = new List<MetaCard> { card };
		return card;
	}

	// What the squad's buffs and skills do when the level is ready.
	public static void LevelReady()
	{
		MetaCard[] squad = MissionManager.Instance.selectedSquadCards.ToArray();
		BuffManager.Instance.EquipLevelBuffs(squad, null);
		SquadSkillManager.Instance.EquipSquadSkills(squad);
	}

	public static GridCell Cell(int column, int row)
	{
		return LevelBuilder.Instance.GetGrid().Cell(row, column);
	}
}
