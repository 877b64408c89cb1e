/*
 * Plot for a chest on the archipelago grid. It keeps the chest card and the grid cell it was bound
 * with. When the plot is released, it plays an opening effect, hides the chest model and passes
 * the card, the cell and itself to the archipelago manager's sell-chest request.
 */
using UnityEngine;

public sealed class UIPlotChest : UIPlotBase
{
	private ArchGridCell cell;

	private MetaCard chestCard;

	private GameObject chestRoot;

	public override void Bind(ArchGrid grid)
	{
		plotTypeString = string.Empty;
		buttonBaseHeight = 0f;
	}

	/// <summary>
	/// The given prefab becomes prefabGO directly, without a copy. "Particle Root" becomes the
	/// effect root for the base collect effects, and "ChestRoot" is the model hidden on release.
	/// </summary>
	public void Bind(GameObject prefab, MetaCard chestCard, ArchGridCell cell)
	{
		if (prefab != null)
		{
			prefabGO = prefab;
		}
		plotTypeString = string.Empty;
		buttonBaseHeight = 0f;
		this.cell = cell;
		this.chestCard = chestCard;
		effectRoot = Helper.FindInChildren(base.gameObject, "Particle Root");
		chestRoot = Helper.FindInChildren(base.gameObject, "ChestRoot");
	}

	/// <summary>
	/// Left empty, so the base press and release scaling leaves the chest's look unchanged.
	/// </summary>
	public override void UpdateRotationScale()
	{
	}

	public override void OnRelease()
	{
		base.OnRelease();
		GameObject obj = ZALVATIA.SceneManager.ObjectPools.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotChestOpenEffect);
		if (obj != null)
		{
			obj.transform.position = base.transform.position;
			Helper.SetLayer(obj, 31, true);
		}
		// The chest model is hidden before the sell request, so it disappears at once whatever the
		// request's outcome.
		chestRoot.gameObject.SetActive(false);
		MonoSingletonAuto<ArchipelagoManager>.Instance.RequestSellChest(chestCard, cell, this);
	}
}
