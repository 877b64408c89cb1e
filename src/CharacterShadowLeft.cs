/*
 * Feeds this object's position and radius into the shadow plane's material as its left-side
 * values. Init writes the radius once, and each Update then pushes the current centre.
 */
using UnityEngine;

[AddComponentMenu("Character/Effects/CharacterShadowLeft")]
public sealed class CharacterShadowLeft : MonoBehaviour 
{
    public GameObject ShadowPlane = null;
    public float objectRadius = 1.0f;

    private Material sarMaterial;

    void Start() 
	{
        Init();
    }

    public void Init()
    {
        if (ShadowPlane != null)
        {
            sarMaterial = ShadowPlane.GetComponent<Renderer>().material;
            sarMaterial.SetFloat("_RadiusLeft", objectRadius);
        }
    }

    void Update() 
	{
        if (sarMaterial != null)
        {
            Vector3 oPos = transform.position;
            // The centre sits 0.1 units above the pivot, so a pivot at y 0 is sent as y 0.1.
            Vector3 oCenter = new Vector3(oPos.x, oPos.y + 0.1f, oPos.z);

            sarMaterial.SetVector("_CenterLeft", oCenter);
        }
    }
}
