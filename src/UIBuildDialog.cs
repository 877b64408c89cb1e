/*
 * Runs a build menu as one shared dialog that static Show creates from a prefab when none exists
 * and slides in. Its four category tabs (Economy, Defence, Support, Decoration) each pair a tab
 * button with a scroll viewer, and a viewer's stack panel is filled with build panels only the
 * first time its category is selected. The static buildingType picks the active category and keeps
 * its value after the dialog is destroyed, so a new instance opens on the last category used. Show
 * and Hide start a vertical slide through TransitionShow, and Update advances it every frame. When
 * a slide-out finishes, the dialog is destroyed and the static reference cleared, so the next Show
 * instantiates a fresh one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed class UIBuildDialog : MonoBehaviour
{
	/// <summary>
	/// Wraps one tab UIButton and tracks whether it is enabled, highlighted or pressed. From those
	/// flags it sets the child border sprite, text colour and grid scale. Bind must run before any
	/// event or skin method is called.
	/// </summary>
	public sealed class UIBottomStripButton
	{
		/// <summary>
		/// Grid scale while the button is held down; released buttons go back to Vector2.one.
		/// </summary>
		private static readonly Vector2 scaleWhenPressed = new Vector2(0.9f, 0.9f);

		private static readonly Color colourTextDisabled = new Color32(255, 255, 255, 255);
		private static readonly Color colourTextDefault = new Color32(255, 255, 255, 255);
		private static readonly Color colourTextPressed = new Color32(255, 255, 255, 255);

		private UIButton							uiButton 				= null;
		private UIGrid								uiGridButton 			= null;
		private UIBorder							uiBorder 				= null;
		private UITextBlock							uiTextBlock 			= null;
		private Action<UIControl>					onClickDelegate 		= null;
		private bool								isHighlighted 			= false;
		private bool								isPressed 				= false;
		private bool								isEnabled 				= true;

		/// <summary>
		/// Lets the dialog create its tab fields eagerly; Awake later finds the real buttons and
		/// calls Bind.
		/// </summary>
		public UIBottomStripButton()
		{
		}

		public UIBottomStripButton(UIButton uiButton, Action<UIControl> onClick)
		{
			this.Bind(uiButton, onClick);
		}

		public void Bind(UIButton uiButton, Action<UIControl> onClick)
		{
			this.uiButton = uiButton;
			// Children are found by name, and the skin methods use all three without checks, so
			// the button needs "Grid", "Border" and "TextBlock" children.
			this.uiGridButton = Helper.FindInChildren<UIGrid>(this.uiButton, "Grid");
			this.uiBorder = Helper.FindInChildren<UIBorder>(this.uiButton, "Border");
			this.uiTextBlock = Helper.FindInChildren<UITextBlock>(this.uiButton, "TextBlock");
			this.onClickDelegate = onClick;
		}

		/// <summary>
		/// ResetAllEvents first, so calling this twice does not subscribe twice. A press
		/// (onClickEvent) only shows the pressed skin through OnHold. The delegate fires on release
		/// through OnClick, and leaving the button restores the default skin.
		/// </summary>
		public void InstallEventHandlers()
		{
			uiButton.ResetAllEvents();
			uiButton.onReleaseEvent += OnClick;
			uiButton.onClickEvent += OnHold;
			uiButton.onLeaveEvent += OnLeave;
		}

		public void RemoveEventHandlers()
		{
			uiButton.ResetAllEvents();
		}

		public void SetActive(bool isActive)
		{
			uiButton.gameObject.SetActive(isActive);
		}

		public UIElement.VisibilityType GetVisibility()
		{
			return uiButton.Visibility;
		}

		public void SetVisibility(UIElement.VisibilityType visibility)
		{
			uiButton.Visibility = visibility;
		}

		/// <summary>
		/// Dispatches to the overloads below, which reskin only when the enabled state actually
		/// changes, so repeated calls do nothing.
		/// </summary>
		public void EnableButton(bool enableButton)
		{
			if (enableButton) 
			{
				EnableButton();
			}
			else
			{
				DisableButton();
			}
		}

		public bool IsEnabled()
		{
			return isEnabled;
		}

		public void EnableButton()
		{
			if (!isEnabled)
			{
				isEnabled = true;
				SkinAsDefault();
			}
		}

		public void DisableButton()
		{
			if (isEnabled)
			{
				isEnabled = false;
				SkinAsDisabled();
			}
		}

		/// <summary>
		/// force reapplies the skin even if the flag is unchanged. While disabled, the flag is
		/// still stored but the disabled skin stays; a later EnableButton shows the highlight
		/// through SkinAsDefault.
		/// </summary>
		public void HighlightButton(bool highlightButton, bool force = false)
		{
			if (isHighlighted != highlightButton || force)
			{
				isHighlighted = highlightButton;
				if (isEnabled)
				{
					SkinAsDefault();
				}
			}
		}

		public UIButton GetUIButton() 
		{
			return uiButton;
		}

		/// <summary>
		/// Ignored while disabled. isPressed is cleared before reskinning so a highlighted button
		/// goes back to full scale. After posting the select sound event, it passes the control to
		/// the delegate, which for this dialog is a category filter handler.
		/// </summary>
		public void OnClick(UIControl uiControl)
		{
			if (!isEnabled)
			{
				return;
			}
			isPressed = false;
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			SkinAsDefault();
			if (onClickDelegate != null)
			{
				onClickDelegate(uiControl);
			}
		}

		/// <summary>
		/// Bound to the button's press event. Setting isPressed makes SkinAsPressed shrink the grid
		/// to scaleWhenPressed.
		/// </summary>
		public void OnHold(UIControl uiControl) 
		{
			if (!isEnabled) 
			{
				return;
			}
			isPressed = true;
			SkinAsPressed();	
		}

		/// <summary>
		/// Dragging off the button cancels the pressed look without calling the delegate.
		/// </summary>
		public void OnLeave(UIControl uiControl)
		{
			if (!isEnabled)
			{
				return;
			}

			isPressed = false;
			SkinAsDefault();
		}

		/// <summary>
		/// A highlighted button reuses the pressed skin, so the selected tab shows "Button_MainOn"
		/// at full scale unless it is being held.
		/// </summary>
		private void SkinAsDefault()
		{
			if (isHighlighted)
			{
				SkinAsPressed();
				return;
			}

			uiBorder.AtlasSprite = "Button_MainOff";
			uiTextBlock.FontColour = colourTextDefault;
			uiGridButton.Scale = Vector2.one;
		}

		private void SkinAsPressed()
		{
			uiBorder.AtlasSprite = "Button_MainOn";
			uiTextBlock.FontColour = colourTextPressed;
			uiGridButton.Scale = isPressed ? scaleWhenPressed : Vector2.one;
		}

		private void SkinAsDisabled()
		{
			uiBorder.AtlasSprite = "Button_MainOff";
			uiTextBlock.FontColour = colourTextDisabled;
			uiGridButton.Scale = Vector2.one;
		}
	}

	/// <summary>
	/// Null when the prefab has no "Button:Cancel"; Awake and OnDestroy check this before using it.
	/// </summary>
	private UIButton							buttonCancel 			= null;
	/// <summary>
	/// Notification badges for the tabs. Each stays null when its tab button was not found in
	/// Awake, and RefreshNotifications skips null ones.
	/// </summary>
	private NotificationIcon            		iconEconomy             = null;
	private NotificationIcon            		iconDefence             = null;
	private NotificationIcon            		iconSupport             = null;
	private NotificationIcon            		iconDecoration          = null;
	/// <summary>
	/// Created with the dialog so that Refresh and OnDestroy can call them even when the matching
	/// button is missing; GetUIButton then returns null.
	/// </summary>
	private UIBottomStripButton        			buttonEconomy           = new UIBottomStripButton();
	private UIBottomStripButton        			buttonDefence           = new UIBottomStripButton();
	private UIBottomStripButton        			buttonSupport           = new UIBottomStripButton();
	private UIBottomStripButton        			buttonDecoration        = new UIBottomStripButton();
	private UIScrollViewer						scrollViewerEconomy		= null;
	private UIScrollViewer						scrollViewerDefence		= null;
	private UIScrollViewer						scrollViewerSupport		= null;
	private UIScrollViewer						scrollViewerDecoration	= null;
	/// <summary>
	/// Content stack panel of each scroll viewer, keyed by the same category strings that
	/// buildingType holds. It only has entries for viewers Awake found.
	/// </summary>
	private Dictionary<string, UIStackPanel>	stackPanelContent		= new Dictionary<string, UIStackPanel>();

	/// <summary>
	/// The single live dialog object. It is set by Show and cleared when a slide-out completes in
	/// UpdateYTransform.
	/// </summary>
	private static GameObject					dialog					= null;

	/// <summary>
	/// Base ID of a panel to scroll to. Update keeps retrying until the panel has a laid-out size,
	/// then clears it.
	/// </summary>
	private string								focusOnPanelBaseID		= string.Empty;
	/// <summary>
	/// Stops Hide from running twice during one slide-out; Show sets it back to false.
	/// </summary>
	private static bool							hiding					= false;
	/// <summary>
	/// Static, so the chosen category outlives the dialog instance. It defaults to "Defence".
	/// </summary>
	private static string               		buildingType            = "Defence";

	/// <summary>
	/// Y offsets applied to "Grid:Dialog". 600 is the hidden position and 0.00001 the shown one.
	/// </summary>
	private float								sourceYOffset 			= 0f;
	private float								destinationYOffset 		= 0f;
	private float								transformDuration		= 0.5f;
	/// <summary>
	/// Seconds into the current slide, clamped to transformDuration (0.5).
	/// </summary>
	private float								transformTime			= 0f;
	private ZALVATIA.EaseValue						easeInValue				= new ZALVATIA.EaseValue(ZALVATIA.EasingFunctions.EaseType.CircEaseOut);
	private ZALVATIA.EaseValue						easeOutValue			= new ZALVATIA.EaseValue(ZALVATIA.EasingFunctions.EaseType.CircEaseIn);
	/// <summary>
	/// Null when no slide is running. Otherwise it points at easeInValue or easeOutValue, and
	/// UpdateYTransform compares it by reference with easeOutValue to decide whether to destroy the
	/// dialog.
	/// </summary>
	private ZALVATIA.EaseValue						easeValue				= null;

	public static void Show()
	{
		UIHelper.ShowServerWaitDialog(5f);
		// Becomes false once a background fader takes over closing the wait dialog in its
		// completion callback; otherwise the wait dialog is closed at the end of Show.
		bool shouldDismissWaitDialog = true;
		if (!dialog)
		{
			// Awake runs no later than the SetActive below, so the tabs and the current category's
			// panels exist before TransitionShow starts the slide.
			dialog = MonoBehaviour.Instantiate(MonoSingleton<UIGame>.Instance.prefabDialogBuild);
		}
		if (dialog)
		{
			dialog.name = MonoSingleton<UIGame>.Instance.prefabDialogBuild.name;
			dialog.SetActive(true);
			UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
			if (uiBuildDialog)
			{
				uiBuildDialog.TransitionShow(true);
				// Clears any stale focus request; ShowAndFocus sets a new one after Show returns.
				uiBuildDialog.focusOnPanelBaseID = string.Empty;
				UIBorder bgTrans = Helper.FindInChildren<UIBorder>(uiBuildDialog, "Border:BGTrans");
				if (bgTrans)
				{
					UIFader fader = Helper.GetOrAddComponent<UIFader>(bgTrans);
					if (fader != null)
					{
						shouldDismissWaitDialog = false;
						fader.OnComplete(() =>
						{
							UIHelper.DismissServerWaitDialog();
						});
						fader.SetMode(UIFader.Mode.UISingle);
						// Fades the background from 0 to 1 over 0.33 seconds with a cubic
						// ease-out.
						fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.33f);
					}
				}
			}
			if (ModalBottomStripDialog.GetDialog() != null)
			{
				// Slides the bottom strip away while this dialog is open; Hide brings it back.
				ModalBottomStripDialog.GetDialog().TransitionShow(false);
			}
			
			MetaCard fakeCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(CardDefinitionManager.fakeCard.IID);
			// The card needs both X and Y before its cell is looked up. Note that GridLocation
			// takes GridY first, then GridX.
			if (fakeCard != null && fakeCard.X != null && fakeCard.Y != null)
			{		
				GridLocation location = new GridLocation(fakeCard.GridY, fakeCard.GridX);
				GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(location);
				if (gridCell != null)
				{
					if (gridCell.BuildingObj != null)
					{
						UICanvasDrawerHelper.DestroyCanvasDrawer(gridCell.BuildingObj);
					}
				}
			}

			hiding = false;
		}

		if (shouldDismissWaitDialog)
		{
			UIHelper.DismissServerWaitDialog();
		}
	}

	/// <summary>
	/// The type is set before Show so that a newly created dialog's Awake opens that category. The
	/// focus ID is set after Show because Show clears it; Update then scrolls to the panel.
	/// </summary>
	public static void ShowAndFocus(string buildingType, string buildingBaseID)
	{
		UIBuildDialog.buildingType = buildingType;
		UIBuildDialog.Show();
		if (dialog != null)
		{
			UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
			if (uiBuildDialog)
			{
				uiBuildDialog.focusOnPanelBaseID = buildingBaseID;
			}
		}
	}

	/// <summary>
	/// Does nothing when there is no dialog or a slide-out is already under way. It starts the
	/// slide-out and fades the background from 1 to 0. Destroying the dialog is left to
	/// UpdateYTransform when the slide ends.
	/// </summary>
	public static void Hide()
	{
		if (dialog && !hiding)
		{
			UIBuildDialog dlg = dialog.GetComponent<UIBuildDialog>();
			if (dlg) {
				dlg.TransitionShow(false);
				dlg.focusOnPanelBaseID = string.Empty;
				UIBorder bgTrans = Helper.FindInChildren<UIBorder>(dlg, "Border:BGTrans");
				if (bgTrans) {
					UIFader fader = Helper.GetOrAddComponent<UIFader>(bgTrans);
					if (fader != null) {
						fader.SetMode(UIFader.Mode.UISingle);
						fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 1f, 0f, 0.33f);
					}
				}
			}
			if (ModalBottomStripDialog.GetDialog() != null) {
				ModalBottomStripDialog.GetDialog().TransitionShow(true);
			}
			hiding = true;
			// Called after hiding is set, so the tutorial arrow sees the dialog as closing.
			MenuMode_MainMenu.UpdateTutorialArrow();
		}
	}

	/// <summary>
	/// True from the start of a slide-in, since the destination is already 0.00001, below 1. It
	/// becomes false as soon as Hide sets the destination to 600, even while the dialog is still
	/// sliding out.
	/// </summary>
	public static bool IsShowing()
	{
		if (dialog)
		{
			UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
			if (uiBuildDialog && uiBuildDialog.isActiveAndEnabled && uiBuildDialog.destinationYOffset < 1f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// False when there is no dialog; otherwise true while a slide is running.
	/// </summary>
	public static bool IsTransitioning()
	{
		if (dialog)
		{
			UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
			if (uiBuildDialog)
			{
				return uiBuildDialog.Transitioning();
			}
		}
		return false;
	}

	/// <summary>
	/// Each tab getter returns null when no dialog exists or the tab button was not found.
	/// </summary>
	public static UIButton GetDefenceButton()
    {
        if (dialog)
        {
            UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
            if (uiBuildDialog)
            {
                return uiBuildDialog.buttonDefence.GetUIButton();
            }
        }
        return null;
    }

	public static UIButton GetSupportButton()
    {
        if (dialog)
        {
            UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
            if (uiBuildDialog)
            {
                return uiBuildDialog.buttonSupport.GetUIButton();
            }
        }
        return null;
    }

	public static UIButton GetEconomyButton()
    {
        if (dialog)
        {
            UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
            if (uiBuildDialog)
            {
                return uiBuildDialog.buttonEconomy.GetUIButton();
            }
        }
        return null;
    }

	public static UIButton GetDecorationButton()
	{
		if (dialog)
		{
			UIBuildDialog uiBuildDialog = dialog.GetComponent<UIBuildDialog>();
			if (uiBuildDialog)
			{
				return uiBuildDialog.buttonDecoration.GetUIButton();
			}
		}
		return null;
	}

	public static string GetBuildingType()
	{
		return buildingType;
	}

	public static GameObject GetDialog()
	{
		return UIBuildDialog.dialog;
	}

	void Awake()
	{
		// The handler is removed before it is added so that it is never subscribed twice.
		buttonCancel = Helper.FindInChildren<UIButton> (gameObject, "Button:Cancel");
		if (buttonCancel) 
		{
			buttonCancel.onReleaseEvent -= this.OnCancel;
			buttonCancel.onReleaseEvent += this.OnCancel;
		}

		// Only tabs whose button is found get event handlers and a badge from their
		// "Grid:NotificationIcon" child.
		buttonEconomy.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Economy"), this.OnEconomyFilter);
		if (buttonEconomy.GetUIButton())
		{
			buttonEconomy.InstallEventHandlers();
			iconEconomy = new NotificationIcon(Helper.FindInChildren<UIElement>(buttonEconomy.GetUIButton(), "Grid:NotificationIcon"));
		}

		buttonDefence.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Defence"), this.OnDefenceFilter);
		if (buttonDefence.GetUIButton())
		{
			buttonDefence.InstallEventHandlers();
			iconDefence = new NotificationIcon(Helper.FindInChildren<UIElement>(buttonDefence.GetUIButton(), "Grid:NotificationIcon"));
		}

		buttonSupport.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Support"), this.OnSupportFilter);
		if (buttonSupport.GetUIButton())
		{
			buttonSupport.InstallEventHandlers();
			iconSupport = new NotificationIcon(Helper.FindInChildren<UIElement>(buttonSupport.GetUIButton(), "Grid:NotificationIcon"));
		}

		buttonDecoration.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Decoration"), this.OnDecorationFilter);
		if (buttonDecoration.GetUIButton())
		{
			buttonDecoration.InstallEventHandlers();
			iconDecoration = new NotificationIcon(Helper.FindInChildren<UIElement>(buttonDecoration.GetUIButton(), "Grid:NotificationIcon"));
		}

		scrollViewerEconomy = Helper.FindInChildren<UIScrollViewer>(gameObject, "ScrollViewer:Economy");
		if (scrollViewerEconomy)
		{
			// Maps the category name to that viewer's content stack panel for Refresh, Populate
			// and Update.
			stackPanelContent.Add("Economy", Helper.FindInChildren<UIStackPanel>(scrollViewerEconomy, "StackPanel:Content"));
		}
		scrollViewerDefence = Helper.FindInChildren<UIScrollViewer>(gameObject, "ScrollViewer:Defence");
		if (scrollViewerDefence)
		{
			stackPanelContent.Add("Defence", Helper.FindInChildren<UIStackPanel>(scrollViewerDefence, "StackPanel:Content"));
		}
		scrollViewerSupport = Helper.FindInChildren<UIScrollViewer>(gameObject, "ScrollViewer:Support");
		if (scrollViewerSupport)
		{
			stackPanelContent.Add("Support", Helper.FindInChildren<UIStackPanel>(scrollViewerSupport, "StackPanel:Content"));
		}
		scrollViewerDecoration = Helper.FindInChildren<UIScrollViewer>(gameObject, "ScrollViewer:Decoration");
		if (scrollViewerDecoration)
		{
			stackPanelContent.Add("Decoration", Helper.FindInChildren<UIStackPanel>(scrollViewerDecoration, "StackPanel:Content"));
		}

		// Shows only the tabs named in the configured building type filters and sets the grid's
		// column count to match. For example, filters {"Defence","Economy"} give 2 columns, with
		// Support and Decoration collapsed. If the grid is missing, the tabs keep their prefab
		// visibility.
		UIUniformGrid uniformGrid = Helper.FindInChildren<UIUniformGrid>(gameObject, "UniformGrid:Types");
		if (uniformGrid)
		{
			string[] buildingTypeFilters = MetaConstsManager.metaConsts.buildingTypeFilters;
			int columns = 0;
			if (Enumerable.Contains<string>(buildingTypeFilters, "Defence"))
			{
				buttonDefence.SetVisibility(UIElement.VisibilityType.Visible);
				columns++;
			}
			else
			{
				buttonDefence.SetVisibility(UIElement.VisibilityType.Collapsed);
			}

			if (Enumerable.Contains<string>(buildingTypeFilters, "Economy"))
			{
				buttonEconomy.SetVisibility(UIElement.VisibilityType.Visible);
				columns++;
			}
			else
			{
				buttonEconomy.SetVisibility(UIElement.VisibilityType.Collapsed);
			}

			if (Enumerable.Contains<string>(buildingTypeFilters, "Support"))
			{
				buttonSupport.SetVisibility(UIElement.VisibilityType.Visible);
				columns++;
			}
			else
			{
				buttonSupport.SetVisibility(UIElement.VisibilityType.Collapsed);
			}

			if (Enumerable.Contains<string>(buildingTypeFilters, "Decoration"))
			{
				buttonDecoration.SetVisibility(UIElement.VisibilityType.Visible);
				columns++;
			}
			else
			{
				buttonDecoration.SetVisibility(UIElement.VisibilityType.Collapsed);
			}

			if (uniformGrid != null) {
				uniformGrid.Columns = columns;
			}
		}

		// Updates the badges without resetting any, then highlights the current category's tab and
		// fills its panel on first use.
		RefreshNotifications(false);
		Refresh ();

		MenuController gameMenuController = MonoSingleton<MenuController>.Instance;
		// Registers the back button handler; OnDestroy pops it.
		gameMenuController.PushBackButtonDelegate (this.OnAndroidBackButton, false);
	}

	/// <summary>
	/// Advances the slide every frame, then tries any pending scroll-to request.
	/// </summary>
	void Update()
	{
		UpdateYTransform();

		// The request stays pending until both the viewer and the target panel have a laid-out
		// width. A base ID not found in the current category stays pending, so the search repeats
		// every frame.
		if (!string.IsNullOrEmpty(focusOnPanelBaseID))
		{
			UIScrollViewer scrollView = null;
			switch(buildingType) 
			{
			case "Economy":
				scrollView = scrollViewerEconomy;
				break;
			case "Defence":
				scrollView = scrollViewerDefence;				
				break;
			case "Support":
				scrollView = scrollViewerSupport;
				break;
			case "Decoration":
				scrollView = scrollViewerDecoration;
				break;
			default:
				break;
			}
			UIStackPanel contentStackPanel;
			if (scrollView != null && stackPanelContent != null && stackPanelContent.TryGetValue(buildingType, out contentStackPanel))
			{
				UIBuildPanel[] uiBuildPanels = contentStackPanel.GetComponentsInChildren<UIBuildPanel>();
				if (uiBuildPanels != null)
				{
					// Finds the first panel whose definition's baseID matches the requested ID.
					int index = uiBuildPanels.FindIndex(0, x => { return x.GetDefinition().baseID == focusOnPanelBaseID; });
					if (index >= 0)
					{
						UIBuildPanel uiBuildPanel = uiBuildPanels[index];
						Rect viewerRect = UIUtility.CalculateRenderRect(scrollView);
						Rect panelRect = UIUtility.CalculateRenderRect(uiBuildPanel.GetUIButton());
						if (viewerRect.width > 0 && panelRect.width > 0)
						{
							focusOnPanelBaseID = string.Empty;
							float viewerXCenter = viewerRect.center.x;
							float panelXCenter = panelRect.center.x;
							// The target is the horizontal distance between the centres. For
							// example, a viewer centre of 400 and a panel centre of 1000 give a
							// target of (600,0,0).
							Vector3 targetPosition = new Vector3(panelXCenter - viewerXCenter, 0, 0);
							scrollView.SetTargetPosition(targetPosition, false);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Pops the back button handler, clears the current category's notification if the manager
	/// still exists, and detaches the cancel and tab handlers.
	/// </summary>
	void OnDestroy()
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate (this.OnAndroidBackButton);
		if (MonoSingletonAuto<UIBuildNotificationManager>.ValidInstance()) 
		{
			MonoSingletonAuto<UIBuildNotificationManager>.Instance.ResetNotificationForBuildingType(buildingType);
		}

		if (buttonCancel)
		{
			buttonCancel.onReleaseEvent -= this.OnCancel;
		}

		buttonDefence.RemoveEventHandlers();
		buttonEconomy.RemoveEventHandlers();
		buttonSupport.RemoveEventHandlers();
		buttonDecoration.RemoveEventHandlers();
	}

	private void OnCancel(UIControl control)
	{
		Hide();
	}

	/// <summary>
	/// The back button is handled as if cancel had been pressed, which calls Hide.
	/// </summary>
	private void OnAndroidBackButton()
	{
		OnCancel (buttonCancel);
	}

	/// <summary>
	/// Reselecting the current category does nothing. RefreshNotifications(true) runs before
	/// buildingType changes, so it is the category being left whose notification is reset. After
	/// that, the badges are redrawn and Refresh shows the new category. The other three filter
	/// handlers follow the same steps.
	/// </summary>
	private void OnEconomyFilter(UIControl uiControl)
	{
		if (!String.Equals(buildingType, "Economy") )
		{
			RefreshNotifications(true);
			buildingType = "Economy";
			Fabric.EventManager.Instance.PostEvent("Hud/Select", this.gameObject);
			Refresh();
		}
	}

	private void OnDefenceFilter(UIControl uiControl)
	{
		if (!String.Equals(buildingType, "Defence") )
		{
			RefreshNotifications(true);
			buildingType = "Defence";
			Fabric.EventManager.Instance.PostEvent("Hud/Select", this.gameObject);
			Refresh();
		}
	}

	private void OnSupportFilter(UIControl uiControl)
	{
		if (!String.Equals(buildingType, "Support") )
		{
			RefreshNotifications(true);
			buildingType = "Support";
			Fabric.EventManager.Instance.PostEvent("Hud/Select", this.gameObject);
			Refresh();
		}
	}

	private void OnDecorationFilter(UIControl uiControl)
	{
		if (!String.Equals(buildingType, "Decoration") )
		{
			RefreshNotifications(true);
			buildingType = "Decoration";
			Fabric.EventManager.Instance.PostEvent("Hud/Select", this.gameObject);
			Refresh();
		}
	}

	/// <summary>
	/// When reset is true, it clears the current buildingType's notification first, then redraws
	/// each found badge from the manager's flags.
	/// </summary>
	private void RefreshNotifications(bool reset)
	{
		if (reset)
		{
			MonoSingletonAuto<UIBuildNotificationManager>.Instance.ResetNotificationForBuildingType(buildingType);
		}
		if (iconEconomy != null)
		{
			iconEconomy.Update(MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotificationForBuildingType("Economy"));
		}
		if (iconDefence != null)
		{
			iconDefence.Update(MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotificationForBuildingType("Defence"));
		}
		if (iconSupport != null)
		{
			iconSupport.Update(MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotificationForBuildingType("Support"));
		}
		if (iconDecoration != null)
		{
			iconDecoration.Update(MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotificationForBuildingType("Decoration"));
		}
	}

	private void Refresh()
	{
		// Set to the selected category's viewer so that the fade delays below can account for its
		// scroll position.
		UIScrollViewer scrollView = null;
		// Forces every tab to unhighlight so their skins are reapplied; the selected tab is then
		// highlighted inside the switch.
		if (buttonDefence.GetUIButton())
		{
			buttonDefence.HighlightButton(false, true);
		}
		if (buttonEconomy.GetUIButton())
		{
			buttonEconomy.HighlightButton(false, true);
		}
		if (buttonSupport.GetUIButton())
		{
			buttonSupport.HighlightButton(false, true);
		}
		if (buttonDecoration.GetUIButton())
		{
			buttonDecoration.HighlightButton(false, true);
		}
		// Each known category shows its own viewer and collapses the other three. Any other value
		// leaves the viewers unchanged and scrollView null.
		switch(buildingType) 
		{
		case "Defence":
			if (buttonDefence.GetUIButton())
			{
				buttonDefence.HighlightButton(true);
			}
			if (scrollViewerEconomy)
			{
				scrollViewerEconomy.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerDefence)
			{
				scrollViewerDefence.Visibility = UIElement.VisibilityType.Visible;
			}
			if (scrollViewerSupport)
			{
				scrollViewerSupport.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerDecoration)
			{
				scrollViewerDecoration.Visibility = UIElement.VisibilityType.Collapsed;
			}
			scrollView = scrollViewerDefence;
			break;
		case "Economy":
			if (buttonEconomy.GetUIButton())
			{
				buttonEconomy.HighlightButton(true);
			}
			if (scrollViewerEconomy)
			{
				scrollViewerEconomy.Visibility = UIElement.VisibilityType.Visible;
			}
			if (scrollViewerDefence)
			{
				scrollViewerDefence.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerSupport)
			{
				scrollViewerSupport.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerDecoration)
			{
				scrollViewerDecoration.Visibility = UIElement.VisibilityType.Collapsed;
			}
			scrollView = scrollViewerEconomy;
			break;
		case "Support":
			if (buttonSupport.GetUIButton())
			{
				buttonSupport.HighlightButton(true);
			}
			if (scrollViewerEconomy)
			{
				scrollViewerEconomy.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerDefence)
			{
				scrollViewerDefence.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerSupport)
			{
				scrollViewerSupport.Visibility = UIElement.VisibilityType.Visible;
			}
			if(scrollViewerDecoration)
			{
				scrollViewerDecoration.Visibility = UIElement.VisibilityType.Collapsed;
			}
			scrollView = scrollViewerSupport;
			break;
		case "Decoration":
			if (buttonDecoration.GetUIButton())
			{
				buttonDecoration.HighlightButton(true);
			}
			if (scrollViewerEconomy)
			{
				scrollViewerEconomy.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerDefence)
			{
				scrollViewerDefence.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if (scrollViewerSupport)
			{
				scrollViewerSupport.Visibility = UIElement.VisibilityType.Collapsed;
			}
			if(scrollViewerDecoration)
			{
				scrollViewerDecoration.Visibility = UIElement.VisibilityType.Visible;
			}
			scrollView = scrollViewerDecoration;
			break;
		}
		if (stackPanelContent[buildingType] != null && buildingType != null)
		{
			// An empty panel means this category has not been visited yet, so it is built.
			// Otherwise the existing panels have their fades restarted.
			if (stackPanelContent[buildingType].Children.Count == 0)
			{
				// Skips definitions that are null or cannot be shown in the build panel. Each one
				// is reduced to its level zero friendlyID, without duplicates, so every building
				// family appears once.
				IEnumerable<BuildingCardDefinition> allBuildings = BuildingCardDefinition.DefinitionsByBuildingType(buildingType);
				
				List<string> filteredBaseIDs = new List<string>();
				foreach (BuildingCardDefinition def in allBuildings)
				{
					if (def == null || !def.CanDisplayInBuildPanel() )
					{
						continue;
					}
					BuildingCardDefinition zeroDef = def.LevelZeroDefinition();
					if (zeroDef == null)
					{
						continue;
					}
					if (!filteredBaseIDs.Contains(zeroDef.friendlyID) )
					{
						filteredBaseIDs.Add(zeroDef.friendlyID);
					}
				}
				
				// sort predicate
				filteredBaseIDs.Sort((string x, string y) => {
					// Sorted ascending by priority. 0 means neither missing dependencies nor at
					// the building limit. Missing dependencies give 10001 + level*10. At the limit
					// with a later increase gives 10000 + increase level*10; at the limit with no
					// increase gives 20000. For example, a limit that rises at level 3 (10030)
					// sorts before a dependency on level 5 (10051).
					BuildingCardDefinition[] defs = {
						MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(x),
						MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(y)
					};
					int[] priorities = { 0, 0 };
					for (int i = 0; i < defs.Length; ++i)
					{
						List<string> missingDependencies = defs[i].GetMissingDependencies();
						int resourceCount = MonoSingletonAuto<ProfileManager>.Instance.CountResources(defs[i].friendlyID, true, true);
						int resourceLimit = defs[i].BuildingLimit();
						if (missingDependencies.Count > 0) 
						{
							int level = 0;
							for (int j = 0; j < missingDependencies.Count; ++j)
							{
								// Only entries split into exactly two parts by ':' and not
								// starting with "commodity" count, and the last such entry sets
								// the level. TryParse leaves 0 when the second part is not a
								// number, so "name:4" gives 10041.
								string[] dependencyParts = missingDependencies[j].Split(':');
								if (dependencyParts.Length == 2 && !dependencyParts[0].StartsWith("commodity"))
								{
									int.TryParse(dependencyParts[1], out level);
								}
							}
							priorities[i] = 10001 + (level * 10);
						}
						else if (resourceCount >= resourceLimit) 
						{
							int nextResourceOffset = defs[i].BuildingLimitIncreasesAtLevel();
							if (nextResourceOffset > 0) 
							{
								priorities[i] = 10000 + (nextResourceOffset * 10);
							}
							else
							{
								priorities[i] = 20000;
							}
						}
					}
					if (priorities[0] == 0 && priorities[1] == 0)
					{
						// When both are buildable now, they are ordered by the difference of their
						// level-up cost sort keys.
						return defs[0].LevelUpCostSortKey() - defs[1].LevelUpCostSortKey();
					}
					return priorities[0] - priorities[1];
				});

				Populate(filteredBaseIDs);
			}
			else
			{
				// Fades are staggered by 0.15 s per panel, minus 0.15 s for each panel width
				// scrolled past, plus whatever is left of the slide minus 0.15. For example, i=4,
				// scroll x 250 and width 100 give floor 2.5 = 2, so 0.6-0.3 = 0.3. With
				// transformTime 0.1, another 0.5-0.1-0.15 = 0.25 is added, for 0.55.
				for (int i = 0; i < stackPanelContent[buildingType].Children.Count; i++)
				{
					UIBuildPanel uiBuildPanel = stackPanelContent[buildingType].Children[i].GetComponentInChildren<UIBuildPanel>();

					float panelFadeDelay = i * 0.15f;
					if (scrollView != null)
					{
						int panelsScrolledOffScreen = Mathf.FloorToInt(scrollView.ScrollPosition.x / stackPanelContent[buildingType].Children[i].RenderSize.width);
						panelFadeDelay = Mathf.Max(0f, panelFadeDelay - (panelsScrolledOffScreen * 0.15f));
					}
					panelFadeDelay += Mathf.Max(0f, transformDuration - transformTime - 0.15f);
					if (uiBuildPanel != null)
					{
						uiBuildPanel.RefreshNotificationIcon();
						uiBuildPanel.FadeDelay = panelFadeDelay;
						uiBuildPanel.StartFade();
					}
				}
			}
		}
		MenuMode_MainMenu.UpdateTutorialArrow();
	}

	/// <summary>
	/// Creates one panel per ID, in sorted order, inside the current category's stack panel. Its
	/// fade delay is the remaining slide time minus 0.15 plus 0.15 s per index, with no scroll
	/// adjustment because a new panel starts unscrolled.
	/// </summary>
	void Populate(List<string> baseItems)
	{
		for( int i=0; i < baseItems.Count ; i ++) {
			GameObject newPanel = MonoBehaviour.Instantiate(MonoSingleton<UIGame>.Instance.prefabPanelBuild);
			if(newPanel) {
				newPanel.name = MonoSingleton<UIGame>.Instance.prefabPanelBuild.name;
				UIBuildPanel buildPanel = newPanel.GetComponent<UIBuildPanel>();
				if(buildPanel) {
					buildPanel.Definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition> (baseItems [i]);
					buildPanel.FadeDelay = Mathf.Max(0f, transformDuration - transformTime - 0.15f) + (i * 0.15f);
				}
				UIElement element = newPanel.GetComponent<UIElement>();
				if (element) {
					stackPanelContent[buildingType].AddChild(element);
				}
			} 
		}
	}

	/// <summary>
	/// Same as Populate but creates one panel per frame, waiting for the end of each frame, and
	/// sets no fade delay.
	/// </summary>
	IEnumerator Populate_Async(List<string> baseItems)
	{
		foreach(string baseItem in baseItems)
		{
			GameObject newPanel = MonoBehaviour.Instantiate(MonoSingleton<UIGame>.Instance.prefabPanelBuild);
			if (newPanel)
			{
				newPanel.name = MonoSingleton<UIGame>.Instance.prefabPanelBuild.name;
				UIBuildPanel buildPanel = newPanel.GetComponent<UIBuildPanel>();
				if (buildPanel)
				{
					buildPanel.Definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition> (baseItem);
				}
				UIElement element = newPanel.GetComponent<UIElement>();
				if (element)
				{
					stackPanelContent[buildingType].AddChild(element);
				}
				yield return Core.WaitForEndOfFrame;
			}
		}
        yield break;
	}

	public bool Transitioning()
	{
		return easeValue != null;
	}

	/// <summary>
	/// Both directions restart the time at 0. Showing always starts from 600. Hiding starts from
	/// the previous destination, not from the offset currently drawn.
	/// </summary>
	public void TransitionShow(bool state)
	{
		sourceYOffset = destinationYOffset;
		if (state)
		{
			easeValue = easeInValue;
			destinationYOffset = 0.00001f;
			sourceYOffset = 600f;
		}
		else
		{
			easeValue = easeOutValue;
			destinationYOffset = 600f;
		}
		transformTime = 0;
	}

	/// <summary>
	/// Eases t from 0 to 1 over transformDuration and moves "Grid:Dialog" between the two offsets.
	/// For example, source 600, destination 0.00001 and t 0.5 give about 300. The grid is looked up
	/// again every frame.
	/// </summary>
	void UpdateYTransform()
	{
		if (easeValue != null)
		{
			transformTime = Mathf.Min(transformTime + Time.deltaTime, transformDuration);
			float t = easeValue.Calculate(transformTime, 0f, 1f, transformDuration);
			UIElement uiElement = Helper.FindInChildren<UIGrid> (gameObject, "Grid:Dialog");
			if (uiElement)
			{
				uiElement.Offset = new Vector2(uiElement.Offset.x, sourceYOffset + (destinationYOffset - sourceYOffset) * t);
			}
			if (transformTime >= transformDuration)
			{
				// Only a finished slide-out destroys the dialog and clears the static reference,
				// so IsShowing and the getters then report no dialog.
				if (easeValue == easeOutValue && dialog)
				{
					dialog.SetActive(false);
					Destroy(dialog);
					dialog = null;
				}
				easeValue = null;
			}
		}
	}
}
