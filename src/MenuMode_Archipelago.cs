/*
 * Drives the archipelago map menu. It loads the scene's plots and grid, assigns visible and
 * cycling PVE missions to plots, and each frame turns touch input into taps, pans, pinch zooms and
 * twists of a 3D map camera that orbits a look-at target. Begin must run InitMenuScene before
 * SetupPVEMissions and the tutorial arrow, because InitMenuScene fills plotUIs, the plot array
 * sorted by plotIndex that the others index into. Update first consumes one-shot focus requests
 * left on ArchipelagoManager, then handles input, then calls UpdateMapCamera, which decays the
 * shared pan, zoom and rotation deltas and rebuilds the camera pose. Taps are routed through
 * inputControl, the collider pressed first, so a later move or release reaches the same plot or
 * grid cell.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_Archipelago : MenuMode
{
	/// <summary>
	/// Scene name used both to find this mode's root node and as the only entry returned by
	/// DoEnumerateScenes.
	/// </summary>
	public static readonly string modeScene = "MenuScene_Archipelago";
	private static readonly string preferenceMapCamPosX = "UI_MapCam_PosX3";
	private static readonly string preferenceMapCamPosY = "UI_MapCam_PosY3";
	private static readonly string preferenceMapCamPosZ = "UI_MapCam_PosZ3";

	/// <summary>
	/// Scene lookups, plot prefab loading and button binding happen once here, while per-visit
	/// setup is left to Begin.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		this.uiScene = MenuController.GetSceneRootNode(modeScene);
		this.uiRoot = Helper.FindInChildren<UIRoot>(this.uiScene, "UI");

		MonoSingletonAuto<ArchipelagoManager>.Instance.LoadPlotPrefabs();

		// looking for cloudcircle
		GameObject uiRootSearch = MenuController.GetSceneRootNode(modeScene);
		// cloudCircle is scaled later in InitMenuScene by the searchplane building level, and that
		// code skips the scaling when it is null.
		cloudCircle = Helper.FindInChildren<Transform>(uiRootSearch, "CloudCircle").gameObject;


		// Binding only wires the button to its handler; the event handlers are installed in Begin
		// and removed in End.
		this.buttonSquadBuilder.Bind(
			Helper.FindInChildren<UIButton>(this.uiScene, "Button:Squad Builder"),
			this.OnClickSquadBuilder,
			XUIButton.StateType.AnimateImageBrightness);
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		MonoSingletonAuto<PVPManager>.Instance.ClosePVPSession();

		// Stop any re/set mission
		MonoSingletonAuto<MissionManager>.Instance.ClearMissionInstance();

		// InitMenuScene must come first because it builds plotUIs, which SetupPVEMissions, the
		// tutorial arrow and End all iterate or index.
		this.InitMenuScene(menuController);

		this.AddButtonHandlers();

		ModalTopStripDialog.HideBackButton();
		ModalLeftStripDialog.Enable();
		ModalLeftStripDialog.ShowChatButton();

		MenuController.ForceUIRootUpdate(MenuMode_Archipelago.modeScene);
		MenuController.EnableMapCamera(true);

		// Pushed here and popped in End, so the back button leads to the main menu only while this
		// mode is active.
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(
			new MenuController.BackButtonDelegate(this.OnAndroidBackButton),
			false);

		// Set Map Camera
		Camera mapCamera = MenuController.GetMap3DCamera();
		// Set after InitMenuScene's camera step, this position holds only until the next Update
		// recomputes the pose from lookAtTransform.
		mapCamera.transform.position = new Vector3(8.2f, 10.0f, 12.0f);
		mapCamera.transform.rotation.Set(60.0f, 180.0f, 0.0f, 0.0f);

		this.SetupPVEMissions();

		// Flags for the resource display. The bits 12 are added only when the profile holds the
		// PVP unlock card, and End passes 0 to turn the display off.
		int resourceFlags = 480;
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard("attributePVPUnlock_1");
		if(card != null)
		{
			resourceFlags |= 12;
		}
		MonoSingletonAuto<ResourceManager>.Instance.EnableStats(resourceFlags);

		// Look for complete prior mission stages
		MonoSingletonAuto<ArchipelagoManager>.Instance.BuildPreviousMissionStages();

		// The squad builder button is shown only once the HQ level reaches the squad mode minimum;
		// otherwise it is hidden on every Begin.
		if (MonoSingletonAuto<ProfileManager>.Instance.GetHQLevel() >= MetaConstsManager.metaConsts.minLevelForSquadMode)
		{
			this.buttonSquadBuilder.GetUIButton().Visibility = UIElement.VisibilityType.Visible;
		}
		else
		{
			this.buttonSquadBuilder.GetUIButton().Visibility = UIElement.VisibilityType.Hidden;
		}

		MenuMode_Archipelago.UpdateTutorialArrow(false);

		// A focus request stored for the start of the visit is moved into focusOnMissionUID, which
		// Update consumes on its next frame. The begin slot is emptied so the request fires only
		// once.
		if (!string.IsNullOrEmpty(MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUIDAtBegin))
		{
			MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUID = MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUIDAtBegin;
			MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUIDAtBegin = string.Empty;
		}
	}

	public override void End(MenuController menuController, int nextMode)
	{
		// Teardown mirrors Begin: handlers off, camera off, plot effects stopped, back delegate
		// popped, resource display cleared, then the base class ends.
		this.RemoveButtonHandlers();
		ModalTopStripDialog.HideBackButton();
		MenuController.EnableMapCamera(false);

		foreach(UIPlotBase uiPlot in this.plotUIs)
		{
			uiPlot.KillPlayingEffects();
		}

		// A new delegate over the same target and method compares equal to the one pushed in
		// Begin.
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(new MenuController.BackButtonDelegate(this.OnAndroidBackButton));

		// turn OFF res display
		MonoSingletonAuto<ResourceManager>.Instance.EnableStats(0);

		base.End(menuController, nextMode);
	}

	public override void Shutdown(MenuController menuController)
	{
		base.Shutdown(menuController);

		// plotUIs stays null if InitMenuScene never ran, and in that case the destroy loop is
		// skipped.
		if (this.plotUIs != null)
		{
			foreach (UIPlotBase uiPlot in this.plotUIs)
			{
				uiPlot.Destroy();
			}
		}

		// The grid and plot prefabs made in InitMenuScene and Awake are released last, after the
		// plots that use them have been destroyed.
		MonoSingletonAuto<ArchipelagoManager>.Instance.DestroyGrid();

		MonoSingletonAuto<ArchipelagoManager>.Instance.UnloadPlotPrefabs();
	}

	private void InitMenuScene(MenuController menuController)
	{
		ArchGrid archGrid = Helper.FindInChildren<ArchGrid>(this.uiScene, "Grid");

		// Terrain, camera, look-at target and grid are set up once per mode lifetime, while the
		// grid refresh and chest attachment below run on every Begin.
		if (!this.isInitialised)
		{
			// Turn back on the terrain that we disable when we transition out of the archipelago
			Transform terrain = Helper.FindInChildren<Transform>(this.uiScene, "ArchipelagoViewer");
			terrain.gameObject.SetActive(true);

			this.uiBorderMapBackground = Helper.FindInChildren<UIBorder>(this.uiScene, "Border: Map Background");

			this.mapCamera = MenuController.GetMap3DCamera();
			this.lookAtTransform = Helper.FindInChildren<Transform>(this.uiScene, "LookAtGameObject");

			MonoSingletonAuto<ArchipelagoManager>.Instance.CreateGrid(archGrid);

			this.isInitialised = true;
		}

		MonoSingletonAuto<ArchipelagoManager>.Instance.UpdateGrid();

		MonoSingletonAuto<ArchipelagoManager>.Instance.AttachChests();

		// Only the first building card with the searchplane subtype counts; when there is none,
		// the level stays 0.
		int searchplaneLevel = 0;
		MetaCard[] metaCards = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
		foreach (var metaCard in metaCards)
		{
			BuildingCardDefinition bcd = BuildingCardDefinition.Definition(metaCard);
			if (bcd.buildingSubType == BuildingCardDefinition.buildingSubTypeSearchplane)
			{
				searchplaneLevel = bcd.level;
				break;
			}
		}

		// update the circle
		if (cloudCircle != null)
		{
			// The scale grows 0.05 per level and is capped at level 5: level 0 gives 0.08, level 3
			// gives 0.23, and level 7 still gives 0.33.
			float cloudScale = 0.08f + Mathf.Min(searchplaneLevel, 5) * 0.05f;
			cloudCircle.transform.localScale = new Vector3(cloudScale, cloudScale, cloudScale);
		}

		// Plots are enumerated again on each Begin and bound to the grid before the camera step
		// sizes their buttons.
		this.enumeratePlots();

		foreach (UIPlotBase uiPlot in this.plotUIs)
		{
			uiPlot.Bind(archGrid);
		}

		// Runs one camera step so the plot buttons get their perspective scale and rotation before
		// the first Update.
		this.UpdateMapCamera(true);
	}

	// For tutorial to focus the arrow
	public static void UpdateTutorialArrow(bool forcePVPShip = false)
	{
		// The microtransaction tutorial needs the special PVP touch carrier to be available, pretty 
		// much like we do the tutorial, we should support targeting a different carrier, this is hid under the forcePVPShip bool
		string activeTutorialID = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID();
		// Tutorials whose IDs start with build or upgrade leave the arrow untouched.
		if (!string.IsNullOrEmpty(activeTutorialID))
		{
			if (activeTutorialID.StartsWith("build") || activeTutorialID.StartsWith("upgrade"))
			{
				return;
			}
		}

		string missionUID = UITutorialArrowHelpers.GetFocusOn_Archipelago(forcePVPShip);
		if (missionUID != null)
		{
			// This static method reaches the live mode instance; if there is none, nothing is
			// tracked.
			MenuMode_Archipelago menuArchigrip = MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_Archipelago>();
			if (menuArchigrip != null)
			{
				foreach (var plot in menuArchigrip.plotUIs)
				{
					// The PVP enemy UID matches any UIPlotPVP instead of comparing mission UIDs.
					// Every matching plot gets the arrow and a focus, so with several matches the
					// last one in plotIndex order keeps the camera target.
					if (missionUID == MetaConstsManager.metaConsts.missionUID_pvpEnemy ? plot is UIPlotPVP : plot.MissionUID() == missionUID)
					{
						UITutorialArrow.Track3D(
							plot.GetUIRoot(),
							UITutorialArrow.Position.Above,
							UITutorialArrow.ZTrack.Absolute,
							-20,
							1.0f,
							new Vector2(0.5f, 0.5f),
							"EPSUI");

						menuArchigrip.FocusOnPlot(plot, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Calculates the start position for the touch.
	/// </summary>
	private Vector3 GetTouchWorldPosStart(Vector3 pos)
	{
		// The normal case.  Just use the touch position as is.
		Vector3 newTouchWorldPosStart = Vector3.zero;
		// Casts from the screen point into the map. With no hit on the masked layer, the result
		// stays Vector3.zero.
		Ray ray = mapCamera.ScreenPointToRay(pos);
		int layerMask = int.MinValue;

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 10000.0f, layerMask))
		{
			if (hit.transform != null && hit.transform.gameObject != null)
			{
				newTouchWorldPosStart = hit.point;
				// The hit point is shifted 5 units along world z before it is returned.
				newTouchWorldPosStart.z += 5.0f;
			}
		}

		return newTouchWorldPosStart;
	}

	private void UpdateMapCamera(bool forceUpdate)
	{
		// camHeight is a zoom fraction: 1 puts the camera 10 units from the target and 0 puts it
		// 35 units away, along a fixed 140 degree angle in the y-z plane.
		float scaleRatio = 0.5f;
		float viewingAngle = 140.0f;


		Vector2 panLimitsY = new Vector2(10.0f, 35.0f); // x is min, y is max. 
		Vector2 panLimitsX = new Vector2(-10.0f, 26.0f); // x is min, y is max. 
		Vector2 panLimitsZ = new Vector2(-10.0f, 26.0f); // x is min, y is max. 

		// Update the delta sums based on any changes..
		this.scaleDeltaX *= 0.9f;
		// Every delta decays by 10% per call, so a released pan or pinch coasts to a stop. A delta
		// of 10 falls to about 3.5 after ten frames.
		this.panDeltaX *= 0.9f;
		this.panDeltaY *= 0.9f;
		this.angleDelta *= 0.9f;

		// Past either end of 0..1 the zoom springs back. At camHeight -0.1 the delta gains 0.05
		// and is then cut to 20%, which pushes the height up toward 0.
		if (this.camHeight < 0.0f)
		{
			this.scaleDeltaX -= scaleRatio * this.camHeight;
			this.scaleDeltaX *= 0.2f;
		}
		else if (this.camHeight > 1.0f)
		{
			this.scaleDeltaX -= scaleRatio * (this.camHeight - 1.0f);
			this.scaleDeltaX *= 0.2f;
		}

		// The decayed zoom delta is divided by DefinitionScalar and doubled before it moves the
		// height.
		this.camHeight += 2.0f * (this.scaleDeltaX / UIManager.DefinitionScalar);

		// We're not going to clamp the rotation
		this.camRotation += this.angleDelta;

		// PAN THE MAP
		float panMult = (0.012f + (1.0f - camHeight) * 0.025f) / UIManager.DefinitionScalar;
		// Pan speed rises as the camera pulls back. At camHeight 0.9 the multiplier is 0.0145 and
		// at 0 it is 0.037, each divided by DefinitionScalar. Forward is flattened below so that
		// vertical drags slide the target across the ground.
		lookAtTransform.position -= panMult * this.mapCamera.transform.right * this.panDeltaX;

		Vector3 flatDirForward = (this.mapCamera.transform.forward);
		flatDirForward.y = 0.0f;
		lookAtTransform.position += panMult * flatDirForward.normalized * this.panDeltaY;

		// Only x and z are clamped to -10..26; the target's height is never changed here.
		Vector3 newLookAtPos = lookAtTransform.position;
		newLookAtPos.x = Mathf.Clamp(newLookAtPos.x, panLimitsX.x, panLimitsX.y);
		newLookAtPos.z = Mathf.Clamp(newLookAtPos.z, panLimitsZ.x, panLimitsZ.y);
		lookAtTransform.position = newLookAtPos;
		// Done Panning

		float camZoomPos = panLimitsY.x + (1.0f - this.camHeight) * (panLimitsY.y - panLimitsY.x);

		// The offset is rebuilt from scratch on every call and then rotated by camRotation, so
		// camRotation is the total yaw about the target. At camHeight 0.9 the distance is 10 + 0.1
		// * 25 = 12.5, about 9.58 up and 8.03 along z before rotation.
		this.mapCamera.transform.position = lookAtTransform.position + new Vector3(0.0f,
			camZoomPos * -Mathf.Cos(viewingAngle * Mathf.Deg2Rad),
			camZoomPos * Mathf.Sin(viewingAngle * Mathf.Deg2Rad));

		// Now ROTATE

		// First get direction for rotating camera
		var direction = this.mapCamera.transform.position - /* Target */lookAtTransform.position;

		// Now rotate it by the accumulated angle
		direction = Quaternion.Euler(0.0f, this.camRotation, 0.0f) * direction;

		// Now add up the target position to get the new actual position
		this.mapCamera.transform.position = direction + /* Target */ lookAtTransform.position;

		// Focus type mode
		this.mapCamera.transform.LookAt(lookAtTransform.position);

		// Each plot button is scaled by its distance to the camera and turned to the camera's yaw.
		// At distance 20 the scale is 0.013 / DefinitionScalar.
		float cameraAngle = mapCamera.transform.eulerAngles.y;
		foreach (UIPlotBase uiPlot in this.plotUIs)
		{
			if (uiPlot != null)
			{
				float distance = (uiPlot.transform.position - mapCamera.transform.position).magnitude;
				float scale = (0.003f + distance * 0.0005f) / UIManager.DefinitionScalar;
				uiPlot.SetButtonPerspectiveScale(scale);
				uiPlot.SetButtonPerspectiveRotation(cameraAngle);
				uiPlot.UpdateRotationScale();
			}
		}
	}

	private bool IsMapUnderTap()
	{
		Rect renderRect = UIUtility.CalculateRenderRect(this.uiBorderMapBackground);
		// Mouse y counts from the bottom of the screen, so it is flipped to top-down and the rect
		// height is negated before the containment test.
		renderRect.height = -renderRect.height; // flip it to match the mouse pos
		Vector3 pos = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0.0f);

		return renderRect.Contains(pos);
	}

	UIPlotBase GetPlotBase(Transform trans)
	{
		UIPlotBase uiPlotBase = trans.GetComponent<UIPlotBase>();
		// Walks up from the hit transform until a transform carrying a UIPlotBase is found, so
		// callers must pass colliders that sit under a plot.
		while (uiPlotBase == null)
		{
			trans = trans.parent;
			uiPlotBase = trans.GetComponent<UIPlotBase>();
		}

		return uiPlotBase;
	}

	private void OnClickMap(Vector3 mousePosition)
	{
		RaycastHit hit1, hit2, hit3;
		bool hitSomething1 = false;
		bool hitSomething2 = false;
		bool hitSomething3 = false;

		Ray ray = mapCamera.ScreenPointToRay(mousePosition);

		// Three casts on separate masks: a single-layer mask for plot geometry, layer 14 for icon
		// buttons and layer 24 for grid cells.
		hitSomething1 = Physics.Raycast(ray, out hit1, 10000.0f, int.MinValue);
		hitSomething2 = Physics.Raycast(ray, out hit2, 10000.0f, 1 << 14);
		hitSomething3 = Physics.Raycast(ray, out hit3, 10000.0f, 1 << 24);

		// The priority is icon button first, then any non-ocean hit on the first mask, then a grid
		// cell. Only the first match is pressed, and its collider is kept in inputControl for the
		// later move or release.
		if (hitSomething2 && hit2.transform != null && hit2.transform.gameObject != null &&
			hit2.transform.gameObject.name == "IconButton")
		{
			UIButton button = hit2.transform.gameObject.GetComponent<UIButton>();
			if (button != null)
			{
				UIPlotBase foundPlot = GetPlotBase(hit2.transform);
				this.inputControl = hit2.collider;
				foundPlot.OnClick();
			}
		}
		else if (hitSomething1 && hit1.transform != null && hit1.transform.gameObject != null &&
			hit1.transform.gameObject.name != "MAP_OceanMetal")
		{
			UIPlotBase foundPlot = GetPlotBase(hit1.transform);

			this.inputControl = hit1.collider;
			foundPlot.OnClick();
		}
		else if (hitSomething3 && hit3.transform != null && hit3.transform.gameObject != null)
		{
			ArchGridCell cell = hit3.transform.gameObject.GetComponent<ArchGridCell>();
			if (cell != null)
			{
				this.inputControl = hit3.collider;
				cell.OnClick();
			}
		}
	}

	private void OnReleaseMap(Vector3 mousePosition)
	{
		// Flick it off...
		if (this.inputControl != null)
		{
			// The stored collider decides the target: a grid cell gets its own OnRelease, and
			// anything else is resolved to its plot.
			ArchGridCell gridCell = this.inputControl.gameObject.GetComponent<ArchGridCell>();
			UIPlotBase foundPlot = null;
			if (gridCell != null)
			{
				gridCell.OnRelease();
			}
			else
			{
				foundPlot = GetPlotBase(this.inputControl.transform);
				foundPlot.OnRelease();
			}
		}

		// Cleared in every case so that one press yields at most one release or leave.
		this.inputControl = null;
	}

	/// <summary>
	/// Called once a drag passes the threshold. The pressed item gets OnLeave and inputControl is
	/// cleared, so lifting the finger later triggers no release.
	/// </summary>
	private void OnMoveMap(Vector3 mousePosition)
	{
		// Flick it off...
		if (this.inputControl != null)
		{
			ArchGridCell gridCell = this.inputControl.gameObject.GetComponent<ArchGridCell>();
			if (gridCell != null)
			{
				gridCell.OnLeave();
			}
			else
			{
				UIPlotBase foundPlot = GetPlotBase(this.inputControl.transform);

				foundPlot.OnLeave();
			}
		}

		this.inputControl = null;
	}

	public void enumeratePlots()
	{
		// Inactive plots are included, and sorting by plotIndex lets island index n map to
		// plotUIs[n - 1] in SetupPVEMissions.
		this.plotUIs = this.uiScene.GetComponentsInChildren<UIPlotBase>(true);
		System.Array.Sort(this.plotUIs, cou);
	}
	static System.Comparison<UIPlotBase> cou = (x, y) =>
	{
		return x.plotIndex.CompareTo(y.plotIndex);
	};


	/// <summary>
	/// Set up pve missions
	/// </summary>
	private void SetupPVEMissions()
	{
		List<int> populatedIndices = new List<int>();

		ModalMissionPopupDialog dialog = ModalMissionPopupDialog.FetchDialog();
		// An open mission popup for a mission that is no longer visible is dismissed before the
		// plots are reassigned.
		if (dialog != null && !MonoSingletonAuto<MissionManager>.Instance.IsMissionVisible(dialog.MissionUID()))
		{
			dialog.DismissDialog();
		}

		MonoSingletonAuto<ArchipelagoManager>.Instance.CollectPVEMissions();

		List<MetaMissionData> currentVisibleMissions = MonoSingletonAuto<ArchipelagoManager>.Instance.currentVisibleMissions;
		List<MetaMissionData> currentCyclingMissions = MonoSingletonAuto<ArchipelagoManager>.Instance.currentCyclingMissions;

		foreach (MetaMissionData missionData in currentVisibleMissions)
		{
			MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(missionData.hash);
			// Island indices are 1-based and 0 means no plot, so islandIndex 3 lands on
			// plotUIs[2]. The stage comes from the mission's saved stat.
			int islandIndex = missionData.stages[stat.Stage].islandIndex;
			if(islandIndex != 0)
			{
				int previousMissionStage = MonoSingletonAuto<ArchipelagoManager>.Instance.PreviousMissionStage(missionData);
				plotUIs[islandIndex - 1].SetMissionUID(missionData.hash, previousMissionStage);
				populatedIndices.Add(islandIndex - 1);
			}
		}

		//THis is needed because if you just loop around the 'CurrentvisibleMissions' you would miss mission that havent been acclimated yet.
		//General principle is that if there is a acclimate mission that doesnt have a base mission completed it would be in the currentCyclingmission and not current visible mission

		// Cycling
		foreach (MetaMissionData cyclingData in currentCyclingMissions)
		{
			if (MonoSingletonAuto<MissionManager>.Instance.IsMissionVisible(cyclingData.hash))
			{
				// Use the current stat stage
				MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(cyclingData.hash);

				int islandIndex = cyclingData.stages[stat.Stage].islandIndex;
				if (islandIndex != 0)
				{
					string foundMissionUID = plotUIs[islandIndex - 1].MissionUID();
					// A plot that a visible mission has already claimed is left alone. A cycling
					// mission only fills a plot not yet claimed this pass or one it already owns.
					if(populatedIndices.Contains(islandIndex - 1) && foundMissionUID != cyclingData.hash)
					{
						continue;
					}

					int previousMissionStage = MonoSingletonAuto<ArchipelagoManager>.Instance.PreviousMissionStage(cyclingData);
					plotUIs[islandIndex - 1].SetMissionUID(cyclingData.hash, previousMissionStage);
					populatedIndices.Add(islandIndex - 1);
				}
			}
		}
		// Should Clean Plots...
		for (int i = 0; i < plotUIs.Length; i++)
		{
			// Plots claimed by neither pass are cleared, so a mission that has left both lists
			// stops showing.
			if (!populatedIndices.Contains(i))
			{
				plotUIs[i].ClearMissionUID();
			}
		}
	}

	public void FocusOnPlot(string missionUID, bool openDialog)
	{
		UIPlotBase foundPlot = null;
		foreach (UIPlotBase plot in this.plotUIs)
		{
			// The PVP enemy UID matches the first UIPlotPVP, while other UIDs must equal the
			// plot's mission. Without a match the camera does not move.
			if (missionUID == MetaConstsManager.metaConsts.missionUID_pvpEnemy ? plot is UIPlotPVP : plot.MissionUID() == missionUID)
			{
				foundPlot = plot;
				break;
			}
		}

		if (foundPlot != null)
		{
			FocusOnPlot(foundPlot, openDialog);
		}

	}

	public void FocusOnPlot(UIPlotBase foundPlot, bool openDialog)
	{
		// Only the look-at target jumps. The camera follows on the next UpdateMapCamera, which
		// also clamps the target to the pan limits.
		this.lookAtTransform.position = foundPlot.gameObject.transform.position;
		// Focus on it for the 'user'

		if (openDialog)
		{
			// OnRelease is the same call a finished tap makes, so opening the dialog behaves like
			// tapping the plot.
			foundPlot.OnRelease();
		}

	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		// A pending focus request is consumed once, and the frame then returns early, skipping the
		// mission refresh, input handling and the camera step.
		if (MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUID != string.Empty)
		{
			// Turn off dialog on pvp, because we know dave's lair isnt ready. It will eventually be added quietly
			bool openDialog = MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUID != MetaConstsManager.metaConsts.missionUID_pvpEnemy;
			FocusOnPlot(MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUID, openDialog);
			MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUID = string.Empty;
			return;
		}

		// Do we highlight our most resourceful island?
		if (!string.IsNullOrEmpty(MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionBestResource))
		{
			string resourceID = MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionBestResource;
			MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionBestResource = string.Empty;

			// Only active PVE plots compete. Rewards are read as "id:amount" strings, and the
			// highest amount whose string starts with resourceID wins. With "X:120" on one plot
			// and "X:300" on a later one, the later plot is focused; a tie keeps the earlier plot.
			int maxResourceSearched = 0;
			string focusMissionUID = string.Empty;

			foreach (UIPlotBase plot in this.plotUIs)
			{
				if (plot is UIPlotPVE == false)
				{
					continue;
				}
				if (plot.isActiveAndEnabled == false)
				{
					continue;
				}

				string missionUID = plot.MissionUID();
				MetaMissionData missionData = MonoSingletonAuto<MissionManager>.Instance.FindMission(missionUID);
				if (missionData != null)
				{
					MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(missionUID);
					int missionStage = stat != null ? stat.Stage : 0;

					MetaStageData currentStageData =  missionData.stages[missionStage];
					IslandCards islandCards = new IslandCards(missionData, missionStage, 1);
					List<string> maxReward = islandCards.MaxPathRewards();
					if (maxReward != null)
					{
						foreach (string reward in maxReward)
						{
							if (reward.StartsWith(resourceID))
							{
								string[] rewards = reward.Split(':');
								int value = 0;
								if (rewards != null && rewards.Length == 2)
								{
									if(int.TryParse(rewards[1], out value))
									{
										if (value > maxResourceSearched)
										{
											maxResourceSearched = value;
											focusMissionUID = missionUID;
										}
									}
								}
							}
						}
					}
				}
			}
			if (string.IsNullOrEmpty(focusMissionUID) == false)
			{
				this.FocusOnPlot(focusMissionUID, true);
			}
		}


		// Missions are reassigned whenever the manager reports a change, even in the middle of a
		// visit.
		if (MonoSingletonAuto<ArchipelagoManager>.Instance.missionsNeedUpdate())
		{
			this.SetupPVEMissions();
		}

		// Handle other (popup) input - before we update that map...
		if (MonoSingletonAuto<UIManager>.Instance.HasInputControl())
		{
			// While the UI holds input control, the map takes no touches and skips the camera step
			// for this frame.
			return;
		}

		if (Input.touchCount > 0)
		{
			// touchHasOccurred is set on the first frame a touch is over the map; until then,
			// frames only test for that.
			if (this.touchHasOccurred)
			{
				this.touchHeldFrameCount++;

				if (Input.touchCount == 1)
				{
					// Pan
					Touch touch = Input.GetTouch(0);
					if (!this.touchPanData.isActive)
					{
						this.touchPanData.isActive = true;
						this.touchPanData.fingerID = touch.fingerId;
						this.touchPanData.initialPosition = touch.position;
						this.touchPanData.lastGoodPosition = touch.position;
					}
					else
					{
						// Will not pan if we haven't move enough
						if (this.touchPanData.fingerID == touch.fingerId)
						{
							float dragDistance = Vector2.Distance(touch.position, this.touchPanData.initialPosition);
							// Panning starts at 15 scaled pixels from the start point and the tap
							// flag clears at 30, so between the two the finger both pans and keeps
							// tapHasOccurred set.
							this.tapHasOccurred = dragDistance < this.maxDeltaForClick * UIManager.DefinitionScalar;

							this.touchPanData.deltaPosition = touch.position - this.touchPanData.lastGoodPosition;
							if (dragDistance >= this.minDeltaForDrag * UIManager.DefinitionScalar)
							{
								// These are values that we may want to tweak
								this.panDeltaX = this.panDeltaX * 0.6f + 0.4f * this.touchPanData.deltaPosition.x;
								this.panDeltaY = this.panDeltaY * 0.6f + 0.4f * -this.touchPanData.deltaPosition.y;

								this.OnMoveMap(Input.mousePosition);
							}

							this.touchPanData.lastGoodPosition = touch.position;
						}
						else
						{
							// A different finger ID ends the pan and cancels the tap.
							this.touchPanData.isActive = false;
							this.tapHasOccurred = false;
						}
					}
				}
				else if (Input.touchCount == 2)
				{
					// Adding a second finger cancels any tap.
					this.tapHasOccurred = false;
					// Cancel pan data, if it is active
					Touch touchA = Input.GetTouch(0);
					Touch touchB = Input.GetTouch(1);

					if (!this.touchPinchZoomData.isActive)
					{
						this.touchPinchZoomData.isActive = true;
						this.touchPinchZoomData.fingerID_A = touchA.fingerId;
						this.touchPinchZoomData.fingerID_B = touchB.fingerId;

						Vector3 middlePoint = Vector3.zero;
						middlePoint.x = 0.5f * (touchA.position.x + touchB.position.x);
						middlePoint.y = 0.5f * (touchA.position.y + touchB.position.y);

						// Values for the pinch zoom
						this.touchPinchZoomData.lastGoodDistance = Vector2.Distance(touchA.position, touchB.position);
						this.touchPinchZoomData.lastGoodAngle = Mathf.Atan2(touchA.position.y - touchB.position.y, touchA.position.x - touchB.position.x); ;
						this.touchPinchZoomData.initialPosition = touchA.position;
						this.touchPinchZoomData.lastGoodPosition = touchA.position;

						this.touchCameraPosStart = mapCamera.transform.position;
						this.touchWorldPosStart = GetTouchWorldPosStart(middlePoint);
						this.zoomVector = this.touchWorldPosStart - this.touchCameraPosStart;
					}
					else
					{
						if ((this.touchPinchZoomData.fingerID_A == touchA.fingerId && this.touchPinchZoomData.fingerID_B == touchB.fingerId) ||
							(this.touchPinchZoomData.fingerID_A == touchB.fingerId && this.touchPinchZoomData.fingerID_B == touchA.fingerId))
						{
							// The zoom delta follows the change in finger spread: spreading by 100
							// pixels in a frame adds 0.06 to 60% of the old delta.
							this.scaleDeltaX = this.scaleDeltaX * 0.6f + 0.0006f * (Vector2.Distance(touchA.position, touchB.position) - this.touchPinchZoomData.lastGoodDistance);
							this.touchPinchZoomData.lastGoodDistance = Vector2.Distance(touchA.position, touchB.position);

							float pinchZoomAngle = Mathf.Atan2(touchA.position.y - touchB.position.y, touchA.position.x - touchB.position.x); ;
							float previousPinchZoomAngle = this.touchPinchZoomData.lastGoodAngle;
							float deltaPinchZoomAngle = pinchZoomAngle - previousPinchZoomAngle;

							// http://answers.unity3d.com/questions/811180/formula-to-lerp-the-shortest-route-between-two-ang.html
							// Keep the angle between -pi and pi
							if (deltaPinchZoomAngle < -Mathf.PI) { deltaPinchZoomAngle = deltaPinchZoomAngle + (2.0f * Mathf.PI); }
							else if (deltaPinchZoomAngle > Mathf.PI) { deltaPinchZoomAngle = deltaPinchZoomAngle - (2.0f * Mathf.PI); }

							// The radian change is converted to degrees and smoothed the same way
							// as the pan deltas.
							this.angleDelta = this.angleDelta * 0.6f + 180.0f / Mathf.PI * 0.4f * deltaPinchZoomAngle;
							this.touchPinchZoomData.lastGoodAngle = Mathf.Atan2(touchA.position.y - touchB.position.y, touchA.position.x - touchB.position.x);

							// Pan Camera
							float dragDistance = Vector2.Distance(touchA.position, this.touchPinchZoomData.initialPosition);
							{
								// The two-finger pan follows touch A alone, measured from where
								// the pinch began.
								this.touchPinchZoomData.deltaPosition = touchA.position - this.touchPinchZoomData.lastGoodPosition;
								if (dragDistance >= this.minDeltaForDrag * UIManager.DefinitionScalar)
								{
									// These are values that we may want to tweak
									this.panDeltaX = this.panDeltaX * 0.6f + 0.4f * this.touchPinchZoomData.deltaPosition.x;
									this.panDeltaY = this.panDeltaY * 0.6f + 0.4f * -this.touchPinchZoomData.deltaPosition.y;

									this.OnMoveMap(Input.mousePosition);
								}

								this.touchPinchZoomData.lastGoodPosition = touchA.position;
							}
						}
						else
						{
							// A different pair of fingers ends the pinch, and three or more
							// touches also end it in the branch below.
							this.touchPinchZoomData.isActive = false;
						}
					}
				}
				else
				{
					this.touchPinchZoomData.isActive = false;
				}
			}
			else if (this.IsMapUnderTap())
			{
				// touchHeldFrameCount starts at 0 and rises on each later frame, so a release
				// fires only for touches that last beyond their first frame.
				this.touchHasOccurred = true;
				this.touchHeldFrameCount = 0;
				if (Input.touchCount == 1)
				{
					this.tapHasOccurred = true;
					this.OnClickMap(Input.mousePosition);
				}
			}
			// Pan Ended
		}
		else
		{
			if (this.touchPanData.isActive)
			{
				// When the fingers lift, a slow pan under 5 scaled units stops at once. A faster
				// pan is kept and coasts down through the decay in UpdateMapCamera.
				Vector2 panValue = new Vector2(this.panDeltaX, this.panDeltaY);
				// We must stop all influence if the delta is below threshold
				if (panValue.magnitude < 5.0f * UIManager.DefinitionScalar)
				{
					this.panDeltaX = 0.0f;
					this.panDeltaY = 0.0f;
				}
			}
			this.touchPanData.isActive = false;
			this.touchPinchZoomData.isActive = false;

			// With a modal open the release is skipped, but touchHasOccurred is still cleared.
			if (!UIRoot.IsModalActive())
			{
				if (this.touchHasOccurred || this.tapHasOccurred)
				{
					if (this.touchHeldFrameCount > 0)
					{
						this.OnReleaseMap(Input.mousePosition);
						tapHasOccurred = false;
					}
				}
			}

			this.touchHasOccurred = false;

		}

		this.UpdateMapCamera(false);
	}

	/// <summary>
	/// Pushed as the back delegate in Begin, it transitions to the main menu.
	/// </summary>
	private void OnAndroidBackButton()
	{
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}

	private void OnClickSquadBuilder(UIControl uiControl)
	{
		MenuMode_SquadBuilder.TransitionToSquadBuilderSetup();
	}

	private void AddButtonHandlers()
	{
		this.buttonSquadBuilder.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{
		this.buttonSquadBuilder.RemoveEventHandlers();
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[] { MenuMode_Archipelago.modeScene, };
	}

	public override void OnBeginTransitionOut()
	{
		base.OnBeginTransitionOut();
		// The chat button shown in Begin is hidden as the transition away starts.
		ModalLeftStripDialog.HideChatButton();
	}

	/// <summary>
	/// Zoom fraction that starts near the close end: 0.9 places the camera 12.5 units from the
	/// target.
	/// </summary>
	private float camHeight = 0.9f;
	/// <summary>
	/// Pan gesture state: initialPosition measures the total drag against the thresholds, and
	/// lastGoodPosition gives the delta for each frame.
	/// </summary>
	private sealed class TouchPanData
	{
		public bool isActive = false;
		public int fingerID;
		public Vector2 initialPosition = Vector2.zero;
		public Vector2 deltaPosition = Vector2.zero;
		public Vector2 lastGoodPosition = Vector2.zero;
	}

	/// <summary>
	/// Pinch state: the two finger IDs must remain the same pair, in either order. Distance and
	/// angle are kept from the previous frame to derive the zoom and the twist.
	/// </summary>
	private sealed class TouchPinchZoomData
	{
		public bool isActive = false;
		public int fingerID_A, fingerID_B;
		public float lastGoodDistance;
		public float lastGoodAngle;
		public Vector2 lastGoodPosition = Vector2.zero;
		public Vector2 initialPosition = Vector2.zero;
		public Vector2 deltaPosition = Vector2.zero;
	}

	private TouchPanData touchPanData = new TouchPanData();
	private TouchPinchZoomData touchPinchZoomData = new TouchPinchZoomData();

	// Values for mouse input
	private Vector3 mouseDownPosStart = Vector3.zero;
	private Vector3 mouseDownPos = Vector3.zero;

	// Values for touch values
	private Vector3 touchWorldPosStart = Vector3.zero;
	private Vector3 touchCameraPosStart = Vector3.zero;
	private Vector3 zoomVector = Vector3.zero;



	private XUIButton buttonSquadBuilder = new XUIButton();

	private bool isInitialised;
	private GameObject uiScene;
	private UIBorder uiBorderMapBackground;

	private bool touchHasOccurred = false;
	private int touchHeldFrameCount = 0;

	private bool panOrPinchZoomHasOccurred = false;
	private bool rotationHasOccurred = false;
	private bool tapHasOccurred = false;
	/// <summary>
	/// Thresholds in pixels, multiplied by UIManager.DefinitionScalar where they are used.
	/// </summary>
	private readonly float minDeltaForDrag = 15.0f;
	private readonly float maxDeltaForClick = 30.0f; 


    /// <summary>
    /// Collider pressed by the current touch; null when nothing is pressed or after a drag has
    /// cancelled the press.
    /// </summary>
    private Collider inputControl = null;


    private Camera mapCamera = null;
	private Transform lookAtTransform = null;

	/// <summary>
	/// Sorted by plotIndex in enumeratePlots, so position i holds island index i + 1.
	/// </summary>
	private UIPlotBase[] plotUIs = null;
    private GameObject cloudCircle = null;

    /// <summary>
    /// Smoothed input deltas written by Update and decayed by UpdateMapCamera. angleDelta is in
    /// degrees and accumulates into camRotation.
    /// </summary>
    private float panDeltaX = 0.0f;
    private float panDeltaY = 0.0f;
    private float scaleDeltaX = 0.0f;
    private float angleDelta = 0.0f;
    private float camRotation = 0.0f;

	private UIRoot statsUIRoot;
	private UIRoot uiRoot;
}
