/*
 * Walks this object and all its children once at Start. Each renderer stops casting shadows and
 * receives them only on the "ShadowReceive" layer. Any shared material whose "_Cube" texture is
 * named "CUB_MainEnv" gets the assigned cubemap instead.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////////////////////////
// SwapCubemaps:
// Swaps the cubemap on materials, to use the one set in the component
/////////////////////////////////////////////////////////////////////////////////////////////////

public sealed class SwapCubemaps : MonoBehaviour
{
    public Cubemap cubemap;
    void SwapCubemapsI(GameObject go)
    {
        Renderer rendererComp = go.GetComponent<Renderer>();
        if (rendererComp != null)
        {
            rendererComp.castShadows = false;

            if (go.layer == LayerMask.NameToLayer("ShadowReceive"))
            {
                rendererComp.receiveShadows = true;
            }
            else
            {
                rendererComp.receiveShadows = false;
            }

            if (this.cubemap != null)
            {
                // Changing sharedMaterials changes the material assets themselves, so every
                // renderer using them picks up the new cubemap.
                for (int i = 0; i < rendererComp.sharedMaterials.Length; i++)
                {
                    Material shaderMat = rendererComp.sharedMaterials[i];
                    if (shaderMat && shaderMat.HasProperty("_Cube"))
                    {
                        Texture texture = shaderMat.GetTexture("_Cube");
                        // Only textures with this name are replaced; other cubemaps are left
                        // alone.
                        if (texture && texture.name == "CUB_MainEnv")
                        {
                            shaderMat.SetTexture("_Cube", cubemap);
                        }
                    }
                }
            }
        }

        // Recursion covers the whole hierarchy, including inactive children, which the Transform
        // enumerator still lists.
        foreach (Transform child in go.transform)
        {
            SwapCubemapsI(child.gameObject);
        }
    }

    void Start()
    {
        GameObject go = this.gameObject;
        SwapCubemapsI(go);
    }
}
