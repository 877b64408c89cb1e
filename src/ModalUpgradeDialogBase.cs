using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the info and upgrade dialogs: a title, a type text, an alert, rows of stats, a model or
/// character preview, and two purchase buttons, an immediate one (paid in gems) and a timed one
/// (paid in its costs, taking its duration). Subclasses supply the contents through the Get*
/// methods and act on the two buttons; a non-empty alert hides both buttons.
/// </summary>
public abstract class ModalUpgradeDialogBase : ModalDialogBase
{
	/// <summary>
	/// What the subclass needs to fill the dialog; each subclass derives its own.
	/// </summary>
	public class PayloadBase
	{
	}

	private Action onClose;

	private XUIButton buttonClose = new XUIButton();

	private XUIPurchaseButton buttonImmediate = new XUIPurchaseButton();

	private XUIPurchaseButton buttonTimed = new XUIPurchaseButton();

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockType;

	private UITextBlock uiTextBlockAlert;

	private UIElement uiElementAlert;

	private UITextBlock uiTextBlockDuration;

	private UIElement uiElementModel;

	private CharacterViewer characterViewer;

	private UIVariableDecorator[] statRows = new UIVariableDecorator[0];

	private UIBuildingIcon modelIcon;

	private bool bound;

	/// <summary>
	/// Loads the dialog's scene group if needed, then shows the dialog of that name with payload;
	/// onClose runs once it has closed.
	/// </summary>
	public static void InvokeAsync<T>(string dialogName, PayloadBase payload, Action onClose) where T : ModalUpgradeDialogBase
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI<T>(dialogName, payload, onClose));
	}

	private static IEnumerator InvokeAsyncI<T>(string dialogName, PayloadBase payload, Action onClose) where T : ModalUpgradeDialogBase
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		T dialog = ModalDialogBase.FindDialogObject<T>(dialogName);
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(payload, onClose);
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
		buttonImmediate.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Immediate"), OnClickImmediate);
		// The timed button's subclass handler checks the costs itself.
		buttonTimed.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Timed"), OnClickTimed, true);
		uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
		uiTextBlockType = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Type");
		uiTextBlockAlert = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Alert");
		uiElementAlert = Helper.FindInChildren<UIElement>(gameObject, "Grid: Alert");
		uiTextBlockDuration = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Duration");
		uiElementModel = Helper.FindInChildren<UIElement>(gameObject, "Grid: Model");
		characterViewer = Helper.FindInChildren<CharacterViewer>(gameObject, "CharacterViewer");
		UIElement stats = Helper.FindInChildren<UIElement>(gameObject, "StackPanel: Stats");
		if (stats != null)
		{
			statRows = Helper.FindAllInChildren<UIVariableDecorator>(stats.gameObject);
		}
	}

	protected virtual void InvokeDialog(PayloadBase payload, Action onClose)
	{
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		buttonClose.InstallEventHandlers();
		buttonImmediate.AddButtonHandlers();
		buttonTimed.AddButtonHandlers();
		ShowDialog(true, true, true);
		Populate();
		uiDialogRoot.ForceUpdate();
	}

	private void Populate()
	{
		if (uiTextBlockTitle != null)
		{
			uiTextBlockTitle.Text = GetTitle();
		}
		string typeText = GetTypeText();
		if (uiTextBlockType != null)
		{
			uiTextBlockType.Text = typeText ?? string.Empty;
			uiTextBlockType.Visibility = string.IsNullOrEmpty(typeText) ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible;
		}
		string alertText = GetAlertText();
		bool hasAlert = !string.IsNullOrEmpty(alertText);
		if (uiTextBlockAlert != null)
		{
			uiTextBlockAlert.Text = hasAlert ? alertText : string.Empty;
		}
		if (uiElementAlert != null)
		{
			uiElementAlert.Visibility = hasAlert ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		}
		PopulateStats();
		PopulatePreview();
		UpdateDetails_Immediate();
		UpdateDetails_Timed();
	}

	/// <summary>
	/// The variables fill the stat rows in their order; rows left over are hidden.
	/// </summary>
	private void PopulateStats()
	{
		List<VariableDecorator> variables = GetUpgradeVariables() ?? new List<VariableDecorator>();
		variables.Sort((a, b) => a.Order.CompareTo(b.Order));
		for (int i = 0; i < statRows.Length; i++)
		{
			if (i < variables.Count)
			{
				statRows[i].gameObject.SetActive(true);
				statRows[i].Initialise(variables[i]);
				statRows[i].Refresh();
			}
			else
			{
				statRows[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A character set up by the subclass is shown in the viewer; otherwise its model, if any.
	/// </summary>
	private void PopulatePreview()
	{
		ReleaseModel();
		string skinID;
		string skinColour;
		string weaponID;
		float weaponIndex;
		float weaponPose;
		bool showCharacter = GetCharacterViewerSetup(out skinID, out skinColour, out weaponID, out weaponIndex, out weaponPose);
		if (characterViewer != null)
		{
			characterViewer.gameObject.SetActive(showCharacter);
			if (showCharacter)
			{
				CharacterViewer viewer = characterViewer;
				viewer.SetSkin(skinID, skinColour, weaponID, delegate(bool loaded)
				{
					if (loaded)
					{
						viewer.SetWeaponPose(weaponIndex, weaponPose);
					}
				});
			}
		}
		if (!showCharacter && uiElementModel != null)
		{
			float modelScale;
			string modelPath = GetModelPath(out modelScale);
			if (!string.IsNullOrEmpty(modelPath))
			{
				modelIcon = new UIBuildingIcon(modelPath, uiElementModel.gameObject, 1f, modelScale, Vector3.zero, true, gameObject.layer);
			}
		}
	}

	private void ReleaseModel()
	{
		if (modelIcon != null)
		{
			modelIcon.Release();
			modelIcon = null;
		}
	}

	/// <summary>
	/// Refreshes the immediate button; it is hidden when the subclass offers no immediate action.
	/// </summary>
	protected void UpdateDetails_Immediate()
	{
		CommodityAmount cost;
		string buttonText;
		bool buttonEnabled;
		bool found = GetDetails_Immediate(out cost, out buttonText, out buttonEnabled) && string.IsNullOrEmpty(GetAlertText());
		buttonImmediate.SetVisibility(found ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (found)
		{
			if (cost == null || !buttonImmediate.PopulateForCommodity(cost.Commodity + ":" + cost.Amount.ToString(), buttonText))
			{
				buttonImmediate.PopulateForText(buttonText, null);
			}
			buttonImmediate.EnableButton(buttonEnabled);
		}
	}

	/// <summary>
	/// Refreshes the timed button and the duration text; both are hidden when the subclass offers
	/// no timed action.
	/// </summary>
	protected void UpdateDetails_Timed()
	{
		List<CommodityAmount> costs;
		TimeSpan duration;
		string buttonText;
		bool buttonEnabled;
		bool found = GetDetails_Timed(out costs, out duration, out buttonText, out buttonEnabled) && string.IsNullOrEmpty(GetAlertText());
		buttonTimed.SetVisibility(found ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (uiTextBlockDuration != null)
		{
			uiTextBlockDuration.Text = found ? MenuMode_Helpers.FormatTime(duration) : string.Empty;
			uiTextBlockDuration.Visibility = found ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		}
		if (found)
		{
			if (costs == null || costs.Count == 0 || !buttonTimed.PopulateForCommodity(costs[0].Commodity + ":" + costs[0].Amount.ToString(), buttonText))
			{
				buttonTimed.PopulateForText(buttonText, null);
			}
			buttonTimed.EnableButton(buttonEnabled);
		}
	}

	public virtual void Update()
	{
	}

	protected abstract string GetTitle();

	protected virtual List<VariableDecorator> GetUpgradeVariables()
	{
		return new List<VariableDecorator>();
	}

	protected virtual string GetTypeText()
	{
		return null;
	}

	protected virtual string GetAlertText()
	{
		return string.Empty;
	}

	/// <summary>
	/// The asset key of the model to show, or null for none.
	/// </summary>
	protected virtual string GetModelPath(out float modelScale)
	{
		modelScale = 0f;
		return null;
	}

	/// <summary>
	/// True, with the skin and pose, to show a character instead of a model.
	/// </summary>
	protected virtual bool GetCharacterViewerSetup(out string skinID, out string skinColour, out string weaponID, out float weaponIndex, out float weaponPose)
	{
		skinID = string.Empty;
		skinColour = string.Empty;
		weaponID = string.Empty;
		weaponIndex = 0f;
		weaponPose = 0f;
		return false;
	}

	protected virtual bool GetDetails_Immediate(out CommodityAmount cost, out string buttonText, out bool buttonEnabled)
	{
		cost = null;
		buttonText = string.Empty;
		buttonEnabled = false;
		return false;
	}

	protected virtual bool GetDetails_Timed(out List<CommodityAmount> costs, out TimeSpan duration, out string buttonText, out bool buttonEnabled)
	{
		costs = new List<CommodityAmount>();
		duration = TimeSpan.Zero;
		buttonText = string.Empty;
		buttonEnabled = false;
		return false;
	}

	protected virtual void OnClickImmediate(UIControl control)
	{
	}

	protected virtual void OnClickTimed(UIControl control)
	{
	}

	private void OnClickClose(UIControl control)
	{
		DismissDialogI();
	}

	public override void OnAndroidBackButton()
	{
		DismissDialogI();
	}

	protected void DismissDialogI()
	{
		if (!IsDialogShown())
		{
			return;
		}
		buttonClose.RemoveEventHandlers();
		buttonImmediate.RemoveButtonHandlers();
		buttonTimed.RemoveButtonHandlers();
		ReleaseModel();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		Action close = onClose;
		onClose = null;
		if (close != null)
		{
			close();
		}
	}
}
