/*
 * Exposes a spawned prefab as an IGameAssetInstance, toggling visibility and shadow settings
 * across every renderer in its hierarchy.
 */
using UnityEngine;

public class PrefabInstance : MonoBehaviour, IGameAssetInstance
{
    private Renderer[] myRenderers;

    public void Show(bool state)
    {
        foreach (Renderer r in Renderers())
        {
            r.enabled = state;
        }
    }

    public Animator Animator()
    {
        return null;
    }

    public GameObject GameObject()
    {
        return gameObject;
    }

    public Renderer[] Renderers()
    {
        if (myRenderers == null)
        {
            // Cached on first call, inactive children included; renderers added to the hierarchy
            // later are not picked up.
            myRenderers = base.GetComponentsInChildren<Renderer>(true);
        }
        return myRenderers;
    }

    public void SetShadowCastReceive(bool cast, bool receive)
    {
        foreach (Renderer r in Renderers())
        {
            r.castShadows = cast;
            r.receiveShadows = receive;
        }
    }
}
