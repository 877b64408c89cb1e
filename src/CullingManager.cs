/*
 * Shows and hides hex grid cells each frame so that only cells inside the active view are drawn.
 * RegisterBuildings builds a cell index over the level grid and strips mesh colliders from cells
 * off the route. It also precomputes a fixed visible-cell list for each building from its camera
 * settings, attack range and neighbours. Each Update then picks one list by the current key: a
 * fresh frustum test against the gameplay camera, a locked building's list, or a debug list of
 * every cell. ShowCells compares that list with the previous frame's using a frame stamp held in
 * each CellState, and toggles only cells whose visibility changed.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class CullingManager : MonoSingleton<CullingManager>
{
    private static readonly string dynamicListKey = "dynamic";
    private static readonly string debugListKey = "debug";

    /// <summary>
    /// Indexed in grid scan order; the integers in every visible list and in cellIndexMap refer to
    /// positions in this array.
    /// </summary>
    private CullingManager.CellState[] cellStates;
    /// <summary>
    /// Stamp written into each visible cell during a pass; it is kept nonzero because a zero stamp
    /// marks a hidden cell.
    /// </summary>
    private int globalFrameShow = 1;

    /// <summary>
    /// Maps a key to a list of cell indices: "dynamic" for the live camera result, "debug" for all
    /// cells, or a building meta ID string.
    /// </summary>
    Dictionary<string, List<int>> visibleCellsMap = new Dictionary<string, List<int>>();
    string cullingKey = dynamicListKey;


    Dictionary<string, int> cellIndexMap = new Dictionary<string, int>();

    /// <summary>
    /// These two buffers alternate as the dynamic result, so the list from the previous frame stays
    /// intact while ShowCells still reads it.
    /// </summary>
    List<int> dynamicVisible0 = new List<int>();
    List<int> dynamicVisible1 = new List<int>();
    List<int> currentVisible = new List<int>();
    List<int> previousVisible = new List<int>();
    List<int> debugShowAll = new List<int>();

    /// <summary>
    /// Set only at the end of RegisterBuildings, so no culling runs before the cell states exist.
    /// </summary>
    bool cullingActive = false;

    void Update()
    {
        if (cullingActive && MonoSingleton<DebugGlobal>.Instance.enableCulling == true)
        {
            UpdateCulling();
        }

    }

    /// <summary>
    /// Runs one pass immediately, under the same conditions as the per-frame Update.
    /// </summary>
    public void ForceUpdate() {
        Update();
    }

    /// <summary>
    /// Needs enableCulling at call time; otherwise nothing is set up and cullingActive stays false.
    /// CreateCellMaps runs first because it resets the index every later lookup uses and hides
    /// every cell.
    /// </summary>
    public void RegisterBuildings(List<BuildingController> routeBuildings, List<GridLocation> routeLocations, IslandCards islandCards)
    {
        if (MonoSingleton<DebugGlobal>.Instance.enableCulling == false)
        {
            return;
        }

        CreateCellMaps();

        // Building footprints are added to the route here so that CreateColliders also keeps the
        // colliders on those cells.
        routeLocations = ExpandRoute(routeBuildings, routeLocations, islandCards);

        CreateColliders(routeLocations);

        Grid g = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
        GridCell[,] baseGridState = g.Cells();

        MetaCard[] turretCards = islandCards.BuildingCards(BuildingCardDefinition.buildingSubTypeTurret);

        foreach (BuildingController bc in routeBuildings)
        {
            if (bc == null)
            {
                continue;
            }
            CameraManager.CameraSettings cs = new CameraManager.CameraSettings();

            // A building without camera settings gets no list, so locking onto it leaves the
            // display unchanged.
            if (MonoSingletonAuto<CameraManager>.Instance.GetBuildingCameraSettings(bc, out cs) == false)
            {
                continue;
            }

            List<int> visibleCells = new List<int>();
            BuildVisibleCells(cs, visibleCells);

            List<GridLocation> attacking = bc.GetAttackingCells(turretCards, islandCards);
            List<GridCell> cells = g.Cells(attacking);
            // Attack cells are looked up by name directly, so each non-null one must have been
            // indexed by CreateCellMaps; the neighbours below use TryGetValue and skip cells not
            // found.
            int[] visibleInRange = cells.Where(x => x != null).Select(x => cellIndexMap[x.name]).ToArray();
            foreach (int i in visibleInRange)
            {
                visibleCells.AddUnique(i);
            }
            GridCell building = bc.GetGridCell(islandCards);
            // Adds the ring of up to six adjacent hex cells around the building's own cell.
            for (int i = 0; i < 6; i++)
            {
                GridLocation loc = building.Location.GetNeighbour(i);
                GridCell c = g.Cell(loc);
                int index = 0;
                if (c != null && cellIndexMap.TryGetValue(c.name, out index))
                {
                    visibleCells.AddUnique(index);
                }
            }

            // Keyed by the meta ID string; a later building with the same ID replaces the earlier
            // list.
            visibleCellsMap[bc.BuildingCardMetaID().ToString()] = visibleCells;
        }

        cullingActive = true;
    }

    void CreateCellMaps()
    {
        Grid g = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
        GridCell[,] baseGridState = g.Cells();

        // Radius used by the frustum test: half the cell height divided by cos 30°. For example, a
        // cellHeight of 2 gives 1 / 0.866 ≈ 1.155.
        float rad = g.info.cellHeight / 2f / Mathf.Cos(30f * Mathf.Deg2Rad);
        float heightStep = g.info.heightStep;

        List<CullingManager.CellState> cellStates = new List<CullingManager.CellState>();
        Dictionary<string, int> cellIndexMap = new Dictionary<string, int>();
        debugShowAll.Clear();
        int index = 0;
        GridCell[,] gridCells = g.Cells();
        int lengthI = gridCells.GetLength(0);
        int lengthJ = gridCells.GetLength(1);
        for (int i = 0; i < lengthI; i++)
        {
            for (int j = 0; j < lengthJ; j++)
            {
                GridCell gc = gridCells[i, j];
                if (gc == null)
                {
                    continue;
                }
                CullingManager.CellState cs = new CullingManager.CellState(gc, rad, heightStep);
                cellStates.Add(cs);
                // Every cell starts hidden, which matches the zero cullingFrame its new CellState
                // holds.
                gc.Show(false);
                // debugShowAll is cleared before this loop, so it holds only indices of the
                // current cell array.
                debugShowAll.Add(index);
                cellIndexMap[gc.name] = index++;
            }
        }

        this.cellStates = cellStates.ToArray();
        this.cellIndexMap = cellIndexMap;
        // Fresh lists drop indices from an earlier cell array, which would no longer point at the
        // same cells.
        this.currentVisible = new List<int>();
        this.previousVisible = new List<int>();
    }

    void CreateColliders(List<GridLocation> routeLocations)
    {
        Grid g = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
        GridCell[,] baseGridState = g.Cells();

        HashSet<GridLocation> inRoute = new HashSet<GridLocation>(routeLocations);

        foreach (GridCell gc in baseGridState)
        {
            if (gc == null)
            {
                continue;
            }
            if (inRoute.Contains(gc.Location) == true)
            {
                continue;
            }
            // The true argument also finds colliders on inactive children.
            MeshCollider[] mc = gc.GetComponentsInChildren<MeshCollider>(true);
            foreach (MeshCollider c in mc)
            {
                GameObject.Destroy(c);
            }
        }
    }

    List<GridLocation> ExpandRoute(List<BuildingController> routeBuildings, List<GridLocation> route, IslandCards islandCards)
    {
        List<GridLocation> augmentedRoute = new List<GridLocation>(route);

        foreach (BuildingController bc in routeBuildings)
        {
            if (bc == null)
            {
                continue;
            }
            MetaCard bcard = islandCards.CardFromMetaID("building", bc.BuildingCardMetaID());
            List<GridLocation> locations = bcard.GridLocations();
            foreach (GridLocation gl in locations)
            {
                augmentedRoute.AddUnique(gl);
            }
        }
        return augmentedRoute;
    }

    public void LockBuilding(MetaCard bc)
    {
        // The key is the card's IID string; UpdateCulling only changes cells if a list was
        // registered under that same string.
        cullingKey = bc.IID.ToString();
        // Recorded so that DebugEnable returns to this lock rather than to an older key.
        debugPreviousCullingKey = cullingKey;
    }

    public void ReleaseBuilding()
    {
        cullingKey = dynamicListKey;
        debugPreviousCullingKey = cullingKey;
    }

    void UpdateCulling()
    {
        if (cullingKey == dynamicListKey)
        {
            Camera gameplayCamera = MonoSingletonAuto<CameraManager>.Instance.LevelCamera_gameView;
            if (gameplayCamera == null)
            {
                return;
            }
            // Picks whichever buffer previousVisible does not point at, then clears it. Clearing
            // the buffer that ShowCells reads as previous would leave shown the cells that just
            // left view.
            List<int> resultList = dynamicVisible0;
            if(previousVisible == dynamicVisible0) {
                resultList = dynamicVisible1;
            }
            resultList.Clear();

            BuildVisibleCells(gameplayCamera, resultList);

            visibleCellsMap[dynamicListKey] = resultList;
            // The debug entry is only stored here, so it exists only after at least one dynamic
            // pass.
            visibleCellsMap[debugListKey] = debugShowAll;
        }

        // With no list for the key, the pass is skipped and every cell keeps its current state.
        if (visibleCellsMap.ContainsKey(cullingKey) == false)
        {
            return;
        }

        currentVisible = visibleCellsMap[cullingKey];
        ShowCells(currentVisible, previousVisible, globalFrameShow);

        previousVisible = currentVisible;

        // Skips zero when the counter wraps. Unchecked int overflow runs through the negatives up
        // to -1, and -1 + 1 would give 0, the hidden marker.
        globalFrameShow = ((globalFrameShow + 1) == 0) ? 1 : (globalFrameShow + 1);
    }

    void BuildVisibleCells(Camera camera, List<int> result)
    {
        Matrix4x4 p = camera.projectionMatrix;
        Matrix4x4 v = camera.worldToCameraMatrix;
        Matrix4x4 mvp = p * v;

        BuildVisibleCells(mvp, result);
    }

    void BuildVisibleCells(CameraManager.CameraSettings cs, List<int> result)
    {
        float aspect = Screen.width / ((float)Screen.height);

        Matrix4x4 persp = Matrix4x4.Perspective(cs.fov, aspect, 0.2f, 1000f);
        // The negative Z scale matches Unity's camera space, which looks down negative Z, so the
        // inverse gives a view matrix like worldToCameraMatrix. The aspect ratio comes from the
        // current screen size.
        Matrix4x4 view = Matrix4x4.TRS(cs.pos, cs.rot, new Vector3(1.0f, 1.0f, -1.0f)).inverse;

        Matrix4x4 mvp = persp * view;

        BuildVisibleCells(mvp, result);
    }

    /// <summary>
    /// Appends rather than replaces: callers pass a new or cleared list, and the index order
    /// follows cellStates.
    /// </summary>
    void BuildVisibleCells(Matrix4x4 mvp, List<int> result)
    {
        Plane[] planes = RemapFrustumPlanes(GeometryUtility.CalculateFrustumPlanes(mvp));

        Grid g = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();

        float rad = g.info.cellHeight / 2f / Mathf.Cos(30f * Mathf.Deg2Rad);

        int cellCount = cellStates.Length;
        float sqrRad = rad * rad;
        for (int cellIndex = 0; cellIndex < cellCount; cellIndex++)
        {
            Vector3 pos = cellStates[cellIndex].testPosition;
            float ah = cellStates[cellIndex].cellHeight;
            if (TestFrustumPlanes(planes, pos, rad, sqrRad, ah) == true)
            {
                result.Add(cellIndex);
            }
        }
    }

    bool TestFrustumPlanes(Plane[] planes, Vector3 pos, float radius)
    {
        for (int i = 0; i < 6; ++i)
        {
            if (planes[i].GetDistanceToPoint(pos) < -radius)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Tests the vertical segment from pos down by height against each plane, widened by rad;
    /// center and offset are the signed distances of its top and bottom. When their product exceeds
    /// sqRad, both ends lie on the same side and the nearer end decides. For example, with rad 1,
    /// center -5 and offset -3 give 15 &gt; 1, and the nearer end, -3, is below -1, so the cell is
    /// culled. A product at or below sqRad, such as center 2 with offset -4, means the segment
    /// crosses or nears the plane, and the cell is kept.
    /// </summary>
    bool TestFrustumPlanes(Plane[] planes, Vector3 pos, float rad, float sqRad, float height)
    {
        Vector3 centroidOffset = -Vector3.up * height;
        int r = 0;

        for (int i = 0, layerAccumulator = 1; i < 6; ++i, layerAccumulator <<= 1)
        {
            Vector3 normal = planes[i].normal;
            float center = Vector3.Dot(normal, pos) + planes[i].distance;
            float offset = Vector3.Dot(normal, centroidOffset) + center;
            if (center * offset > sqRad)
            {
                if (Mathf.Abs(center) <= Mathf.Abs(offset))
                {
                    if (center < -rad)
                    {
                        return false;
                    }
                    else if (center < rad)
                    {
                        r |= layerAccumulator;
                    }
                }
                else
                {
                    if (offset < -rad)
                    {
                        return false;
                    }
                    else if (offset < rad)
                    {
                        r |= layerAccumulator;
                    }
                }
            }
            else
            {
                r |= layerAccumulator;
            }
        }
        return true;
    }
    
    Plane[] RemapFrustumPlanes(Plane[] planes)
    {
        return planes;
    }

    /// <summary>
    /// Stamps every current cell with frameShow first, so a cell in both lists is not hidden by the
    /// second loop. Any previous cell whose stamp differs has then left view and is hidden.
    /// CellState.Show and Hide only call GridCell.Show when the state changes, so cells that stay
    /// visible are not toggled.
    /// </summary>
    void ShowCells(List<int> current, List<int> previous, int frameShow)
    {
        int currentCount = current.Count;
        int previousCount = previous.Count;

        // mark visible
        for (int i = 0; i < currentCount; i++)
        {
            // CellState is a struct, so calling through the array element updates the stored
            // value; a local copy would lose the stamp.
            cellStates[current[i]].Show(frameShow);
        }

        // cull if not visible
        for (int i = 0; i < previousCount; i++)
        {
            int state = previous[i];
            if (cellStates[state].cullingFrame != frameShow)
            {
                cellStates[state].Hide();
            }
        }
    }

    string debugPreviousCullingKey = dynamicListKey;

    public void DebugEnable()
    {
        cullingKey = debugPreviousCullingKey;
    }

    /// <summary>
    /// Saves the active key, then shows every cell through the debug list until DebugEnable
    /// restores that key.
    /// </summary>
    public void DebugDisable()
    {
        debugPreviousCullingKey = cullingKey;
        cullingKey = debugListKey;
    }

    /// <summary>
    /// Per-cell culling record: a cullingFrame of 0 means hidden, and any other value is the stamp
    /// of the pass that last showed the cell.
    /// </summary>
    struct CellState
    {
        public GridCell gridCell;
        public int cullingFrame;
        public Vector3 cellPosition;
        public Vector3 testPosition;
        public float cellHeight;

        public CellState(GridCell cell, float rad, float heightStep)
        {
            this.gridCell = cell;
            this.cullingFrame = 0;
            this.cellPosition = cell.transform.position;
            // Length of the test segment below the cell position: the ground height scaled by
            // heightStep.
            this.cellHeight = cell.GetGroundHeight(false) * heightStep;
            float hRadOffset = 0;
            this.testPosition = new Vector3(cellPosition.x, cellPosition.y - hRadOffset, cellPosition.z);
        }

        public void Show(int globalFrame)
        {
            if (cullingFrame == 0)
            {
                gridCell.Show(true);
            }
            cullingFrame = globalFrame;
        }

        public void Hide()
        {
            if (cullingFrame != 0)
            {
                gridCell.Show(false);
            }
            cullingFrame = 0;
        }
    }



}
