/*
 * Keeps a serialized list of named animator controllers and serves lookups from a dictionary built
 * from that list on first use. Both AnimController and WarmUpAnimControllers go through the lazy
 * map, so either can trigger the build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimKeyValuePair
{
    public string key;
    public RuntimeAnimatorController value;

    public AnimKeyValuePair(string name, RuntimeAnimatorController asset)
    {
        key = name;
        value = asset;
    }
}

public class AnimResourceHolder : MonoSingleton<AnimResourceHolder>
{
    public List<AnimKeyValuePair> animControllerData = new List<AnimKeyValuePair>();
    public List<RuntimeAnimatorController> animControllers;
    private Dictionary<string, RuntimeAnimatorController> animControllerMap;
    private bool warmedUp;

    public RuntimeAnimatorController AnimController(string key)
    {
        RuntimeAnimatorController c;

        // Map keys are stored uppercased, so a lookup only matches when the caller passes the key
        // already in uppercase; a missing key yields null.
        if (!AnimControllerMap.TryGetValue(key, out c))
            return null;
            
        return c;
    }

    private Dictionary<string, RuntimeAnimatorController> AnimControllerMap
    {
        get
        {
            if (animControllerMap == null)
            {
                animControllerMap = new Dictionary<string, RuntimeAnimatorController>();

                // Entries with a null controller are skipped, and keys that collide after
                // uppercasing keep the last entry in list order.
                foreach (AnimKeyValuePair kvp in animControllerData)
                {
                    RuntimeAnimatorController val = kvp.value;
                    string key = kvp.key;
                    if (val != null)
                    {
                        animControllerMap[key.ToUpper()] = val;
                    }
                }
            }

            return animControllerMap;
        }
    }

    /// <summary>
    /// Adds one Animator to this object, assigns every mapped controller to it in turn, then
    /// disables it; the warmedUp flag makes later calls return before adding another Animator.
    /// </summary>
    public void WarmUpAnimControllers()
    {
        if (warmedUp)
            return;

        Animator anim = gameObject.AddComponent<Animator>();

        foreach (KeyValuePair<string, RuntimeAnimatorController> kvp in AnimControllerMap)
        {
            anim.runtimeAnimatorController = kvp.Value;
        }

        anim.enabled = false;

        warmedUp = true;
    }
}
