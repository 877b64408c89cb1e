using UnityEngine;

/// <summary>
/// An object made by an IGameAssetFactory: its root, the animator driving it and its renderers.
/// </summary>
public interface IGameAssetInstance
{
    GameObject GameObject();

    Animator Animator();

    Renderer[] Renderers();

    void Show(bool state);
}
