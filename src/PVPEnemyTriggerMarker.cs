/*
 * Marks one cell in a grid of enemy trigger positions, Cols wide. InitialiseMarker takes the view
 * camera and tests the marker's horizontal screen position, setting NotVisible when it falls
 * within the tolerance of either side. It then registers with the marker manager, computes a
 * row-major Index, and turns CalculateFromColumn into a left or right entry. On destroy the marker
 * removes itself, but only while the manager instance is valid.
 */
using UnityEngine;

public class PVPEnemyTriggerMarker : MonoBehaviour
{
    public enum EntryDirection
    {
        CalculateFromColumn,
        FromLeft,
        FromRight,
        PopUp
    };

    public enum MarkerStatus
    {
        Obstacle = -1,
        Available,
        Used,
        Unavailable,
        NotVisible,
    };

    public enum Usage
    {
        Normal = 0,
        Melee,
        Ranged,
        MidRange,
    }

    static public int Cols = 7;
    public int Index = -1;
    public int Row = -1;
    public int Col = -1;

    public Usage usage;
    public EntryDirection entryDirection;
    public MarkerStatus status;
    public MarkerStatus previousstatus;
    public Vector3 vScreenPos = Vector3.zero;
    public float weight = 1.0f;
    static public float onScreenTolerance = 0.1f;
    static public float nearScreenEdgeTolerance = 0.2f;
    public bool nearScreenEdge = false;
    bool calculatedOffScreen = false;
    public bool gizmoDraw = false;

    void Start()
    {
    }

    public void InitialiseMarker(Camera viewCamera)
    {
        if(!isOnScreen(viewCamera))
        {
            status = previousstatus = MarkerStatus.NotVisible;
        }

        MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.AddMarker(this);
        // Row-major numbering, e.g. Row 2, Col 3 with 7 columns gives 2 * 7 + 3 = 17.
        Index = Row * Cols + Col;

        if (entryDirection == EntryDirection.CalculateFromColumn)
        {
            // Cols / 2 is integer division (3 for 7 columns), so columns 0 to 2 enter from the
            // left and 3 to 6 from the right.
            entryDirection = (Col < Cols / 2) ? EntryDirection.FromLeft : EntryDirection.FromRight;
        }
    }

    bool isOnScreen(Camera viewCamera)
    {
        // Only x is tested; dividing by the screen size turns pixels into a 0 to 1 fraction.
        vScreenPos = viewCamera.WorldToScreenPoint(transform.position);
        vScreenPos.z = 0;

        vScreenPos.x /= Screen.width;
        vScreenPos.y /= Screen.height;

        // With the default tolerances, x = 0.15 is near the edge yet still on screen, while x =
        // 0.05 counts as off screen.
        nearScreenEdge = ((vScreenPos.x < nearScreenEdgeTolerance) || (vScreenPos.x > (1.0f - nearScreenEdgeTolerance)));
        if (vScreenPos.x < onScreenTolerance || vScreenPos.x > (1.0f - onScreenTolerance))
            return false;

        return true;
    }

    void OnDestroy()
    {
        if (MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.ValidInstance())
        {
            MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.RemoveMarker(this);
        }
    }

    void Update()
    {
        // Brings previousstatus up to date with status, one frame after a change.
        if (previousstatus != status)
        {
            previousstatus = status;
        }
    }

}
