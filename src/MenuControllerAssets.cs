/*
 * Scene-wide singleton holding the shared UI prefab, atlas, font and material containers.
 */
using UnityEngine;

public class MenuControllerAssets : MonoSingleton<MenuControllerAssets>
{
	public UIPrefabContainer uiPrefabs;
	public UIAtlases uiAtlases;
	public UIFontContainer uiFonts;
	public UIMaterialContainer uiMaterials;

}
