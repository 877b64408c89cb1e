using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Other code reaches the panel through MonoSingleton&lt;UIContextPanel&gt;.Instance, and
/// OnFinishNow's server callback uses the same route to refresh it.
/// </summary>
public class UIContextPanel : MonoSingleton<UIContextPanel>
{
    /// <summary>
    /// Each wrapper is created with the field so that it exists before Awake binds it to its named
    /// UIButton child. Adding a button means adding it to Awake, OnEnable, OnDisable and every
    /// branch of Refresh, because each branch sets the visibility of all of them.
    /// </summary>
    XUIButton	buttonInfo				= new XUIButton();
    XUIButton	buttonCollect			= new XUIButton();
    XUIButton	buttonUpgrade			= new XUIButton();
    XUIButton	buttonFinishNow			= new XUIButton();
	XUIButton	buttonFinishTroop       = new XUIButton();
	XUIButton	buttonRemove			= new XUIButton();
	XUIButton	buttonRaiseGround		= new XUIButton();
	XUIButton	buttonLowerGround		= new XUIButton();
	XUIButton	buttonRotate			= new XUIButton();
	XUIButton	buttonTroops			= new XUIButton();
	XUIButton	buttonRearm				= new XUIButton();
	XUIButton	buttonRearmAll			= new XUIButton();
	XUIButton	buttonHQDefence			= new XUIButton();
    XUIButton   buttonResearch          = new XUIButton();
	XUIButton	buttonPierSingle		= new XUIButton();
	XUIButton	buttonPierAll			= new XUIButton();
	XUIButton	buttonPierNone			= new XUIButton();
	XUIButton	buttonPierReshuffle		= new XUIButton();
	XUIButton	buttonBooster			= new XUIButton();
	XUIButton	buttonOverload			= new XUIButton();
	XUIButton	buttonReduceBuildTime	= new XUIButton();
	/// <summary>
	/// Assigned in Awake only when the panel has a UIElement. Refresh writes the overload countdown
	/// into it in the booster branch.
	/// </summary>
	UITextBlock	textBlockOverloadTimer	;

    /// <summary>
    /// Together with selectedGridCell this encodes the selection. A card ID means a building is
    /// selected, a cell alone means a tile without a building, and both null means any selected
    /// pier from UIGame applies (see GetSelectedPier and Refresh's last branch).
    /// </summary>
    MetaID				selectedCardID;
    GridCell			selectedGridCell;
	/// <summary>
	/// Starts at tick zero, so on the first troop request the elapsed time is counted from year one
	/// and the data is fetched. It is updated only after a successful fetch.
	/// </summary>
	DateTime			timeOfLastTroopDataFetch	= new DateTime (0);
	/// <summary>
	/// Easing curve of the slide in progress, or null when the panel is at rest. UpdateYTransform
	/// clears it when a slide ends, and that is how it knows to stop.
	/// </summary>
	ZALVATIA.EaseValue easeValue;
	/// <summary>
	/// Vertical offsets of the slide: 300 is the hidden position and 1e-5 is the shown one.
	/// TransitionShow moves the old destination into the source before it sets a new destination.
	/// </summary>
	float				sourceYOffset				= 300;
	float				destinationYOffset			= 300;
	/// <summary>
	/// Seconds elapsed in the current slide. UpdateYTransform clamps it to 0.5, and TransitionShow
	/// resets it to zero.
	/// </summary>
	float				transformTime				= 1.0f;
	/// <summary>
	/// Sliding in and sliding out use the same CircEaseOut curve, held in two separate instances.
	/// </summary>
	ZALVATIA.EaseValue easeInValue				= new ZALVATIA.EaseValue (ZALVATIA.EasingFunctions.EaseType.CircEaseOut);
	ZALVATIA.EaseValue easeOutValue              = new ZALVATIA.EaseValue (ZALVATIA.EasingFunctions.EaseType.CircEaseOut);

	public MetaID SelectedCardID
	{
		get
		{
			return selectedCardID; 
		}
	}

	/// <summary>
	/// Looks the card up on every access: first among the player's profile cards, then among the
	/// current mission's island cards. The result is null when nothing is selected or neither
	/// lookup finds the ID. Because nothing is cached, two reads in one handler, or a read inside a
	/// server callback, can give different results if the profile or selection changed in between.
	/// </summary>
	public MetaCard SelectedCard
	{
		get
		{
			MetaCard selectedCard = null;

			if (selectedCardID != null)
			{
				selectedCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(selectedCardID);

				if (selectedCard == null)
				{
					IslandCards islandCards = MissionManager.GetIslandCards();

					if (islandCards != null)
						selectedCard = islandCards.Card( selectedCardID );
				}
            }

			return selectedCard; 
		}
	}

	/// <summary>
	/// Uses the same two-stage lookup as SelectedCard, but by grid location: profile buildings
	/// first, then mission island cards when the profile has nothing at that spot.
	/// </summary>
	public MetaCard GetBuildingCardFromLocation(GridLocation location)
	{
		MetaCard location_card = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardFromLocation(location);

		if (location_card == null)
		{
			IslandCards islandCards = MissionManager.GetIslandCards();

			if (islandCards != null)
				location_card = islandCards.GetBuildingCardFromLocation(location);
		}

		return location_card;
	}

	/// <summary>
	/// Reports the slide's target, not its current position. It returns true as soon as
	/// TransitionShow(true) sets the destination to 1e-5, even while the panel is still moving in,
	/// and false as soon as Hide starts the slide out.
	/// </summary>
	public bool IsShowing()
	{
		return destinationYOffset < 1.0f;
	}

	/// <summary>
	/// A pier counts as selected only when neither a card nor a cell is selected, the same rule
	/// Refresh uses to reach its pier branch.
	/// </summary>
	public UIIndexer GetSelectedPier()
	{
		if (selectedCardID == null && selectedGridCell == null)
		{
			return MonoSingleton<UIGame>.Instance.SelectedPier;
		}
		return null;
	}


    // Test hack
	public UIButton GetSinglePier()
	{
		return buttonPierSingle.GetUIButton();
	}


    // Test hack
	public UIButton GetAllPier()
	{
		return buttonPierAll.GetUIButton();
	}


    // Test hack
	public UIButton GetShufflePier()
	{
		return buttonPierReshuffle.GetUIButton();
	}


    // Test hack
	public UIButton GetFinishButton()
	{
		return buttonFinishNow.GetUIButton();
	}


    // Test hack
	public UIButton GetUpgradeButton()
	{
		return buttonUpgrade.GetUIButton();
	}


    //--------------------------------------------------------------------------

    //-------------------------------------------------------------------------
	// Monobehaviour methods

    void Awake()
    {
        // The button lookups depend on the exact child names. If this GameObject has no UIElement,
        // nothing is bound and the overload timer text block stays null.
        UIElement panel = GetComponent<UIElement>();

        if (panel)
        {
            // bind the button delegate
            buttonInfo.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Info"), OnInfo, XUIButton.StateType.AnimateBorderColours);
            // Only the info button is bound with the AnimateBorderColours state type. The others
            // use Bind's default.
            buttonCollect.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Collect"), OnCollect);
            buttonUpgrade.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Upgrade"), OnUpgrade);
            buttonFinishNow.Bind(Helper.FindInChildren<UIButton>(panel, "Button:FinishNow"), OnFinishNow);
            buttonFinishTroop.Bind(Helper.FindInChildren<UIButton>(panel, "Button:FinishTroop"), OnFinishTroop);
            buttonRemove.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Remove"), OnRemove);
            buttonRaiseGround.Bind(Helper.FindInChildren<UIButton>(panel, "Button:RaiseGround"), OnRaiseGround);
            buttonLowerGround.Bind(Helper.FindInChildren<UIButton>(panel, "Button:LowerGround"), OnLowerGround);
            buttonRotate.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Rotate"), OnRotate);
            buttonTroops.Bind(Helper.FindInChildren<UIButton>(panel, "Button:RequestTroops"), OnTroops);
            buttonRearm.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Rearm"), OnRearm);
            buttonRearmAll.Bind(Helper.FindInChildren<UIButton>(panel, "Button:RearmAll"), OnRearmAll);
            buttonHQDefence.Bind(Helper.FindInChildren<UIButton>(panel, "Button:HQDefence"), OnHQDefence);
            buttonResearch.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Research"), OnResearch);
			buttonPierSingle.Bind(Helper.FindInChildren<UIButton>(panel, "Button:PierSingle"), OnPierSingle);
			buttonPierAll.Bind(Helper.FindInChildren<UIButton>(panel, "Button:PierAll"), OnPierAll);
			buttonPierNone.Bind(Helper.FindInChildren<UIButton>(panel, "Button:PierNone"), OnPierNone);
			buttonPierReshuffle.Bind(Helper.FindInChildren<UIButton>(panel, "Button:PierReshuffle"), OnPierReshuffle);
			buttonBooster.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Booster"), OnBooster);
			buttonOverload.Bind(Helper.FindInChildren<UIButton>(panel, "Button:Overload"), OnOverload);
			buttonReduceBuildTime.Bind(Helper.FindInChildren<UIButton>(panel, "Button:ReduceBuildTime"), OnReduceBuildTime);
			textBlockOverloadTimer = Helper.FindInChildren<UITextBlock>(panel, "TextBlock: Time");
        }
    }

    void OnEnable()
    {
        // Must stay paired with OnDisable so that handlers are attached only while the panel is
        // active. Each wrapper listed here needs a matching RemoveEventHandlers call.
        buttonInfo.InstallEventHandlers();
		buttonCollect.InstallEventHandlers();
		buttonUpgrade.InstallEventHandlers();
		buttonFinishNow.InstallEventHandlers();
		buttonFinishTroop.InstallEventHandlers();
		buttonRemove.InstallEventHandlers();
		buttonRaiseGround.InstallEventHandlers();
		buttonLowerGround.InstallEventHandlers();
		buttonRotate.InstallEventHandlers();
		buttonTroops.InstallEventHandlers();
		buttonRearm.InstallEventHandlers();
		buttonRearmAll.InstallEventHandlers();
		buttonHQDefence.InstallEventHandlers();
        buttonResearch.InstallEventHandlers();
		buttonPierSingle.InstallEventHandlers();
		buttonPierAll.InstallEventHandlers();
		buttonPierNone.InstallEventHandlers();
		buttonPierReshuffle.InstallEventHandlers();
		buttonBooster.InstallEventHandlers();
		buttonOverload.InstallEventHandlers();
		buttonReduceBuildTime.InstallEventHandlers();
	}

    void OnDisable()
    {
        buttonInfo.RemoveEventHandlers();
        buttonCollect.RemoveEventHandlers();
        buttonUpgrade.RemoveEventHandlers();
        buttonFinishNow.RemoveEventHandlers();
        buttonFinishTroop.RemoveEventHandlers();
        buttonRemove.RemoveEventHandlers();
        buttonRaiseGround.RemoveEventHandlers();
        buttonLowerGround.RemoveEventHandlers();
        buttonRotate.RemoveEventHandlers();
        buttonTroops.RemoveEventHandlers();
        buttonRearm.RemoveEventHandlers();
        buttonRearmAll.RemoveEventHandlers();
        buttonHQDefence.RemoveEventHandlers();
        buttonResearch.RemoveEventHandlers();
		buttonPierSingle.RemoveEventHandlers();
		buttonPierAll.RemoveEventHandlers();
		buttonPierNone.RemoveEventHandlers();
		buttonPierReshuffle.RemoveEventHandlers();
		buttonBooster.RemoveEventHandlers();
		buttonOverload.RemoveEventHandlers();
		buttonReduceBuildTime.RemoveEventHandlers();
    }

    //-------------------------------------------------------------------------

    void Update()
    {
        // Looked up once per frame, so the checks below all see the same card.
        MetaCard selectedCard = SelectedCard;

		if (selectedCard != null)
        {
			// Only cards with a valid upgrade timer, HQ buildings and boost buildings are
			// refreshed every frame, because their countdown texts and button states change over
			// time. Other buildings refresh only on Show or after an action.
			if (selectedCard.ValidTimeTillUpgrade() == true || selectedCard.FID.StartsWith("buildingHQ_") == true || selectedCard.FID.StartsWith("buildingBoost") == true)	//loop if this building has a level up and or the HQ defence can be used/changed/added or the booster can become ready to use
            {
                Refresh();
            }

			// GridLocation is built with the row (GridY) first and the column (GridX) second. The
			// same order is used throughout the file.
			GridLocation loc = new GridLocation( selectedCard.GridY, selectedCard.GridX );
			GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(loc);

            if (gridCell != null)
			{
                GameObject gameObject = gridCell.BuildingObj;

                if (gameObject != null)
                {
                    ResourceItem resourceItem = gameObject.GetComponent<ResourceItem>();

                    if (resourceItem != null)
                    {
                        // The collect button is enabled only while the resource item is in Collect
                        // mode and not yet collected. This runs after the Refresh above, so it
                        // overrides the disabled state Refresh gives the button in the same frame.
                        if (resourceItem.GetMode() == ResourceItem.Mode.Collect  && resourceItem.Collected() == false)
                        {
                            EnableCollectIcon(true);
                        }
                        else
                        {
                            EnableCollectIcon(false);
                        }
                    }
                }
            }
        }

		// The slide advances every frame even with nothing selected, so the slide-out after Hide
		// still plays.
		UpdateYTransform ();
    }


    //-------------------------------------------------------------------------
    // Public methods

    public bool AutoCollectResources(GridCell gridCell)
    {
        if (gridCell == null)
            return false;

        GameObject gameObject = gridCell.BuildingObj;
        if (gameObject == null)
            return false;

        ResourceItem resourceItem = gameObject.GetComponent<ResourceItem>();
        if (resourceItem == null)
            return false;

        // try to collect resource
        return resourceItem.InvokeCollect();
    }

    //-------------------------------------------------------------------------

    public bool Show(GridCell gridCell, bool hideBottomStrip = true)
    {
        // A null cell leaves the card null, so the panel opens with no building. With no selection
        // stored, Refresh falls through to its pier branch.
        MetaCard card = null;

        if (gridCell != null)
            card = GetBuildingCardFromLocation(gridCell.Location);

        if (card != null && gridCell != null)
        {
            // A building's card stores its anchor cell. Looking that anchor up in the same grid
            // means a tap on any cell of a multi-cell building collects from the building's one
            // ResourceItem.
            GridLocation loc = new GridLocation(card.GridY, card.GridX);
            GridCell mainGridCell = gridCell.Parent.Cell(loc);

            // A successful collect consumes the tap. The panel is not shown, the previous
            // selection stays as it was, and the caller gets false.
            if (mainGridCell != null && AutoCollectResources(mainGridCell))
                return false;
        }

        // The selection must be stored before Refresh, which reads it through SelectedCard and
        // selectedGridCell.
        selectedGridCell = gridCell;

        if (card != null)
            selectedCardID = card.IID;
        else
            selectedCardID = null;

        // The content is filled in before the slide starts, so the panel arrives already showing
        // the new selection.
        Refresh();
        TransitionShow (true);

		if (hideBottomStrip)
        {
	        if (ModalBottomStripDialog.GetDialog() != null)
	            ModalBottomStripDialog.GetDialog().TransitionShow(false);
		}

		MenuMode_MainMenu.UpdateTutorialArrow();
		
		// Lets the Android back key close the panel. Hide pops this same delegate.
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate (OnAndroidBackButton, false);

        return true;
    }
    
    //-------------------------------------------------------------------------
    
    public void ShowUpgrade(GridCell gridCell)
    {
        // Acts only when nothing is currently selected, and it selects the building for the
        // upgrade dialog without sliding the panel in.
        if (selectedCardID != null || selectedGridCell != null)
            return;

        if (gridCell == null)
            return;
        
        MetaCard card = GetBuildingCardFromLocation(gridCell.Location);
        
        if (card == null)
            return;

        // Uses the same three blocking results that hide the upgrade button in Refresh. Any other
        // result, including other errors, still opens the dialog.
        switch (card.CanUpgrade(false))
        {
            case ResourceErrorType.AtMaximumLevel:
            case ResourceErrorType.UnderConstruction:
            case ResourceErrorType.SubContentUnderConstruction:
                break;

            default:
                this.selectedGridCell = gridCell;
                this.selectedCardID = card.IID;
                UIUpgradeDialog.Show();
                break;
        }
    }
    
    //-------------------------------------------------------------------------

    public void Refresh()
    {
        // Refresh picks one of four layouts: a building card, a selected cell (placement, empty
        // plot or locked), a selected pier, or nothing. In the last case it only makes the panel
        // visible and leaves the buttons as they were.
        UIElement panel = GetComponent<UIElement>();

        if (panel != null)
        {
            UIGrid gridContent = Helper.FindInChildren<UIGrid>(panel, "Grid:Content");
            UITextBlock textBlockTitle = Helper.FindInChildren<UITextBlock>(panel, "TextBlock:Title");
            UITextBlock textBlockLevel = Helper.FindInChildren<UITextBlock>(panel, "TextBlock:Level");
            UIGrid gridInfo = Helper.FindInChildren<UIGrid>(panel, "Grid:Info");
            UITextBlock textBlockInfo = Helper.FindInChildren<UITextBlock>(panel, "TextBlock:Info");

            // The default is the button grid shown and the info grid collapsed. The
            // non-displayable building case below swaps the two.
            if (gridContent != null)
                gridContent.Visibility = UIElement.VisibilityType.Visible;
            if (gridInfo != null)
                gridInfo.Visibility = UIElement.VisibilityType.Collapsed;

            MetaCard card = SelectedCard;

            if (card != null)
            {
                BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);

                bool canDisplay = definition.CanDisplayInBuildPanel();

                // Buildings that CanDisplayInBuildPanel rejects get an info-only layout showing
                // the name and description (empty when the description is null). Refresh returns
                // here, before any button visibility is set.
                if (!canDisplay)
                {
                    if (gridContent != null)
                        gridContent.Visibility = UIElement.VisibilityType.Collapsed;
                    if (gridInfo != null)
                        gridInfo.Visibility = UIElement.VisibilityType.Visible;
                    if (textBlockTitle)
                        textBlockTitle.Text = TextManager.Msg(definition.name);
                    if (textBlockInfo != null)
                        textBlockInfo.Text = TextManager.Msg(definition.description != null ? definition.description : string.Empty);

                    panel.Visibility = UIElement.VisibilityType.Visible;
                    return;
                }

                TimeSpan remainTime;
                // UnderConstruction also returns the remaining time through the out parameter.
                // inProgress then controls the level text and most of the button rules below.
                bool inProgress = card.UnderConstruction(out remainTime);

                if (panel)
                {
                    if (definition != null)
                    {
                        if (textBlockTitle)
                            textBlockTitle.Text = TextManager.Msg(definition.name);

                        if (textBlockLevel)
                        {
                            textBlockLevel.Visibility = UIElement.VisibilityType.Visible;

                            if (inProgress)
                            {
                                // Level 0 while in progress means the first construction and shows
                                // only the remaining time. A higher level means an upgrade, and
                                // the format gets the level and the time; for example level 2 with
                                // 90 seconds left passes 2 and the converted 90-second span.
                                if (definition.level == 0)
                                    textBlockLevel.Text = string.Format(TextManager.Msg("CONTEXTPANEL_UnderConstruction"), UIGame.ConvertTimeSpan(remainTime));
                                else
                                    textBlockLevel.Text = string.Format(TextManager.Msg("CONTEXTPANEL_Upgrading"), definition.level, UIGame.ConvertTimeSpan(remainTime));
                            }
                            else if (definition.buildingType == "Decoration" && definition.repositionable == true)
                            {
								textBlockLevel.Text = string.Empty;
                            }
                            else
							{
								textBlockLevel.Text = string.Format(TextManager.Msg("CONTEXTPANEL_Level"), definition.level);
							}
                        }
                    }

                    panel.Visibility = UIElement.VisibilityType.Visible;
                }

                // switch info and action buttons as appropriate
                if (definition.buildingType == "Decoration" && definition.repositionable == true)   //decorations 'info' is just replacing the title/description
                {	//no 'info' button
                    buttonInfo.SetVisibility(UIElement.VisibilityType.Collapsed);
                }
                else
                {
                    buttonInfo.SetVisibility(UIElement.VisibilityType.Visible);
                }

                // Producing buildings show the collect button but start it disabled. Update
                // enables it once the resource item is collectable.
                if (definition.produceRate > 0)
				{	//buildings such as mines have an 'collectable' button (f.e. coins/gems)
					buttonCollect.SetVisibility(UIElement.VisibilityType.Visible);
					EnableCollectIcon(false);
				}
                else 
				{	//otherwise no
					buttonCollect.SetVisibility(UIElement.VisibilityType.Collapsed);
				}


                // deal with upgrade related controls
                switch (card.CanUpgrade(false))
                {
                    case ResourceErrorType.AtMaximumLevel:
                    case ResourceErrorType.UnderConstruction:
                    case ResourceErrorType.SubContentUnderConstruction:
                        buttonUpgrade.SetVisibility(UIElement.VisibilityType.Collapsed);
                        break;

                    default:
                        buttonUpgrade.SetVisibility(UIElement.VisibilityType.Visible);
                        break;
                }

                if (inProgress)
                {
                    buttonFinishNow.SetVisibility(UIElement.VisibilityType.Visible);

					TimeSpan timeLeftToUpgrade = card.TimeTillUpgrade();
                    int cost = card.GetFinishCost();
					// A finish cost of zero or less shows the localised free label instead of a
					// number.
					buttonFinishNow.SetText( cost <= 0 ? TextManager.Msg("commodityValueFree") : MenuMode_Helpers.FormatNumber(cost) );

					// reduce build time 

					TimeSpan timeReduction = new TimeSpan(0, 0, MetaConstsManager.metaConsts.advertTimeReduction);
					// The label is a minus sign followed by the configured advert reduction in
					// short form. TimeSpan(0, 0, s) carries seconds over into minutes, so 900
					// seconds shows as fifteen minutes. The button is visible only while video ads
					// are enabled.
					buttonReduceBuildTime.SetText(string.Format("-{0}", MenuMode_Helpers.FormatTimeShort(timeReduction)));
					buttonReduceBuildTime.SetVisibility(MonoSingleton<MenuController>.Instance.VideoAdEnabled() ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
                }
                else
                {
                    buttonFinishNow.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonReduceBuildTime.SetVisibility(UIElement.VisibilityType.Collapsed);
                }

				// controls we don't use

				buttonRemove.SetVisibility(UIElement.VisibilityType.Collapsed);
				buttonRaiseGround.SetVisibility(UIElement.VisibilityType.Collapsed);
				buttonLowerGround.SetVisibility(UIElement.VisibilityType.Collapsed);

				if (definition.buildingType == "Decoration" && definition.repositionable == true)
					buttonRotate.SetVisibility(UIElement.VisibilityType.Visible);
				else
					buttonRotate.SetVisibility(UIElement.VisibilityType.Collapsed);

				// troops and headquarters related controls

				if (inProgress == false && card.FID.StartsWith ("buildingHQ_") == true)
				{
					buttonTroops.SetText(TextManager.Msg("BUILD_Button_Troops"));
					buttonTroops.EnableButton();
					buttonTroops.SetVisibility(UIElement.VisibilityType.Visible);
				}
				else
				{
					buttonTroops.SetVisibility(UIElement.VisibilityType.Collapsed);
				}

				//only show hqdefence if card not under construction
				if (inProgress == false && card.FID.StartsWith ("buildingHQ_") == true)	
				{
					buttonHQDefence.EnableButton();
					buttonHQDefence.SetVisibility(UIElement.VisibilityType.Visible);
				}
				else 
				{
					buttonHQDefence.DisableButton();
					buttonHQDefence.SetVisibility(UIElement.VisibilityType.Collapsed);
				}
				//only show finish button if buildingBootCamp still upgrading a troop type
				buttonFinishTroop.SetVisibility(UIElement.VisibilityType.Collapsed);
				if (inProgress == false)
				{
					if (card.FID.StartsWith ("buildingBootCamp_") == true || card.FID.StartsWith ("buildingWarFactory_") == true)
					{
						string[] researchStrings = null;
						if (card.FID.StartsWith ("buildingBootCamp_") == true)
						{
							researchStrings = MetaConstsManager.metaConsts.troopDonateList;
						}
						else if (card.FID.StartsWith ("buildingWarFactory_") == true)
						{
							researchStrings = MetaConstsManager.metaConsts.warFactroyResearchList;
						}
					
						if (researchStrings != null && researchStrings.Length > 0)
						{
							MetaCard[] attributeCards = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards ();
							foreach (string str in researchStrings)
							{
								AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition> (str);
								if (attributeCardDefinition != null)
								{
									// Only the part of the research entry before its first
									// underscore is matched, and only the first attribute card
									// whose FID starts with it is checked. For example, an entry
									// "X_3" is matched against the first card starting with "X".
									string[] splitBaseFID = str.Split ('_');
									int index = Array.FindIndex(attributeCards, 0, x => x.FID.StartsWith (splitBaseFID [0]));

									if (index >= 0)
									{
										MetaCard attributeCard = attributeCards [index];
										if (attributeCard != null)
										{
											// A valid LevelUpTime in the future means that
											// attribute is mid-upgrade, and the scan stops at the
											// first one. OnFinishTroop repeats this scan to find
											// the card to finish, so the two must stay in step.
											if (attributeCard.LevelUpTime != null && attributeCard.LevelUpTime.IsValid () == true && attributeCard.LevelUpTime.IsInTheFuture () == true)
											{
												buttonFinishTroop.SetVisibility (UIElement.VisibilityType.Visible);
												break;
											}
										}
									}
								}
							}
						}
					}
				}
				//only show research button if building is not under construction
				if (inProgress == false && (card.FID.StartsWith ("buildingWarFactory_") == true || card.FID.StartsWith("buildingBootCamp_") == true))
					buttonResearch.SetVisibility(UIElement.VisibilityType.Visible);
				else
					buttonResearch.SetVisibility(UIElement.VisibilityType.Collapsed);

				// Rearm and Rearm All appear under the same condition. Rearm All is additionally
				// enabled only when CanReArmAll allows it, and is otherwise shown disabled.
				if (inProgress == false && BuildingCardExtensions.CanReArm( card ) == true)
				{
					buttonRearm.SetVisibility(UIElement.VisibilityType.Visible);
				}
				else
				{
					buttonRearm.SetVisibility(UIElement.VisibilityType.Collapsed);
				}

				if(inProgress == false && BuildingCardExtensions.CanReArm( card ) == true ) //rearm all 
				{
					buttonRearmAll.SetVisibility(UIElement.VisibilityType.Visible);

					if (BuildingCardExtensions.CanReArmAll (card) == true)
					{
						buttonRearmAll.EnableButton ();
					} else {
						buttonRearmAll.DisableButton ();
					}
				}
				else
				{
					buttonRearmAll.SetVisibility(UIElement.VisibilityType.Collapsed);
				}

				// pier-related controls

				buttonPierSingle.SetVisibility(UIElement.VisibilityType.Collapsed);
				buttonPierAll.SetVisibility(UIElement.VisibilityType.Collapsed);
				buttonPierNone.SetVisibility(UIElement.VisibilityType.Collapsed);
				buttonPierReshuffle.SetVisibility(UIElement.VisibilityType.Collapsed);

				// booster-related controls

				if (inProgress == false && card.FID.StartsWith("buildingBoost") && !card.FID.EndsWith("_0"))
				{
					buttonBooster.SetVisibility(UIElement.VisibilityType.Visible);
					buttonOverload.SetVisibility(UIElement.VisibilityType.Visible);

                    // With no overload running, the timer shows the full configured duration; for
                    // example 3600 seconds gives the short form of one hour. When the card's first
                    // timestamp is in the future, the timer shows the span until it and the
                    // overload button is disabled.
                    TimeSpan timeLeft = new TimeSpan(0, 0, MetaConstsManager.metaConsts.buildingOverloadTime);

					if (card.TimeStamps != null && card.TimeStamps[0].IsInTheFuture())
					{
                        timeLeft = card.TimeStamps[0].SpanToServer();
                        buttonOverload.DisableButton();
					}
                    else
                        buttonOverload.EnableButton();

					textBlockOverloadTimer.Text = MenuMode_Helpers.FormatTimeShort(timeLeft);
					textBlockOverloadTimer.Visibility = UIElement.VisibilityType.Visible;
				}
				else
				{
					buttonBooster.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonOverload.SetVisibility(UIElement.VisibilityType.Collapsed);
				}
            }
            else if (selectedGridCell != null)
            {
                // A cell that cannot be built on gets the locked layout at the bottom of this
                // branch.
                if (selectedGridCell.CanBuildOn())
                {
                    // A cell with a placement object shows the placement's name and description
                    // and offers remove, raise ground and lower ground.
                    if (selectedGridCell.PlacementObj != null)
                    {
                        PlacementCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<PlacementCardDefinition>(selectedGridCell.PlacementID);

                        if (definition != null)
                        {
                            if (textBlockTitle)
                                textBlockTitle.Text = TextManager.Msg(definition.name);
							if (textBlockLevel)
								textBlockLevel.Text = TextManager.Msg(definition.description);
                        }

						if (textBlockLevel)
							textBlockLevel.Visibility = UIElement.VisibilityType.Visible;
						
						buttonInfo.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonCollect.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonFinishNow.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonFinishTroop.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonUpgrade.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonRemove.SetVisibility(UIElement.VisibilityType.Visible);
						buttonRaiseGround.SetVisibility(UIElement.VisibilityType.Visible);
						buttonLowerGround.SetVisibility(UIElement.VisibilityType.Visible);
						buttonRotate.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonTroops.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonRearm.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonHQDefence.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonResearch.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierSingle.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierAll.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierNone.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierReshuffle.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonBooster.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonOverload.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonRearmAll.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonReduceBuildTime.SetVisibility(UIElement.VisibilityType.Collapsed);

						// disable remove button if currently under construction

						card = MonoSingletonAuto<ProfileManager>.Instance.GetPlacementCardAtLocation(selectedGridCell.Location);

						if (card != null)
							buttonRemove.EnableButton(card.UnderConstruction() == false);

						// Raise and lower are enabled separately from the cell's own height
						// limits, so a cell at a limit offers only the other direction.
						buttonRaiseGround.EnableButton(selectedGridCell.CanRaiseGround());
						buttonLowerGround.EnableButton(selectedGridCell.CanLowerGround());
					}
                    else
                    {
                        // An empty buildable plot plays the tile-select sound and offers only
                        // ground height controls.
                        Fabric.EventManager.Instance.PostEvent("Hud/Structure/Tile_Select", gameObject);

						if (textBlockTitle)
							textBlockTitle.Text = TextManager.Msg("CONTEXTPANEL_EmptyPlot");
						if (textBlockLevel)
							textBlockLevel.Text = string.Empty;

						if (textBlockLevel)
							textBlockLevel.Visibility = UIElement.VisibilityType.Collapsed;

                        buttonInfo.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonCollect.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonFinishNow.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonFinishTroop.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonUpgrade.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonRemove.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonRaiseGround.SetVisibility(UIElement.VisibilityType.Visible);
                        buttonLowerGround.SetVisibility(UIElement.VisibilityType.Visible);
                        buttonRotate.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonTroops.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonRearm.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonHQDefence.SetVisibility(UIElement.VisibilityType.Collapsed);
                        buttonResearch.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierSingle.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierAll.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierNone.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonPierReshuffle.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonBooster.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonOverload.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonRearmAll.SetVisibility(UIElement.VisibilityType.Collapsed);
						buttonReduceBuildTime.SetVisibility(UIElement.VisibilityType.Collapsed);

						buttonRaiseGround.EnableButton(selectedGridCell.CanRaiseGround());
						buttonLowerGround.EnableButton(selectedGridCell.CanLowerGround());
                    }
                }
                else
                {
                    // Locked ground plays the error sound and hides every action button, leaving
                    // only the explanatory text.
                    Fabric.EventManager.Instance.PostEvent("Hud/Error", gameObject);

					if (textBlockTitle)
						textBlockTitle.Text = TextManager.Msg("CONTEXTPANEL_Locked");
					if (textBlockLevel)
						textBlockLevel.Text = TextManager.Msg("CONTEXTPANEL_ExtraSegments");

					if (textBlockLevel)
						textBlockLevel.Visibility = UIElement.VisibilityType.Visible;

                    buttonInfo.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonCollect.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonFinishNow.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonFinishTroop.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonUpgrade.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonRemove.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonRaiseGround.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonLowerGround.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonRotate.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonTroops.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonRearm.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonHQDefence.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonResearch.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonPierSingle.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonPierAll.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonPierNone.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonPierReshuffle.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonBooster.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonOverload.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonRearmAll.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonReduceBuildTime.SetVisibility(UIElement.VisibilityType.Collapsed);
                }
            }
			else
			{
				// With neither a card nor a cell selected, the panel shows pier controls when
				// UIGame has a selected pier.
				UIIndexer pier = MonoSingleton<UIGame>.Instance.SelectedPier;

				if (pier != null)
				{
					Fabric.EventManager.Instance.PostEvent("Hud/Structure/Tile_Select", gameObject);

					if (textBlockTitle)
                        textBlockTitle.Text = string.Format(TextManager.Msg("BUILD_PierTitle"), pier.pierNumberUI);
					if (textBlockLevel)
						textBlockLevel.Text = TextManager.Msg("BUILD_PierInfo");

					if (textBlockLevel)
						textBlockLevel.Visibility = UIElement.VisibilityType.Visible;

					// The single-pier button's label is rebuilt with this pier's display number
					// each time.
					UITextBlock buttonPierSingleTextBlock = buttonPierSingle.GetUITextBlock();

					if (buttonPierSingleTextBlock)
						buttonPierSingleTextBlock.Text = string.Format(TextManager.Msg("BUILD_Button_PierSingle"), pier.pierNumberUI);

					buttonInfo.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonCollect.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonFinishNow.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonFinishTroop.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonUpgrade.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonRemove.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonRaiseGround.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonLowerGround.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonRotate.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonTroops.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonRearm.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonHQDefence.SetVisibility(UIElement.VisibilityType.Collapsed);
                    buttonResearch.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonPierSingle.SetVisibility(UIElement.VisibilityType.Visible);
					buttonPierAll.SetVisibility(UIElement.VisibilityType.Visible);
					buttonPierNone.SetVisibility(UIElement.VisibilityType.Visible);
					buttonPierReshuffle.SetVisibility(UIElement.VisibilityType.Visible);
					buttonBooster.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonOverload.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonRearmAll.SetVisibility(UIElement.VisibilityType.Collapsed);
					buttonReduceBuildTime.SetVisibility(UIElement.VisibilityType.Collapsed);

					// Runs after the pier buttons are made visible, so their enabled states
					// reflect how many unlocked piers currently show paths.
					UpdatePierButtonStates();
				}
			}

            // Every path except the early return above makes the panel visible here.
            panel.Visibility = UIElement.VisibilityType.Visible;
        }
    }

    /// <summary>
    /// Clearing both selection fields makes GetSelectedPier and the next Refresh treat the panel as
    /// having no building or cell. The panel's visibility flag is not changed; the panel only
    /// slides out.
    /// </summary>
    public void Hide(bool showBottomStrip = true, bool updateTutorial = true)
    {
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
        TransitionShow(false);
        selectedCardID = null;
        selectedGridCell = null;

		if (showBottomStrip)
		{
	        if (ModalBottomStripDialog.GetDialog() != null)
	            ModalBottomStripDialog.GetDialog().TransitionShow(true);
		}

		if (updateTutorial)
		{
		    MenuMode_MainMenu.UpdateTutorialArrow();
		}
    }

    /// <summary>
    /// Besides enabling or disabling the collect button, this sets the button's image sprite to the
    /// selected building's produceFID. Update calls it every frame while the building has a
    /// ResourceItem.
    /// </summary>
    void EnableCollectIcon(bool state)
    {
        if (buttonCollect != null)
        {
            // enable/disable the button
            if (state)
                buttonCollect.EnableButton();
            else
                buttonCollect.DisableButton();

            // change the icon on it to match the selected building's resource type
            if (SelectedCard != null)
            {
                BuildingCardDefinition definition = BuildingCardDefinition.Definition(SelectedCard);

                if (definition != null)
                {
                    UIImage image = Helper.FindInChildren<UIImage>(buttonCollect.GetUIButton(), "Image");

                    if (image != null)
                        image.AtlasSprite = definition.produceFID;
                }
            }
        }
    }
    
    /// <summary>
    /// Reads the UIElement visibility flag, which Refresh sets to Visible and Hide leaves as it is.
    /// Use IsShowing to learn whether the panel has been told to slide in.
    /// </summary>
    public bool IsVisible()
    {
        UIElement panel = GetComponent<UIElement>();

        if (!panel)
            return false;
        
        return panel.Visibility == UIElement.VisibilityType.Visible;
    }

    //--------------------------------------------------------------------------
    // Button callbacks

	// Android Back button callback
	void OnAndroidBackButton()
	{
		// Pops itself through Hide, which also shows the bottom strip and updates the tutorial
		// arrow with their default arguments.
		Hide();
	}

	void OnInfo(UIControl control)
    {
        if (SelectedCard != null)
        {
            Fabric.EventManager.Instance.PostEvent("Hud/Select", gameObject);

            UIInfoDialog.Show();
        }
    }

    /// <summary>
    /// Unlike AutoCollectResources, this ignores InvokeCollect's result and disables the button in
    /// every case. Update enables it again when the item becomes collectable.
    /// </summary>
    void OnCollect(UIControl control)
    {
        MetaCard card = SelectedCard;

		if (card != null)
		{
			GridLocation loc = new GridLocation( card.GridY, card.GridX );
			GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(loc);

			if (gridCell != null)
			{
				GameObject gameObject = gridCell.BuildingObj;

				if (gameObject != null)
				{
					ResourceItem resourceItem = gameObject.GetComponent<ResourceItem>();

					if (resourceItem != null)
					{
						// try to collect resource
						resourceItem.InvokeCollect();

						// disable collect button until next time
						buttonCollect.DisableButton();
					}
				}
			}
        }
    }
    
    void OnUpgrade(UIControl control)
    {
        if (SelectedCard != null)
        {
            UIUpgradeDialog.Show();
        }
    }

    /// <summary>
    /// The gem price is written into a commodity string; a finish cost of 25 gives
    /// "commodityGem:25". The lambda passed to CheckPurchaseIsValid shows the wait dialog and sends
    /// the finish request.
    /// </summary>
    void OnFinishNow(UIControl control)
    {
        if ( SelectedCard != null )
        {
            Fabric.EventManager.Instance.PostEvent("Hud/Select", gameObject);

            TimeSpan timeLeftToUpgrade = SelectedCard.TimeTillUpgrade();
            int cost = SelectedCard.GetFinishCost();
			string commodityFID = string.Format("commodityGem:{0}", cost);

            XUIPurchaseButton.CheckPurchaseIsValid(
                commodityFID,
                null,
                (UIControl uiControl) =>
            {
                UIHelper.ShowServerWaitDialog();

                // selectedCardID is read when the purchase lambda runs, not when the button was
                // pressed.
                MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(
                    selectedCardID,
                    (bool error /* ServerDataManager::ServerResponseDel */) =>
                {
                    if (!error)
                    {
                        // The card is looked up again when the server replies, so this depends on
                        // the selection still being set at that moment.
                        GridLocation loc = new GridLocation( SelectedCard.GridY, SelectedCard.GridX );
                        GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(loc);

                        if (gridCell != null)
                            gridCell.CreateBuilding_MapEditor(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));

						MonoSingleton<UIContextPanel>.Instance.Refresh();
                        Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gems", gridCell.gameObject);

						MenuMode_MainMenu.UpdateTutorialArrow();

                        UIHelper.DismissServerWaitDialog();
                        // Refresh runs first so the panel shows the finished state, then Hide
                        // slides it away and clears the selection.
                        Hide();
                    }
                    else
                    {
                        UIHelper.DismissServerWaitDialog();
                        ServerErrorHandler.ProcessServerError();
                    }
                });
            });
        }
    }

	void OnRearm(UIControl control)
	{
		if ( SelectedCard != null )
		{
			Fabric.EventManager.Instance.PostEvent("Hud/Select", gameObject);
            // The defence dialog receives the building's IID, so it is tied to this building even
            // if the selection changes.
            ModalBuildingDefenceDialog.InvokeAsync(SelectedCard.IID);
        }
    }

	void OnRearmAll(UIControl control)
	{
		if ( SelectedCard != null )
		{
			Fabric.EventManager.Instance.PostEvent("Hud/Select", gameObject);
			UIRearmAllDialog.Show( SelectedCard.IID );
        }
    }
    

	void OnHQDefence(UIControl control)
	{
		if ( SelectedCard != null )
		{
			Fabric.EventManager.Instance.PostEvent("Hud/Select", gameObject);
			ModalHQDefenceDialog.InvokeAsync();
        }
    }

    void OnRemove(UIControl control)
    {
        UIRemoveDialog.Show();
    }

    void OnRaiseGround(UIControl control)
    {
        // Uses UIGame's selected grid cell rather than this panel's selectedGridCell.
        GridCell gridCell = MonoSingleton<UIGame>.Instance.SelectedGridCell;

        if (gridCell)
        {
            gridCell.RaiseGroundHeight();

            // Both directions are re-evaluated after each change, so reaching a height limit
            // disables that button at once.
            buttonRaiseGround.EnableButton(gridCell.CanRaiseGround());
            buttonLowerGround.EnableButton(gridCell.CanLowerGround());

			TutorialDialog.DoFirstRaiseLand();
        }
    }

    void OnLowerGround(UIControl control)
    {
        GridCell gridCell = MonoSingleton<UIGame>.Instance.SelectedGridCell;

        if (gridCell)
        {
            gridCell.LowerGroundHeight();

            buttonRaiseGround.EnableButton(gridCell.CanRaiseGround());
            buttonLowerGround.EnableButton(gridCell.CanLowerGround());

			TutorialDialog.DoFirstRaiseLand();
        }
    }

    void OnRotate(UIControl control)
    {
		MetaCard card = SelectedCard;

		if (card != null)
		{
			// Starts from UIGame's selected cell, but only to reach its grid. The cell is replaced
			// by the card's anchor cell, because a tap may land on any cell of the building.
			GridCell gridCell = MonoSingleton<UIGame>.Instance.SelectedGridCell;

			if (gridCell)
			{
				GridLocation loc = new GridLocation( card.GridY, card.GridX );
				gridCell = gridCell.Parent.Cell(loc);
			}

			if (gridCell)
			{
				GameObject gameObject = gridCell.BuildingObj;

				if (gameObject != null)
				{
					BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);

					if (definition != null)
					{
						// The defaults {0, 1} mean the anchor stays put and the building turns one
						// of six hex directions. A definition overrides them only when it supplies
						// exactly two values.
						int[] rotationRules = { 0, 1 };
						GridCell baseCell = gridCell;

						if (definition.rotationRules != null && definition.rotationRules.Length == 2)
						{
							rotationRules[0] = definition.rotationRules[0];
							rotationRules[1] = definition.rotationRules[1];
						}

						// When the first rule is positive and below the layout length, the new
						// anchor is found by walking that many layout steps from the current
						// anchor, each direction shifted by the current rotation GridA. For
						// example, rules {1, 3} with GridA 2 step once in direction layout[1] + 2.
						if (rotationRules[0] > 0 && definition.layout != null && rotationRules[0] < definition.layout.Length)
						{
							GridLocation baseLocation = gridCell.Location;

							// Move down the layout, so we start from the first cell to the selected one

							for (int layoutIndex = 0; layoutIndex < rotationRules[0]; layoutIndex++)
							{
								baseLocation = baseLocation.GetNeighbour(definition.layout[layoutIndex + 1] + card.GridA);
							}

							baseCell = gridCell.Parent.Cell(baseLocation);
						}

						MetaMultiMove[] mmList = new MetaMultiMove[1];

						if (mmList != null)
						{
							mmList[0] = new MetaMultiMove();

							if (mmList[0] != null)
							{
								// The rotation wraps across six directions; GridA 5 plus 1 gives
								// 0, and GridA 2 plus 3 gives 5.
								int rotation = (card.GridA + rotationRules[1]) % 6;

								mmList[0].internalID = (string)card.IID;
								// XYAs packs column, row and rotation in that order for the move
								// request.
								mmList[0].XYAs = new int[] { baseCell.Column, baseCell.Row, rotation };

								MonoSingletonAuto<ProfileManager>.Instance.RequestMoveItems(
									mmList,
									(bool error /* ServerDataManager::ServerResponseDel */) =>
								{
									if (error)
									{
										ServerErrorHandler.ProcessServerError();
									}
									else
									{
										card = SelectedCard;

										// The building object is moved locally only after the
										// server accepts the move.
										gridCell.MoveBuilding(baseCell, MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));
									}
								});
							}
						}
					}
				}
			}
		}
    }

    void OnTroops(UIControl control)
    {
        // Only HQ cards go on to the troop request flow.
        if ( SelectedCard.FID.StartsWith ("buildingHQ_") == true)
        {
			OnRequestTroops ();
        }
    }

    void OnRequestTroops()
    {
        int capacity, request;
        // The returned flag, named cartel, chooses between the troop request dialog and a message
        // explaining that troops cannot be requested. The out values give the current request
        // count and the capacity.
        bool cartel = MonoSingletonAuto<ProfileManager>.Instance.GetHQTroopInfo(
            out request,
            out capacity);

        if (cartel)
        {
            // When troops are still needed, fresh troop data is fetched before the dialog opens,
            // unless the last successful fetch was within troopDelayBetweenServerChecks seconds.
            // For example, with a 30-second delay and a fetch 10 seconds ago, the dialog opens
            // straight away. At capacity, the dialog opens without a fetch.
            if (request < capacity)
            {
	            bool needToFetchServerData = (System.DateTime.Now - timeOfLastTroopDataFetch).TotalSeconds > MetaConstsManager.metaConsts.troopDelayBetweenServerChecks;

	            if (needToFetchServerData)
	            {
	                UIHelper.ShowServerWaitDialog();

	                MonoSingletonAuto<ProfileManager>.Instance.RequestPvPGetTroopData(
	                    (bool errorOccurred /* ServerDataManager::ServerResponseDel */) =>
	                {
	                    if (!errorOccurred)
	                    {
							// The timestamp is updated only on success, so a failed fetch is tried
							// again on the next request.
							timeOfLastTroopDataFetch = System.DateTime.Now;
							UIHelper.DismissServerWaitDialog();
							ModalTroopRequestDialog.InvokeAsync();
	                    }
	                    else
	                    {
	                        UIHelper.DismissServerWaitDialog();
	                        ServerErrorHandler.ProcessServerError();
	                    }
	                });
	            }
	            else
	            {
	                ModalTroopRequestDialog.InvokeAsync();
	            }
			}
			else
			{
				ModalTroopRequestDialog.InvokeAsync();
			}
		}
		else
		{
			ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
			if (dialog != null)
			{
				dialog.SetCloseHandler(null, true);
				dialog.SetActionHandler(null, true);
				dialog.InvokeDialog(TextManager.Msg("TROOPS_Request_NoCartelOrBootCamp_Title"), TextManager.Msg("TROOPS_Request_NoCartelOrBootCamp_Prompt"), TextManager.Msg("TROOPS_Request_NoCartelOrBootCamp_ButtonText"));
			}
		}
    }

	void OnFinishTroop(UIControl control)
	{
		// Repeats Refresh's scan over the building's research list and keeps the first attribute
		// card whose level-up time is valid and in the future.
		if ( SelectedCard.FID.StartsWith ("buildingBootCamp_") == true || SelectedCard.FID.StartsWith ("buildingWarFactory_") == true)
		{
			string[] researchStrings = null;
			if (SelectedCard.FID.StartsWith ("buildingBootCamp_") == true)
			{
				researchStrings = MetaConstsManager.metaConsts.troopDonateList;
			}
			else if (SelectedCard.FID.StartsWith ("buildingWarFactory_") == true)
			{
				researchStrings = MetaConstsManager.metaConsts.warFactroyResearchList;
			}

			MetaCard upgradingCard = null;
			if (researchStrings != null && researchStrings.Length > 0)
			{
				MetaCard[] attributeCards = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards ();
				foreach (string str in researchStrings)
				{
					AttributeCardDefinition attributeCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition> (str);
					if (attributeCardDefinition != null)
					{
						string[] splitBaseFID = str.Split ('_');
						int index = Array.FindIndex(attributeCards, 0, x => x.FID.StartsWith (splitBaseFID [0]));

						if (index >= 0)
						{
							MetaCard attributeCard = attributeCards [index];
							if (attributeCard != null)
							{
								if (attributeCard.LevelUpTime != null && attributeCard.LevelUpTime.IsValid () == true && attributeCard.LevelUpTime.IsInTheFuture () == true)
								{
									upgradingCard = attributeCard;
									break;
								}
							}
						}
					}
				}
			}

            if (upgradingCard != null)
            {
                TimeSpan timeLeftToUpgrade = upgradingCard.LevelUpTime.AbsSpanFromServer ();
				// The remaining time is turned into a gem price by TimeToHard and wrapped in the
				// same commodity string format OnFinishNow uses.
				string commodityFID = string.Format("commodityGem:{0}", MetaConstsManager.TimeToHard (timeLeftToUpgrade));

				// Bring up a purchase prompt.

				ModalPurchasePromptDialog purchasePrompt = ModalPurchasePromptDialog.FetchDialog();
				if (purchasePrompt != null)
				{
					purchasePrompt.SetActionHandler(
						(UIControl unused) =>
						{
							UIHelper.ShowServerWaitDialog();

							MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(
								upgradingCard.IID,
								(bool errorOccurred /* ServerDataManager::ServerResponseDel */) =>
								{
									if (!errorOccurred)
									{
										UIHelper.DismissServerWaitDialog();
										Refresh();
									}
									else
									{
										UIHelper.DismissServerWaitDialog();
										ServerErrorHandler.ProcessServerError();
									}
								});
						}, true);
					purchasePrompt.SetCloseHandler(null, true);
					// <NAME> in the prompt is replaced by the localised title keyed by "CTITLE_"
					// plus the part of the card's FID before its first underscore.
					purchasePrompt.InvokeDialogForCommodity(TextManager.Msg("TROOPS_Info_FinishUpgrade_Title"), TextManager.Msg("TROOPS_Info_FinishUpgrade_Prompt").Replace("<NAME>", TextManager.Msg("CTITLE_" + upgradingCard.FID.Split ('_')[0])), commodityFID, TextManager.Msg("TROOPS_Info_ButtonText_Finish"));
				}
			}
		}
	}

	void OnResearch(UIControl control)
	{
        // Boot camps and war factories open the same upgrade dialog with different title keys,
        // research lists and attribute groups. Each passes Refresh as the callback so the
        // finish-troop and other buttons update afterwards.
        if (SelectedCard.FID.StartsWith("buildingBootCamp_") == true)
        {
            string[] groups = new string[] { "HP", "ATK", "TRN", "HSE", "XP", "CHR" };

            Dictionary<string, string> nextGroup = new Dictionary<string, string>();
            // The boot camp's group map has a single empty-key entry. The war factory's map sends
            // "attributeVeh" attributes to the vehicles group name and everything else, under the
            // empty key, to the HQ group name.
            nextGroup.Add(string.Empty, string.Empty);

            ModalTroopUpgradeDialog.InvokeAsync("TROOPS_Upgrade_Title", "TROOPS_Upgrade_Prompt", "buildingBootCamp_", MetaConstsManager.metaConsts.troopDonateList, groups, nextGroup, false, () => { Refresh(); });
        }
        else if (SelectedCard.FID.StartsWith("buildingWarFactory_") == true)
        {
            string[] groups = new string[] { "HP", "ATK", "XP", "MDL" };

            Dictionary<string, string> nextGroup = new Dictionary<string, string>();
            nextGroup.Add("attributeVeh", "WARFACTORY_GroupName_Vehicles");
            nextGroup.Add(string.Empty, "WARFACTORY_GroupName_HQ");

            ModalTroopUpgradeDialog.InvokeAsync("WARFACTORY_Upgrade_Title", "WARFACTORY_Upgrade_Prompt", "buildingWarFactory_", MetaConstsManager.metaConsts.warFactroyResearchList, groups, nextGroup, true, () => { Refresh(); });
        }
	}

	void OnPierSingle(UIControl control)
	{
		UIIndexer pier = MonoSingleton<UIGame>.Instance.SelectedPier;

		if (pier != null)
		{
			// Toggles path display for the selected pier only. Turning it off also clears that
			// pier's route cell markers.
			bool newState = (MonoSingleton<UIGame>.Instance.GetShowingPierPath(pier.pierID) == false);
			MonoSingleton<UIGame>.Instance.SetShowingPierPath(pier.pierID, newState);
			MonoSingletonAuto<LevelBuilder>.Instance.ShowPierRouteSatNavObject(pier.pierID, newState);

            if (newState == false)
            {
                MonoSingletonAuto<LevelBuilder>.Instance.Route.DisableRouteCellMarkers(pier.pierID);
            }
		}

		UpdatePierButtonStates();
	}

	void OnPierAll(UIControl control)
	{
        // Turns on the path and sat-nav object for every unlocked segment of the editor island,
        // then advances the matching tutorial step.
        int[] arrayOfPiers = MonoSingletonAuto<LevelBuilder>.Instance.GetUnlockedSegments(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));

		for (int pierIndex = 0; pierIndex < arrayOfPiers.Length; pierIndex++)
		{
			MonoSingleton<UIGame>.Instance.SetShowingPierPath(arrayOfPiers[pierIndex], true);
            MonoSingletonAuto<LevelBuilder>.Instance.ShowPierRouteSatNavObject(arrayOfPiers[pierIndex], true);
		}

		UpdatePierButtonStates();
		TutorialDialog.DoPierPVPUnlock2();
		MenuMode_MainMenu.UpdateTutorialArrow();
	}

	void OnPierNone(UIControl control)
	{
		UIIndexer pier = MonoSingleton<UIGame>.Instance.SelectedPier;

		if (pier != null)
		{
            // Route cell markers are cleared only for the selected pier. The path display flags
            // are cleared below for all pier IDs.
            MonoSingletonAuto<LevelBuilder>.Instance.Route.DisableRouteCellMarkers(pier.pierID);
		}

		// Clears pier IDs 0 through 5 whether or not they are unlocked.
		for (int pierCellIndex = 0; pierCellIndex < 6; pierCellIndex++)
		{
			MonoSingleton<UIGame>.Instance.SetShowingPierPath(pierCellIndex, false);
            MonoSingletonAuto<LevelBuilder>.Instance.ShowPierRouteSatNavObject(pierCellIndex, false);
		}

		UpdatePierButtonStates();
	}

	void OnPierReshuffle(UIControl control)
	{
        // Reshuffles only unlocked piers whose paths are showing and rebuilds their sat-nav
        // objects. All pier routes are committed to the profile once, after the loop. The counts
        // that UpdatePierButtonStates relies on do not change here, so it is not called.
        int[] arrayOfPiers = MonoSingletonAuto<LevelBuilder>.Instance.GetUnlockedSegments(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));

		UIIndexer pier = MonoSingleton<UIGame>.Instance.SelectedPier;

		if (pier != null)
		{
            MonoSingletonAuto<LevelBuilder>.Instance.Route.DisableRouteCellMarkers(pier.pierID);
		}

		for (int index = 0; index < arrayOfPiers.Length; index++)
		{
			if (MonoSingleton<UIGame>.Instance.GetShowingPierPath(arrayOfPiers[index]))
			{
                MonoSingletonAuto<LevelBuilder>.Instance.Route.ShufflePierRoute(arrayOfPiers[index], MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));
                MonoSingletonAuto<LevelBuilder>.Instance.CreatePierRouteSatNavObject(arrayOfPiers[index]);
			}
		}

		MonoSingletonAuto<LevelBuilder>.Instance.Route.CommitPierRoutesToProfile();
		TutorialDialog.DoPierPVPUnlock3();
		MenuMode_MainMenu.UpdateTutorialArrow();
	}

	void OnBooster(UIControl control)
	{
        UIBoosterDialog.Show();
	}

	void OnOverload(UIControl control)
	{
        BuildingCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(SelectedCard.FID);
        // The price passed to the prompt is the first entry of the definition's overloadCost, used
        // directly as the commodity.
        string price = definition.overloadCost[0];
        TimeSpan duration = new TimeSpan(0, 0, MetaConstsManager.metaConsts.buildingOverloadTime);

        // Show purchase prompt dialog
        ModalPurchasePromptDialog purchasePrompt = ModalPurchasePromptDialog.FetchDialog();
        if (purchasePrompt != null)
        {
            purchasePrompt.SetActionHandler((UIControl unused) =>
            {
                UIHelper.ShowServerWaitDialog();

                MonoSingletonAuto<ProfileManager>.Instance.RequestOverload(SelectedCardID, (bool errorOccurred) =>
                {
                    if (!errorOccurred)
                    {
                        UIHelper.DismissServerWaitDialog();
                        Refresh();
                        // After a successful overload, the panel is refreshed so the countdown
                        // starts and the overload button is disabled, and every booster is
                        // refreshed as well.
                        BuildingController.ForceRefreshAllBoosters();
                    }
                    else
                    {
                        UIHelper.DismissServerWaitDialog();
                        ServerErrorHandler.ProcessServerError();
                    }
                });
                 
            }, true);

            purchasePrompt.SetCloseHandler(null, true);
            // <TIME> in the prompt is replaced by the full overload duration in long format.
            purchasePrompt.InvokeDialogForCommodity(
                TextManager.Msg("BOOSTEROVERLOAD_Title"), TextManager.Msg("BOOSTEROVERLOAD_Prompt").Replace("<TIME>", MenuMode_Helpers.FormatTime(duration)), 
                price, TextManager.Msg("BOOSTEROVERLOAD_Button"));
        }
	}

	void OnReduceBuildTime(UIControl control)
	{
        if (SelectedCard != null)
        {
            // UI control events are switched off while the ad plays. Each way back switches them
            // on again: in the speed-up response, or at once when the ad was not shown. They stay
            // off from the time the ad is shown until the server replies.
            UIManager.ProcessControlEvents = false;

			MonoSingleton<MenuController>.Instance.PlayUIAdMovie(MenuMode_Helpers.adZoneIDSpeedBuild,
	            (bool shown) =>
	            {
		            if (shown == true)
		            {
		                UIHelper.ShowServerWaitDialog(0);

		                // The speed-up is keyed by the card's IID as SelectedCard resolves it
		                // after the ad, so it depends on the selection still being set.
		                MonoSingletonAuto<ProfileManager>.Instance.RequestFreeSpeedup(
		                    SelectedCard.IID,
		                    (bool errorOccurred) =>
		                {
			                UIManager.ProcessControlEvents = true;

			                UIHelper.DismissServerWaitDialog();

		                    if (!errorOccurred)
		                    {
								// A reply without an error can still carry a GracefulFail error
								// type, which shows the reward-failure dialog instead of
								// confirming the speed-up.
								if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail)
								{
									ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
									if (dialog != null)
									{
										dialog.SetActionHandler(null, true);
										dialog.SetCloseHandler(null, true);
										dialog.InvokeDialog(TextManager.Msg("ADPLAY_RewardFailure_Title"), TextManager.Msg("ADPLAY_RewardFailure_Desc"), TextManager.Msg("ADPLAY_RewardFailure_ButtonText"));
									}
								}
		                    }
		                    else
		                    {
		                        ServerErrorHandler.ProcessServerError();
		                    }
		                });
		            }
		            else
		            {
			            UIManager.ProcessControlEvents = true;

						ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
						if (dialog != null)
						{
							dialog.SetActionHandler(null, true);
							dialog.SetCloseHandler(null, true);
							dialog.InvokeDialog(TextManager.Msg("ADPLAY_ViewFailure_Title"), TextManager.Msg("ADPLAY_ViewFailure_Desc"), TextManager.Msg("ADPLAY_ViewFailure_ButtonText"));
						}
		            }

		            // The ad callback returns true whether or not the ad was shown.
		            return true;
	            });
        }
    }

	void UpdatePierButtonStates()
	{
        // Counts how many unlocked piers show a path. All showing disables Show All, none showing
        // disables Hide All and Reshuffle, and a mix enables all three. With no unlocked piers the
        // count 0 equals the length 0, so the first case applies.
        int[] arrayOfPiers = MonoSingletonAuto<LevelBuilder>.Instance.GetUnlockedSegments(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));
		int pierCount = 0;

		for (int index = 0; index < arrayOfPiers.Length; index++)
		{
			if (MonoSingleton<UIGame>.Instance.GetShowingPierPath(arrayOfPiers[index]))
			{
				pierCount++;
			}
		}

		if (pierCount == arrayOfPiers.Length)
		{
			buttonPierAll.DisableButton();
			buttonPierNone.EnableButton();
			buttonPierReshuffle.EnableButton();
		}
		else if (pierCount == 0)
		{
			buttonPierAll.EnableButton();
			buttonPierNone.DisableButton();
			buttonPierReshuffle.DisableButton();
		}
		else
		{
			buttonPierAll.EnableButton();
			buttonPierNone.EnableButton();
			buttonPierReshuffle.EnableButton();
		}

		MenuMode_MainMenu.UpdateTutorialArrow();
	}
	
    Vector3 CalculateBuildingOffset(MetaCard card, GridCell gridCell)
    {
        // Returns the mean of each layout cell's world position relative to the building's anchor
        // cell, or zero when the card, cell, definition, layout or grid is missing.
        Vector3 offset = Vector3.zero;
        int offsetCount = 0;

        if (card == null || gridCell == null)
            return offset;

        BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);

        if (definition == null || definition.layout == null)
            return offset;

        GridLocation loc = new GridLocation(card.GridY, card.GridX);
        int rotation = card.GridA;
        Grid parent = gridCell.Parent;

        if (parent == null)
            return offset;

        Vector3 basePos = parent.CalculateCellPos(loc);

        for (int i = 0; i < definition.layout.Length; i++)
        {
            int direction = definition.layout[i];

            // The walk is cumulative: each entry steps from the previous cell, shifted by the
            // card's rotation, and -1 stays on the current cell. That cell is still counted in the
            // average, so a layout {-1, 0} averages the anchor with one neighbour and gives half
            // that neighbour's offset.
            if (direction != -1)
                loc = loc.GetNeighbour(direction + rotation);

            offset += parent.CalculateCellPos(loc) - basePos;
            offsetCount++;
        }

        if (offsetCount > 0)
            offset /= offsetCount;

        return offset;
    }
    
	public void TransitionShow(bool state)
	{
		// The new slide starts from the previous destination, not from the animated position.
		// Reversing mid-slide therefore starts the new slide from the old target.
		sourceYOffset = destinationYOffset;

		if(state == true)
		{
			easeValue = easeInValue;
			// The shown target is 1e-5. IsShowing treats any destination below 1 as shown.
			destinationYOffset = 1e-5f;
		}
		else
		{
			easeValue = easeOutValue;
			destinationYOffset = 300;
		}

		transformTime = 0.0f;
	}

	void UpdateYTransform()
	{
		if(easeValue != null)
		{
			// Every slide lasts 0.5 seconds. The easing curve maps elapsed time onto 0..1.
			float transformDuration = 0.5f;

			transformTime = Mathf.Min(transformTime + Time.deltaTime, transformDuration);
			float t = easeValue.Calculate(transformTime, 0, 1, transformDuration);

			UIElement uiElement = GetComponent<UIElement>();

			if (uiElement)
			{
				// Only the vertical offset changes. For example, sliding in from 300 toward 1e-5
				// at t = 0.5 places the panel near 150.
				uiElement.Offset = new Vector2(uiElement.Offset.x, sourceYOffset + (destinationYOffset - sourceYOffset) * t);
			}

			// The last frame uses the full duration, so the panel ends on the destination before
			// easeValue is cleared to stop further updates.
			if(transformTime >= transformDuration)
			{
				easeValue = null;
			}
		}
	}
    
    //--------------------------------------------------------------------------
}
