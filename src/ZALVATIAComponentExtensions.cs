/*
 * Finds the first IGameAssetInstance on the component's object or its children, returning null
 * when there is none.
 */
using UnityEngine;

public static class ZALVATIAComponentExtensions
{
    public static IGameAssetInstance AssetInstance(this MonoBehaviour comp)
    {
        return (IGameAssetInstance)comp.GetComponentInChildren(typeof(IGameAssetInstance));
    }
}
