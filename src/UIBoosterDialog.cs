/*
 * Shows and hides one shared booster dialog and fills in its content. The static Show creates the
 * dialog from the UIGame prefab when none exists and animates its background, grid and 3D
 * background in. Hide animates them out and destroys the dialog when the background fade ends. On
 * creation the component reads the selected card from UIContextPanel, fills in the texts and the
 * shuffle cost, and pushes a back-button handler that OnDestroy pops. The purchase button asks
 * ProfileManager to spin the card's boost and refreshes the description on success.
 */
using System;
using System.Runtime.CompilerServices;
using ZALVATIA;
using Fabric;
using UnityEngine;

public sealed class UIBoosterDialog : MonoBehaviour
{
	public UIBoosterDialog()
	{
	}

	public static void Show()
	{
		if (UIBoosterDialog.dialog == null)
		{
			// A second Show reuses the existing object and replays the entry animations.
			UIBoosterDialog.dialog = UnityEngine.Object.Instantiate<GameObject>(MonoSingleton<UIGame>.Instance.prefabDialogBooster);
		}
		if (UIBoosterDialog.dialog != null)
		{
			// Instantiate appends "(Clone)" to the name, so the prefab's name is restored.
			UIBoosterDialog.dialog.name = MonoSingleton<UIGame>.Instance.prefabDialogBooster.name;
			UIBoosterDialog.dialog.SetActive(true);
			UIBorder background = Helper.FindInChildren<UIBorder>(UIBoosterDialog.dialog, "Border:BGTrans");
			if (background != null)
			{
				UIFader fader = Helper.GetOrAddComponent<UIFader>(background);
				if (fader != null)
				{
					fader.SetMode(UIFader.Mode.UISingle);
					fader.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.5f, 0f);
				}
			}
			UIGrid grid = Helper.FindInChildren<UIGrid>(UIBoosterDialog.dialog, "Grid:Dialog");
			if (grid != null)
			{
				UIFader gridFader = Helper.GetOrAddComponent<UIFader>(grid);
				if (gridFader != null)
				{
					gridFader.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.15f, 0f);
				}
				UIScaler gridScaler = Helper.GetOrAddComponent<UIScaler>(grid);
				if (gridScaler != null)
				{
					gridScaler.BeginScaleIn(0.15f, 0f);
				}
			}
			UI3DScaler background3D = UIBoosterDialog.dialog.GetComponentInChildren<UI3DScaler>();
			if (background3D != null)
			{
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(background3D);
				if (scaler != null)
				{
					scaler.BeginScale(EasingFunctions.EaseType.CubicEaseOut, 0.01f, 1f, 0.15f, 0f);
				}
			}
			// Clearing hiding makes the completion callback of an earlier Hide return without
			// destroying the dialog, so a Show during a fade-out keeps the dialog alive.
			UIBoosterDialog.hiding = false;
		}
	}

	public static void Hide()
	{
		// Nothing happens when there is no dialog or a Hide is already under way, so repeated
		// cancel presses do not restart the fade-out.
		if (UIBoosterDialog.dialog != null && !UIBoosterDialog.hiding)
		{
			UIBorder background = Helper.FindInChildren<UIBorder>(UIBoosterDialog.dialog, "Border:BGTrans");
			if (background != null)
			{
				UIFader fader = Helper.GetOrAddComponent<UIFader>(background);
				if (fader != null)
				{
					fader.SetMode(UIFader.Mode.UISingle);
					fader.OnComplete(delegate()
					{
						// This runs when the background fade ends, after hiding was set at the end
						// of Hide. Destroying the dialog runs OnDestroy, which pops the
						// back-button handler, and clearing the static field makes the next Show
						// instantiate a fresh dialog.
						if (!UIBoosterDialog.hiding)
						{
							return;
						}
						UIBoosterDialog.dialog.SetActive(false);
						UnityEngine.Object.Destroy(UIBoosterDialog.dialog);
						UIBoosterDialog.dialog = null;
					});
					fader.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.5f, 0f);
				}
			}
			UIGrid grid = Helper.FindInChildren<UIGrid>(UIBoosterDialog.dialog, "Grid:Dialog");
			if (grid != null)
			{
				UIFader gridFader = Helper.GetOrAddComponent<UIFader>(grid);
				if (gridFader != null)
				{
					gridFader.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.15f, 0f);
				}
				UIScaler gridScaler = Helper.GetOrAddComponent<UIScaler>(grid);
				if (gridScaler != null)
				{
					gridScaler.BeginScaleOut(0.15f, 0f);
				}
			}
			UI3DScaler background3D = UIBoosterDialog.dialog.GetComponentInChildren<UI3DScaler>();
			if (background3D != null)
			{
				UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(background3D);
				if (scaler != null)
				{
					scaler.BeginScale(EasingFunctions.EaseType.CubicEaseIn, 1f, 0.01f, 0.15f, 0f);
				}
			}
			UIBoosterDialog.hiding = true;
		}
	}

	private void Awake()
	{
		// The card is read once per instantiation; reusing the dialog through Show does not read
		// it again.
		this.selectedCard = MonoSingleton<UIContextPanel>.Instance.SelectedCard;
		this.buttonCancel.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:Cancel"), new Action<UIControl>(this.OnCancel), XUIButton.StateType.AnimateBorderColours);
		this.buttonCancel.InstallEventHandlers();
		this.buttonPurchase.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "UI Purchase Button"), new Action<UIControl>(this.OnShuffleBoost), false, false);
		this.buttonPurchase.AddButtonHandlers();
		this.textBlockDesc = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock: BoostDesc");
		this.textBlockTitle = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock:Title");
		this.stackPanelCurrency = Helper.FindInChildren<UIStackPanel>(base.gameObject, "StackPanel:Currency");
		this.Populate();
		// OnDestroy pops a newly made delegate for the same method; delegates compare equal by
		// target and method, so it matches this one.
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(new MenuController.BackButtonDelegate(this.OnAndroidBackButton), false);
	}

	/// <summary>
	/// Builds the description from the card's boost string. With a colon, the first part picks the
	/// message and the second replaces &lt;VALUE&gt;: "ATK:15" looks up BUFFDESC_ATK and puts in
	/// 15, and any further parts are ignored. Without a colon the whole string is the key. A null
	/// boost leaves the text unchanged.
	/// </summary>
	private void Repopulate()
	{
		BuildingCardDefinition buildingCardDefinition = BuildingCardDefinition.Definition(this.selectedCard);
		if (buildingCardDefinition != null)
		{
			string boost = buildingCardDefinition.GetBoost(this.selectedCard);
			if (boost != null)
			{
				string[] boostParts = boost.Split(new char[]
				{
					':'
				});
				if (boostParts.Length > 1)
				{
					this.textBlockDesc.Text = TextManager.Msg("BUFFDESC_" + boostParts[0]).Replace("<VALUE>", boostParts[1]);
				}
				else
				{
					this.textBlockDesc.Text = TextManager.Msg("BUFFDESC_" + boost);
				}
			}
		}
	}

	private void Populate()
	{
		if (this.selectedCard != null)
		{
			BuildingCardDefinition buildingCardDefinition = BuildingCardDefinition.Definition(this.selectedCard);
			if (buildingCardDefinition != null)
			{
				// Only the first boostShuffleCost entry is shown, on both the button and the
				// currency panel.
				this.buttonPurchase.PopulateForText(TextManager.Msg("BOOSTERDIALOG_NewBoost"), buildingCardDefinition.boostShuffleCost[0]);
				this.AddPurchaseRequirement(buildingCardDefinition.boostShuffleCost[0], this.stackPanelCurrency);
				this.buttonCloseDialog = Helper.FindInChildren<UIButton>(base.gameObject, "Button: Close");
				// The close button is hooked to its release event directly rather than through an
				// XUIButton; OnAndroidBackButton passes this same button to OnCancel.
				this.buttonCloseDialog.onReleaseEvent += this.OnCancel;
				UIGrid grid = Helper.FindInChildren<UIGrid>(base.gameObject, "Grid:Content");
				if (grid != null)
				{
					UITextBlock level = Helper.FindInChildren<UITextBlock>(grid, "TextBlock:Level");
					UIImage type = Helper.FindInChildren<UIImage>(grid, "Image:Type");
					UITextBlock typeInfo = Helper.FindInChildren<UITextBlock>(grid, "TextBlock:TypeInfo");
					if (level != null)
					{
						level.Text = string.Format(TextManager.Msg("INFODIALOG_Level"), buildingCardDefinition.level);
					}
					if (this.textBlockTitle != null)
					{
						this.textBlockTitle.Text = TextManager.Msg(buildingCardDefinition.name);
					}
					if (typeInfo != null)
					{
						typeInfo.Text = TextManager.Msg(buildingCardDefinition.description);
					}
					this.buildingIcon = new UIBuildingIcon(buildingCardDefinition.IconAssetKey(), type.gameObject, 15f, buildingCardDefinition.modelSize, new Vector3(0f, -10f, 180f), true, -1);
					this.Repopulate();
				}
			}
		}
	}

	/// <summary>
	/// Adds a large currency element for a "commodity:amount" string. The amount gets group
	/// separators, so "commodityGold:1500" shows 1,500 under a comma-grouping culture, and the part
	/// before the colon becomes the sprite name. The element joins the panel only when the string
	/// has exactly two parts.
	/// </summary>
	private void AddPurchaseRequirement(string commodity, UIStackPanel stackPanel)
	{
		if (stackPanel != null)
		{
			GameObject currencyItem = UnityEngine.Object.Instantiate<GameObject>(MonoSingleton<UIGame>.Instance.prefabCurrencyAmountLarge);
			if (currencyItem != null)
			{
				currencyItem.name = MonoSingleton<UIGame>.Instance.prefabCurrencyAmount.name;
				UIElement currencyElement = currencyItem.GetComponent<UIElement>();
				if (currencyElement != null)
				{
					string[] commodityParts = commodity.Split(new char[]
					{
						':'
					});
					if (commodityParts.Length == 2)
					{
						UITextBlock amountTextBlock = Helper.FindInChildren<UITextBlock>(currencyElement, "TextBlock:Amount");
						if (amountTextBlock != null)
						{
							amountTextBlock.Text = string.Format("{0:n0}", int.Parse(commodityParts[1]));
						}
						UIImage commodityImage = Helper.FindInChildren<UIImage>(currencyElement, "Image:Currency");
						if (commodityImage != null)
						{
							commodityImage.AtlasSprite = commodityParts[0];
						}
						stackPanel.AddChild(currencyElement);
					}
				}
			}
		}
	}

	private void OnShuffleBoost(UIControl control)
	{
		UIHelper.ShowServerWaitDialog(-1f);
		// The wait dialog is dismissed on both outcomes. On success the card is fetched again by
		// IID so the description shows the new boost, and every building's boosters are refreshed.
		// On error the card and the text stay as they were.
		MonoSingletonAuto<ProfileManager>.Instance.RequestSpinBuildBuff(this.selectedCard.IID, delegate(bool error)
		{
			if (error)
			{
				UIHelper.DismissServerWaitDialog();
				ServerErrorHandler.ProcessServerError();
			}
			else
			{
				UIHelper.DismissServerWaitDialog();
				this.selectedCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(this.selectedCard.IID);
				this.Repopulate();
				BuildingController.ForceRefreshAllBoosters();
			}
		});
	}

	private void OnDestroy()
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(new MenuController.BackButtonDelegate(this.OnAndroidBackButton));
		this.buttonCancel.RemoveEventHandlers();
	}

	private void OnCancel(UIControl control)
	{
		UIBoosterDialog.Hide();
	}

	private void OnAndroidBackButton()
	{
		// OnCancel ignores its argument, so the back button acts exactly like cancel.
		this.OnCancel(this.buttonCloseDialog);
	}

	private static GameObject dialog = null;

	private UIButton buttonCloseDialog;

	private XUIButton buttonCancel = new XUIButton();

	private XUIPurchaseButton buttonPurchase = new XUIPurchaseButton();

	private MetaCard selectedCard;

	private UIBuildingIcon buildingIcon;

	private UITextBlock textBlockDesc;

	private UITextBlock textBlockTitle;

	private UIStackPanel stackPanelCurrency;

	/// <summary>
	/// Static like dialog, so Show, Hide and the fade callback all share it.
	/// </summary>
	private static bool hiding;
}
