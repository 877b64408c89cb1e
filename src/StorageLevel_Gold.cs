using UnityEngine;

/// <summary>
/// Raises the fill object along local Y to twice the eased raw level for gold, with no wobble; a
/// level of 0.5 places it at 1.0.
/// </summary>
public class StorageLevel_Gold : StorageLevel
{
    public GameObject FillObject;

    protected override void Update()
    {
        base.Update();

        if (FillObject == null)
            return;

        Transform t = FillObject.transform;
        float h = RawStorageLevel();
        Vector3 v = new Vector3(t.localPosition.x, h * 2f, t.localPosition.z);
        t.localPosition = v;
    }

    protected override string Commodity()
    {
        return "commodityGold";
    }
}
