using UnityEngine;

/// <summary>
/// Drives a liquid gauge by clipping an instanced fill material at the wobbling display level for
/// the elixir commodity.
/// </summary>
public class StorageLevel_Gloop : StorageLevel
{
    public GameObject ClippedFillObject;
    private Material fillMaterial;

    private void Start()
    {
        if (ClippedFillObject == null)
            return;

        MeshRenderer mr = ClippedFillObject.GetComponent<MeshRenderer>();
        // Reading .material creates a per-renderer copy, so clipping this gauge does not change
        // other objects; the copy is destroyed in OnDestroy.
        fillMaterial = mr.material;
        mr.sharedMaterial = fillMaterial;
    }

    private void OnDestroy()
    {
        if (fillMaterial != null)
        {
            Destroy(fillMaterial);
            fillMaterial = null;
        }
    }

    protected override void Update()
    {
        // Without a fill object the base update is skipped as well, so the level stops easing.
        if (ClippedFillObject == null)
            return;

        base.Update();

        float dispLvl = DisplayStorageLevel();
        fillMaterial.SetFloat("_ClipY", dispLvl);
    }

    protected override string Commodity()
    {
        return "commodityElixir";
    }
}
