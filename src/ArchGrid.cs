/*
 * Builds a hexagonal grid of ArchGridCell child objects under this object and keeps its look in
 * step with profile data. Create fills in the derived sizes in info and places one cell per slot
 * at the spot from CalculateCellPos, so it must run before AttachPlots, SetCellAvailability,
 * CreateMesh and AttachChests, which index cells without a null check. SetCellAvailability gives
 * every cell a flag from radar levels, profile cards and the uncover buffer, shows or hides plots
 * and markers to match, and then calls CreateMesh. CreateMesh splits the cell hexagons into three
 * submeshes by flag. The chest and drop sold buffers only make AttachChests skip matching cards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// An archipelago grid data structure. 
/// Data points are normalized (at a later stage - currently absolute) discs (hexagons)
/// with the appropriate offset to account for the average hex offset in a hex table.
/// </summary>
[Serializable]
public sealed class ArchGridInfo
{
    // Public
    [HideInInspector]
    public int    rows;                 // Number of rows in the grid
    [HideInInspector]
    public int    columns;              // Number of columns in the grid
    public int    firstRow;             // First row of plots in the grid
    public int    firstColumn;          // First column of plots in the grid
    /// <summary>
    /// World y of cells in row 0; CalculateCellPos adds cellYOffsetStep once per row, so height
    /// changes linearly down the grid.
    /// </summary>
    public float  cellYOffsetStart;
    public float  cellYOffsetStep;
    public float  cellZOffsetEven;      // Z offset applied to cells in even columns
    
    public float  radius;               // The radius of the "disc"/hexagon of a cell
    //
    // Hidden
    [HideInInspector]
    public float  cellZOffsetOdd;
    /// <summary>
    /// Set by Create; with radius 1 this is 1.5, so each column starts 1.5 units after the one
    /// before it.
    /// </summary>
    [HideInInspector]
    public float  cellWidth;            // cellWidth = radius * (1 + Cos(PI / 3f))
    /// <summary>
    /// Set by Create; with radius 1 this is about 1.732, the distance between the two flat sides of
    /// the hexagon.
    /// </summary>
    [HideInInspector]
    public float  cellHeight;           // cellHeight = radius * (2 * Sin(PI / 3f))
    /// <summary>
    /// Set by Create as columns * cellWidth; CreateMesh divides vertex x by it to get the first UV
    /// set.
    /// </summary>
    [HideInInspector]
    public float  gridWidth;
    [HideInInspector]
    public float  gridHeight;
  
}

/// <summary>
/// Arch grid.
/// </summary>
public sealed class ArchGrid : MonoBehaviour
{
    // Private
    private ArchGridCell[,] cells;      // Grid raw data


    // Public
    public ArchGridInfo info = new ArchGridInfo();

    /// <summary>
    /// Locations held by callers between calls; SetCellAvailability applies every entry as flag 2,
    /// and the two sold buffers only make AttachChests skip cards. Add allows duplicates, and
    /// Remove drops the first entry equal to the given location, as GridLocation defines equality.
    /// </summary>
    private List<GridLocation>  uncoverBuffer = new List<GridLocation>();
    private List<GridLocation>  chestSoldBuffer = new List<GridLocation>();
    private List<GridLocation>  archDropSoldBuffer = new List<GridLocation>();


    public void AddToUncoverBuffer(int x, int y)
    {
        uncoverBuffer.Add(new GridLocation(x, y));
    }
    
    public void RemoveFromUncoverBuffer(int x, int y)
    {
        uncoverBuffer.Remove(new GridLocation(x, y));
    }

    public void AddToChestSoldBuffer(int x, int y)
    {
        chestSoldBuffer.Add(new GridLocation(x, y));
        
    }
    
    public void RemoveFromChestSoldBuffer(int x, int y)
    {
        chestSoldBuffer.Remove(new GridLocation(x, y));
    }

    /// <summary>
    /// Linear scan that compares the first argument to row and the second to column; it returns
    /// false on an empty buffer.
    /// </summary>
    private bool IsInChestSoldBuffer(int x, int y)
    {
        foreach (GridLocation g in chestSoldBuffer)
        {
            if (g.row == x && g.column == y)
                return true;
        }

        return false;
    }

    public void AddToArchDropSoldBuffer(int x, int y)
    {
        archDropSoldBuffer.Add(new GridLocation(x, y));
    }
    
    public void RemoveFromArchDropSoldBuffer(int x, int y)
    {
        archDropSoldBuffer.Remove(new GridLocation(x, y));
    }
    
    private bool IsInArchDropSoldBuffer(int x, int y)
    {
        foreach (GridLocation g in archDropSoldBuffer)
        {
            if (g.row == x && g.column == y)
                return true;
        }
        
        return false;
    }

    /// <summary>
    /// Calculates the cell position in world space.
    /// </summary>
    /// <remarks>
    /// The archipelago cells are identified by row and column numbers. The heights are not constant across the grid.
    /// The even and odd columns are offset by a different factor in the z direction.
    /// The cells location for x, y and z can be calculated by:
    /// x = (column index) * (cell width) + (cell width / 2)
    /// y = (cellYOffsetStart) + (cellYOffsetStep) * (row index)
    /// z = - (row index) * (hexagon cell height) - (hexagon cell height / 2) + 
    ///      (if column index % 2 == 0) 
    ///      (cellZOffsetEven) : 
    ///      (cellZOffsetOdd)
    /// </remarks>
    /// <returns>The cell position.</returns>
    /// <param name="row">Row.</param>
    /// <param name="column">Column.</param>
    public Vector3 CalculateCellPos(int row, int column)
    {
        Vector3 pos;

        // Worked example with radius 1, row 2, column 3: x = 3 * 1.5 + 0.75 = 5.25.
        pos.x = (column * info.cellWidth) + (info.cellWidth * 0.5f);
        pos.y = (info.cellYOffsetStart) + (info.cellYOffsetStep * row);
        // Continuing the example: z = -2 * 1.732 - 0.866 = -4.33. Column 3 is odd, so adding
        // cellZOffsetOdd (0.866) gives -3.464. That half-hex shift lets neighbouring columns
        // interlock.
        pos.z = (-row * info.cellHeight) - (info.cellHeight * 0.5f);
        pos.z += ((column % 2) == 0) ? info.cellZOffsetEven : info.cellZOffsetOdd;
        return pos;
    }

    /// <summary>
    /// Returns at once when info is null. When rows or columns is below 1, info still gets the new
    /// sizes, but no cells are made and any earlier array is kept.
    /// </summary>
    public void Create(int rows, int columns)
    {
        if (info == null)
            return;
        info.rows = rows;
        info.columns = columns;

        // Calculate hexagon cell width
        info.cellWidth = info.radius * (1 + Mathf.Cos((Mathf.PI / 3f))); 
        // Calculate hexagon cell height
        info.cellHeight = info.radius * (2 * Mathf.Sin(Mathf.PI/3f));
        // Shifts odd columns by half a hexagon height, which gives the staggered columns of a
        // flat-topped hex layout.
        info.cellZOffsetOdd = 0.5f * info.cellHeight;
        info.gridWidth = info.columns * info.cellWidth;
        info.gridHeight = info.rows * info.cellHeight;

        // Create the cells
        if (info.rows >= 1 && info.columns >= 1)
        {
            // 2 dimensional (rows, cols)
            cells = new ArchGridCell[info.rows, info.columns];

            // Generate the cells
            for (int r = info.firstRow; r < (info.firstRow + info.rows); ++r)
            {
                for (int c = info.firstColumn; c < (info.firstColumn + info.columns); ++c)
                {
                    // D2 pads each number to two digits, so row 3 and column 12 give "Cell_03_12".
                    GameObject cell = new GameObject("Cell_" + string.Format("{0:D2}", r) + "_" + string.Format("{0:D2}", c));
                    if (!cell)
                        continue;
                    ArchGridCell script = cell.AddComponent<ArchGridCell>();
                    Vector3 cellPos = CalculateCellPos(r, c);

                    cell.transform.parent = transform;
                    cell.transform.localPosition = cellPos;
               
                    script.Location = new GridLocation(r, c);
                    script.Parent = this;
                    script.CellObj = cell;

                    cells[r - info.firstRow, c - info.firstColumn] = script;

                    script.CreateCollider();
                }
            }
        }
    }

    /// <summary>
    /// Both arrays are read at zero-based [row, column] and must be at least rows x columns. Cells
    /// are read at the same indices.
    /// </summary>
    public void AttachPlots(ref int[,] gridPlotTypes, ref int[,] gridPlotIndices)
    {


        for (int r = 0; r < info.rows; ++r)
        {
            for (int c = 0; c < info.columns; ++c)
            {
                int plotType = gridPlotTypes[r, c];
                int plotId = gridPlotIndices[r, c];
                // The type-3 case runs before the skip for type 0, so only the id changes; type 3
                // still gets a prefab below.
                if(plotType == 3)
                {
                    plotId = 9999;//we want the teleport to always get 'scaled'
                }
                if (plotType == 0) 
                    continue;

                // plotPrefabs is indexed directly by plot type, so every nonzero type in
                // gridPlotTypes needs an entry there.
                GameObject prefab = MonoSingletonAuto<ArchipelagoManager>.Instance.plotPrefabs[plotType];
                string theme = MonoSingletonAuto<ArchipelagoManager>.Instance.PlotTheme(plotType);

                cells[r, c].AttachPlot(prefab, plotId, theme);
            }
        }
    }
    
    /// <summary>
    /// Does nothing before Create or after Destroy, because cells is null then.
    /// </summary>
    public void ReleasePlots()
    {
        if (cells == null)
            return;
        
        for (int r = 0; r < info.rows; ++r)
        {
            for (int c = 0; c < info.columns; ++c)
            {
                cells[r, c].ReleasePlot();
            }
        }
    }

    public void CreateMesh()
    {
        // Needs a MeshFilter on this object. The old shared mesh is destroyed before being
        // replaced so that rebuilds don't leave meshes behind.
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        
        if (mf.sharedMesh != null)
        {
            Destroy(mf.sharedMesh);
        }

        // Used to determine radius of hexagon from the depth of a cell
        float hexRadius = info.cellHeight / 2.0f / Mathf.Cos(Mathf.PI / 6.0f);


        int amountRegularCells = 0;
        int amountAvailableCells = 0;
        int amountRevealCells = 0;

        // The first pass only counts cells by flag to size the arrays. Flag 0 goes to the regular
        // submesh, 1 and 4 to the available one, and 2 and 3 to the uncover one. Any other flag
        // gets no geometry.
        for (int R = 0; R < info.rows; ++R)
        {
            for (int C = 0; C < info.columns; ++C)
            {
                if(cells[R,C].Flags == 0)
                    ++amountRegularCells;
                else if(cells[R,C].Flags == 1 || cells[R,C].Flags == 4)
                    ++amountAvailableCells;
                else if(cells[R,C].Flags == 3 || cells[R,C].Flags == 2)
                    ++amountRevealCells;
            }
        }

        int amountCells = amountRegularCells + amountAvailableCells + amountRevealCells;

        // Each cell gets 7 vertices, a centre plus six corners, and 18 triangle indices, six fan
        // triangles of 3.
        Vector3[] vertices = new Vector3[7 * amountCells];
        Vector2[] uv       = new Vector2[7 * amountCells];
        Vector2[] uv2      = new Vector2[7 * amountCells];
        int[] regularTris = new int[18 * amountRegularCells];
        int[] availableTris = new int[18 * amountAvailableCells];
        int[] uncoverTris = new int[18 * amountRevealCells];

        // Fan pattern from the centre (0) to each pair of adjacent corners; the last triangle
        // wraps from corner 6 back to corner 1.
        int[] triArrayBase = new int[]
        { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5, 0, 5, 6, 0, 6, 1 };


        // The counters are reset and reused as write positions, so the second pass fills each
        // array from the start in the same row-major order the first pass counted.
        amountRegularCells = 0;
        amountAvailableCells = 0;
        amountRevealCells = 0;
        
        for (int R = 0; R < info.rows; ++R)
        {
            for (int C = 0; C < info.columns; ++C)
            {
                if(cells[R,C].Flags == 0 || cells[R,C].Flags == 1 || cells[R,C].Flags == 3 ||cells[R,C].Flags == 2 || cells[R,C].Flags == 4)
                {
                    // The sum of the three counters is the number of cells already written, so
                    // this cell's vertex block starts at amountCells * 7.
                    amountCells = amountRegularCells + amountAvailableCells + amountRevealCells;
                    Vector3 centerPos = CalculateCellPos(R + info.firstRow, C + info.firstColumn);

                    vertices[amountCells * 7 + 0] = centerPos;
                    // The first UV set projects the whole grid onto one texture by dividing world
                    // x and z by the grid size. The second set, below, maps each hexagon on its
                    // own into the unit square around (0.5, 0.5).
                    uv[amountCells * 7 + 0] = new Vector2(centerPos.x / info.gridWidth, centerPos.z / info.gridHeight);
                    uv2[amountCells * 7 + 0] = new Vector2(0.5f, 0.5f);
                    
                    // Starting at -30° and stepping 60° puts corners at -30, 30, 90, 150, 210 and
                    // 270 degrees. With sin for x and cos for z, the first corner of a radius-1
                    // hex sits at (-0.5, yOffset, 0.866) from the centre.
                    float angle = -30.0f;
                    // Corners sit 0.1 below the centre, so each hexagon is a low raised pyramid
                    // instead of a flat disc.
                    float yOffset = -0.1f;

                    for (int cV = 0; cV < 6; ++cV)
                    {
                        vertices[1 + amountCells * 7 + cV] = centerPos + new Vector3(hexRadius * Mathf.Sin(angle * (Mathf.PI / 180.0f)), yOffset, hexRadius * Mathf.Cos(angle * (Mathf.PI / 180.0f)));
                        uv[1 + amountCells * 7 + cV] = new Vector2(vertices[1 + amountCells * 7 + cV].x / info.gridWidth, vertices[1 + amountCells * 7 + cV].z / info.gridHeight);
                        uv2[1 + amountCells * 7 + cV] = uv2[amountCells*7] + new Vector2(0.5f*Mathf.Sin(angle * (Mathf.PI / 180.0f)), 0.5f*Mathf.Cos(angle * (Mathf.PI / 180.0f)));
                        angle += 60;
                    }
                    
                    if(cells[R,C].Flags == 0)
                    {
                        for(int T = 0; T < 18; ++T)
                        {
                            regularTris[amountRegularCells * 18 + T] = amountCells * 7 + triArrayBase[T];
                        }
                        
                        ++amountRegularCells;
                    }
                    else if(cells[R,C].Flags == 1 || cells[R,C].Flags == 4)
                    {
                        for(int T = 0; T < 18; ++T)
                        {
                            availableTris[amountAvailableCells * 18 + T] = amountCells * 7 + triArrayBase[T];
                        }
                        
                        ++amountAvailableCells;
                    }
                    else if(cells[R,C].Flags == 3 || cells[R,C].Flags == 2)
                    {
                        for(int T = 0; T < 18; ++T)
                        {
                            uncoverTris[amountRevealCells * 18 + T] = amountCells * 7 + triArrayBase[T];
                        }
                        
                        ++amountRevealCells;
                    }
                }
            }
        }
        
        Mesh newMesh = new Mesh();
        newMesh.subMeshCount = 3;
        if (newMesh != null)
        {
            newMesh.vertices = vertices;
            newMesh.uv = uv;
            newMesh.uv2 = uv2;
            newMesh.SetTriangles(regularTris, 0);
            newMesh.SetTriangles(availableTris, 1);
            newMesh.SetTriangles(uncoverTris, 2);
        }

        // Assigned even when all three triangle arrays are empty, which leaves the filter with a
        // mesh that draws nothing.
        mf.sharedMesh = newMesh;
        
        return;
    }
    
    public void Destroy()
    {
        if (cells != null)
        {
            foreach (ArchGridCell cell in cells)
            {
                cell.ReleaseObjs();
                // Fully qualified so it calls Unity's object destruction and not this class's
                // parameterless Destroy.
                UnityEngine.Object.Destroy(cell.gameObject);
            }
            // After this, Cell returns null and ReleasePlots returns early until Create runs
            // again.
            cells = null;
        }
    }

    public ArchGridCell Cell(GridLocation location)
    {
        return Cell(location.row, location.column);
    }

    /// <summary>
    /// Takes absolute row and column numbers. With firstRow 2 and rows 5, rows 2 to 6 are valid and
    /// row 6 maps to array row 4. Out-of-range input, or a call before Create, gives null.
    /// </summary>
    public ArchGridCell Cell(int row, int column)
    {
        if (info == null || cells == null ||
            row < info.firstRow || row >= (info.firstRow + info.rows) || 
            column < info.firstColumn || column >= (info.firstColumn + info.columns))
        {
            return null;
        }
        return cells[row - info.firstRow, column - info.firstColumn];
    }

    public GameObject CellObject(GridLocation location)
    {
        return CellObject(location.row, location.column);
    }
    
    public GameObject CellObject(int row, int column)
    {
        ArchGridCell cellScript = Cell(row, column);
        return (cellScript == null) ? null : cellScript.gameObject;
    }

    public void SetCellAvailability(ref int[,] gridRadarLevels, ref int[,] gridRevealCosts)
    {
        
        // Stays 0 when no building card has the searchplane subtype. Otherwise it takes the level
        // of the first such card found.
        int highestRadarLevel = 0;
        
        MetaCard[] cards = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
        foreach (var card in cards)
        {
            var def = BuildingCardDefinition.Definition(card);
            if(def.buildingSubType == BuildingCardDefinition.buildingSubTypeSearchplane)
            {
                highestRadarLevel = def.level;
                break;
            }
        }

        for (int y = 0; y < info.rows; ++y)
        {
            for (int x = 0; x < info.columns; ++x)
            {
                // Radar level 0 marks a cell as uncovered (3); all others start as 0 and may be
                // raised below.
                if (gridRadarLevels[y, x] == 0)
                    cells[y, x].Flags = 3;
                else
                    cells[y, x].Flags = 0;
            }
        }


        MetaCard uncoveredReveals = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscArchUncover");
        if(uncoveredReveals != null)
        {
            for (int i = 0; i < uncoveredReveals.X.Length; ++i)
            {
                // The card's Y entries are used as rows and its X entries as columns.
                cells[uncoveredReveals.Y[i], uncoveredReveals.X[i]].Flags = 3;
            }
        }

        // Buffered uncovers are applied last and override flag 3 with 2.
        for (int i = 0; i < uncoverBuffer.Count; ++i)
        {
            cells[uncoverBuffer[i].row, uncoverBuffer[i].column].Flags = 2;
        }


        for (int y = 0; y < info.rows; ++y)
        {
            for (int x = 0; x < info.columns; ++x)
            {
                ArchGridCell cell = cells[y, x];
                if ((cell.Flags == 3) || (cell.Flags == 2))
                    continue;
                
                if (gridRadarLevels[y, x] == -1)
                    continue;
                
                // Example with highestRadarLevel 2: levels 1 and 2 become 1, level 3 becomes 4,
                // and level 4 and above stay 0. In each case a bought neighbour is required, and
                // level -1 is always left at 0.
                if (gridRadarLevels[y, x] <= highestRadarLevel)
                {
                    if (cells[y, x].HasBoughtNeighbour())
                        cells[y, x].Flags = 1;
                }
                else if (gridRadarLevels[y, x] == highestRadarLevel + 1)
                {
                    if (cells[y, x].HasBoughtNeighbour())
                        cells[y, x].Flags = 4;
                }
            }
        }

        
        for (int y = 0; y < info.rows; ++y)
        {
            for (int x = 0; x < info.columns; ++x)
            {
                ArchGridCell cell = cells[y, x];
                
                // Flag 3 shows the plot and drops the availability marker. Flag 1 hides the plot
                // and adds a marker. Flag 4 adds a marker marked true and leaves plot visibility
                // as it was. Flags 0 and 2 hide the plot and drop any marker.
                if (cell.Flags == 3) //uncover
                {
                    if(cell.PlotGO != null)
                        cell.PlotGO.SetActive(true);
                    
                    cell.ReleasePlotAvailable();
                }
                else if (cell.Flags == 1)
                {
                    if(cell.PlotGO != null)
                        cell.PlotGO.SetActive(false);
                    
                    cell.AttachPlotAvailable(gridRadarLevels[y, x], gridRevealCosts[y, x], false);
                }
                else if (cell.Flags == 4)
                {
                    cell.AttachPlotAvailable(gridRadarLevels[y, x], gridRevealCosts[y, x], true);
                }
                else
                {
                    if(cell.PlotGO != null)
                        cell.PlotGO.SetActive(false);
                    
                    cell.ReleasePlotAvailable();
                }
            }
        }

        // Rebuilt here so the submesh split matches the flags just set.
        CreateMesh();
    }

    public void AttachChests()
    {
        // Only each card's first X and Y entries are used, with Y as the row. The sold-buffer
        // check passes X as row and Y as column.
        List<MetaCard> chestCards = MonoSingletonAuto<ProfileManager>.Instance.GetFriendlyCards("miscArchChest");
        foreach (var card in chestCards)
        {
            if(IsInChestSoldBuffer(card.X[0], card.Y[0]))
                continue;
            
            ArchGridCell cell = cells[card.Y[0], card.X[0]];
            cell.AttachChest(card);
        }

        List<MetaCard> archDropCards = MonoSingletonAuto<ProfileManager>.Instance.GetFriendlyCards("miscArchDrop");
        foreach (var card in archDropCards)
        {
            if(IsInArchDropSoldBuffer(card.X[0], card.Y[0]))
                continue;
            
            ArchGridCell cell = cells[card.Y[0], card.X[0]];
            cell.AttachArchDrop(card);
        }
    }

}
