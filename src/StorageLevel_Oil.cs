using UnityEngine;

/// <summary>
/// Shows oil storage two ways: a clipped fill material at the wobbling display level, and a dial
/// rotated by the raw level. The fill material is instanced in Start and destroyed in OnDestroy.
/// </summary>
public class StorageLevel_Oil : StorageLevel
{
    public GameObject ClippedFillObject;
    public GameObject Dial;

    private Material fillMaterial;

    private void Start()
    {
        if (ClippedFillObject == null)
            return;

        MeshRenderer mr = ClippedFillObject.GetComponent<MeshRenderer>();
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
        // The base update runs first, so the level keeps easing even when the visuals are missing.
        base.Update();
        
        if (ClippedFillObject == null || Dial == null)
            return;
        
        // The display level is floored at 0.01 before it is applied to the clip.
        float dispLvl = Mathf.Max(0.01f, DisplayStorageLevel());
        float rawLvl = RawStorageLevel();

        // Maps the raw level across a half turn: 0 gives -90 degrees, 0.5 gives 0, and 1 gives 90.
        float z = 180f * rawLvl - 90f;

        fillMaterial.SetFloat("_ClipY", dispLvl);
        Dial.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, z));
    }

    protected override string Commodity()
    {
        return "commodityOil";
    }
}
