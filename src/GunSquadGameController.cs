/*
 * Runs the shooter level as a mode state machine: one GameLogicMode is registered per GameMode
 * value with a LogicControllerBase, which receives Unity's Update and LateUpdate, and the
 * OnLevelAwake event enters Start. Modes share state through this controller. A camera
 * RouteHandler's section and attack indices mark where the level is, the squad's own route
 * handlers are stepped and blended in step with it, and one building is held as the active attack
 * target. Section, attack and building queries resolve through LevelBuilder's route sections and
 * grid cells, returning null or false when any link is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

/// <summary>
/// Base for the game modes; each mode's constructor sets gameCtrl so Begin, Update and End can
/// reach the owning controller.
/// </summary>
public class GameLogicMode : LogicMode
{
	public GunSquadGameController gameCtrl;
}

public sealed class GunSquadGameController : MonoSingletonAuto<GunSquadGameController>
{
	/// <summary>
	/// Activity level reported by GetAIBrainAliveState; Unset is -1 and the rest count up from
	/// Inactive at 0.
	/// </summary>
	public enum AliveState
	{
		Unset = -1,
		Inactive = 0,
		Attack_Wall,
		Attack,
		FrontEnd,
		Dead,
	}

	/// <summary>
	/// Each value is cast to int as the key its mode is registered under, and GetMode casts the
	/// current key back.
	/// </summary>
	public enum GameMode
	{
		None = 0,
		Start,
		Tutorial,
		SectionTransition,
		SectionAttackTransition,
		SectionPlay,
		Complete,
		Editor
	}

	private const float hudCameraNear = 0.3f;
	private const float hudCameraFar = 10f;
	private const float hudCameraSize = 2.05f;

	/// <summary>
	/// Exposed through TransitionCameraMoveSpeed; nothing in this class reads it directly.
	/// </summary>
	private const float transitionCameraMoveSpeed = 24.0f;

	/// <summary>
	/// Building currently under attack; SetActiveBuilding toggles scope on the old and new ones,
	/// while InitRouteSection clears it without leaving scope.
	/// </summary>
	private BuildingController activeBuilding = null;
	/// <summary>
	/// Sent with analytics in ActivateAttack before being incremented, so the first building
	/// activated after InitRouteSection reports 0.
	/// </summary>
	public int buildingActivationCount = 0;

	private LogicControllerBase logicController = new LogicControllerBase();

	/// <summary>
	/// Its SectionIndex and SectionAttackIndex are the reference position used by every section
	/// query here.
	/// </summary>
	private RouteHandler cameraRouteHandler = new RouteHandler();

	public RouteHandler CameraRouteHandler { get { return cameraRouteHandler; } }
	public float TransitionCameraMoveSpeed { get { return transitionCameraMoveSpeed; } }

	/// <summary>
	/// Base run-on start distance in SetSquadRunOn; a random amount scaled by
	/// transitionSquadRunOnOffsetRandom is subtracted from it.
	/// </summary>
	public float transitionSquadRunOnOffset = 2.0f;
	public float transitionSquadRunOnOffsetRandom = 1.0f;

	void Awake()
	{
		// Every OnLevelAwake event puts the controller back into Start mode.
		EventSet.EventDelegate onLevelAwakeDelegate = delegate(MonoBehaviour obj, System.EventArgs args) { OnLevelAwake(); };
		EventManager.AddListener("OnLevelAwake", onLevelAwakeDelegate);

		RegisterLogicModes();
	}

	void OnLevelAwake()
	{
		SetMode(GameMode.Start);
	}

	public void Start()
	{

	}

	public void OnDisable()
	{

	}

	/// <summary>
	/// Must run before any SetMode, because modes are looked up by these integer keys; the final
	/// SetMode(None) leaves the controller idle until OnLevelAwake.
	/// </summary>
	void RegisterLogicModes()
	{
		logicController.RegisterLogicMode((int)GameMode.None, new GameMode_None(this));
		logicController.RegisterLogicMode((int)GameMode.Start, new GameMode_Start(this));
		logicController.RegisterLogicMode((int)GameMode.Tutorial, new GameMode_Tutorial(this));

		logicController.RegisterLogicMode((int)GameMode.SectionTransition, new GameMode_SectionTransition(this));
		logicController.RegisterLogicMode((int)GameMode.SectionAttackTransition, new GameMode_SectionAttackTransition(this));
		logicController.RegisterLogicMode((int)GameMode.SectionPlay, new GameMode_SectionPlay(this));

		logicController.RegisterLogicMode((int)GameMode.Complete, new GameMode_Complete(this));
		logicController.RegisterLogicMode((int)GameMode.Editor, new GameMode_Editor(this));

		SetMode(GameMode.None);
	}

	public GameMode GetMode()
	{
		return (GameMode)logicController.GetLogicMode();
	}

	/// <summary>
	/// Returns the LogicControllerBase result unchanged; the modes shown ignore it.
	/// </summary>
	public bool SetMode(GameMode mode)
	{
		bool result = logicController.SetLogicMode((int)mode);

		return result;
	}

	/// <summary>
	/// When the requested mode is already active, it restarts that mode through RestartLogicMode
	/// instead of setting the same key again.
	/// </summary>
	public void ResetMode(GameMode mode)
	{
		if (GetMode() == mode)
		{
			logicController.RestartLogicMode();
		}
		else
		{
			logicController.SetLogicMode((int)mode);
		}
	}

	void Update ()
	{
		logicController.UpdateController();
	}

	void LateUpdate()
	{
		logicController.LateUpdateController();
	}

	/// <summary>
	/// Null when no valid LevelBuilder exists, which the route queries below treat as having no
	/// section.
	/// </summary>
	public List<RouteSection> GetRouteSections()
	{
		if (MonoSingletonAuto<LevelBuilder>.ValidInstance())
		{
			return MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
		}

		return null;
	}

	/// <summary>
	/// Out-of-range indices yield null rather than throwing, including -1 when the caller passes
	/// SectionIndex - 1 at the first section.
	/// </summary>
	public RouteSection GetRouteSection(int section)
	{
		List<RouteSection> routeSections = GetRouteSections();

		if (routeSections == null)
		{
			return null;
		}
		
		if (section < 0 || section >= routeSections.Count)
		{
			return null;
		}
		
		return routeSections[section];
	}

	public RouteSection GetCurrentRouteSection()
	{
		int sectionIndex = cameraRouteHandler.SectionIndex;
		
		return GetRouteSection(sectionIndex);
	}
	
	/// <summary>
	/// Both outputs start null; rsa stays null when the attack index lies outside rs.attackInfo,
	/// e.g. index 2 with two entries.
	/// </summary>
	public void GetCurrentRouteSectionAndAttack(out RouteSection rs, out RouteSectionAttack rsa)
	{
		rs = null;
		rsa = null;
		
		rs = GetCurrentRouteSection();
		if (rs == null)
		{
			return;
		}
		
		int attackIndex = cameraRouteHandler.SectionAttackIndex;
		if (attackIndex < 0 || attackIndex >= rs.attackInfo.Count)
		{
			return;
		}
		
		rsa = rs.attackInfo[attackIndex];
	}

	/// <summary>
	/// Takes the first attack of the previous and current sections; returns false at section 0 or
	/// past the end, but true with a null attack for a section that has none.
	/// </summary>
	public bool GetRouteSectionAttackPrevCurr(out RouteSectionAttack rsa1, out RouteSectionAttack rsa2)
	{
		rsa1 = null;
		rsa2 = null;

		RouteSection rs1 = GetRouteSection(cameraRouteHandler.SectionIndex - 1);
		RouteSection rs2 = GetRouteSection(cameraRouteHandler.SectionIndex);

		if (rs1 == null || rs2 == null)
		{
			return false;
		}

		if (rs1.attackInfo != null && rs1.attackInfo.Count > 0)
		{
			rsa1 = rs1.attackInfo[0];
		}

		if (rs2.attackInfo != null && rs2.attackInfo.Count > 0)
		{
			rsa2 = rs2.attackInfo[0];
		}

		return true;
	}

	/// <summary>
	/// Copies LevelBuilder's linear camera path into the camera handler before initialising it and
	/// each squad member's handler, so the squad must already exist.
	/// </summary>
	public void InitRouteSection()
	{
		activeBuilding = null;
		buildingActivationCount = 0;

		cameraRouteHandler.RouteLinearPathCameraPos = MonoSingletonAuto<LevelBuilder>.Instance.RouteLinearPathCameraPos;
		cameraRouteHandler.RouteLinearPathCameraTarget = MonoSingletonAuto<LevelBuilder>.Instance.RouteLinearPathCameraTarget;
		cameraRouteHandler.InitRouteSection();
		
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for (int j = 0; j < squad.Count; j++)
		{
			if (squad[j] != null && squad[j].routeHandler != null)
			{
				squad[j].routeHandler.InitRouteSection();
			}
		}
	}

	/// <summary>
	/// True when no living, player-controlled member remains, which includes an empty squad list.
	/// </summary>
	public bool IsHeroDead()
	{
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for (int j = 0; j < squad.Count; j++)
		{
			if (squad[j] != null && squad[j].aiBrain != null && squad[j].aiBrain.isPlayerControlled &&  squad[j].IsDead() == false)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Advances the camera and squad handlers together so their section indices stay aligned; null
	/// members or handlers are skipped.
	/// </summary>
	public void StepRouteSection()
	{
		cameraRouteHandler.StepRouteSection(true);
		
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for (int j = 0; j < squad.Count; j++)
		{
			if (squad[j] != null && squad[j].routeHandler != null)
			{
				squad[j].routeHandler.StepRouteSection(true);
			}
		}
	}
	
	/// <summary>
	/// Same pairing as StepRouteSection, but for the attack index within the current section.
	/// </summary>
	public void StepRouteSectionAttackIndex()
	{
		cameraRouteHandler.StepRouteSectionAttackIndex();
		
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for (int j = 0; j < squad.Count; j++)
		{
			if (squad[j] != null && squad[j].routeHandler != null)
			{
				squad[j].routeHandler.StepRouteSectionAttackIndex();
			}
		}
	}
	
	/// <summary>
	/// Activating with offCamera first moves each member's positioner source back from the main
	/// camera position, then sets RunOnActive; deactivating only clears the flag.
	/// </summary>
	public void SetSquadRunOn(bool active, bool offCamera)
	{
		Camera cam = CameraManager.GetMainCamera();
		
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for (int j = 0; j < squad.Count; j++)
		{
			if (squad[j] != null && squad[j].routeHandler != null)
			{
				if (active && offCamera)
				{
					// Offset is the base minus a random draw, e.g. 2.0 minus a draw of 0.4 gives
					// 1.6.
					float offsetDist = transitionSquadRunOnOffset - Rand.RandomFloat(transitionSquadRunOnOffsetRandom);
					squad[j].routeHandler.SetPositionerSourceOffsetFromTarget(cam.transform.position, offsetDist);
				}

				squad[j].routeHandler.RunOnActive = active;
			}
		}	
	}

	/// <summary>
	/// Returns true as written, so callers never wait on the run-on.
	/// </summary>
	public bool SquadRunOnFinished()
	{
		return true;
	}

	/// <summary>
	/// Writes the same blend to the camera and every squad handler that exists.
	/// </summary>
	public void SetRouteProgress(float blend)
	{
		SetRouteProgressCamera(blend);
		SetRouteProgressSquad(blend);
	}
	
	public void SetRouteProgressCamera(float blend)
	{
		cameraRouteHandler.SectionBlend = blend;
	}
	
	public void SetRouteProgressSquad(float blend)
	{
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for (int j = 0; j < squad.Count; j++)
		{
			if (squad[j] != null && squad[j].routeHandler != null)
			{
				squad[j].routeHandler.SectionBlend = blend;
			}
		}
	}
	
	/// <summary>
	/// With nullIfDestroyed left true, a destroyed active building reads as null; pass false to get
	/// it anyway.
	/// </summary>
	public BuildingController GetActiveBuilding(bool nullIfDestroyed = true)
	{
		if (activeBuilding == null)
		{
			return null;
		}

		if (activeBuilding.Destroyed && nullIfDestroyed == true)
		{
			return null;
		}
		
		return activeBuilding;
	}

	/// <summary>
	/// Leaves scope on the previous building before entering it on the new one; passing null only
	/// leaves the old scope.
	/// </summary>
	public void SetActiveBuilding(BuildingController building)
	{
		if (activeBuilding != null)
		{
			activeBuilding.EnterScope(false);
		}

		activeBuilding = building;

		if (activeBuilding != null)
		{
			activeBuilding.EnterScope(true);
		}
	}

	/// <summary>
	/// Overwrites the caller's candidate only when a building is active, with a fixed score of
	/// 30000 and no comparison against the score passed in.
	/// </summary>
	public void GetBestBuildingTarget(GameObject sourceObj, ref TargetMarker newTarget, ref float newTargetScore)
	{
		if (activeBuilding == null)
		{
			return;
		}

		TargetMarker buildingTarget = activeBuilding.GetComponent<TargetMarker>();
		newTarget = buildingTarget;
		newTargetScore = 30000;
	}

	/// <summary>
	/// Resolves the current attack's building through its grid cell. Returns null when there is no
	/// attack, cell, building object or BuildingController, or when destroyedCheck is set and the
	/// building is destroyed.
	/// </summary>
	public BuildingController GetSectionBuilding(bool destroyedCheck = true)
	{
		RouteSection rs;
		RouteSectionAttack rsa;
		GetCurrentRouteSectionAndAttack(out rs, out rsa);
		if (rsa == null)
		{
			return null;
		}
		
		GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(rsa.buildingLocation);
		if (cell == null || cell.BuildingObj == null)
		{
			return null;
		}
		
		BuildingController building = cell.GetComponentInChildren<BuildingController>();
		if (building == null)
		{
			return null;
		}
		
		if (destroyedCheck && building.Destroyed == true)
		{
			return null;
		}
		
		return building;
	}

	/// <summary>
	/// Repeated calls for the same building change nothing. Only a new building is set active,
	/// woken and reported once to analytics.
	/// </summary>
	public BuildingController ActivateAttack()
	{
		BuildingController building = GetSectionBuilding();
		if (building == null)
		{
			return null;
		}
		
		if (activeBuilding != building)
		{
			SetActiveBuilding(building);
			building.WakeUp();

			#region GD
			BuildingCardDefinition buildingDef = building.GetBuildingCardDefinition();
			if (buildingDef != null)
			{
				string buildingCategoryID = buildingDef.buildingSubType;
				int buildingLevel = buildingDef.level;
				int buildingActivationNumber = buildingActivationCount;
				MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(AnalyticsDataManager.gamePoints_InGame_CoverPoint,
				                                                              buildingCategoryID,
				                                                              buildingLevel,
				                                                              buildingActivationNumber,
				                                                              MissionManager.ActiveMissionInstance.missionUID);
				buildingActivationCount++;
			}
			#endregion
		}

		return building;
	}

	/// <summary>
	/// Positioner rot is in radians and becomes a Y rotation in degrees; returns identity and false
	/// when there is no current section.
	/// </summary>
	public bool CurrentRouteSectionFacingRotation(out Quaternion rot)
	{
		rot = Quaternion.identity;
		
		RouteSection rs = GetCurrentRouteSection();
		if (rs == null)
		{
			return false;
		}

		rot = Quaternion.Euler(0, rs.positioner.rot * Mathf.Rad2Deg, 0);

		return true;
	}

	/// <summary>
	/// Grid cell at the current section's location; the two ground helpers below build on it and
	/// fail when the cell has no ground object.
	/// </summary>
	public GridCell CurrentGridCell()
	{
		RouteSection rs = GetCurrentRouteSection();
		if (rs == null)
		{
			return null;
		}
		
		return MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(rs.location);
	}

	public Transform CurrentGridCellGroundTransform()
	{
		GridCell cell = CurrentGridCell();
		if (cell != null && cell.GroundObj != null)
		{
			return cell.GroundObj.transform;
		}
		
		return null;
	}
	
	public bool CurrentGridCellGroundPos(out Vector3 pos)
	{
		pos = Vector3.zero;

		GridCell cell = CurrentGridCell();
		if (cell != null && cell.GroundObj != null)
		{
			pos = cell.GroundObj.transform.position;
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Finished means the camera is on the last section and at its last attack, and that attack's
	/// building is absent or destroyed. A section with no attacks counts as finished. A missing
	/// section list is not finished, but an empty one is.
	/// </summary>
	public bool GameFinished()
	{
		List<RouteSection> rss = GetRouteSections();
		if (rss == null)
		{
			return false;
		}

		if (rss.Count == 0)
		{
			return true;
		}
		
		RouteSection rs;
		RouteSectionAttack rsa;
		GetCurrentRouteSectionAndAttack(out rs, out rsa);
		if (rs == null)
		{
			return false;
		}
		
		if (rs != rss[rss.Count - 1])
		{
			return false;
		}
		
		if (rs.attackInfo.Count == 0)
		{
			return true;
		}
		
		if (rsa != rs.attackInfo[rs.attackInfo.Count - 1])
		{
			return false;
		}
		
		GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(rsa.buildingLocation);
		if (cell == null || cell.BuildingObj == null)
		{
			return false;
		}
		
		BuildingController building = cell.GetComponentInChildren<BuildingController>();
		if (building != null && building.Destroyed == false)
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Same test as GameFinished without requiring the last route section, so it answers for
	/// whichever section is current.
	/// </summary>
	public bool SectionFinished()
	{
		RouteSection rs;
		RouteSectionAttack rsa;
		GetCurrentRouteSectionAndAttack(out rs, out rsa);
		if (rs == null)
		{
			return false;
		}
		
		if (rs.attackInfo.Count == 0)
		{
			return true;
		}
		
		if (rsa != rs.attackInfo[rs.attackInfo.Count - 1])
		{
			return false;
		}
		
		GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(rsa.buildingLocation);
		if (cell == null || cell.BuildingObj == null)
		{
			return false;
		}
		
		BuildingController building = cell.GetComponentInChildren<BuildingController>();
		if (building != null && building.Destroyed == false)
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Scans forward from the current section for the first one with attackRequired and a non-null
	/// first attack; the current section counts, so at index 3 a match at 3 wins over one at 5.
	/// </summary>
	public bool GetNearestValidRouteSectionAttack(out RouteSection rs, out RouteSectionAttack rsa)
	{
		rs = null;
		rsa = null;

		List<RouteSection> rss = GetRouteSections();
		if (rss == null)
		{
			return false;
		}
		
		if (cameraRouteHandler == null)
		{
			return false;
		}
		
		int currSectionIndex = cameraRouteHandler.SectionIndex;
		if (currSectionIndex < 0)
		{
			return false;
		}
		
		for (int i = currSectionIndex; i < rss.Count; i++)
		{
			RouteSection crs = rss[i];
			if (crs == null)
			{
				continue;
			}
			
			if (crs.attackRequired == false)
			{
				continue;
			}
			
			if (crs.attackInfo == null || crs.attackInfo.Count == 0)
			{
				continue;
			}
			
			RouteSectionAttack crsa = crs.attackInfo[0];
			if (crsa == null)
			{
				continue;
			}

			rs = crs;
			rsa = crsa;

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// True when the nearest section needing an attack has the same location as section 0.
	/// nextBuilding is filled whenever that attack's cell exists, even when the result is false.
	/// </summary>
	public bool IsCurrentRouteSectionAtPier(out BuildingController nextBuilding)
	{
		nextBuilding = null;

		RouteSection rs0 = GetRouteSection(0);
		if (rs0 == null)
		{
			return false;
		}

		RouteSection rs1;
		RouteSectionAttack rsa1;
		if (GetNearestValidRouteSectionAttack(out rs1, out rsa1))
		{
			GridCell cell1 = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(rsa1.buildingLocation);
			if (cell1 != null)
			{
				nextBuilding = cell1.GetComponentInChildren<BuildingController>();
			}

			return rs1.location == rs0.location;
		}

		return false;
	}

	/// <summary>
	/// Checked in order: a valid MenuController gives FrontEnd, a null brain gives Inactive, and an
	/// unowned brain always attacks. An owned brain attacks only for the active building, gets
	/// Attack_Wall when its building is in range of the current section, and is otherwise Inactive.
	/// </summary>
	public AliveState GetAIBrainAliveState(AIBrain brain)
	{
		if (MonoSingleton<MenuController>.ValidInstance(false))
		{
			return AliveState.FrontEnd;
		}

		if (brain == null)
		{
			return AliveState.Inactive;
		}

		if (brain.ownerBuilding == null)
		{
			return AliveState.Attack;
		}

		BuildingController active = GetActiveBuilding();
		if (active == null)
		{
			return AliveState.Inactive;
		}

		if (brain.ownerBuilding == active)
		{
			return AliveState.Attack;
		}
		else if (IsEnemyWithinWallAttackRadiusOfSquad(brain.ownerBuilding))
		{
			return AliveState.Attack_Wall;
		}

		return AliveState.Inactive;
	}
	
	/// <summary>
	/// Counts hex steps between the enemy building card's grid position and the current section
	/// location. The range is inclusive at both ends, e.g. inner 2 and range 4 accept distances 2,
	/// 3 and 4, and a range of 0 or less never matches.
	/// </summary>
	public bool IsEnemyWithinWallAttackRadiusOfSquad(BuildingController enemyOwnerBuilding)
	{
		if (enemyOwnerBuilding == null)
		{
			return false;
		}
		
		BuildingCardDefinition cardDef = enemyOwnerBuilding.GetBuildingCardDefinition();
		if (cardDef == null)
		{
			return false;
		}
		
		int inner = cardDef.innerRange;
		int outer = cardDef.range;
		if (outer <= 0)
		{
			return false;
		}
		
		if (MissionManager.ActiveMissionInstance == null)
		{
			return false;
		}
		
		IslandCards islandCards = MissionManager.ActiveMissionInstance.islandCards;
		if (islandCards == null)
		{
			return false;
		}
		
		MetaCard enemyBuildingCard = islandCards.Card(enemyOwnerBuilding.BuildingCardMetaID());
		if (enemyBuildingCard == null)
		{
			return false;
		}
		
		RouteSection rs = GetRouteSection(cameraRouteHandler.SectionIndex);
		if (rs == null)
		{
			return false;
		}
		
		GridLocation loc0 = rs.location;
		GridLocation loc1 = new GridLocation(enemyBuildingCard.GridY, enemyBuildingCard.GridX);
		
		Hex hex0 = new Hex(loc0);
		Hex hex1 = new Hex(loc1);
		
		int distApart = Hex.Distance(hex1, hex0);
		if (distApart >= inner && distApart <= outer)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same inclusive inner-to-outer hex test, here between the attacker card's and attackee card's
	/// grid locations, using the attacker's card definition for the range.
	/// </summary>
	public bool BuildingWithinAttackRadius(BuildingController attackee, MetaCard attackerCard)
	{
		BuildingCardDefinition attackerCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(attackerCard.FID);
		BuildingCardDefinition attackeeCardDef = attackee.GetBuildingCardDefinition();

		int inner = attackerCardDef.innerRange;
		int outer = attackerCardDef.range;
		if (outer <= 0)
		{
			return false;
		}
		
		IslandCards islandCards = MissionManager.GetIslandCards();

		MetaCard attackeeCard = islandCards.Card(attackee.BuildingCardMetaID());

		GridLocation loc0 = attackerCard.GridLocation();
		GridLocation loc1 = attackeeCard.GridLocation();
		
		Hex hex0 = new Hex(loc0);
		Hex hex1 = new Hex(loc1);
		
		int distApart = Hex.Distance(hex0, hex1);
		if (distApart >= inner && distApart <= outer)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Passes the exit reason straight to LevelController.EndLevel.
	/// </summary>
	public void EndMission(LevelController.LevelExitReason exitReason)
	{
		LevelController.EndLevel(exitReason);
	}
}
