/*
 * Extension methods that add a UICanvasDrawer component to a game object and assign the element
 * prefab it draws, plus an offset in the second overload. DestroyCanvasDrawer removes it again by
 * calling the drawer's own Destroy.
 */
using UnityEngine;

public static class UICanvasDrawerHelper
{
    public static UICanvasDrawer AttachCanvasDrawer( this GameObject go, UIElement prefab )
    {
        UICanvasDrawer drawer = go.AddComponent<UICanvasDrawer>();
        if (drawer)
        {
            drawer.Prefab = prefab;
        }
        return drawer;
    }
    public static UICanvasDrawer AttachCanvasDrawer( this GameObject go, UIElement prefab, Vector3 offset)
    {
        UICanvasDrawer drawer = go.AddComponent<UICanvasDrawer>();
        if (drawer)
        {
            drawer.Offset = offset;
            drawer.Prefab = prefab;
        }
        return drawer;
    }

    public static void DestroyCanvasDrawer( this GameObject go )
    {
        UICanvasDrawer drawer = go.GetComponent<UICanvasDrawer>();
        // Does nothing when the object has no drawer.
        if (drawer != null )
            drawer.Destroy();
    }

}
