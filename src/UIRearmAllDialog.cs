/*
 * Offers one action that reloads every reload-type building on the island that is not at full
 * ammo. Show instantiates the dialog from a prefab when none exists, keeps it in a static field
 * and populates it; Hide deactivates and destroys it. Populate collects the building IDs and turns
 * their combined reload costs into one row per commodity. Rearm either proceeds directly or first
 * offers to buy the missing commodities, then a coroutine attaches each building's assigned
 * attribute, one server request at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class UIRearmAllDialog : MonoBehaviour
{
	/// <summary>
	/// The live dialog object. It is null after Hide, so the next Show creates a new instance.
	/// </summary>
	private static GameObject dialog = null;

	public UITextBlock textBlockTitle;
	public UITextBlock textBlockButton;
	public UIStackPanel stackPanelCommodity;

	private MetaID buildingCard;
	/// <summary>
	/// Building IDs collected by Populate. RearmAll_Async sends one attach request per entry.
	/// </summary>
	private List<MetaID> reloadCards = new List<MetaID>();

	private List<string> reloadCommodityList;
	private Dictionary<string, int> reloadCommodityMap;

	private XUIButton buttonCancel = new XUIButton();
	private XUIPurchaseButton buttonRearm = new XUIPurchaseButton();

	//-------------------------------------------------------------------------

	public static void Show(MetaID cardID)
	{
		if (!dialog)
		{
			dialog = Instantiate(MonoSingleton<UIGame>.Instance.prefabDialogRearmAll);
		}

		if (dialog)
		{
			UIRearmAllDialog uiRearmAllDialog = dialog.GetComponent<UIRearmAllDialog>();
			uiRearmAllDialog.Populate(cardID);
			dialog.SetActive(true);
		}
	}

	public static void Hide()
	{
		if (dialog)
		{
			dialog.SetActive(false);
			Destroy(dialog);
			dialog = null;
		}
	}

	//-------------------------------------------------------------------------

	private void Populate(MetaID cardID)
	{
		MetaCard[] islandBuildings = MissionManager.GetIslandCards().Cards("building");
		List<string> reloadCommodityListRaw = new List<string>();

		foreach (MetaCard card in islandBuildings)
		{
			if (card.BuildingIsReloadType() == false) continue;
			if (card.HasFullAmmo() == true) continue;

			reloadCards.Add(card.IID);
			reloadCommodityListRaw.AddRange(card.ScaledReloadCosts());
		}

		// Both forms are merged from the raw cost strings of all selected buildings. The list
		// feeds the purchase checks in OnRearm, and the map drives the commodity rows.
		reloadCommodityList = MonoSingletonAuto<CardDefinitionManager>.Instance.MergeCommoditiesList(reloadCommodityListRaw);
		reloadCommodityMap = MonoSingletonAuto<CardDefinitionManager>.Instance.MergeCommoditiesMap(reloadCommodityListRaw);

		foreach (KeyValuePair<string, int> keyValuePair in reloadCommodityMap)
		{
			GameObject go = Instantiate(MonoSingleton<UIGame>.Instance.prefabCurrencyAmountLarge);
			UIElement element = go.GetComponent<UIElement>();

			PopulateCommodity(element, keyValuePair.Key, keyValuePair.Value);

			stackPanelCommodity.AddChild(element);
		}

		textBlockButton.Text = TextManager.Msg("DEFENCES_Reload");

		buttonCancel.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Cancel"), OnCancel, XUIButton.StateType.AnimateBorderColours);
		buttonCancel.InstallEventHandlers();

		buttonRearm.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Rearm"), OnRearm, false, false);
		buttonRearm.AddButtonHandlers();
	}

	private void PopulateCommodity(UIElement element, string commodity, int value)
	{
		UITextBlock uiTextBlock = Helper.FindInChildren<UITextBlock>(element, "TextBlock:Amount");
		if (uiTextBlock)
		{
			uiTextBlock.Text = string.Format("{0:n0}", value);
		}

		UIImage uiImage = Helper.FindInChildren<UIImage>(element, "Image:Currency");
		if (uiImage)
		{
			uiImage.AtlasSprite = commodity;
		}
	}

	//-------------------------------------------------------------------------

	private void OnDestroy()
	{
		buttonCancel.RemoveEventHandlers();
		buttonRearm.RemoveButtonHandlers();
	}

	//-------------------------------------------------------------------------

	private void OnCancel(UIControl control)
	{
		Hide();
	}

	private void OnRearm(UIControl ctrl)
	{
		List<string> missingCommodityList = MonoSingletonAuto<CardDefinitionManager>.Instance.MissingCommoditiesList(reloadCommodityList);
		int hardCost = MonoSingletonAuto<CardDefinitionManager>.Instance.MissingCommoditiesToHard(reloadCommodityList);
		// If any commodity is missing, a purchase dialog quotes the gem cost. DoRearm runs after a
		// successful purchase, and closing that dialog hides this one.
		if (missingCommodityList.Count > 0)
		{
			ModalPurchaseResourceDialog fillDialog = ModalPurchaseResourceDialog.FetchDialog();
			fillDialog.SetActionHandler(DoRearm, true);
			fillDialog.SetCloseHandler(OnCancel, true);
			fillDialog.InvokeDialog(missingCommodityList, string.Format("{0}:{1}", "commodityGem", hardCost));
		}
		else
		{
			DoRearm(ctrl);
		}
	}

	private void DoRearm(UIControl ctrl)
	{
		// The coroutine is hosted on MenuController, so it keeps running after Hide destroys this
		// object.
		MonoSingleton<MenuController>.Instance.StartCoroutine(RearmAll_Async());
	}

	private IEnumerator RearmAll_Async()
	{
		UIHelper.ShowServerWaitDialog(-1);
		// Requests are sent one after another, each waiting for the previous callback. The first
		// error stops the loop, and buildings already rearmed stay rearmed.
		foreach (MetaID id in reloadCards)
		{
			MetaCard card = MissionManager.GetIslandCards().Card(id);
			string attr = card.AssignedAttribute();

			bool done = false;
			bool error = false;
			MonoSingletonAuto<ProfileManager>.Instance.RequestAttachConsumable(id, new string[] { attr }, delegate(bool err)
			{
				done = true;
				error = err;
			});

			while (!done) yield return null;
			if (error)
			{
				UIHelper.DismissServerWaitDialog();
				ServerErrorHandler.ProcessServerError();
				Hide();
				yield break;
			}
		}

		UIHelper.DismissServerWaitDialog();
		Hide();
	}
}
