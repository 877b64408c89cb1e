/*
 * Runs the gacha menu screen. On Begin it builds one panel for each configured pack type: a
 * free-pull panel when the type has a card definition, or a timed event panel when a scheduled
 * event exists for it. The panels are stacked in a scrolling list and torn down on End. Each
 * frame, Update ticks every panel, repositions the tutorial arrow and refreshes the
 * card-collection notification count. Panels send purchase clicks back to the owning mode, which
 * snapshots the profile's cards, sends the server request, gathers the new cards on success and
 * shows them in a reward dialog. Awake must run before Begin, because Begin and End use the scene
 * references Awake finds.
 */
using UnityEngine;
using System;
using ZALVATIA;
using System.Collections.Generic;

public sealed class MenuMode_Gacha : MenuMode
{
	/// <summary>
	/// Used to find the scene root, scene camera and UI root, and returned as the only scene this
	/// mode enumerates.
	/// </summary>
	public static readonly string modeScene = "MenuScene_Gacha";
	
	private UIStackPanel uiStackPanel;
	private UIScrollViewer uiScrollViewer;
	private XUIButton buttonViewCards = new XUIButton();
	private NotificationIcon notifyIconViewCards;
	private UnityEngine.Camera cameraBackgroundFill;

	/// <summary>
	/// Filled by InitMenuScene during Begin and emptied in End after each panel's CleanUp; Update
	/// ticks every entry each frame.
	/// </summary>
	private List<GachaPanelBase> panelList = new List<GachaPanelBase>();
	private FreeGachaPanel freeGachaPanel; // points to the free gacha card (if any) so the tutorial arrow can track it
	/// <summary>
	/// Cards granted by the latest successful purchase or free pull, replaced on each success and
	/// handed to the reward dialog.
	/// </summary>
	private List<MetaCard> rewardCards;

	/// <summary>
	/// Each returned pack type becomes at most one panel in InitMenuScene.
	/// </summary>
	public static string[] GetGachaPackTypes()
	{
		return MetaConstsManager.metaConsts.gachaPackTypes_PreBackpackUnlock;
	}

	/// <summary>
	/// Looks up scene objects by name once; these references stay across Begin/End cycles, while
	/// the panels are rebuilt on every Begin.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		var sceneRoot = MenuController.GetSceneRootNode(modeScene);
		cameraBackgroundFill = sceneRoot.FindInChildren<UnityEngine.Camera>("Camera: Background Fill");
		uiStackPanel = sceneRoot.FindInChildren<UIStackPanel>("StackPanel: Cards");
		uiScrollViewer = sceneRoot.FindInChildren<UIScrollViewer>("ScrollViewer");

		// Binding here only records the callback; the click handlers are installed in Begin and
		// removed in End.
		buttonViewCards.Bind(sceneRoot.FindInChildren<UIButton>("Button: View Cards"), OnClickViewCards, XUIButton.StateType.AnimateBorderColours);
		notifyIconViewCards = new NotificationIcon(sceneRoot.FindInChildren<UIElement>("UI BottomStrip Notification Icon"));
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		// Panels are created in InitMenuScene before UpdateTutorialArrow runs at the end of Begin,
		// because the arrow needs freeGachaPanel to decide its target.
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();
		MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate(modeScene);
		NotifyIcon_Gacha.Sync();

		// Trap if the player presses back button on android
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);

		// Update the size of the background fill camera to match the main
		// UI camera
		{
			// Copying the position and orthographic size makes the fill camera cover the same view
			// area as the main UI camera.
			UnityEngine.Camera mainUiCamere = MenuController.MainUICamera();
			cameraBackgroundFill.transform.position = mainUiCamere.transform.position;
			cameraBackgroundFill.orthographicSize    = mainUiCamere.orthographicSize;
		}

		UpdateTutorialArrow();
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		foreach (GachaPanelBase panel in panelList)
			panel.Update();

		UpdateTutorialArrow();

		notifyIconViewCards.Update(NotifyIcon_CardCollection.GetNotifyCount());
	}

	/// <summary>
	/// Acts only during the free gacha tutorial. It points the arrow above the free panel's collect
	/// button when that button passes the on-screen test, and otherwise at the bottom edge of the
	/// scroll viewer.
	/// </summary>
	private void UpdateTutorialArrow()
	{
		if (UITutorialArrowHelpers.tutorialType != UITutorialArrowHelpers.TutorialType.FreeGacha) {
			return;
		}
		
		if (freeGachaPanel != null) {
			UIButton purchaseButton = freeGachaPanel.GetPurchaseButton();
			if (purchaseButton != null) {
				UIScrollViewer scroll = uiScrollViewer;
				// A positive sum counts as on screen, e.g. viewer height 600 at y -300 with a
				// 40-high button at y -250 gives 600 - 300 + 20 - 250 = 70 > 0, so the arrow
				// tracks the button.
				bool buttonOnScreen = scroll.FinalRect.height + scroll.FinalRect.y + purchaseButton.FinalRect.height / 2f + purchaseButton.transform.position.y > 0f;
				
				if (buttonOnScreen) {
					UITutorialArrow.Track(freeGachaPanel.GetPurchaseButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10, "EPSUI");
					return;
				}
			}
		}
		
		// Fallback when there is no free panel or button, or when the button fails the on-screen
		// test.
		UITutorialArrow.Track(uiScrollViewer, UITutorialArrow.Position.BottomEdge, UITutorialArrow.ZTrack.Relative, 10, "EPSUI");
	}
	
	/// <summary>
	/// Static so the free panel's click handler can call it; resetting the tutorial type to None
	/// makes later UpdateTutorialArrow calls return early.
	/// </summary>
	public static void ClearTutorialArrow()
	{
		if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.FreeGacha) {
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
			UITutorialArrow.Remove();
		}
	}

	/// <summary>
	/// Each panel's CleanUp restores its card-pack material before DestroyChildElements removes the
	/// panel UI, and Begin instantiates fresh panels next time.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		foreach (GachaPanelBase panel in panelList)
			panel.CleanUp();
		panelList.Clear();
		uiStackPanel.DestroyChildElements();
		RemoveButtonHandlers();
		RemoveEventListeners();

		ClearTutorialArrow();

		// Pops the same delegate Begin pushed, keeping the back-button stack balanced.
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);

		base.End(menuController, nextMode);
	}

	public override void Shutdown(MenuController menuController)
	{
		base.Shutdown(menuController);
	}

	private void AddButtonHandlers()
	{
		buttonViewCards.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{
		buttonViewCards.RemoveEventHandlers();
	}

	/// <summary>
	/// Shared wiring for one instance of the gacha panel prefab. Bind finds the named children and
	/// wires the buttons, Populate fills in text, example cards, colour and the pack material, and
	/// CleanUp releases the material and loaders. Subclasses supply Update and OnClickPurchase.
	/// </summary>
	public class GachaPanelBase
	{
		/// <summary>
		/// Fallback colour handed to the colour lookups in both subclasses when a pack gives no
		/// usable colour.
		/// </summary>
		protected static readonly Color defaultBackgroundColour = new Color32(84, 149, 255, 255);

		protected MenuMode_Gacha owner;
		protected UIElement uiPanel;
		protected UIBorder uiBorderBackground;
		protected UITextBlock uiTextBlockTitle;
		protected UITextBlock uiTextBlockTimeLeft;
		protected UnityEngine.GameObject goGridInfoPopup;
		protected UITextBlock uiTextBlockInfoPopup;
		protected UIButton uiButtonCloseInfoPopup;
		protected UIFader uiFaderInfoPopup;
		protected UIScaler uiScalerInfoPopup;
		protected UnityEngine.GameObject goCardPack;
		protected UnityEngine.MeshRenderer mrCardPack;
		/// <summary>
		/// Holds the renderer's material from before the loaded copy replaced it; CleanUp puts it
		/// back.
		/// </summary>
		protected UnityEngine.Material originalMaterial;
		/// <summary>
		/// Per-panel copy of the loaded pack material; CleanUp destroys it.
		/// </summary>
		protected UnityEngine.Material newMaterial;
		/// <summary>
		/// Four slots that map to the children "Grid: Reward 1" to "Grid: Reward 4"; Populate
		/// ignores example rewards beyond four.
		/// </summary>
		protected XUIMiniSquadCard[] rewardCards = new XUIMiniSquadCard[] { new XUIMiniSquadCard(), new XUIMiniSquadCard(), new XUIMiniSquadCard(), new XUIMiniSquadCard() };
		protected XUIButton buttonInformation = new XUIButton();
		protected XUIPurchaseButton buttonPurchaseA = new XUIPurchaseButton();
		protected XUIPurchaseButton buttonPurchaseB = new XUIPurchaseButton();
		protected XUIObjectLoader objectLoader = new XUIObjectLoader();

		/// <summary>
		/// Must run before Populate, since Populate writes to the elements found here; subclasses
		/// stop and return false if this returns false.
		/// </summary>
		protected virtual bool Bind(MenuMode_Gacha owner, UIStackPanel uiParent, UnityEngine.GameObject goPanel)
		{
			this.owner = owner;

			// Call .Awake on any PrefabLinks
			{
				// Passing true includes inactive children, so links under hidden objects such as
				// the info popup are woken too, before the named lookups below.
				ZALVATIA.PrefabLink[] prefabLinks = goPanel.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
				foreach (ZALVATIA.PrefabLink prefabLink in prefabLinks)
					prefabLink.Awake();
			}

			uiPanel = goPanel.GetComponent<UIElement>();
			uiBorderBackground = uiPanel.FindInChildren<UIBorder>("Border: Panel Background");
			uiTextBlockTitle = uiPanel.FindInChildren<UITextBlock>("TextBlock: Title");
			uiTextBlockTimeLeft = uiPanel.FindInChildren<UITextBlock>("TextBlock: Time Left");
			goGridInfoPopup = goPanel.FindInChildren("Grid: Info Popup");
			uiTextBlockInfoPopup = goGridInfoPopup.FindInChildren<UITextBlock>("TextBlock");
			uiButtonCloseInfoPopup = goGridInfoPopup.FindInChildren<UIButton>("Button: Close Info Popup");
			uiFaderInfoPopup = goGridInfoPopup.GetComponentInChildren<UIFader>();
			uiScalerInfoPopup = goGridInfoPopup.GetComponentInChildren<UIScaler>();
			// Clearing existing events first makes this close handler the only one attached to the
			// button.
			uiButtonCloseInfoPopup.ResetAllEvents();
			uiButtonCloseInfoPopup.onClickEvent += OnClickCloseInfoPopup;

			for (int i = 0; i < rewardCards.Length; ++i)
			{
				rewardCards[i].Bind(goPanel.FindInChildren(string.Format("Grid: Reward {0}", i + 1)).FindInChildren("UI Small Squad Card"), true);
				rewardCards[i].EnabledPreviewOnClick();
				rewardCards[i].EnabledPreviewOnPressureTouch();
			}

			buttonInformation.Bind(uiPanel.FindInChildren<UIButton>("Button: Information"), OnClickInformation, XUIButton.StateType.AnimateBorderColours);
			buttonInformation.InstallEventHandlers();
			
			buttonPurchaseA.Bind(goPanel.FindInChildren("Grid: Purchase A").FindInChildren<UIButton>("UI Purchase Button"), OnClickPurchase, false, false);
			// The UserData tags 0 and 1 let the shared OnClickPurchase tell the two buttons apart;
			// GachaPanel passes the tag on as the commodity index.
			buttonPurchaseA.GetButton().GetUIButton().UserData = 0;
			buttonPurchaseA.AddButtonHandlers();

			buttonPurchaseB.Bind(goPanel.FindInChildren("Grid: Purchase B").FindInChildren<UIButton>("UI Purchase Button"), OnClickPurchase, false, false);
			buttonPurchaseB.GetButton().GetUIButton().UserData = 1;
			buttonPurchaseB.AddButtonHandlers();

			goCardPack = goPanel.FindInChildren("PF_CARD_CardPack");
			goCardPack.SetLayer(4, true);
			mrCardPack = goCardPack.FindInChildren("CARD_CardPack").GetComponent<UnityEngine.MeshRenderer>();

			// Once added to the stack panel, the panel is removed by the mode's
			// DestroyChildElements in End.
			uiParent.AddChild(uiPanel);

			return true;
		}

		/// <summary>
		/// Setting newMaterial to null means a second call skips the destroy and restore; the
		/// loader and reward cards are cleaned on every call.
		/// </summary>
		public void CleanUp()
		{
			if (newMaterial != null)
			{
				UnityEngine.Object.Destroy(newMaterial);
				newMaterial = null;
				if (mrCardPack != null)
					mrCardPack.material = originalMaterial;
			}

			objectLoader.CleanUp();
			foreach (XUIMiniSquadCard rewardCard in rewardCards)
				rewardCard.CleanUp();
		}

		/// <summary>
		/// Missing or short exampleRewards hide the remaining slots: with 2 rewards, slots 0 and 1
		/// show and slots 2 and 3 hide. The info popup is hidden on every call. The material loads
		/// through the object loader and arrives in OnLoadCardImageDelegate.
		/// </summary>
		protected void Populate(string titleText, string[] exampleRewards, string infoText, Color backgroundColour, string packImagePath)
		{
			uiTextBlockTitle.Text = titleText;
			for (int i = 0; i < rewardCards.Length; ++i)
			{
				if (exampleRewards != null && exampleRewards.Length > i)
				{
					rewardCards[i].Populate(exampleRewards[i], 0, 0);
					rewardCards[i].SetActive(true);
				}
				else
				{
					rewardCards[i].SetActive(false);
				}
			}

			goGridInfoPopup.SetActive(false);
			uiTextBlockInfoPopup.Text = infoText;

			uiBorderBackground.VertexColour = backgroundColour;

			objectLoader.LoadFromPath(packImagePath + ".mat", OnLoadCardImageDelegate);
		}

		// Load delegate for card images
		private void OnLoadCardImageDelegate(AssetRef assetRef)
		{
			originalMaterial = null;
			// Copying the loaded asset means CleanUp destroys only this panel's material, not the
			// shared asset; the renderer's previous material is kept so it can be restored.
			newMaterial = new UnityEngine.Material(assetRef.Asset as UnityEngine.Material);
			if (newMaterial != null)
			{
				if (mrCardPack != null)
				{
					originalMaterial = mrCardPack.material;
					mrCardPack.material = newMaterial;
				}
			}
			else
			{
				UnityEngine.Debug.LogError("Material Asset is Null!");
			}
		}

		public virtual void Update()
		{
		}

		/// <summary>
		/// The grid is activated first so the fade and scale can run. The completion callback left
		/// by a close is cleared, so it cannot hide the popup when this fade-in finishes. The fade
		/// goes from 0 to 1 over 0.15 s with no delay.
		/// </summary>
		protected void OnClickInformation(UIControl uiControl)
		{
			goGridInfoPopup.SetActive(true);
			uiFaderInfoPopup.OnComplete(null);
			uiFaderInfoPopup.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.15f, 0.0f);
			uiScalerInfoPopup.BeginScaleIn(0.15f, 0.0f);
		}

		protected void OnClickCloseInfoPopup(UIControl uiControl)
		{
			// The grid is deactivated only once the fade-out completes, so the popup stays visible
			// while it fades.
			uiFaderInfoPopup.OnComplete(() => { goGridInfoPopup.SetActive(false); });
			uiFaderInfoPopup.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 1.0f, 0.0f, 0.15f, 0.0f);
			uiScalerInfoPopup.BeginScaleOut(0.15f, 0.0f);
		}

		protected virtual void OnClickPurchase(UIControl uiControl)
		{
		}
	}

	/// <summary>
	/// Panel for a scheduled paid event. Its purchase buttons come from the event's commodities, it
	/// counts down to the event's end, and when the event expires it switches to the next scheduled
	/// event in the same group.
	/// </summary>
	public sealed class GachaPanel : GachaPanelBase
	{
		private CardEventManager.EventDetails details;

		/// <summary>
		/// Returns null if prefab instantiation or binding fails; InitMenuScene adds the result to
		/// panelList without a check.
		/// </summary>
		public static GachaPanel CreateAndBind(MenuMode_Gacha owner, CardEventManager.EventDetails eventDetails, UIStackPanel uiParent)
		{
			GachaPanel gachaPanel = new GachaPanel();
			if (gachaPanel != null)
			{
				var uiElement = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabGachaPanel);
				if (uiElement != null)
				{
					bool success = gachaPanel.Bind(owner, eventDetails, uiParent, uiElement);
					if (success)
					{
						return gachaPanel;
					}
				}
			}

			return null;
		}

		private bool Bind(MenuMode_Gacha owner, CardEventManager.EventDetails eventDetails, UIStackPanel uiParent, UnityEngine.GameObject goPanel)
		{
			if (!base.Bind(owner, uiParent, goPanel))
				return false;

			Populate(eventDetails);
			
			return true;
		}

		private void Populate(CardEventManager.EventDetails eventDetails)
		{
			// Kept so Update can read the end time and group name, and OnClickPurchase can read
			// the event item; the pack material path is the first asset path, or empty when there
			// is none.
			details = eventDetails;

			// Populate card stuff
			Populate(
				details.eventItem.HeadingText(),
				details.eventItem.exampleRewards,
				details.eventItem.BodyText(),
				details.eventItem.BackgroundColour(defaultBackgroundColour),
				eventDetails.eventItem.assetPath != null && eventDetails.eventItem.assetPath.Length > 0 ? eventDetails.eventItem.assetPath[0] : string.Empty
			);

			// This code and the purchase buttons are quite convoluted.
			// The event details holds a list of commodities that can be paid with.
			if (details.eventItem.GetCount() > 0)
			{
				// Commodity 0 fills button A and commodity 1 fills button B; a count below 1 or 2
				// hides the matching button. One pull uses the single prompt; 3 pulls uses the
				// plural prompt with <VALUE> replaced by the formatted 3.
				int numCardPulls = details.eventItem.NumCardPulls(0);
				buttonPurchaseA.PopulateForCommodity(
					details.eventItem.Commodity(0),
					TextManager.Msg(numCardPulls > 1 ? "GACHA_Panel_CountPrompt_Plural" : "GACHA_Panel_CountPrompt_Single").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(numCardPulls))
				);
				buttonPurchaseA.SetActive(true);
			}
			else
			{
				buttonPurchaseA.SetActive(false);
			}

			if (details.eventItem.GetCount() > 1)
			{
				int numCardPulls = details.eventItem.NumCardPulls(1);
				buttonPurchaseB.PopulateForCommodity(
					details.eventItem.Commodity(1),
					TextManager.Msg(numCardPulls > 1 ? "GACHA_Panel_CountPrompt_Plural" : "GACHA_Panel_CountPrompt_Single").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(numCardPulls))
				);
				buttonPurchaseB.SetActive(true);
			}
			else
			{
				buttonPurchaseB.SetActive(false);
			}
		}

		public override void Update()
		{
			base.Update();

			// Measured against server time, not the device clock.
			TimeSpan timeTillEnd = details.endTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
			// Exactly zero remaining still counts as running; only negative time counts as
			// expired.
			if (timeTillEnd.TotalSeconds >= 0)
			{
				uiTextBlockTimeLeft.Text = MenuMode_Helpers.FormatTime(timeTillEnd);
			}
			else
			{
				uiTextBlockTimeLeft.Text = MenuMode_Helpers.FormatTime(TimeSpan.Zero);

				// The buttons stay disabled unless the group has another scheduled event, which
				// Populate then rebinds; with none, this branch repeats every frame.
				buttonInformation.EnableButton(false);
				buttonPurchaseA.EnableButton(false);
				buttonPurchaseB.EnableButton(false);

				// We've timed out!
				CardEventManager.EventDetails endingPackDetails = MonoSingletonAuto<CardEventManager>.Instance.ScheduledEventItem(details.groupName);
				if (endingPackDetails != null)
				{
					// There's a new multi pack wearing our boots!
					Populate(endingPackDetails);
					buttonInformation.EnableButton(true);
					buttonPurchaseA.EnableButton(true);
					buttonPurchaseB.EnableButton(true);
				}
			}
		}

		protected override void OnClickPurchase(UIControl uiControl)
		{
			base.OnClickPurchase(uiControl);

			// The UserData tag set in Bind picks the commodity index for the purchase.
			var button = uiControl as UIButton;
			int index = button.UserData;
			owner.DoPurchase(details.eventItem, index);
		}
	}

	/// <summary>
	/// Panel for a free pull. Button A is hidden and button B shows a wait or collect state from
	/// the player's card timer; after a successful pull and dismissal of the reward dialog,
	/// Populate runs again to refresh that timer.
	/// </summary>
	public sealed class FreeGachaPanel : GachaPanelBase
	{
		private MetaCard freeGachaCard;
		private string freeGachaFriendlyID = string.Empty;

		public static FreeGachaPanel CreateAndBind(MenuMode_Gacha owner, string friendlyID, UIStackPanel uiParent)
		{
			FreeGachaPanel gachaPanel = new FreeGachaPanel();
			if (gachaPanel != null)
			{
				var uiElement = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabGachaPanel);
				if (uiElement != null)
				{
					bool success = gachaPanel.Bind(owner, friendlyID, uiParent, uiElement);
					if (success)
					{
						return gachaPanel;
					}
				}
			}

			return null;
		}

		private bool Bind(MenuMode_Gacha owner, string friendlyID, UIStackPanel uiParent, UnityEngine.GameObject goPanel)
		{
			if (!base.Bind(owner, uiParent, goPanel))
				return false;

			freeGachaFriendlyID = friendlyID;
			buttonPurchaseA.SetActive(false);

			Populate();

			return true;
		}

		private void Populate()
		{
			// The friendly ID also forms the CTITLE_ and CDESC_ text keys; the definition's
			// stringData supplies the example rewards and its cardIcon the material path.
			MiscCardDefinition miscCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<MiscCardDefinition>(freeGachaFriendlyID);

			Populate(
				TextManager.Msg("CTITLE_" + freeGachaFriendlyID),
				miscCardDefinition.stringData,
				TextManager.Msg("CDESC_" + freeGachaFriendlyID),
				MenuMode_Helpers.ConvertHexToColour(miscCardDefinition.backgroundColour, defaultBackgroundColour),
				miscCardDefinition.cardIcon
			);

			// Null when the profile has no such card, in which case Update shows the collect
			// state. Update is called at once so the button text is correct before the first
			// frame.
			freeGachaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(freeGachaFriendlyID);
			Update();
		}

		public override void Update()
		{
			base.Update();

			if (freeGachaCard != null)
			{
				// A positive value shows a countdown with a disabled wait button; zero or less
				// shows the collect button enabled.
				TimeSpan timeSinceLastPull = freeGachaCard.TimeTillUpgrade();
				if (timeSinceLastPull.TotalSeconds > 0.0)
				{
					uiTextBlockTimeLeft.Text = MenuMode_Helpers.FormatTime(timeSinceLastPull);
					buttonPurchaseB.PopulateForText(TextManager.Msg("GACHA_Free_ButtonText_Wait"), null);
					buttonPurchaseB.EnableButton(false);
				}
				else
				{
					uiTextBlockTimeLeft.Text = TextManager.Msg("GACHA_Free_TimeZero");
					buttonPurchaseB.PopulateForText(TextManager.Msg("GACHA_Free_ButtonText_Collect"), null);
					buttonPurchaseB.EnableButton(true);
				}
			}
			else
			{
				uiTextBlockTimeLeft.Text = TextManager.Msg("GACHA_Free_TimeZero");
				buttonPurchaseB.PopulateForText(TextManager.Msg("GACHA_Free_ButtonText_Collect"), null);
				buttonPurchaseB.EnableButton(true);
			}
		}

		protected override void OnClickPurchase(UIControl uiControl)
		{
			// The tutorial ends on the first collect press, before the pull request is sent.
			ClearTutorialArrow();
			
			base.OnClickPurchase(uiControl);
			owner.DoFreePull(freeGachaFriendlyID, () => { Populate(); });
		}

		/// <summary>
		/// Read by the mode's UpdateTutorialArrow to place the arrow above this button.
		/// </summary>
		public UIButton GetPurchaseButton()
		{
			return buttonPurchaseB.GetButton().GetUIButton();
		}
	}

	/// <summary>
	/// Shows the wait dialog, resolves the purchase item from the event's UID for the given index,
	/// and snapshots the cards before sending the request, so the snapshot holds the cards owned
	/// before the purchase. The wait dialog is dismissed on both outcomes before the reward dialog
	/// or error handling takes over.
	/// </summary>
	private void DoPurchase(CardEventItem eventItem, int subIndex)
	{
		UIHelper.ShowServerWaitDialog();
			
		string purchaseUID = eventItem.PurchaseUID(subIndex);
		PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(purchaseUID);
		var helper = new RewardCardHelper();

		MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();

		MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(
			purchaseItem.id, 
			(errorOccurred =>
			{
				if (!errorOccurred)
				{
					// The commodity spend and analytics are recorded only on success.
					helper.RecordCommoditySpend(purchaseItem.Commodity());

					rewardCards = helper.GatherRewards(null);
					MenuMode_Helpers.RecordAnalyticsForCardReward(rewardCards, "gacha_pull", purchaseItem.id);

					UIHelper.DismissServerWaitDialog();
					ModalCardRewardDialog.InvokeAsync_Gacha(eventItem.HeadingTextRaw(), rewardCards, OnDismissRewardCards);
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			}
		));
	}

	/// <summary>
	/// Same flow as DoPurchase, without a purchase item, spend record or analytics. The dialog
	/// title is the raw CTITLE_ key, and onPurchase, which may be null, runs after
	/// OnDismissRewardCards when the dialog closes.
	/// </summary>
	private void DoFreePull(string friendlyID, System.Action onPurchase)
	{
		UIHelper.ShowServerWaitDialog();

		var helper = new RewardCardHelper();

		MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();

		MonoSingletonAuto<ProfileManager>.Instance.RequestPullGacha(
			friendlyID,
			(errorOccurred =>
			{
				if (!errorOccurred)
				{
					rewardCards = helper.GatherRewards(null);
					UIHelper.DismissServerWaitDialog();
					ModalCardRewardDialog.InvokeAsync_Gacha("CTITLE_" + friendlyID, rewardCards, () => { OnDismissRewardCards(); if (onPurchase != null) { onPurchase(); } });
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			}
		));
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// Disables every camera, then enables only this scene's camera. For each pack type, a card
	/// definition yields a free panel (if several types do, the last one is tracked for the
	/// tutorial); otherwise a scheduled event yields an event panel; with neither, the type is
	/// skipped.
	/// </summary>
	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		var menuCamera = MenuController.GetSceneCamera(modeScene);
		menuCamera.GetComponent<UnityEngine.Camera>().enabled = true;
		
		MenuController.SetUIRootCamera(modeScene);

		foreach (string gachaPackType in GetGachaPackTypes())
		{
			if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(gachaPackType) != null)
			{
				freeGachaPanel = FreeGachaPanel.CreateAndBind(this, gachaPackType, uiStackPanel);
				panelList.Add(freeGachaPanel);
			}
			else
			{
				var eventDetails = MonoSingletonAuto<CardEventManager>.Instance.ScheduledEventItem(gachaPackType);
				if (eventDetails != null)
					panelList.Add(GachaPanel.CreateAndBind(this, eventDetails, uiStackPanel));
			}
		}
	}

	private void OnClickViewCards(UIControl uiControl)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.cardCollection);
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	/// <summary>
	/// Runs after every reward dialog closes: plays the card-pack sound event and checks card
	/// limits.
	/// </summary>
	private void OnDismissRewardCards()
	{
		Fabric.EventManager.Instance.PostEvent("Hud/CardPack_Appear");
		MenuMode_Helpers.CheckCardLimits();
	}

	private void OnAndroidBackButton()
	{
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// This mode loads only its own scene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[]{modeScene};
	}
}
