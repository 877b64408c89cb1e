/*
 * Loads the dialog scene group when needed, then builds one panel per item that has a prefab
 * inside a stack panel, optionally with separators, and shows the dialog. Each panel owns a
 * purchase button wired to a closure over its item. Panels and separators are instantiated on each
 * invoke and destroyed on each dismiss, so both lists stay empty while the dialog is hidden. Every
 * exit (purchase, footer, close, back) goes through DismissDialog, which tears down panels and
 * handlers before hiding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of things to buy, one panel each from the prefab its item names: the panel's prompt and
/// icon (or the item's own populate callback), and a purchase button with the price that checks
/// the player can pay before the item's purchase handler gets its purchase ID. Up to two footer
/// buttons lead elsewhere.
/// </summary>
public sealed class ModalPurchaseListDialog : ModalDialogBase
{
	/// <summary>
	/// One purchase offered by the list.
	/// </summary>
	public class PurchaseItem
	{
		/// <summary>
		/// Handed back unchanged to onPurchase when this item's button is clicked.
		/// </summary>
		public string purchaseUID;

		/// <summary>
		/// Prefab instantiated for this item; an item whose goPanel is null is skipped and gets no
		/// panel.
		/// </summary>
		public GameObject goPanel;

		public string promptText;

		public UIAtlas iconAtlas;

		public string iconAtlasSprite;

		/// <summary>
		/// Price string given to the panel's purchase button through PopulateForCommodity.
		/// </summary>
		public string commodity;

		public string purchaseButtonText;

		/// <summary>
		/// Runs after the prompt and icon are set, so it can change them or fill other parts of the
		/// panel.
		/// </summary>
		public Action<UIElement> onPopulate;

		public Action<string> onPurchase;
	}

	/// <summary>
	/// Pairs an item with its instantiated element and button, so dismissal can unhook the button
	/// and destroy the element.
	/// </summary>
	private sealed class Panel
	{
		public PurchaseItem item;

		public UIElement uiElement;

		public XUIPurchaseButton button = new XUIPurchaseButton();
	}

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockPrompt;

	private UIStackPanel uiStackPanelItems;

	private XUIButton buttonClose = new XUIButton();

	private XUIButton buttonFooter1 = new XUIButton();

	private XUIButton buttonFooter2 = new XUIButton();

	private Action onFooter1;

	private Action onFooter2;

	/// <summary>
	/// Hold only what the current showing created; DismissDialog destroys the elements and clears
	/// both.
	/// </summary>
	private List<Panel> panels = new List<Panel>();

	private List<UIElement> separators = new List<UIElement>();

	private bool bound;

	public static void InvokeAsync(List<PurchaseItem> items, bool useSeparators, string title, string prompt = null, string footer1Text = null, Action onFooter1 = null, string footer2Text = null, Action onFooter2 = null, float panelScale = 1f)
	{
		// The coroutine runs on the menu controller, so it works before this dialog object has
		// been found or loaded.
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(items, useSeparators, title, prompt, footer1Text, onFooter1, footer2Text, onFooter2, panelScale));
	}

	private static IEnumerator InvokeAsyncI(List<PurchaseItem> items, bool useSeparators, string title, string prompt, string footer1Text, Action onFooter1, string footer2Text, Action onFooter2, float panelScale)
	{
		// When the Dialogs group is not loaded, a wait dialog covers the load, and the dialog
		// object is looked up only after it finishes.
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalPurchaseListDialog dialog = ModalDialogBase.FindDialogObject<ModalPurchaseListDialog>("UIRoot:PurchaseListDialog");
		// If the object is missing or the camera can't be set, nothing shows and no item or footer
		// callback ever runs.
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(items, useSeparators, title, prompt, footer1Text, onFooter1, footer2Text, onFooter2, panelScale);
		}
	}

	private void Bind()
	{
		if (bound)
		{
			return;
		}
		bound = true;
		uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
		uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Prompt");
		uiStackPanelItems = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Items");
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		buttonFooter1.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Footer1"), OnClickFooter1);
		buttonFooter2.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Footer2"), OnClickFooter2);
	}

	/// <summary>
	/// With useSeparators a separator panel goes between items; panelScale scales every panel.
	/// </summary>
	private void InvokeDialog(List<PurchaseItem> items, bool useSeparators, string title, string prompt, string footer1Text, Action onFooter1, string footer2Text, Action onFooter2, float panelScale)
	{
		// Invoking again while shown tears down the old panels and handlers first, so panels do
		// not pile up.
		if (IsDialogShown())
		{
			DismissDialog();
		}
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		uiTextBlockTitle.Text = title ?? string.Empty;
		// The prompt block is optional in the layout; when present it collapses for a null or
		// empty prompt.
		if (uiTextBlockPrompt != null)
		{
			uiTextBlockPrompt.Text = prompt ?? string.Empty;
			uiTextBlockPrompt.Visibility = string.IsNullOrEmpty(prompt) ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible;
		}
		GameObject separatorPrefab = MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPurchasePanel_Separator;
		foreach (PurchaseItem item in items)
		{
			if (item.goPanel == null)
			{
				continue;
			}
			// A separator goes before every panel but the first: three items give two separators.
			// Skipped items add none, since panels.Count grows only for real panels.
			if (useSeparators && panels.Count > 0 && separatorPrefab != null)
			{
				separators.Add(AddPanel(separatorPrefab, panelScale));
			}
			Panel panel = new Panel();
			panel.item = item;
			panel.uiElement = AddPanel(item.goPanel, panelScale);
			PopulatePanel(panel);
			panels.Add(panel);
		}
		this.onFooter1 = onFooter1;
		this.onFooter2 = onFooter2;
		SetupFooter(buttonFooter1, footer1Text);
		SetupFooter(buttonFooter2, footer2Text);
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private UIElement AddPanel(GameObject prefab, float panelScale)
	{
		// The new panel takes the dialog's layer recursively and a unit transform scale; sizing
		// then goes through the element's Scale, so panelScale 0.8 gives (0.8, 0.8).
		GameObject goPanel = UnityEngine.Object.Instantiate(prefab);
		UIElement element = goPanel.GetComponent<UIElement>();
		uiStackPanelItems.AddChild(element);
		Helper.SetLayer(goPanel, gameObject.layer, true);
		goPanel.transform.localScale = Vector3.one;
		element.Scale = new Vector2(panelScale, panelScale);
		return element;
	}

	private void PopulatePanel(Panel panel)
	{
		PurchaseItem item = panel.item;
		UITextBlock prompt = Helper.FindInChildren<UITextBlock>(panel.uiElement, "TextBlock: Prompt");
		if (prompt != null && item.promptText != null)
		{
			prompt.Text = item.promptText;
		}
		UIImage icon = Helper.FindInChildren<UIImage>(panel.uiElement, "Image: Icon");
		if (icon != null)
		{
			// The icon is set only when both atlas and sprite are given, and otherwise is Hidden
			// rather than Collapsed, unlike the prompt and footers.
			bool hasIcon = item.iconAtlas != null && !string.IsNullOrEmpty(item.iconAtlasSprite);
			if (hasIcon)
			{
				icon.Atlas = item.iconAtlas;
				icon.AtlasSprite = item.iconAtlasSprite;
			}
			icon.Visibility = hasIcon ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}
		if (item.onPopulate != null)
		{
			item.onPopulate(panel.uiElement);
		}
		// The closure captures this panel, so each button reports its own item with no index
		// lookup.
		panel.button.Bind(Helper.FindInChildren<UIButton>(panel.uiElement, "Button: Purchase"), delegate(UIControl uiControl)
		{
			OnClickPurchase(panel.item);
		});
		panel.button.PopulateForCommodity(item.commodity, item.purchaseButtonText ?? string.Empty);
		panel.button.AddButtonHandlers();
	}

	private void SetupFooter(XUIButton button, string text)
	{
		// A null or empty label collapses the footer and unhooks its handler, so an unlabeled
		// footer can't be clicked.
		bool shown = !string.IsNullOrEmpty(text);
		button.SetVisibility(shown ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (shown)
		{
			button.SetText(text);
			button.InstallEventHandlers();
		}
		else
		{
			button.RemoveEventHandlers();
		}
	}

	private void DismissDialog()
	{
		foreach (Panel panel in panels)
		{
			panel.button.RemoveButtonHandlers();
			uiStackPanelItems.DestroyChild(panel.uiElement);
		}
		panels.Clear();
		foreach (UIElement separator in separators)
		{
			uiStackPanelItems.DestroyChild(separator);
		}
		separators.Clear();
		buttonClose.RemoveEventHandlers();
		buttonFooter1.RemoveEventHandlers();
		buttonFooter2.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void OnClickPurchase(PurchaseItem item)
	{
		// Dismissal destroys every panel, this one included; the item comes in as an argument, so
		// the handler still gets its purchase ID.
		DismissDialog();
		if (item.onPurchase != null)
		{
			item.onPurchase(item.purchaseUID);
		}
	}

	private void OnClickFooter1(UIControl uiControl)
	{
		// Read before DismissDialog and run after it, so the footer action starts with the list
		// already torn down.
		Action footer = onFooter1;
		DismissDialog();
		if (footer != null)
		{
			footer();
		}
	}

	private void OnClickFooter2(UIControl uiControl)
	{
		Action footer = onFooter2;
		DismissDialog();
		if (footer != null)
		{
			footer();
		}
	}

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}

	/// <summary>
	/// Back only closes; no footer or purchase callback runs.
	/// </summary>
	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}
}
