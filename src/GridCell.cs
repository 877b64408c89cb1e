/*
 * Represents one hexagonal cell of a Grid and owns everything placed on it: the ground piece, an
 * optional building, an optional placement object, and two lazily built marker overlays. It stores
 * an integer height level, a ground code and path flags, which pathfinding and build validation
 * read. A building covers a footprint that is walked from its card's layout of direction steps.
 * Footprint walks drive ground overrides, height changes and validity checks. Building changes
 * flow through LevelBuilder, ProfileManager and LandscapingManager. Any ground override must be
 * cleared while the building object is still attached, because it is found through the building's
 * controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ZALVATIA;


/// <summary>
/// A MonoBehaviour on each cell object. Its equality and hash come from its grid location, not from
/// object identity.
/// </summary>
public class GridCell : MonoBehaviour
{
    /// <summary>
    /// Bit values 1, 2, 4 and 8 are combined into the Flags integer; for example, pathBuilding plus
    /// pathWall gives 3. PathTraversalCost reads the three path bits, and CanChangeHeight reads
    /// heightLocked.
    /// </summary>
    [System.Flags]
    public enum FlagsType
    {
        pathBuilding = 1 << 0,
        pathWall = 1 << 1,
        pathHQ = 1 << 2,
        heightLocked = 1 << 3
    }

    /// <summary>
    /// Row and column key Equals, GetHashCode and both operators, so changing Location while the
    /// cell sits in a hashed collection makes it unfindable there.
    /// </summary>
    GridLocation location = new GridLocation();
    
    private Grid grid = null;
    private int flags = 0;
    /// <summary>
    /// Committed height level. The cell's world y is height times the grid's heightStep, while
    /// temporary offsets are kept on groundObj's local position instead.
    /// </summary>
    private int height = 0;
    /// <summary>
    /// Key used with LevelBuilder.FindKitPieceGround; CanBuildOn, PathBlocked and the ground
    /// override code all depend on it.
    /// </summary>
    private string groundCode = string.Empty;

    private GameObject cellObj = null;
    private GameObject groundObj = null;
    private GameObject buildingObj = null;
    private GameObject placementObj = null;

    private GameObject markerObj = null;
    private GameObject pathMarkerObj = null;
    /// <summary>
    /// Added to every traversal cost PathTraversalCost returns, except the fixed 1000 for an
    /// avoided HQ.
    /// </summary>
    private float pathCostExtra = 0.0f;
    /// <summary>
    /// Read only once in Start, so setting it after Start does not add or remove the collider.
    /// </summary>
    private bool editorCollision = false;

    /// <summary>
    /// Friendly ID of the card used in CreatePlacement; it is set together with placementObj and
    /// cleared together with it in DestroyPlacement.
    /// </summary>
    private string placementID = string.Empty;

    public GridCell()
    {

    }

    /// <summary>
    /// Casts to object before the null test so that the overloaded == operator, which also treats
    /// destroyed Unity objects as null, is not used here.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        GridCell other = obj as GridCell;
        if ((object)other == null)
        {
            return false;
        }

        return (Location == other.Location);
    }

    /// <summary>
    /// XOR of the row and column hashes. Swapped coordinates, such as row 2 column 5 and row 5
    /// column 2, collide, and Equals then separates them by Location.
    /// </summary>
    public override int GetHashCode()
    {
        return location.row.GetHashCode() ^ location.column.GetHashCode();
    }
    
    public Int32 Row
    {
        get { return location.row; }
    }

    public Int32 Column
    {
        get { return location.column; }
    }

    public GridLocation Location
    {
        get { return location; }
        set { location = value; }
    }

    public Grid Parent
    {
        get { return grid; }
        set { grid = value; }
    }

    public Int32 Flags
    {
        get { return flags; }
        set { flags = value; }
    }

    public Boolean EditorCollision
    {
        get { return editorCollision; }
        set { editorCollision = value; }
    }

    public GameObject CellObj
    {
        get { return cellObj; }
        set { cellObj = value; }
    }

    public GameObject GroundObj
    {
        get { return groundObj; }
        set { groundObj = value; }
    }

    public GameObject BuildingObj
    {
        get { return buildingObj; }
        set { buildingObj = value; }
    }

    /// <summary>
    /// Null until EnableMarker first calls GenerateMarker.
    /// </summary>
    public GameObject MarkerObj
    {
        get { return markerObj; }
    }

    public GameObject PathMarkerObj
    {
        get { return pathMarkerObj; }
    }

    public float PathCostExtra
    {
        get { return pathCostExtra; }
        set { pathCostExtra = value; }
    }

    /// <summary>
    /// Looked up on every access. It returns null when no building is attached, which
    /// RefreshBuilding, GroundOverride and the override-location methods use as their signal to do
    /// nothing.
    /// </summary>
    public BuildingController BuildingController
    {
        get
        {
            if (buildingObj)
            {
                return(buildingObj.GetComponent<BuildingController>());
            }

            return (null);
        }
    }
	
	public GameObject PlacementObj
	{
		get { return placementObj; }
		set { placementObj = value; }
	}

	public String PlacementID
	{
		get { return placementID; }
	}

    /// <summary>
    /// Toggles only the direct children, such as the ground, building and markers. The cell object
    /// itself stays active, so PathBlocked's activeSelf test is not affected.
    /// </summary>
    public void Show(Boolean show)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Steps through the six hex directions 0 to 5 and marks every neighbouring building dirty so
    /// it recomputes itself. Off-grid neighbours come back null and are skipped.
    /// </summary>
    public void RefreshNeighbourBuildings(IslandCards islandCards)
    {
        for (Int32 direction = 0; direction < 6; direction++)
        {
            GridLocation neighbourGridLocation = location.GetNeighbour(direction);
            GridCell neighbourGridCell = Parent.Cell(neighbourGridLocation);

            if (neighbourGridCell != null)
            {
                BuildingController neighbourBuildingController = neighbourGridCell.BuildingController;
                if (neighbourBuildingController != null)
                {
                    neighbourBuildingController.SetDirty();
                }
            }
        }
    }

    public void RefreshBuildingOnCreate(IslandCards islandCards)
    {
        RefreshBuilding(true, false, false, this, islandCards);
    }

    public void RefreshBuildingOnDestroy(IslandCards islandCards)
    {
        RefreshBuilding(false, true, false, this, islandCards);
    }

    public void RefreshBuildingOnMove(GridCell destinationCell, IslandCards islandCards)
    {
        RefreshBuilding(false, false, true, destinationCell, islandCards);
    }

    /// <summary>
    /// Acts only when destinationCell holds a building whose subtype is a wall. For create and
    /// destroy, destinationCell is this cell; for a move it is the target, and both the source and
    /// target neighbourhoods are refreshed. Any other subtype changes nothing.
    /// </summary>
    public void RefreshBuilding(Boolean created, Boolean destroyed, Boolean moved, GridCell destinationCell, IslandCards islandCards)
    {
        if (destinationCell == null)
        {
            return;
        }

        // Update the specified cell
        BuildingController buildingController = destinationCell.BuildingController;
        if (buildingController == null)
        {
            return;
        }
        
        String subType = buildingController.BuildingSubType();

        if (subType == BuildingCardDefinition.buildingSubTypeWall)
        {
            if (created || destroyed || moved)
            {
                // Refresh neighbours
                RefreshNeighbourBuildings(islandCards);
            }

            if (moved)
            {
                // Refresh destination neighbours
                destinationCell.RefreshNeighbourBuildings(islandCards);
            }
        }
    }

    /// <summary>
    /// Pooled ground goes back to SceneManager's pool and anything else is destroyed. Clearing the
    /// field makes a second call return early.
    /// </summary>
    public void ReleaseGround()
    {
        // The only reason we check for null is that when quitting the game while this
        // is in the middle of a build to its full height, Unity automatically cleans
        // up the gameObject because it is a child of something else.
        if (groundObj == null)
        {
            return;
        }

        if (groundObj.GetComponent<PoolObject>())
        {
            SceneManager.ObjectPools.Destroy(groundObj);
        }
        else
        {
            Destroy(groundObj);
        }

        groundObj = null;
    }

    public void ReleaseBuilding(IslandCards islandCards)
    {
        // The only reason we check for null is that when quitting the game while this
        // is in the middle of a build to its full height, Unity automatically cleans
        // up the gameObject because it is a child of something else.
        if (buildingObj == null)
        {
            return;
        }

        // Must run while buildingObj is still set, because RefreshBuilding reads the subtype
        // through BuildingController and returns early once the field is null.
        RefreshBuildingOnDestroy(islandCards);

        // Disable any action scenes irreversibly because the object is held in a pool
        // and might become enabled again by an active object pool.
        // disableOnCompletion also means that this is a temp vfx that needs disabling, otherwise allowing it to disable will break some things
        Component[] actionScenes = buildingObj.GetComponentsInChildren(typeof(ActionScene));
        foreach (ActionScene scene in actionScenes)
        {
            // Only scenes that are active in the hierarchy, have no hide flags and are marked
            // disableOnCompletion are switched off. All others keep their state when the object is
            // released.
            if ((scene.gameObject.activeInHierarchy == true) && 
                (scene.gameObject.hideFlags == HideFlags.None))
            {
                if (scene.disableOnCompletion)
                {
                    scene.gameObject.SetActive(false);
                }
            }
        }

        if (buildingObj.GetComponent<PoolObject>())
        {
            SceneManager.ObjectPools.Destroy(buildingObj);
        }
        else
        {
            Destroy(buildingObj);
        }

        buildingObj = null;
    }

    /// <summary>
    /// Releases the building first so its destroy refresh runs before the ground goes.
    /// </summary>
    public void ReleaseObjs(IslandCards islandCards)
    {
        ReleaseBuilding(islandCards);
        ReleaseGround();
    }

    /// <summary>
    /// Unparents the building to the scene root and clears the field without destroying it, handing
    /// ownership to whichever cell attaches it next.
    /// </summary>
    private GameObject DetachBuilding(IslandCards islandCards)
    {
        GameObject detachObj = buildingObj;

        if (detachObj != null)
        {
            detachObj.transform.parent = null;
            buildingObj = null; // Do not destroy, let its new parent do that
        }

        return (detachObj);
    }

    /// <summary>
    /// Parents the building under this cell and records it. A null building leaves the current
    /// field untouched.
    /// </summary>
    private void AttachBuilding(GameObject building, IslandCards islandCards)
    {
        if (building != null)
        {
            building.transform.parent = gameObject.transform;
            buildingObj = building;
        }
    }

    /// <summary>
    /// Rebuilds the ground under every cell of this building's footprint with the given code
    /// through LevelBuilder.CreateGround. The method returns early when the cell has no building or
    /// no card definition.
    /// </summary>
    public void GroundOverride(String groundOverride)
    {
        BuildingController buildingController = BuildingController;

        if (buildingController == null)
        {
            return;
        }
        
        BuildingCardDefinition bcd = buildingController.GetBuildingCardDefinition();

        if (bcd == null)
        {
            return;
        }

        // The walk starts at this cell, and its rotation comes from the card looked up in the
        // mission's island cards by the building's meta ID, or 0 when no card is found.
        GridLocation loc = location;

        {
            Int32 rotationDirection = 0;
            MetaCard rotationCard = MissionManager.GetIslandCards().Card(buildingController.BuildingCardMetaID());
            if (rotationCard != null)
            {
                rotationDirection = rotationCard.GridA;
            }

            // The footprint is walked with the card's rotation, like IsLayoutValid and
            // ChangeGroundHeightLayout.
            for (Int32 index = 0; index < bcd.layout.Length; index++)
            {
                // Each step moves from the previous location, not from the start. For example,
                // layout {-1, 0, 2} with rotation 1 visits the start cell, then its neighbour in
                // direction 1, then that cell's neighbour in direction 3. A value of -1 stays on
                // the current location.
                Int32 direction = bcd.layout[index];

                if (direction != -1)
                {
                    loc = loc.GetNeighbour(direction + rotationDirection);
                }

                GridCell cell = grid.Cell(loc);

                if (cell)
                {
                    Vector3 localPos = Vector3.zero;

                    // A cell without ground is first snapped to height 0 and keeps a zero offset.
                    // Otherwise the ground's local position, which holds any temporary height
                    // offset, is saved so it can be restored on the replacement ground.
                    if (cell.GroundObj == null)
                    {
                        cell.SetGroundHeight(0);
                    }
                    else
                    {
                        localPos = cell.groundObj.transform.localPosition;
                    }

                    MonoSingletonAuto<LevelBuilder>.Instance.CreateGround(cell, groundOverride);

                    if (cell.groundObj)
                    {
                        cell.groundObj.transform.localPosition = localPos;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// LevelBuilder instantiates the building for this cell. The card at this location then decides
    /// which feedback plays and whether the ground is overridden. Finally, wall neighbours are
    /// refreshed.
    /// </summary>
    public void CreateBuilding(IslandCards islandCards, Boolean async)
    {
        BuildingController buildingController = MonoSingletonAuto<LevelBuilder>.Instance.CreateBuilding(this, islandCards);
        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(location);
        if (buildingController != null)
        {
            if (async == true)
            {
                // Real cards post the completion sound, and a friendly ID starting with buildingHQ
                // also triggers a tutorial check. The shared fake card used for placement previews
                // only plays the Appear effect on the building object.
                if (card != CardDefinitionManager.fakeCard)
                {
                    // In game and not the fake card test, so need these sound and graphical effects
                    if (card.FID.StartsWith("buildingHQ"))
                    {
                        MenuMode_MainMenu.CheckForNewTutorial();
                    }
                    Fabric.EventManager.Instance.PostEvent("Hud/Structure/Complete", gameObject);
                }
                else
                {
                    MonoSingleton<UIGame>.Instance.PlayBuildingEffect(buildingObj, "Appear");
                }
            }
        }

        // A preview building never changes the ground. A real building replaces it only when the
        // suffixed code differs from the plain ground code.
        if (card != CardDefinitionManager.fakeCard)
        {
            // Only override the ground if the cell is not part of the fake card
            String groundOverrideCode = GetGroundOverrideCode(islandCards);
            if (groundOverrideCode != GetGroundCode())
            {
                GroundOverride(groundOverrideCode);
            }
        }
        
        // Refresh the present and neighbour building properties
        RefreshBuildingOnCreate(islandCards);
    }

    /// <summary>
    /// The override is cleared before release because GroundOverride walks the footprint through
    /// the attached building's controller; after ReleaseBuilding that controller is gone and the
    /// call would return at once. Null is passed to LevelBuilder.CreateGround as the code.
    /// </summary>
    public void DestroyBuilding(IslandCards islandCards)
    {
        if (GetGroundOverrideCode(islandCards) != GetGroundCode())
        {
            GroundOverride(null);
        }
        
        ReleaseBuilding(islandCards);
    }

    /// <summary>
    /// Forwards to the attached building's controller; with no building, nothing happens.
    /// </summary>
    public void SetOverrideCellLocation(GridLocation overrideLocation)
    {
        BuildingController buildingController = BuildingController;
        if (buildingController != null)
        {
            buildingController.SetOverrideCellLocation(overrideLocation);
        }
    }

    public void ClearOverrideCellLocation()
    {
        BuildingController buildingController = BuildingController;
        if (buildingController != null)
        {
            buildingController.ClearOverrideCellLocation();
        }
    }

    /// <summary>
    /// Moves the building object from this cell to destinationCell. It then refreshes wall
    /// neighbours at both ends and re-applies a ground override at the destination footprint.
    /// </summary>
    public void MoveBuilding(GridCell destinationCell, IslandCards islandCards)
    {
        String groundOverride = string.Empty;

        // Moving onto the same cell only lets LevelBuilder refresh; the object, ground and
        // neighbours are left as they are.
        if (this == destinationCell)
        {
            MonoSingletonAuto<LevelBuilder>.Instance.RefreshBuildingOnMove(destinationCell, islandCards);
            return;
        }

        // Clears the source footprint's override while the building is still attached here, since
        // GroundOverride needs this cell's BuildingController.
        if (GetGroundOverrideCode(islandCards) != GetGroundCode())
        {
            GroundOverride(null);
        }

        // After the detach, this cell's buildingObj is null, so a later release of this cell
        // cannot destroy the moved building.
        GameObject building = DetachBuilding(islandCards);

        destinationCell.AttachBuilding(building, islandCards);

        // Wall neighbours around this source cell and around the destination are marked dirty
        // before LevelBuilder runs its own move refresh.
        RefreshBuildingOnMove(destinationCell, islandCards);
        MonoSingletonAuto<LevelBuilder>.Instance.RefreshBuildingOnMove(destinationCell, islandCards);

        // The override is the destination's ground with the moved building's suffix, as the card
        // may not be at the destination yet. It is applied to the destination footprint through
        // the building that is now attached there.
        groundOverride = destinationCell.GetGroundCode();
        BuildingCardDefinition movedDefinition = (destinationCell.BuildingController != null) ? destinationCell.BuildingController.GetBuildingCardDefinition() : null;
        if (movedDefinition != null && MonoSingletonAuto<LevelBuilder>.Instance.FindKitPieceGround(groundOverride + movedDefinition.GroundCodeSuffix()) != null)
        {
            // For example, ground code G with suffix S becomes GS only if a GS kit piece exists.
            // Otherwise it stays G, and the check below then skips the override.
            groundOverride += movedDefinition.GroundCodeSuffix();
        }
        if (groundOverride != destinationCell.GetGroundCode())
        {
            destinationCell.GroundOverride(groundOverride);
        }
    }

    /// <summary>
    /// Runs as a coroutine on this cell, so stopping coroutines on this component or deactivating
    /// its GameObject stops the preview part way.
    /// </summary>
    public void PlaceBuilding(BuildingCardDefinition definition)
    {
        StartCoroutine(PlaceBuilding_Async(definition));
    }

    /// <summary>
    /// Builds a preview of a building at this cell using the shared fake card. It levels the
    /// footprint visually, attaches the OK/cancel confirmation UI and selects the cell. Pending
    /// landscaping must finish first, and any flush error ends the coroutine with nothing placed.
    /// </summary>
    IEnumerator PlaceBuilding_Async(BuildingCardDefinition definition)
    {
        Boolean completed = false;
        Boolean errorOccured = false;

        MonoSingletonAuto<LandscapingManager>.Instance.FlushRequests(delegate(bool errorFlush)
        {
            completed = true;
            errorOccured = errorFlush;
        });

        // Polls once per frame until the flush callback sets completed.
        while (!completed)
        {
            yield return null;
        }

        if (errorOccured)
        {
            yield break;
        }

        // First temporarily add a fake building card to the profile manager
        MetaCard fakeCard = CardDefinitionManager.fakeCard;

        if (fakeCard != null)
        {
            // The fake card is aimed at this cell at rotation 0, with its ID taken from the
            // definition's level-zero friendly ID and an ammo value of 100. Because it is added to
            // ProfileManager's cards, the location lookups in CreateBuilding and IsLayoutValid can
            // find a building card here.
            fakeCard.FID = definition.LevelZeroDefinition().friendlyID;
            fakeCard.X = new int[] { location.column };
            fakeCard.Y = new int[] { location.row };
            fakeCard.A = new int[]{0};
            fakeCard.AssignedAmmos = new int[]{ 100 };

            MonoSingletonAuto<ProfileManager>.Instance.cards.Add(fakeCard);
            MonoSingletonAuto<ProfileManager>.Instance.CardsDirty = true;

            // Now instantiate the building
            yield return StartCoroutine(CreateBuilding_Async(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true)));

            // The preview steps below run only if CreateBuilding_Async attached a building object
            // to this cell.
            if (null != buildingObj)
            {
                {
                    List<GridCell> layout = new List<GridCell>();
                    Int32 totalGroundHeight = 0;

                    // Make sure a colour is assigned to each and every cell
                    IsLayoutValid(this, layout);
                    for (Int32 index1 = 0; index1 < layout.Count; index1++)
                    {
                        if (layout[index1].MarkerObj == null)
                        {
                            layout[index1].EnableMarker(Color.white, false);
                        }
                    }

                    // To keep the arrows uniform, get the collective average height and make sure all arrows are at that height
                    for (Int32 index1 = 0; index1 < layout.Count; index1++)
                    {
                        totalGroundHeight += layout[index1].GetGroundHeight(false);
                    }

                    // Uses the stored heights, ignoring temporary offsets. For example, heights 1,
                    // 2 and 2 sum to 5, and 5 / 3 = 1.67 rounds to 2. Mathf.RoundToInt returns the
                    // even integer on exact halves, so 2.5 gives 2.
                    Int32 averageGroundHeight = Mathf.RoundToInt(totalGroundHeight / (Single)layout.Count);

                    for (Int32 index1 = 0; index1 < layout.Count; index1++)
                    {
                        // Offsets only each ground object and its markers, so the footprint looks
                        // level while the committed heights stay unchanged until a later bake.
                        layout[index1].SetGroundHeightTemporary(averageGroundHeight);
                    }
                }

                // Need to move the building visibly up somewhat
                buildingObj.transform.localPosition += (groundObj ? groundObj.transform.localPosition : Vector3.zero);

                {
                    // The confirmation prefab is drawn 7.5 units above the building. Its OK button
                    // is disabled and greyed when the footprint fails IsLayoutValid, and general
                    // input is set inactive while it is shown.
                    GameObject buildConfirmationPrefab = MonoSingleton<UIGame>.Instance.prefabBuildConfirmation;

                    if (buildConfirmationPrefab != null)
                    {
                        UIElement baseElement = buildConfirmationPrefab.GetComponent<UIElement>();
                        if (baseElement != null)
                        {
                            UICanvasDrawer canvasDrawer = UICanvasDrawerHelper.AttachCanvasDrawer(buildingObj, baseElement, Vector3.up * 7.5f);
							if (canvasDrawer)
							{
								UIElement element = canvasDrawer.DrawableElement;

								if (element != null)
								{
									UIButton buttonOK = Helper.FindInChildren<UIButton>(element, "Button:OK");
									if (buttonOK != null)
									{
										Boolean enabled = IsLayoutValid();
										UIImage imageOK = Helper.FindInChildren<UIImage>(buttonOK, "Image");
										buttonOK.Disabled = !enabled;
										if (imageOK != null)
										{
											imageOK.AtlasSprite = enabled ? "Hex_ButtonGreen" : "Hex_ButtonGrey";
										}
									}
								}

								MonoSingleton<UIGame>.Instance.SetLogicMode(UIGame.InputMode.Inactive);
							}
                        }
                    }
                }
            }

            // The layout display is hidden before the fake card and this cell are selected, and
            // shown again after, with the selection then locked.
            MonoSingleton<UIGame>.Instance.ShowLayout(false);
            MonoSingleton<UIGame>.Instance.UpdateSelectedCard(fakeCard);
            MonoSingleton<UIGame>.Instance.UpdateSelectedGridCell(this);
            MonoSingleton<UIGame>.Instance.LockSelection = true;
            MonoSingleton<UIGame>.Instance.ShowLayout(true);
            // Zooms in the tutorial way only when a tutorial arrow is active and the tutorial
            // needs island interaction.
            if (UITutorialArrow.IsActive() && TutorialDialog.IslandInteractionRequired())
            {
                MonoSingleton<UIGame>.Instance.CenterCameraOnGridCell(this, tutorialZoom: true);
            }
            else
            {
                MonoSingleton<UIGame>.Instance.CenterCameraOnGridCell(this, tutorialZoom: false);
            }

            MenuMode_MainMenu.UpdateTutorialArrow();
        }
    }



    /// <summary>
    /// Starts the asynchronous creation on this cell's coroutine runner.
    /// </summary>
    public void CreateBuilding_MapEditor(IslandCards islandCards)
    {
        StartCoroutine(CreateBuilding_Async(islandCards));
    }

    /// <summary>
    /// Looks up the building card and asset key at this location. It waits for LevelBuilder to load
    /// the asset, then creates the building with in-game effects enabled.
    /// </summary>
    public IEnumerator CreateBuilding_Async(IslandCards islandCards)
    {
        MetaCard card = islandCards.GetCardAtLocation(Location, "building");
        String assetKey = islandCards.GetAssetKeyAtLocation(Location, "building");

        // An empty asset key means there is no building to load here, so the coroutine ends at
        // once.
        if (assetKey == string.Empty)
        {
            yield break;
        }

        Boolean done = false;
        Boolean error = false;

        MonoSingletonAuto<LevelBuilder>.Instance.AddIslandAsset(card.FID, assetKey, delegate(Boolean err)
        {
            done = true;
            error = err;
        });

        // Polls once per frame until AddIslandAsset calls back.
        while (!done)
        {
            yield return null;
        }

        CreateBuilding(islandCards, true);
    }


	/// <summary>
	/// Instantiates the card's asset as this cell's placement object at the cell origin. The asset
	/// is turned GridA times 60 degrees about y, so GridA 2 gives 120 degrees. Nothing happens when
	/// LevelBuilder returns no instance.
	/// </summary>
	public void CreatePlacement(MetaCard card)
	{
		IGameAssetInstance asset = MonoSingletonAuto<LevelBuilder>.Instance.CreateIslandAssetInstance(card.FID);

		if (null != asset)
		{
			GameObject assetObj = asset.GameObject();
			
			placementObj = assetObj;
			placementID = card.FID;
			assetObj.transform.parent = transform;
			assetObj.transform.localPosition = Vector3.zero;
			assetObj.transform.localEulerAngles = new Vector3(0, (card.GridA * 60), 0);
			assetObj.SetActive(true);

			// Only editor levels get a ResourceItem that links the object back to its card.
			if (MonoSingletonAuto<LevelBuilder>.Instance.IsEditorLevel())
			{
	            ResourceItem resourceItem = Helper.GetOrAddComponent<ResourceItem>(assetObj);
	            if (resourceItem != null)
	            {
	                resourceItem.LinkToCard(card);
	            }
			}
		}
	}

	/// <summary>
	/// Plays the tile-clear VFX from the pool at the cell position and posts the clear sound. It
	/// then destroys the placement object directly and resets both placement fields. With no
	/// placement, nothing happens.
	/// </summary>
	public void DestroyPlacement()
    {
        if (placementObj != null)
        {
            // Show effect showing the placeholder is being cleared away
            GameObject placementEffect = MonoSingleton<GameResourceHolder>.Instance.GetBuildingVFXPrefab("TileClear");
            if (placementEffect != null)
            {
                SceneManager.ObjectPools.Instantiate(placementEffect, transform.position, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX));
            }

            Fabric.EventManager.Instance.PostEvent("Hud/Structure/Tile_Clear", gameObject);
            
            Destroy(placementObj);
			placementObj = null;
			placementID = string.Empty;
        }
    }

    public void SetGroundCode(String groundCode)
    {
        this.groundCode = groundCode;
    }

    public String GetGroundCode()
    {
        return groundCode;
    }

	/// <summary>
	/// Returns the ground code with the building definition's suffix appended, when a building card
	/// and definition exist at this location. If no kit piece matches the combined code, the plain
	/// ground code is returned.
	/// </summary>
	public String GetGroundOverrideCode(IslandCards islandCards)
	{
		MetaCard card = islandCards.GetCardAtLocation(location, "building");
		String groundCodeOverride = GetGroundCode();
		if (card != null)
		{
			BuildingCardDefinition bcd = BuildingCardDefinition.Definition(card);
			if (bcd != null)
			{
				groundCodeOverride += bcd.GroundCodeSuffix();
			}
        }

        // Do a final check to make sure this ground is valid
        if (MonoSingletonAuto<LevelBuilder>.Instance.FindKitPieceGround(groundCodeOverride) == null)
        {
            // The plain code is the fallback, so the result always equals either the plain or the
            // suffixed code.
            groundCodeOverride = GetGroundCode();
        }

        return groundCodeOverride;
	}
	/// <summary>
	/// Commits a height without landscaping. It moves the whole cell transform so y equals level
	/// times heightStep; for example, level 3 with step 0.5 gives y 1.5. Without a Parent, neither
	/// the height nor the position changes.
	/// </summary>
	public void SetGroundHeight(Int32 level)
    {
        if (Parent)
        {
			// LevelBuilder is told before the field changes, and only when the level really
			// differs.
			if (height != level)
			{
            	MonoSingletonAuto<LevelBuilder>.Instance.OnGroundHeightChanged(location);
			}

            height = level;

            Vector3 localPos = transform.localPosition;
            localPos.y = height * Parent.info.heightStep;

            transform.localPosition = localPos;
        }
    }

    /// <summary>
    /// Shows a height without committing it, and only when both a Parent and a ground object exist.
    /// The ground and markers are offset relative to the cell. For example, stored height 2, level
    /// 4 and step 0.5 put the ground at local y 1.0, and GetGroundHeight(true) then reads 2 + 2 =
    /// 4.
    /// </summary>
    public void SetGroundHeightTemporary(Int32 level)
    {
        if (Parent && groundObj)
        {
			if (height != level)
			{
				MonoSingletonAuto<LevelBuilder>.Instance.OnGroundHeightChanged(location);
			}

            Int32 heightOffset = level - height;
            Vector3 localPos = Vector3.zero;
            
            localPos.y = heightOffset * Parent.info.heightStep;

            groundObj.transform.localPosition = localPos;

            if (markerObj)
            {
                markerObj.transform.localPosition = localPos;
            }

            if (pathMarkerObj)
            {
                pathMarkerObj.transform.localPosition = localPos;
            }
        }
    }

    /// <summary>
    /// Commits the footprint's average height. The cells come from IsLayoutValid's walk, the
    /// average is rounded as in PlaceBuilding_Async, and it is applied without animation.
    /// </summary>
    public void BakeGroundHeight()
    {
        List<GridCell> layout = new List<GridCell>();
        Int32 total = 0;

        IsLayoutValid(this, layout);
        for (Int32 index = 0; index < layout.Count; index++)
        {
            total += layout[index].GetGroundHeight();
        }
        Int32 level = Mathf.RoundToInt(total / (Single)layout.Count);

        ChangeGroundHeightLayout(level, false);
    }

    /// <summary>
    /// Height is locked exactly when the heightLocked bit is set in flags.
    /// </summary>
    public Boolean CanChangeHeight()
    {
        if ((flags & (Int32)FlagsType.heightLocked) != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Queues a LandscapingRequest holding the old and new height, and plays a raise or lower
    /// sound. Only if LandscapingManager accepts the request does it commit the height, move the
    /// cell and reset temporary offsets. Locked cells return before any notification.
    /// </summary>
    public void ChangeGroundHeight(Int32 level, Boolean playSounds, Boolean animate)
    {
        if (CanChangeHeight() == false)
        {
            return;
        }

		if (height != level)
		{
			MonoSingletonAuto<LevelBuilder>.Instance.OnGroundHeightChanged(location);
		}

        LandscapingRequest request = new LandscapingRequest();
        if (request != null)
        {
            request.row = location.row;
            request.column = location.column;
            request.newHeight = level;
            request.oldHeight = height;

            // An unchanged height counts as lowering for the sound choice.
            if (request.newHeight > request.oldHeight)
            {
                if (playSounds) { Fabric.EventManager.Instance.PostEvent("Hud/Structure/Tile_Raise", gameObject); }
            }
            else
            {
                if (playSounds) { Fabric.EventManager.Instance.PostEvent("Hud/Structure/Tile_Lower", gameObject); }
            }

            // A rejected request leaves height and all positions untouched.
            if (MonoSingletonAuto<LandscapingManager>.Instance.AddRequest(request))
            {
                if (Parent)
                {
                    height = level;

                    Vector3 localPos = transform.localPosition;
                    localPos.y = height * Parent.info.heightStep;

                    if (animate)
                    {
                        LeanTween.moveLocal(gameObject, localPos, 0.5f).setEase(LeanTweenType.easeOutBounce);
                    }
                    else
                    {
                        transform.localPosition = localPos;
                    }

                    // The ground and markers drop back to zero local offset, because the committed
                    // height now carries what any temporary offset showed.
                    if (groundObj)
                    {
                        groundObj.transform.localPosition = Vector3.zero;
                    }

                    if (markerObj)
                    {
                        markerObj.transform.localPosition = Vector3.zero;
                    }

                    if (pathMarkerObj)
                    {
                        pathMarkerObj.transform.localPosition = Vector3.zero;
                    }

                    // An Arrows child, when present, is set to local y 0.05.
                    Transform child = transform.FindChild("Arrows");
                    if (child)
                    {
                        Vector3 arrowPos = child.localPosition;
                        arrowPos.y = 0.05f;

                        child.localPosition = arrowPos;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies a height change to every cell of the footprint of the building whose card
    /// ProfileManager finds from this location, or to this cell alone when there is none.
    /// </summary>
    public void ChangeGroundHeightLayout(Int32 level, Boolean animate)
    {
        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardFromLocation(location);

        if (card != null)
        {
            BuildingCardDefinition bcd = BuildingCardDefinition.Definition(card);

            if (bcd != null)
            {
                // Unlike GroundOverride and IsLayoutValid, this walk starts from the card's own
                // anchor coordinates, so it covers the same footprint from whichever cell it is
                // called on.
                GridLocation loc = new GridLocation(card.GridY, card.GridX);
                GridCell cell = null;

                for (Int32 index = 0; index < bcd.layout.Length; index++)
                {
                    Int32 direction = bcd.layout[index];

                    if (direction != -1)
                    {
                        loc = loc.GetNeighbour(direction + card.GridA);
                    }

                    cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(loc);
                    if (cell != null)
                    {
                        // Only the first footprint cell plays a sound, so a multi-cell building
                        // makes one raise or lower sound.
                        cell.ChangeGroundHeight(level, index == 0, animate);
                    }
                }
            }
        }
        else
        {
            ChangeGroundHeight(level, true, animate);
        }
    }

    /// <summary>
    /// Without the offset it returns the committed level. With it, the ground's temporary y is
    /// converted back to levels and added; see SetGroundHeightTemporary for an example.
    /// </summary>
    public Int32 GetGroundHeight(Boolean includeOffset = false)
    {
        if (includeOffset)
        {
            Int32 offset = 0;

            if (groundObj)
            {
                offset = Mathf.RoundToInt(groundObj.transform.localPosition.y / Parent.info.heightStep);
            }

            return (height + offset);
        }

        return height;
    }

    /// <summary>
    /// True when the cell is unlocked and one level up stays within the grid's heightMax;
    /// CanLowerGround mirrors this against heightMin.
    /// </summary>
    public Boolean CanRaiseGround()
    {
        if (CanChangeHeight() == false)
        {
            return false;
        }

        Int32 future = height + 1;

        return (future <= Parent.info.heightMax);
    }

    public Boolean CanLowerGround()
    {
        if (CanChangeHeight() == false)
        {
            return false;
        }

        Int32 future = height - 1;

        return (future >= Parent.info.heightMin);
    }

    /// <summary>
    /// Steps by one level across the whole footprint with animation, measured from this cell's
    /// stored height.
    /// </summary>
    public void RaiseGroundHeight()
    {
        if (CanRaiseGround())
        {
            ChangeGroundHeightLayout(height + 1, true);
        }
    }

    public void LowerGroundHeight()
    {
        if (CanLowerGround())
        {
            ChangeGroundHeightLayout(height - 1, true);
        }
    }

    /// <summary>
    /// Cost of entering this cell for route generation. It returns 0 without route settings.
    /// Building cells use the HQ, wall or building cost, in that order of precedence, and all other
    /// cells use the ground cost.
    /// </summary>
    public float PathTraversalCost()
    {
        RouteGenerationSettings settings = MonoSingletonAuto<LevelBuilder>.Instance.RouteSettings;

        if (settings == null)
        {
            return 0;
        }

        if ((flags & (int)GridCell.FlagsType.pathBuilding) != 0)
        {
            // When the grid avoids the HQ, a flat 1000 is returned and pathCostExtra is not added.
            if ((flags & (int)GridCell.FlagsType.pathHQ) != 0)
            {
                // if we're using the exclude HQ code completely exclude this building, this is for Island defenders.
                return grid.info.pathFindingAvoidHQ ? 1000f : settings.pathCostBuilding + pathCostExtra;
            }
            else if ((flags & (int)GridCell.FlagsType.pathWall) != 0)
            {
                // The wall cost applies only when pathBuilding is also set and pathHQ is not.
                return settings.pathCostWall + pathCostExtra;
            }

            return settings.pathCostBuilding + pathCostExtra;
        }

        return settings.pathCostGround + pathCostExtra;
    }

    /// <summary>
    /// A cell blocks paths when it is inactive, has no ground code or has no ground object. For
    /// ground code B01, the grid's pathFindingLavaBlocking setting decides, and the cell blocks
    /// when there is no grid. Every other code is passable.
    /// </summary>
    public Boolean PathBlocked()
    {
        if (gameObject.activeSelf == false)
        {
            return true;
        }

		if(string.IsNullOrEmpty(groundCode))
		{
			return true;
		}

        if (groundObj == null)
        {
            return true;
        }

        switch (groundCode)
        {
            case "B01":
                {
                    if (grid != null)
                    {
                        return grid.info.pathFindingLavaBlocking;
                    }

                    return true;
                }

            default:
                {

                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Buildability comes from the ground kit piece that matches the ground code, and an unknown
    /// code is never buildable.
    /// </summary>
    public Boolean CanBuildOn()
    {
        GroundKitPieceDef def = MonoSingletonAuto<LevelBuilder>.Instance.FindKitPieceGround(groundCode);

        if (def != null)
        {
            return def.canBuildOn;
        }

        return false;
    }

    /// <summary>
    /// Generates the marker on first use, shows it and tints it with the colour. With a fader, the
    /// original material colours are restored before tinting, and an optional 0.2 s fade in from 0
    /// to 1 follows.
    /// </summary>
    public void EnableMarker(Color colour, Boolean fade)
    {
        if (markerObj == null)
        {
            GenerateMarker();
        }

        if (markerObj)
        {
            markerObj.SetActive(true);

            UIFader fader = Helper.GetOrAddComponent<UIFader>(markerObj);

            if (fader != null)
            {
                fader.RestoreOriginalMaterialColours();
                MeshRenderer meshRenderer = markerObj.GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    meshRenderer.material.color = colour;
                }

                if (fade == true)
                {
                    fader.SetMode(UIFader.Mode.MeshRenderer);
                    // Clears any completion callback left by DisableMarker, so the earlier
                    // fade-out cannot deactivate the marker once this fade-in completes.
                    fader.OnComplete(null);
                    fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.2f);
                }
            }
            else
            {
                MeshRenderer meshRenderer = markerObj.GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    meshRenderer.material.color = colour;
                }
            }
        }
    }

    /// <summary>
    /// With fade, the marker fades out over 0.2 s and is deactivated in the fader's completion
    /// callback. Without fade, it is deactivated at once. A marker never generated is ignored.
    /// </summary>
    public void DisableMarker(Boolean fade)
    {
        if (markerObj)
        {
            if (fade == true)
            {
                UIFader fader = Helper.GetOrAddComponent<UIFader>(markerObj);

                if (fader != null)
                {
                    fader.SetMode(UIFader.Mode.MeshRenderer);
                    fader.OnComplete(delegate()
                    {
                        markerObj.SetActive(false);
                    });
                    fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 1.0f, 0.0f, 0.2f);
                }
            }
            else
            {
                markerObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same steps as EnableMarker, applied to the path marker, which sits slightly lower than the
    /// marker.
    /// </summary>
    public void EnablePathMarker(Color colour, Boolean fade)
    {
        if (pathMarkerObj == null)
        {
            GeneratePathMarker();
        }

        if (pathMarkerObj)
        {
            pathMarkerObj.SetActive(true);

            UIFader fader = Helper.GetOrAddComponent<UIFader>(pathMarkerObj);

            if (fader != null)
            {
                fader.RestoreOriginalMaterialColours();
                MeshRenderer meshRenderer = pathMarkerObj.GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    meshRenderer.material.color = colour;
                }

                if (fade == true)
                {
                    fader.SetMode(UIFader.Mode.MeshRenderer);
                    fader.OnComplete(null);
                    fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.2f);
                }
            }
            else
            {
                MeshRenderer meshRenderer = pathMarkerObj.GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    meshRenderer.material.color = colour;
                }
            }
        }
    }

    /// <summary>
    /// Same steps as DisableMarker, applied to the path marker.
    /// </summary>
    public void DisablePathMarker(Boolean fade)
    {
        if (pathMarkerObj)
        {
            if (fade == true)
            {
                UIFader fader = Helper.GetOrAddComponent<UIFader>(pathMarkerObj);

                if (fader != null)
                {
                    fader.SetMode(UIFader.Mode.MeshRenderer);
                    fader.OnComplete(delegate()
                    {
                        pathMarkerObj.SetActive(false);
                    });
                    fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 1.0f, 0.0f, 0.2f);
                }
            }
            else
            {
                pathMarkerObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Validates the footprint of the building card at this cell, starting from this cell.
    /// </summary>
    public Boolean IsLayoutValid()
    {
        return (IsLayoutValid(this, null));
    }

    /// <summary>
    /// Reads the building card at homeGridCell. Both radii stay 0 unless the definition's range is
    /// non-zero; for example, range 0 with innerRange 2 still yields 0 and 0.
    /// </summary>
    public void BuildingRange(GridCell homeGridCell, ref Int32 innerRadius, ref Int32 outerRadius)
    {
        innerRadius = 0;
        outerRadius = 0;

        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(homeGridCell.Location);

        if (card != null)
        {
            BuildingCardDefinition bcd = BuildingCardDefinition.Definition(card);
            if (bcd != null)
            {
                if (bcd.range != 0)
                {
                    innerRadius = bcd.innerRange;
                    outerRadius = bcd.range;
                }
            }
        }
    }

    /// <summary>
    /// Walks the footprint from this cell with the rotation of the card found at homeGridCell and
    /// checks each cell for buildability. It returns true when there is no card, definition or
    /// layout. When a list is given, it is cleared and every footprint cell that exists on the grid
    /// is added, including cells met after a failure.
    /// </summary>
    public Boolean IsLayoutValid(GridCell homeGridCell, List<GridCell> layout = null)
    {
        if (layout != null)
        {
            layout.Clear();
        }

        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(homeGridCell.Location);

        Boolean result = true;

        if (card != null)
        {
            BuildingCardDefinition bcd = BuildingCardDefinition.Definition(card);
            if (bcd != null)
            {
                if (bcd.layout != null)
                {
                    // Steps are taken from this cell's own location, while the card and rotation
                    // come from homeGridCell.
                    GridLocation tempLocation = Location;
                    GridCell tempGridCell = this;
                    Int32 tempRotation = card.GridA;

                    MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");

                    for (Int32 index = 0; index < bcd.layout.Length; index++)
                    {
                        Int32 direction = bcd.layout[index];

                        // Each step moves from the previous location as in GroundOverride. A -1
                        // entry keeps the current cell, so index 0 with -1 checks this cell
                        // itself.
                        if (direction != -1)
                        {
                            tempLocation = tempLocation.GetNeighbour(direction + tempRotation);
                            tempGridCell = Parent.Cell(tempLocation);

                            if (tempGridCell == null)
                            {
                                result = false;
                            }
                        }

                        if ((layout != null) && (tempGridCell != null))
                        {
                            layout.Add(tempGridCell);
                        }

                        if ((tempGridCell == null) || (tempGridCell.gameObject.activeSelf == false))
                        {
                            result = false;
                        }

                        // Once result is false, every later iteration reaches this continue, so a
                        // failure is never overwritten. The loop keeps going only to fill the
                        // layout list.
                        if (result == false)
                        {
                            continue;
                        }

                        // Checks in order: the ground is buildable, ProfileManager finds no
                        // building card at the location when given this card, the cell has no
                        // placement object, and the height is not negative.
                        result = tempGridCell.CanBuildOn();

                        if (result == false)
                        {
                            continue;
                        }

                        result = (MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(tempLocation, card) != null) ? false : true;

                        if (result == false)
                        {
                            continue;
                        }

                        result = (tempGridCell.placementObj == null) ? true : false;

                        if (result == false)
                        {
                            continue;
                        }

                        Int32 neighbourGroundHeight = tempGridCell.GetGroundHeight(false);

                        if (neighbourGroundHeight < 0)
                        {
                            result = false;
                        }
                        else
                        {
                            // Forbid overlapping with other buildings
                            for (Int32 index2 = 0; index2 < buildings.Length; index2++)
                            {
                                // The card being validated is skipped by instance ID, so its own
                                // footprint never counts as an overlap.
                                if (card.IID == buildings[index2].IID)
                                {
                                    continue;
                                }

                                BuildingCardDefinition bcdTest = BuildingCardDefinition.Definition(buildings[index2]);

                                if (bcdTest != null)
                                {
                                    // Each other building's footprint is walked from its anchor
                                    // with its own rotation. Any footprint cell equal to the
                                    // location under test fails the check.
                                    GridLocation tempLocationTest = new GridLocation(buildings[index2].GridY, buildings[index2].GridX);
                                    Int32 tempRotationTest = buildings[index2].GridA;

                                    for (Int32 index3 = 0; index3 < bcdTest.layout.Length; index3++)
                                    {
                                        Int32 neighbourTest = bcdTest.layout[index3];

                                        if (neighbourTest != -1)
                                        {
                                            tempLocationTest = tempLocationTest.GetNeighbour(neighbourTest + tempRotationTest);
                                        }

                                        if (tempLocationTest == tempLocation)
                                        {
                                            result = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return (result);
    }
    
    /// <summary>
    /// Puts the cell on the GridCell layer. When editor collision is on, it also adds a hex prism
    /// collider 10 units deep. The grid is found by the parent object's name through GridManager.
    /// </summary>
    void Start()
    {
        // Collision
        Helper.SetLayer(gameObject, LayerMask.NameToLayer("GridCell"));
        if (EditorCollision)
        {
            Transform gridTransform = gameObject.transform.parent;

            if (gridTransform)
            {
                Grid grid = MonoSingletonAuto<GridManager>.Instance.Get(gridTransform.gameObject.name);

                if (grid)
                {
                    // The cosine compensates for the way the hex dimensions are stated, as vertext to vertex and not flat-edge to flat-edge
                    Single radius = ((grid.info.cellHeight / 2.0f) / Mathf.Cos((30.0f * (Mathf.PI / 180.0f))));

                    // The radius above is corner to centre; for example, cellHeight 2 gives 1 /
                    // cos 30° ≈ 1.155.
                    MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
                    if (meshCollider)
                    {
                        Single height = 10.0f;
                        meshCollider.sharedMesh = GenerateCollision(radius, height);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the hidden marker once, as a child at the cell origin. It uses a copy of the
    /// referenced hex marker material, or a material from the fallback shader, tinted white at half
    /// alpha. Without a parent grid, nothing is built and markerObj stays null.
    /// </summary>
    private void GenerateMarker()
    {
        if (markerObj == null)
        {
            Transform gridTransform = gameObject.transform.parent;

            if (gridTransform)
            {
                Grid grid = MonoSingletonAuto<GridManager>.Instance.Get(gridTransform.gameObject.name);

                if (grid)
                {
                    // The cosine compensates for the way the hex dimensions are stated, as vertext to vertex and not flat-edge to flat-edge
                    Single radius = ((grid.info.cellHeight / 2.0f) / Mathf.Cos((30.0f * (Mathf.PI / 180.0f))));

                    markerObj = new GameObject("Marker");
                    if (markerObj)
                    {
                        markerObj.transform.parent = gameObject.transform;
                        markerObj.transform.localPosition = Vector3.zero;

                        MeshRenderer renderer = markerObj.AddComponent<MeshRenderer>();
                        if (renderer)
                        {
                            Material refMaterial = MonoSingleton<GameResourceHolder>.Instance.GetReferencedMaterial("MET_HexMarker_mat");
                            if (refMaterial != null)
                            {
                                // A new Material per marker lets each cell's tint change without
                                // affecting other cells that use the same source material.
                                renderer.sharedMaterial = new Material(refMaterial);
                            }
                            else
                            {
                                Shader shader = Shader.Find("ZALVATIA/Transparent/Self/SelfTint_Color");

                                if (shader)
                                {
                                    renderer.sharedMaterial = new Material(shader);
                                }
                            }

                            if (renderer.sharedMaterial)
                            {
                                renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                            }
                        }

                        MeshFilter filter = markerObj.AddComponent<MeshFilter>();
                        if (filter)
                        {
                            // Raised 0.05 above the cell, while the path marker uses 0.025, so
                            // both can show without overlapping at the same height.
                            filter.sharedMesh = GenerateMarker(radius, Vector3.up * 0.05f);
                        }

                        markerObj.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Built the same way as GenerateMarker, but stored as the path marker and sitting lower.
    /// </summary>
    private void GeneratePathMarker()
    {
        if (pathMarkerObj == null)
        {
            Transform gridTransform = gameObject.transform.parent;

            if (gridTransform)
            {
                Grid grid = MonoSingletonAuto<GridManager>.Instance.Get(gridTransform.gameObject.name);

                if (grid)
                {
                    // The cosine compensates for the way the hex dimensions are stated, as vertext to vertex and not flat-edge to flat-edge
                    Single radius = ((grid.info.cellHeight / 2.0f) / Mathf.Cos((30.0f * (Mathf.PI / 180.0f))));

                    pathMarkerObj = new GameObject("PathMarker");
                    if (pathMarkerObj)
                    {
                        pathMarkerObj.transform.parent = gameObject.transform;
                        pathMarkerObj.transform.localPosition = Vector3.zero;

                        MeshRenderer renderer = pathMarkerObj.AddComponent<MeshRenderer>();
                        if (renderer)
                        {
                            Material refMaterial = MonoSingleton<GameResourceHolder>.Instance.GetReferencedMaterial("MET_HexMarker_mat");
                            if (refMaterial != null)
                            {
                                renderer.sharedMaterial = new Material(refMaterial);
                            }
                            else
                            {
                                Shader shader = Shader.Find("ZALVATIA/Transparent/Self/SelfTint_Color");

                                if (shader)
                                {
                                    renderer.sharedMaterial = new Material(shader);
                                }
                            }

                            if (renderer.sharedMaterial)
                            {
                                renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                            }
                        }

                        MeshFilter filter = pathMarkerObj.AddComponent<MeshFilter>();
                        if (filter)
                        {
                            filter.sharedMesh = GenerateMarker(radius, Vector3.up * 0.025f);
                        }

                        pathMarkerObj.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a flat hexagon as a fan of six triangles around a centre vertex, moved by the offset.
    /// UVs map the corners onto a circle of radius 0.5 around the texture centre.
    /// </summary>
    private Mesh GenerateMarker(Single radius, Vector3 offset)
    {
        Vector3[] vertices =
        {
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
        };

        Vector2[] uv =
        {
            new Vector2(), 
            new Vector2(), 
            new Vector2(), 
            new Vector2(), 
            new Vector2(), 
            new Vector2(), 
            new Vector2(), 
        };

        int[] triangles =
        {
            // top
            0, 1, 2, 
            0, 2, 3, 
            0, 3, 4, 
            0, 4, 5, 
            0, 5, 6,
            0, 6, 1,
        };

        // Corners start at -30° and step by 60°, with x = r sin and z = r cos. Corners at -30° and
        // 30° are symmetric about +z, so a flat edge faces +z and a corner lies on +x at 90°.
        Single angle = -30.0f;

        // top
        vertices[0] = offset;
        uv[0] = new Vector2(0.5f, 0.5f);
        for (Int32 index = 0; index < 6; index++)
        {
            // top
            vertices[1 + index] = offset + new Vector3((radius * Mathf.Sin((angle * (Mathf.PI / 180.0f)))), 0.0f, (radius * Mathf.Cos((angle * (Mathf.PI / 180.0f)))));
            uv[1 + index] = uv[0] + new Vector2((0.5f * Mathf.Sin((angle * (Mathf.PI / 180.0f)))), (0.5f * Mathf.Cos((angle * (Mathf.PI / 180.0f)))));
            angle += 60.0f;
        }

        Mesh mesh = new Mesh();
        if (mesh != null)
        {
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
        }

        return (mesh);
    }

    /// <summary>
    /// Builds a closed hex prism hanging down from the cell origin by the given height. Vertex 0
    /// and ring 1 to 6 form the top, vertex 7 and ring 8 to 13 form the bottom, and each side is a
    /// quad of two triangles.
    /// </summary>
    private Mesh GenerateCollision(Single radius, Single height)
    {
        Vector3[] vertices = 
        {
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
            new Vector3(), 
        };

        // Bottom triangles list their vertices in reverse order compared with the top, so their
        // faces point downward.
        int[] triangles = 
        {
            // top
            0, 1, 2, 
            0, 2, 3, 
            0, 3, 4, 
            0, 4, 5, 
            0, 5, 6,
            0, 6, 1,

            // bottom
            7, 9, 8, 
            7, 10, 9, 
            7, 11, 10, 
            7, 12, 11, 
            7, 13, 12,
            7, 8, 13,

            // verticals
            2, 1, 8, 
            2, 8, 9, 
            3, 2, 9, 
            3, 9, 10, 
            4, 3, 10, 
            4, 10, 11, 
            5, 4, 11, 
            5, 11, 12, 
            6, 5, 12, 
            6, 12, 13, 
            1, 6, 13, 
            1, 13, 8, 
        };

        Single angle = -30.0f;

        // top
        vertices[0] = Vector3.zero;
        for (Int32 index = 0; index < 6; index++)
        {
            // top
            vertices[1 + index] = new Vector3((radius * Mathf.Sin((angle * (Mathf.PI / 180.0f)))), 0.0f, (radius * Mathf.Cos((angle * (Mathf.PI / 180.0f)))));

            // bottom
            vertices[1 + 6 + 1 + index] = vertices[1 + index] + (Vector3.down * height);

            angle += 60.0f;
        }

        // bottom
        vertices[1 + 6] = Vector3.zero + (Vector3.down * height);

        Mesh mesh = new Mesh();
        if (mesh != null)
        {
            mesh.vertices = vertices;
            mesh.triangles = triangles;
        }

        return (mesh);
    }

    /// <summary>
    /// Walks from the given object up through its parents and returns the first GridCell found, or
    /// null when the object is null or destroyed, or when no ancestor has one.
    /// </summary>
    public static GridCell GetFromGameObject(GameObject gameObject)
    {
        if (!gameObject)
        {
            return null;
        }

        Transform transform = gameObject.transform;
        GridCell gridCell = null;

        while (transform)
        {
            gridCell = transform.GetComponent<GridCell>();
            if (gridCell)
            {
                break;
            }

            transform = transform.parent;
        }

        return gridCell;
    }

	/// <summary>
	/// Does nothing unless device performance is below the shadow or LOD threshold. Otherwise it
	/// gathers every PrefabLink below the cell, including inactive ones, and each helper then
	/// checks its own threshold again.
	/// </summary>
	public void ApplyComponentQualityLevel()
	{
		Boolean performShadowFix = DeviceSettings.PerfIsLessThan(ProjectGlobals.minShadowPerf);
		Boolean performLODFix = DeviceSettings.PerfIsLessThan(ProjectGlobals.minLODPerf);

		if (!performShadowFix && !performLODFix)
		{
			return;
		}

		PrefabLink[] links = GetComponentsInChildren<PrefabLink>(true);
		SetShadowComponentQualityLevel(links);
		SetLODComponentQualityLevel(links);
	}

    /// <summary>
    /// Removes the PrefabLink component from any linked instance whose name ends in _EDT. The
    /// instance itself is left in place.
    /// </summary>
    private void SetShadowComponentQualityLevel(PrefabLink[] links)
    {
		if (!DeviceSettings.PerfIsLessThan(ProjectGlobals.minShadowPerf))
		{
			return;
		}

		foreach (PrefabLink link in links)
        {
			GameObject go = link.PrefabInstance;

            if (link == null)
            {
                continue;
            }

            if (go == null)
            {
                continue;
            }

            if (!go.name.EndsWith("_EDT"))
            {
                continue;
            }

            // Our editor objects cast shadows individually, bypassing the master toggle.
            // So simply destroy any links to these
			Destroy(link);
        }
    }

    /// <summary>
    /// For each linked instance that has LOD groups, it chooses one LOD level per group and moves
    /// that level's renderers up to the group's parent. The link is then destroyed; links without
    /// LOD groups are kept.
    /// </summary>
    private void SetLODComponentQualityLevel(PrefabLink[] links)
    {
		if (!DeviceSettings.PerfIsLessThan(ProjectGlobals.minLODPerf))
		{
			return;
		}

		foreach (PrefabLink link in links)
        {
			GameObject go = link.PrefabInstance;
			if (go == null)
			{
				continue;
			}

			LODGroup[] lodGroups = go.GetComponentsInChildren<LODGroup>(true);
			if (lodGroups.Length == 0)
			{
				continue;
			}

			foreach (LODGroup lodGroup in lodGroups)
			{
				LOD[] lodLevels = lodGroup.GetLODs();
				int lodIndex = 0;

				// With two levels, index 1 is chosen, and with more, the second to last; for
				// example, four levels give index 2.
				if (lodLevels.Length <= 1)
				{
					continue;	// No culled lods to worry about
				}
				else if (lodLevels.Length == 2)
				{
					lodIndex = 1;
				}
				else
				{
					lodIndex = lodLevels.Length - 2;
				}

				LOD lod = lodLevels[lodIndex];
				foreach (Renderer lodRenderer in lod.renderers)
				{
					if (lodRenderer == null)
					{
						continue;
					}

					GameObject rendererGo = lodRenderer.gameObject;
					rendererGo.transform.parent = lodGroup.transform.parent;	// Move the renderer from the child LOD objects into the parent object
				}
			}

			// Simply destroy any links to these
            Destroy(link);
        }
    }

    /// <summary>
    /// Uses Unity's boolean test, so null and destroyed cells both count as absent. Two absent
    /// cells are equal, one absent cell is unequal, and otherwise cells are equal whenever their
    /// locations match, even if they are different objects.
    /// </summary>
    public static Boolean operator ==(GridCell a, GridCell b)
    {
        if (!a && !b)
        {
            return true;
        }

        if (!a || !b)
        {
            return false;
        }

        return (a.Location == b.Location);
    }

    /// <summary>
    /// Exact negation of ==, using the same absent and location rules.
    /// </summary>
    public static Boolean operator !=(GridCell a, GridCell b)
    {
        if (!a && !b)
        {
            return false;
        }

        if (!a || !b)
        {
            return true;
        }

        return (a.Location != b.Location);
    }
}
