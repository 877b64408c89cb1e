/*
 * Builds attack routes over a hex grid from a pier to the HQ building and keeps the route
 * currently in use. GeneratePierInfo reads the pier cells from the island definition.
 * CreatePierHexes then grows a hex region per pier, and the buildings inside that region become
 * candidate waypoints. GenerateNewBuildingSet draws a random waypoint set and keeps a short
 * history so sets repeat less often. GenerateNewRouteFromBuildingSet orders that set with one of
 * three search strategies, and StoreRoute makes the result the current route. A second flow loads
 * or randomly reshapes a fixed route per pier (GeneratePierRoutes, ShufflePierRoute), promotes one
 * with SelectPierRoute and writes them back with CommitPierRoutesToProfile. Most methods return
 * null, false or -1 when the grid, pier list or current route is missing, so GeneratePierInfo must
 * run before anything that looks up a pier.
 */
using ZALVATIA;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class RouteGenerator {

    /// <summary>
    /// The route in use: the pier it starts from, its first and last cells, every cell in walking
    /// order, and the cells of buildings that lie on it. StoreRoute builds a fresh instance, and
    /// LevelBuilder fills buildingsOnRoute.
    /// </summary>
    public class RouteInfo {
        public int pierID = -1;
        public GridLocation startLocation = new GridLocation();
        public GridLocation endLocation = new GridLocation();
        public List<GridLocation> route = new List<GridLocation>();
        public List<GridLocation> buildingsOnRoute = new List<GridLocation>();
        public int PierRawIndex() { 
            return LevelBuilder.Instance.PierRawIndex(pierID, false); 
        }
        /// <summary>
        /// Clear uses (-1, -1) as the empty marker for both ends rather than the default
        /// GridLocation used at construction. The two lists are emptied in place, so any other
        /// holder of the same list objects sees them empty too.
        /// </summary>
        public void Clear() {
            pierID = -1;
            startLocation = new GridLocation(-1, -1);
            endLocation = new GridLocation(-1, -1);
            route.Clear();
            buildingsOnRoute.Clear();
        }
    }

    /// <summary>
    /// Per-pier state, ordered by id only. neighbourIndex is the 0-5 direction sector worked out in
    /// GeneratePierInfo. pierNumberUI (1-6) selects the marker colour and the shuffle parameters.
    /// </summary>
    public class PierInfo : System.IComparable<PierInfo> {
        public int id;
        public GridLocation location;
        public int neighbourIndex;
        public int pierNumberUI;

        public List<GridLocation> route = null;
        /// <summary>
        /// Marker animation state for this pier. It is passed by ref into
        /// DisplayRouteCellMarkersInternal so each pier's moving highlight advances independently.
        /// </summary>
        public float cellMarkerHighlightStepTime = 0.0f;
        public int cellMarkerHighlightStep = 0;
        /// <summary>
        /// Set by ShufflePierRoute and cleared by GeneratePierRoutes and CommitPierRoutesToProfile.
        /// If any pier has it set, CommitPierRoutesToProfile writes the routes of all piers.
        /// </summary>
        public bool wasShuffled = false;

        /// <summary>
        /// hexes is the pier's growing region, replaced on every swell. baseRouteHexes keeps a
        /// separate copy of the initial pier-to-HQ path cells, which no method here modifies after
        /// creation.
        /// </summary>
        public List<Hex> hexes = null;
        public List<Hex> baseRouteHexes = null;
        /// <summary>
        /// Counters for UpdatePierHexesOnShuffle. shuffles counts calls since the last swell, and
        /// shuffleSwells limits how many swells a pier can get.
        /// </summary>
        public int shuffles = 0;
        public int shuffleSwells = 0;

        /// <summary>
        /// Cells of this pier's region that hold a building object. When it is null,
        /// GenerateValidBuildingsFromPier uses every building on the grid instead.
        /// </summary>
        public List<GridLocation> validBuildingLocations = null;

        public PierInfo(int id, GridLocation location, int neighbourIndex, int pierNumberUI) {
            this.id = id;
            this.location = location;
            this.neighbourIndex = neighbourIndex;
            this.pierNumberUI = pierNumberUI;

            route = null;
            cellMarkerHighlightStepTime = 0.0f;
            cellMarkerHighlightStep = 0;
            wasShuffled = false;

            hexes = null;
            baseRouteHexes = null;
            shuffles = 0;
            shuffleSwells = 0;

            validBuildingLocations = null;
        }

        #region IComparable
        /// <summary>
        /// A null argument sorts before any pier because it returns 1. Two piers with the same id
        /// compare as equal, whatever their location.
        /// </summary>
        public int CompareTo(PierInfo that) {
            if (that == null) { return 1; }
            if (this.id > that.id) { return 1; }
            if (this.id < that.id) { return -1; }
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// One stop for route generation. visited and routeIndex are scratch fields that the two greedy
    /// generators reset and overwrite on every call, so a waypoint list passed to them is changed
    /// in place.
    /// </summary>
    public class Waypoint {
        public GridLocation location = new GridLocation();
        public string buildingSubType = null;
        public bool isHQ = false;
        public bool visited = false;
        public int routeIndex = -1;
        public Waypoint(GridLocation location, string buildingSubType) {
            this.location = location;
            // string.Copy throws on a null argument, so this constructor needs a non-null subtype.
            // isHQ is true only when the subtype equals the home-base constant.
            this.buildingSubType = string.Copy(buildingSubType);
            isHQ = (buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase);
            visited = false;
            routeIndex = -1;
        }
        /// <summary>
        /// Used for plain positions that are not tied to a building. ShufflePierRoute uses it for
        /// randomly chosen hexes and for the HQ, and gives them an empty subtype.
        /// </summary>
        public Waypoint(GridLocation location, bool isHQ) {
            this.location = location;
            this.buildingSubType = string.Empty;
            this.isHQ = isHQ;
            visited = false;
            routeIndex = -1;
        }
    }

    /// <summary>
    /// One row of the path table built in GenerateRouteScoredTSP. For a row belonging to waypoint w
    /// with n visitable waypoints, index 0 is pier→w, indices 1..n are w→each waypoint (null for w
    /// itself or when no path is found), and index n+1 is w→HQ.
    /// </summary>
    public class WaypointRoutes {
        public List<List<GridCell>> routes = null;
    }

    /// <summary>
    /// Cost of one candidate waypoint order, where lower is better. For example, length 20 with 2
    /// overlaps, 1 back-step and no HQ hits scores 20 + 2×10 + 1×10 + 0 = 50. That beats a 35-cell
    /// route with 2 overlaps, which scores 55.
    /// </summary>
    public struct RouteSummary {
        const int tspCostOverlap = 10;
        const int tspCostBacksteps = 10;
        const int tspCostHQ = 10;

        public int length;
        public int numOverlaps;
        public int numBacksteps;
        public int numHQHits;
	    public int score;

        public void Initialise() {
            length = 0;
            numOverlaps = 0;
            numBacksteps = 0;
            numHQHits = 0;
            score = 0;
        }
        public void CalculateScore() {
            score = length + numOverlaps * tspCostOverlap + numBacksteps * tspCostBacksteps + numHQHits * tspCostHQ;
        }

        public void DebugLogScore(int[] perm, int bestScore) {
        }
    }

    /// <summary>
    /// Shape of the random waypoint band for ShufflePierRoute. The length bounds are fractions of
    /// the pier-to-HQ distance measured along the line between them. The width bounds are multiples
    /// of the grid cell radius measured sideways from that line, and a negative width lands on the
    /// other side.
    /// </summary>
    public class PierRouteParams {
        public float lengthMin;             // d1
        public float lengthMax;             // d2
        public float widthMin;              // d3
        public float widthMax;              // d4
        public float exclusionHexRadius;    // d5
        public int maxRouteLength;          // D5 // HEX steps
        public int numWaypoints;            // waypoints

        public PierRouteParams(float lengthMin, float lengthMax, float widthMin, float widthMax, float exclusionHexRadius, int maxRouteLength, int numWaypoints) {
            this.lengthMin = lengthMin;
            this.lengthMax = lengthMax;
            this.widthMin = widthMin;
            this.widthMax = widthMax;
            this.exclusionHexRadius = exclusionHexRadius;
            this.maxRouteLength = maxRouteLength;
            this.numWaypoints = numWaypoints;
        }
    }

    public RouteGenerator() {
    }

    // Pier data.

    #region Data

    // All piers.
    List<PierInfo> pierInfo = null;

    // Current route data.
    RouteInfo currentRoute = null;
    public RouteInfo CurrentRoute {
        get { return currentRoute; }
    }
    /// <summary>
    /// With no current route, both StartLocation and EndLocation return the shared (-1, -1)
    /// location.
    /// </summary>
    public GridLocation StartLocation {
        get { return (currentRoute != null) ? (currentRoute.startLocation) : (nullLocation); }
    }
    public GridLocation EndLocation {
        get { return (currentRoute != null) ? (currentRoute.endLocation) : (nullLocation); }
    }

    // Pier UI.
    float cellMarkerHighlightStepTime = 0.0f;
    /// <summary>
    /// Marker animation state for the current route, used by the parameterless
    /// DisplayRouteCellMarkers. StoreRoute resets it to zero.
    /// </summary>
    int cellMarkerHighlightStep = 0;

    GridLocation nullLocation = new GridLocation(-1, -1);
    #endregion

    // Public Enums

    #region Public Enums

    public enum PathFindingType {
        /// <summary>
        /// GreedyTSP picks the nearest reachable waypoint one leg at a time. GreedyTSPMultiGoal
        /// runs one search per leg that targets all unvisited waypoints at once. ScoredTSP scores
        /// every visiting order and keeps the best.
        /// </summary>
        GreedyTSP,
        GreedyTSPMultiGoal,
        ScoredTSP
    };

    #endregion

    // Public Data Accessors

    #region Public Data Accessors
    public List<PierInfo> Piers {
        // Returns the live list, not a copy. It is null before GeneratePierInfo runs or after
        // Initialise.
        get { return pierInfo; }
    }
    #endregion

    // RouteGenerator Init/Deinit

    #region RouteGenerator/Init/Deinit
    public void Initialise() {
        // Set state.
        pierInfo = null;
        // Dropping all three fields means every pier lookup fails and every route query returns
        // null or false until GeneratePierInfo, and then a route or building set, is generated
        // again.
        buildingSets = null;
        currentRoute = null;
    }
    #endregion

    // RouteGenerator Route Helpers

    #region RouteGenerator Route Helpers
    public bool IsLocationOnRoute(int row, int column) {
        return IsLocationOnRoute(new GridLocation(row, column));
    }
    public bool IsLocationOnRoute(GridLocation location) {
        // A linear scan over the current route, so each call costs one comparison per route cell.
        if (currentRoute == null) { return false; }
        List<GridLocation> route = currentRoute.route;
        if (route == null) { return false; }
        for (int i = 0; i < route.Count; i++) {
            if (location == route[i]) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false unless there is a current route, a grid, a card and a definition, and the
    /// card's cell holds a building that is not destroyed. That cell is found from card.GridY as
    /// the row and card.GridX as the column. The footprint itself is walked from the location
    /// argument, once per route cell, so the cost is route length × layout length.
    /// </summary>
    public bool IsBuildingOnRoute(GridLocation location, MetaCard card, BuildingCardDefinition definition) {
        if (currentRoute == null) { return false; }
        List<GridLocation> route = currentRoute.route;
        if (route == null) { return false; }
        if (card == null || definition == null) { return false; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return false; }
        GridCell cell = grid.Cell(new GridLocation(card.GridY, card.GridX));
        if (cell == null) { return false; }
        BuildingController buildingController = cell.BuildingController;
        if (buildingController == null || buildingController.Destroyed) { return false; }
        for (int i = 0; i < route.Count; i++) {
            // coveredLocation is reset for each route cell. It follows the layout directions, turned by
            // the card's rotation GridA, to visit every cell the building covers. -1 means the
            // cell stays where it is.
            GridLocation coveredLocation = location;
            var grida = card.GridA;
            for (int j = 0; j < definition.layout.Length; j++) {
                int dir = definition.layout[j];
                if (dir != -1) {
                    coveredLocation = coveredLocation.GetNeighbour(dir + grida);
                }
                if (coveredLocation == route[i]) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Looks for the building on buildingsOnRoute whose footprint covers route[routeIndex]. It
    /// walks each footprint from the building's own cell, turned by the card's GridA. The out
    /// values are meaningful only when the result is true; after a miss they can still hold the
    /// last building examined.
    /// </summary>
    public bool GetBuildingAtRouteLocation(int routeIndex, IslandCards islandCards, out BuildingController building, out MetaCard card, out BuildingCardDefinition definition) {
        building = null;
        card = null;
        definition = null;
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return false; }
        if (islandCards == null) { return false; }
        if (currentRoute == null) { return false; }
        List<GridLocation> route = currentRoute.route;
        if (route == null) { return false; }
        if (routeIndex < 0 || routeIndex >= route.Count) { return false; }
        GridLocation location = route[routeIndex];
        List<GridLocation> buildingsOnRoute = currentRoute.buildingsOnRoute;
        if (buildingsOnRoute == null) { return false; }
        foreach (GridLocation buildingLocation in buildingsOnRoute) {
            GridCell cell = grid.Cell(buildingLocation);
            if (cell == null) { continue; }
            building = cell.BuildingController;
            if (building == null) { continue; }
            card = islandCards.Card(building.BuildingCardMetaID());
            definition = building.GetBuildingCardDefinition();
            if (card == null || definition == null) { continue; }
            // Logs the card's identifiers and then carries on with the footprint test for this
            // building.
            if (card.A == null) {
                Debug.LogError("card.A == null : fid=" + (card.FID ?? string.Empty) + ",iid=" + (string)(card.IID ?? (MetaID)string.Empty) + ",typ=" + (card.Type() ?? string.Empty));
            }
            GridLocation coveredLocation = buildingLocation;
            var grida = card.GridA;
            for (int i = 0; i < definition.layout.Length; i++) {
                int dir = definition.layout[i];
                if (dir != -1) {
                    coveredLocation = coveredLocation.GetNeighbour(dir + grida);
                }
                if (coveredLocation == location) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Looks the HQ up by the home-base subtype through LevelBuilder. The definition that lookup
    /// returns is discarded, and null means no HQ was found.
    /// </summary>
    public GridCell FindHQGridCell(IslandCards islandCards) {
        GridCell cell;
        BuildingCardDefinition bcd;
        bool ok = LevelBuilder.Instance.GetGridCellByBuildingCategory(BuildingCardDefinition.buildingSubTypeHomeBase, islandCards, out cell, out bcd);
        if (ok) {
            return cell;
        } else {
            return null;
        }
    }
    
    /// <summary>
    /// Clears the path marker on every cell inside the grid's row and column bounds, whichever
    /// route drew it.
    /// </summary>
    public void DisableRouteCellMarkers() {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return; }
        for (int row = grid.info.firstRow; row < grid.info.firstRow + grid.info.rows; row++) {
            for (int col = grid.info.firstColumn; col < grid.info.firstColumn + grid.info.columns; col++) {
                GridCell cell = grid.Cell(row, col);
                if (cell != null) {
                    cell.DisablePathMarker(false);
                }
            }
        }
    }

    /// <summary>
    /// Clears only the markers on this pier's route and rewinds its highlight, so the next display
    /// starts the moving head from the first cell again.
    /// </summary>
    public void DisableRouteCellMarkers(int pierID) {
        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null || pi.route == null) { return; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid != null) {
            for (int i = 0; i < pi.route.Count; i++) {
                GridCell cell = grid.Cell(pi.route[i]);
                if (cell != null) {
                    cell.DisablePathMarker(false);
                }
            }
        }
        pi.cellMarkerHighlightStep = 0;
        pi.cellMarkerHighlightStepTime = 0.0f;
    }

    /// <summary>
    /// UI numbers 1-6 each get a fixed colour. Any other number, including 0 or 7, falls back to
    /// the colour of pier 1.
    /// </summary>
    public Color GetPierRouteColour(int pierNumberUI) {
        switch (pierNumberUI) {
            case 1: return new Color(0.0f, 1.0f, 1.0f); // Cyan
            case 2: return new Color(1.0f, 0.22f, 1.0f); // Pink
            case 3: return new Color(0.56f, 0.0f, 1.0f); // Purple
            case 4: return new Color(0.0f, 0.0f, 0.0f); // Black
            case 5: return new Color(1.0f, 0.45f, 0.0f); // Orange
            case 6: return new Color(0.0f, 0.0f, 1.0f); // Blue
            default: return new Color(0.0f, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Draws the current route with both the moving highlight and the alpha pulse, using the
    /// generator's own step counters. Passing a negative time turns the pulse off. The return value
    /// is the new head index on a frame where the head moved, and -1 otherwise.
    /// </summary>
    public int DisplayRouteCellMarkers(float time = -1.0f) {
        if (currentRoute == null) { return -1; }
        Color markerColour = Color.white;
        Color markerHighlightColour = Color.red;
        return DisplayRouteCellMarkersInternal(currentRoute.route, true, true, time, markerColour, markerHighlightColour, ref cellMarkerHighlightStepTime, ref cellMarkerHighlightStep);
    }

    /// <summary>
    /// Draws a pier's stored route without the pulse. Only the selected pier gets a moving
    /// highlight; for the others the step counters are zeroed.
    /// </summary>
    public int DisplayRouteCellMarkers(int pierID, bool selectedPier, float time = -1.0f) {
        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null || pi.route == null) { return -1; }
        Color markerColour = Color.white;
        Color markerHighlightColour = Color.red;
        return DisplayRouteCellMarkersInternal(pi.route, selectedPier, false, time, markerColour, markerHighlightColour, ref pi.cellMarkerHighlightStepTime, ref pi.cellMarkerHighlightStep);
    }

    /// <summary>
    /// Each call repaints every route cell in the base colour. When a highlight is requested, it
    /// then paints a 7-cell tail ending at markerStep, fading from the base colour to the highlight
    /// colour. The step state lives with the caller through the two ref parameters, which lets the
    /// current route and each pier animate separately. It returns -1 for a missing grid or an empty
    /// route.
    /// </summary>
    private int DisplayRouteCellMarkersInternal(List<GridLocation> routeCells, bool hasHighlight, bool hasPulse, float time, Color baseMarkerColour, Color highlightMarkerColour, ref float markerStepTime, ref int markerStep) {

        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return -1; }

        if (routeCells == null || routeCells.Count == 0) { return -1; }

        // Grey blink.
        float pulseAlpha = 1f;
        if (hasPulse && time >= 0.0f) {
            float pct = (Mathf.Cos(time * 5.0f) + 1.0f) * 0.5f; // 0 -> +1, a normalised cos wave
            pulseAlpha = (pct * 0.25f + 0.75f); // 0.75 -> 1.00 : this is the range of values we want
        }
        // Color is a struct, so setting alpha here changes only the local copies, never the
        // colours the caller passed in.
        baseMarkerColour.a = pulseAlpha;
        highlightMarkerColour.a = pulseAlpha;

        // These values are seconds per step. Despite the names, the "max" value is the shorter
        // interval, so longer routes step faster.
        float speedMin = 0.1f;
        float speedMax = 0.075f;
        float cellsMin = 15f;
        float cellsMax = 50f;
        float cellsPct = (routeCells.Count - cellsMin) / (cellsMax - cellsMin);
        // For a 33-cell route: cellsPct = (33 − 15) / 35 ≈ 0.514, so effectTime ≈ 0.1 + (0.075 −
        // 0.1) × 0.514 ≈ 0.087 s per step. Routes of 15 cells or fewer use 0.1 s, and routes of 50
        // or more use 0.075 s.
        float effectTime = Mathf.Lerp(speedMin, speedMax, ZALVATIA.Math.Limit(cellsPct, 0f, 1f));

        // Node System: Base markers
        for (int i = 0; i < routeCells.Count; i++) {
            GridCell cell = grid.Cell(routeCells[i]);
            if (cell != null) {
                cell.EnablePathMarker(baseMarkerColour, false);
            }
        }

        // Node System: Highlight system
        if (!hasHighlight) {
            // Reset
            markerStepTime = 0f;
            markerStep = 0;
            // Done
            return -1;
        }
        // Stays -1 unless the head moves during this call.
        int updatedG0Step = -1;

        // Node System: Increment timer and stepping.
        markerStepTime += Time.deltaTime;
        // The head moves at most one step per call. After a long frame the leftover time is
        // carried over, so the head catches up across the following calls instead of jumping.
        if (markerStepTime > effectTime) {
            markerStepTime -= effectTime;
            markerStep++;
            if (markerStep >= routeCells.Count) {
                markerStep = 0;
            }
            updatedG0Step = markerStep;
        }

        // Draw from back of tail to front of tail
        int markerIndex = markerStep - 6;
        // Wraps the tail start back into range. For example, with a 3-cell route and step 0, −6
        // becomes −3 and then 0. Any non-empty route needs at most six additions, so the cap of
        // ten is never what stops the loop.
        int markerCount = 0;
        while (markerIndex < 0 && markerCount < 10) {
            markerIndex += routeCells.Count;
            markerCount++;
        }
        for (int i = 0; i <= 6; i++) {
            // pct runs from 0 at the tail end to 1 at the head. With step 10 on a long route,
            // cells 4 to 10 are painted and cell 10 gets the full highlight colour.
            float pct = i / (6f);
            Color markerColour = Color.Lerp(baseMarkerColour, highlightMarkerColour, pct);
            GridCell cell = grid.Cell(routeCells[markerIndex]);
            if (cell != null) {
                cell.EnablePathMarker(markerColour, false);
            }
            markerIndex++;
            markerCount = 0;
            // Wraps forward past the end of the list. On routes shorter than 7 cells the tail
            // wraps and repaints cells it already painted, and the later, brighter colour wins.
            while (markerIndex >= routeCells.Count && markerCount < 10) {
                markerIndex -= routeCells.Count;
                markerCount++;
            }
        }

        return updatedG0Step;
    }

    /// <summary>
    /// Route cells with no grid cell are skipped, so the result can be shorter than the route and
    /// its indices then no longer match route indices.
    /// </summary>
    public List<GridCell> GetCells() {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        if (currentRoute == null) { return null; }
        List<GridLocation> route = currentRoute.route;
        if (route == null) { return null; }
        List<GridCell> cells = new List<GridCell>(route.Count);
        for (int i = 0; i < route.Count; i++) {
            GridCell cell = grid.Cell(route[i]);
            if (cell != null) {
                cells.Add(cell);
            }
        }
        return cells;
    }
    
    /// <summary>
    /// Goes through the buildings on the route, not the route cells, and keeps only buildings that
    /// carry a ResourceItem component, adding each with AddUnique.
    /// </summary>
    public List<ResourceItem> GetResourceItemsOnRoute() {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        if (currentRoute == null) { return null; }
        List<GridLocation> buildingsOnRoute = currentRoute.buildingsOnRoute;
        if (buildingsOnRoute == null) { return null; }
        List<ResourceItem> resourceItems = new List<ResourceItem>(buildingsOnRoute.Count);
        for (int i = 0; i < buildingsOnRoute.Count; i++) {
            GridCell cell = grid.Cell(buildingsOnRoute[i]);
            if (cell == null) { continue; }
            BuildingController buildingController = cell.BuildingController;
            if (buildingController == null) { continue; }
            ResourceItem ri = buildingController.gameObject.GetComponent<ResourceItem>();
            if (ri == null) { continue; }
            resourceItems.AddUnique(ri);
        }
        return resourceItems;
    }

    /// <summary>
    /// Reads the buildings' grid cells and skips empty cells, adding each controller with
    /// AddUnique.
    /// </summary>
    public List<BuildingController> GetBuildingsOnRoute() {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        if (currentRoute == null) { return null; }
        List<GridLocation> buildingsOnRoute = currentRoute.buildingsOnRoute;
        if (buildingsOnRoute == null) { return null; }
        List<BuildingController> buildings = new List<BuildingController>(buildingsOnRoute.Count);
        for (int i = 0; i < buildingsOnRoute.Count; i++) {
            GridCell cell = grid.Cell(buildingsOnRoute[i]);
            if (cell == null) { continue; }
            BuildingController buildingController = cell.BuildingController;
            if (buildingController == null) { continue; }
            buildings.AddUnique(buildingController);
        }
        return buildings;
    }

    // Returns the battle-attackable buildings on the current route.
    public List<BuildingController> GetAttackableBuildingsOnRoute() {
        // Needs a grid and a current route. Without them GetBuildingsOnRoute returns null and the
        // foreach below throws.
        List<BuildingController> allBuildings = GetBuildingsOnRoute();
        List<BuildingController> attackableBuildings = new List<BuildingController>();
        foreach (var bc in allBuildings) {
            BuildingCardDefinition defn = bc.GetBuildingCardDefinition();
            // Keeps buildings whose definition is attackable on the route only or on the route and
            // its neighbours; any other attackable setting is dropped.
            if (defn.Attackable() == KitPieceDef.Attackable.RouteOnly ||
                defn.Attackable() == KitPieceDef.Attackable.RouteAndAdjacent) {
                attackableBuildings.Add(bc);
            }
        }
        return attackableBuildings;
    }

    /// <summary>
    /// Built from currentRoute.buildingsOnRoute, not from the route cells, with each entry added
    /// through AddUnique.
    /// </summary>
    public List<GridLocation> GetRouteLocationsUnique() {
        if (currentRoute == null) { return null; }
        List<GridLocation> buildingsOnRoute = currentRoute.buildingsOnRoute;
        if (buildingsOnRoute == null) { return null; }
        List<GridLocation> uniqueLocations = new List<GridLocation>(buildingsOnRoute.Count);
        for (int i = 0; i < buildingsOnRoute.Count; i++) {
            uniqueLocations.AddUnique(buildingsOnRoute[i]);
        }
        return uniqueLocations;
    }
    #endregion // Shared Route Helpers


    // RouteGenerator /Island/Piers

    #region RouteGenerator - Island - Piers

    public bool GeneratePierInfo(IslandCards islandCards) {
        // Cleared first, so any early false return leaves no pier list and every pier lookup then
        // fails.
        pierInfo = null;
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return false; }
        if (islandCards == null) { return false; }
        MetaCard cardIsland = islandCards.FirstCard("island");
        if (cardIsland == null) { return false; }
        IslandCardDefinition cdIsland = CardDefinitionManager.Instance.CardDefinition<IslandCardDefinition>(cardIsland.FID);
        if (cdIsland == null) { return false; }
        // The HQ cell is the reference point for each pier's facing. Without an HQ the map centre
        // is used, so sectors are then measured from there.
        GridCell cellCenter = FindHQGridCell(islandCards);
        if (cellCenter == null) {
            Debug.LogWarning("GeneratePierInfo: could not find HQ! Using MapCenter instead!");
            cellCenter = LevelBuilder.Instance.GetGridCell(LevelBuilder.Instance.GetGrid().info.mapCentre);
        }
        // Make sure PvP has the right piers.
        var type = LevelBuilder.Instance.GetIslandType();
        // Outside PvE, piers outside the unlocked segments are dropped unless the map editor is
        // on, and UI numbers come from indexMap instead of the definition order.
        bool isPvE = (type == LevelBuilder.IslandType.PvE);
        // Maps a definition index to a UI number. For example, index 3 becomes pier 1 and index 0
        // becomes pier 6. Indices not in the map fall back to index + 1, so index 6 would become
        // 7.
        var indexMap = new Dictionary<int, int>(6);
        indexMap.Add(3, 1); // 'cells are the wrong way round', 0->5
        indexMap.Add(4, 2);
        indexMap.Add(2, 3);
        indexMap.Add(5, 4);
        indexMap.Add(1, 5);
        indexMap.Add(0, 6);
        pierInfo = new List<PierInfo>(6);
        var segments = LevelBuilder.Instance.GetUnlockedSegments(islandCards);
        for (int i = 0; i < cdIsland.pierLocation.Length; i++) {
            string str = cdIsland.pierLocation[i];
            // Each entry is "column,row", with the column first. Malformed or off-grid entries are
            // skipped, and because a pier's id is its definition index, the ids can have gaps.
            string[] pair = str.Split(',');
            if (pair.Length != 2) { continue; }
            int column;
            if (!int.TryParse(pair[0], out column)) {
                continue;
            }
            int row;
            if (!int.TryParse(pair[1], out row)) {
                continue;
            }
            GridCell cell = grid.Cell(row, column);
            if (cell == null) { continue; }
            if (!isPvE && !MapEditorManager.Instance.MapEditorEnabled()) {
                if (!LevelBuilder.Instance.GridCenter.IsLocationInSegments(cell.Location, segments, 2)) {
                    continue; // PvP only has piers in its unlocked segments.
                }
            }
            // Works on the flat XZ direction from the pier to the HQ. Atan2(x, z) measures degrees
            // from +Z toward +X, and the result is wrapped into 0-360.
            Vector3 dir = cellCenter.transform.position - cell.transform.position;
            dir.y = 0.0f;
            dir.Normalize();
            float angRad = Mathf.Atan2(dir.x, dir.z);
            float angDeg = angRad * Mathf.Rad2Deg;
            if (angDeg < 0.0f) { angDeg += 360.0f; }
            float angDeg60 = angDeg / 60.0f;
            // Rounds the angle to the nearest 60° sector, and the +3 mod 6 then turns it to the
            // opposite sector, pointing from the HQ toward the pier. With the HQ due +X of the
            // pier: 90° / 60 = 1.5, rounded to 2, and (2 + 3) % 6 = 5. At 350°, 6.33 truncates to
            // 6, and (6 + 3) % 6 gives 3.
            int angSix = (int)(angDeg60 + 0.5f);
            angSix = (angSix + 3) % 6;
            int angOne = 0;
            if (isPvE) {
                angOne = i + 1;
            } else {
                if (!indexMap.TryGetValue(i, out angOne)) {
                    angOne = i + 1;
                }
            }
            pierInfo.Add(new PierInfo(i, cell.Location, angSix, angOne));
        }
        return true;
    }

    /// <summary>
    /// Indexes by list position. This differs from the id whenever entries were skipped during
    /// GeneratePierInfo.
    /// </summary>
    public PierInfo GetPierInfoByIndex(int index) {
        if (pierInfo == null) { return null; }
        if (index < 0 || index >= pierInfo.Count) { return null; }
        return pierInfo[index];
    }
    public PierInfo GetPierInfoByID(int id) {
        if (pierInfo == null) { return null; }
        for (int i = 0; i < pierInfo.Count; i++) {
            if (pierInfo[i].id == id) {
                return pierInfo[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Converts an id to a list position. Both remap methods return -1 when no pier matches or no
    /// pier list exists.
    /// </summary>
    public int RemapPierIDToIndex(int id) {
        if (pierInfo == null) {
            return -1;
        }
        for (int i = 0; i < pierInfo.Count; i++) {
            if (pierInfo[i].id == id) { return i; }
        }
        return -1;
    }
    public int RemapPierUINumberToIndex(int pierUINumber) {
        if (pierInfo == null) {
            return -1;
        }
        for (int i = 0; i < pierInfo.Count; i++) {
            if (pierInfo[i].pierNumberUI == pierUINumber) { return i; }
        }
        return -1;
    }

    /// <summary>
    /// Projects each pier's world position onto dir and returns the id, not the index, of the
    /// largest projection. dir does not need to be normalised because only the order matters. Ties
    /// keep the earlier pier, and with a zero dir the first pier that has a cell wins.
    /// </summary>
    public int PickFurthestPierInDirection(Vector3 dir) {
        if (pierInfo == null) { return -1; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return -1; }
        int closestPierID = -1;
        float closestPierT = float.MinValue;
        for (int i = 0; i < pierInfo.Count; i++) {
            PierInfo pi = pierInfo[i];
            GridCell cell = grid.Cell(pi.location);
            if (cell != null) {
                float t = Vector3.Dot(cell.transform.position, dir);
                if (t > closestPierT) {
                    closestPierID = pi.id;
                    closestPierT = t;
                }
            }
        }
        return closestPierID;
    }

    #endregion // RouteGenerator Region - Island - Piers


    // RouteGenerator /BuildingSet

    #region BuildingSet
    List<List<Waypoint>> buildingSets = null;

    /// <summary>
    /// Splits the candidates into HQ and non-HQ waypoints. It draws a total count from
    /// minBuildings, passing maxBuildings + 1 as the upper bound, then picks count − 1 non-HQ
    /// waypoints at random without repeats and appends every HQ at the end. Putting the HQ last
    /// matters because the route generators treat the last waypoint as the destination. With count
    /// 4, six non-HQ candidates and one HQ, the set is three random buildings followed by the HQ.
    /// With no HQ candidate, the set simply ends with an ordinary building.
    /// </summary>
    public List<Waypoint> GenerateRandomBuildingSet(List<Waypoint> validBuildings, IslandCards islandCards) {

        RouteGenerationSettings rgs = LevelBuilder.Instance.RouteSettings;
        if (rgs == null) { return null; }

        if (validBuildings == null) { return null; }
        if (validBuildings.Count == 0) { return null; }

        // Find the HQ and remove it, and store all other buildings.
        // Pick 0-(validCount-1) buildings to include [none is a valid option].

        // We will always have a HQ, and we will never include all buildings (we want variation!).
        int minBuildingsToInclude = rgs.minBuildings;    // desired minimum, plus the HQ, minus 0: [1+x-0]
        int maxBuildingsToInclude = rgs.maxBuildings;    // desired maximum, plus the HQ, minus 1: [1+x-1]
        // The capacity is at least 0, because the empty-input case has already returned.
        List<Waypoint> buildingsToSample = new List<Waypoint>(validBuildings.Count - 1); // The number of buildings (minus the HQ) that we will pick [x]
        List<Waypoint> buildingToAppend = new List<Waypoint>(1); // The HQ is always required, so we will always include it manually, but unlike getting [maxBuildingToInclude]
        // indiv. random buildings we must always pick the same number of HQ's as we find; normally 1

        for (int i = 0; i < validBuildings.Count; i++) {
            Waypoint iter = validBuildings[i];
            if (!iter.isHQ) {
                buildingsToSample.Add(iter); // add this element to the sampled buildings
            } else {
                buildingToAppend.Add(iter); // add this building in later
            }
        }

        // [bmin,bmax] : we want buildingsToInclude built
        int buildingsToInclude = Rand.RandomInt(minBuildingsToInclude, maxBuildingsToInclude + 1);
        // The pick loop below stops early if the non-HQ candidates run out, so a set can be
        // smaller than the drawn count.
        List<Waypoint> buildingsIncludedInSet = new List<Waypoint>(buildingsToInclude); // <= x by design

        // We add Homebase as a waypoint destination manually, so need 1 less than the expected capacity.
        for (int i = 0; i < buildingsToInclude - 1; i++) {  // <= x by design
            if (buildingsToSample.Count == 0) { break; }
            int buildingIdx = Rand.RandomInt(buildingsToSample.Count);
            // Fresh Waypoint objects are made here, so the route generators' visited and
            // routeIndex writes touch the set, not the candidate list.
            buildingsIncludedInSet.Add(new Waypoint(buildingsToSample[buildingIdx].location, buildingsToSample[buildingIdx].buildingSubType));
            buildingsToSample.RemoveAt(buildingIdx);
        }

        // Manually add in all remaining HQ waypoint entries.
        for (int i = 0; i < buildingToAppend.Count; i++) {
            buildingsIncludedInSet.Add(new Waypoint(buildingToAppend[i].location, buildingToAppend[i].buildingSubType));
        }

        return buildingsIncludedInSet;
    }

    public void ClearBuildingSets() {
        buildingSets = null;
    }

    /// <summary>
    /// buildingSets is a first-in, first-out history of at most buildingSetMaxEntries sets, and its
    /// newest entry is what GenerateNewRouteFromBuildingSet uses. Up to buildingSetGenerateAttempts
    /// random sets are drawn, and the first one that matches no stored set is appended, evicting
    /// the oldest when the history is full. The result is false only when no new set was found and
    /// the history is empty.
    /// </summary>
    public bool GenerateNewBuildingSet(int pierID, IslandCards islandCards) {

        RouteGenerationSettings rgs = LevelBuilder.Instance.RouteSettings;
        if (rgs == null) { return false; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return false; }

        List<Waypoint> validBuildings = GenerateValidBuildingsFromPier(pierID);
        if (validBuildings == null) { return false; }

        // The history is created on first use. A buildingSetMaxEntries of 0 would make the
        // eviction below remove from an empty list, which throws, so it needs to be at least 1.
        if (buildingSets == null) {
            buildingSets = new List<List<Waypoint>>(rgs.buildingSetMaxEntries);
        }

        int foundUnique = 0; // 0=no,1=yes,2=recycled
        // A null random set counts as not unique, so a run of null results just uses up the
        // attempts.
        for (int i = 0; i < rgs.buildingSetGenerateAttempts; i++) {
            List<Waypoint> bs = GenerateRandomBuildingSet(validBuildings, islandCards);
            if (IsBuildingSetUnique(bs)) {
                if (buildingSets.Count == rgs.buildingSetMaxEntries) {
                    buildingSets.RemoveAt(0);
                }
                buildingSets.Add(bs);
                foundUnique = 1;
                break;
            }
        }
        
        // Recycle any old set we might have found
        if (foundUnique == 0) {
            // With no new set, the oldest stored set is moved to the end so that it becomes the
            // newest and is reused next.
            if (buildingSets.Count > 0) {
                List<Waypoint> oldestBuildingSet = buildingSets[0];
                buildingSets.RemoveAt(0);
                buildingSets.Add(oldestBuildingSet);
                foundUnique = 2;
            }
        }

        return (foundUnique > 0) ? (true) : (false);
    }

    /// <summary>
    /// Two sets count as identical when they have the same size and every location in the source
    /// appears somewhere in the test set; order is ignored. Because only one direction is checked,
    /// a source of [A, A] matches a stored [A, B]. A null history or a null set returns false,
    /// meaning not unique.
    /// </summary>
    public bool IsBuildingSetUnique(List<Waypoint> bsSource) {
        if (buildingSets == null) { return false; }
        if (bsSource == null) { return false; }
        for (int i = 0; i < buildingSets.Count; i++) {
            List<Waypoint> bsTest = buildingSets[i];
            if (bsSource.Count != bsTest.Count) { continue; }
            bool identical = true;
            for (int j = 0; j < bsSource.Count; j++) {
                GridLocation sourceLocation = bsSource[j].location;
                Waypoint found = bsTest.Find(x => x.location == sourceLocation);
                if (found == null) {
                    identical = false;
                    break;
                }
            }
            if (identical) {
                return false; // found an identical set to us
            }
        }
        return true; // not found an identical set
    }

    #endregion // RouteGenerator /BuildingSet


    // RouteGenerator /Route

    #region Route
    public bool GenerateNewRouteFromBuildingSet(int pierID, IslandCards islandCards, PathFindingType pfType = PathFindingType.ScoredTSP) {
        // Routes the newest building set from the given pier. On failure the current route is left
        // unchanged.
        if (buildingSets == null || buildingSets.Count == 0) { return false; }
        List<Waypoint> bs = buildingSets[buildingSets.Count - 1];
        if (bs == null || bs.Count == 0) { return false; }
        List<GridLocation> route = GenerateRouteFromWaypoints(pierID, bs, islandCards, pfType);
        if (route != null) {
            StoreRoute(pierID, route, islandCards);
        }
        return (route == null) ? (false) : (true);
    }

    /// <summary>
    /// Any type without its own case falls through to GreedyTSP.
    /// </summary>
    public List<GridLocation> GenerateRouteFromWaypoints(int pierID, List<Waypoint> waypoints, IslandCards islandCards, PathFindingType pfType) {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        List<GridLocation> result = null;

        switch (pfType) {
            case PathFindingType.GreedyTSP:
            default: {
                result = GenerateRouteGreedyTSP(pierID, waypoints, islandCards);
                break;
            }
            case PathFindingType.GreedyTSPMultiGoal: {
                result = GenerateRouteGreedyTSPMultiGoal(pierID, waypoints, islandCards);
                break;
            }
            case PathFindingType.ScoredTSP: {
                result = GenerateRouteScoredTSP(pierID, waypoints, islandCards);
                break;
            }
        }

        sw.Stop();

        return result;
    }

    /// <summary>
    /// Heap's algorithm. It appends n! permutations of intArray as separate copies while swapping
    /// intArray itself in place. For n = 3 starting from [0, 1, 2], the order is [0,1,2], [1,0,2],
    /// [2,0,1], [0,2,1], [1,2,0], [2,1,0]. n of 0 or 1 adds a single copy.
    /// </summary>
    public static void GenerateHeapPermutations(int n, int[] intArray, List<int[]> permutations) {
        if (n <= 1) {
            permutations.Add((int[])intArray.Clone());
        } else {
            for (int i = 0; i < n - 1; i++) {
                GenerateHeapPermutations(n - 1, intArray, permutations);
                int idx = ((n & 1) == 0) ? i : 0;
                int tmp = intArray[idx];
                intArray[idx] = intArray[n - 1];
                intArray[n - 1] = tmp;
            }
            GenerateHeapPermutations(n - 1, intArray, permutations);
        }
    }

    /// <summary>
    /// Returns n itself for n ≤ 1, so 0 gives 0 and not 1. Here it only sizes a list and is called
    /// with n ≥ 1; int overflows from 13.
    /// </summary>
    public static int CalculateFactorial(int n) {
        return (n <= 1) ? (n) : (n * CalculateFactorial(n - 1));
    }

    /// <summary>
    /// Same search, with the winning summary thrown away.
    /// </summary>
    public List<GridLocation> GenerateRouteScoredTSP(int pierID, List<Waypoint> waypoints, IslandCards islandCards) {
        RouteSummary rs = new RouteSummary();
        return GenerateRouteScoredTSP(pierID, waypoints, islandCards, ref rs);
    }

    /// <summary>
    /// The last waypoint is the destination, taken to be the HQ, and the rest are visited in the
    /// best order. All paths between the pier, the waypoints and the HQ are searched once into a
    /// table, costing n × (n + 1) searches. Then every one of the n! visiting orders is scored from
    /// that table, and the lowest-scoring one is stitched into the route. For n = 4 that is 20
    /// searches and 24 orders, and the growth is factorial. bestRS receives the winning summary.
    /// </summary>
    public List<GridLocation> GenerateRouteScoredTSP(int pierID, List<Waypoint> waypoints, IslandCards islandCards, ref RouteSummary bestRS) {

        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        if (waypoints == null || waypoints.Count < 1) { return null; }

        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null) { return null; }

        GridCell startCell = grid.Cell(pi.location);
        if (startCell == null) { return null; }

        GridCell endCell = grid.Cell(waypoints[waypoints.Count - 1].location);
        if (endCell == null) { return null; }

        int visitableWaypoints = waypoints.Count - 1;
        // With only the destination in the list, this returns one direct path, searched without
        // the HQ-avoid flag.
        if (visitableWaypoints == 0) {
            List<GridCell> path = PathFinding.Instance.CalculatePath(startCell, endCell);
            if (path == null || path.Count == 0) { return null; }
            List<GridLocation> directRoute = new List<GridLocation>(path.Count);
            for (int i = 0; i < path.Count; i++) {
                directRoute.Add(path[i].Location);
            }
            return directRoute;
        }

        var routePairs = new List<WaypointRoutes>(visitableWaypoints);

        // Store Pier <| {0,..,n-1} and Pier <|> HQ
        // wp[n-1] isn't a pathable waypoint (HQ), so can skip it...
        //
        //  a->b, a-|.|>{b,c,d,HQ}, b-|.|>{a,c,d,HQ},...
        // 
        //  pierCell<|{cellN-1}, pierCell<|HQ
        // 
        //    waypointN<|{cellN-1}, waypointN<|HQ
        //
        for (int wpIndex = 0; wpIndex < visitableWaypoints; wpIndex++) {
            // Each row has n + 2 entries: pier, one per waypoint, then HQ. The leg lookups below
            // depend on that layout.
            var wpRoutes = new WaypointRoutes();
            wpRoutes.routes = new List<List<GridCell>>(visitableWaypoints + 2); // +pier+HQ
            GridCell wpCell = grid.Cell(waypoints[wpIndex].location);

            // Checked if we added a routes reference, to see how many times we place a null.
            if (wpCell == null) {
                routePairs.Add(wpRoutes);
                continue;
            }

            // The avoid-HQ flag is shared grid state. It is switched on only around this search,
            // so the pier→waypoint and waypoint→waypoint paths steer around the HQ, and is set
            // back to false afterwards rather than to its earlier value.
            grid.info.pathFindingAvoidHQ = true; // don't route through HQ on path from pier-wpA
            List<GridCell> path = PathFinding.Instance.CalculatePath(startCell, wpCell);
            grid.info.pathFindingAvoidHQ = false;

            if (path != null && path.Count > 0) {
                wpRoutes.routes.Add(path);
            } else {
                wpRoutes.routes.Add(null);
            }

            for (int wpIdx2 = 0; wpIdx2 < visitableWaypoints; wpIdx2++) {
                if (wpIndex == wpIdx2) {
                    wpRoutes.routes.Add(null);
                    continue;
                }

                GridCell wpCell2 = grid.Cell(waypoints[wpIdx2].location);
                if (wpCell2 == null) {
                    wpRoutes.routes.Add(null);
                    continue;
                }

                grid.info.pathFindingAvoidHQ = true; // don't route through HQ on path from wpA-wpB
                path = PathFinding.Instance.CalculatePath(wpCell, wpCell2);
                grid.info.pathFindingAvoidHQ = false;

                if (path != null && path.Count > 0) {
                    wpRoutes.routes.Add(path);
                } else {
                    wpRoutes.routes.Add(null);
                }
            }

            // Add HQ
            path = PathFinding.Instance.CalculatePath(wpCell, endCell);
            // The leg into the HQ is searched with the avoid flag off, so it may end inside the
            // HQ.
            if (path != null && path.Count > 0) {
                wpRoutes.routes.Add(path);
            } else {
                wpRoutes.routes.Add(null);
            }

            routePairs.Add(wpRoutes);
        }

        // Generate the permutations.
        int numWaypointPermutations = CalculateFactorial(visitableWaypoints);

        // The permutations hold waypoint indices 0..n−1, and each one is a complete visiting
        // order.
        var permutations = new List<int[]>(numWaypointPermutations);
        int[] intArray = new int[visitableWaypoints];
        for (int i = 0; i < visitableWaypoints; i++) {
            intArray[i] = i;
        }
        GenerateHeapPermutations(visitableWaypoints, intArray, permutations);

        // Go through the available permutations and generate a RouteSummary for each.
        var usedColsRows = new Dictionary<int, int>();
        bestRS.Initialise(); // bestRS.score = 0 (perfect), we don't want perfect, so set always > 0
	 	bestRS.score = int.MaxValue;
        // cmpRS is reused for each order; it is reset at the start of every pass.
        RouteSummary cmpRS = new RouteSummary();
        int bestIndex = -1;
        for (int i = 0; i < permutations.Count; i++) {
            int[] perm = permutations[i];
            cmpRS.Initialise();
            // Length starts at 1 for the pier cell. Each leg then adds Count − 1, because a leg's
            // first cell repeats the previous leg's last cell.
            cmpRS.length = 1;
            usedColsRows.Clear();
            GridCell prevGridCell = null;
            for (int j = 0; j <= perm.Length; j++) {
                int rtIdx0, rtIdx1;
                bool moveTowardsHQ = false;
                // Leg lookup for the order [1, 0] with n = 2: pier→wp1 is routePairs[1].routes[0],
                // wp1→wp0 is routePairs[1].routes[1], and wp0→HQ is routePairs[0].routes[3].
                if (j == 0) {
                    rtIdx0 = perm[j];
                    rtIdx1 = 0;
                } else if (j != perm.Length) {
                    rtIdx0 = perm[j - 1];
                    rtIdx1 = perm[j] + 1;
                } else {
                    rtIdx0 = perm[perm.Length-1];
                    rtIdx1 = visitableWaypoints + 1;
                    moveTowardsHQ = true;
                }

                // A leg with no path is skipped and adds nothing to the score.
                WaypointRoutes sr = routePairs[rtIdx0];
                if (sr == null || sr.routes == null) { continue; }
                List<GridCell> path = sr.routes[rtIdx1];
                if (path == null || path.Count <= 0) { continue; }

                cmpRS.length += (path.Count - 1); // don't double-count this cell
                for (int k = 0; k < path.Count; k++) {
                    GridCell iterGridCell = path[k];

                    // Want to discourage back-steps -- towards the pier by soft-encouraging 
                    // the route to move towards the HQ, via counting back-steps.
                    if (prevGridCell != null && prevGridCell.Location != iterGridCell.Location) {
                        Vector3 A = (iterGridCell.transform.position - prevGridCell.transform.position).normalized;
                        Vector3 B = (endCell.transform.position - prevGridCell.transform.position).normalized;
                        float dotAB = Vector3.Dot(A, B);
                        // A step counts as a back-step when it points away from the HQ relative to
                        // the previous cell, meaning its direction has a negative dot product with
                        // the direction to the end cell.
                        if (dotAB < -0.0001f) {
                            cmpRS.numBacksteps++;
                        }
                    }
                    prevGridCell = iterGridCell;

                    // The first cell of later legs was already counted as the end of the previous
                    // leg, so it is excluded from the overlap and HQ checks.
                    if (j > 0 && k == 0) { continue; } // these cells are duplicates

                    // Packs the row into the high 16 bits and the column into the low 16 bits. For
                    // example, row 3, column 5 gives 3 × 65536 + 5 = 196613. Keys stay distinct
                    // while columns fit in 0..65535.
                    int colRowPacked = (iterGridCell.Location.row << 16) + (iterGridCell.Location.column);
                    int cnt;
                    // Every visit after the first to the same cell adds one overlap, so a cell
                    // crossed three times adds two.
                    if (!usedColsRows.TryGetValue(colRowPacked, out cnt)) {
                        usedColsRows.Add(colRowPacked, 1); // not found - add
                    } else {
                        cmpRS.numOverlaps++; // found already - this is an overlap
                    }

                    // HQ hits.
                    if (!moveTowardsHQ) {
                        // Cells with flag bit 4 set count as HQ hits only on legs before the final
                        // one, because the final leg is meant to reach the HQ.
                        if ((iterGridCell.Flags & 4) != 0) {
                            cmpRS.numHQHits++;
                        }
                    }
                }
            }
            cmpRS.CalculateScore();
            // better?
            if (cmpRS.score < bestRS.score) {
                // Only a strictly lower score replaces the best, so ties keep the earlier
                // permutation.
                bestRS = cmpRS;
                bestIndex = i;
            }
        }

        if (bestIndex < 0) { return null; }

        // Generate the final route.

        List<GridLocation> result = new List<GridLocation>(32);
        // The route starts at the pier cell, and each leg is appended from its second cell so that
        // shared end cells are not duplicated.
        result.Add(startCell.Location);

        bool completed = false;
        int[] bestPerm = permutations[bestIndex];
        // This repeats the leg indexing of the scoring loop, so the stitched route matches the
        // order that was scored.
        for (int j = 0; j <= bestPerm.Length; j++) {
            int rtIdx0, rtIdx1;
            bool moveTowardsHQ = false;
            if (j == 0) {
                rtIdx0 = bestPerm[j];
                rtIdx1 = 0;
            } else if (j != bestPerm.Length) {
                rtIdx0 = bestPerm[j - 1];
                rtIdx1 = bestPerm[j] + 1;
            } else {
                rtIdx0 = bestPerm[bestPerm.Length - 1];
                rtIdx1 = visitableWaypoints + 1;
                moveTowardsHQ = true;
            }
            WaypointRoutes sr = routePairs[rtIdx0];
            if (sr == null || sr.routes == null) { continue; }
            List<GridCell> path = sr.routes[rtIdx1];
            if (path == null) { continue; }
            for (int k = 1; k < path.Count; k++) {
                GridCell iterGridCell = path[k];
                result.Add(iterGridCell.Location);
                // On any leg before the last, reaching a cell with flag bit 4 ends the whole route
                // at that cell, and any waypoints still unvisited are dropped.
                if (!moveTowardsHQ) {
                    if ((iterGridCell.Flags & 4) != 0) {
                        completed = true;
                        break;
                    }
                }
            }
            if (completed) { break; }
        }

        return result;
    }

    /// <summary>
    /// Each pass runs one search from the current cell to the nearest of all unvisited non-HQ
    /// waypoints, or to the HQ alone once none remain. It marks as visited every waypoint whose
    /// building footprint covers any cell of the found path, appends that path, and continues from
    /// its last cell. It finishes when the HQ footprint is touched, when the current cell is the
    /// end cell, or returns null after more than 100 passes or a failed search. The end cell must
    /// hold a building with a card and a definition, or the method returns null.
    /// </summary>
    public List<GridLocation> GenerateRouteGreedyTSPMultiGoal(int pierID, List<Waypoint> waypoints, IslandCards islandCards) {

        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        if (waypoints == null || waypoints.Count < 1) { return null; }

        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null) { return null; }

        GridCell startCell = grid.Cell(pi.location);
        if (startCell == null) { return null; }

        GridCell endCell = grid.Cell(waypoints[waypoints.Count - 1].location);
        if (endCell == null) { return null; }

        BuildingController bc = endCell.BuildingController;
        if (bc == null) {
            return null;
        }

        MetaCard card = islandCards.Card(bc.BuildingCardMetaID());
        BuildingCardDefinition bcd = bc.GetBuildingCardDefinition();
        if (card == null || bcd == null) {
            return null;
        }

        // Mark all waypoints as non-visited

        foreach (Waypoint wp in waypoints) {
            // This resets the caller's waypoint objects, so the visited marks left over from an
            // earlier run do not carry over.
            wp.visited = false;
        }

        // Generate route to each waypoint, by finding the closest waypoint all
        // the way, and then the next, etc... until we reach the HQ

        GridCell currentGoalCell = startCell;

        List<GridLocation> gridLocations = new List<GridLocation>(32);

        gridLocations.Add(currentGoalCell.Location);

        var goalGridCells = new List<GridCell>(waypoints.Count);

        int pathFindLoopLimit = 0;
        // Cells are compared by reference, so the loop ends when the last path cell is the end
        // cell itself.
        while (currentGoalCell != endCell) {

            goalGridCells.Clear();
            GridCell hqGridCell = null;

            // Make a list of all viable grid cell goals.

            foreach (Waypoint wp in waypoints) {
                if (!wp.visited) {
                    GridCell gcWaypoint = grid.Cell(wp.location);
                    if (gcWaypoint != null) {
                        if (wp.isHQ) {
                            hqGridCell = gcWaypoint;
                        } else {
                            goalGridCells.Add(gcWaypoint);
                        }
                    }
                }
            }

            if (goalGridCells.Count == 0) {
                goalGridCells.Add(hqGridCell);
            }

            // Find a path to our closest goal -- from the last goal -- and check to see if 
            // it's a valid building, by comparing all locations to all valid buildings. 

            grid.info.pathFindingAvoidHQ = !goalGridCells.Contains(hqGridCell);
            // The HQ is avoided unless it is among the goals, which only happens once every non-HQ
            // waypoint is gone.
            List<GridCell> path = PathFinding.Instance.CalculatePathMultipleGoals(currentGoalCell, goalGridCells);
            grid.info.pathFindingAvoidHQ = false;

            if (path == null || path.Count == 0) {
                Debug.LogWarning("GenerateRoute: no routes found!");
                return null;
            }

            bool anyHQInPath = false;
            GridLocation hqLocation = new GridLocation(-1, -1);
            for (int i = 0; i < path.Count; i++) {
                GridLocation gl = path[i].Location;
                foreach (Waypoint wp in waypoints) {
                    if (!wp.visited) {
                        GridCell cell = grid.Cell(wp.location);
                        BuildingController buildingController = cell.BuildingController;
                        if (buildingController != null) {
                            MetaCard wpCard = islandCards.Card(buildingController.BuildingCardMetaID());
                            BuildingCardDefinition wpBcd = buildingController.GetBuildingCardDefinition();
                            if (LevelBuilder.Instance.IsBuildingAtLocation(gl, wpCard, wpBcd)) {
                                wp.visited = true;
                                // The break leaves only the waypoint loop, and the scan carries on
                                // along the path. Since the HQ is marked visited at its first
                                // covered cell, hqLocation is the first path cell inside the HQ.
                                if (wp.isHQ) { // stop at HQ
                                    anyHQInPath = true;
                                    hqLocation = gl;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Skip the first GridCell, because that's our last target -- we don't need to hit ourselves again!

            for (int i = 1; i < path.Count; i++) {
                GridLocation gl = path[i].Location;
                gridLocations.Add(gl);
                if (anyHQInPath) {
                    if (gl == hqLocation) {
                        break;
                    }
                }
            }

            currentGoalCell = path[path.Count - 1];

            if (anyHQInPath) {
                break;
            }

            // More than 100 legs gives up and returns null instead of a partial route.
            pathFindLoopLimit++;
            if (pathFindLoopLimit > 100) {
                Debug.LogWarning("GenerateRoute: stuck in a loop!");
                return null;
            }
        }

        return gridLocations;
    }

    /// <summary>
    /// Each pass searches separately from the current cell to every unvisited waypoint and records
    /// each found path's position in routeIndex. It then takes the path with the fewest cells,
    /// appends it from its second cell, and moves on from its last cell. The whole route ends early
    /// when a path cell lies inside the end building, which is tested with the end cell's own card
    /// and definition. Like the multi-goal version, the end cell needs a building with a card and a
    /// definition.
    /// </summary>
    public List<GridLocation> GenerateRouteGreedyTSP(int pierID, List<Waypoint> waypoints, IslandCards islandCards) {

        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        if (waypoints == null || waypoints.Count < 1) { return null; }

        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null) { return null; }

        GridCell startCell = grid.Cell(pi.location);
        if (startCell == null) { return null; }

        GridCell endCell = grid.Cell(waypoints[waypoints.Count - 1].location);
        if (endCell == null) { return null; }

        BuildingController bc = endCell.BuildingController;
        if (bc == null) {
            return null;
        }

        MetaCard card = islandCards.Card(bc.BuildingCardMetaID());
        BuildingCardDefinition bcd = bc.GetBuildingCardDefinition();
        if (card == null || bcd == null) {
            return null;
        }

        // Mark all waypoints as non-visited

        foreach (Waypoint wp in waypoints) {
            wp.visited = false;
        }

        // Generate route to each waypoint, by finding the closest waypoint all
        // the way, and then the next, etc... until we reach the HQ

        List<GridLocation> gridLocations = new List<GridLocation>(32);
        GridCell currentGoalCell = startCell; // pier: this is the first start cell

        var tmpCells = new List<GridCell>(1);
        tmpCells.Add(currentGoalCell);
        gridLocations.Add(currentGoalCell.Location);

        var goalGridCells = new List<List<GridCell>>(waypoints.Count);

        int pathFindLoopLimit = 0;
        while (currentGoalCell != endCell) {

            goalGridCells.Clear();

            // Find list of viable paths.

            foreach (Waypoint wp in waypoints) {
                wp.routeIndex = -1;
                if (!wp.visited) {
                    GridCell gcWaypoint = grid.Cell(wp.location);
                    if (gcWaypoint != null) {
                        // Avoid-HQ is on for every target except the HQ, so only the leg aimed at
                        // the HQ may pass through it.
                        grid.info.pathFindingAvoidHQ = (!wp.isHQ); // dont route through HQ unless we're actually trying to go to HQ (i.e. final waypoint)
                        List<GridCell> path = PathFinding.Instance.CalculatePath(currentGoalCell, gcWaypoint);
                        grid.info.pathFindingAvoidHQ = false;
                        if (path != null && path.Count > 0) {
                            wp.routeIndex = goalGridCells.Count;
                            goalGridCells.Add(path);
                        }
                    }
                }
            }

            if (goalGridCells.Count == 0) {
                Debug.LogWarning("GenerateRoute: no routes found!");
                return null;
            }

            // Find the shortest viable path.

            bool usingIntermediateWaypoints = goalGridCells.Count > 1;
            // When more than one waypoint is reachable, the HQ is left out. The HQ is chosen only
            // when it is the single reachable waypoint, and a single reachable non-HQ waypoint is
            // taken as is.
            List<GridCell> shortestPath = null;
            Waypoint chosenWaypoint = null;
            GridCell nextGoalCell = null;

            foreach (Waypoint wp in waypoints) {
                if (wp.routeIndex < 0) { continue; }
                if (usingIntermediateWaypoints && wp.isHQ) { continue; } // Just use first waypoint -- ignore the HQ, unless the only option is the HQ.
                List<GridCell> cur = goalGridCells[wp.routeIndex];
                // The strict less-than keeps the earlier waypoint on a tie, so list order breaks
                // ties; GenerateValidBuildingsFromPier puts every HQ entry last.
                if (shortestPath == null || cur.Count < shortestPath.Count) {
                    shortestPath = cur;
                    chosenWaypoint = wp;
                    // The next search starts from the last cell of the chosen path.
                    nextGoalCell = cur[shortestPath.Count - 1];
                }
            }

            // Ensure this is a valid waypoint route.
            if (chosenWaypoint == null) {
                Debug.LogWarning("GenerateRoute: could not find route to any building");
                return null;
            }
            chosenWaypoint.visited = true;

            // Skip the first GridCell, because that's our last target -- we don't need to hit ourselves again!

            currentGoalCell = nextGoalCell;
            // skipToEnd stops the outer loop as soon as the end building is entered, even partway
            // through a leg.
            bool skipToEnd = false;
            for (int i = 1; i < shortestPath.Count; i++) {
                GridLocation gl = shortestPath[i].Location;
                gridLocations.Add(gl);
                if (LevelBuilder.Instance.IsBuildingAtLocation(gl, card, bcd)) {
                    skipToEnd = true;
                    break;
                }
            }
            if (skipToEnd) {
                break;
            }

            // More than 100 legs returns null.
            pathFindLoopLimit++;
            if (pathFindLoopLimit > 100) {
                Debug.LogWarning("GenerateRoute: stuck in a loop!");
                return null;
            }
        }

        return gridLocations;
    }

    /// <summary>
    /// Needs a non-empty route, because the first and last cells are read directly. The list itself
    /// becomes currentRoute.route with no copy, so later changes to the caller's list show in the
    /// current route. After LevelBuilder refreshes the buildings on the route, all extra path costs
    /// are cleared and each route cell gets a new random extra cost between nextPathCostAdjustMin
    /// and nextPathCostAdjustMax. If the settings or grid are missing, nothing changes.
    /// </summary>
    public void StoreRoute(int pierID, List<GridLocation> route, IslandCards islandCards) {

        RouteGenerationSettings rgs = LevelBuilder.Instance.RouteSettings;
        if (rgs == null) { return; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return; }

        currentRoute = new RouteInfo();
        currentRoute.pierID = pierID;
        currentRoute.startLocation = route[0];
        currentRoute.endLocation = route[route.Count - 1];
        currentRoute.route = route;
        currentRoute.buildingsOnRoute = new List<GridLocation>();
        LevelBuilder.Instance.RefreshBuildingsOnRouteChange(islandCards, ref currentRoute.buildingsOnRoute);

        grid.ClearPathCostExtra();
        foreach (GridLocation gl in route) {
            GridCell cell = grid.Cell(gl);
            if (cell != null) {
                cell.PathCostExtra = Rand.RandomFloat(rgs.nextPathCostAdjustMin, rgs.nextPathCostAdjustMax);
            }
        }

        cellMarkerHighlightStep = 0;
        cellMarkerHighlightStepTime = 0.0f;
    }

    /// <summary>
    /// Averages the normalised health of the attackable buildings on the route. With none, the
    /// float division is 0/0 and returns NaN.
    /// </summary>
    public float NormalisedRouteHealth() {
        List<BuildingController> allBuildings = GetAttackableBuildingsOnRoute();
        float hpPct = 0.0f;
        foreach (BuildingController bc in allBuildings) {
            hpPct += bc.GetNormalisedHealth();
        }
        hpPct /= allBuildings.Count;
        return hpPct;
    }
    #endregion // RouteGenerator /Route


    // RouteGenerator /Hexes

    #region Hexes

    public void CreatePierHexes(IslandCards islandCards) {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        // A timed wrapper around the hex region build.
        CreatePierHexesInternal(islandCards);

        sw.Stop();
    }

    /// <summary>
    /// Builds a region of hexes for each pier. Each region starts from the pier-to-HQ path. Every
    /// pier's region is then swelled initialSwells times, and after that the regions grow in turns,
    /// where each pier claims only neighbour cells that no pier holds yet. Growth stops after 100
    /// rounds or once every building-bearing cell has been claimed. A missing pier cell or pier
    /// path ends the whole method with a return, which leaves later piers and every
    /// validBuildingLocations unset. pierInfo must already exist.
    /// </summary>
    private void CreatePierHexesInternal(IslandCards islandCards) {
        RouteGenerationSettings rgs = LevelBuilder.Instance.RouteSettings;
        if (rgs == null) { return; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return; }
        grid.ClearPathFlags();
        grid.ClearPathCostExtra();

        GridCell hqCell = FindHQGridCell(islandCards);
        if (hqCell == null) { return; }

        for (int pierIndex = 0; pierIndex < pierInfo.Count; pierIndex++) {

            PierInfo pi = pierInfo[pierIndex];

            GridCell cell = grid.Cell(pi.location);
            if (cell == null) { return; }

            // All pervading path-to-HQ.

            List<GridCell> p = PathFinding.Instance.CalculatePath(cell, hqCell);
            // Either failure here returns rather than skipping to the next pier.
            if (p == null || p.Count == 0) { return; }

            // Initialise the hexes to the pier's path.

            pi.hexes = new List<Hex>(p.Count); // growth
            foreach (GridCell gc in p) {
                pi.hexes.Add(new Hex(gc.Location));
            }

            // Initialise the hexes to the pier's path.

            pi.baseRouteHexes = new List<Hex>(p.Count);
            // A separate copy of the same path, so swelling hexes does not change baseRouteHexes.
            foreach (GridCell gc in p) {
                pi.baseRouteHexes.Add(new Hex(gc.Location));
            }

            pi.shuffles = 0;
            pi.shuffleSwells = 0;
        }

        // Expand from HQ towards entire map.

        List<Hex> allHexes = new List<Hex>(grid.info.rows * grid.info.columns);
        // count is the number of active cells that have ground and a building object and have not
        // been claimed yet. A claimed entry is invalidated so that it is not counted twice.
        int count = 0;
        for (int row = grid.info.firstRow; row < grid.info.firstRow + grid.info.rows; row++) {
            for (int col = grid.info.firstColumn; col < grid.info.firstColumn + grid.info.columns; col++) {
                GridCell cell = grid.Cell(row, col);
                if (cell != null && cell.gameObject.activeSelf && cell.GroundObj != null && cell.BuildingObj != null) {
                    allHexes.Add(new Hex(cell.Location));
                    count++;
                }
            }
        }
        // These swells replace each region without checking other piers, so regions can overlap at
        // this stage.
        for (int i = rgs.initialSwells; i > 0; i--) {
            for (int j = 0; j < pierInfo.Count; j++) {
                PierInfo pi = pierInfo[j];
                pi.hexes = SwellHexes(grid, pi.hexes);
                foreach (Hex h in pi.hexes) {
                    if (h.IsValid()) {
                        Hex hex = allHexes.Find(x => (x == h));
                        if (hex != null && hex.IsValid()) {
                            hex.Invalidate();
                            count--;
                        }
                    }
                }
            }
            if (count <= 0) { break; }
        }

        // Expand outwards.

        for (int safeLoop = 0; safeLoop < 100; safeLoop++) {
            // Piers grow in list order within each round, so an earlier pier wins a cell that two
            // piers reach in the same round.
            for (int i = 0; i < pierInfo.Count; i++) {

                PierInfo pi = pierInfo[i];

                // Swell this pier.

                List<Hex> newHexesThisPier = SwellHexes(grid, pi.hexes);

                // Remove all dupes on this pier.
                InvalidateDuplicates(ref newHexesThisPier, pi.hexes);

                // Find dupes on all other piers.
                // The hexes added for this pier can not occupy the same space

                for (int j = 0; j < pierInfo.Count; j++) {
                    // New hexes already held by any other pier are invalidated, so once this phase
                    // starts the regions can no longer overlap further.
                    if (j != i) {
                        PierInfo otherPi = pierInfo[j];
                        InvalidateDuplicates(ref newHexesThisPier, otherPi.hexes);
                    }
                }

                // Add new hexes to this pier.

                foreach (Hex h in newHexesThisPier) {
                    // Only the hexes that survived are added to the region and claimed in
                    // allHexes.
                    if (h.IsValid()) {
                        pi.hexes.Add(h);
                        Hex hex = allHexes.Find(x => x == h);
                        if (hex != null && hex.IsValid()) {
                            hex.Invalidate();
                            count--;
                        }
                    }
                }
            }
            if (count <= 0) { break; }
        }

        // Generate valid building locations from this final set of hexes.

        for (int i = 0; i < pierInfo.Count; i++) {
            // Turns each final region into building locations, which
            // GenerateValidBuildingsFromPier then reads.
            PierInfo pi = pierInfo[i];
            pi.validBuildingLocations = GetBuildingLocationsFromPierHexes(pi.hexes);
        }
    }

    /// <summary>
    /// Counts shuffles for one pier. Every maxShufflesPerSwell calls, its region is swelled once
    /// and its building locations are rebuilt, up to maxShuffleSwells swells. For example, with 3
    /// and 2, swells happen on the 3rd and 6th calls only. These swells ignore the other piers, so
    /// regions can overlap.
    /// </summary>
    public void UpdatePierHexesOnShuffle(int pierID, IslandCards islandCards) {
        RouteGenerationSettings rgs = LevelBuilder.Instance.RouteSettings;
        if (rgs == null) { return; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return; }
        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null) { return; }
        if (pi.hexes == null) { return; }
        pi.shuffles++;
        if (pi.shuffles >= rgs.maxShufflesPerSwell) {
            pi.shuffles = 0;
            // The shuffle counter resets even when the swell cap has been reached, so later calls
            // keep cycling without growing the region.
            if (pi.shuffleSwells < rgs.maxShuffleSwells) {
                // Generate new hexes.
                pi.hexes = SwellHexes(grid, pi.hexes);
                // Generate new building locations from the final set of hexes.
                pi.validBuildingLocations = GetBuildingLocationsFromPierHexes(pi.hexes);
                // Swell was successful, this counter is to avoid too much expansion.
                pi.shuffleSwells++;
            }
        }
    }

    #endregion // RouteGenerator /Hexes


    // RouteGenerator /Waypoints

    #region Waypoints
    public List<Waypoint> GenerateValidBuildingsFromPier(int pierID) {
        // Turns building cells into waypoints. It reads the pier's validBuildingLocations, or
        // every building on the grid when that is null, and skips subtypes not in the table and
        // buildings that are not attackable.
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null) { return null; }
        List<GridLocation> buildingLocations = pi.validBuildingLocations;
        if (buildingLocations == null) {
            buildingLocations = GetAllBuildingLocations();
            if (buildingLocations == null) { return null; }
        }
        // Every listed non-HQ subtype maps to 1 and the home base maps to 2. So storageList
        // collects every accepted non-HQ building, nonStorageList collects only HQ entries, and
        // the result puts the HQ last.
        var buildingSubTypes = new Dictionary<string, int>(16);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeHomeBase, 2);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeStorage, 1);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeProduction, 1);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeBunker, 1);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeBooster, 1);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeBootcamp, 1);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeWarfactory, 1);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeSearchplane, 1);
        buildingSubTypes.Add(BuildingCardDefinition.buildingSubTypeTurret, 1);
        var storageList = new List<Waypoint>(16);
        var nonStorageList = new List<Waypoint>(16);
        foreach (GridLocation gl in buildingLocations) {
            GridCell cell = grid.Cell(gl);
            if (cell == null) {
                continue;
            }
            BuildingController bc = cell.BuildingController;
            if (bc == null) {
                continue;
            }
            BuildingCardDefinition bcd = bc.GetBuildingCardDefinition();
            if (bcd == null) {
                continue;
            }
            int idxSubType = -1;
            if (!buildingSubTypes.TryGetValue(bcd.buildingSubType, out idxSubType)) {
                continue; // don't have a waypoint for this subtype
            }
            if (!bc.IsBuildingAttackable()) {
                continue;
            }
            // Entries keep the order of buildingLocations within each list.
            if (idxSubType == 1) {
                storageList.Add(new Waypoint(cell.Location, bcd.buildingSubType));
            } else {
                nonStorageList.Add(new Waypoint(cell.Location, bcd.buildingSubType));
            }
        }
        // Combine storage and non-storage into a single list, so that storage is always picked first.
        // Level designer wants to ensure some storage is hit during a battle, so picked first.
        var result = new List<Waypoint>(16);
        result.AddRange(storageList);
        result.AddRange(nonStorageList);
        return result;
    }

    /// <summary>
    /// Row-major scan of the grid bounds, collecting cells whose BuildingController is not null.
    /// </summary>
    public List<GridLocation> GetAllBuildingLocations() {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        var buildingLocations = new List<GridLocation>(32);
        for (int row = grid.info.firstRow; row < grid.info.firstRow + grid.info.rows; row++) {
            for (int col = grid.info.firstColumn; col < grid.info.firstColumn + grid.info.columns; col++) {
                GridCell cell = grid.Cell(row, col);
                if (cell != null && cell.BuildingController != null) {
                    GridLocation gl = cell.Location;
                    buildingLocations.Add(gl);
                }
            }
        }
        return buildingLocations;
    }

    /// <summary>
    /// Keeps hexes whose cell exists, is active and has a building object. This test uses
    /// BuildingObj, not BuildingController.
    /// </summary>
    public List<GridLocation> GetBuildingLocationsFromPierHexes(List<Hex> hexes) {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        if (hexes == null) { return null; }
        List<GridLocation> buildingLocations = new List<GridLocation>(16);
        for (int i = 0; i < hexes.Count; i++) {
            Hex hex = hexes[i];
            GridLocation gl = hex.ToGridLocation();
            GridCell cell = grid.Cell(gl);
            if (cell == null) {
                continue;
            }
            if (!cell.gameObject.activeSelf) {
                continue;
            }
            if (cell.BuildingObj == null) {
                continue;
            }
            buildingLocations.Add(gl);
        }
        return buildingLocations;
    }

    /// <summary>
    /// Returns the neighbours of the given hexes, not the hexes themselves. Each result must be an
    /// active cell with ground and appears only once. An input hex survives only if it neighbours
    /// another input hex, so a single hex swells into its ring of up to six cells without its
    /// centre. The Find call makes the cost grow with the result size for each candidate.
    /// </summary>
    public List<Hex> SwellHexes(Grid grid, List<Hex> hexes) {
        List<Hex> newHexes = new List<Hex>(hexes.Count * 6);
        for (int i = 0; i < hexes.Count; i++) {
            Hex hex = hexes[i];
            for (int n = 0; n < 6; n++) {
                Hex candidate = hex.Neighbour(n);
                GridLocation loc = candidate.ToGridLocation();
                GridCell cell = grid.Cell(loc);
                if (cell == null) {
                    continue;
                }
                if (!cell.gameObject.activeSelf || cell.GroundObj == null) {
                    continue;
                }
                Hex hexFound = newHexes.Find(x => x == candidate);
                if (hexFound != null) {
                    continue;
                }
                // The result holds new Hex objects, so invalidating them does not affect the
                // source region.
                newHexes.Add(new Hex(candidate));
            }
        }
        return newHexes;
    }

    /// <summary>
    /// Invalidates, rather than removes, each valid test hex that has a match in the reference
    /// list, so positions and the count stay the same.
    /// </summary>
    public void InvalidateDuplicates(ref List<Hex> testHexes, List<Hex> referenceHexes) {
        for (int i = 0; i < testHexes.Count; i++) {
            Hex hex = testHexes[i];
            if (!hex.IsValid()) { continue; }
            Hex found = referenceHexes.Find(x => x == hex);
            if (found != null) {
                hex.Invalidate();
            }
        }
    }

    public void DisplayPierHexCellMarkers(int pierID) {
    }
    #endregion // RouteGenerator /Waypoints


    // RouteGenerator /ShufflePiers

    #region ShufflePiers

    public void GeneratePierRoutes(IslandCards islandCards) {
        // For each pier, loads its stored path from the island cards and falls back to a direct
        // pier-to-HQ search when there is none or it is bad. It also clears wasShuffled, so a
        // later commit is only triggered by new shuffles. Nothing happens without an HQ.
        if (islandCards == null) { return; }
        if (pierInfo == null) { return; }
        GridCell cellHQ = FindHQGridCell(islandCards);
        if (cellHQ == null) { return; }
        for (int i = 0; i < pierInfo.Count; i++) {
            PierInfo pi = pierInfo[i];
            if (pi == null) { continue; }
            pi.route = null;
            pi.wasShuffled = false;
            List<int> pathInts = islandCards.PierPath(pi.id);
            if (pathInts != null) {
                pi.route = GeneratePierRouteFromInts(pathInts);
            }
            if (pi.route == null) { // fallback on no route, or bad route -- just do something...
                pi.route = GeneratePierRouteDefault(pi.location, cellHQ.Location);
            }
        }
    }

    /// <summary>
    /// The ints come in (row, column) pairs; for example, [4, 7, 5, 7] becomes row 4 col 7 followed
    /// by row 5 col 7. An odd count, more than 1000 ints, or any pair with no grid cell returns
    /// null, which triggers the fallback. An empty list gives an empty route, which is not null, so
    /// no fallback happens for it.
    /// </summary>
    public List<GridLocation> GeneratePierRouteFromInts(List<int> pathInts) {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        int count = pathInts.Count;
        if ((count & 1) != 0) {
            return null; // count is odd!
        }
        if (count > 1000) { // probably defensive, but check it anyway
            return null; // count is ridiculous!
        }
        List<GridLocation> ret = new List<GridLocation>(count / 2);
        int i = 0;
        while (i < count) {
            int y = pathInts[i];
            int x = pathInts[i + 1];
            i += 2;
            GridCell gridCell = grid.Cell(y, x); // xy|colrow
            if (gridCell == null) {
                return null; // bad location data
            }
            ret.Add(gridCell.Location);
        }
        return ret;
    }

    /// <summary>
    /// One plain search with no avoid flag. It returns null if either end has no cell or no path is
    /// found.
    /// </summary>
    public List<GridLocation> GeneratePierRouteDefault(GridLocation glStart, GridLocation glEnd) {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return null; }
        GridCell cellStart = grid.Cell(glStart);
        GridCell cellEnd = grid.Cell(glEnd);
        if (cellStart == null || cellEnd == null) { return null; }
        List<GridCell> path = PathFinding.Instance.CalculatePath(cellStart, cellEnd);
        if (path == null) {
            return null;
        }
        List<GridLocation> ret = new List<GridLocation>(path.Count);
        for (int i = 0; i < path.Count; i++) {
            ret.Add(path[i].Location);
        }
        return ret;
    }

    /// <summary>
    /// Makes the pier's stored route current. StoreRoute keeps the same list object, so the pier
    /// and the current route then share it. The route must be non-empty.
    /// </summary>
    public void SelectPierRoute(int pierID, IslandCards islandCards) {
        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null || pi.route == null) { return; }
        StoreRoute(pi.id, pi.route, islandCards);
        pi.cellMarkerHighlightStep = 0;
        pi.cellMarkerHighlightStepTime = 0.0f;
    }

    /// <summary>
    /// Rebuilds each pier's region as every cell with a ground code that lies in the segment
    /// numbered by the pier's id, using 2 as the segment test argument. validBuildingLocations is
    /// not updated here.
    /// </summary>
    public void GeneratePierHexesPvP() {
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return; }
        if (pierInfo == null) { return; }
        GridLocation center = LevelBuilder.Instance.GridCenter;
        for (int pierIndex = 0; pierIndex < pierInfo.Count; pierIndex++) {
            PierInfo pi = pierInfo[pierIndex];
            if (pi == null) { continue; }
            pi.hexes = new List<Hex>(50);
            for (int row = grid.info.firstRow; row < grid.info.firstRow + grid.info.rows; row++) {
                for (int col = grid.info.firstColumn; col < grid.info.firstColumn + grid.info.columns; col++) {
                    GridCell cell = grid.Cell(row, col);
                    if (cell != null && !string.IsNullOrEmpty(cell.GetGroundCode()) && center.IsLocationInSegment(cell.Location, pi.id, 2)) {
                        pi.hexes.Add(new Hex(cell.Location));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shuffles every pier in list order. Each shuffle clears the grid's extra path costs first, so
    /// only the last pier's old route keeps its adjusted costs afterwards.
    /// </summary>
    public void ShufflePierRoutes(IslandCards islandCards) {
        if (pierInfo == null) { return; }
        for (int i = 0; i < pierInfo.Count; i++) {
            ShufflePierRoute(pierInfo[i].id, islandCards);
        }
    }

    /// <summary>
    /// Places a few random waypoints in a band between the pier and the HQ and routes through them
    /// with ScoredTSP, finishing at the HQ. The band comes from the parameters for the pier's UI
    /// number, and an unknown number returns without changes. Self-crossings are then cut out of
    /// the result. With pier 1's settings, a pier 20 units from the HQ gets 2 waypoints between 2
    /// and 18 units along the line and within 2 cell radii either side of it.
    /// </summary>
    public void ShufflePierRoute(int pierID, IslandCards islandCards) {
        var pierNumberUIToRandomSettingsMap = new Dictionary<int, PierRouteParams>(6);
        pierNumberUIToRandomSettingsMap.Add(1, new PierRouteParams(0.10f, 0.90f, -2.0f, 2.0f, 1.0f, 3 * 4, 2));
        pierNumberUIToRandomSettingsMap.Add(2, new PierRouteParams(0.10f, 0.90f, -3.2f, 3.2f, 1.0f, 3 * 5, 2));
        pierNumberUIToRandomSettingsMap.Add(3, new PierRouteParams(0.00f, 1.00f, -4.4f, 4.4f, 1.0f, 3 * 6, 3));
        pierNumberUIToRandomSettingsMap.Add(4, new PierRouteParams(0.00f, 1.00f, -5.6f, 5.6f, 1.0f, 3 * 7, 3));
        pierNumberUIToRandomSettingsMap.Add(5, new PierRouteParams(0.00f, 1.10f, -6.8f, 6.8f, 2.0f, 3 * 8, 3));
        pierNumberUIToRandomSettingsMap.Add(6, new PierRouteParams(0.00f, 1.20f, -8.0f, 8.0f, 2.0f, 3 * 9, 4));

        PierInfo pi = GetPierInfoByID(pierID);
        if (pi == null) { return; }

        PierRouteParams rps;
        if (!pierNumberUIToRandomSettingsMap.TryGetValue(pi.pierNumberUI, out rps)) { return; }

        RouteGenerationSettings rgs = LevelBuilder.Instance.RouteSettings;
        if (rgs == null) { return; }
        Grid grid = LevelBuilder.Instance.GetGrid();
        if (grid == null) { return; }

        GridCell cellStart = grid.Cell(pi.location);
        GridCell cellHQ = FindHQGridCell(islandCards);
        if (cellStart == null || cellHQ == null) { return; }

        grid.ClearPathCostExtra();

        // Reset path costs based on current route (avoid boosting last route)

        if (pi.route != null) {
            foreach (GridLocation gl in pi.route) {
                GridCell cell = grid.Cell(gl);
                if (cell != null) {
                    cell.PathCostExtra = Rand.RandomFloat(rgs.nextPathCostAdjustMin, rgs.nextPathCostAdjustMax);
                }
            }
        }

        // Coordinates

        Hex hqHex = new Hex(cellHQ.Location);
        // Candidate hexes at a hex distance of 1 or less from the HQ are rejected.
        int hqMinDistanceHex = 1; // zero is invalid, 1+ is distance

        // Get the grid root and radius, to convert to Hex-Dist.

        Vector3 gridRoot = grid.transform.position + grid.CalculateCellPos(new GridLocation(0, 0));
        // The world position of cell (0, 0) and the cell radius let world points be turned into
        // hexes.
        float gridRadius = grid.info.radius;

        // Figure out a distance along our start-end direction line.

        Vector3 v0 = cellStart.transform.position;
        // Both ends are flattened onto the XZ plane, so height does not affect the length or
        // direction of the band.
        Vector3 v1 = cellHQ.transform.position;
        v0.y = 0.0f;
        v1.y = 0.0f;
        Vector3 vDelta = (v1 - v0);
        Vector3 vDir = vDelta.normalized;
        float vDist = vDelta.magnitude;
        // Turns the flat direction 90° about Y; for example, (0, 0, 1) becomes (1, 0, 0). A
        // positive width offset goes to that side.
        Vector3 vPerp = new Vector3(vDir.z, vDir.y, -vDir.x);

        List<Hex> usedHexes = new List<Hex>(4);
        for (int requestAttempts = 0; requestAttempts < 1; requestAttempts++) {
            usedHexes.Clear();
            bool gotAllRequiredWayPoints = false;
            // At most 4 waypoints are placed. The loop also ends after a batch of 25 draws that
            // places none.
            while (!gotAllRequiredWayPoints && usedHexes.Count < 4) {
                bool placedInBatch = false;
                for (int safetyAttempts = 0; safetyAttempts < 25; safetyAttempts++) {
                    // dist is a fraction of the pier-to-HQ distance, and offs is a number of cell
                    // radii sideways.
                    float dist = Rand.RandomFloat(rps.lengthMin, rps.lengthMax) * vDist;
                    float offs = Rand.RandomFloat(rps.widthMin, rps.widthMax) * gridRadius;
                    Vector3 rndPos = v0 + vDir * dist + vPerp * offs;
                    Vector3 rndOfsPos = rndPos - gridRoot;
                    // The point is taken relative to cell (0, 0), with z negated, before it is
                    // converted to a hex.
                    Hex gridHex = Hex.PointToHex(new Vector2(rndOfsPos.x, -rndOfsPos.z), gridRadius);
                    // This is an area we've used before
                    bool exclusionZoneFailed = false;
                    foreach (Hex hex in usedHexes) {
                        // Using ≤ means an exclusion radius of 1 also rejects neighbours, so
                        // waypoints end up at least 2 hexes apart.
                        if (Hex.Distance(gridHex, hex) <= rps.exclusionHexRadius) {
                            exclusionZoneFailed = true;
                            break;
                        }
                    }
                    if (exclusionZoneFailed) {
                        continue;
                    }
                    // We are too close to the HQ
                    if (Hex.Distance(gridHex, hqHex) <= hqMinDistanceHex) {
                        continue;
                    }
                    // Don't try intermediate goals inside buildings
                    GridCell gridCell = grid.Cell(gridHex.ToGridLocation());
                    // Cells that are missing or blocked for pathing cannot become waypoints.
                    if (gridCell == null || gridCell.PathBlocked()) {
                        continue;
                    }
                    usedHexes.Add(gridHex);
                    // The target count is checked after each placement, so fewer waypoints result
                    // only when a whole batch of 25 draws fails.
                    gotAllRequiredWayPoints = (usedHexes.Count >= rps.numWaypoints);
                    placedInBatch = true;
                    break;
                }
                if (!placedInBatch) { break; }
            }

            List<Waypoint> buildingsIncludedInSet = new List<Waypoint>(5);
            foreach (Hex hex in usedHexes) {
                buildingsIncludedInSet.Add(new Waypoint(hex.ToGridLocation(), false));
            }
            // The HQ goes last because ScoredTSP takes the final waypoint as the destination.
            buildingsIncludedInSet.Add(new Waypoint(cellHQ.Location, true));

            RouteSummary rs = new RouteSummary();
            // The new route replaces the old one even when the search returns null.
            pi.route = GenerateRouteScoredTSP(pi.id, buildingsIncludedInSet, islandCards, ref rs);
            pi.wasShuffled = true;

            // Cuts out loops so that no cell appears twice in the stored route.
            RemoveRouteOverlap(pi.route); // Stop route overlapping with itself.
        }
    }

    /// <summary>
    /// Finds the first cell that appears twice and removes everything from its first visit up to,
    /// but not including, its second, then rescans from the start. For example, [A, B, C, B, D]
    /// becomes [A, B, D]. The list is changed in place, and the dictionary value is the index of
    /// the first visit.
    /// </summary>
    public void RemoveRouteOverlap(List<GridLocation> route) {
        if (route == null) { return; }
        var usedColsRows = new Dictionary<int, int>(route.Count);
        bool removalFinished = false;
        while (!removalFinished && route.Count > 0) {
            usedColsRows.Clear();
            removalFinished = true;
            for (int k = 0; k < route.Count; k++) {
                var iterGridLocation = route[k];
                // Check for overlap.
                int colRowPacked = (iterGridLocation.row << 16) + (iterGridLocation.column);
                int cnt;
                if (!usedColsRows.TryGetValue(colRowPacked, out cnt)) {
                    usedColsRows.Add(colRowPacked, k); // no overlap
                } else { // overlap - remove the loop between the two visits
                    // The second visit stays, so the route stays connected through the repeated
                    // cell.
                    route.RemoveRange(cnt, (k - cnt));
                    removalFinished = false; // check the new array!
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing and returns false unless at least one pier was shuffled. Otherwise it writes
    /// the routes of all piers, not only the shuffled ones, through IslandManager and clears their
    /// flags.
    /// </summary>
    public bool CommitPierRoutesToProfile() {
        if (pierInfo == null) { return false; }
        bool anyModified = false;
        for (int i = 0; i < pierInfo.Count; i++) {
            if (pierInfo[i].wasShuffled) {
                anyModified = true;
                break;
            }
        }
        if (!anyModified) {
            return false; // no modified piers in grid, no need to write to profile.
        }
        for (int i = 0; i < pierInfo.Count; i++) {
            PierInfo pi = pierInfo[i];
            IslandManager.Instance.SetPierPath(pi.id, pi.route);
            pi.wasShuffled = false;
        }
        // The callback ignores its error, so true means the commit was started, whatever
        // CommitPathsToProfile later reports.
        IslandManager.Instance.CommitPathsToProfile((err) => { });
        return true;
    }
    #endregion

}
