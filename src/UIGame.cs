/*
 * Turns touches on the 3D island view into camera moves, selection and building edits through a
 * table of input modes held by a LogicControllerBase. The EasyTouch callbacks store the current
 * gesture for fingers 0 and 1 in inputGestures. Each frame Update advances the current mode, and
 * the mode reads those gestures to choose between a tap selection, a one-finger drag of the view,
 * a two-finger zoom and twist, dragging a building, reshaping ground or showing pier information.
 * The selected grid cell, card ID and pier are shared by all modes and by ShowLayout, which draws
 * the footprint and range markers for the selection. Awake registers the modes and enters Intro,
 * OnEnable subscribes to the touch events and forces Inactive, and after twenty seconds without
 * input Inactive hands over to an orbiting Idle camera.
 */
using System;
using System.Collections.Generic;
using ZALVATIA;

using UnityEngine;

/// <summary>
/// Holds the selection and camera state shared by every input mode. The mode handlers read and
/// write these fields directly, so what one mode leaves behind is the starting point for the next.
/// </summary>
public class UIGame : MonoSingleton<UIGame>
{
	/// <summary>
	/// Prefab references assigned on the component. Within this class only prefabMovementArrows is
	/// instantiated, by ShowLayout.
	/// </summary>
	public GameObject prefabDialogFinishNow;
	public GameObject prefabDialogInfo;
	public GameObject prefabDialogUpgrade;
	public GameObject prefabDialogBuild;
	public GameObject prefabDialogPurchase;
	public GameObject prefabDialogSpend;
	public GameObject prefabDialogEnterShop;
	public GameObject prefabDialogBuilders;
	public GameObject prefabCurrencyAmount;
	public GameObject prefabCurrencyAmountLarge;
	public GameObject prefabVariableDecorator;
	public GameObject prefabPanelBuild;
	public GameObject prefabPanelPurchase;
	public GameObject prefabBuildConfirmation;
	public GameObject prefabMovementArrows;
	public GameObject prefabResourceItem;
	public GameObject prefabBuildingUnlocked;
	public GameObject prefabDialogRearm;
    public GameObject prefabDialogRearmAll;
    public GameObject prefabDialogRemove;
    public GameObject prefabDialogBooster;
	public List<CommodityEffectInfo> commodityEffects = new List<CommodityEffectInfo>();

	/// <summary>
	/// Must be assigned before any mode other than Intro runs, because the pan clamp in Update and
	/// the screen-to-world helpers use it directly. Only the Intro update and the end of Idle test
	/// it for null.
	/// </summary>
	Camera camera3D;

	/// <summary>
	/// The cell the current selection is anchored on. When a building is selected during a long
	/// press, this is the building's anchor cell rather than the cell the finger touched.
	/// </summary>
	GridCell selectedGridCell;
	/// <summary>
	/// Used only by Landscape mode, to clear the marker on the last cell it highlighted.
	/// </summary>
	GridCell previousGridCell;
	public GridCell SelectedGridCell
	{
		get { return this.selectedGridCell; }
	}

	/// <summary>
	/// The selected card is stored as an ID and resolved again on every read. A card that has left
	/// both the profile and the island cards therefore reads as null instead of being kept as a
	/// stale reference.
	/// </summary>
	MetaID selectedCardID;
	public MetaCard SelectedCard
	{
		get
		{
			MetaCard result = null;
			if (this.selectedCardID != null)
			{
				// The profile is searched first. The mission's island cards are a fallback only
				// when the profile has no card with this ID.
				result = ProfileManager.Instance.FindCard(this.selectedCardID);
				if (result == null)
				{
					IslandCards islandCards = MissionManager.GetIslandCards();
					if (islandCards != null)
					{
						result = islandCards.Card(this.selectedCardID);
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Uses the same lookup order as SelectedCard: the profile's building at this location first,
	/// then the island cards. It returns null when neither source has a building covering the
	/// location.
	/// </summary>
	public MetaCard GetBuildingCardFromLocation(GridLocation location)
	{
		MetaCard result = ProfileManager.Instance.GetBuildingCardFromLocation(location, null);
		if (result == null)
		{
			IslandCards islandCards = MissionManager.GetIslandCards();
			if (islandCards != null)
			{
				result = islandCards.GetBuildingCardFromLocation(location);
			}
		}
		return result;
	}

	public void UpdateSelectedGridCell(GridCell gridCell)
	{
		this.selectedGridCell = gridCell;
	}

	/// <summary>
	/// Passing null clears the selection's card without touching selectedGridCell.
	/// </summary>
	public void UpdateSelectedCard(MetaCard card)
	{
		if (card != null)
		{
			this.selectedCardID = card.IID;
		}
		else
		{
			this.selectedCardID = null;
		}
	}

	public Camera Camera3D
	{
		get { return this.camera3D; }
		set { this.camera3D = value; }
	}

	/// <summary>
	/// Screen distance a finger must travel before DetectIntent treats the touch as a drag; it is
	/// divided by UIManager.DefinitionScalar at use. groundLevel is the fallback plane height when
	/// a ray hits no grid cell.
	/// </summary>
	float dragTolerance = 10.0f;
	float groundLevel = 46.5f;

	/// <summary>
	/// Zoom keeps the camera between 30 and 120 units from its anchor point. The pan clamp in
	/// Update keeps the view centre within 60 units of the fixed pan point. maxCameraDistanceAngle
	/// is the pitch used by Start and by the Idle orbit.
	/// </summary>
	float minCameraDistance = 30.0f;
	float maxCameraDistance = 120.0f;
	float maxCameraPanRadius = 60.0f;
	float minCameraDistanceAngle = 25.0f;
	float maxCameraDistanceAngle = 45.0f;

	/// <summary>
	/// One slot per finger index, 0 and 1. A non-null slot means that finger is currently down, so
	/// TouchCount never exceeds two and touches with higher finger indices are ignored.
	/// </summary>
	Gesture[] inputGestures = new Gesture[2];
	Vector2 touchPosition = Vector2.zero;

	/// <summary>
	/// World point held under the finger(s) during drag and zoom. It is also the pivot for the
	/// zoom's rotation.
	/// </summary>
	Vector3 touchTargetPosition = Vector3.zero;

	Vector2 initialTouchPosition = Vector3.zero;
	Vector3 initialCameraPosition = Vector3.zero;

	/// <summary>
	/// LeanTween IDs. A value of -1 means no tween of that kind is being tracked.
	/// </summary>
	int introTweenID = -1;
	int moveTweenID = -1;
	int releaseInertiaTweenID = -1;

	/// <summary>
	/// Hex difference between the touched cell and the building's anchor cell. BuildingRelocator
	/// receives it so the building keeps the same offset under the finger while it moves.
	/// </summary>
	Hex selectionOffset = new Hex();

	Vector3 selectedBuildingOffset = Vector3.zero;

	/// <summary>
	/// Set only while a building is being dragged in Relocate mode. It is cleared when all fingers
	/// lift.
	/// </summary>
	BuildingRelocator buildingRelocator;
	GridCell clickedGridCell;

	/// <summary>
	/// Camera speed on the XZ plane, filled in by DragView. Inactive decays it to zero to make the
	/// camera glide after a drag is released.
	/// </summary>
	Vector3 dragVelocity = Vector3.zero;
	bool lockSelection;
	public bool LockSelection
	{
		get { return this.lockSelection; }
		set { this.lockSelection = value; }
	}

	ZALVATIA.EaseValue easeValue = new ZALVATIA.EaseValue();

	LogicControllerBase inputLogicController = new LogicControllerBase();

	/// <summary>
	/// Pier currently selected for route display; Update redraws its route markers every frame
	/// while it is set.
	/// </summary>
	UIIndexer selectedPier = null;
	public UIIndexer SelectedPier
	{
		get { return this.selectedPier; }
		// Markers and flash are cleared only when the value becomes null. For this reason
		// DetectIntent calls HideSelection before assigning a different pier.
		set
		{
			if (value == null && this.selectedPier != null)
			{
				LevelBuilder.Instance.Route.DisableRouteCellMarkers(this.selectedPier.pierID);
				this.selectedPier.Flash(false);
			}
			this.selectedPier = value;
		}
	}

	/// <summary>
	/// One flag per pier route, six in all. OnEnable pushes every flag to LevelBuilder.
	/// </summary>
	bool[] showPierPath = new bool[6];

	/// <summary>
	/// Indexes of 6 or more read as false, and SetShowingPierPath ignores them.
	/// </summary>
	public bool GetShowingPierPath(int index)
	{
		if (index >= showPierPath.Length)
		{
			return false;
		}
		return showPierPath[index];
	}

	public void SetShowingPierPath(int index, bool state)
	{
		if (index < showPierPath.Length)
		{
			showPierPath[index] = state;
		}
	}

	/// <summary>
	/// Each value is cast to int and used as the key of a mode registered in Awake.
	/// </summary>
	public enum InputMode
	{
		Inactive,
		Intro,
		Idle,
		DetectIntent,
		DragView,
		ZoomView,
		Relocate,
		Landscape,
		Paint,
		BuildInactive,
		BuildRelocate,
		PierInfo,
		Locked
	}

	public void SetLogicMode(InputMode mode)
	{
		if (this.inputLogicController != null)
		{
			this.inputLogicController.SetLogicMode((int)mode);
		}
	}

	/// <summary>
	/// Each mode registers a Begin, Update and End delegate. Going by their parameters, Begin
	/// receives the mode being left and End the mode being entered, and several handlers branch on
	/// that value.
	/// </summary>
	void Awake()
	{
		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.Inactive,
			new LogicModeBase.BeginDelegate(this.InputInactive_Begin),
			new LogicModeBase.UpdateDelegate(this.InputInactive_Update),
			new LogicModeBase.EndDelegate(this.InputInactive_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.Intro,
			new LogicModeBase.BeginDelegate(this.InputIntro_Begin),
			new LogicModeBase.UpdateDelegate(this.InputIntro_Update),
			new LogicModeBase.EndDelegate(this.InputIntro_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.Idle,
			new LogicModeBase.BeginDelegate(this.InputIdle_Begin),
			new LogicModeBase.UpdateDelegate(this.InputIdle_Update),
			new LogicModeBase.EndDelegate(this.InputIdle_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.DetectIntent,
			new LogicModeBase.BeginDelegate(this.InputDetectIntent_Begin),
			new LogicModeBase.UpdateDelegate(this.InputDetectIntent_Update),
			new LogicModeBase.EndDelegate(this.InputDetectIntent_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.DragView,
			new LogicModeBase.BeginDelegate(this.InputDragView_Begin),
			new LogicModeBase.UpdateDelegate(this.InputDragView_Update),
			new LogicModeBase.EndDelegate(this.InputDragView_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.ZoomView,
			new LogicModeBase.BeginDelegate(this.InputZoomView_Begin),
			new LogicModeBase.UpdateDelegate(this.InputZoomView_Update),
			new LogicModeBase.EndDelegate(this.InputZoomView_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.Relocate,
			new LogicModeBase.BeginDelegate(this.InputRelocate_Begin),
			new LogicModeBase.UpdateDelegate(this.InputRelocate_Update),
			new LogicModeBase.EndDelegate(this.InputRelocate_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.Landscape,
			new LogicModeBase.BeginDelegate(this.InputLandscape_Begin),
			new LogicModeBase.UpdateDelegate(this.InputLandscape_Update),
			new LogicModeBase.EndDelegate(this.InputLandscape_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.BuildInactive,
			new LogicModeBase.BeginDelegate(this.InputBuildInactive_Begin),
			new LogicModeBase.UpdateDelegate(this.InputBuildInactive_Update),
			new LogicModeBase.EndDelegate(this.InputBuildInactive_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.BuildRelocate,
			new LogicModeBase.BeginDelegate(this.InputBuildRelocate_Begin),
			new LogicModeBase.UpdateDelegate(this.InputBuildRelocate_Update),
			new LogicModeBase.EndDelegate(this.InputBuildRelocate_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.PierInfo,
			new LogicModeBase.BeginDelegate(this.InputPierInfo_Begin),
			new LogicModeBase.UpdateDelegate(this.InputPierInfo_Update),
			new LogicModeBase.EndDelegate(this.InputPierInfo_End),
			null);

		this.inputLogicController.RegisterLogicMode(
			(int)InputMode.Locked,
			new LogicModeBase.BeginDelegate(this.InputLocked_Begin),
			new LogicModeBase.UpdateDelegate(this.InputLocked_Update),
			new LogicModeBase.EndDelegate(this.InputLocked_End),
			null);

		this.easeValue.SetType(ZALVATIA.EasingFunctions.EaseType.QuintEaseOut);

		// The camera starts in the intro fly-in. That mode switches itself to Inactive when its
		// tween completes.
		this.inputLogicController.SetLogicMode((int)InputMode.Intro);
    }

	void Start()
	{
		this.selectedGridCell = null;
		this.selectedCardID = null;
		this.selectedPier = null;

		// The camera starts at its widest zoom and steepest pitch, and the context panel is hidden
		// before any selection can exist.
		this.cameraDistance = this.maxCameraDistance;
		this.cameraAngle = this.maxCameraDistanceAngle;

		UIContextPanel.Instance.Hide(true, true);
    }

	/// <summary>
	/// Clears gestures left over from before the object was disabled, so a finger that was down at
	/// that time is not counted as still held. It then restores the route display of all six piers,
	/// subscribes to touches and forces Inactive.
	/// </summary>
	void OnEnable()
	{
		this.inputGestures[0] = null;
		this.inputGestures[1] = null;
		this.lockSelection = false;

		for (int i = 0; i < 6; i++)
		{
			LevelBuilder.Instance.ShowPierRouteSatNavObject(i, this.GetShowingPierPath(i));
		}

		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_TouchDown += OnTouchDown;
		EasyTouch.On_TouchUp += OnTouchUp;

		this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
	}

	void OnDisable()
	{
		// Passes false so that clearing the selection on disable does not update the tutorial.
		this.HideSelection(false);

		this.inputGestures[0] = null;
		this.inputGestures[1] = null;
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchDown -= OnTouchDown;
		EasyTouch.On_TouchUp -= OnTouchUp;
	}

	public override void OnDestroy()
	{
		this.inputGestures[0] = null;
		this.inputGestures[1] = null;
		// Unsubscribes again on destroy. Removing a handler that is not subscribed leaves a C#
		// event unchanged, so running this after OnDisable is harmless.
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchDown -= OnTouchDown;
		EasyTouch.On_TouchUp -= OnTouchUp;

		base.OnDestroy();
	}

    /// <summary>
    /// Both touch start and touch down overwrite the slot with the latest gesture, so readers
    /// always see the current finger position.
    /// </summary>
    void OnTouchStart(Gesture gesture)
    {
        if (gesture.fingerIndex < this.inputGestures.Length)
        {
            this.inputGestures[gesture.fingerIndex] = gesture;
        }
	}

    void OnTouchDown(Gesture gesture)
    {
        if (gesture.fingerIndex < this.inputGestures.Length)
        {
            this.inputGestures[gesture.fingerIndex] = gesture;
        }
    }

    /// <summary>
    /// Emptying the slot is the only way a finger stops counting toward TouchCount.
    /// </summary>
    void OnTouchUp(Gesture gesture)
    {
        if (gesture.fingerIndex < this.inputGestures.Length)
        {
            this.inputGestures[gesture.fingerIndex] = null;
        }
    }

    int TouchCount()
	{
		int count = 0;
		for (int i = 0; i < this.inputGestures.Length; i++)
		{
			if (this.inputGestures[i] != null)
			{
				count++;
			}
		}

        return count;
	}

    Gesture GetTouch(int fingerIndex)
    {
		if (fingerIndex >= 0 && fingerIndex < this.inputGestures.Length)
		{
			return this.inputGestures[fingerIndex];
		}
		return null;
    }

    /// <summary>
    /// Averages the fingers that are down. With one finger it returns that finger's position
    /// unchanged, and with none it returns (0,0). For example, fingers at (100,200) and (300,400)
    /// give (200,300).
    /// </summary>
    Vector2 GetAverageTouchPosition()
    {
        Vector2 result = Vector2.zero;

        int numTouches = 0;
        for (int i = 0; i < this.inputGestures.Length; i++)
        {
            if (this.inputGestures[i] != null)
            {
                result += this.inputGestures[i].position;
                numTouches++;
            }
        }

        if (numTouches > 1)
        {
            result /= numTouches;
        }

        return result;
    }

    /// <summary>
    /// A click starts intent detection only from Inactive or PierInfo. In every other mode the
    /// click is ignored.
    /// </summary>
    void OnClick(Vector2 clickPosition)
	{
		switch ((InputMode)this.inputLogicController.CurrentMode)
		{
			case InputMode.Inactive:
            case InputMode.PierInfo:
				this.inputLogicController.SetLogicMode((int)InputMode.DetectIntent);
				break;

            case InputMode.Intro:
            case InputMode.Idle:
            case InputMode.DragView:
            case InputMode.ZoomView:
            case InputMode.Relocate:
            case InputMode.Landscape:
            case InputMode.BuildInactive:
            case InputMode.BuildRelocate:
            case InputMode.Locked:
                break;
        }
	}

	void OnRelease(Vector2 releasePosition)
	{
	}

	/// <summary>
	/// All Locked handlers are empty, so touches do nothing until UnlockUI returns the controller
	/// to Inactive. The selection is hidden and the tutorial is updated.
	/// </summary>
	public void LockUI()
	{
		this.inputLogicController.SetLogicMode((int)InputMode.Locked);
		this.HideSelection(true);
	}
	public void UnlockUI()
	{
		this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
	}

	void Update()
	{
		// The current mode runs before the pan clamp. Any camera move it makes this frame is
		// therefore clamped in the same frame.
		this.inputLogicController.UpdateController();

		// Skipped during Intro so the clamp does not fight the fly-in tween.
		if (this.inputLogicController.GetLogicMode() != (int)InputMode.Intro)
		{
			const float groundHeight = 58.4f;

			const float panX = 6.72f;
			const float panY = groundHeight;
			const float panZ = -140.9f;

			Vector3 panPoint = new Vector3(panX, panY, panZ);
			Vector3 intersectPoint = Vector3.zero;
			// A ray from the screen centre meets a horizontal plane at height 58.4 through the pan
			// point; the hit is where the view is centred.
			Plane plane = new Plane(Vector3.up, panPoint);
			Ray ray = this.Camera3D.ScreenPointToRay(new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0.0f));
			float distToPlane = 0.0f;
			if (plane.Raycast(ray, out distToPlane))
			{
				intersectPoint = ray.GetPoint(distToPlane);

				Vector3 v = intersectPoint - panPoint;
				float dist = v.magnitude;
				// If that point lies more than maxCameraPanRadius from the pan point, the camera
				// is pushed back by the excess. For example, a centre 75 units away moves the
				// camera 15 units toward the pan point. The push is along the line on the plane,
				// so the camera's height does not change.
				float diff = Mathf.Max(0, dist - this.maxCameraPanRadius);

				if (diff > 0)
				{
					v = -v.normalized * diff;
					this.Camera3D.transform.localPosition += v;
				}
			}
		}

		// The route markers of the selected pier are redrawn every frame. ValidInstance guards
		// against LevelBuilder being gone during teardown.
		if (MonoSingletonAuto<LevelBuilder>.ValidInstance() &&
		    LevelBuilder.Instance.Route != null &&
		    this.selectedPier != null)
		{
			LevelBuilder.Instance.Route.DisplayRouteCellMarkers(this.selectedPier.pierID, true, -1);
		}
	}

	/// <summary>
	/// Marks the cells returned for a segment: cells the centre reports as inside the segment turn
	/// yellow and the rest turn red. Disabling clears them all. It also resets the idle timer so
	/// the camera does not start orbiting while markers are shown.
	/// </summary>
	void ColourSegment(int segment, bool enable)
	{
		GridLocation center = LevelBuilder.Instance.GridCenter;
		List<GridLocation> loc = center.GetAllGridLocationsForSegment(segment, LevelBuilder.Instance.IslandRadius);
		for (int l = 0; l < loc.Count; l++)
		{
			GridCell cell = LevelBuilder.Instance.GetGridCell(loc[l]);
			if (cell != null)
			{
				if (enable)
				{
					if (center.IsLocationInSegment(loc[l], segment))
					{
						cell.EnableMarker(new Color(1f, 1f, 0f), false);
					}
					else
					{
						cell.EnableMarker(new Color(1f, 0f, 0f), false);
					}
				}
				else
				{
					cell.DisableMarker(false);
				}
			}
		}

		this.inactiveTime = 0.0f;
	}

	/// <summary>
	/// Shows the largest non-zero unit and the next smaller one. With shorten, a zero second unit
	/// is dropped. For example, 1 day 0 h 5 m gives "1d 0h", or "1d" when shortened, and 90 s gives
	/// "1m 30s". Zero gives "0s", and a negative span falls through to the seconds case.
	/// </summary>
	public static string ConvertTimeSpan(System.TimeSpan time, bool shorten = false)
	{
		string timestring;
		if (time.Days > 0)
		{
			if (shorten && (time.Hours == 0))
			{
				timestring = System.String.Format("{0}d", time.Days);
			}
			else
			{
				timestring = System.String.Format("{0}d {1}h", time.Days, time.Hours);
			}
		}
		else if (time.Hours > 0)
		{
			if (shorten && (time.Minutes == 0))
			{
				timestring = System.String.Format("{0}h", time.Hours);
			}
			else
			{
				timestring = System.String.Format("{0}h {1}m", time.Hours, time.Minutes);
			}
		}
		else if (time.Minutes > 0)
		{
			if (shorten && (time.Seconds == 0))
			{
				timestring = System.String.Format("{0}m", time.Minutes);
			}
			else
			{
				timestring = System.String.Format("{0}m {1}s", time.Minutes, time.Seconds);
			}
		}
		else
		{
			timestring = System.String.Format("{0}s", time.Seconds);
		}

		return timestring;
	}

	/// <summary>
	/// Keeps the camera's orientation and tweens it to cameraDistance back along its view direction
	/// from the cell. tutorialZoom sets cameraDistance to 70 permanently, not just for this move.
	/// The tween ID is kept so the next touch can cancel the move in DetectIntent_Begin.
	/// </summary>
	public void CenterCameraOnGridCell(GridCell gridCell, bool tutorialZoom = false)
	{
		if (tutorialZoom)
		{
			this.cameraDistance = 70f;
		}

		Vector3 cameraTargetPos = gridCell.transform.position;
		Vector3 vec = -this.Camera3D.transform.forward;
		cameraTargetPos += (vec * this.cameraDistance);

		LTDescr tweenDesc = LeanTween.move(this.Camera3D.gameObject, cameraTargetPos, 0.75f).setEase(LeanTweenType.easeOutCubic);
		if (tweenDesc != null)
		{
			this.moveTweenID = tweenDesc.id;
		}
	}

	public bool ShowSelection(GridCell gridCell)
	{
		// When selection is locked, the check short-circuits and UIContextPanel.Show is not
		// called. In that case the selection changes without the panel.
		if (this.lockSelection == true || UIContextPanel.Instance.Show(gridCell, true) == true)
		{
			if (this.SelectedPier)
			{
				this.SelectedPier = null;
			}

			MetaCard card = this.GetBuildingCardFromLocation(gridCell.Location);

			// The old layout must be hidden while the old cell and card are still set, because
			// ShowLayout reads them. The new layout is drawn only after both have been replaced.
			this.ShowLayout(false);

			this.selectedGridCell = gridCell;
			this.selectedCardID = (card != null) ? card.IID : null;

			this.ShowLayout(true);

			PlayBuildingEffect(gridCell.BuildingObj, "Select");

			return true;
		}
		return false;
	}

	/// <summary>
	/// True if either a grid cell or a pier is selected. A selected card on its own does not count.
	/// </summary>
	public bool IsAnythingSelected()
	{
		if (this.selectedGridCell != null)
		{
			return true;
		}
		if (this.selectedPier != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hides markers before clearing the fields, for the same ordering reason as in ShowSelection.
	/// Clearing through the SelectedPier property also removes that pier's route markers and flash.
	/// </summary>
	public void HideSelection(bool updateTutorial = true)
	{
		this.ShowLayout(false);

		this.selectedGridCell = null;
		this.selectedCardID = null;

		this.SelectedPier = null;

		UIContextPanel.Instance.Hide(true, updateTutorial);
	}

	/// <summary>
	/// Finds the building's timeline helper. If there is none, it creates one from a prefab, taken
	/// from the object pool when the prefab carries a PoolObject, and parents it under the
	/// building. Later calls then find it through GetComponentInChildren. A null building or a
	/// prefab that cannot be found plays nothing.
	/// </summary>
	public void PlayBuildingEffect(GameObject building, string range)
	{
		if (building != null)
		{
			BuildingTimelineHelper timeline = building.GetComponentInChildren<BuildingTimelineHelper>();
			if (timeline == null)
			{
				GameObject prefab = GameResourceHolder.Instance.GetReferencedPrefab("PF_BuildingTimeline");
				if (prefab != null)
				{
					GameObject clone = null;
					if (prefab.GetComponent<PoolObject>())
					{
						clone = ZALVATIA.SceneManager.ObjectPools.Instantiate(prefab, false);
					}
					else
					{
						clone = GameObject.Instantiate(prefab);
					}
					if (clone != null)
					{
						timeline = clone.GetComponent<BuildingTimelineHelper>();
					}
					if (timeline != null)
					{
						timeline.transform.parent = building.transform;
					}
				}
			}

			if (timeline != null)
			{
				timeline.PlayTimelineRange(range, true);
			}
		}
	}

	/// <summary>
	/// Checks whether the selected card's footprint fits when anchored at gridCell with the card's
	/// rotation. Each layout entry is a direction from the previous cell, offset by the card angle,
	/// and -1 means stay on the current cell. For example, layout [-1, 0, 1] with angle 2 visits
	/// the anchor, its neighbour in direction 2, then that cell's neighbour in direction 3. It
	/// returns false when there is no card, definition or layout.
	/// </summary>
	public bool IsLayoutValid(GridCell gridCell)
	{
		MetaCard card = this.SelectedCard;
		if (card != null)
		{
			BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
			if (definition != null)
			{
				if (definition.layout != null)
				{
					GridLocation location = gridCell.Location;
					int angle = card.GridA;
					GridCell cell = gridCell;
					int heightAtCell = cell.GetGroundHeight(false);

					// Fetched once and reused for every footprint cell.
					MetaCard[] cards = ProfileManager.Instance.Cards("building");

					for (int j = 0; j < definition.layout.Length; j++)
					{
						int direction = definition.layout[j];
						if (direction != -1)
						{
							location = location.GetNeighbour(direction + angle);
							// Neighbouring cells are looked up in the grid that owns
							// selectedGridCell, not necessarily the grid of gridCell.
							cell = this.selectedGridCell.Parent.Cell(location);
						}

						// A cell is obstructed first if the profile reports another building at
						// that location, with the card itself excluded.
						bool obstructed = (ProfileManager.Instance.GetBuildingCardAtLocation(location, card) != null);

						if (obstructed == false)
						{
							// Then every other building card's footprint is walked in the same
							// way, and a match at this location also obstructs it. The inner break
							// ends one card's walk, and the outer break stops scanning further
							// cards.
							for (int i = 0; i < cards.Length; i++)
							{
								if (this.SelectedCard.IID != cards[i].IID)
								{
									BuildingCardDefinition tempDefinition = BuildingCardDefinition.Definition(cards[i]);
									if (tempDefinition != null)
									{
										GridLocation tempLocation = new GridLocation(cards[i].GridY, cards[i].GridX);
										int tempAngle = cards[i].GridA;

										for (int k = 0; k < tempDefinition.layout.Length; k++)
										{
											int tempDirection = tempDefinition.layout[k];
											if (tempDirection != -1)
											{
												tempLocation = tempLocation.GetNeighbour(tempDirection + tempAngle);
											}

											if (tempLocation == location)
											{
												obstructed = true;
												break;
											}
										}
									}
								}

								if (obstructed == true)
								{
									break;
								}
							}
						}

						// A footprint cell fails if it is obstructed, lies outside the grid, has
						// negative ground height or differs in height from the anchor. One failing
						// cell rejects the whole layout.
						if (obstructed == true || cell == null || cell.GetGroundHeight() < 0 || cell.GetGroundHeight() != heightAtCell)
						{
							return false;
						}
					}

					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With a selected card, draws or removes the building's move arrows and a marker on every
	/// footprint cell. Unlike IsLayoutValid, it starts from the card's stored grid position.
	/// Without a card, a single marker on the selected cell shows white if it can be built on and
	/// red otherwise.
	/// </summary>
	public void ShowLayout(bool show, bool fade = true)
	{
		MetaCard card = this.SelectedCard;
		if (card != null && this.selectedGridCell != null)
		{
			BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
			if (definition != null)
			{
				if (definition.layout != null)
				{
					GridLocation location = new GridLocation(card.GridY, card.GridX);
					int angle = card.GridA;

					GridCell cell = this.selectedGridCell.Parent.Cell(location);
					int heightAtCell = cell.GetGroundHeight(true);

					MetaCard[] cards = ProfileManager.Instance.Cards("building");

					// arrows
					GameObject building = cell.BuildingObj;
					if (building != null && this.prefabMovementArrows != null)
					{
						// Arrows are created only when showing a repositionable building. Every
						// other call fades out an existing "Arrows" child and destroys it.
						if (show == true && definition.repositionable == true)
						{
							GameObject arrows = GameObject.Instantiate(this.prefabMovementArrows);
							if (arrows != null)
							{
								UIFader arrowsFader = Helper.GetOrAddComponent<UIFader>(arrows);
								if (arrowsFader != null)
								{
									arrowsFader.SetMode(UIFader.Mode.MeshRenderer);
									arrowsFader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.2f, 0f);
								}

								arrows.name = "Arrows";
								arrows.transform.parent = cell.transform;
								arrows.transform.localPosition = building.transform.localPosition + Vector3.up * 0.05f;

								// The arrows sit just outside the footprint: at the largest XZ
								// distance from the building to a footprint cell, plus the cell
								// radius plus 1. For example, a farthest cell 8 units away with a
								// radius of 4 places them at 13.
								float cellRadius = cell.Parent.info.radius;
								int numArrows = arrows.transform.childCount;
								float diameter = 0;

								if (definition.layout != null)
								{
									GridLocation location2 = location;
									for (int j = 0; j < definition.layout.Length; j++)
									{
										int direction = definition.layout[j];
										GridCell clayout = null;

										if (direction != -1)
										{
											location2 = location2.GetNeighbour(direction + angle);
											clayout = this.selectedGridCell.Parent.Cell(location2);
											if (clayout != null)
											{
												float dist = ZALVATIA.Math.magnitudeXZ(clayout.transform.position - building.transform.position);
												if (dist > diameter)
												{
													diameter = dist;
												}
											}
										}
									}
								}

								diameter += (cellRadius + 1);

								for (int i = 0; i < numArrows; i++)
								{
									Transform arrow = arrows.transform.GetChild(i);
									if (arrow != null)
									{
										arrow.localScale = Vector3.one * 2f;
										// Each arrow child is pushed out along its own up axis, so
										// the prefab's child rotations decide where the arrows
										// point.
										arrow.localPosition = (arrow.up * diameter);
									}
								}
							}
						}
						else
						{
							Transform arrows = cell.transform.FindChild("Arrows");
							if (arrows != null)
							{
								UIFader arrowsFader = Helper.GetOrAddComponent<UIFader>(arrows.gameObject);
								if (arrowsFader != null)
								{
									// Renaming the fading arrows means a later FindChild("Arrows")
									// neither finds them again nor confuses them with a newly
									// shown set.
									arrows.name = "Arrows (Old)";
									arrowsFader.SetMode(UIFader.Mode.MeshRenderer);
									arrowsFader.OnComplete(() => { GameObject.Destroy(arrows.gameObject); });
									arrowsFader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 1f, 0f, 0.2f, 0f);
								}
							}
						}
					}

					// Walks the footprint the same way IsLayoutValid does. Validity is worked out
					// only when showing, because hidden markers have no colour.
					for (int j = 0; j < definition.layout.Length; j++)
					{
						int direction = definition.layout[j];
						if (direction != -1)
						{
							location = location.GetNeighbour(direction + angle);
							cell = this.selectedGridCell.Parent.Cell(location);
						}

						bool obstructed = (ProfileManager.Instance.GetBuildingCardAtLocation(location, card) != null);

						if (obstructed == false)
						{
							for (int i = 0; i < cards.Length; i++)
							{
								if (card.IID != cards[i].IID)
								{
									BuildingCardDefinition tempDefinition = BuildingCardDefinition.Definition(cards[i]);
									if (tempDefinition != null)
									{
										GridLocation tempLocation = new GridLocation(cards[i].GridY, cards[i].GridX);
										int tempAngle = cards[i].GridA;

										for (int k = 0; k < tempDefinition.layout.Length; k++)
										{
											int tempDirection = tempDefinition.layout[k];
											if (tempDirection != -1)
											{
												tempLocation = tempLocation.GetNeighbour(tempDirection + tempAngle);
											}

											if (tempLocation == location)
											{
												obstructed = true;
												break;
											}
										}
									}
								}

								if (obstructed == true)
								{
									break;
								}
							}
						}

						if (cell != null)
						{
							bool valid = true;
							if (show)
							{
								valid = !(obstructed || cell.GetGroundHeight(true) < 0 || cell.GetGroundHeight(true) != heightAtCell);
							}
							DisplayBuildingMarkers(show, fade, valid, card, definition, cell);
						}
					}
				}
			}
		}
		else if (this.selectedGridCell != null)
		{
			if (show)
			{
				Color color = this.selectedGridCell.CanBuildOn() ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 0f, 0f, 1f);
				this.selectedGridCell.EnableMarker(color, fade);
			}
			else
			{
				this.selectedGridCell.DisableMarker(fade);
			}
		}
	}

	/// <summary>
	/// Marks the cell white if valid and red if not. When the definition has a positive range, it
	/// also marks in orange every ring cell between innerRange and range that has ground. Hiding
	/// clears the ring cells whether or not they have ground, along with the cell. A null card,
	/// definition or cell does nothing.
	/// </summary>
	public static void DisplayBuildingMarkers(bool show, bool fade, bool valid, MetaCard card, BuildingCardDefinition definition, GridCell cell)
	{
		if (card == null || definition == null || cell == null)
		{
			return;
		}

		int innerRange = definition.innerRange;
		int outerRange = definition.range;
		List<Hex> ring = Hex.InnerOuterRing(cell.Location.ToHex(), innerRange, outerRange);

		if (show)
		{
			if (outerRange > 0)
			{
				foreach (Hex hex in ring)
				{
					GridCell neighbour = cell.Parent.Cell(hex.ToGridLocation());
					if (neighbour != null && neighbour.GroundObj != null)
					{
						neighbour.EnableMarker(new Color(1f, 0.5f, 0f, 1f), fade);
					}
				}
			}

			Color colour = new Color(1f, 1f, 1f, 1f);
			if (!valid)
			{
				colour = new Color(1f, 0f, 0f, 1f);
			}
			cell.EnableMarker(colour, fade);
		}
		else
		{
			if (outerRange > 0)
			{
				foreach (Hex hex in ring)
				{
					GridCell neighbour = cell.Parent.Cell(hex.ToGridLocation());
					if (neighbour != null)
					{
						neighbour.DisableMarker(fade);
					}
				}
			}
			cell.DisableMarker(fade);
		}
	}

	/// <summary>
	/// Time the single finger has been held in DetectIntent. Past 0.5 s, a press on a
	/// repositionable building starts a drag.
	/// </summary>
	float touchTime = 0.0f;

	float cameraDistance = 0;
	float cameraAngle = 0;

	float initialZoomDistance = 0;
	float initialCameraDistance = 0;
	float initialRotateAngle = 0;

	Vector3 inactiveCameraPosition = Vector3.zero;
	Quaternion inactiveCameraRotation = Quaternion.identity;

	/// <summary>
	/// Inactive counts this up, and past idleTimeout (20 s) switches to the Idle orbit.
	/// idleWaitRelease records that a touch was seen during Idle, and the timeout measures how long
	/// all fingers have been up since.
	/// </summary>
	float inactiveTime = 0.0f;
	float idleTimeout = 20.0f;

	float idleWaitReleaseTimeout = 0.0f;
	bool idleWaitRelease = false;

	/// <summary>
	/// Clearing the ID makes the first update that has a camera start the fly-in.
	/// </summary>
	void InputIntro_Begin(int prevMode)
	{
		this.introTweenID = -1;
	}

	void InputIntro_Update()
	{
		if (this.Camera3D != null)
		{
			// The camera is placed at the start point and tweened once. Its completion callback,
			// not any touch, moves the controller on to Inactive.
			if (this.introTweenID == -1)
			{
				this.Camera3D.transform.position = new Vector3(6.73f, 200f, -300f);
				LTDescr tween = LeanTween.move(this.Camera3D.gameObject, new Vector3(6.73f, 120f, -220f), 1.5f).setEase(LeanTweenType.easeOutExpo).setDelay(0.1f).setOnComplete(() => { this.inputLogicController.SetLogicMode((int)InputMode.Inactive); });
				if (tween != null)
				{
					this.introTweenID = tween.id;
				}
			}
		}
	}

	void InputIntro_End(int nextMode)
	{
	}

	/// <summary>
	/// Coming out of a drag, dragVelocity is tweened down to zero over 0.75 s while Update keeps
	/// moving the camera by it, giving a short glide after release.
	/// </summary>
	void InputInactive_Begin(int prevMode)
	{
		if (prevMode == (int)InputMode.DragView)
		{
			LTDescr tween = LeanTween.value(this.gameObject, (Vector3 x) => { this.dragVelocity = x; }, this.dragVelocity, Vector3.zero, 0.75f).setEase(LeanTweenType.easeOutCubic);
			if (tween != null)
			{
				this.releaseInertiaTweenID = tween.id;
			}
		}

		this.inactiveTime = 0.0f;
	}

	void InputInactive_Update()
	{
		// An open modal or a pressed mouse button keeps the idle timer at zero.
		if (UIRoot.IsModalActive() || Input.GetMouseButton(0))
		{
			this.inactiveTime = 0.0f;
		}
		else
		{
			this.inactiveTime += Time.deltaTime;
			if (this.inactiveTime > this.idleTimeout)
			{
				this.inputLogicController.SetLogicMode((int)InputMode.Idle);
			}
		}

		if (this.releaseInertiaTweenID != -1)
		{
			this.Camera3D.transform.position += this.dragVelocity * Time.deltaTime;
		}
	}

	/// <summary>
	/// Leaving Inactive stops the glide, so a new touch takes control of the camera at once.
	/// </summary>
	void InputInactive_End(int nextMode)
	{
		if (this.releaseInertiaTweenID != -1)
		{
			LeanTween.cancel(this.gameObject, this.releaseInertiaTweenID);
			this.releaseInertiaTweenID = -1;
		}
	}

	/// <summary>
	/// Blend between the saved camera pose (0) and the orbit pose (1), driven by the enter and exit
	/// tweens.
	/// </summary>
	float interpValue = 0.0f;

	/// <summary>
	/// Saves the camera pose so Idle_End can put the camera back exactly. The enter tween is not
	/// tracked by ID. Idle_Update instead checks isTweening before starting the exit tween.
	/// </summary>
	void InputIdle_Begin(int prevMode)
	{
		this.inactiveCameraPosition = this.Camera3D.transform.position;
		this.inactiveCameraRotation = this.Camera3D.transform.rotation;

		this.idleWaitRelease = false;
		LeanTween.value(this.gameObject, (float x) => { this.interpValue = x; }, 0.0f, 1.0f, 0.75f).setEase(LeanTweenType.easeOutCubic);
	}

	void InputIdle_Update()
	{
		this.inactiveTime += Time.deltaTime;

		const float panX = 6.72f;
		float panY = this.groundLevel;
		const float panZ = -140.9f;

		Vector3 panPoint = new Vector3(panX, panY, panZ);

		// Because inactiveTime is just past idleTimeout on entry, the orbit starts near angle 0
		// and turns at 0.2 rad per second. After 10 s of idle it has turned 2 rad, about 115
		// degrees.
		float lookAngle = (this.inactiveTime - this.idleTimeout) * 0.2f;
		float pitchAngle = Mathf.Deg2Rad * this.maxCameraDistanceAngle;

		// The orbit offset is 80 units at the fixed pitch before turning. At 45 degrees that is
		// (0, 56.6, -56.6). It is then rotated about the vertical axis by lookAngle.
		Vector3 globalDistance = new Vector3(0.0f, Mathf.Cos(pitchAngle), -Mathf.Sin(pitchAngle)) * 80;
		Vector3 localDistance = new Vector3();
		localDistance.x = globalDistance.x * Mathf.Cos(lookAngle) - globalDistance.z * Mathf.Sin(lookAngle);
		localDistance.y = globalDistance.y;
		localDistance.z = globalDistance.z * Mathf.Cos(lookAngle) + globalDistance.x * Mathf.Sin(lookAngle);

		// The position and rotation blend from the saved pose toward the orbit pose by
		// interpValue, so the enter and exit tweens slide the camera in and out of the orbit.
		this.Camera3D.transform.position = Vector3.Lerp(this.inactiveCameraPosition, panPoint + localDistance, this.interpValue);
		this.Camera3D.transform.rotation = Quaternion.Slerp(this.inactiveCameraRotation, Quaternion.Euler((Mathf.Rad2Deg * pitchAngle), (Mathf.Rad2Deg * -lookAngle), 0), this.interpValue);

		// A touch only arms the exit. The orbit ends once no finger has been down for more than
		// 0.2 s, the main menu is not transitioning, the blend has fully reached the orbit and no
		// tween is running on this object.
		if (this.idleWaitRelease == true)
		{
			if (this.TouchCount() == 0)
			{
				this.idleWaitReleaseTimeout += Time.deltaTime;
				if (this.idleWaitReleaseTimeout > 0.2f)
				{
					MenuMode_MainMenu mode = MenuController.Instance.RawLogicMode<MenuMode_MainMenu>();
					if (mode == null || (mode != null && mode.TransitionInActive == false && mode.TransitionOutActive == false))
					{
						if (this.interpValue == 1.0f)
						{
							if (LeanTween.isTweening(this.gameObject) == false)
							{
								// Blends back to the saved pose before switching to Inactive. This
								// matches the snap Idle_End performs.
								LeanTween.value(this.gameObject, (float x) => { this.interpValue = x; }, this.interpValue, 0.0f, 0.75f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() => { this.SetLogicMode(InputMode.Inactive); });
							}
						}
					}
				}
			}
		}
		else if (this.TouchCount() != 0)
		{
			this.idleWaitRelease = true;
			this.idleWaitReleaseTimeout = 0.0f;
		}
	}

	/// <summary>
	/// Puts the camera back on the pose saved when Idle began, whatever mode comes next.
	/// </summary>
	void InputIdle_End(int nextMode)
	{
		if (this.Camera3D != null)
		{
			this.Camera3D.transform.position = this.inactiveCameraPosition;
			this.Camera3D.transform.rotation = this.inactiveCameraRotation;
		}
	}

	/// <summary>
	/// A new touch cancels any camera centring tween so the finger controls the camera.
	/// </summary>
	void InputDetectIntent_Begin(int prevMode)
	{
		this.touchTime = 0.0f;
		if (this.moveTweenID != -1)
		{
			LeanTween.cancel(this.Camera3D.gameObject, this.moveTweenID);
			this.moveTweenID = -1;
		}

		// Only a touch starting from Inactive can jump straight into a building drag. This happens
		// when the first finger lands on a cell covered by the selected card's footprint and the
		// building is repositionable.
		if (prevMode == (int)InputMode.Inactive)
		{
			Gesture touch = this.GetTouch(0);
			if (touch != null)
			{
				GridCell gridCellAny = this.ScreenPointToGridCell(touch.position);
				MetaCard metaCard = this.SelectedCard;

				this.clickedGridCell = gridCellAny;

				if (gridCellAny != null &&
					this.selectedGridCell != null && this.CardOccupiesLocation(metaCard, gridCellAny.Location))
				{
					BuildingCardDefinition cardDefinition = BuildingCardDefinition.Definition(metaCard);
					if (cardDefinition != null && cardDefinition.repositionable)
					{
						GridLocation selectedLocation = new GridLocation(metaCard.GridY, metaCard.GridX);

						Hex offsetSelected = new Hex(selectedLocation);
						// The offset is measured from the cell hit with the narrower layer mask
						// when there is one, falling back to the broader hit.
						GridCell gridCellOnly = this.ScreenPointToGridCellOnly(touch.position);
						Hex offsetActual = new Hex((gridCellOnly != null) ? gridCellOnly.Location : gridCellAny.Location);
						this.selectionOffset = offsetActual - offsetSelected;

						GridCell gridCellSelected = gridCellAny.Parent.Cell(selectedLocation);
						if (gridCellSelected != null)
						{
							GameObject building = gridCellSelected.BuildingObj;
							// A building that already has a BuildingRelocator is still being
							// moved, so a new drag is not started on it.
							if (building != null && building.GetComponent<BuildingRelocator>() == false)
							{
								this.selectedGridCell = gridCellSelected;
								this.selectedBuildingOffset = building.transform.localPosition;
								this.inputLogicController.SetLogicMode((int)InputMode.Relocate);
								return;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Decides by finger count. No fingers means a tap was released. One finger can become a long
	/// press on a building, or a drag of the view or the ground. Two fingers start a zoom.
	/// </summary>
	void InputDetectIntent_Update()
	{
		int count = this.TouchCount();
		if (count == 0)
		{
			if (this.lockSelection == false)
			{
				// Uses the last position recorded while the finger was down, because the released
				// finger's slot is already empty.
				UISelectable selectable = this.ScreenPointToUISelectable(this.touchPosition);
				if (selectable != null)
				{
					if (selectable.CanInvoke())
					{
						selectable.Invoke();
					}
					else if (selectable is UIIndexer)
					{
						UIIndexer indexer = (selectable as UIIndexer);
						// Tapping the pier that is already selected changes nothing and falls
						// through to Inactive.
						if (this.SelectedPier != indexer)
						{
							this.HideSelection();

							this.SelectedPier = indexer;
							this.SetLogicMode(InputMode.PierInfo);
							return;
						}
					}
				}
				else if (this.SelectedPier != null)
				{
					this.HideSelection();
				}

				// While selection is locked, a release does not leave DetectIntent. Otherwise the
				// switch to Inactive runs InputDetectIntent_End, which handles selecting grid
				// cells.
				this.SetLogicMode(InputMode.Inactive);
			}
		}
		else if (count == 1)
		{
			Gesture touch = this.GetTouch(0);
			if (touch != null)
			{
				this.touchPosition = touch.position;
				if (this.lockSelection == false)
				{
					this.touchTime += Time.deltaTime;
					if (this.touchTime > 0.5f)
					{
						GridCell gridCell = this.ScreenPointToGridCell(this.touchPosition);
						if (gridCell != null)
						{
							MetaCard card = this.GetBuildingCardFromLocation(gridCell.Location);
							if (card != null)
							{
								GridLocation selectedLocation = new GridLocation(card.GridY, card.GridX);

								Hex offsetSelected = new Hex(selectedLocation);
								GridCell gridCellOnly = this.ScreenPointToGridCellOnly(touch.position);
								Hex offsetActual = new Hex((gridCellOnly != null) ? gridCellOnly.Location : gridCell.Location);
								this.selectionOffset = offsetActual - offsetSelected;

								GridCell gridCellSelected = gridCell.Parent.Cell(selectedLocation);
								if (gridCellSelected != null)
								{
									BuildingCardDefinition cardDefinition = BuildingCardDefinition.Definition(card);
									if (cardDefinition != null && cardDefinition.repositionable)
									{
										GameObject building = gridCellSelected.BuildingObj;
										if (building != null && building.GetComponent<BuildingRelocator>() == false)
										{
											Fabric.EventManager.Instance.PostEvent("Hud/Structure/Select", building);

											// ShowSelection stores the touched cell. The card ID
											// and selected cell are then overwritten with the
											// building's own anchor, which is what Relocate
											// expects.
											this.ShowSelection(gridCell);

											this.selectedCardID = card.IID;
											this.selectedGridCell = gridCellSelected;
											this.selectedBuildingOffset = building.transform.localPosition;
											this.inputLogicController.SetLogicMode((int)InputMode.Relocate);
											return;
										}
									}
								}
							}
						}
					}
				}

				Vector2 offset = touch.position - touch.startPosition;
				// The tolerance shrinks as DefinitionScalar grows. For example, 10 with a scalar
				// of 2 means the finger must move more than 5 pixels.
				if (offset.magnitude > ((this.dragTolerance / UIManager.DefinitionScalar)))
				{
					bool validDragView = false;
					InputMode targetMode = InputMode.Landscape;
					if (this.clickedGridCell != null && this.lockSelection == false)
					{
						MetaCard card = this.GetBuildingCardFromLocation(this.clickedGridCell.Location);
						// The ground is reshaped only when the drag starts on the currently
						// selected empty cell and selection is unlocked. Any other drag moves the
						// view.
						if (card == null && this.clickedGridCell == this.SelectedGridCell)
						{
							validDragView = true;
						}
					}

					if (validDragView)
					{
						this.inputLogicController.SetLogicMode((int)targetMode);
					}
					else
					{
						this.inputLogicController.SetLogicMode((int)InputMode.DragView);
					}
				}
			}
		}
		else if (count == 2)
		{
			this.inputLogicController.SetLogicMode((int)InputMode.ZoomView);
		}
	}

	/// <summary>
	/// anySelected starts true, meaning the existing selection should be cleared. It is set false
	/// when selection is locked or a new selection was made. So a tap while something is already
	/// selected deselects it instead of moving the selection.
	/// </summary>
	void InputDetectIntent_End(int nextMode)
	{
		if (nextMode == (int)InputMode.Inactive)
		{
			bool anySelected = true;

			if (this.lockSelection == true)
			{
				anySelected = false;
			}
			else
			{
				GridCell gridCell = this.ScreenPointToGridCell(this.touchPosition);
				// Cells with negative ground height cannot be selected by tapping.
				if (gridCell && gridCell.GetGroundHeight() >= 0)
				{
					if (!this.selectedGridCell)
					{
						if (this.ShowSelection(gridCell))
						{
							// The sound is played on the building at the card's anchor cell. For a
							// cell without a building, the sound is played on its placement
							// object.
							if (this.SelectedCard != null)
							{
								GridLocation location = new GridLocation(this.SelectedCard.GridY, this.SelectedCard.GridX);
								GridCell selectedGridCell = LevelBuilder.Instance.GetGridCell(location);
								if (selectedGridCell != null && selectedGridCell.BuildingObj != null)
								{
									Fabric.EventManager.Instance.PostEvent("Hud/Structure/Select", selectedGridCell.BuildingObj);
								}
							}
							else if (gridCell.PlacementObj != null)
							{
								Fabric.EventManager.Instance.PostEvent("Hud/Structure/Tile_Select_Palm", gridCell.PlacementObj);
							}

							anySelected = false;
						}
					}
				}
			}

			if (anySelected == true && this.IsAnythingSelected())
			{
				this.HideSelection();
			}
		}
	}

	/// <summary>
	/// Anchors the world point under the finger: a hit grid cell's position, or else the point on
	/// the groundLevel plane. If neither exists, the drag is abandoned back to Inactive.
	/// </summary>
	void InputDragView_Begin(int prevMode)
	{
		GridCell gridCell = this.ScreenPointToGridCell(this.touchPosition);

		bool valid = false;
		if (gridCell != null)
		{
			this.touchTargetPosition = gridCell.transform.position;
			this.initialCameraPosition = this.Camera3D.transform.position;
			this.initialTouchPosition = this.touchPosition;

			valid = true;
		}
		else
		{
			Vector3 tempPosition = Vector3.zero;
			if (this.ScreenPointToTargetPlanePosition(this.touchPosition, this.groundLevel, out tempPosition))
			{
				this.touchTargetPosition = tempPosition;
				this.initialCameraPosition = this.Camera3D.transform.position;
				this.initialTouchPosition = this.touchPosition;

				valid = true;
			}
		}

		if (valid == false)
		{
			this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
		}
	}

	void InputDragView_Update()
	{
		int count = this.TouchCount();
		if (count == 0)
		{
			this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
		}
		else if (count == 1)
		{
			Vector3 originalPosition, position;
			if (this.ScreenPointToTargetPlanePosition(this.initialTouchPosition, this.touchTargetPosition.y, out originalPosition) &&
				this.ScreenPointToTargetPlanePosition(this.GetAverageTouchPosition(), this.touchTargetPosition.y, out position))
			{
				Vector3 lastPosition = this.Camera3D.transform.position;
				// The grabbed point is kept under the finger: the camera moves opposite to how far
				// the finger's point on the anchor-height plane has moved since the drag began.
				// For example, a +5 shift in x gives a target x 5 below the starting camera x.
				// Each frame closes half the remaining distance.
				Vector3 newPosition = this.initialCameraPosition - (position - originalPosition);

				newPosition = Vector3.Lerp(lastPosition, newPosition, 0.5f);
				this.Camera3D.transform.position = newPosition;

				Vector3 diff = new Vector3(newPosition.x - lastPosition.x, 0, newPosition.z - lastPosition.z);
				// Velocity is in world units per second on the XZ plane only, blended 75/25 with
				// the previous value. It later seeds the release inertia in Inactive. Frames with a
				// zero deltaTime are skipped.
				if (Time.deltaTime > 0.0f)
				{
					diff /= Time.deltaTime;
					this.dragVelocity = this.dragVelocity * 0.75f + diff * 0.25f;
				}
			}
		}
		else if (count >= 2)
		{
			this.inputLogicController.SetLogicMode((int)InputMode.ZoomView);
		}
	}

	void InputDragView_End(int nextMode)
	{
	}

	/// <summary>
	/// The zoom is anchored at the midpoint of the two fingers, projected to the height of the cell
	/// under it or to groundLevel. The starting camera distance is clamped to the zoom range.
	/// initialZoomDistance is how far finger 0's ray lands from the anchor on a plane facing the
	/// camera.
	/// </summary>
	void InputZoomView_Begin(int prevMode)
	{
		Vector2 midTouch = this.GetAverageTouchPosition();

		bool valid = false;
		Vector3 intersectPoint = Vector3.zero;

		Ray camRay = this.Camera3D.ScreenPointToRay(midTouch);
		Vector3 normal = -camRay.direction;

		GridCell gridCell = this.ScreenPointToGridCell(midTouch);
		this.initialCameraPosition = this.Camera3D.transform.position;
		this.initialTouchPosition = midTouch;

		if (gridCell != null)
		{
			this.ScreenPointToTargetPlanePosition(midTouch, gridCell.transform.position.y, out this.touchTargetPosition);
		}
		else
		{
			this.ScreenPointToTargetPlanePosition(midTouch, this.groundLevel, out this.touchTargetPosition);
		}

		this.initialCameraDistance = Mathf.Clamp((this.initialCameraPosition - this.touchTargetPosition).magnitude, this.minCameraDistance, this.maxCameraDistance);
		this.cameraDistance = this.initialCameraDistance;

		if (this.ScreenPointToTargetPlanePosition(this.GetTouch(0).position, normal, this.touchTargetPosition, out intersectPoint) == true)
		{
			this.initialZoomDistance = (intersectPoint - this.touchTargetPosition).magnitude;
			valid = true;
		}

		Vector2 direction = (this.GetTouch(0).position - this.GetAverageTouchPosition());
		if (direction.magnitude > 0.01f)
		{
			this.initialRotateAngle = Mathf.Atan2(direction.y, direction.x);
		}
		else
		{
			this.initialRotateAngle = 0.0f;
		}

		// The starting camera yaw is subtracted here. That way, in the update, the finger angle
		// minus this value gives the absolute yaw to turn toward rather than a change in yaw.
		this.initialRotateAngle = ZALVATIA.Math.MakeAngleBiPolar(this.initialRotateAngle - (this.Camera3D.transform.localEulerAngles.y * Mathf.Deg2Rad));

		if (valid == false)
		{
			this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
		}
	}

	void InputZoomView_Update()
	{
		int count = this.TouchCount();
		if (count == 0)
		{
			this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
		}
		else if (count == 1)
		{
			this.touchPosition = this.GetAverageTouchPosition();
			this.inputLogicController.SetLogicMode((int)InputMode.DragView);
		}
		else if (count >= 2)
		{
			Vector2 midTouch = this.GetAverageTouchPosition();

			Ray camRay = this.Camera3D.ScreenPointToRay(midTouch);
			Vector3 intersectPoint = Vector3.zero;
			Vector3 normal = -camRay.direction;
			Vector3 origin = this.Camera3D.transform.position + (camRay.direction * this.initialCameraDistance);

			if (this.ScreenPointToTargetPlanePosition(this.GetTouch(0).position, normal, origin, out intersectPoint) == true)
			{
				float legLong = (this.Camera3D.transform.position - intersectPoint).magnitude;
				float legBase = (this.Camera3D.transform.position - origin).magnitude;
				// Finger 0's ray meets a plane facing the camera at initialCameraDistance ahead,
				// making a right triangle with the view ray. For example, with a base of 60 and a
				// hit 30 from the plane centre, tan(angle) is 0.5, so an initialZoomDistance of 15
				// gives a camera distance of 30. Spreading the fingers widens the angle and brings
				// the camera closer.
				float angle = Mathf.Acos(legBase / legLong);

				float zoomDistance = this.initialZoomDistance / Mathf.Tan(angle);
				this.cameraDistance = zoomDistance;
				this.cameraDistance = Mathf.Clamp(zoomDistance, this.minCameraDistance, this.maxCameraDistance);

				float angleDegrees = 0.0f;

				Vector2 direction = (this.GetTouch(0).position - this.GetAverageTouchPosition());
				float angleRadians = 0.0f;

				// When the two fingers sit within 0.01 pixels of their midpoint, neither zoom nor
				// twist is applied that frame.
				if (direction.magnitude > 0.01f)
				{
					angleRadians = Mathf.Atan2(direction.y, direction.x);
					angleDegrees = ZALVATIA.Math.MakeAngleBiPolar(angleRadians - this.initialRotateAngle) * Mathf.Rad2Deg;

					Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, -this.Camera3D.transform.eulerAngles.y + angleDegrees, 0), Vector3.one);
					camRay.direction = m * camRay.direction;

					// The camera eases toward the anchor minus the twisted view direction times
					// the distance. The factor is capped at 1, which is about 0.33 per frame at 60
					// fps.
					this.Camera3D.transform.position = Vector3.Lerp(this.Camera3D.transform.position, this.touchTargetPosition - (camRay.direction * this.cameraDistance), Mathf.Min(1.0f, 20.0f * Time.deltaTime));

					Vector3 oldPosition = this.Camera3D.transform.forward * this.cameraDistance;
					Vector3 oldEulerAngles = this.Camera3D.transform.eulerAngles;
					oldEulerAngles.y = Mathf.LerpAngle(oldEulerAngles.y, angleDegrees, Mathf.Min(1.0f, 20.0f * Time.deltaTime));
					// After turning the yaw toward the target, the position is shifted so the
					// point cameraDistance ahead of the camera stays where it was before the turn.
					this.Camera3D.transform.position -= (this.Camera3D.transform.forward * this.cameraDistance) - oldPosition;
					this.Camera3D.transform.eulerAngles = oldEulerAngles;
				}
			}
		}
	}

	void InputZoomView_End(int nextMode)
	{
	}

	/// <summary>
	/// Attaches a BuildingRelocator to the selected building, or reuses one already there. It hands
	/// over the home cell, both offsets and the finger position, then starts moving and hides the
	/// context panel.
	/// </summary>
	void InputRelocate_Begin(int prevMode)
	{
		if (this.selectedGridCell != null)
		{
			GameObject building = this.selectedGridCell.BuildingObj;
			if (building != null)
			{
				Gesture touch = this.GetTouch(0);
				this.buildingRelocator = Helper.GetOrAddComponent<BuildingRelocator>(building);
				if (this.buildingRelocator != null && touch != null)
				{
					this.buildingRelocator.SetHomeGridCell(this.selectedGridCell);
					this.buildingRelocator.SetSelectionOffset(this.selectionOffset);
					this.buildingRelocator.SetBuildingOffset(this.selectedBuildingOffset);
					this.buildingRelocator.SetTouchPosition(touch.position);
					this.buildingRelocator.SetMode(BuildingRelocator.Mode.Move);

					UIContextPanel.Instance.Hide(false, true);
				}
			}
		}
	}

	void InputRelocate_Update()
	{
		// Lifting all fingers tells the relocator to release and drops this reference. Once
		// dropped, finger updates are no longer passed on.
		if (this.TouchCount() == 0)
		{
			if (this.buildingRelocator != null)
			{
				this.buildingRelocator.SetMode(BuildingRelocator.Mode.Release);
				this.buildingRelocator = null;
			}
		}
		else
		{
			if (this.buildingRelocator != null)
			{
				Gesture touch = this.GetTouch(0);
				if (touch != null)
				{
					this.buildingRelocator.SetTouchPosition(touch.position);
				}
			}
		}

		// After release the mode waits until the building no longer carries a BuildingRelocator,
		// or has no building at all, before returning to Inactive.
		if (this.buildingRelocator == null)
		{
			GameObject building = this.selectedGridCell.BuildingObj;
			if (building != null)
			{
				if (building.GetComponent<BuildingRelocator>() == false)
				{
					this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
				}
			}
			else
			{
				this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
			}
		}
	}

	void InputRelocate_End(int nextMode)
	{
		// Reopens the context panel at the card's current grid position, unless selection is
		// locked.
		MetaCard card = this.SelectedCard;
		if (card != null && this.selectedGridCell != null)
		{
			GridLocation selectedLocation = new GridLocation(card.GridY, card.GridX);
			GridCell gridCellSelected = this.selectedGridCell.Parent.Cell(selectedLocation);

			if (this.lockSelection == false)
			{
				UIContextPanel.Instance.Show(gridCellSelected, true);
			}
		}
	}

	void InputLandscape_Begin(int prevMode)
	{
		this.previousGridCell = null;
	}

	void InputLandscape_Update()
	{
		int count = this.TouchCount();
		if (count == 0)
		{
			this.inputLogicController.SetLogicMode((int)InputMode.Inactive);
		}
		else
		{
			Gesture touch = this.GetTouch(0);
			if (touch != null)
			{
				Vector3 position = Vector3.zero;
				// Projects the finger onto a horizontal plane through the selected cell. The
				// result is made relative to cell (0,0) and converted to a hex, with z negated to
				// match the 2D axis PointToHex uses.
				if (this.ScreenPointToTargetPlanePosition(touch.position, Vector3.up, this.selectedGridCell.transform.position, out position))
				{
					Grid parent = this.selectedGridCell.Parent;
					position -= parent.transform.position + this.selectedGridCell.Parent.CalculateCellPos(new GridLocation(0, 0));
					float cellRadius = this.selectedGridCell.Parent.info.radius;

					GridLocation location = Hex.PointToHex(new Vector2(position.x, -position.z), cellRadius).ToGridLocation();

					GridCell gridCell = this.selectedGridCell.Parent.Cell(location);
					if (gridCell != null && gridCell != this.selectedGridCell)
					{
						// Cells with negative ground height are highlighted but never reshaped.
						// Other cells take the selected cell's height, and only when their height
						// differs.
						if (gridCell.GetGroundHeight(false) >= 0)
						{
							// match terrain height
							int newHeight = this.selectedGridCell.GetGroundHeight(false);
							if (gridCell.GetGroundHeight(false) != newHeight)
							{
								gridCell.ChangeGroundHeightLayout(newHeight, true);
							}
						}

						if (this.previousGridCell != null)
						{
							this.previousGridCell.DisableMarker(false);
						}

						// Only the most recently visited cell keeps the cyan marker.
						gridCell.EnableMarker(new Color(0f, 1f, 1f, 0.5f), false);
						this.previousGridCell = gridCell;
					}
				}
			}
		}
	}

	void InputLandscape_End(int nextMode)
	{
		if (this.previousGridCell != null)
		{
			this.previousGridCell.DisableMarker(false);
		}
	}

	void InputBuildInactive_Begin(int prevMode)
	{
	}

	void InputBuildInactive_Update()
	{
	}

	void InputBuildInactive_End(int nextMode)
	{
	}

	void InputBuildRelocate_Begin(int prevMode)
	{
	}

	void InputBuildRelocate_Update()
	{
	}

	void InputBuildRelocate_End(int nextMode)
	{
	}

	/// <summary>
	/// Flashes and pulses the pier. If the hero's level is below the pier's unlock level, a tooltip
	/// shows that level. Otherwise the early tutorial step runs, the context panel opens with no
	/// cell and the mode returns to Inactive while the pier stays selected. A missing hero
	/// definition takes the second path.
	/// </summary>
	void InputPierInfo_Begin(int prevMode)
	{
		this.selectedPier.Flash(true);
		this.selectedPier.Pulse();

		HeroCardDefinition heroCardDefinition = HeroCardDefinition.GetHeroCardDefinition();
		int pierLevel = this.selectedPier.UnlocksAtLevel();
		if (heroCardDefinition != null && heroCardDefinition.level < pierLevel)
		{
			Transform indexer = this.selectedPier.transform;
			Grid grid = LevelBuilder.Instance.GetGrid();
			Vector3 gridPosition = grid.transform.position + grid.CalculateCellPos(new GridLocation(0, 0));
			// The tooltip is anchored two hex steps out from the pier in the pier's own direction,
			// 3 units above that cell.
			GridLocation location = (Hex.PointToHex(new Vector2(indexer.position.x - gridPosition.x, -(indexer.position.z - gridPosition.z)), grid.info.radius) + Hex.Scale(Hex.Direction(this.selectedPier.pierID), 2)).ToGridLocation();
			Vector3 viewpos = this.Camera3D.WorldToViewportPoint(grid.CalculateCellPos(location) + grid.transform.position + Vector3.up * 3.0f);
			string message = string.Format(TextManager.Msg("PIERTOOLTIP_UnlockInfo"), pierLevel);
			// One minus the viewport y flips the axis, whose origin Unity puts at the bottom of
			// the screen.
			ModalToolTipDialog.ShowTip(new Vector2(viewpos.x, 1.0f - viewpos.y), message, ModalToolTipDialog.HorizontalLayout.DockCentre, ModalToolTipDialog.VerticalLayout.Below, null, null);
		}
		else
		{
			TutorialDialog.DoPierSelectEarly();

			UIContextPanel.Instance.Show(null, true);

			this.SetLogicMode(InputMode.Inactive);
		}
	}

	void InputPierInfo_Update()
	{
		// PierInfo lasts while the tooltip is showing. Once it closes, the pier is deselected and
		// the mode returns to Inactive. If no tooltip object is found, the mode stays until a
		// click starts DetectIntent.
		ModalToolTipDialog tip = ModalDialogBase.FindDialogObject<ModalToolTipDialog>("UIRoot:ToolTip");
		if (tip && tip.Showing() == false)
		{
			if (this.SelectedPier)
			{
				this.SelectedPier = null;
			}

			this.SetLogicMode(InputMode.Inactive);
		}
	}

	void InputPierInfo_End(int nextMode)
	{
	}

	void InputLocked_Begin(int prevMode)
	{
	}

	void InputLocked_Update()
	{
	}

	void InputLocked_End(int nextMode)
	{
	}

	/// <summary>
	/// Walks the card's footprint as IsLayoutValid does and returns true at the first cell matching
	/// checkLocation. A null card, definition or layout returns false.
	/// </summary>
	bool CardOccupiesLocation(MetaCard card, GridLocation checkLocation)
	{
		if (card != null)
		{
			BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
			if (definition != null)
			{
				if (definition.layout != null)
				{
					GridLocation location = new GridLocation(card.GridY, card.GridX);
					int angle = card.GridA;

					for (int j = 0; j < definition.layout.Length; j++)
					{
						int direction = definition.layout[j];
						if (direction != -1)
						{
							location = location.GetNeighbour(direction + angle);
						}

						if (location == checkLocation)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	GridCell ScreenPointToGridCell(Vector2 clickPosition)
	{
		int layerMask = 0x1000201;
		Vector3 hitPos;
		return this.ScreenPointToGridCell(clickPosition, layerMask, out hitPos);
	}

	GridCell ScreenPointToGridCellOnly(Vector2 clickPosition)
	{
		int layerMask = 0x1000000;
		Vector3 hitPos;
		return this.ScreenPointToGridCell(clickPosition, layerMask, out hitPos);
	}

	/// <summary>
	/// RaycastAll returns hits in no set order, so they are sorted nearest first. Each hit's
	/// transform and its parents are checked. The first GridCell wins, but a UISelectable met first
	/// blocks the pick and returns null. Hits with neither are skipped, and the range is capped at
	/// 1000 units.
	/// </summary>
	GridCell ScreenPointToGridCell(Vector2 clickPosition, int layerMask, out Vector3 hitPos)
	{
		hitPos = Vector3.zero;
		
		Ray ray = this.Camera3D.ScreenPointToRay(clickPosition);
		RaycastHit[] hits = Physics.RaycastAll(ray, 1000.0f, layerMask);
		System.Array.Sort<RaycastHit>(hits, (x, y) => x.distance.CompareTo(y.distance));

		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider)
			{
				for (Transform hitTransform = hits[i].collider.transform; hitTransform; hitTransform = hitTransform.parent)
				{
					GridCell gridCell = hitTransform.GetComponent<GridCell>();
					if (gridCell != null)
					{
						hitPos = hits[i].point;
						return gridCell;
					}
					else
					{
						UISelectable uiSelectable = hitTransform.GetComponent<UISelectable>();
						if (uiSelectable != null)
						{
							return null;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the nearest hit whose collider or any ancestor carries a UISelectable, looking only
	/// on the given layer mask.
	/// </summary>
	UISelectable ScreenPointToUISelectable(Vector2 clickPosition)
	{
		int layerMask = 1;

		Ray ray = this.Camera3D.ScreenPointToRay(clickPosition);
		RaycastHit[] hits = Physics.RaycastAll(ray, 1000.0f, layerMask);
		System.Array.Sort<RaycastHit>(hits, (x, y) => x.distance.CompareTo(y.distance));

		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider)
			{
				for (Transform hitTransform = hits[i].collider.transform; hitTransform; hitTransform = hitTransform.parent)
				{
					UISelectable uiSelectable = hitTransform.GetComponent<UISelectable>();
					if (uiSelectable != null)
					{
						return uiSelectable;
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns false when Plane.Raycast fails, which happens when the ray is parallel to the plane
	/// or the plane is behind the camera. In that case position is set to zero.
	/// </summary>
	bool ScreenPointToTargetPlanePosition(Vector2 clickPosition, float groundHeight, out Vector3 position)
	{
		Plane plane = new Plane(Vector3.up, Vector3.up * groundHeight);
		Ray ray = this.Camera3D.ScreenPointToRay(new Vector3(clickPosition.x, clickPosition.y, 0.0f));

		float distance = 0.0f;
		if (plane.Raycast(ray, out distance))
		{
			position = ray.GetPoint(distance);
			return true;
		}
		position = Vector3.zero;
		return false;
	}

	/// <summary>
	/// Same as the overload above but with a plane of any orientation. Zoom and Landscape use it
	/// with planes facing the camera or passing through a given cell.
	/// </summary>
	bool ScreenPointToTargetPlanePosition(Vector2 clickPosition, Vector3 normal, Vector3 origin, out Vector3 position)
	{
		Plane plane = new Plane(normal, origin);
		Ray ray = this.Camera3D.ScreenPointToRay(new Vector3(clickPosition.x, clickPosition.y, 0.0f));

		float distance = 0.0f;
		if (plane.Raycast(ray, out distance))
		{
			position = ray.GetPoint(distance);
			return true;
		}
		position = Vector3.zero;
		return false;
	}
}
