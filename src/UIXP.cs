/*
 * Drives a hero XP bar: fill amount, level number and "current/next" amount text, plus an add
 * button that opens an XP purchase list and a tooltip button. OnEnable snaps the bar to current
 * progress, then each Update polls progress and animates the fill forward with LeanTween, one
 * full-bar tween per level gained. Update and the tween completion callbacks share the tweening
 * flag and currentXPLevel. A purchase goes either to a server item request or, for the ad option,
 * to an ad movie followed by a free-XP request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIXP : MonoBehaviour
{
	private UIImage imageFill;

	private UITextBlock textBlockLevel;

	private UITextBlock textBlockAmount;

	private XUIButton buttonAdd;

	private UIButton buttonToolTip;

	private bool tweening;

	/// <summary>
	/// Level the bar is showing; it trails the real level during level-up tweens and rises by one
	/// as each full-bar tween completes.
	/// </summary>
	private int currentXPLevel = -1;

	private void Awake()
	{
		imageFill = Helper.FindInChildren<UIImage>(base.gameObject, "Image:Fill");
		textBlockLevel = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock: Level");
		textBlockAmount = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock:Amount");
		UIButton addButton = Helper.FindInChildren<UIButton>(base.gameObject, "Button:Add");
		if (addButton != null)
		{
			buttonAdd = new XUIButton();
			buttonAdd.Bind(addButton, OnAdd, XUIButton.StateType.AnimateBorderColours);
			buttonAdd.InstallEventHandlers();
		}
		buttonToolTip = Helper.FindInChildren<UIButton>(base.gameObject, "Button:ToolTip");
		if (buttonToolTip != null)
		{
			buttonToolTip.onClickEvent -= OnClickToolTip;
			buttonToolTip.onClickEvent += OnClickToolTip;
			buttonToolTip.onLeaveEvent -= OnLeaveToolTip;
			buttonToolTip.onLeaveEvent += OnLeaveToolTip;
			buttonToolTip.onReleaseEvent -= OnReleaseToolTip;
			buttonToolTip.onReleaseEvent += OnReleaseToolTip;
		}
		tweening = false;
		currentXPLevel = -1;
	}

	private void OnEnable()
	{
		// Snaps fill, colour and level to current progress without animation, so a level gained
		// while disabled is shown directly instead of replayed as tweens.
		MenuMode_Helpers.GetHeroXPProgress(out currentXPLevel, out var sliderFraction, out var sliderColour);
		if (imageFill != null)
		{
			imageFill.FillAmount = sliderFraction;
			imageFill.TintColour = sliderColour;
		}
		if (textBlockLevel != null)
		{
			textBlockLevel.Text = currentXPLevel.ToString();
		}
	}

	private void OnDestroy()
	{
		if (buttonAdd != null)
		{
			buttonAdd.RemoveEventHandlers();
		}
		if (buttonToolTip != null)
		{
			buttonToolTip.onReleaseEvent -= OnClickToolTip;
		}
	}

	private void Update()
	{
		int level = currentXPLevel;
		Color sliderColour = Color.white;
		MenuMode_Helpers.GetHeroXPProgress(out level, out var currXP, out var nextXP, out sliderColour);
		// A zero nextXP counts as a full bar; for example, currXP 250 and nextXP 1000 give 0.25.
		float targetFraction = ((nextXP != 0) ? (currXP / (float)nextXP) : 1f);
		if ((bool)imageFill && !tweening)
		{
			// When the real level is ahead, the bar fills to 1, then the completion resets it to
			// 0, applies the new colour and raises currentXPLevel by one; two levels gained repeat
			// this twice before the partial fill. Duration equals the distance filled, so 0.4 to 1
			// takes 0.6 seconds.
			if (currentXPLevel < level)
			{
				float startFraction = imageFill.FillAmount;
				float fullFraction = 1f;
				float duration = Mathf.Abs(fullFraction - startFraction);
				tweening = true;
				LeanTween.value(base.gameObject, delegate(float x)
				{
					imageFill.FillAmount = x;
				}, startFraction, fullFraction, duration).setEase(LeanTweenType.linear).setOnComplete(delegate
				{
					tweening = false;
					imageFill.FillAmount = 0f;
					imageFill.TintColour = sliderColour;
					currentXPLevel++;
				});
			}
			else if (targetFraction > imageFill.FillAmount)
			{
				// Only increases are animated; if the target is below the current fill with no
				// level change, the fill is left as it is.
				float startFraction = imageFill.FillAmount;
				float endFraction = targetFraction;
				float duration = Mathf.Abs(endFraction - startFraction);
				tweening = true;
				LeanTween.value(base.gameObject, delegate(float x)
				{
					imageFill.FillAmount = x;
				}, startFraction, endFraction, duration).setEase(LeanTweenType.linear).setOnComplete(delegate
				{
					tweening = false;
				});
			}
		}
		if ((bool)textBlockLevel)
		{
			// Shows currentXPLevel rather than the polled level, so the number changes only when a
			// level-up tween completes.
			textBlockLevel.Text = currentXPLevel.ToString();
		}
		if ((bool)textBlockAmount)
		{
			textBlockAmount.Text = string.Format("{0}/{1}", MenuMode_Helpers.FormatNumber(currXP), MenuMode_Helpers.FormatNumber(nextXP));
		}
	}

	private void OnAdd(UIControl control)
	{
		List<ModalPurchaseListDialog.PurchaseItem> purchaseOptions = new List<ModalPurchaseListDialog.PurchaseItem>();
		string[] playerXPPurchaseItems = MetaConstsManager.metaConsts.playerXPPurchaseItems;
		// Only items whose first entry reads "commodityXP:<amount>" are offered; for example,
		// "commodityXP:500" gives a prompt showing 500 formatted, and the first cost becomes the
		// displayed commodity.
		foreach (string purchaseUID in playerXPPurchaseItems)
		{
			PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(purchaseUID);
			if (purchaseItem != null)
			{
				string[] itemParts = purchaseItem.items[0].Split(':');
				if (itemParts.Length == 2 && itemParts[0] == "commodityXP")
				{
					ModalPurchaseListDialog.PurchaseItem xpItem = new ModalPurchaseListDialog.PurchaseItem();
					xpItem.purchaseUID = purchaseUID;
					xpItem.goPanel = MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPurchasePanel_XP;
					xpItem.promptText = TextManager.Msg("HEROPURCHASE_XP_Prompt").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(Convert.ToInt32(itemParts[1])));
					xpItem.iconAtlas = MonoSingleton<MenuController>.Instance.uiAtlases.atlasHeroItems;
					xpItem.iconAtlasSprite = purchaseItem.cardIcon;
					xpItem.commodity = purchaseItem.costs[0];
					xpItem.onPurchase = OnPurchaseXP;
					purchaseOptions.Add(xpItem);
				}
			}
		}
		// The ad option needs exactly one configured reward entry and video ads enabled; its
		// "__adBased" UID is the marker OnPurchaseXP checks to play an ad instead of buying.
		if (MetaConstsManager.metaConsts.advertXPReward != null && MetaConstsManager.metaConsts.advertXPReward.Length == 1 && MonoSingleton<MenuController>.Instance.VideoAdEnabled())
		{
			string[] rewardParts = MetaConstsManager.metaConsts.advertXPReward[0].Split(':');
			if (rewardParts.Length == 2 && rewardParts[0] == "commodityXP" && int.TryParse(rewardParts[1], out var xpAmount))
			{
				ModalPurchaseListDialog.PurchaseItem adItem = new ModalPurchaseListDialog.PurchaseItem();
				adItem.purchaseUID = "__adBased";
				adItem.goPanel = MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPurchasePanel_XP;
				adItem.promptText = TextManager.Msg("HEROPURCHASE_XP_Prompt").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(xpAmount));
				adItem.iconAtlas = MonoSingleton<MenuController>.Instance.uiAtlases.atlasHeroItems;
				adItem.iconAtlasSprite = string.Empty;
				adItem.commodity = "commodityViewAd";
				adItem.onPurchase = OnPurchaseXP;
				purchaseOptions.Add(adItem);
			}
		}
		// With no valid options the button does nothing.
		if (purchaseOptions.Count <= 0)
		{
			return;
		}
		// Besides the purchase list, the dialog offers buttons that switch the menu to the
		// attributes or options mode.
		ModalPurchaseListDialog.InvokeAsync(purchaseOptions, false, TextManager.Msg("HEROPURCHASE_Title"), null, TextManager.Msg("HEROPURCHASE_ButtonText_Attributes"), delegate
		{
			MenuController.TransitionToMode(MenuController.MenuModes.attributes);
		}, TextManager.Msg("HEROPURCHASE_ButtonText_Settings"), delegate
		{
			MenuController.TransitionToMode(MenuController.MenuModes.options);
		}, 1.3f);
	}

	private void OnPurchaseXP(string purchaseUID)
	{
		if (purchaseUID == "__adBased")
		{
			// Control events stay off through the ad and the server request, and are turned back
			// on in each outcome: after the free-XP reply, or at once when the ad was not shown.
			UIManager.ProcessControlEvents = false;
			MonoSingleton<MenuController>.Instance.PlayUIAdMovie(MenuMode_Helpers.adZoneIDXP, delegate(bool shown)
			{
				if (shown)
				{
					UIHelper.ShowServerWaitDialog(0f);
					MonoSingletonAuto<ProfileManager>.Instance.RequestFreeXP(delegate(bool errorOccurred)
					{
						UIManager.ProcessControlEvents = true;
						UIHelper.DismissServerWaitDialog();
						if (errorOccurred)
						{
							ServerErrorHandler.ProcessServerError();
						}
						else if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail)
						{
							// A graceful server failure skips the error handler and shows a
							// reward-failure dialog instead.
							ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
							if (modalGenericDialog != null)
							{
								modalGenericDialog.SetActionHandler(null, true);
								modalGenericDialog.SetCloseHandler(null, true);
								modalGenericDialog.InvokeDialog(TextManager.Msg("ADPLAY_RewardFailure_Title"), TextManager.Msg("ADPLAY_RewardFailure_Desc"), TextManager.Msg("ADPLAY_RewardFailure_ButtonText"), null, Layers.User_UIBluescreen);
							}
						}
					});
				}
				else
				{
					UIManager.ProcessControlEvents = true;
					ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
					if (modalGenericDialog != null)
					{
						modalGenericDialog.SetActionHandler(null, true);
						modalGenericDialog.SetCloseHandler(null, true);
						modalGenericDialog.InvokeDialog(TextManager.Msg("ADPLAY_ViewFailure_Title"), TextManager.Msg("ADPLAY_ViewFailure_Desc"), TextManager.Msg("ADPLAY_ViewFailure_ButtonText"), null, Layers.User_UIBluescreen);
					}
				}
				return true;
			});
		}
		else
		{
			// The wait dialog is dismissed whatever the reply; only a failed request goes on to
			// the server error handler.
			UIHelper.ShowServerWaitDialog(-1f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(purchaseUID, delegate(bool errorOccurred)
			{
				if (!errorOccurred)
				{
					UIHelper.DismissServerWaitDialog();
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			});
		}
	}

	private void OnClickToolTip(UIControl uiControl)
	{
		// Pressing the tooltip button scales the whole XP bar to 90%, and leave or release
		// restores full size.
		base.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
	}

	private void OnLeaveToolTip(UIControl uiControl)
	{
		base.transform.localScale = new Vector3(1f, 1f, 1f);
	}

	private void OnReleaseToolTip(UIControl uiControl)
	{
		base.transform.localScale = new Vector3(1f, 1f, 1f);
		int level = 0;
		MenuMode_Helpers.GetHeroXPProgress(out level, out var currXP, out var nextXP, out var _);
		string text = TextManager.Msg("TOOLTIP_PlayerStatBar_commodityXP");
		text = text.Replace("<LEVEL>", MenuMode_Helpers.FormatNumber(level));
		// XP to the next level is nextXP minus currXP, so 1000 and 250 give 750.
		text = text.Replace("<XPTONEXTLEVEL>", MenuMode_Helpers.FormatNumber(nextXP - currXP));
		ModalToolTipDialog.ShowTip(buttonToolTip, text, ModalToolTipDialog.HorizontalLayout.Auto, ModalToolTipDialog.VerticalLayout.Auto, null, null);
	}
}
