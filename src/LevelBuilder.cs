using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Builds an island on its hex grid from island cards: the grid from the island definition, the
/// ground kit pieces and heights of its map, the buildings and placements of the cards, the six
/// segments (with the player's locked ones), the piers and their routes. For a raid it turns the
/// chosen route into route sections (where the squad stops, which buildings it attacks) and the
/// camera paths along it. It loads the island's assets and the ground kit piece and decoration
/// data, and answers questions about cells, buildings, piers and the island's extent.
/// </summary>
public sealed class LevelBuilder : MonoSingletonAuto<LevelBuilder>
{
	/// <summary>
	/// The player's own island, a mission island, or another player's (PvP) island.
	/// </summary>
	public enum IslandType
	{
		Home = 0,
		PvE,
		PvP,
	}

	private const float cellRadius = 4.0f;
	private const float heightStep = 0.5f;
	private const int heightMax = 4;
	private const int gridEdge = 2;
	private const float cameraHeight = 6.0f;
	private const string assetContext = "Island";

	public class ListGroundKitPieceDef
	{
		public List<GroundKitPieceDef> data;
	}

	public class ListIslandDecorationDef
	{
		public List<IslandDecorationDef> data;
	}

	/// <summary>
	/// Set while the map editor is on: buildings made from cards then get their editor set-up.
	/// </summary>
	public bool useCardsForBuildings = false;

	private Dictionary<string, GroundKitPieceDef> groundKitPieces = new Dictionary<string, GroundKitPieceDef>();
	private IslandDecorationDef[] islandDecorationDefs = new IslandDecorationDef[0];
	private RouteGenerationSettings routeSettings;

	private GameObject levelRoot;
	private Grid grid;
	private IslandCards builtIslandCards;
	private IslandType islandType = IslandType.Home;
	private bool editorLevel = true;
	private int islandRadius;

	private RouteGenerator route = new RouteGenerator();
	private List<RouteSection> routeSections;
	private bool routeSectionsDirty;
	private LinearPath routeLinearPathCameraPos;
	private LinearPath routeLinearPathCameraTarget;

	private GameObject piersObj;
	private Dictionary<int, GameObject> pierObjects = new Dictionary<int, GameObject>();
	private Dictionary<int, GameObject> pierSatNavObjects = new Dictionary<int, GameObject>();
	private GameObject helicopterFlyBy;
	private Texture islandClanTexture;

	private Dictionary<string, string> islandAssetKeys = new Dictionary<string, string>();

	#region Data
	public int EnumerateData()
	{
		return 2;
	}

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("GroundKitPieces.JSON", delegate(string data)
		{
			groundKitPieces = new Dictionary<string, GroundKitPieceDef>();
			List<GroundKitPieceDef> list = ZALVATIAJson.ToObject<List<GroundKitPieceDef>, ListGroundKitPieceDef>(data, ZALVATIAJson.JsonLib.UnityJson);
			if (list != null)
			{
				foreach (GroundKitPieceDef piece in list)
				{
					groundKitPieces[piece.friendlyID] = piece;
					if (!string.IsNullOrEmpty(piece.shortID) && !groundKitPieces.ContainsKey(piece.shortID))
					{
						groundKitPieces[piece.shortID] = piece;
					}
				}
			}
		});

		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("IslandDecorations.JSON", delegate(string data)
		{
			List<IslandDecorationDef> list = ZALVATIAJson.ToObject<List<IslandDecorationDef>, ListIslandDecorationDef>(data, ZALVATIAJson.JsonLib.UnityJson);
			islandDecorationDefs = list != null ? list.ToArray() : new IslandDecorationDef[0];
		});
	}

	/// <summary>
	/// A ground kit piece by ID (or short ID); null when unknown.
	/// </summary>
	public GroundKitPieceDef FindKitPieceGround(string id)
	{
		GroundKitPieceDef piece;
		if (!string.IsNullOrEmpty(id) && groundKitPieces.TryGetValue(id, out piece))
		{
			return piece;
		}
		return null;
	}

	public IslandDecorationDef[] IslandDecorationDefs()
	{
		return islandDecorationDefs;
	}

	/// <summary>
	/// Route generation tuning from MetaConsts.routeGenerationSettings ("field:value" entries
	/// over the defaults).
	/// </summary>
	public RouteGenerationSettings RouteSettings
	{
		get
		{
			if (routeSettings == null)
			{
				routeSettings = new RouteGenerationSettings();
				string[] entries = MetaConstsManager.metaConsts != null ? MetaConstsManager.metaConsts.routeGenerationSettings : null;
				if (entries != null)
				{
					foreach (string entry in entries)
					{
						ApplySetting(routeSettings, entry);
					}
				}
			}
			return routeSettings;
		}
	}

	private static void ApplySetting(RouteGenerationSettings settings, string entry)
	{
		string[] split = entry.Split(':');
		if (split.Length != 2)
		{
			return;
		}

		FieldInfo field = typeof(RouteGenerationSettings).GetField(split[0].Trim());
		if (field == null)
		{
			return;
		}

		string value = split[1].Trim();
		if (field.FieldType == typeof(int))
		{
			int i;
			if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) field.SetValue(settings, i);
		}
		else if (field.FieldType == typeof(float))
		{
			float f;
			if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) field.SetValue(settings, f);
		}
	}
	#endregion

	#region Island state
	public Grid GetGrid()
	{
		return grid;
	}

	public RouteGenerator Route
	{
		get { return route; }
	}

	public IslandType GetIslandType()
	{
		return islandType;
	}

	/// <summary>
	/// True for an island built for the front end (home, inspection, map editor), false in a raid.
	/// </summary>
	public bool IsEditorLevel()
	{
		return editorLevel;
	}

	public GridLocation GridCenter
	{
		get { return grid != null ? grid.info.mapCentre : new GridLocation(0, 0); }
	}

	/// <summary>
	/// Radius in cells of the island around its centre (segments reach this far).
	/// </summary>
	public int IslandRadius
	{
		get { return islandRadius; }
	}

	public GameObject PiersObj
	{
		get { return piersObj; }
	}

	/// <summary>
	/// Name of the pier objects the island makes.
	/// </summary>
	public string AutoGeneratedPierName
	{
		get { return "Pier_Auto"; }
	}

	/// <summary>
	/// The lighting the island is played in: the mission stage's when it names one, else day.
	/// </summary>
	public RenderSettingsComponent.Mode GetRequiredRenderSettingsMode()
	{
		MissionInstance mission = MissionManager.ActiveMissionInstance;
		if (mission != null && mission.stageData != null && !string.IsNullOrEmpty(mission.stageData.lightingConditions))
		{
			foreach (RenderSettingsComponent.Mode mode in Enum.GetValues(typeof(RenderSettingsComponent.Mode)))
			{
				if (string.Equals(mode.ToString(), mission.stageData.lightingConditions, StringComparison.OrdinalIgnoreCase))
				{
					return mode;
				}
			}
		}
		return RenderSettingsComponent.Mode.Day;
	}

	private IslandType ResolveIslandType(IslandCards islandCards)
	{
		PVPSessionContext context = MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext();
		if ((context != null && context.islandCards == islandCards) || islandCards == MenuMode_IslandInspector.playerBaseIslandCards)
		{
			return IslandType.PvP;
		}

		MissionInstance mission = MissionManager.ActiveMissionInstance;
		if (mission != null && mission.islandCards == islandCards)
		{
			return (mission.isPVPMission || mission.isLocalBaseTestMission) ? IslandType.PvP : IslandType.PvE;
		}
		return IslandType.Home;
	}
	#endregion

	#region Building the island
	/// <summary>
	/// Loads the assets of everything on the island (buildings, placements, ground pieces,
	/// decorations).
	/// </summary>
	public IEnumerator LoadIslandAssets(IslandCards islandCards)
	{
		int pending = 0;
		foreach (KeyValuePair<string, string> asset in islandCards.GetIslandAssetKeys())
		{
			pending++;
			AddIslandAsset(asset.Key, asset.Value, delegate(bool err) { pending--; });
		}

		while (pending > 0)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Registers the asset key an island item (card or kit piece ID) uses and loads it.
	/// </summary>
	public void AddIslandAsset(string id, string assetKey, Action<bool> del)
	{
		if (string.IsNullOrEmpty(assetKey))
		{
			del(true);
			return;
		}

		islandAssetKeys[id] = assetKey;
		IGameAssetFactory factory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(assetKey, assetContext);
		if (factory == null)
		{
			del(true);
			return;
		}
		factory.Load(del);
	}

	/// <summary>
	/// A new instance of the asset registered for the island item; null when none is.
	/// </summary>
	public IGameAssetInstance CreateIslandAssetInstance(string id)
	{
		string assetKey;
		if (string.IsNullOrEmpty(id) || !islandAssetKeys.TryGetValue(id, out assetKey))
		{
			return null;
		}

		IGameAssetFactory factory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(assetKey, assetContext);
		return factory != null ? factory.Instantiate() : null;
	}

	/// <summary>
	/// The clan emblem texture the island shows (none for a negative index).
	/// </summary>
	public IEnumerator LoadIslandClanTextures(int clanIndex)
	{
		islandClanTexture = null;
		if (clanIndex >= 0 && MonoSingleton<GameResourceHolder>.ValidInstance())
		{
			islandClanTexture = MonoSingleton<GameResourceHolder>.Instance.GetReferencedTexture("ClanEmblem_" + clanIndex);
		}
		yield break;
	}

	public void InstallIslandClanEmblems(GameObject root)
	{
		InstallClanEmblems(root, islandClanTexture, false);
	}

	/// <summary>
	/// Puts the player's own cartel emblem on the brands under the object.
	/// </summary>
	public void InstallPlayerClanEmblems(GameObject root)
	{
		Texture texture = null;
		MetaCartel cartel = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
		if (cartel != null && MonoSingleton<GameResourceHolder>.ValidInstance())
		{
			texture = MonoSingleton<GameResourceHolder>.Instance.GetReferencedTexture("ClanEmblem_" + cartel.Icon);
		}
		InstallClanEmblems(root, texture, true);
	}

	private static void InstallClanEmblems(GameObject root, Texture texture, bool selfManaged)
	{
		if (root == null)
		{
			return;
		}

		foreach (ClanBrand brand in root.GetComponentsInChildren<ClanBrand>(true))
		{
			if (brand.selfManaged != selfManaged)
			{
				continue;
			}

			Renderer renderer = brand.GetComponent<Renderer>();
			if (renderer == null)
			{
				continue;
			}

			Material[] materials = renderer.materials;
			if (brand.matIndex >= 0 && brand.matIndex < materials.Length && materials[brand.matIndex] != null)
			{
				materials[brand.matIndex].mainTexture = texture;
				brand.gameObject.SetActive(texture != null);
			}
		}
	}

	/// <summary>
	/// Builds the island of the cards under the root: grid, ground, buildings, placements, piers
	/// and routes. editorLevel says it is built for the front end rather than for a raid. The
	/// pier chosen before (in the island inspector) stays chosen.
	/// </summary>
	public void BuildLevel(GameObject root, IslandCards islandCards, bool editorLevel)
	{
		int selectedPier = (route != null && route.CurrentRoute != null) ? route.CurrentRoute.pierID : -1;

		ReleaseLevel();

		this.editorLevel = editorLevel;
		levelRoot = root;
		builtIslandCards = islandCards;
		islandType = ResolveIslandType(islandCards);

		MetaCard islandCard = islandCards.FirstCard("island");
		IslandCardDefinition islandDef = islandCard != null ? MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<IslandCardDefinition>(islandCard.FID) : null;
		CreateGrid(root, islandDef);
		CreateGroundFromMap(islandDef);

		foreach (MetaCard card in islandCards.Cards("building"))
		{
			GridCell cell = grid.Cell(card.GridY, card.GridX);
			if (cell != null)
			{
				cell.CreateBuilding(islandCards, false);
			}
		}

		foreach (MetaCard card in islandCards.Cards("placement"))
		{
			GridCell cell = grid.Cell(card.GridY, card.GridX);
			if (cell != null)
			{
				cell.CreatePlacement(card);
			}
		}

		route = new RouteGenerator();
		route.Initialise();
		CreatePiers(islandCards);

		if (route.Piers != null && route.Piers.Count > 0)
		{
			RouteGenerator.PierInfo chosen = route.GetPierInfoByID(selectedPier);
			if (chosen == null || chosen.route == null)
			{
				chosen = route.Piers.Find(p => p.route != null);
			}
			if (chosen != null)
			{
				route.SelectPierRoute(chosen.id, islandCards);
			}
		}

		CreateHelicopterFlyBy(root);
	}

	private void ReleaseLevel()
	{
		if (grid != null)
		{
			// Destroy takes effect at the end of the frame: the old grid gives up its name now,
			// so the new grid registers under it.
			MonoSingletonAuto<GridManager>.Instance.DeRegister(grid);
			Destroy(grid.gameObject);
		}
		if (piersObj != null)
		{
			Destroy(piersObj);
		}
		if (helicopterFlyBy != null)
		{
			Destroy(helicopterFlyBy);
		}

		grid = null;
		piersObj = null;
		helicopterFlyBy = null;
		pierObjects.Clear();
		pierSatNavObjects.Clear();
		routeSections = null;
		routeLinearPathCameraPos = null;
		routeLinearPathCameraTarget = null;
	}

	/// <summary>
	/// The grid spans the island's radius plus an edge ring around its centre ("column,row" in
	/// hexGridCenter).
	/// </summary>
	private void CreateGrid(GameObject root, IslandCardDefinition islandDef)
	{
		islandRadius = islandDef != null ? islandDef.hexIslandRadius : 0;
		GridLocation centre = new GridLocation(0, 0);
		if (islandDef != null && islandDef.hexGridCenter != null && islandDef.hexGridCenter.Length >= 2)
		{
			centre = new GridLocation(islandDef.hexGridCenter[1], islandDef.hexGridCenter[0]);
		}

		GameObject gridObj = new GameObject("Grid");
		if (root != null)
		{
			gridObj.transform.parent = root.transform;
		}
		gridObj.transform.localPosition = Vector3.zero;

		grid = gridObj.AddComponent<Grid>();
		int mapRadius = islandRadius + gridEdge;
		grid.info.mapCentre = centre;
		grid.info.mapRadius = mapRadius;
		grid.info.rows = 2 * mapRadius + 1;
		grid.info.columns = 2 * mapRadius + 1;
		grid.info.firstRow = centre.row - mapRadius;
		grid.info.firstColumn = centre.column - mapRadius;
		grid.info.heightMin = 0;
		grid.info.heightMax = heightMax;
		grid.info.heightStep = heightStep;
		grid.info.radius = cellRadius;
		grid.Create();
	}

	/// <summary>
	/// Map entries are "column:row:height:groundPiece".
	/// </summary>
	private void CreateGroundFromMap(IslandCardDefinition islandDef)
	{
		if (islandDef == null || islandDef.map == null)
		{
			return;
		}

		foreach (string entry in islandDef.map)
		{
			string[] parts = entry.Split(':');
			int column, row, height;
			if (parts.Length != 4 || !int.TryParse(parts[0], out column) || !int.TryParse(parts[1], out row) || !int.TryParse(parts[2], out height))
			{
				continue;
			}

			GridCell cell = grid.Cell(row, column);
			if (cell == null)
			{
				continue;
			}

			cell.SetGroundCode(parts[3]);
			cell.SetGroundHeight(Mathf.Clamp(height, grid.info.heightMin, grid.info.heightMax));
			CreateGround(cell, null);
		}
	}

	/// <summary>
	/// (Re)makes the cell's ground piece: the override piece when it exists, else the cell's own.
	/// </summary>
	public void CreateGround(GridCell cell, string groundOverride)
	{
		string code = (!string.IsNullOrEmpty(groundOverride) && FindKitPieceGround(groundOverride) != null) ? groundOverride : cell.GetGroundCode();
		GroundKitPieceDef piece = FindKitPieceGround(code);

		cell.ReleaseGround();
		if (piece == null)
		{
			return;
		}

		IGameAssetInstance instance = CreateIslandAssetInstance(piece.shortID);
		if (instance == null)
		{
			instance = CreateIslandAssetInstance(piece.friendlyID);
		}
		GameObject groundObj = (instance != null && instance.GameObject() != null) ? instance.GameObject() : new GameObject(piece.friendlyID);
		groundObj.transform.parent = cell.transform;
		groundObj.transform.localPosition = Vector3.zero;
		groundObj.transform.localRotation = Quaternion.identity;
		groundObj.SetActive(true);
		cell.GroundObj = groundObj;
	}

	/// <summary>
	/// Makes the building whose card is at the cell, facing its card's direction, and sets up its
	/// controller. Null when no building card is there.
	/// </summary>
	public BuildingController CreateBuilding(GridCell cell, IslandCards islandCards)
	{
		MetaCard card = islandCards.GetCardAtLocation(cell.Location, "building");
		if (card == null)
		{
			return null;
		}

		if (!islandAssetKeys.ContainsKey(card.FID))
		{
			string assetKey = islandCards.GetAssetKeyAtLocation(cell.Location, "building");
			if (!string.IsNullOrEmpty(assetKey))
			{
				islandAssetKeys[card.FID] = assetKey;
			}
		}

		cell.ReleaseBuilding(islandCards);

		IGameAssetInstance instance = CreateIslandAssetInstance(card.FID);
		GameObject buildingObj = (instance != null && instance.GameObject() != null) ? instance.GameObject() : new GameObject(card.FID);
		buildingObj.transform.parent = cell.transform;
		buildingObj.transform.localPosition = Vector3.zero;
		buildingObj.transform.localEulerAngles = new Vector3(0f, card.GridA * 60f, 0f);
		buildingObj.SetActive(true);
		cell.BuildingObj = buildingObj;

		BuildingController controller = Helper.GetOrAddComponent<BuildingController>(buildingObj);
		controller.Initialise(cell, islandCards, card);
		if (useCardsForBuildings)
		{
			controller.OnMapEditorCreate();
		}
		RefreshPathFlags(islandCards);
		return controller;
	}

	/// <summary>
	/// Marks every cell a building covers for the pathfinder: a building, and a wall or the HQ.
	/// </summary>
	private void RefreshPathFlags(IslandCards islandCards)
	{
		grid.ClearPathFlags();
		foreach (MetaCard card in islandCards.Cards("building"))
		{
			BuildingCardDefinition def = BuildingCardDefinition.Definition(card);
			int flags = (int)GridCell.FlagsType.pathBuilding;
			if (def != null && def.buildingSubType == BuildingCardDefinition.buildingSubTypeWall)
			{
				flags |= (int)GridCell.FlagsType.pathWall;
			}
			else if (def != null && def.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase)
			{
				flags |= (int)GridCell.FlagsType.pathHQ;
			}

			foreach (GridLocation location in GetBuildingLocations(card, def))
			{
				GridCell cell = grid.Cell(location);
				if (cell != null)
				{
					cell.Flags |= flags;
				}
			}
		}
	}

	/// <summary>
	/// Makes the ground and buildings of a segment again (after it is unlocked).
	/// </summary>
	public void RebuildSegment(int segment, IslandCards islandCards)
	{
		if (grid == null)
		{
			return;
		}

		foreach (GridLocation location in GridCenter.GetAllGridLocationsForSegment(segment, islandRadius))
		{
			GridCell cell = grid.Cell(location);
			if (cell == null)
			{
				continue;
			}

			CreateGround(cell, null);
			MetaCard card = islandCards.GetCardAtLocation(location, "building");
			if (card != null && card.GridY == location.row && card.GridX == location.column)
			{
				cell.CreateBuilding(islandCards, false);
			}
		}
	}

	/// <summary>
	/// Segments 0..5 of the island that are open: segment 3 always, the others when the island's
	/// cards hold their land attribute ("attributeLandSeg{n}_0").
	/// </summary>
	public int[] GetUnlockedSegments(IslandCards islandCards)
	{
		List<int> segments = new List<int>();
		for (int i = 0; i < 6; ++i)
		{
			if (i == 3 || (islandCards != null && islandCards.CountCardsByID(string.Format("attributeLandSeg{0}_0", i)) > 0))
			{
				segments.Add(i);
			}
		}
		return segments.ToArray();
	}

	public IslandCover IslandCover()
	{
		return levelRoot != null ? levelRoot.GetComponentInChildren<IslandCover>(true) : null;
	}

	/// <summary>
	/// The cell changed height: buildings on it and the route along it move with it.
	/// </summary>
	public void OnGroundHeightChanged(GridLocation location)
	{
		if (grid == null)
		{
			return;
		}

		GridCell cell = grid.Cell(location);
		if (cell != null && cell.BuildingController != null)
		{
			cell.BuildingController.SetDirty();
		}

		if (route != null && route.IsLocationOnRoute(location))
		{
			routeSectionsDirty = true;
		}
	}

	public void RefreshBuildingOnMove(GridCell destinationCell, IslandCards islandCards)
	{
		if (destinationCell != null)
		{
			destinationCell.RefreshNeighbourBuildings(islandCards);
		}
		if (grid != null)
		{
			RefreshPathFlags(islandCards);
		}
		if (route != null && route.CurrentRoute != null)
		{
			RefreshBuildingsOnRouteChange(islandCards, ref route.CurrentRoute.buildingsOnRoute);
		}
	}

	private void CreateHelicopterFlyBy(GameObject root)
	{
		if (!MonoSingleton<GameResourceHolder>.ValidInstance())
		{
			return;
		}

		GameObject prefab = MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab("HelicopterFlyBy");
		if (prefab != null)
		{
			helicopterFlyBy = Instantiate(prefab);
			if (root != null)
			{
				helicopterFlyBy.transform.parent = root.transform;
			}
		}
	}

	public void SetHelicopterFlyByActive(bool active)
	{
		if (helicopterFlyBy != null)
		{
			helicopterFlyBy.SetActive(active);
		}
	}
	#endregion

	#region Cells and buildings
	public GridCell GetGridCell(GridLocation location)
	{
		return grid != null ? grid.Cell(location) : null;
	}

	public GridCell GetGridCell(MetaCard card)
	{
		return (grid != null && card != null) ? grid.Cell(card.GridY, card.GridX) : null;
	}

	/// <summary>
	/// Every cell a building covers: its card's cell, then the layout's steps turned by the card's
	/// direction (-1 repeats the cell).
	/// </summary>
	public List<GridLocation> GetBuildingLocations(MetaCard card, BuildingCardDefinition definition)
	{
		List<GridLocation> locations = new List<GridLocation>();
		if (card == null)
		{
			return locations;
		}

		GridLocation location = new GridLocation(card.GridY, card.GridX);
		if (definition == null || definition.layout == null || definition.layout.Length == 0)
		{
			locations.Add(location);
			return locations;
		}

		foreach (int step in definition.layout)
		{
			if (step != -1)
			{
				location = location.GetNeighbour(step + card.GridA);
			}
			if (!locations.Contains(location))
			{
				locations.Add(location);
			}
		}
		return locations;
	}

	public bool IsBuildingAtLocation(GridLocation location, MetaCard card, BuildingCardDefinition definition)
	{
		return GetBuildingLocations(card, definition).Contains(location);
	}

	/// <summary>
	/// The cell of the first building of the given sub-type on the island.
	/// </summary>
	public bool GetGridCellByBuildingCategory(string buildingSubType, IslandCards islandCards, out GridCell cell, out BuildingCardDefinition definition)
	{
		cell = null;
		definition = null;
		if (islandCards == null || grid == null)
		{
			return false;
		}

		foreach (MetaCard card in islandCards.Cards("building"))
		{
			BuildingCardDefinition def = BuildingCardDefinition.Definition(card);
			if (def != null && def.buildingSubType == buildingSubType)
			{
				cell = grid.Cell(card.GridY, card.GridX);
				definition = def;
				return cell != null;
			}
		}
		return false;
	}

	private string BuildingSubTypeAt(GridLocation location, IslandCards islandCards)
	{
		MetaCard card = islandCards.GetCardAtLocation(location, "building");
		BuildingCardDefinition def = card != null ? BuildingCardDefinition.Definition(card) : null;
		return def != null ? def.buildingSubType : null;
	}

	/// <summary>
	/// How many of the cell's six neighbours hold a building of the sub-type; neighbours[i] marks
	/// them, and pillars[i] marks the sides where the structure continues past the next neighbour
	/// too, so no end pillar is needed there.
	/// </summary>
	public int CellSurroundedByStructure(GridCell cell, string buildingSubType, IslandCards islandCards, ref bool[] neighbours, ref bool[] pillars)
	{
		neighbours = new bool[6];
		pillars = new bool[6];
		int count = 0;

		for (int i = 0; i < 6; ++i)
		{
			neighbours[i] = BuildingSubTypeAt(cell.Location.GetNeighbour(i), islandCards) == buildingSubType;
			if (neighbours[i])
			{
				count++;
			}
		}

		for (int i = 0; i < 6; ++i)
		{
			pillars[i] = neighbours[i] && (neighbours[(i + 1) % 6] || neighbours[(i + 5) % 6]);
		}
		return count;
	}

	/// <summary>
	/// For a structure piece with no neighbours of its kind: marks the two sides square to the
	/// direction of the nearest building of the given sub-type, so it lines up facing it.
	/// </summary>
	public void GetNeighboursPerpendicularToBuilding(GridCell cell, string buildingSubType, IslandCards islandCards, ref bool[] neighbours)
	{
		if (neighbours == null || neighbours.Length != 6)
		{
			neighbours = new bool[6];
		}

		GridCell target;
		BuildingCardDefinition definition;
		if (!GetGridCellByBuildingCategory(buildingSubType, islandCards, out target, out definition) || target == cell)
		{
			return;
		}

		int direction = cell.Location.GetSegmentForLocation(target.Location);
		neighbours[(direction + 2) % 6] = true;
		neighbours[(direction + 4) % 6] = true;
	}
	#endregion

	#region Piers
	public int PierIDFromIndex(int index)
	{
		return index;
	}

	/// <summary>
	/// A pier's index into the island's pier data (the pier ID is the segment it stands in); -1
	/// for an unknown pier unless unchecked.
	/// </summary>
	public int PierRawIndex(int pierID, bool checkExists = true)
	{
		if (checkExists && route != null && route.GetPierInfoByID(pierID) == null)
		{
			return -1;
		}
		return pierID;
	}

	/// <summary>
	/// One pier object per pier of the island, facing the HQ, and each pier's route: the one
	/// stored on the island's cards, else (none, or a bad one) the direct path to the HQ.
	/// </summary>
	private void CreatePiers(IslandCards islandCards)
	{
		if (!route.GeneratePierInfo(islandCards))
		{
			return;
		}

		piersObj = new GameObject("Piers");
		if (levelRoot != null)
		{
			piersObj.transform.parent = levelRoot.transform;
		}
		piersObj.transform.localPosition = Vector3.zero;

		GameObject prefab = MonoSingleton<GameResourceHolder>.ValidInstance() ? MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab("Pier") : null;

		foreach (RouteGenerator.PierInfo pier in route.Piers)
		{
			GridCell cell = grid.Cell(pier.location);
			if (cell == null)
			{
				continue;
			}

			GameObject pierObj = prefab != null ? Instantiate(prefab) : new GameObject();
			pierObj.name = AutoGeneratedPierName;
			pierObj.transform.parent = piersObj.transform;
			pierObj.transform.position = cell.transform.position;
			pierObj.transform.rotation = Quaternion.Euler(0f, pier.neighbourIndex * 60f, 0f);

			UIIndexer indexer = Helper.GetOrAddComponent<UIIndexer>(pierObj);
			indexer.pierID = pier.id;
			indexer.pierNumberUI = pier.pierNumberUI;
			pierObjects[pier.id] = pierObj;
		}

		route.GeneratePierRoutes(islandCards);
	}

	public GameObject GetPierObjectByID(int pierID)
	{
		GameObject pier;
		return pierObjects.TryGetValue(pierID, out pier) ? pier : null;
	}

	public bool GetPierPosRot(int pierID, bool local, out Vector3 pos, out Quaternion rot)
	{
		GameObject pier = GetPierObjectByID(pierID);
		if (pier == null)
		{
			pos = Vector3.zero;
			rot = Quaternion.identity;
			return false;
		}
		pos = local ? pier.transform.localPosition : pier.transform.position;
		rot = local ? pier.transform.localRotation : pier.transform.rotation;
		return true;
	}

	/// <summary>
	/// Drops the rewards of opening a segment (its land attribute's level-up rewards) at the
	/// position for the player to collect: the one given by rewardIndex, or all of them.
	/// </summary>
	public void CreatePierRewards(bool allRewards, int segment, int rewardIndex, Vector3 position)
	{
		string fid = string.Format("attributeLandSeg{0}_0", segment);
		CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(fid);
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(fid);
		if (def == null || def.levelUpReward == null || grid == null)
		{
			return;
		}

		for (int i = 0; i < def.levelUpReward.Length; i++)
		{
			if (!allRewards && i != rewardIndex)
			{
				continue;
			}

			string[] split = def.levelUpReward[i].Split(':');
			int amount;
			if (split.Length == 2 && int.TryParse(split[1], out amount))
			{
				UIRewardMonitor.CreateCollectResourceItem(position, grid.transform, card, split[0], amount);
			}
		}
	}

	/// <summary>
	/// A line along the pier's route, shown when the player looks at that pier's path.
	/// </summary>
	public void CreatePierRouteSatNavObject(int pierID)
	{
		RouteGenerator.PierInfo pier = route != null ? route.GetPierInfoByID(pierID) : null;
		if (pier == null || pier.route == null || grid == null || piersObj == null)
		{
			return;
		}

		GameObject satNav;
		if (!pierSatNavObjects.TryGetValue(pierID, out satNav) || satNav == null)
		{
			satNav = new GameObject("SatNav_" + pierID);
			satNav.transform.parent = piersObj.transform;
			satNav.AddComponent<LineRenderer>();
			pierSatNavObjects[pierID] = satNav;
		}

		LineRenderer line = satNav.GetComponent<LineRenderer>();
		line.useWorldSpace = true;
		line.SetVertexCount(pier.route.Count);
		for (int i = 0; i < pier.route.Count; i++)
		{
			GridCell cell = grid.Cell(pier.route[i]);
			Vector3 pos = cell != null ? cell.transform.position : grid.transform.TransformPoint(grid.CalculateCellPos(pier.route[i]));
			line.SetPosition(i, pos + Vector3.up * 0.5f);
		}
	}

	public void ShowPierRouteSatNavObject(int pierID, bool show)
	{
		GameObject satNav;
		if (show && (!pierSatNavObjects.TryGetValue(pierID, out satNav) || satNav == null))
		{
			CreatePierRouteSatNavObject(pierID);
		}
		if (pierSatNavObjects.TryGetValue(pierID, out satNav) && satNav != null)
		{
			satNav.SetActive(show);
		}
	}
	#endregion

	#region Island extent
	/// <summary>
	/// Centre and reach of the island's buildings: centre of their bounds, radius to the farthest,
	/// half height, the bounds, and the building positions.
	/// </summary>
	public bool GetIslandCentreRadius(out Vector3 centre, out float radius, out float worldYExtent, out Bounds bounds, out List<Vector3> targetPoints)
	{
		centre = Vector3.zero;
		radius = 0f;
		worldYExtent = 0f;
		bounds = new Bounds();
		targetPoints = new List<Vector3>();
		if (grid == null || builtIslandCards == null)
		{
			return false;
		}

		foreach (MetaCard card in builtIslandCards.Cards("building"))
		{
			GridCell cell = grid.Cell(card.GridY, card.GridX);
			if (cell != null)
			{
				targetPoints.Add(cell.transform.position);
			}
		}
		if (targetPoints.Count == 0)
		{
			return false;
		}

		bounds = new Bounds(targetPoints[0], Vector3.zero);
		foreach (Vector3 point in targetPoints)
		{
			bounds.Encapsulate(point);
		}
		centre = bounds.center;
		worldYExtent = bounds.extents.y;
		foreach (Vector3 point in targetPoints)
		{
			radius = Mathf.Max(radius, (point - centre).magnitude);
		}
		return true;
	}

	/// <summary>
	/// The grid centre (local, or world) and the island's radius in world units, scaled.
	/// </summary>
	public void GetIslandCentreRadiusRough(out Vector3 pos, out float radius, bool world, float scale)
	{
		pos = Vector3.zero;
		radius = 0f;
		if (grid == null)
		{
			return;
		}

		pos = grid.CalculateCellPos(grid.info.mapCentre);
		if (world)
		{
			pos = grid.transform.TransformPoint(pos);
		}
		radius = (islandRadius + 0.5f) * grid.info.cellWidth * scale;
	}

	/// <summary>
	/// Widest angle (radians) between the directions from the centre to any two piers.
	/// </summary>
	public float GetIslandPierSpreadAngle(Vector3 islandCentre)
	{
		float spread = 0f;
		List<GameObject> piers = new List<GameObject>(pierObjects.Values);
		for (int i = 0; i < piers.Count; i++)
		{
			Vector3 a = piers[i].transform.position - islandCentre;
			a.y = 0f;
			for (int j = i + 1; j < piers.Count; j++)
			{
				Vector3 b = piers[j].transform.position - islandCentre;
				b.y = 0f;
				if (a.sqrMagnitude > 0f && b.sqrMagnitude > 0f)
				{
					float cos = Vector3.Dot(a.normalized, b.normalized);
					spread = Mathf.Max(spread, Mathf.Acos(Mathf.Clamp(cos, -1f, 1f)));
				}
			}
		}
		return spread;
	}
	#endregion

	#region Route sections
	/// <summary>
	/// Where the squad stops along the route (one section per building it reaches, the first at
	/// the pier) and what it attacks there.
	/// </summary>
	public List<RouteSection> RouteSections
	{
		get
		{
			if (routeSectionsDirty && builtIslandCards != null && route != null && route.CurrentRoute != null)
			{
				RefreshBuildingsOnRouteChange(builtIslandCards, ref route.CurrentRoute.buildingsOnRoute);
			}
			return routeSections;
		}
	}

	public LinearPath RouteLinearPathCameraPos
	{
		get { return routeLinearPathCameraPos; }
	}

	public LinearPath RouteLinearPathCameraTarget
	{
		get { return routeLinearPathCameraTarget; }
	}

	/// <summary>
	/// Works out, for the current route, which buildings it reaches (in order; a building counts
	/// when the route steps onto one of its cells) and rebuilds the route sections and camera
	/// paths: the squad stands on the route cell before each building and attacks it from there.
	/// </summary>
	public void RefreshBuildingsOnRouteChange(IslandCards islandCards, ref List<GridLocation> buildingsOnRoute)
	{
		routeSectionsDirty = false;
		if (buildingsOnRoute == null)
		{
			buildingsOnRoute = new List<GridLocation>();
		}
		buildingsOnRoute.Clear();
		routeSections = new List<RouteSection>();

		if (grid == null || route == null || route.CurrentRoute == null || route.CurrentRoute.route == null || route.CurrentRoute.route.Count == 0)
		{
			routeLinearPathCameraPos = null;
			routeLinearPathCameraTarget = null;
			return;
		}

		List<GridLocation> path = route.CurrentRoute.route;
		List<Vector3> cameraPos = new List<Vector3>(path.Count);
		List<Vector3> cameraTarget = new List<Vector3>(path.Count);
		for (int i = 0; i < path.Count; i++)
		{
			Vector3 pos = CellWorldPos(path[i]);
			Vector3 next = CellWorldPos(path[Mathf.Min(i + 1, path.Count - 1)]);
			cameraPos.Add(pos + Vector3.up * cameraHeight);
			cameraTarget.Add(i + 1 < path.Count ? next : pos + (pos - CellWorldPos(path[Mathf.Max(i - 1, 0)])));
		}
		routeLinearPathCameraPos = new LinearPath(cameraPos);
		routeLinearPathCameraTarget = new LinearPath(cameraTarget);

		// The squad starts at the pier.
		routeSections.Add(MakeSection(path, 0, null));

		MetaCard[] buildings = islandCards.Cards("building");
		for (int i = 1; i < path.Count; i++)
		{
			foreach (MetaCard card in buildings)
			{
				GridLocation root = new GridLocation(card.GridY, card.GridX);
				if (buildingsOnRoute.Contains(root))
				{
					continue;
				}

				BuildingCardDefinition def = BuildingCardDefinition.Definition(card);
				if (!IsBuildingAtLocation(path[i], card, def))
				{
					continue;
				}

				buildingsOnRoute.Add(root);
				routeSections.Add(MakeSection(path, i - 1, new RouteSectionAttackTarget(root, IsAttackable(root))));
			}
		}
	}

	private class RouteSectionAttackTarget
	{
		public GridLocation location;
		public bool attackable;

		public RouteSectionAttackTarget(GridLocation location, bool attackable)
		{
			this.location = location;
			this.attackable = attackable;
		}
	}

	private bool IsAttackable(GridLocation buildingLocation)
	{
		GridCell cell = grid.Cell(buildingLocation);
		return cell != null && cell.BuildingController != null && cell.BuildingController.IsBuildingAttackable();
	}

	/// <summary>
	/// A section standing on route step standIndex, facing along the route, or at the building
	/// it attacks.
	/// </summary>
	private RouteSection MakeSection(List<GridLocation> path, int standIndex, RouteSectionAttackTarget target)
	{
		RouteSection section = new RouteSection();
		section.location = path[standIndex];

		Vector3 pos = CellWorldPos(path[standIndex]);
		Vector3 lookAt = target != null ? CellWorldPos(target.location) : CellWorldPos(path[Mathf.Min(standIndex + 1, path.Count - 1)]);

		RouteSectionPositioner positioner = new RouteSectionPositioner();
		positioner.pos = pos;
		positioner.target = lookAt;
		positioner.rot = Heading(pos, lookAt);
		positioner.routeStepIndexPos = standIndex;
		positioner.routeStepIndexTarget = Mathf.Min(standIndex + 1, path.Count - 1);
		section.positioner = positioner;

		if (target != null)
		{
			section.attackRequired = target.attackable;
			RouteSectionAttack attack = new RouteSectionAttack();
			attack.attackIndex = 0;
			attack.buildingLocation = target.location;
			attack.positioner = positioner;
			section.attackInfo.Add(attack);
		}
		return section;
	}

	private Vector3 CellWorldPos(GridLocation location)
	{
		GridCell cell = grid.Cell(location);
		return cell != null ? cell.transform.position : grid.transform.TransformPoint(grid.CalculateCellPos(location));
	}

	/// <summary>
	/// Heading in radians from a to b, 0 along +z.
	/// </summary>
	private static float Heading(Vector3 from, Vector3 to)
	{
		Vector3 d = to - from;
		if (d.x == 0f && d.z == 0f)
		{
			return 0f;
		}
		return Mathf.Atan2(d.x, d.z);
	}
	#endregion
}
