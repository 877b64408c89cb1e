using System;
using System.Runtime.CompilerServices;
using ZALVATIA;
using Fabric;
using UnityEngine;

/// <summary>
/// Dialog that shows a selected building's bonus and rerolls it for the first boost shuffle cost;
/// only one instance exists at a time, held in a static field.
/// </summary>
public sealed class UIBoosterDialog : MonoBehaviour
{
	public UIBoosterDialog()
	{
	}

	/// <summary>
	/// Reuses the existing dialog if there is one and clears the hiding flag, so a Show during a
	/// fade-out cancels further Hide calls.
	/// </summary>
	public static void Show()
	{
		if (UIBoosterDialog.dialog == null)
		{
			UIBoosterDialog.dialog = UnityEngine.Object.Instantiate<GameObject>(MonoSingleton<UIGame>.Instance.prefabDialogBooster);
		}
		if (UIBoosterDialog.dialog != null)
		{
			UIBoosterDialog.dialog.name = MonoSingleton<UIGame>.Instance.prefabDialogBooster.name;
			UIBoosterDialog.dialog.SetActive(true);
			UIBorder uiborder = Helper.FindInChildren<UIBorder>(UIBoosterDialog.dialog, "Border:BGTrans");
			if (uiborder != null)
			{
				UIFader orAddComponent = Helper.GetOrAddComponent<UIFader>(uiborder);
				if (orAddComponent != null)
				{
					orAddComponent.SetMode(UIFader.Mode.UISingle);
					orAddComponent.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.5f, 0f);
				}
			}
			UIGrid uigrid = Helper.FindInChildren<UIGrid>(UIBoosterDialog.dialog, "Grid:Dialog");
			if (uigrid != null)
			{
				UIFader orAddComponent2 = Helper.GetOrAddComponent<UIFader>(uigrid);
				if (orAddComponent2 != null)
				{
					orAddComponent2.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.15f, 0f);
				}
				UIScaler orAddComponent3 = Helper.GetOrAddComponent<UIScaler>(uigrid);
				if (orAddComponent3 != null)
				{
					orAddComponent3.BeginScaleIn(0.15f, 0f);
				}
			}
			UI3DScaler componentInChildren = UIBoosterDialog.dialog.GetComponentInChildren<UI3DScaler>();
			if (componentInChildren != null)
			{
				UIScaler orAddComponent4 = Helper.GetOrAddComponent<UIScaler>(componentInChildren);
				if (orAddComponent4 != null)
				{
					orAddComponent4.BeginScale(EasingFunctions.EaseType.CubicEaseOut, 0.01f, 1f, 0.15f, 0f);
				}
			}
			UIBoosterDialog.hiding = false;
		}
	}

	/// <summary>
	/// The hiding flag stops a second Hide from restarting the fades while the first is still
	/// running.
	/// </summary>
	public static void Hide()
	{
		if (UIBoosterDialog.dialog != null && !UIBoosterDialog.hiding)
		{
			UIBorder uiborder = Helper.FindInChildren<UIBorder>(UIBoosterDialog.dialog, "Border:BGTrans");
			if (uiborder != null)
			{
				UIFader orAddComponent = Helper.GetOrAddComponent<UIFader>(uiborder);
				if (orAddComponent != null)
				{
					orAddComponent.SetMode(UIFader.Mode.UISingle);
					// The object is destroyed only when the background fade ends; without that
					// border nothing is destroyed and the static reference stays set.
					orAddComponent.OnComplete(delegate()
					{
						if (!UIBoosterDialog.hiding)
						{
							return;
						}
						UIBoosterDialog.dialog.SetActive(false);
						UnityEngine.Object.Destroy(UIBoosterDialog.dialog);
						UIBoosterDialog.dialog = null;
					});
					orAddComponent.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.5f, 0f);
				}
			}
			UIGrid uigrid = Helper.FindInChildren<UIGrid>(UIBoosterDialog.dialog, "Grid:Dialog");
			if (uigrid != null)
			{
				UIFader orAddComponent2 = Helper.GetOrAddComponent<UIFader>(uigrid);
				if (orAddComponent2 != null)
				{
					orAddComponent2.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.15f, 0f);
				}
				UIScaler orAddComponent3 = Helper.GetOrAddComponent<UIScaler>(uigrid);
				if (orAddComponent3 != null)
				{
					orAddComponent3.BeginScaleOut(0.15f, 0f);
				}
			}
			UI3DScaler componentInChildren = UIBoosterDialog.dialog.GetComponentInChildren<UI3DScaler>();
			if (componentInChildren != null)
			{
				UIScaler orAddComponent4 = Helper.GetOrAddComponent<UIScaler>(componentInChildren);
				if (orAddComponent4 != null)
				{
					orAddComponent4.BeginScale(EasingFunctions.EaseType.CubicEaseIn, 1f, 0.01f, 0.15f, 0f);
				}
			}
			UIBoosterDialog.hiding = true;
		}
	}

	private void Awake()
	{
		// The card is captured once here; after a reroll it is replaced with the profile's updated
		// copy.
		this.selectedCard = MonoSingleton<UIContextPanel>.Instance.SelectedCard;
		this.buttonCancel.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:Cancel"), new Action<UIControl>(this.OnCancel), XUIButton.StateType.AnimateBorderColours);
		this.buttonCancel.InstallEventHandlers();
		this.buttonPurchase.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "UI Purchase Button"), new Action<UIControl>(this.OnShuffleBoost), false, false);
		this.buttonPurchase.AddButtonHandlers();
		this.textBlockDesc = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock: BoostDesc");
		this.textBlockTitle = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock:Title");
		this.stackPanelCurrency = Helper.FindInChildren<UIStackPanel>(base.gameObject, "StackPanel:Currency");
		this.Populate();
		// Paired with the pop in OnDestroy so the back-button stack stays balanced.
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(new MenuController.BackButtonDelegate(this.OnAndroidBackButton), false);
	}

	/// <summary>
	/// A boost has the form "ID" or "ID:value"; for "ID:value" the value replaces &lt;VALUE&gt; in
	/// the BUFFDESC_ID message.
	/// </summary>
	private void Repopulate()
	{
		BuildingCardDefinition buildingCardDefinition = BuildingCardDefinition.Definition(this.selectedCard);
		if (buildingCardDefinition != null)
		{
			string boost = buildingCardDefinition.GetBoost(this.selectedCard);
			if (boost != null)
			{
				string[] array = boost.Split(new char[]
				{
					':'
				});
				if (array.Length > 1)
				{
					this.textBlockDesc.Text = TextManager.Msg("BUFFDESC_" + array[0]).Replace("<VALUE>", array[1]);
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
				// Only the first entry of boostShuffleCost is shown and used as the price.
				this.buttonPurchase.PopulateForText(TextManager.Msg("BOOSTERDIALOG_NewBoost"), buildingCardDefinition.boostShuffleCost[0]);
				this.AddPurchaseRequirement(buildingCardDefinition.boostShuffleCost[0], this.stackPanelCurrency);
				this.buttonCloseDialog = Helper.FindInChildren<UIButton>(base.gameObject, "Button: Close");
				this.buttonCloseDialog.onReleaseEvent += this.OnCancel;
				UIGrid uigrid = Helper.FindInChildren<UIGrid>(base.gameObject, "Grid:Content");
				if (uigrid != null)
				{
					UITextBlock uitextBlock = Helper.FindInChildren<UITextBlock>(uigrid, "TextBlock:Level");
					UIImage elem = Helper.FindInChildren<UIImage>(uigrid, "Image:Type");
					UITextBlock uitextBlock2 = Helper.FindInChildren<UITextBlock>(uigrid, "TextBlock:TypeInfo");
					if (uitextBlock != null)
					{
						uitextBlock.Text = string.Format(TextManager.Msg("INFODIALOG_Level"), buildingCardDefinition.level);
					}
					if (this.textBlockTitle != null)
					{
						this.textBlockTitle.Text = TextManager.Msg(buildingCardDefinition.name);
					}
					if (uitextBlock2 != null)
					{
						uitextBlock2.Text = TextManager.Msg(buildingCardDefinition.description);
					}
					this.buildingIcon = new UIBuildingIcon(buildingCardDefinition.IconAssetKey(), elem.gameObject, 15f, (float)buildingCardDefinition.modelSize, new Vector3(0f, -10f, 180f), true, -1);
					this.Repopulate();
				}
			}
		}
	}

	/// <summary>
	/// The commodity has the form "sprite:amount", for example "commodityGem:1500", which shows
	/// "1,500" in the current culture's grouping; any other number of parts adds nothing to the
	/// panel.
	/// </summary>
	private void AddPurchaseRequirement(string commodity, UIStackPanel stackPanel)
	{
		if (stackPanel != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(MonoSingleton<UIGame>.Instance.prefabCurrencyAmountLarge);
			if (gameObject != null)
			{
				gameObject.name = MonoSingleton<UIGame>.Instance.prefabCurrencyAmount.name;
				UIElement component = gameObject.GetComponent<UIElement>();
				if (component != null)
				{
					string[] array = commodity.Split(new char[]
					{
						':'
					});
					if (array.Length == 2)
					{
						UITextBlock uitextBlock = Helper.FindInChildren<UITextBlock>(component, "TextBlock:Amount");
						if (uitextBlock != null)
						{
							uitextBlock.Text = string.Format("{0:n0}", int.Parse(array[1]));
						}
						UIImage uiimage = Helper.FindInChildren<UIImage>(component, "Image:Currency");
						if (uiimage != null)
						{
							uiimage.AtlasSprite = array[0];
						}
						stackPanel.AddChild(component);
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows a wait dialog until the server replies; on success it reloads the card by IID so the
	/// new boost is displayed and every building refreshes its boosters.
	/// </summary>
	private void OnShuffleBoost(UIControl control)
	{
		UIHelper.ShowServerWaitDialog(-1f);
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

	/// <summary>
	/// The close button is passed only as a sender; OnCancel ignores it.
	/// </summary>
	private void OnAndroidBackButton()
	{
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

	private static bool hiding;
}
