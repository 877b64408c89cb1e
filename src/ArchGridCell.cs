using System;
using ZALVATIA;
using LitJson;
using UnityEngine;
using UnityEngine.Serialization;

// Note: The X,Y,Z axis used in procedural coding, use a Right Handed Coordinate system

public sealed class ArchGridCell : MonoBehaviour
{
    /// <summary>
    /// bought is available|fakebought, so a bought cell has both low bits set. HasBoughtNeighbour
    /// compares whole values, so a cell whose flags also carry needplane does not count as bought
    /// there.
    /// </summary>
    [Flags]
    public enum FlagsType
    {
        notavailable = 0,
        available = 1 << 0,
        fakebought = 1 << 1,
        bought = available | fakebought,
        needplane = 1 << 2
    }

    /*
        Note: if we have nesting grids, ignore any cells with parent grids until we find one we can use.
        This could mean cells might have their Parent set to null
        
        eg: cell => plotsgrid => parentgrid
    */

    // local cell co-ords
    ArchGrid grid; // set on CreateCell
    GridLocation location = new GridLocation();
    int flags; // state	
    GameObject cellObj;// The cell's GameObject -set on CreateCell and set to null on
    GameObject plotGO;// The plot's GameObject - set to null on release	
    GameObject plotAvailableGO; // plot available gameobject (chest/radar etc)
    GameObject plotChest; // chest GO
    GameObject archDrop;  // archdrops card GO
    public int Row { get { return this.location.row; } }
    public int Column { get { return this.location.column; } }
    public GridLocation Location { get { return this.location; } set { this.location = value; } }
    public ArchGrid Parent { get { return this.grid; } set { this.grid = value; } }
    public int Flags { get { return this.flags; } set { this.flags = value; } }
    public GameObject CellObj { get { return this.cellObj; } set { this.cellObj = value; } }
    public GameObject PlotGO { get { return this.plotGO; } set { this.plotGO = value; } }
    public GameObject PlotAvailableGO { get { return this.plotAvailableGO; } set { this.plotAvailableGO = value; } }

    public void ReleaseObjs()
    {

    }

    /*
        Attach a UIPlotAvailable gameobject to the game view.
        if needPlane = false
        if needPlane - attach UIPlotNeedPlane
    */
    public void AttachPlotAvailable(int radarLevel, int revealCost, bool needPlane)
    {
        // An existing object is only replaced when it is a need-plane notice and an available
        // offer is wanted. In every other case the call keeps the current object and its cost
        // unchanged.
        if (plotAvailableGO != null)
        {
            var npComponent = plotAvailableGO.GetComponent< UIPlotNeedPlane>();
            if (needPlane == false && npComponent != null) {
                // Release old Need Plane plot and we'll add the correct one below
                this.ReleasePlotAvailable();
            }
            else {
                return;
            }
        }

        // The buffed cost is floored. Example: 100 buffed to 87.5 shows 87.
        revealCost = Mathf.FloorToInt(MonoSingletonAuto<BuffManager>.Instance.ModifyStat(revealCost, "ScoutCost", true, null, null, false, null, EquippedBuff.SourceType.all));
        GameObject go = null;
        if (needPlane) {
            go = Helper.InstantiateDisabled(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotNeedPlane, null);
        }
        else {
            go = Helper.InstantiateDisabled(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotAvailable, null);
        }
        Helper.SetParentLocal(go, transform);

        // PrefabLinks are woken by hand while the object is still inactive. Bind runs only after
        // SetActive.
        PrefabLink[] prefabLinks = go.GetComponentsInChildren<PrefabLink>(true);
        foreach (PrefabLink prefabLink in prefabLinks)
            prefabLink.Awake();

        go.SetActive(true);

        if (needPlane)
        {
            go.GetComponent<UIPlotNeedPlane>().Bind(go, this, radarLevel);
        }
        else {
            go.GetComponent<UIPlotAvailable>().Bind(go, this, radarLevel, revealCost);
        }
        plotAvailableGO = go;
    }

    public void ReleasePlotAvailable() {
        if (plotAvailableGO == null)
            return;

        GameObject.Destroy(plotAvailableGO);
        plotAvailableGO = null;
    }

    public void AttachChest(MetaCard chestCard)
    {
        // Only one chest at a time. Later calls do nothing until ReleaseChest.
        if (plotChest != null)
            return;

        GameObject go = Helper.InstantiateDisabled(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotChest, null);
        Helper.SetParentLocal(go, transform);

        PrefabLink[] prefabLinks = go.GetComponentsInChildren<PrefabLink>(true);
        foreach (PrefabLink prefabLink in prefabLinks)
            prefabLink.Awake();

        go.SetActive(true);
        go.GetComponent<UIPlotChest>().Bind(go, chestCard, this);

        this.plotChest = go;
    }


    /// <summary>
    /// This clears the reference only, so AttachChest can add a chest again.
    /// </summary>
    public void ReleaseChest() {
        this.plotChest = null;
    }

    public void AttachArchDrop(MetaCard archDropCard)
    {
        // Only one drop at a time. Later calls do nothing until ReleaseArchDrop.
        if (archDrop != null)
            return;

        GameObject go = Helper.InstantiateDisabled(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabArchDrop, null);
        Helper.SetParentLocal(go, transform);

        PrefabLink[] prefabLinks = go.GetComponentsInChildren<PrefabLink>(true);
        foreach (PrefabLink prefabLink in prefabLinks)
            prefabLink.Awake();

        go.SetActive(true);
        go.GetComponent<UIPlotArchDrop>().Bind(go, archDropCard, this);

        this.archDrop = go;
    }


    public void ReleaseArchDrop() {
        this.archDrop = null;
    }


    public void AttachPlot(UnityEngine.GameObject go, int plotIndex, string plotTheme)
    {
        GameObject newGo = Helper.InstantiateDisabled(go, null);

        Helper.SetParentLocal(newGo, transform);
        newGo.transform.localPosition = Vector3.zero;

        PrefabLink[] prefabLinks = newGo.GetComponentsInChildren<PrefabLink>(true);
        foreach (PrefabLink prefabLink in prefabLinks)
            prefabLink.Awake();

        var uiplotbase = newGo.GetComponent<UIPlotBase>();

        uiplotbase.plotIndex = plotIndex;
        uiplotbase.SetPlotTheme(plotTheme);

        this.plotGO = newGo;
    }


    public void ReleasePlot()
    {
        if (plotGO == null)
            return;

        GameObject.Destroy(plotGO);
        plotGO = null;
    }

    /*
        Draw a marker on a cell (for effect range display) 
        this.gameObject needs to be the gameobject in the cell pool
    */
    public void EnableMarker(Color colour)
    {
        MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer) {
            // Renderer.material gives this renderer its own material instance, so the colour
            // affects only this cell.
            meshRenderer.enabled = true; meshRenderer.material.color = colour;
        }
    }

    public void DisableMarker()
    {
        MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer) {
            meshRenderer.enabled = false;
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    /*
        Create a mesh collider based on the shape of the hexagon and ignoring the mesh faces in the hex
        cell gameobject of plane (XZ pane) orientation
    */
    public void CreateCollider()
    {
        UnityEngine.Profiling.Profiler.BeginSample("CreateCell.Collider");
        int layerId = LayerMask.NameToLayer("GridCell");
        Helper.SetLayer(this.gameObject, layerId, false);
        Transform parent = this.gameObject.transform.parent;
        // A collider is only built when the parent carries an ArchGrid. Without one, only the
        // layer changes.
        if (parent) {
            ArchGrid subGrid = parent.GetComponent<ArchGrid>();
            if (subGrid) {
                var colliderThickness = 0.1f;
                var verticalShift = 0f;
                // cellHeight is measured flat side to flat side, and the vertex lies farther out.
                // Example: cellHeight 1 gives 0.5 / 0.866, a radius of about 0.577.
                var cellRadius = subGrid.info.cellHeight / 2 / Mathf.Cos(Mathf.Deg2Rad * 30); // cell height / 2 is to the flat side, but the vertex is the radius (flat side/cos30). This is the radius to the vertex end (gizmo)
                MeshCollider meshCollider = this.gameObject.AddComponent<MeshCollider>();
                if (meshCollider) {
                    Vector3[] vertices = new Vector3[14];
                    // The 72 indices make 24 triangles: 6 on top, 6 underneath and 12 around the
                    // rim. The underside runs in reverse order so its faces point down.
                    int[] triangles = new int[72]{	// 8 Sides * 6 vertices each	eg: side 1 = 0,1,2  0,2,3
                                0,1,2,  0,2,3, 0,3,4, 0,4,5, 0, 5, 6, 0, 6, 1,	// 12 vertices for the top face
                                7,9,8,  7, 10, 9, 7, 11, 10, 7, 12, 11, 7, 13, 12, 7, 8, 13, // 12 for the underside

                                2,1,8, 2,8,9,	// id1-side-up-face      = 1,2,9,8 (c ld1) - face 1-2-8-9
                                3,2,9, 3,9,10,	// id1-side-down-face    = 2,3,10,9
                                4,3,10, 4,10,11,// id1-other-side-up	= 3,4,11,10
                                5,4,11, 5,11,12,// id1 other-down	= 4,5,12,11				
                                6,5,12, 6,12,13,// id6-side-up		= 5,6,12,13
                                1,6, 13,1,13,8	// id6-side-down	= 1,6,13,8 
                        };
                    // Corners sit at -30, 30, 90 and so on. x = r·sin and z = r·cos, so the -30
                    // and 30 corners both have z = 0.866r, which is half the cellHeight. That puts
                    // the flat sides on ±z and the points on ±x.
                    float ang = -30;	// first cell vertex/corner is at -30 degrees		

                    vertices[0] = Vector3.zero;
                    // The underside is a copy of the top, moved down by colliderThickness (0.1),
                    // so the collider is a thin solid slab.
                    vertices[7] = Vector3.zero + Vector3.down* colliderThickness;
                    for (int i = 0; i < 6; i++) {	// create the 6 points around the central point
                        vertices[1 + i] = new Vector3(cellRadius * Mathf.Sin(ang * Mathf.Deg2Rad), verticalShift, cellRadius * Mathf.Cos(ang * Mathf.Deg2Rad));
                        vertices[8 + i] = vertices[1 + i] + Vector3.down* colliderThickness;
                        ang += 60;	// 60 degrees each time
                    }
                    Mesh meshCol = new Mesh();
                    if (meshCol != null) {
                        meshCol.vertices = vertices;
                        meshCol.triangles = triangles;
                    }
                    meshCollider.sharedMesh = meshCol;	// assign the mesh collider: now it should behave tjust as we expect when mouse controls etc are used
                }
            }
        }
        UnityEngine.Profiling.Profiler.EndSample();
    }

    public void OnClick()
    {
        // Input is only forwarded while an offer or notice is attached. Otherwise clicks are
        // ignored.
        if (this.PlotAvailableGO != null) {
            this.PlotAvailableGO.GetComponent<UIPlotBase>().OnClick();
        }
    }

    public void OnRelease()
    {
        if(this.PlotAvailableGO != null) {
            this.PlotAvailableGO.GetComponent<UIPlotBase>().OnRelease();
        }
    }

    public void OnLeave()
    {
        if(this.PlotAvailableGO != null) {
            this.PlotAvailableGO.GetComponent<UIPlotBase>().OnLeave();
        }
    }

    public static ArchGridCell GetFromGameObject(GameObject gameObject)
    {
        if (!gameObject)
            return null;

        Transform tr = gameObject.transform;
        ArchGridCell cell = null;

        // This checks the object itself first, then each parent. It returns the nearest cell, or
        // null.
        while (tr) {
            cell = tr.GetComponent<ArchGridCell>();
            if (cell)
                break;

            tr = tr.parent;
        }
        return (cell);
    }

    public bool            HasBoughtNeighbour()
    {
        for (int i = 0; i < 6; ++i) 
        {
            GridLocation    nei_loc = location.GetNeighbour(i);
            ArchGridCell    nei = Parent.Cell(nei_loc);

            if (nei != null) 
            {
                // This is an exact match on the whole flags value, not a bit test. Neighbours off
                // the grid come back null and are skipped. Parent must be set before calling.
                if (nei.flags == (int) FlagsType.bought
                    || nei.flags == (int) FlagsType.fakebought)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool operator ==(ArchGridCell  a, ArchGridCell  b)
    {
        // Unity's bool test treats destroyed cells as null here.
        if (!a && !b) // Both null
            return true;

        if (!a || !b) return false; // ltd of the two is null
        // Cells are equal by Location alone, so cells in different grids with the same row and
        // column compare equal.
        return (a.Location == b.Location);
    }

    public static bool operator !=(ArchGridCell a, ArchGridCell b)
    {
        if (!a && !b) // Both null
            return false;

        if (!a || !b) return true; // ltd of the two is null

        return !(a.Location == b.Location);
    }
}
