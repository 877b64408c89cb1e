/*
 * Picks a random per-axis offset between vOffsetMin and vOffsetMax on reset and on each reload,
 * and on reload writes it into the turret's vTargetOffset.
 */
using UnityEngine;

public class AttackPatternTargetOffset : AttackPattern
{
    public Vector3 vOffsetMin = Vector3.zero;
    public Vector3 vOffsetMax = Vector3.zero;
    public Vector3 vOffset = Vector3.zero;

    protected override void Reset()
    {
        GetNewRandomOffset();
    }

    void GetNewRandomOffset()
    {
        vOffset.x = Random.Range(vOffsetMin.x, vOffsetMax.x);
        vOffset.y = Random.Range(vOffsetMin.y, vOffsetMax.y);
        vOffset.z = Random.Range(vOffsetMin.z, vOffsetMax.z);
    }

    public override void OnReload(TurretController tc)
    {
        GetNewRandomOffset();
        tc.vTargetOffset = vOffset;
    }
}
