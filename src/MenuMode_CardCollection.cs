/*
 * Shows the legendary collection cards in a three-column scrolling grid and lets the player pick
 * one to see its rank, its next reward and up to five member cards, and claim a pending reward
 * through the profile manager. Awake looks up the scene nodes once. Begin resets the reward
 * animation and builds the panels through InitMenuScene and Populate, which selects a card
 * straight away. End tears the panels down. A panel click claims a reward, and a successful claim
 * plays the completion timeline; dismissing it plays the "End" range, whose event callback
 * restores input, refreshes every panel and reselects the same card so the reward figure counts up
 * to the next reward.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_CardCollection
:	MenuMode
{
	#region Constants -- Definition Factory Activation Names

	public static readonly string modeScene = "MenuScene_CardCollection";

	#endregion


	#region Variables -- Scene Nodes

	//// Dynamic /////////////////////
	private UIGrid uiGridMainRoot;
	
	/// <summary>
	/// Fixed five member-card slots; OnClickCollection shows slot i only when i is below the
	/// selected collection's collectionIDs length and collapses the rest, so at most five members
	/// are ever shown.
	/// </summary>
	private XUIMiniSquadCard[] uiContentCards = new XUIMiniSquadCard[5];
	
	//// Static //////////////////////
	private CollectionSet setSquad = new CollectionSet();

	private UIElement uiElementRewards;
	private UIElement uiElementComplete;
	private UIImage uiImageRankStar;
	private UIImage uiImageReward;
	private UITextBlock uiTextBlockRank;
	private UITextBlock uiTextBlockRewardValue;
	/// <summary>
	/// Progress of the reward count-up from 0 to 1, advanced in Update at twice the frame time, so
	/// a count-up lasts half a second.
	/// </summary>
	private float rewardValueAnimTimer;

	private ZALVATIA.TimelineController timelineCompletedEffect;
	private UITextBlock uiTextBlockCompleteEffectValue;
	private UIButton uiButtonDismissCompletedEffect;

	private ParticleSystem particleSystemCompletedReward;
	
	#endregion


	#region Variables

	/// <summary>
	/// Both values are -1 when no count-up is running. The reward callback sets the current value
	/// to the claimed amount, and the next OnClickCollection sets the next value, so Update
	/// animates only when both are 0 or more.
	/// </summary>
	private int rewardValueAnimCurrentValue = -1;
	private int rewardValueAnimNextValue = -1;

	#endregion
	#region MenuMode [Interface]

	//// State: Init
	/// <summary>
	/// Invoked when the mode enters the stack
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		// The base class flags the menu as initialized
		base.Awake(menuController);

		// Nodes are found by name once, when the mode enters the stack, and reused on every Begin.
		GameObject objectScene = MenuController.GetSceneRootNode(modeScene);

		this.uiGridMainRoot = Helper.FindInChildren<UIGrid>(objectScene, "Grid: Main Root");

		this.setSquad.uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(objectScene, "ScrollViewer: Squad");
		this.setSquad.uiGrid = Helper.FindInChildren<UIGrid>(objectScene, "Grid: Squad");

		this.uiElementRewards = Helper.FindInChildren<UIElement>(objectScene, "DockPanel: Rewards");
		this.uiElementComplete = Helper.FindInChildren<UIElement>(objectScene, "TextBlock: Complete");
		this.uiImageRankStar = Helper.FindInChildren<UIImage>(this.uiElementRewards, "Image: Rank Star");
		this.uiImageReward = Helper.FindInChildren<UIImage>(this.uiElementRewards, "Image: Reward");
		this.uiTextBlockRank = Helper.FindInChildren<UITextBlock>(this.uiElementRewards, "TextBlock: Rank");
		this.uiTextBlockRewardValue = Helper.FindInChildren<UITextBlock>(this.uiElementRewards, "TextBlock: Reward Value");

		this.timelineCompletedEffect = Helper.FindInChildren<ZALVATIA.TimelineController>(objectScene, "PF_HUD_CollectionComplete");
		// The callback listens for the timeline's end event to finish the reward sequence.
		this.timelineCompletedEffect.EventCallback = CompleteEffectTimelineEventCallback;
		this.uiTextBlockCompleteEffectValue = Helper.FindInChildren<UITextBlock>(this.timelineCompletedEffect, "Number");
		this.uiButtonDismissCompletedEffect = Helper.FindInChildren<UIButton>(objectScene, "Button: Dismiss Complete Effect");
		// The dismiss button stays hidden until a reward claim succeeds.
		this.uiButtonDismissCompletedEffect.Visibility = UIElement.VisibilityType.Hidden;

		this.particleSystemCompletedReward = Helper.FindInChildren<ParticleSystem>(objectScene, "PF_HUD_CollectionReward");
		// The reward particles stay inactive until a count-up starts in OnClickCollection.
		this.particleSystemCompletedReward.gameObject.SetActive(false);

		XUIMiniSquadCard temp;
		// Each slot binds the scene node whose number matches its array index.
		temp = new XUIMiniSquadCard(); temp.Bind(Helper.FindInChildren(objectScene, "Content Card 0"), true); uiContentCards[0] = temp;
		temp = new XUIMiniSquadCard(); temp.Bind(Helper.FindInChildren(objectScene, "Content Card 1"), true); uiContentCards[1] = temp;
		temp = new XUIMiniSquadCard(); temp.Bind(Helper.FindInChildren(objectScene, "Content Card 2"), true); uiContentCards[2] = temp;
		temp = new XUIMiniSquadCard(); temp.Bind(Helper.FindInChildren(objectScene, "Content Card 3"), true); uiContentCards[3] = temp;
		temp = new XUIMiniSquadCard(); temp.Bind(Helper.FindInChildren(objectScene, "Content Card 4"), true); uiContentCards[4] = temp;
	}

	/// <summary>
	/// Invoked when we start the transition to this mode
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		NotifyIcon_CardCollection.Enable(false);

		// Clears any count-up left from an earlier visit, so the first selection shows the reward
		// value directly.
		this.rewardValueAnimCurrentValue = -1;
		this.rewardValueAnimNextValue = -1;
		this.particleSystemCompletedReward.gameObject.SetActive(false);

		// InitMenuScene builds the panels and selects a card before the dismiss handler is
		// attached.
		RegisterEventListeners();
		this.InitMenuScene(menuController);
		AddButtonHandlers();
		// Pad: B button to cancel
		ModalTopStripDialog.ShowBackButton();
		// Keyboard: Escape to cancel
		ModalBottomStripDialog.EnterUsingBackButton(true);
		MenuController.EnableSkyboxCamera(true);

		// The UI root is updated before and after the scroll viewer's layout and children are
		// invalidated, so the newly added panels are laid out on entry.
		MenuController.ForceUIRootUpdate(modeScene);

		// Repopulate scroller
		this.setSquad.uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.Layout|UIElement.InvalidateFlags.Children);

		MenuController.ForceUIRootUpdate(modeScene);
	}

	/// <summary>
	/// Invoked when a transition to this mode is complete and this is the top mode
	/// </summary>
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		{
			CollectionSet set = this.setSquad;
			// Lets the selected panel pulse its border each frame.
			if(set != null) set.Update();
		}

		if(this.rewardValueAnimCurrentValue >= 0 && this.rewardValueAnimNextValue >= 0)
		{
			// Example: count-up from 100 to 300 with the timer at 0.25 shows Lerp(100, 300, 0.25)
			// = 150; the timer reaches 1 after half a second.
			this.rewardValueAnimTimer += Time.deltaTime * 2.0f;
			float value = Mathf.Lerp(this.rewardValueAnimCurrentValue, this.rewardValueAnimNextValue, Mathf.Clamp01(this.rewardValueAnimTimer));
			this.uiTextBlockRewardValue.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(value));
			// The clamped lerp has already shown the final value, so both fields go back to idle.
			if(this.rewardValueAnimTimer >= 1.0f)
			{
				this.rewardValueAnimCurrentValue = -1;
				this.rewardValueAnimNextValue = -1;
			}
		}
	}

	/// <summary>
	/// Invoked prior to ending this mode, either because it's being popped or another mode's being pushed
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		// Pad: B button to cancel
		ModalTopStripDialog.HideBackButton();
		// Keyboard: Escape to cancel
		ModalBottomStripDialog.LeaveUsingBackButton();

		{
			CollectionSet set = this.setSquad;
			// Destroys the panels; Begin rebuilds them through Populate.
			set.CleanUp();
		}

		foreach(XUIMiniSquadCard card in this.uiContentCards)
			card.CleanUp();

		// The notification icon was disabled in Begin, so it is re-synced and re-enabled on the
		// way out.
		NotifyIcon_CardCollection.Sync();
		NotifyIcon_CardCollection.Enable(true);
		RemoveButtonHandlers();
		RemoveEventListeners();
	}

	/// <summary>
	/// Invoked when a mode is deinitialized, either because we're shutting down the menu or because a replicate is being removed from the stack
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		base.Shutdown(menuController);
	}


	#endregion
	#region Input

	private void AddButtonHandlers()
	{
		// Clearing events before subscribing keeps repeated Begin calls from adding the handler
		// more than once.
		this.uiButtonDismissCompletedEffect.ResetAllEvents();
		this.uiButtonDismissCompletedEffect.onClickEvent += OnClickDismissCompletedEffect;
	}

	private void RemoveButtonHandlers()
	{
		this.uiButtonDismissCompletedEffect.ResetAllEvents();
	}

	private void OnClickCollection(CollectionCardDefinition cardDef, bool processRewards = false)
	{
		CollectionSet set = this.setSquad;
		// Picking a different card cancels any count-up. Reselecting the same card, as the
		// timeline callback does, keeps the claimed amount so the next reward animates from it.
		if(set.selectedFID != cardDef.friendlyID)
		{
			this.rewardValueAnimCurrentValue = -1;
			this.rewardValueAnimNextValue = -1;
		}
		set.selectedFID = cardDef.friendlyID;
		set.ShowAsSelected(cardDef);

		bool hasReward, isCompleted;
		int currentLevel;
		string nextReward;
		cardDef.GetUIInfo(out hasReward, out isCompleted, out currentLevel, out nextReward);

		// Update rank
		switch(cardDef.tree)
		{
			case CollectionCardDefinition.Tree.Normal:
			{
				this.uiTextBlockRank.Text = currentLevel.ToString();
				this.uiImageRankStar.Visibility = UIElement.VisibilityType.Hidden;
				break;
			}

			case CollectionCardDefinition.Tree.Legendary:
			{
				// A legendary card at level 6 shows the star image instead of a number.
				if(currentLevel == 6)
				{
					this.uiTextBlockRank.Text = string.Empty;
					this.uiImageRankStar.Visibility = UIElement.VisibilityType.Visible;
				}
				else
				{
					this.uiTextBlockRank.Text = currentLevel.ToString();
					this.uiImageRankStar.Visibility = UIElement.VisibilityType.Hidden;
				}
				break;
			}
		}

		// Check show next reward
		if(!isCompleted && nextReward != null && nextReward.Length > 0)
		{
			// nextReward holds a sprite name and an amount separated by ':'; for example
			// "icon:250" sets the sprite "icon" and the value 250.
			string[] tuple = nextReward.Split(new char[]{ ':' });
			this.uiImageReward.AtlasSprite = tuple[0];

			int value;
			if(int.TryParse(tuple[1], out value))
			{
				// After a claim the value counts up from the claimed amount to the new one with
				// sparks and a sound; otherwise the value is written at once.
				if(this.rewardValueAnimCurrentValue >= 0)
				{
					this.rewardValueAnimNextValue = value;
					this.rewardValueAnimTimer = 0.0f;
					this.particleSystemCompletedReward.time = 0.0f;
					this.particleSystemCompletedReward.gameObject.SetActive(true);
					Fabric.EventManager.Instance.PostEvent("Hud/Sparks");
				}
				else
				{
					this.uiTextBlockRewardValue.Text = MenuMode_Helpers.FormatNumber(value);
				}
				this.uiElementRewards.Visibility = UIElement.VisibilityType.Visible;
				this.uiElementComplete.Visibility = UIElement.VisibilityType.Hidden;
			}
			else
			{
				// An amount that does not parse shows the Complete text instead of the reward
				// panel.
				this.uiElementRewards.Visibility = UIElement.VisibilityType.Hidden;
				this.uiElementComplete.Visibility = UIElement.VisibilityType.Visible;
			}
		}
		else
		{
			this.uiElementRewards.Visibility = UIElement.VisibilityType.Hidden;
			this.uiElementComplete.Visibility = UIElement.VisibilityType.Visible;
		}

		// Resolve meta card
		MetaCard meta = null;
		// The owned collection record is matched by friendlyID; meta stays null when the profile
		// has none.
		MetaCard[] metaList = MonoSingletonAuto<ProfileManager>.Instance.CollectionCards();
		if(metaList != null)
		{
			int indexMeta = System.Array.FindIndex(metaList, x => { return x.FID == cardDef.friendlyID; });
			if(indexMeta >= 0)
			{
				meta = metaList[indexMeta];
			}
		}

		// Update squad content
		for(int index = 0;index < this.uiContentCards.Length;++index)
		{
			XUIMiniSquadCard card = this.uiContentCards[index];

			if(index < cardDef.collectionIDs.Length)
			{
				string cardFullFID = null;
				if(meta != null && meta.Collection != null)
				{
					// A member is owned when an entry starts with its collection ID plus "_"; the
					// first match wins, so ID "abc" matches "abc_2" but not "abcd_1".
					int metaCardIndex = System.Array.FindIndex(meta.Collection, x => { return x.StartsWith(cardDef.collectionIDs[index] + "_"); });
					if(metaCardIndex >= 0)
					{
						cardFullFID = meta.Collection[metaCardIndex];
					}
				}

				if(cardFullFID != null)
				{
					card.Populate(cardFullFID, true);
					card.EnabledPreviewOnClick();
					card.EnabledPreviewOnPressureTouch();
				}
				else
				{
					// Unowned members show as a mystery card and cannot be clicked.
					card.PopulateAsMystery();
					card.DisableClick();
				}

				card.SetVisibility(UIElement.VisibilityType.Visible);
			}
			else
			{
				card.SetVisibility(UIElement.VisibilityType.Collapsed);
			}
		}

		// Only a panel click passes processRewards, so automatic selections never start a claim.
		if(processRewards && hasReward)
		{
			UIHelper.ShowServerWaitDialog(-1);
			// On success the amount is parsed again from the captured nextReward, shown on the
			// effect, and stored as the count-up start for the reselect that follows the effect.
			MonoSingletonAuto<ProfileManager>.Instance.RequestCollectRewards(new MetaID[]{ meta.IID }, delegate(bool errorOccurred)
			{
				if(!errorOccurred)
				{
					UIHelper.DismissServerWaitDialog();

					// Play effect
					string[] tuple = nextReward.Split(new char[]{ ':' });
					int grainReward = int.Parse(tuple[1]);
					this.uiTextBlockCompleteEffectValue.Text = MenuMode_Helpers.FormatNumber(grainReward);
					this.rewardValueAnimCurrentValue = grainReward;
					this.uiButtonDismissCompletedEffect.Visibility = UIElement.VisibilityType.Visible;

					this.timelineCompletedEffect.gameObject.SetActive(true);
					// Control events stay on until dismiss; the effect ends through the dismiss
					// button and the timeline's end event.
					this.timelineCompletedEffect.PlayRange("Start");
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			});
		}
	}

	private void OnClickCard(CollectionCardDefinition cardDef)
	{
		// Panel clicks are the only path that claims rewards.
		OnClickCollection(cardDef, true);
	}

	private void OnClickDismissCompletedEffect(/*UIButton*/UIControl uiControl)
	{
		this.uiButtonDismissCompletedEffect.Visibility = UIElement.VisibilityType.Hidden;
		// Input is switched off until the timeline's "Event: End" callback turns it back on.
		UIManager.ProcessControlEvents = false;
		this.timelineCompletedEffect.PlayRange("End");
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	#endregion


	#region Main Menu

	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();

		Camera sceneCamera = MenuController.GetSceneCamera(modeScene);
		sceneCamera.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera(modeScene);

		// Builds the panels and selects a card before the first frame of the mode.
		Populate();
		Update();
	}


	#endregion

	
	#region Collection

	/// <summary>
	/// One instantiated panel per collection card; its button click goes to the owner's OnClickCard
	/// with the panel's definition.
	/// </summary>
	private sealed class CollectionPanel
	{
		private static readonly Color colorOutlineDefault = new Color32(255, 255, 255, 255);
		/// <summary>
		/// Colours for the pulsing outline of a selected, uncompleted card.
		/// </summary>
		private static readonly Color colorOutlineSelectedA = new Color32(255, 000, 000, 255);
		private static readonly Color colorOutlineSelectedB = new Color32(255, 255, 255, 255);
		/// <summary>
		/// Colours for the pulsing collected border of a selected, completed card.
		/// </summary>
		private static readonly Color colorOutlineCompletedA = new Color32(128, 128, 128, 255);
		private static readonly Color colorOutlineCompletedB = new Color32(255, 255, 255, 255);

		private MenuMode_CardCollection owner;
		private CollectionCardDefinition cardDef;

		private GameObject goObject;
		private XUIButton button = new XUIButton();
		private XUIImageLoader imageLoader = new XUIImageLoader();
		private bool isSelected;
		private bool isCompleted;

		private UIBorder uiBorderOutline;
		private UIBorder uiBorderCollected;
		private UIElement uiElementCollected;
		private UIImage uiImageCard;
		private UIImage uiImageRankStar;
		private UITextBlock uiTextBlockHeader;
		private UITextBlock uiTextBlockFooter;
		private UITextBlock uiTextBlockRank;

		private NotificationIcon notifyIcon;

		public GameObject CreateAndBind(MenuMode_CardCollection owner)
		{
			// Instantiates the panel prefab held by MenuController, then binds it as its own root.
			this.goObject = Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCollectionPanel);
			Bind(owner, this.goObject);
			return this.goObject;
		}

		public void Bind(MenuMode_CardCollection owner, GameObject goParent)
		{
			this.owner = owner;
			this.goObject = goParent;

			UIElement uiElementCard = Helper.FindInChildren<UIElement>(goObject, "Grid: Card");
			this.uiBorderOutline = Helper.FindInChildren<UIBorder>(goObject, "Border: Outline");
			this.uiBorderCollected = Helper.FindInChildren<UIBorder>(goObject, "Border: Collected");
			this.uiElementCollected = Helper.FindInChildren<UIElement>(goObject, "Grid: Collected");
			this.uiImageCard = Helper.FindInChildren<UIImage>(uiElementCard, "Image");
			this.uiImageRankStar = Helper.FindInChildren<UIImage>(goObject, "Image: Rank Star");
			this.uiTextBlockHeader = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: Header");
			this.uiTextBlockFooter = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: Footer");
			this.uiTextBlockRank = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: Rank");

			// The click handler is installed here, once per panel.
			this.button.Bind(goObject.GetComponent<UIButton>(), OnClick, XUIButton.StateType.AnimateImageBrightness);
			this.button.InstallEventHandlers();

			this.notifyIcon = new NotificationIcon(Helper.FindInChildren<UIElement>(goObject, "Notify Icon"));

			this.imageLoader.Bind(this.uiImageCard, true);
		}

		public void CleanUp()
		{
			this.imageLoader.CleanUp();
		}

		/// <summary>
		/// Sets the title and icon once; PopulateDynamic holds the parts that change after a reward
		/// is claimed.
		/// </summary>
		public void Populate(CollectionCardDefinition cardDef)
		{
			this.cardDef = cardDef;

			this.uiTextBlockFooter.Text = TextManager.Msg("CTITLE_" + this.cardDef.friendlyID);
			this.imageLoader.LoadFromPath(this.cardDef.cardIcon);

			PopulateDynamic();
		}

		private void PopulateDynamic()
		{
			bool hasNotify;
			int currentLevel;
			string nextReward;
			// isCompleted is kept so Update knows which border to pulse.
			cardDef.GetUIInfo(out hasNotify, out this.isCompleted, out currentLevel, out nextReward);

			// Populate with localized strings
			if(this.isCompleted)
			{
				this.uiTextBlockHeader.Text = TextManager.Msg("CARDCOLLECTION_Complete");
				this.uiElementCollected.Visibility = UIElement.VisibilityType.Visible;
			}
			else
			{
				this.uiTextBlockHeader.Text = string.Empty;
				this.uiElementCollected.Visibility = UIElement.VisibilityType.Hidden;
			}

			this.notifyIcon.Update(hasNotify);

			// Update rank
			switch(this.cardDef.tree)
			{
				case CollectionCardDefinition.Tree.Normal:
				{
					this.uiTextBlockRank.Text = currentLevel.ToString();
					this.uiImageRankStar.Visibility = UIElement.VisibilityType.Hidden;
					break;
				}

				case CollectionCardDefinition.Tree.Legendary:
				{
					if(currentLevel == 6)
					{
						this.uiTextBlockRank.Text = string.Empty;
						this.uiImageRankStar.Visibility = UIElement.VisibilityType.Visible;
					}
					else
					{
						this.uiTextBlockRank.Text = currentLevel.ToString();
						this.uiImageRankStar.Visibility = UIElement.VisibilityType.Hidden;
					}
					break;
				}
			}
		}

		public void Update()
		{
			if(this.isSelected)
			{
				// PingPong(Time.time * 2, 1) runs 0 to 1 and back every second; at time 0.3 it
				// gives 0.6.
				float t = Mathf.PingPong(Time.time * 2, 1.0f);
				// Completed cards pulse the collected border grey to white; other selected cards
				// pulse the outline red to white.
				if(this.isCompleted)
				{
					if(this.uiBorderCollected != null)
					{
						this.uiBorderCollected.Colour = Color.Lerp(colorOutlineCompletedA, colorOutlineCompletedB, t);
					}
				}
				else
				{
					if(this.uiBorderOutline != null)
					{
						this.uiBorderOutline.Colour = Color.Lerp(colorOutlineSelectedA, colorOutlineSelectedB, t);
					}
				}
			}
		}

		public void Repopulate()
		{
			PopulateDynamic();
		}

		public void ShowAsSelected(bool isSelected)
		{
			this.isSelected = isSelected;
			// Deselecting resets only the outline to white.
			if(!this.isSelected)
			{
				if(this.uiBorderOutline != null)
				{
					this.uiBorderOutline.Colour = colorOutlineDefault;
				}
			}
		}

		public GameObject GetObject()
		{
			return this.goObject;
		}

		public CollectionCardDefinition GetDefinition()
		{
			return this.cardDef;
		}

		private void OnClick(/*UIButton*/UIControl uiControl)
		{
			this.owner.OnClickCard(this.cardDef);
		}
	}
	
	/// <summary>
	/// Holds one scrolling grid of panels, kept in two parallel lists, plus the friendlyID of the
	/// selected card.
	/// </summary>
	private class CollectionSet
	{
		public UIScrollViewer uiScrollViewer;
		public UIGrid uiGrid;
		public List<CollectionPanel> cardObjectList = new List<CollectionPanel>();
		public List<UIElement> cardElementList = new List<UIElement>();
		public string selectedFID = string.Empty;

		public void ShowAsSelected(CollectionCardDefinition cardDef)
		{
			foreach(CollectionPanel panel in this.cardObjectList)
			{
				// Exactly the panels whose friendlyID matches are marked selected; all others are
				// cleared.
				panel.ShowAsSelected(panel.GetDefinition().friendlyID == cardDef.friendlyID);
			}
		}

		public void Update()
		{
			foreach(CollectionPanel panel in this.cardObjectList)
			{
				panel.Update();
			}
		}

		public void CleanUp()
		{
			foreach(CollectionPanel panel in this.cardObjectList)
				panel.CleanUp();

			this.cardObjectList.Clear();
			this.cardElementList.Clear();
			// Removes the panel objects from the grid, so the lists and grid stay empty until the
			// next Populate.
			this.uiGrid.DestroyChildElements();
		}
	}

	/// <summary>
	/// Creates, fills and appends one panel; LayoutCollection must run afterwards to place it.
	/// </summary>
	private CollectionPanel AddCard(CollectionSet set, CollectionCardDefinition cardDef)
	{
		CollectionPanel addCard = new CollectionPanel();
		GameObject goCard = addCard.CreateAndBind(this);
		UIElement uiCard = goCard.GetComponent<UIElement>();

		addCard.Populate(cardDef);

		set.uiGrid.AddChild(uiCard);
		set.cardObjectList.Add(addCard);
		set.cardElementList.Add(uiCard);

		return addCard;
	}

	private void LayoutCollection(CollectionSet set)
	{
		int count = set.cardObjectList.Count;
		int columns = 3;
		UIGrid uiGrid = set.uiGrid;

		// Available rows need to be configured with the max number of cards
		int rows = (count / columns) + (((count % columns) > 0) ? 1 : 0);
		if(uiGrid.RowDefinitions.Count < rows)
		{
			List<UIGridRow> rowList = new List<UIGridRow>(rows);
			for(int rowCreate = 0;rowCreate < rows;++rowCreate)
			{
				UIGridRow row = new UIGridRow();
				rowList.Add(row);
			}
			uiGrid.RowDefinitions = rowList;
		}

		// Populate row/column layout
		for(int index = 0;index < count;++index)
		{
			UIElement uiElem = set.cardObjectList[index].GetObject().GetComponent<UIElement>();
			// Row-major placement: index 4 goes to row 1, column 1.
			uiElem.Row = (index / columns);
			uiElem.Column = (index % columns);
		}
	}

	private void Populate()
	{
		IEnumerable<CollectionCardDefinition> collectionCards = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<CollectionCardDefinition>();
		foreach(CollectionCardDefinition collectionCard in collectionCards)
		{
			switch(collectionCard.tree)
			{
				// Only legendary collection cards get panels; other trees are skipped.
				case CollectionCardDefinition.Tree.Legendary: AddCard(this.setSquad, collectionCard); break;
				default: continue;
			}
		}

		LayoutCollection(this.setSquad);
		this.setSquad.uiScrollViewer.gameObject.SetActive(true);

		// Auto-show first
		{
			CollectionSet set = this.setSquad;
			// Reselects the card viewed last, or the first panel when that ID is absent or still
			// empty.
			int index = set.cardObjectList.FindIndex(x => { return x.GetDefinition().friendlyID == set.selectedFID; });
			if(index < 0) index = 0;

			// Called without processRewards, so entering the mode never claims a reward.
			OnClickCollection(set.cardObjectList[index].GetDefinition());
		}
	}


	#endregion


	#region Service Events

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	
	#endregion


	#region Timeline

	private ZALVATIA.TimelineEventCallbackData.ReturnType CompleteEffectTimelineEventCallback(ZALVATIA.TimelineEventCallbackData cbData)
	{
		if(cbData.EventType == ZALVATIA.TimelineEventCallbackData.EventTypeEnum.Event)
		{
			// The end marker fires when the "End" range started by the dismiss button finishes.
			if(cbData.TimelineEvent.name == "Event: End")
			{
				UIManager.ProcessControlEvents = true;

				CollectionSet set = this.setSquad;
				foreach(CollectionPanel panel in set.cardObjectList)
				{
					// The claim changed levels and completion, so every panel rereads its state.
					panel.Repopulate();
				}

				CollectionCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CollectionCardDefinition>(set.selectedFID);
				// Reselects the same card; because selectedFID is unchanged, the stored claimed
				// amount counts up to the next reward.
				OnClickCollection(cardDef);
			}
		}
		// Every callback lets the timeline continue.
		return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
	}


	#endregion
	#region Protected Methods

	protected override string[] DoEnumerateScenes()
	{
		// The mode uses its one collection scene.
		return new string[]{ modeScene };
	}


	#endregion
}
