/*
 * Loads the dialog scene group if needed, then fills up to eight pack buttons with the purchasable
 * store items, plus a free gems button and a close button. The showOffers flag, stored per invoke,
 * picks the quantity shown and is passed to the purchase manager before a request, so display and
 * purchase agree. A pack button's UserData is its slot index, which also indexes shownItems, so
 * slots and items line up by position. A purchase runs under a wait dialog that OnPurchaseComplete
 * dismisses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gem shop: one panel per store product with the gems it gives (the offer quantity when
/// offers are shown), its price, and the most popular and best value tags the meta constants put on
/// two of them. Buying goes through the purchase manager; the store answers and the dialog reports
/// a failure.
/// </summary>
public sealed class ModalShopDialog : ModalDialogBase
{
	/// <summary>
	/// Number of pack slots looked up; available items beyond it get no button.
	/// </summary>
	private static readonly int maxPacks = 8;

	private XUIButton buttonClose = new XUIButton();

	private XUIButton buttonFreeGems = new XUIButton();

	private XUIButton[] buttonPacks = new XUIButton[maxPacks];

	/// <summary>
	/// Filtered items the pack slots index into; rebuilt on each invoke.
	/// </summary>
	private List<IAPManager.IapItem> shownItems = new List<IAPManager.IapItem>();

	private bool showOffers;

	private bool bound;

	public static void InvokeAsync(bool showOffers)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(showOffers));
	}

	private static IEnumerator InvokeAsyncI(bool showOffers)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalShopDialog dialog = ModalDialogBase.FindDialogObject<ModalShopDialog>("UIRoot:ShopDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(showOffers);
		}
	}

	private void Bind()
	{
		if (bound)
		{
			return;
		}
		bound = true;
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		buttonFreeGems.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: FreeGems"), OnClickFreeGems);
		for (int i = 0; i < maxPacks; i++)
		{
			UIButton uiButton = Helper.FindInChildren<UIButton>(gameObject, "Button: Pack_" + i.ToString());
			if (uiButton != null)
			{
				buttonPacks[i] = new XUIButton();
				buttonPacks[i].Bind(uiButton, OnClickPack);
				// The slot index is stored on the button so the shared click handler knows which
				// pack was chosen.
				uiButton.UserData = i;
			}
		}
	}

	private void InvokeDialog(bool showOffers)
	{
		this.showOffers = showOffers;
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SA_VisitShop();
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(AnalyticsDataManager.gamePoints_uiDialog_Shop);
		// The gem quantities come from the meta constants, with the offer factor, before listing.
		MonoSingletonAuto<PurchaseManager>.Instance.UpdateIapQuantities();
		shownItems.Clear();
		List<IAPManager.IapItem> items = MonoSingletonAuto<IAPManager>.Instance.IapItems;
		if (items != null)
		{
			// Only items marked available are listed, so slot i holds the i-th available item, not
			// the i-th item overall.
			shownItems.AddRange(items.FindAll(x => x.AvailableToPurchase));
		}
		for (int i = 0; i < maxPacks; i++)
		{
			if (buttonPacks[i] == null)
			{
				continue;
			}
			bool shown = i < shownItems.Count;
			buttonPacks[i].SetVisibility(shown ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
			if (shown)
			{
				PopulatePack(i, shownItems[i]);
				buttonPacks[i].InstallEventHandlers();
			}
		}
		// The free gems quest, once won, is collected here.
		bool freeGems = UIFreeGemsInfo.GetIsVisible() && UIFreeGemsInfo.GetIsComplete();
		buttonFreeGems.SetVisibility(freeGems ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (freeGems)
		{
			buttonFreeGems.SetText(TextManager.Msg("SHOP_FreeGems_ButtonText").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(UIFreeGemsInfo.GetRewardGems())));
			buttonFreeGems.InstallEventHandlers();
		}
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void PopulatePack(int index, IAPManager.IapItem item)
	{
		UIButton uiButton = buttonPacks[index].GetUIButton();
		int quantity = showOffers ? item.OfferQuantity : item.Quantity;
		Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock: Quantity").Text = MenuMode_Helpers.FormatNumber(quantity);
		string iso;
		string symbol;
		// Without store info the price is 0.00. With info but no currency code the fallback is the
		// bare number, e.g. "4.99"; otherwise it is "4.99 USD". That fallback goes to FormatPrice.
		float price = (item.ItemInfo != null) ? (float)item.ItemInfo.localizedPrice : 0f;
		string currency = (item.ItemInfo != null) ? item.ItemInfo.isoCurrencyCode : string.Empty;
		string formatted = string.IsNullOrEmpty(currency) ? price.ToString("0.00") : string.Format("{0} {1}", price.ToString("0.00"), currency);
		Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock: Price").Text = MonoSingletonAuto<LanguageManager>.Instance.FormatPrice(currency, price, formatted, out iso, out symbol);
		MetaConsts consts = MetaConstsManager.metaConsts;
		UIElement popular = Helper.FindInChildren<UIElement>(uiButton, "Grid: MostPopular");
		if (popular != null)
		{
			// The constants hold a slot index for each tag, so buttonMostPopular 2 tags the third
			// shown pack; null constants show neither tag.
			popular.Visibility = (consts != null && consts.buttonMostPopular == index) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		}
		UIElement bestValue = Helper.FindInChildren<UIElement>(uiButton, "Grid: BestValue");
		if (bestValue != null)
		{
			bestValue.Visibility = (consts != null && consts.buttonBestValue == index) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		}
	}

	private void OnClickFreeGems(UIControl uiControl)
	{
		// The button is unhooked and hidden at once, so a second tap can't start another
		// collection while the server answers.
		buttonFreeGems.RemoveEventHandlers();
		buttonFreeGems.SetVisibility(UIElement.VisibilityType.Collapsed);
		UIHelper.ShowServerWaitDialog();
		RewardCardHelper rewardCardHelper = new RewardCardHelper();
		// The snapshot is taken before collecting; afterwards the helper gathers the cards to
		// show, and a reward dialog opens only when there is at least one.
		MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
		UIFreeGemsInfo.CollectReward(delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				// On error the server error handler takes over and no reward dialog opens.
				ServerErrorHandler.ProcessServerError();
				return;
			}
			List<MetaCard> rewardCards = rewardCardHelper.GatherRewards();
			if (rewardCards.Count > 0)
			{
				ModalCardRewardDialog.InvokeAsync_Generic(rewardCards, MenuMode_Helpers.CheckCardLimits);
			}
		});
	}

	private void OnClickPack(UIControl uiControl)
	{
		int index = ((UIButton)uiControl).UserData;
		// Drops clicks from a slot past the filtered list.
		if (index < 0 || index >= shownItems.Count)
		{
			return;
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		UIHelper.ShowServerWaitDialog();
		// Offer mode is passed as 1 and normal as 0, matching the quantity shown on the pack.
		MonoSingletonAuto<PurchaseManager>.Instance.PrepareToPurchase(showOffers ? 1 : 0);
		MonoSingletonAuto<PurchaseManager>.Instance.RequestPurchase(shownItems[index], OnPurchaseComplete);
	}

	/// <summary>
	/// A completed purchase closes the shop; a cancelled one leaves it open; any other answer is
	/// reported.
	/// </summary>
	private void OnPurchaseComplete(PurchaseManager.PurchaseErrorCodes errorCode, string errorText)
	{
		UIHelper.DismissServerWaitDialog();
		if (errorCode == PurchaseManager.PurchaseErrorCodes.Completed)
		{
			DismissDialog();
			return;
		}
		if (errorCode == PurchaseManager.PurchaseErrorCodes.Cancelled)
		{
			return;
		}
		ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
		if (dialog != null)
		{
			// The failure dialog has no handlers and dismisses on either button; its prompt shows
			// the error code's enum name.
			dialog.SetActionHandler(null, true);
			dialog.SetCloseHandler(null, true);
			dialog.InvokeDialog(TextManager.Msg("SHOP_PurchaseFailed_Title"), TextManager.Msg("SHOP_PurchaseFailed_Prompt").Replace("<VALUE>", errorCode.ToString()), TextManager.Msg("SHOP_PurchaseFailed_ButtonText"), null, Layers.User_UIBluescreen);
		}
	}

	private void DismissDialog()
	{
		// Does nothing once hidden, so a late purchase answer or a repeated back press is
		// harmless.
		if (!IsDialogShown())
		{
			return;
		}
		buttonClose.RemoveEventHandlers();
		buttonFreeGems.RemoveEventHandlers();
		foreach (XUIButton button in buttonPacks)
		{
			if (button != null)
			{
				button.RemoveEventHandlers();
			}
		}
		ShowDialog(false, true, true);
	}

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}

	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}
}
