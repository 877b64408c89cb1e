/*
 * Keeps one CharacterSkinFactoryCache, created with argument 4 on the first SkinFactoryCache call
 * and returned on every later call.
 */
using UnityEngine;

/// <summary>
/// UI Asset Manager.
/// </summary>
public class UIAssetManager : MonoSingleton<UIAssetManager>
{
    private CharacterSkinFactoryCache skinFactoryCache;

    public CharacterSkinFactoryCache SkinFactoryCache()
    {
        if (skinFactoryCache == null)
            skinFactoryCache = new CharacterSkinFactoryCache(4);

        return skinFactoryCache;
    }
}
