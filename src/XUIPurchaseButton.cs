/*
 * Wraps a UI button that shows a price or reward as an icon, a heading and a value, and routes its
 * clicks through a purchase check. The populate methods parse a "commodityName:amount" string into
 * a CommodityType and a value, then set the border, icon and grid layout. OnClick calls the
 * handler directly for display-only buttons or no commodity; otherwise it uses
 * CheckPurchaseIsValid. That check compares the price with the live balance from ProfileManager.
 * It then calls onClick at once, after a confirmation dialog or after a resource-purchase dialog,
 * or shows an insufficient-funds dialog.
 */
using System;
using System.Collections.Generic;
using Fabric;
using UnityEngine;

public sealed class XUIPurchaseButton
{
	/// <summary>
	/// Member names must match the text after "commodity" in commodity strings, because
	/// SplitCommodity and the balance lookup build "commodity" plus the name. Renaming a member
	/// changes which strings parse.
	/// </summary>
	private enum CommodityType
	{
		None,
		Ad,
		BoostBlue,
		BoostGreen,
		BoostPurple,
		BoostRed,
		BoostYellow,
		Elixir,
		Gem,
		Gacha,
		Gold,
		Hero,
		MedalBlue,
		MedalGreen,
		MedalPurple,
		MedalRed,
		MedalYellow,
		Oil,
		Ore,
		Pal,
		Stamina,
		Trophy,
		VIP,
		Wood,
		XP,
		ViewAd
	}

	private static readonly string buttonBorderBlue = "Button_Blue";

	private static readonly string buttonBorderGreen = "Button_Green";

	private bool displayOnly;

	private bool showZeroValue;

	private XUIButton button = new XUIButton();

	/// <summary>
	/// Set by the populate methods. None makes OnClick skip the purchase check.
	/// </summary>
	private CommodityType commodityType;

	private int commodityValue;

	private UIGrid uiGridLayout;

	private UIImage uiImageHeadingIcon;

	private UITextBlock uiTextBlockHeading;

	private UITextBlock uiTextBlockValue;

	private Action<UIControl> onClick;

	private Action<UIControl> onClickPrePrompt;

	private Action<UIControl> onClickConvertHard;

	private Action<UIControl> onCancel;

	/// <summary>
	/// When it is set and returns false, a click is dropped before any handler runs or sound plays.
	/// </summary>
	private Func<bool> funcCheckIsValid;

	public void Bind(UIButton uiButton, Action<UIControl> onClick, bool displayOnly = false, bool showZeroValue = false)
	{
		this.displayOnly = displayOnly;
		this.showZeroValue = showZeroValue;
		this.onClick = onClick;
		// The XUIButton calls the private OnClick, which applies the purchase check before the
		// stored onClick. SetClickHandler later swaps the handler without rebinding.
		button.Bind(uiButton, OnClick, XUIButton.StateType.AnimateBorderColours);
		button.SetClickSFX(XUIButton.SFX.None);
		uiGridLayout = Helper.FindInChildren<UIGrid>(uiButton, "Grid: Layout");
		uiImageHeadingIcon = Helper.FindInChildren<UIImage>(uiButton, "Image: Icon");
		uiTextBlockHeading = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock: Heading");
		uiTextBlockValue = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock: Value");
		HideHeaderIcon();
	}

	public void Bind(UIButton uiButton, Action<UIControl> onClick, Action<UIControl> onClickPrePrompt, Action<UIControl> onCancel, bool displayOnly = false)
	{
		this.onCancel = onCancel;
		this.onClickPrePrompt = onClickPrePrompt;
		// Calls the first overload, so showZeroValue is reset to false here.
		Bind(uiButton, onClick, displayOnly);
	}

	public void Bind(UIButton uiButton, Action<UIControl> onClick, Action<UIControl> onClickPrePrompt, Action<UIControl> onClickConvertHard, Action<UIControl> onCancel, bool displayOnly = false)
	{
		this.onCancel = onCancel;
		this.onClickPrePrompt = onClickPrePrompt;
		this.onClickConvertHard = onClickConvertHard;
		Bind(uiButton, onClick, displayOnly);
	}

	public void SetValidityFunction(Func<bool> isValidCheck)
	{
		funcCheckIsValid = isValidCheck;
	}

	public bool GetIsActive()
	{
		return button.GetIsActive();
	}

	public void SetActive(bool isActive)
	{
		button.SetActive(isActive);
	}

	public void SetVisibility(UIElement.VisibilityType visibility)
	{
		button.SetVisibility(visibility);
	}

	public void SetClickHandler(Action<UIControl> onClick)
	{
		this.onClick = onClick;
	}

	public void SetDisplayOnly(bool display)
	{
		displayOnly = display;
	}

	public void ShowHeaderIcon(string atlasSprite)
	{
		if (uiImageHeadingIcon != null)
		{
			uiImageHeadingIcon.AtlasSprite = atlasSprite;
			uiImageHeadingIcon.Visibility = UIElement.VisibilityType.Visible;
		}
	}

	public void HideHeaderIcon()
	{
		if (uiImageHeadingIcon != null)
		{
			uiImageHeadingIcon.Visibility = UIElement.VisibilityType.Collapsed;
		}
	}

	public bool PopulateForCommodity(string commodity, string heading = "")
	{
		CommodityType commodityType;
		int commodityValue;
		if (SplitCommodity(commodity, out commodityType, out commodityValue))
		{
			this.commodityType = commodityType;
			// The ad entry uses the Icon_Movie sprite with the value in the right column and never
			// shows a heading. SplitCommodity gives it value 0, so SetValue shows the free text
			// unless showZeroValue is set.
			if (commodityType == CommodityType.ViewAd)
			{
				button.SetBorderSprite(buttonBorderBlue);
				button.SetImageAtlasSprite("Icon_Movie");
				if (uiTextBlockValue != null)
				{
					uiTextBlockValue.Column = 1;
					uiTextBlockValue.ColumnSpan = 1;
					uiTextBlockValue.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Left;
				}
				heading = string.Empty;
			}
			else
			{
				// Gem prices get the green border and all others blue. With value 0 and
				// showZeroValue off, the icon is cleared and the value spans both columns,
				// centred. For example, "commodityGold:0" shows only the free text.
				button.SetBorderSprite((this.commodityType != CommodityType.Gem) ? buttonBorderBlue : buttonBorderGreen);
				button.SetImageAtlasSprite((showZeroValue || commodityValue > 0) ? ("commodity" + commodityType.ToString()) : string.Empty);
				if (uiTextBlockValue != null)
				{
					if (commodityValue > 0)
					{
						uiTextBlockValue.Column = 1;
						uiTextBlockValue.ColumnSpan = 1;
						uiTextBlockValue.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Left;
					}
					else
					{
						uiTextBlockValue.Column = 0;
						uiTextBlockValue.ColumnSpan = 2;
						uiTextBlockValue.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Center;
					}
				}
			}
			PopulateHeading(heading);
			SetValue(commodityValue);
			return true;
		}
		// An unparsable string leaves the button unchanged and returns false.
		return false;
	}

	public void PopulateHeading(string heading)
	{
		if (!(uiGridLayout == null) && !(uiTextBlockHeading == null))
		{
			// The rows are copied, row 0 is resized and the list is assigned back. Row 0 must
			// exist and holds the heading; it is collapsed with a 0-star height when the heading
			// is null or empty.
			List<UIGridRow> list = new List<UIGridRow>(uiGridLayout.RowDefinitions);
			if (heading != null && heading.Length > 0)
			{
				uiTextBlockHeading.Visibility = UIElement.VisibilityType.Visible;
				uiTextBlockHeading.Text = heading;
				list[0].Height = new UIGridLength(1f, UIGridUnitType.Star);
			}
			else
			{
				uiTextBlockHeading.Visibility = UIElement.VisibilityType.Collapsed;
				list[0].Height = new UIGridLength(0f, UIGridUnitType.Star);
			}
			uiGridLayout.RowDefinitions = list;
		}
	}

	public void PopulateForText(string text, string commodity = null)
	{
		// Resets to None first, so without a parsable commodity a click bypasses the purchase
		// check. With one, clicks are still checked against that cost even though only text is
		// shown. commodityValue is set directly, so the given text is not replaced by a formatted
		// number.
		commodityType = CommodityType.None;
		commodityValue = 0;
		CommodityType parsedType;
		int parsedValue;
		if (!string.IsNullOrEmpty(commodity) && SplitCommodity(commodity, out parsedType, out parsedValue))
		{
			commodityType = parsedType;
			commodityValue = parsedValue;
		}
		button.SetBorderSprite(buttonBorderBlue);
		button.SetImageAtlasSprite(string.Empty);
		if (uiTextBlockValue != null)
		{
			uiTextBlockValue.Text = text;
			uiTextBlockValue.Column = 0;
			uiTextBlockValue.ColumnSpan = 2;
			uiTextBlockValue.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Center;
		}
		PopulateHeading(null);
	}

	public string GetCommodityText()
	{
		// Rebuilds the commodity key: Gold gives "commodityGold" and None gives "commodityNone".
		string typeName = Enum.GetName(typeof(CommodityType), commodityType);
		string commodityText = "commodity" + typeName;
		return commodityText;
	}

	public int GetValue()
	{
		return commodityValue;
	}

	public void SetValue(int value)
	{
		commodityValue = value;
		if (uiTextBlockValue != null)
		{
			// Zero shows the localised free text unless showZeroValue is set, and negative values
			// take the same branch.
			uiTextBlockValue.Text = (showZeroValue || value > 0) ? MenuMode_Helpers.FormatNumber(value) : TextManager.Msg("commodityValueFree");
		}
	}

	public void AddButtonHandlers()
	{
		button.InstallEventHandlers();
	}

	public void RemoveButtonHandlers()
	{
		button.RemoveEventHandlers();
	}

	public void EnableButton(bool enableButton)
	{
		button.EnableButton(enableButton);
	}

	public XUIButton GetButton()
	{
		return button;
	}

	private void OnClick(UIControl uiControl)
	{
		if (funcCheckIsValid != null && !funcCheckIsValid())
		{
			return;
		}
		if (onClick != null)
		{
			// Display-only buttons and buttons without a commodity skip the balance check and play
			// the select sound.
			if (displayOnly || commodityType == CommodityType.None)
			{
				Fabric.EventManager.Instance.PostEvent("Hud/Select");
				onClick(uiControl);
			}
			else
			{
				CheckPurchaseIsValid(commodityType, commodityValue, uiControl, onClick, onClickPrePrompt, onClickConvertHard, onCancel);
			}
		}
	}

	public static void CheckPurchaseIsValid(string commodity, UIControl uiControl, Action<UIControl> onClick, Action<UIControl> onClickPrePrompt = null, Action<UIControl> onCancel = null)
	{
		CheckPurchaseIsValid(commodity, uiControl, onClick, onClickPrePrompt, null, onCancel);
	}

	public static void CheckPurchaseIsValid(string commodity, UIControl uiControl, Action<UIControl> onClick, Action<UIControl> onClickPrePrompt, Action<UIControl> onClickConvertHard, Action<UIControl> onCancel)
	{
		CommodityType commodityType;
		int commodityValue;
		// An unparsable commodity string goes straight to onCancel, with no dialog or sound.
		if (SplitCommodity(commodity, out commodityType, out commodityValue))
		{
			CheckPurchaseIsValid(commodityType, commodityValue, uiControl, onClick, onClickPrePrompt, onClickConvertHard, onCancel);
		}
		else if (onCancel != null)
		{
			onCancel(uiControl);
		}
	}

	private static bool SplitCommodity(string commodity, out CommodityType commodityType, out int commodityValue)
	{
		// The ad entry carries no amount, so it is matched before splitting.
		if (commodity == "commodityViewAd")
		{
			commodityType = CommodityType.ViewAd;
			commodityValue = 0;
			return true;
		}
		commodityType = CommodityType.None;
		commodityValue = 0;
		string[] parts = commodity.Split(':');
		// Only strings with exactly one colon parse. Each member's key is tried in turn, so
		// "commodityGem:50" gives Gem and 50. "commodityNone:5" also parses, giving None. A
		// matching name with a bad amount returns false.
		if (parts.Length == 2)
		{
			Array values = Enum.GetValues(typeof(CommodityType));
			{
				foreach (int item in values)
				{
					CommodityType candidateType = (CommodityType)item;
					string candidateName = "commodity" + Enum.GetName(typeof(CommodityType), candidateType);
					if (parts[0] == candidateName && int.TryParse(parts[1], out commodityValue))
					{
						commodityType = candidateType;
						return true;
					}
				}
				return false;
			}
		}
		return false;
	}

	private static int GetLiveCommodityValue(string commodity)
	{
		return MonoSingletonAuto<ProfileManager>.Instance.Commodity(commodity);
	}

	private static void CheckPurchaseIsValid(CommodityType commodityType, int commodityValue, UIControl uiControl, Action<UIControl> onClick, Action<UIControl> onClickPrePrompt, Action<UIControl> onClickConvertHard, Action<UIControl> onCancel)
	{
		// The ad entry needs no balance, so it always proceeds with the select sound.
		if (commodityType == CommodityType.ViewAd)
		{
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			onClick(uiControl);
			return;
		}
		string typeName = Enum.GetName(typeof(CommodityType), commodityType);
		string commodity = "commodity" + typeName;
		int liveCommodityValue = GetLiveCommodityValue(commodity);
		// Affordable case. The first confirmationCommoditySpend entry starting with this key, such
		// as "commodityGem:100", asks for confirmation when the price is at least its number: 150
		// confirms and 50 goes straight through. An entry without a parsable number asks nothing.
		if (liveCommodityValue >= commodityValue)
		{
			bool needsConfirmation = false;
			int confirmIndex = MetaConstsManager.metaConsts.confirmationCommoditySpend.FindIndex(0, (string x) => x.StartsWith(commodity));
			if (confirmIndex >= 0)
			{
				string confirmEntry = MetaConstsManager.metaConsts.confirmationCommoditySpend[confirmIndex];
				string[] parts = confirmEntry.Split(':');
				int threshold;
				if (parts.Length > 1 && int.TryParse(parts[1], out threshold))
				{
					needsConfirmation = commodityValue >= threshold;
				}
			}
			// onClickPrePrompt runs before the dialog opens. onClick runs only from the dialog's
			// action, after the spend sound, and closing the dialog calls onCancel. If no dialog
			// is fetched, nothing further happens.
			if (needsConfirmation)
			{
				if (onClickPrePrompt != null)
				{
					onClickPrePrompt(uiControl);
				}
				Fabric.EventManager.Instance.PostEvent("Hud/Select");
				ModalPurchaseConfirmationDialog modalPurchaseConfirmationDialog = ModalPurchaseConfirmationDialog.FetchDialog();
				if (modalPurchaseConfirmationDialog != null)
				{
					modalPurchaseConfirmationDialog.SetActionHandler(delegate
					{
						switch (commodityType)
						{
						case CommodityType.Gem:
							Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gems");
							break;
						case CommodityType.Gold:
							Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gold");
							break;
						default:
							Fabric.EventManager.Instance.PostEvent("Hud/Select");
							break;
						}
						onClick(uiControl);
					});
					modalPurchaseConfirmationDialog.SetCloseHandler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
					});
					// The dialog gets the key and the price in the same "commodityGem:150" form
					// that SplitCommodity reads.
					modalPurchaseConfirmationDialog.InvokeDialogForCommodity(string.Format("{0}:{1}", commodity, commodityValue));
				}
			}
			else
			{
				// A free item plays the plain select sound, while gem and gold spends play their
				// own sounds.
				if (commodityValue == 0)
				{
					Fabric.EventManager.Instance.PostEvent("Hud/Select");
				}
				else
				{
					switch (commodityType)
					{
					case CommodityType.Gem:
						Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gems");
						break;
					case CommodityType.Gold:
						Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gold");
						break;
					default:
						Fabric.EventManager.Instance.PostEvent("Hud/Select");
						break;
					}
				}
				onClick(uiControl);
			}
			return;
		}
		// Short case. The missing amount is priced in hard currency: owning 30 of a 100 gold price
		// asks ConvertCommodityToHard about "commodityGold:70". A positive cost offers to buy that
		// shortfall, and confirming plays the gem spend sound and then calls onClick.
		bool showGenericDialog = true;
		int shortfall = commodityValue - liveCommodityValue;
		string shortfallCommodity = string.Format("{0}:{1}", commodity, shortfall);
		int hardCost = 0;
		MenuMode_Helpers.ConvertCommodityToHard(shortfallCommodity, out hardCost);
		if (hardCost > 0)
		{
			if (onClickConvertHard != null)
			{
				onClickConvertHard(uiControl);
			}
			List<string> commodities = new List<string>();
			commodities.Add(shortfallCommodity);
			Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds");
			ModalPurchaseResourceDialog modalPurchaseResourceDialog = ModalPurchaseResourceDialog.FetchDialog();
			if (modalPurchaseResourceDialog != null)
			{
				modalPurchaseResourceDialog.SetActionHandler(delegate
				{
					Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gems");
					onClick(uiControl);
				});
				modalPurchaseResourceDialog.SetCloseHandler(delegate
				{
					if (onCancel != null)
					{
						onCancel(uiControl);
					}
				});
				modalPurchaseResourceDialog.InvokeDialog(commodities, hardCost);
				// The generic dialog below is the fallback when the conversion cost is not
				// positive or the resource dialog can't be fetched.
				showGenericDialog = false;
			}
		}
		if (showGenericDialog)
		{
			Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds");
			ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
			if (modalGenericDialog != null)
			{
				// For a gem shortfall, the action button runs onClickPrePrompt and opens the shop;
				// the second button and closing both cancel.
				if (commodityType == CommodityType.Gem)
				{
					string gemPrompt = TextManager.Msg("PURCHASECONFIRMATION_NotEnoughGems_Prompt");
					// <COMMODITY>, <OWNED> and <REQUIRED> in the localised prompt become the
					// commodity's display text, the live balance and the price.
					gemPrompt = gemPrompt.Replace("<COMMODITY>", TextManager.Msg(commodity));
					gemPrompt = gemPrompt.Replace("<OWNED>", MenuMode_Helpers.FormatNumber(liveCommodityValue));
					gemPrompt = gemPrompt.Replace("<REQUIRED>", MenuMode_Helpers.FormatNumber(commodityValue));
					modalGenericDialog.SetActionHandler(delegate
					{
						if (onClickPrePrompt != null)
						{
							onClickPrePrompt(uiControl);
						}
						ModalShopDialog.InvokeAsync(false);
					});
					modalGenericDialog.SetAction2Handler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
					});
					modalGenericDialog.SetCloseHandler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
					});
					modalGenericDialog.InvokeDialog(TextManager.Msg("PURCHASECONFIRMATION_NotEnoughGems_Title"), gemPrompt, TextManager.Msg("PURCHASECONFIRMATION_NotEnoughGems_Button1Text"), TextManager.Msg("PURCHASECONFIRMATION_NotEnoughGems_Button2Text"));
				}
				else if (commodityType == CommodityType.Ad)
				{
					// For an ad shortfall, a commodity-specific prompt key is used when
					// TextManager has one, else the general prompt. The action first cancels, then
					// shows a wait dialog while RevertToModeViaBackButton runs, and switches to
					// the cinema mode in its callback.
					string adPrompt = "PURCHASECONFIRMATION_NotEnough_Prompt_" + commodity;
					if (!TextManager.GetHasMessage(adPrompt))
					{
						adPrompt = "PURCHASECONFIRMATION_NotEnough_Prompt";
					}
					adPrompt = TextManager.Msg(adPrompt);
					adPrompt = adPrompt.Replace("<COMMODITY>", TextManager.Msg(commodity));
					adPrompt = adPrompt.Replace("<OWNED>", MenuMode_Helpers.FormatNumber(liveCommodityValue));
					adPrompt = adPrompt.Replace("<REQUIRED>", MenuMode_Helpers.FormatNumber(commodityValue));
					modalGenericDialog.SetActionHandler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
						UIHelper.ShowServerWaitDialog();
						MonoSingleton<MenuController>.Instance.RevertToModeViaBackButton(5, delegate
						{
							UIHelper.DismissServerWaitDialog();
							MenuController.TransitionToMode(MenuController.MenuModes.cinema);
						});
					});
					modalGenericDialog.SetAction2Handler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
					});
					modalGenericDialog.SetCloseHandler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
					});
					modalGenericDialog.InvokeDialog(TextManager.Msg("PURCHASECONFIRMATION_NotEnough_Title"), adPrompt, TextManager.Msg("PURCHASECONFIRMATION_NotEnough_ButtonText_VisitCinema"), TextManager.Msg("PURCHASECONFIRMATION_NotEnough_ButtonText"));
				}
				else
				{
					// Any other shortfall offers a single button, and both that button and closing
					// only cancel.
					string prompt = "PURCHASECONFIRMATION_NotEnough_Prompt_" + commodity;
					if (!TextManager.GetHasMessage(prompt))
					{
						prompt = "PURCHASECONFIRMATION_NotEnough_Prompt";
					}
					prompt = TextManager.Msg(prompt);
					prompt = prompt.Replace("<COMMODITY>", TextManager.Msg(commodity));
					prompt = prompt.Replace("<OWNED>", MenuMode_Helpers.FormatNumber(liveCommodityValue));
					prompt = prompt.Replace("<REQUIRED>", MenuMode_Helpers.FormatNumber(commodityValue));
					modalGenericDialog.SetActionHandler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
					});
					modalGenericDialog.SetCloseHandler(delegate
					{
						if (onCancel != null)
						{
							onCancel(uiControl);
						}
					});
					modalGenericDialog.InvokeDialog(TextManager.Msg("PURCHASECONFIRMATION_NotEnough_Title"), prompt, TextManager.Msg("PURCHASECONFIRMATION_NotEnough_ButtonText"));
				}
			}
		}
	}
}
