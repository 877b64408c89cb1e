/*
 * Plot for a drop on the archipelago grid. It keeps the card and the grid cell it was bound with.
 * When the plot is released, it plays an opening effect, hides its chest model and passes the
 * card, the cell and itself to the archipelago manager's sell request.
 */
using UnityEngine;

public sealed class UIPlotArchDrop : UIPlotBase
{
	private ArchGridCell cell;

	private MetaCard dropSpawnCard;

	private GameObject chestRoot;

	public override void Bind(ArchGrid grid)
	{
		plotTypeString = string.Empty;
		buttonBaseHeight = 0f;
	}

	/// <summary>
	/// The given prefab becomes prefabGO directly, without a copy. "Particle Root" becomes the
	/// effect root that the base collect effects spawn under.
	/// </summary>
	public void Bind(GameObject prefab, MetaCard dropSpawnCard, ArchGridCell cell)
	{
		if (prefab != null)
		{
			prefabGO = prefab;
		}
		plotTypeString = string.Empty;
		buttonBaseHeight = 0f;
		this.cell = cell;
		this.dropSpawnCard = dropSpawnCard;
		effectRoot = Helper.FindInChildren(base.gameObject, "Particle Root");
		chestRoot = Helper.FindInChildren(base.gameObject, "ChestRoot");
	}

	/// <summary>
	/// Left empty, so the base press and release scaling does not change this plot's look.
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
			// Puts the opening effect and all its children on layer 31.
			Helper.SetLayer(obj, 31, true);
		}
		chestRoot.gameObject.SetActive(false);
		MonoSingletonAuto<ArchipelagoManager>.Instance.RequestSellArchDrop(dropSpawnCard, cell, this);
	}
}
