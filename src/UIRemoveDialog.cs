/*
 * Runs a modal dialog that removes the placement card on the currently selected grid cell, shown
 * and hidden through static methods that manage a single shared instance. Show creates the
 * instance from a prefab and fades and scales it in; Awake finds the card on the selected cell,
 * wires up the buttons and shows the price from the card definition's levelUpCost entries. On
 * Remove the dialog checks builders first and then resources. It either sends the server request
 * at once, hands off to the builders dialog and then retries, or opens a purchase dialog priced in
 * gems for the shortfall.
 */
using ZALVATIA;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class UIRemoveDialog : MonoBehaviour
{
	/// <summary>
	/// Resolved once in Awake from the grid cell selected at that moment, so later changes to the
	/// selection don't affect this dialog.
	/// </summary>
	private MetaID selectedCardID;
	private UIButton buttonCloseDialog;
	private static Dictionary<string, int> resourcesCost;
	private static ServerDataManager.ServerResponseDel callbackCommitLevelUp;
	private XUIButton buttonCancel = new XUIButton();
	private XUIButton buttonRemove = new XUIButton();
	/// <summary>
	/// The one live dialog instance, shared by all static methods; null when none exists.
	/// </summary>
	private static GameObject dialog = null;

	/// <summary>
	/// Looked up again on every access, so it reflects the current profile state and depends on
	/// selectedCardID having been set in Awake.
	/// </summary>
	public MetaCard SelectedCard
	{
		get
		{
			return MonoSingletonAuto<ProfileManager>.Instance.FindCard(selectedCardID);
		}
	}

	public static void Show()
	{
		// Reuses an existing instance; a new one is only instantiated from the prefab when none is
		// alive.
		if (!dialog)
		{
			dialog = Instantiate<GameObject>(MonoSingleton<UIGame>.Instance.prefabDialogRemove);
		}
		if (dialog)
		{
			dialog.SetActive(true);
			UIBorder border = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
			if (border)
			{
				UIFader borderFader = Helper.GetOrAddComponent<UIFader>(border);
				if (borderFader)
				{
					borderFader.SetMode(UIFader.Mode.UISingle);
					// The background fades in over 0.5 s, while the grid below fades and scales in
					// over 0.15 s.
					borderFader.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.5f, 0f);
				}
			}
			UIGrid grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
			if (grid != null)
			{
				UIFader gridFader = Helper.GetOrAddComponent<UIFader>(grid);
				if (gridFader)
				{
					gridFader.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.15f, 0f);
				}
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(grid);
				if (scaler)
				{
					scaler.BeginScaleIn(0.15f, 0f);
				}
			}
		}
	}

	/// <summary>
	/// The dialog is destroyed and onComplete runs only from the border fader's completion
	/// callback, so if the border or its fader isn't found, the dialog stays alive and onComplete
	/// is never called.
	/// </summary>
	public static void Hide(Action onComplete = null)
	{
		if (dialog)
		{
			UIBorder border = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
			if (border)
			{
				UIFader borderFader = Helper.GetOrAddComponent<UIFader>(border);
				if (borderFader)
				{
					borderFader.SetMode(UIFader.Mode.UISingle);
					borderFader.OnComplete(() =>
					{
						dialog.SetActive(false);
						Destroy(dialog);
						dialog = null;
						if (onComplete != null)
						{
							onComplete();
						}
					});
					// The 0.5 s border fade outlasts the 0.15 s grid animation, so the grid has
					// finished before the object is destroyed.
					borderFader.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.5f, 0f);
				}
			}
			UIGrid grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
			if (grid != null)
			{
				UIFader gridFader = Helper.GetOrAddComponent<UIFader>(grid);
				if (gridFader)
				{
					gridFader.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.15f, 0f);
				}
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(grid);
				if (scaler)
				{
					scaler.BeginScaleOut(0.15f, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Returns true only while an instance exists and is active in the hierarchy.
	/// </summary>
	public static bool IsShowing()
	{
		return dialog != null && dialog.activeInHierarchy;
	}

	private void Awake()
	{
		// The selected cell must hold a placement card here, because the result is dereferenced
		// for its IID without a null check.
		selectedCardID = MonoSingletonAuto<ProfileManager>.Instance.GetPlacementCardAtLocation(MonoSingleton<UIGame>.Instance.SelectedGridCell.Location, null).IID;
		buttonCancel.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Cancel"), OnCancel, XUIButton.StateType.AnimateBorderColours);
		buttonCancel.InstallEventHandlers();
		buttonRemove.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Remove"), OnRemove, XUIButton.StateType.AnimateBorderColours);
		buttonRemove.InstallEventHandlers();
		UIStackPanel rewardsPanel = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel:Rewards");
		if (rewardsPanel != null)
		{
			// Destroys the first child repeatedly until the panel is empty.
			while (rewardsPanel.Children.Count > 0)
			{
				rewardsPanel.DestroyChild(rewardsPanel.Children[0]);
			}
			PlacementCardDefinition definition = PlacementCardDefinition.Definition(SelectedCard);
			if (definition != null)
			{
				string[] costs = definition.levelUpCost;
				int amount = 0;
				string commodity = string.Empty;
				UIImage commodityImage = Helper.FindInChildren<UIImage>(buttonRemove.GetUIButton(), "Image:Commodity");
				UITextBlock costText = Helper.FindInChildren<UITextBlock>(buttonRemove.GetUIButton(), "TextBlock:Cost");
				// Only the first cost entry is displayed; it must have the form "commodity:amount"
				// with an integer amount, or Split/int.Parse throws. For example,
				// "commodityGold:500" shows 500 with the commodityGold sprite.
				if (costs != null && costs.Length > 0)
				{
					string[] parts = costs[0].Split(new char[] { ':' });
					commodity = parts[0];
					amount = int.Parse(parts[1]);
				}
				// No cost entries, or an amount of 0 or less, shows the localized "free" text and
				// collapses the commodity icon.
				if (amount > 0)
				{
					if (costText)
					{
						costText.Text = MenuMode_Helpers.FormatNumber(amount);
					}
					if (commodityImage)
					{
						commodityImage.Visibility = UIElement.VisibilityType.Visible;
						commodityImage.AtlasSprite = commodity;
					}
				}
				else
				{
					if (costText)
					{
						costText.Text = TextManager.Msg("commodityValueFree");
					}
					if (commodityImage)
					{
						commodityImage.Visibility = UIElement.VisibilityType.Collapsed;
					}
				}
			}
		}
	}

	private void OnDestroy()
	{
		buttonCancel.RemoveEventHandlers();
		buttonRemove.RemoveEventHandlers();
	}

	private void OnCancel(UIControl control)
	{
		Hide(null);
	}

	private void OnAndroidBackButton()
	{
		// OnCancel ignores its argument.
		OnCancel(buttonCloseDialog);
	}

	private void OnRemove(UIControl control)
	{
		bool hideDialog = true;
		// When the dialog isn't kept open for the builders hand-off, it hides at the end whether
		// the request was sent or the purchase dialog was opened.
		switch (CanRemove())
		{
		case ResourceErrorType.None:
			Remove(control);
			break;
		case ResourceErrorType.InsufficientBuilders:
			hideDialog = false;
			// Hides first and opens the builders dialog only after the hide animation completes;
			// that dialog's callback calls OnRemove again, which re-runs all checks.
			Hide(() =>
			{
				UIBuildersDialog.Show(true, unused => OnRemove(control), null);
			});
			break;
		case ResourceErrorType.InsufficientFunds:
		{
			PlacementCardDefinition definition = PlacementCardDefinition.Definition(SelectedCard);
			if (definition != null)
			{
				ModalPurchaseResourceDialog purchaseDialog = ModalPurchaseResourceDialog.FetchDialog();
				if (purchaseDialog != null)
				{
					List<CommodityAmount> removalCost = GetRemovalCost();
					List<string> missing = new List<string>();
					int hardCost = 0;
					foreach (CommodityAmount cost in removalCost)
					{
						// Shortfall is cost minus holding, floored at 0. For example, cost 500
						// gold with 300 held gives 200, adds "commodityGold:200" and converts 200
						// gold to gems.
						int shortfall = Mathf.Max(0, cost.Amount - MonoSingletonAuto<ProfileManager>.Instance.Commodity(cost.Commodity));
						if (shortfall > 0)
						{
							missing.Add(string.Format("{0}:{1}", cost.Commodity, shortfall));
							switch (cost.Commodity)
							{
							case "commodityGold":
								hardCost += MetaConstsManager.GoldToHard(shortfall);
								break;
							case "commodityOil":
								hardCost += MetaConstsManager.OilToHard(shortfall);
								break;
							case "commodityElixir":
								hardCost += MetaConstsManager.ElixirToHard(shortfall);
								// Any other commodity is still listed as missing but adds nothing
								// to the gem price.
								break;
							}
						}
					}
					// Buying the missing resources goes straight to Remove without re-checking
					// builders; closing the purchase dialog calls OnCancel.
					purchaseDialog.SetActionHandler(Remove, true);
					purchaseDialog.SetCloseHandler(OnCancel, true);
					purchaseDialog.InvokeDialog(missing, string.Format("commodityGem:{0}", hardCost));
				}
			}
			break;
		}
		}
		if (hideDialog)
		{
			Hide(null);
		}
	}

	private void Remove(UIControl control)
	{
		// The wait dialog stays up until the server callback dismisses it, on both success and
		// error.
		UIHelper.ShowServerWaitDialog(0.06666667f);
		// Sends a level-up request for the selected card with a count of 1; on success the context
		// panel is refreshed to show the new state.
		MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(selectedCardID, 1, false, errorOccured =>
		{
			UIHelper.DismissServerWaitDialog();
			if (errorOccured)
			{
				ServerErrorHandler.ProcessServerError();
			}
			else
			{
				MonoSingleton<UIContextPanel>.Instance.Refresh();
			}
		});
	}

	/// <summary>
	/// Builders are checked before funds, so a player short on both is first sent to the builders
	/// dialog.
	/// </summary>
	private ResourceErrorType CanRemove()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.BuildersAvailable() < 1)
		{
			return ResourceErrorType.InsufficientBuilders;
		}
		if (!CanAffordToRemove())
		{
			return ResourceErrorType.InsufficientFunds;
		}
		return ResourceErrorType.None;
	}

	/// <summary>
	/// Returns false as soon as any required amount exceeds the held amount; an empty cost list
	/// counts as affordable.
	/// </summary>
	private bool CanAffordToRemove()
	{
		List<CommodityAmount> removalCost = GetRemovalCost();
		for (int i = 0; i < removalCost.Count; i++)
		{
			if (removalCost[i].Amount > MonoSingletonAuto<ProfileManager>.Instance.Commodity(removalCost[i].Commodity))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Parses every levelUpCost entry, not just the first. Entries that don't split into exactly
	/// two parts, or whose amount isn't an integer, are skipped rather than throwing as in Awake. A
	/// missing definition or cost array yields an empty list.
	/// </summary>
	private List<CommodityAmount> GetRemovalCost()
	{
		List<CommodityAmount> result = new List<CommodityAmount>();
		PlacementCardDefinition definition = PlacementCardDefinition.Definition(SelectedCard);
		if (definition != null && definition.levelUpCost != null)
		{
			for (int i = 0; i < definition.levelUpCost.Length; i++)
			{
				string[] parts = definition.levelUpCost[i].Split(new char[] { ':' });
				if (parts.Length == 2)
				{
					string commodity = parts[0];
					int amount = 0;
					if (int.TryParse(parts[1], out amount))
					{
						result.Add(new CommodityAmount(commodity, amount));
					}
				}
			}
		}
		return result;
	}
}
