/*
 * Drives the floating world-space widget above one building card on the map-editor island: an
 * upgrade progress bar, a collect button with a floating collected amount, an info panel, a build
 * warning message or a reward-chest button. Each state is a Mode registered with a
 * LogicControllerBase in Awake as begin, update and end callbacks, and Update ticks that
 * controller only while LevelBuilder reports an editor level. Every mode other than Inactive
 * attaches a canvas drawer in its begin handler and destroys it in its end handler, while Inactive
 * polls the linked card and chooses the next mode. Card lookups go through cardID on each call,
 * and the collect tint and build message are cached against ProfileManager.CardsVersion. SetMode
 * passes only Inactive and Info through when the map editor is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Fabric;
using ZALVATIA;

[DisallowMultipleComponent]
public class ResourceItem : MonoBehaviour
{
    /// <summary>
    /// Chooses whose timer the Upgrading mode polls: Building and Placement read the linked card's
    /// construction state, Research reads the research card found for a war factory or boot camp.
    /// </summary>
    public enum UpgradeType : int
    {
        Building = 0,     // Building
        Placement = 1,
        Research = 2,
    }
    /// <summary>
    /// The int values are the keys registered with the logic controller in Awake and cast back in
    /// GetMode, so each value has to stay paired with its own begin, update and end callbacks.
    /// </summary>
    public enum Mode : int
    {
        Inactive = 0,
        Upgrading = 1,
        Collect = 2,
        CollectXP = 3,
        Info = 4,
        Message = 5,
        RetentionReward = 6,
    }

    /// <summary>
    /// Holds the current mode and calls the registered callbacks; each mode change in this class,
    /// direct or through SetMode, goes through it.
    /// </summary>
    LogicControllerBase logicController = new LogicControllerBase();

    /// <summary>
    /// Height above the object, in world units, at which the widget is drawn for all modes but
    /// Info; LinkToCard raises the working value to 9.5 for the reward temple.
    /// </summary>
    const float defaultCanvasOffset = 4.0f;
    const float infoCanvasOffset = 6.0f;

    UICanvasDrawer canvasDrawer = null;
    /// <summary>
    /// Only the ID is kept; GetCard and UpdateBuildMessage look the card up again through the
    /// island cards on each call.
    /// </summary>
    MetaID cardID = null;
    UIElement resourceItemUI = null;
    GameObject effectRoot = null;

    // mode upgrading
    UIImage imageProgress = null;
    UIImage imageIcon = null;
    UITextBlock textBlockRemaining = null;
    UIBorder borderUpgrading = null;
    /// <summary>
    /// Set in Initialise on entering Upgrading and read by UpgradingUpdate and UpgradingEnd to
    /// choose which card's progress to check.
    /// </summary>
    UpgradeType upgradeType = UpgradeType.Building;
    bool warFactory = false;
    bool bootCamp = false;
    /// <summary>
    /// Filled by InactiveUpdate from GetContentUnderResearch and read back through GetResearchCard;
    /// each inactive poll clears it before refilling it.
    /// </summary>
    MetaID researchCardID = null;
    string buildingSubType = null;

    // mode collect
    UIButton buttonCollect = null;
    UIBorder borderCollectBkgnd = null;
    UIImage imageCollectBkgnd = null;
    /// <summary>
    /// Tint applied to the collect button background when the stored amount of the produced
    /// commodity equals its capacity.
    /// </summary>
    static readonly Color colourBkgndCollectAtLimit = new Color32(255, 49, 49, 255);
    UITextBlock textBlockCollectionAmount = null;
    int collectLimit = -1;
    /// <summary>
    /// Set by the collect and reward click handlers and cleared in CollectBegin and
    /// RetentionRewardBegin; it lets those modes end once effects finish and makes InvokeCollect
    /// refuse a second collect.
    /// </summary>
    bool collected = false;
    /// <summary>
    /// Starting at -1 makes the first UpdateCollectBkgndColour call recompute amount and limit,
    /// since the cache is keyed on ProfileManager.CardsVersion.
    /// </summary>
    int collectCardVersion = -1;
    int collectAmount = 0;
    bool collectAtMaximum = false;

    // mode info
    UIGrid gridInfo = null;

    // mode message
    UIGrid gridMessage = null;
    UITextBlock textBlockMessage = null;
    string buildMessage = string.Empty;
    /// <summary>
    /// -1 means no message has been computed; UpdateBuildMessage recomputes whenever this differs
    /// from ProfileManager.CardsVersion, and OnEnable resets it to force a fresh check.
    /// </summary>
    int buildMessageCardVersion = -1;
    /// <summary>
    /// When false, UpdateBuildMessage returns false at once, so the idle poll in Update never moves
    /// this item into Message mode.
    /// </summary>
    bool allowMessageOverride = true;

    // mode collect xp
    int collectionAmount = 0;
    /// <summary>
    /// The floating amount rises 150 units per second and is hidden at -150, so it is shown for
    /// about one second.
    /// </summary>
    static float collectionAmountTimeScaler = 150.0f;
    static float collectionAmountMaxDistance = -150.0f;
    static Color collectionAmountColourDefault = new Color32(254, 180, 19, 255);
    /// <summary>
    /// Static and so shared by all instances; Awake clears it before refilling because Add throws
    /// on a key that is already present. A commodity without an entry falls back to the default
    /// colour.
    /// </summary>
    static Dictionary<string, Color> collectionAmountColour = new Dictionary<string, Color>();
    string collectionCommodity = String.Empty;

    // mode RetentionReward
    UIButton buttonReward = null;

    // misc
    float infoCanvasScaleLimit = 1.0f;
    Camera camera = null;
    /// <summary>
    /// True only while OnDisable forces Inactive, so UpgradingEnd destroys the drawer without
    /// rebuilding the grid cell during teardown.
    /// </summary>
    bool onShutdown = false;
    float canvasOffset = defaultCanvasOffset;
    /// <summary>
    /// Time after which UpdateRewardTemple refreshes the cached countdown text; UpdateTempleMessage
    /// chooses the interval from the time remaining.
    /// </summary>
    DateTime nextTempleUpdateTime;
    bool isRewardTemple = false;
    bool validRewardTempleMessage = false;
    string cachedRewardTempleMessage;

    //  Externals
    // --------------------------------
    public void LinkToCard( MetaCard card )
    {
        // warFactory, bootCamp, the sub-type and the canvas offset are reset before the definition
        // is read, so an item relinked to another card does not keep those values from the
        // previous one.
        cardID = card.IID;

        warFactory = false;
        bootCamp = false;
        buildingSubType = null;
        canvasOffset = defaultCanvasOffset;

        BuildingCardDefinition definition = BuildingCardDefinition.Definition( card );
        if(definition != null)
        {
            buildingSubType = definition.buildingSubType;

            if(buildingSubType != null)
            {
                if(buildingSubType == BuildingCardDefinition.buildingSubTypeBootcamp)
                {
                    bootCamp = true;
                }
                else if(buildingSubType == BuildingCardDefinition.buildingSubTypeWarfactory)
                {
                    warFactory = true;
                }
                else if(buildingSubType == BuildingCardDefinition.buildingSubTypeRewardTemple)
                {
                    canvasOffset = 9.5f;
                }
            }
        }

        // Clears any custom camera, so LinkToCamera has to follow LinkToCard when one is wanted;
        // otherwise LateUpdate falls back to UIGame's 3D camera.
        camera = null;
    }

    public void LinkToCamera( Camera c )
    {
        camera = c;
    }

    public void SetInfoCanvasScaleLimit( float limit )
    {
        infoCanvasScaleLimit = limit;
    }

    public void SetAllowMessageOverride( bool allow )
    {
        allowMessageOverride = allow;
    }

    public void SetCollectionAmount( int amount )
    {
        collectionAmount = amount;
    }

    public void SetCollectionCommodity( string commodity )
    {
        collectionCommodity = commodity;	
    }

    /// <summary>
    /// Returns null when no island cards are loaded; otherwise whatever the island cards hold for
    /// cardID, which may itself be null.
    /// </summary>
    public MetaCard GetCard()
    {
        IslandCards islandCards = MissionManager.GetIslandCards();
        if (islandCards == null)
        {
            return null;
        }

        return islandCards.Card( cardID );
    }

    public MetaCard GetResearchCard()
    {
        IslandCards islandCards = MissionManager.GetIslandCards();
        if (islandCards == null)
        {
            return null;
        }

        return islandCards.Card(researchCardID);
    }

    public MetaCard GetCardExtended()
    {
        IslandCards islandCards = MissionManager.GetIslandCards();
        return islandCards.Card( cardID );
    }

    public bool Collected()
    {
        return collected;
    }

    /// <summary>
    /// Outside the map editor only Inactive and Info reach the controller and other requests are
    /// dropped without notice, so a caller cannot assume the mode changed; inside the editor every
    /// mode is passed on.
    /// </summary>
    public void SetMode( Mode mode )
    {
        if(logicController == null)
        {
            return;
        }

        bool ok = false;

        // only set network cards if we're inside map editor
        if(MonoSingletonAuto<MapEditorManager>.ValidInstance() && MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled())
        {
            ok = true;
        }
        else
        {
            //when we leave the map editor we don't want to re-switch cards back... UI bits and bobs only please
            switch ( mode )
            {
                case Mode.Inactive:
                case Mode.Info:
                    ok = true;
                    break;
                default:
                    break;
            }
        }

        if(ok)
        {
            logicController.SetLogicMode( (int)mode );
        }
    }

    /// <summary>
    /// Without a controller this reports Inactive; otherwise the controller's int mode is cast back
    /// to the enum.
    /// </summary>
    public Mode GetMode()
    {
        if (logicController != null)
        {
            return (Mode)logicController.CurrentMode;
        }
        return Mode.Inactive;
    }
    //  --------------------------------

    void Awake()
    {
        // Without UIGame the method returns before any mode is registered, so the widget prefab,
        // the colour table and the initial Inactive mode are left unset.
        if (MonoSingleton<UIGame>.Instance == null)
        {
            return;
        }

        GameObject uiContainer = MonoSingleton<UIGame>.Instance.prefabResourceItem;
        if (uiContainer)
        {
            resourceItemUI = uiContainer.GetComponent<UIElement>();
        }

        // Registration has to precede the first SetMode, since the controller looks up the
        // callbacks by these int keys.
        logicController.RegisterLogicMode( (int)Mode.Inactive,      InactiveBegin,      InactiveUpdate,     InactiveEnd );
        logicController.RegisterLogicMode( (int)Mode.Upgrading,     UpgradingBegin,     UpgradingUpdate,    UpgradingEnd );
        logicController.RegisterLogicMode( (int)Mode.Collect,       CollectBegin,       CollectUpdate,      CollectEnd );
        logicController.RegisterLogicMode( (int)Mode.CollectXP,     CollectXPBegin,     CollectXPUpdate,    CollectXPEnd );
        logicController.RegisterLogicMode( (int)Mode.Info,          InfoBegin,          InfoUpdate,         InfoEnd );
        logicController.RegisterLogicMode( (int)Mode.Message,       MessageBegin,       MessageUpdate,      MessageEnd );
        logicController.RegisterLogicMode( (int)Mode.RetentionReward, RetentionRewardBegin, RetentionRewardUpdate, RetentionRewardEnd );

        if (collectionAmountColour == null)
        {
            collectionAmountColour = new Dictionary<string, Color>();
        }

        collectionAmountColour.Clear();
        collectionAmountColour.Add("commodityGold",     new Color32(254, 180, 19, 255));    // from Border:BkgndCommon1Medium2 Border:borderBackground 
        collectionAmountColour.Add("commodityElixir",   new Color32(255, 86, 222, 255));    // from Border:BkgndCommon1Medium1 Border:borderBackground
        collectionAmountColour.Add("commodityOil",      new Color32(47, 39, 47, 255));      // some prefabs mis match, look at PF_PlayerStats mainly Border:BkgndCommon1Medium1 and Border:BkgndCommon1Medium2
        // XP Just kept because this part of the code was set up for it
        collectionAmountColour.Add("commodityXP",       new Color32(53, 129, 255, 255));

        // Entering Inactive runs InactiveBegin, which prepares the reward-temple text and clears
        // any leftover drawer.
        SetMode(Mode.Inactive);
    }

	void OnEnable()
    {
        // Registration with ResourceManager is what lets IsMyUpdate return true for this item in
        // InactiveUpdate.
        MonoSingletonAuto<ResourceManager>.Instance.Register(this);

        Mode mode = GetMode();
        switch(mode)
        {
            // The three modes whose begin handlers hook button events or set up a progress bar are
            // reset through the controller when the component is re-enabled; other modes are left
            // as they are.
            case Mode.Upgrading:
            case Mode.Collect:
            case Mode.RetentionReward:
                logicController.ResetLogicMode();
                break;
        }

        // Clearing the message and its version forces UpdateBuildMessage to recompute on its next
        // call instead of reusing a message from before the disable.
        buildMessage = string.Empty;
        buildMessageCardVersion = -1;
    }
    
    void OnDisable()
    {
        // The onShutdown bracket keeps UpgradingEnd from creating buildings or destroying
        // placements while the object is being disabled.
        onShutdown = true;
        SetMode( Mode.Inactive );
        onShutdown = false;

        // ValidInstance is checked before deregistering, unlike the direct Instance use in
        // OnEnable.
        if(MonoSingletonAuto<ResourceManager>.ValidInstance())
        {
            MonoSingletonAuto<ResourceManager>.Instance.DeRegister(this);
        }
    }

    void Update()
    {
        // Nothing below runs, including the mode controller and the floating amount animation,
        // unless LevelBuilder reports an editor level.
        if (!MonoSingletonAuto<LevelBuilder>.Instance.IsEditorLevel()) {
            return;
        }

        // While idle, a pending build message moves the item into Message mode; SetMode drops that
        // request when the map editor is off.
        if (GetMode() == Mode.Inactive)
        {
            if (UpdateBuildMessage())
            {
                SetMode( Mode.Message );
            }
        }

        if (textBlockCollectionAmount != null && textBlockCollectionAmount.Visibility == UIElement.VisibilityType.Visible)
        {
            // The text moves down the y offset by 150 units per second of frame time, e.g. 0.5 s
            // of frames takes it from 0 to -75.
            textBlockCollectionAmount.Offset = new Vector2(0.0f, textBlockCollectionAmount.Offset.y - (Time.deltaTime * collectionAmountTimeScaler));

            // Set the alpha of the text
            float normalisedAmount = textBlockCollectionAmount.Offset.y / collectionAmountMaxDistance;
            // Full alpha for the first half of the travel, then a linear fade: at y = -75 the
            // normalised value is 0.5 and alpha 1, at -112.5 it is 0.75 and alpha 0.5, at -150 it
            // is 1 and alpha 0.
            float finalAlpha = normalisedAmount > 0.5f ? 1.0f - ((normalisedAmount - 0.5f) * 2.0f) : 1.0f;
            // Updates alpha while keeping current colour
            textBlockCollectionAmount.FontColour = new Color(textBlockCollectionAmount.FontColour.r, textBlockCollectionAmount.FontColour.g,
                                                             textBlockCollectionAmount.FontColour.b, finalAlpha);
            // Hiding the text and zeroing its offset is what CollectUpdate and CollectXPUpdate
            // wait for before leaving their mode.
            if (normalisedAmount >= 1.0f)
            {
                // Hide the control
                textBlockCollectionAmount.Visibility = UIElement.VisibilityType.Hidden;
                // Reset offset
                textBlockCollectionAmount.Offset = Vector2.zero;
            }
        }

        if(logicController != null)
        {
            // The controller ticks after the animation step, so the current mode's update sees
            // this frame's text visibility.
            logicController.UpdateController();
        }
    }
    
    void LateUpdate()
    {
        if (canvasDrawer != null)
        {
            UIElement drawable = canvasDrawer.DrawableElement;
            if (drawable != null) 
            {        
                // The camera set through LinkToCamera wins; otherwise UIGame's 3D camera is used,
                // and with neither the scale is left unchanged.
                Camera drawCamera = (camera != null) ? camera : MonoSingleton<UIGame>.Instance.Camera3D;
                if (drawCamera != null)
                {
                    float distance = ((canvasDrawer.transform.position + canvasDrawer.Offset) - drawCamera.transform.position).magnitude;
                    // Scale is 62.5 divided by the distance from the camera to the drawer's
                    // anchor: 125 units gives 0.5, 50 units gives 1.25, which a limit of 1.0 cuts
                    // to 1.0.
                    float scale = 0.25f * (250.0f / distance);
                    if (infoCanvasScaleLimit > 0.0f)
                    {
                        scale = Mathf.Min( scale, infoCanvasScaleLimit );
                    }
                    Vector2 scaleVec = Vector2.one * scale;
                    drawable.Scale = scaleVec;
                    drawable.VerticalAlignment = UIElement.VerticalAlignmentType.Center;
                }   
            }
        }
    }

    /// <summary>
    /// Returns null when UIGame supplied no widget prefab or the helper attaches nothing; Collect
    /// and RetentionReward then drop back to Inactive, while the other begin handlers only skip
    /// Initialise.
    /// </summary>
    UIElement AttachCanvasDrawer( Vector3 offset )
    {
        if (resourceItemUI)
        {
            canvasDrawer = UICanvasDrawerHelper.AttachCanvasDrawer( gameObject, resourceItemUI, offset );
            if (canvasDrawer)
            {
                return canvasDrawer.DrawableElement;
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys the drawer component and clears the field so LateUpdate stops scaling; with no
    /// drawer it does nothing, so every end handler and InactiveBegin can call it.
    /// </summary>
    void DestroyCanvasDrawer()
    {
        if( canvasDrawer != null )
        {
            Destroy( canvasDrawer );
            canvasDrawer = null;
        }
    }

    /// <summary>
    /// Resolves the named children of the attached widget, collapses every section, shows the
    /// section for the current controller mode and fades the widget in over 0.333 seconds. Each
    /// begin handler calls it right after AttachCanvasDrawer because these references belong to
    /// that drawer.
    /// </summary>
    void Initialise()
    {
        if( canvasDrawer != null )
        {
            UIElement drawable = canvasDrawer.DrawableElement;
            if( drawable != null )
            {
                buttonCollect = Helper.FindInChildren<UIButton>( drawable, "Button:Collect" );
                textBlockCollectionAmount = Helper.FindInChildren<UITextBlock>( drawable, "TextBlock:CollectionAmount" );

                borderUpgrading = Helper.FindInChildren<UIBorder>( drawable, "Border:Upgrading" );
                gridInfo = Helper.FindInChildren<UIGrid>( drawable, "Grid:Info" );
                gridMessage = Helper.FindInChildren<UIGrid>( drawable, "Grid:Message" );
                textBlockMessage = Helper.FindInChildren<UITextBlock>( drawable, "TextBlock:Message" );

                buttonReward = Helper.FindInChildren<UIButton>( drawable, "Button:Reward" );

                if (buttonCollect)
                {
                    // The collect button's background border and image are cached so
                    // UpdateCollectBkgndColour can tint both each frame.
                    borderCollectBkgnd = Helper.FindInChildren<UIBorder>( buttonCollect, "Border" );
                    imageCollectBkgnd = Helper.FindInChildren<UIImage>( buttonCollect, "Image" );
                    buttonCollect.Visibility = UIElement.VisibilityType.Collapsed;
                }
                if (textBlockCollectionAmount)
                {
                    textBlockCollectionAmount.Visibility = UIElement.VisibilityType.Collapsed;
                }
                if (borderUpgrading)
                {
                    borderUpgrading.Visibility = UIElement.VisibilityType.Collapsed;
                }
                if (gridInfo)
                {
                    gridInfo.Visibility = UIElement.VisibilityType.Collapsed;
                }
                if (gridMessage)
                {
                    gridMessage.Visibility = UIElement.VisibilityType.Collapsed;
                }
                if (buttonReward)
                {
                    buttonReward.Visibility = UIElement.VisibilityType.Collapsed;
                }

                switch( logicController.GetLogicMode() )
                {
                    // The collect background is tinted before the button is shown, so a commodity
                    // already at capacity appears red from the first frame.
                    case (int)Mode.Collect:
                        if (buttonCollect)
                        {
                            UpdateCollectBkgndColour();
							buttonCollect.Visibility = UIElement.VisibilityType.Visible;
                        }
                        break;
                    case (int)Mode.CollectXP:
                        break;
                    case (int)Mode.Upgrading:
                        if (borderUpgrading)
                        {
                            borderUpgrading.Visibility = UIElement.VisibilityType.Visible;

                            // The progress image, icon and remaining-time text are looked up only
                            // for Upgrading, since only UpgradingUpdate writes to them.
                            imageProgress = Helper.FindInChildren<UIImage>( borderUpgrading, "Image:Progress" );
                            imageIcon = Helper.FindInChildren<UIImage>( borderUpgrading, "Image:Icon" );
                            textBlockRemaining = Helper.FindInChildren<UITextBlock>( borderUpgrading, "TextBlock:Remaining" );

                            if (imageIcon != null)
                            {
                                bool research = false;
                                // Research takes priority: a war factory or boot camp whose
                                // research card is still researching shows the research colour and
                                // icon, and upgradeType becomes Research.
                                if (warFactory || bootCamp)
                                {
                                    MetaCard researchCard = GetResearchCard();
                                    if (researchCard != null && researchCard.ContentUnderResearch())
                                    {
                                        research = true;
                                        upgradeType = UpgradeType.Research;

                                        if (imageProgress != null)
                                        {
                                            imageProgress.VertexColour = new Color32(53, 187, 249, 255);
                                        }
                                        imageIcon.AtlasSprite = "Icon_ResearchUpgrade";
                                    }
                                }

                                if (!research)
                                {
                                    // A card of type "building" gets the build icon; any other
                                    // type is treated as placement clearing with the demolish
                                    // icon.
                                    if (GetCard().Type() == "building")
                                    {
                                        upgradeType = UpgradeType.Building;

                                        if (imageProgress != null)
                                        {
                                            imageProgress.VertexColour = new Color32(249, 187, 53, 255);
                                        }
                                        imageIcon.AtlasSprite = "Icon_BuildUpgrade";
                                    }
                                    else
                                    {
                                        upgradeType = UpgradeType.Placement;

                                        if (imageProgress != null)
                                        {
                                            imageProgress.VertexColour = new Color32(249, 187, 53, 255);
                                        }
                                        imageIcon.AtlasSprite = "Icon_Demolish";
                                    }
                                }
                            }

                            // The bar starts empty and the timer text blank until the first
                            // UpgradingUpdate writes real values.
                            if (imageProgress != null)
                            {
                                imageProgress.FillAmount = 0.0f;
                            }
                            if (textBlockRemaining != null)
                            {
                                textBlockRemaining.Text = string.Empty;
                            }
                        }
                        break;
                    case (int)Mode.Info:
                        if (gridInfo)
                        {
                            gridInfo.Visibility = UIElement.VisibilityType.Visible;
                        }
                        break;
                    case (int)Mode.Message:
                        if (gridMessage)
                        {
                            gridMessage.Visibility = UIElement.VisibilityType.Visible;
                        }
                        break;
                    case (int)Mode.RetentionReward:
                        if (buttonReward)
                        {
                            buttonReward.Visibility = UIElement.VisibilityType.Visible;
                        }
                        break;
                }

                // The fader is added on first use and reused afterwards, so each re-initialisation
                // fades the widget in again.
                UIFader fader = Helper.GetOrAddComponent<UIFader>( drawable.gameObject );
                if( fader != null )
                {
                    fader.BeginFade( EasingFunctions.EaseType.CubicEaseOut, 0.0f, 1.0f, 0.333f, 0.0f );
                }
            }
        }
    }

    void PlayEffect(GameObject goPrefab, GameObject goAttractorTarget)
    {
        // Needs both a prefab and an effectRoot; effectRoot is set only by PlayEffectCollect, so
        // effects play under the current widget.
        if( goPrefab != null && effectRoot != null )
        {
            // The effect comes from the scene object pool and is parented under effectRoot with a
            // zeroed local transform, so it sits at the widget's anchor.
            GameObject goEffect = SceneManager.ObjectPools.Instantiate( goPrefab, false );
            if(goEffect != null)
            {
                Helper.SetParentLocal( goEffect, effectRoot.transform );
                goEffect.transform.localPosition = Vector3.zero;
                goEffect.transform.localEulerAngles = Vector3.zero;
                goEffect.transform.localScale = Vector3.one;

                Helper.SetLayer( goEffect, 31, true );

                // With a target, every ParticlePositionAttractor on the effect and its children is
                // pointed at it; with null the attractors are left untouched.
                if (goAttractorTarget != null)
                {
                    ParticlePositionAttractor ppa = goEffect.GetComponent<ParticlePositionAttractor>();
                    if (ppa != null)
                    {
                        ppa.Target = goAttractorTarget;
                    }

                    ParticlePositionAttractor[] ppaChildren = goEffect.GetComponentsInChildren<ParticlePositionAttractor>();
                    foreach(ParticlePositionAttractor c in ppaChildren)
                    {
                        c.Target = goAttractorTarget;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for an amount of zero or less. Otherwise it plays the commodity's particle and
    /// sound, aimed at the matching icon in the player stats panel, and starts the floating amount
    /// text that Update animates.
    /// </summary>
    public void PlayEffectCollect( int amount, string commodity )
    {
        if ( amount > 0 ) 
        {
			if( canvasDrawer != null )
			{
				UIElement drawable = canvasDrawer.DrawableElement;
                UIElement topCommonElement = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_playerStats;
				if( drawable != null && topCommonElement != null )
				{	
					// Kept in a field because PlayEffect, CollectUpdate, CollectXPUpdate and
					// KillPlayingEffects all read effectRoot.
					effectRoot = Helper.FindInChildren( drawable.gameObject, "EffectRoot" );

                    // There is a special grid for the xp so it has doesn't follow the current convention
                    if(commodity == "commodityXP") {
                        drawable = Helper.FindInChildren<UIGrid>( topCommonElement, "Grid:XP" );
                    }
                    else
                    {
                        // Note in the player panel if the currency is not owned the grid is off screen and we don't see the icon so there is no where to attract towards
                        // We can optionally make the currency be displayed off screen and play this effect or push the currency onto the screen
                        drawable = Helper.FindInChildren<UIGrid>( topCommonElement, "PF_Currency:" + commodity );
                    }

                    // Visibility is read from the currency grid before drilling down to its icon;
                    // when the grid is hidden the effect still plays, but with no attractor
                    // target.
                    bool visible = (drawable != null && drawable.Visibility == UIElement.VisibilityType.Visible);

					if (drawable != null)
					{
                        drawable = Helper.FindInChildren<UIImage>( drawable, "Image:Icon" );
					}

                    if (drawable != null)
                    {
                        List<CommodityEffectInfo> commodityEffects = MonoSingleton<UIGame>.Instance.commodityEffects;
                        if (commodityEffects != null)
                        {
                            // Only the first entry whose commodity matches is played; the HD or SD
                            // prefab is chosen from the current UI definition.
                            for (int i = 0; i < commodityEffects.Count; ++i)
                            {
                                if (commodityEffects[i].commodity == commodity)
                                {
                                    PlayEffect( UIManager.Definition == UIDefinition.HD ? commodityEffects[i].effectHD : commodityEffects[i].effectSD, visible ? drawable.gameObject : null );

                                    Fabric.EventManager.Instance.PostEvent( commodityEffects[i].soundFX );
                                    break;
                                }
                            }
                        }
                    }
				}
			}

			// The text shows the integer amount in the commodity's colour and restarts from offset
			// zero; e.g. commodityElixir uses its table colour, and a commodity without an entry
			// uses the default colour.
			if(textBlockCollectionAmount != null)
		    {
                Color commodityColour;
                // Use resources colour if available, otherwise use default resources colour(speedTaskGold colour)
				if(!collectionAmountColour.TryGetValue(commodity, out commodityColour))
				{
					commodityColour = collectionAmountColourDefault;
				}
                textBlockCollectionAmount.Text = amount.ToString();
                textBlockCollectionAmount.FontColour = commodityColour;
		        textBlockCollectionAmount.Offset = Vector2.zero;
		        textBlockCollectionAmount.Visibility = UIElement.VisibilityType.Visible;
		    }
        }
    }

    /// <summary>
    /// Emptying effectRoot clears one of the two conditions that CollectUpdate and CollectXPUpdate
    /// wait on before returning to Inactive.
    /// </summary>
    public void KillPlayingEffects()
    {
        Helper.DestroyAllChildren( effectRoot );
    }

    //
    //
    void InactiveBegin( int prevMode )
    {
        InitRewardTemple();
        DestroyCanvasDrawer();
    }
    /// <summary>
    /// Polls the card and chooses the next mode in a fixed order: reward temple, then construction
    /// or research, then production ready to collect. It runs only on frames where
    /// ResourceManager.IsMyUpdate is true for this item.
    /// </summary>
    void InactiveUpdate()
    {
        if ( !MonoSingletonAuto<ResourceManager>.Instance.IsMyUpdate(this) )
        {
            return;
        }

        MetaCard card = GetCard();
        if (card == null)
        {
            return;
        }

        // For the reward temple, a true result means the countdown is still running; false
        // switches to RetentionReward. Temple cards never reach the construction or production
        // checks below.
        if(!String.IsNullOrEmpty(buildingSubType) && buildingSubType == BuildingCardDefinition.buildingSubTypeRewardTemple)
        {
            TimeSpan timeRemaining;
    		RewardManager.RewardEntry reward;
            if (!RewardManager.GetRewardTempleTimeRemaining( MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true), out timeRemaining, out reward ))
            {
                SetMode( Mode.RetentionReward );
            }
            return;
        }

        //else... regular cards

        bool building = card.UnderConstruction();
        researchCardID = null;

        // Research counts as building only for a war factory or boot camp, and only when no
        // construction is in progress.
        if( !building )
        {
            if( warFactory || bootCamp )
            {
                building = card.GetContentUnderResearch( out researchCardID );
            }
        }

        if (building)
        {
            SetMode( Mode.Upgrading );
        }
        else
        {
            float valuePerDay;
            int blockerGameTimeSeconds;
            bool active;
            card.GetProductionValues( out active, out valuePerDay, out blockerGameTimeSeconds );

            if (active)
            {
                float valueAccrued = card.ProductionValue();
                // Threshold is the value produced per minute, e.g. 2880 per day gives 2; the
                // collect button appears once more than that has accrued.
                float rewardThreshold = valuePerDay / 1440.0f; //per cent (per minute)
                // A pending CollectionManager request for this card keeps the button from coming
                // back before the collection is processed.
                if (valueAccrued > (1 * rewardThreshold) && !MonoSingletonAuto<CollectionManager>.Instance.HasRequest(card.IID))
                {
                    SetMode( Mode.Collect );
                }
            }
        }
    }
    void InactiveEnd( int nextMode )
    {
    }
    /// <summary>
    /// Attaches and initialises the progress widget; for a placement card the tile-clear sound is
    /// also posted on the object.
    /// </summary>
    void UpgradingBegin( int prevMode )
    {
        UIElement drawable = AttachCanvasDrawer( Vector3.up * canvasOffset );
        if(drawable)
        {
            Initialise();
        }

        MetaCard card = GetCard();
        if(card != null)
        {
            switch( card.Type() )
            {
                default:
                {
                    // building
                    break;
                }

                case "placement":
                {
                    // placement
                    Fabric.EventManager.Instance.PostEvent("Hud/Structure/Tile_ClearBegin", gameObject);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Each frame checks whether the card or research is still in progress; when it is not, the
    /// item goes back to Inactive, otherwise the bar and remaining time are refreshed.
    /// </summary>
    void UpgradingUpdate()
    {
        MetaCard card = GetCard();
        if( card != null )
        {
            bool building = false;
            switch (upgradeType)
            {
                case UpgradeType.Building:
                case UpgradeType.Placement:
                    {
                        building = card.UnderConstruction();
                    }
                    break;
                case UpgradeType.Research:
                    {
                        building = GetResearchCard().ContentUnderResearch();
                    }
                    break;
            }
            if ( !building )
            {
                // Calls the controller directly rather than SetMode; Inactive passes the SetMode
                // check anyway, so the result is the same.
                logicController.SetLogicMode( (int)Mode.Inactive );
            }
            else
            {
                {
                    TimeSpan timeUntilConstructionComplete;
                    float normalisedProgress;

                    switch (upgradeType)
                    {
                        case UpgradeType.Building:
                        case UpgradeType.Placement:
                            {
                                card.UnderConstruction( out timeUntilConstructionComplete, out normalisedProgress );
                            }
                            break;
                        case UpgradeType.Research:
                            {
                                GetResearchCard().ContentUnderResearch( out timeUntilConstructionComplete, out normalisedProgress );
                            }
                            break;
                        default:
                            {
                                card.UnderConstruction( out timeUntilConstructionComplete, out normalisedProgress );
                            }
                            break;
                    }

                    if (imageProgress)
                    {
                        // normalisedProgress fills the bar directly, e.g. 0.25 fills a quarter.
                        imageProgress.FillAmount = normalisedProgress;
                    }
                    if (textBlockRemaining)
                    {
                        textBlockRemaining.Text = UIGame.ConvertTimeSpan( timeUntilConstructionComplete, false );
                    }
                }
            }
        }
    }
    /// <summary>
    /// The drawer goes first; then, unless shutting down, a finished job updates the grid cell and
    /// refreshes an open context panel.
    /// </summary>
    void UpgradingEnd( int nextMode )
    {
        DestroyCanvasDrawer();

        if (onShutdown)
        {
            return;
        }

        MetaCard card = GetCard();
        if( card != null )
        {
            bool building = false;
            switch (upgradeType)
            {
                case UpgradeType.Building:
                case UpgradeType.Placement:
                    {
                        building = card.UnderConstruction();
                    }
                    break;
                case UpgradeType.Research:
                    {
                        building = GetResearchCard().ContentUnderResearch();
                    }
                    break;
            }

            if ( !building )
            {
                // check the card, because the grid location could be new
                GridLocation location = new GridLocation( card.GridY, card.GridX );
                
                GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell( location );

                if (cell != null)
                {
                    // A finished "building" is recreated in the cell from the editor island cards
                    // and a finished "placement" is removed; other card types leave the cell
                    // unchanged.
                    switch( card.Type() )
                    {
                        case "building":
                            {
                                cell.CreateBuilding_MapEditor(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));
                            }
                            break;
                        case "placement":
                            {
                                cell.DestroyPlacement();
                            }
                            break;
                    }
                }

                // The context panel refreshes only when a grid cell is selected and the panel is
                // showing.
                if( MonoSingleton<UIGame>.Instance.SelectedGridCell != null && MonoSingleton<UIContextPanel>.Instance.IsShowing() )
                {
                    MonoSingleton<UIContextPanel>.Instance.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Finds the commodity this card yields and its capacity. It returns false when the card, its
    /// definition, the island cards or the capacity table is missing, and for a reward temple whose
    /// countdown is still running or whose reward converts to no entries.
    /// </summary>
    bool GetCardCommodityAndLimit(out string commodity, out int commodityLimit)
    {
        commodity = null;
        commodityLimit = -1;

        MetaCard card = GetCard();
        if(card == null)
        {
            return false;
        }

        BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
        if(definition == null)
        {
            return false;
        }
        
        IslandCards islandCards = MissionManager.GetIslandCards();
        if(islandCards == null)
        {
            return false;
        }

        Dictionary<string, int> capacities = islandCards.GetResourceCapacities();
        if(capacities == null)
        {
            return false;
        }

        if( !String.IsNullOrEmpty(definition.buildingSubType) && definition.buildingSubType == BuildingCardDefinition.buildingSubTypeRewardTemple )
        {
            TimeSpan timeRemaining;
            RewardManager.RewardEntry reward;
            if( RewardManager.GetRewardTempleTimeRemaining( MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true), out timeRemaining, out reward ) )
            {
                return false;
            }

            List<KeyValuePair<string, int>> rewards = RewardManager.ConvertRewards(reward);
            if(rewards == null || rewards.Count == 0)
            {
                return false;
            }

            // For a temple, only the first converted reward entry names the commodity.
            commodity = rewards[0].Key;
        }
        else
        {
            commodity = definition.GetProductionCommodity();
        }

        // A commodity missing from the capacity table gives -1, e.g. when the island has no
        // storage for it.
        if(!capacities.TryGetValue(commodity, out commodityLimit))
        {
            commodityLimit = -1;
        }

        return true;
    }

    /// <summary>
    /// Attaches the widget, hooks the click, shows the produced commodity's icon and clears the
    /// collected flag; without a drawer it drops back to Inactive.
    /// </summary>
    void CollectBegin( int prevMode )
    {
        UIElement drawable = AttachCanvasDrawer( Vector3.up * canvasOffset );
        if (drawable)
        {
            Initialise();
            if( buttonCollect != null )
            {
                // Removed again in CollectEnd; without that each re-entry would add another
                // handler and one click would collect several times.
                buttonCollect.onClickEvent += CollectCommodity;

                UIImage uiImage = Helper.FindInChildren<UIImage>( buttonCollect, "Image:Commodity" );
                if( uiImage )
                {
                    string commodity;
                    int limit;
                    if( GetCardCommodityAndLimit( out commodity, out limit ) )
                    {
                        uiImage.AtlasSprite = commodity;
                    }
                }
            }
        }
        else
        {
            SetMode( Mode.Inactive );
        }

        collected = false;
    }

    /// <summary>
    /// Recomputes the stored amount and capacity only when CardsVersion has changed, but writes the
    /// tint to border and image every call.
    /// </summary>
    void UpdateCollectBkgndColour()
    {
        if ( borderCollectBkgnd!=null && imageCollectBkgnd!=null )
        {
            if (collectCardVersion != ProfileManager.CardsVersion) 
            {
                collectCardVersion = ProfileManager.CardsVersion;

                string commodity;
                int limit;
                if( GetCardCommodityAndLimit( out commodity, out limit ) )
                {
                    collectAmount = MonoSingletonAuto<ProfileManager>.Instance.Commodity( commodity );
                    collectLimit = limit;
                }
                else
                {
                    collectAmount = 0;
                    collectLimit = -1;
                }

                // Exact equality: with capacity 5000, an amount of 5000 gives the red tint and
                // 4999 gives white.
                collectAtMaximum = ( collectAmount == collectLimit );
            }

            Color colourBkgnd = collectAtMaximum ? colourBkgndCollectAtLimit : Color.white;

            borderCollectBkgnd.VertexColour = colourBkgnd;
            imageCollectBkgnd.VertexColour = colourBkgnd;
        }
    }

    /// <summary>
    /// Once collected, waits until the floating text is hidden and effectRoot has no children
    /// before returning to Inactive.
    /// </summary>
    void CollectUpdate()
    {
        UpdateCollectBkgndColour();

        if ( collected )
        {
            bool collectionComplete = true;

            // Make sure our effect is done playing
            if( textBlockCollectionAmount && textBlockCollectionAmount.Visibility == UIElement.VisibilityType.Visible )
            {
                collectionComplete = false;
            }

            // Make sure our particle effect is done playing
            if( effectRoot && effectRoot.transform.childCount > 0 )
            {
                collectionComplete = false;
            }

            // If we have finished our collection
            if( collectionComplete && logicController != null && logicController.GetLogicMode() == (int)Mode.Collect )
            {
                SetMode( Mode.Inactive );
            }
        }
    }

    /// <summary>
    /// Unhooks the click handler hooked in CollectBegin and hides the floating text before the
    /// drawer is destroyed.
    /// </summary>
    void CollectEnd( int nextMode )
    {
        if( buttonCollect != null )
        {
            buttonCollect.onClickEvent -= CollectCommodity;
        }

        if( textBlockCollectionAmount != null )
        {
            textBlockCollectionAmount.Visibility = UIElement.VisibilityType.Collapsed;
        }

        DestroyCanvasDrawer();
    }

    /// <summary>
    /// Plays the amount and commodity set through SetCollectionAmount and SetCollectionCommodity,
    /// so those must be set before the switch to CollectXP.
    /// </summary>
    void CollectXPBegin(int prevMode)
    {
        UIElement drawable = AttachCanvasDrawer( Vector3.up * canvasOffset );
        if(drawable)
        {
            Initialise();
            PlayEffectCollect(collectionAmount, collectionCommodity);
        }
    }
    /// <summary>
    /// With nothing playing the mode ends on its first tick, e.g. an amount of 0 starts no text and
    /// no effect, so it returns to Inactive at once.
    /// </summary>
    void CollectXPUpdate()
    {
        bool collectionComplete = true;
        // Make sure our effect is done playing
        if( textBlockCollectionAmount && textBlockCollectionAmount.Visibility == UIElement.VisibilityType.Visible )
        {
            collectionComplete = false;
        }

        // Make sure our particle effect is done playing
        if( effectRoot && effectRoot.transform.childCount > 0 )
        {
            collectionComplete = false;
        }

        // If we have finished our collection
        if( collectionComplete && logicController != null )
        {
            SetMode( Mode.Inactive );
        }
    }
    void CollectXPEnd(int nextMode)
    {
        if( textBlockCollectionAmount != null )
        {
            textBlockCollectionAmount.Visibility = UIElement.VisibilityType.Collapsed;
        }

        DestroyCanvasDrawer();
    }

    /// <summary>
    /// Uses the higher info offset and fills title, level, an optional damage row and a hit-point
    /// row from the card's building definition.
    /// </summary>
    void InfoBegin( int prevMode )
    {
        UIElement drawable = AttachCanvasDrawer( Vector3.up * infoCanvasOffset );
        if (drawable)
        {
            Initialise();

            MetaCard card = GetCardExtended();
            if( card != null )
            {
                BuildingCardDefinition definition = BuildingCardDefinition.Definition( card );
                if( definition != null && gridInfo != null )
                {
                    UITextBlock textBlock = null;

                    textBlock = Helper.FindInChildren<UITextBlock>( gridInfo, "TextBlock:Title" );
                    if( textBlock )
                    {
                        textBlock.Text = TextManager.Msg( definition.name );
                    }

                    textBlock = Helper.FindInChildren<UITextBlock>( gridInfo, "TextBlock:Level" );
                    if( textBlock )
                    {
                        // The localised level format string receives the definition's level as its
                        // first argument.
                        textBlock.Text = String.Format( TextManager.Msg("CONTEXTPANEL_Level"), definition.level );
                    }

                    UIGrid uiGridInfo1 = Helper.FindInChildren<UIGrid>( gridInfo, "Grid:Info1" );
                    UIGrid uiGridInfo2 = Helper.FindInChildren<UIGrid>( gridInfo, "Grid:Info2" );
                    if(uiGridInfo1 && uiGridInfo2)
                    {
                        // Both rows start collapsed and are shown only once their icon and value
                        // are filled.
                        uiGridInfo1.Visibility = UIElement.VisibilityType.Collapsed;
                        uiGridInfo2.Visibility = UIElement.VisibilityType.Collapsed;

                        UIImage image;
                        switch( definition.buildingType )
                        {
                            case "Defence":
                            {
                                float damage = definition.GetBuffedDamagePerSecond();
                                if(damage > 0.0f)
                                {
                                    image = Helper.FindInChildren<UIImage>(uiGridInfo1, "Image:Icon");
                                    textBlock = Helper.FindInChildren<UITextBlock>(uiGridInfo1, "TextBlock:Value");
                                    if(image && textBlock)
                                    {
                                        string icon = String.Empty;
                                        Color colour = Color.white;
                                        MenuMode_Helpers.GetDamageSpriteAndColour( definition.GetDamageElement(), out icon, out colour );
                                        uiGridInfo1.Visibility = UIElement.VisibilityType.Visible;
                                        image.AtlasSprite = icon;
                                        // Damage per second is rounded to the nearest integer,
                                        // with halves going to the even value, e.g. 12.5 shows 12
                                        // and 13.5 shows 14.
                                        textBlock.Text = Mathf.RoundToInt( damage ).ToString();
                                    }
                                }
                                break;
                            }

                            case "Economy":
                            {
                                break;
                            }

                            case "Support":
                            {
                                // Among Support buildings only buildingHQ shows a damage row.
                                if(definition.baseID == "buildingHQ")
                                {
                                    float damage = definition.GetBuffedDamagePerSecond();
                                    if(damage > 0.0f)
                                    {
                                        image = Helper.FindInChildren<UIImage>(uiGridInfo1, "Image:Icon");
                                        textBlock = Helper.FindInChildren<UITextBlock>(uiGridInfo1, "TextBlock:Value");
                                        if(image && textBlock)
                                        {
                                            string icon = String.Empty;
                                            Color colour = Color.white;
                                            MenuMode_Helpers.GetDamageSpriteAndColour( definition.GetDamageElement(), out icon, out colour );
                                            uiGridInfo1.Visibility = UIElement.VisibilityType.Visible;
                                            image.AtlasSprite = icon;
                                            textBlock.Text = Mathf.RoundToInt( damage ).ToString();
                                        }
                                    }
                                }
                                break;
                            }
                        }

                        // The hit-point row is shown for any building type whose Info2 row has
                        // both an icon and a value text.
                        image = Helper.FindInChildren<UIImage>( uiGridInfo2, "Image:Icon" );
                        textBlock = Helper.FindInChildren<UITextBlock>( uiGridInfo2, "TextBlock:Value" );
                        if(image && textBlock)
                        {
                            uiGridInfo2.Visibility = UIElement.VisibilityType.Visible;
                            image.AtlasSprite = "Icon_HP";
                            textBlock.Text = definition.GetBuffedHitPointsAsString();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Info content is set once in InfoBegin and not refreshed while the mode lasts.
    /// </summary>
    void InfoUpdate()
    {
    }
    void InfoEnd( int nextMode )
    {
        DestroyCanvasDrawer();
    }

    /// <summary>
    /// For a reward temple this marks the item and fills the countdown cache, so UpdateBuildMessage
    /// takes the temple path from then on.
    /// </summary>
    void InitRewardTemple()
    {
        if(!String.IsNullOrEmpty(buildingSubType) && buildingSubType == BuildingCardDefinition.buildingSubTypeRewardTemple)
        {
            isRewardTemple = true;
            UpdateTempleMessage();
        }
    }

    /// <summary>
    /// While the countdown runs, caches the localised time-remaining text and schedules the next
    /// refresh; otherwise marks the message invalid.
    /// </summary>
    void UpdateTempleMessage()
    {
        TimeSpan timeRemaining;
		RewardManager.RewardEntry reward;
        if (RewardManager.GetRewardTempleTimeRemaining( MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true), out timeRemaining, out reward ))
        {
            cachedRewardTempleMessage = String.Format( TextManager.Msg("BUILDMESSAGE_RewardDaysToGo"), UIGame.ConvertTimeSpan(timeRemaining, false) );
            validRewardTempleMessage = true;
            nextTempleUpdateTime = DateTime.Now;
            // Refresh interval shrinks as the deadline nears: 12 hours with a day or more left, 30
            // seconds with more than one hour, and half a second below that.
            if(timeRemaining.Days > 0)
            {
                nextTempleUpdateTime = nextTempleUpdateTime.AddDays(0.5);
            }
            else if(timeRemaining.Hours > 1)
            {
                nextTempleUpdateTime = nextTempleUpdateTime.AddMinutes(0.5);
            }
            else
            {
                nextTempleUpdateTime = nextTempleUpdateTime.AddSeconds(0.5);
            }
        }
        else
        {
            validRewardTempleMessage = false;
        }
    }

    /// <summary>
    /// Refreshes the cache when the scheduled time has passed, copies it into buildMessage and
    /// reports whether it is valid.
    /// </summary>
    bool UpdateRewardTemple()
    {
        if(DateTime.Now.CompareTo(nextTempleUpdateTime) >= 0)
        {
            UpdateTempleMessage();
        }
        
        buildMessage = cachedRewardTempleMessage;
        return validRewardTempleMessage;
    }

    /// <summary>
    /// Returns true and sets buildMessage when the linked building needs attention in the map
    /// editor; the result is cached per CardsVersion except for the reward temple, which follows
    /// its own countdown. Checks stop at the first match.
    /// </summary>
    public bool UpdateBuildMessage()
    {
        if (!allowMessageOverride)
        {
            return false;
        }

        if( !MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled() )
        {
            return false;
        }

        if(isRewardTemple)
        {
            return UpdateRewardTemple();
        }

        // Same CardsVersion as the last check: the stored message is reused, and an empty one
        // reports false.
        if(buildMessageCardVersion == ProfileManager.CardsVersion)
        {
            return (string.IsNullOrEmpty(buildMessage) == false);
        }
        else
        {
            // The version is recorded before the checks, so the early returns below cache an empty
            // message until the cards change.
            buildMessageCardVersion = ProfileManager.CardsVersion;
            buildMessage = string.Empty;
        }

        IslandCards islandCards = MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true);
        if(islandCards == null)
        {
            return false;
        }

        MetaCard card = islandCards.Card( cardID );
        if ( card == null )
        {
            return false;
        }

        BuildingCardDefinition def = BuildingCardDefinition.Definition(card);
        if(def == null)
        {
            return false;
        }

        if(String.IsNullOrEmpty(def.buildingSubType))
        {
            return false;
        }

        bool warfactory = (def.buildingSubType == BuildingCardDefinition.buildingSubTypeWarfactory);
        bool bootcamp = (def.buildingSubType == BuildingCardDefinition.buildingSubTypeBootcamp);

        TimeSpan timeUntilConstructionComplete;
        bool construction = card.UnderConstruction( out timeUntilConstructionComplete );

        if( !construction )
        {
            if( warfactory || bootcamp )
            {
                MetaID researchCard;
                construction = card.GetContentUnderResearch( out researchCard );
            }
        }

        // A building under construction or research shows no warning, since the Upgrading widget
        // covers it.
        if (construction)
        {
            return false;
        }

        //if nothing more pressing
        buildMessage = string.Empty;

        if ( def.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase )
        {
            // we're missing turrets
            int availableSlots = islandCards.CountAvailableHQTurretSlots();
            // Each HQ turret slot needs a non-empty assigned ID; e.g. three slots with two filled
            // entries fails at index 2 and shows the missing-turret text.
            for( int i = 0; i < availableSlots; ++i )
            {
                if ( card.AssignedFIDs != null && i < card.AssignedFIDs.Length && card.AssignedFIDs[i] != ModalBuildingDefenceDialogBase.attributeEmpty )
                {
                    continue;
                }

                buildMessage = TextManager.Msg( "BUILDMESSAGE_HQMissingTurret" );
                return true;
            }

            int tmpHQTroopCurrent, tmpHQTroopRange;
            // The troop message needs GetHQTroopInfo to succeed with a current count of zero.
            if( MonoSingletonAuto<ProfileManager>.Instance.GetHQTroopInfo( out tmpHQTroopCurrent, out tmpHQTroopRange ) && tmpHQTroopCurrent == 0 )
            {
                // we don't have any troops
                buildMessage = TextManager.Msg( "BUILDMESSAGE_HQMissingTroops" );
                return true;
            }
        }   //   HomeBase
        else if ( bootcamp )
        {
            // we've got troops to donate
            int itemID;
            int donationID;
            int troopID;
            MonoSingletonAuto<ProfileManager>.Instance.GetResearchInfo( MetaConstsManager.metaConsts.troopDonateList, out itemID, out donationID, out troopID );

            // A positive item ID from the donation list means research is available.
            if ( itemID > 0 )
            {
                buildMessage = TextManager.Msg( "BUILDMESSAGE_ResearchAvailable" );
                return true;
            }
        }
        else if ( warfactory )
        {
            // research further down
            int itemID;
            int researchID;
            int unitID;
            MonoSingletonAuto<ProfileManager>.Instance.GetResearchInfo( MetaConstsManager.metaConsts.warFactroyResearchList, out itemID, out researchID, out unitID );
            if ( itemID > 0 )
            {
                buildMessage = TextManager.Msg( "BUILDMESSAGE_ResearchAvailable" );
                return true;
            }
        }
        else if ( def.buildingSubType == BuildingCardDefinition.buildingSubTypeTurret )
        {
            // ammo check
            if(card.CanReArm())
            {
                int ammo = card.AssignedAmmo();
                // Only cards that can re-arm are checked: 0 ammo shows the no-ammo text, 1 to 19
                // the low-ammo text, 20 or more nothing.
                if(ammo == 0)
                {
                    buildMessage = TextManager.Msg( "BUILDMESSAGE_TurretNoAmmo" );
                    return true;
                }
                else if(ammo < 20)
                {
                    buildMessage = TextManager.Msg( "BUILDMESSAGE_TurretLowAmmo" );
                    return true;
                }
            }
        }
        else if ( def.buildingSubType == BuildingCardDefinition.buildingSubTypeStorage )
        {
            float capacity = islandCards.NormalisedCommodityResourceQuantity( def.ResourceCommodity() );
            // A normalised quantity of 1.0 or more for the storage's commodity counts as full.
            if (capacity >= 1.0f)
            {
                buildMessage = TextManager.Msg( "BUILDMESSAGE_StorageFull" );
                return true;
            }
        }
        else if ( def.buildingSubType == BuildingCardDefinition.buildingSubTypeBunker && def.GroundCodeSuffix() == "V" )
        {
            // vehicle bunker
            if(card.AssignedFIDs == null || card.AssignedFIDs.Length <= 0)
            {
                buildMessage = TextManager.Msg( "BUILDMESSAGE_VehicleBunkerUnarmed" );
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Attaches the widget and writes the current build message once, before the first
    /// MessageUpdate.
    /// </summary>
    void MessageBegin(int prevMode)
    {
        UIElement drawable = AttachCanvasDrawer( Vector3.up * canvasOffset );
        if(drawable)
        {
            Initialise();
            
            UpdateBuildMessage();

            if(textBlockMessage != null)
            {
                textBlockMessage.Text = buildMessage;
            }
        }
    }

    /// <summary>
    /// Rechecks each frame and returns to Inactive as soon as no message applies, e.g. after the
    /// turret is re-armed.
    /// </summary>
    void MessageUpdate()
    {
        if(!UpdateBuildMessage())
        {
            SetMode( Mode.Inactive );
            return;
        }

        if(textBlockMessage != null)
        {
            textBlockMessage.Text = buildMessage;
        }
    }

    void MessageEnd(int nextMode)
    {
        DestroyCanvasDrawer();
    }

    /// <summary>
    /// Attaches the widget, hooks the reward click and labels the button; without a drawer it drops
    /// back to Inactive, and collected is cleared either way.
    /// </summary>
    void RetentionRewardBegin(int prevMode)
    {
        UIElement drawable = AttachCanvasDrawer( Vector3.up * canvasOffset );
        if(drawable)
        {
            Initialise();

            if ( buttonReward != null )
            {
                buttonReward.onClickEvent += CollectReward;

                UITextBlock label = Helper.FindInChildren<UITextBlock>( buttonReward, "TextBlock:Message" );
                if( label )
                {
                    label.Text = TextManager.Msg( "BUILDMESSAGE_RewardCollect" );
                }
            }
        }
        else
        {
            SetMode( Mode.Inactive );
        }

        collected = false;
    }

    void RetentionRewardUpdate()
    {
        if(logicController == null)
        {
            return;
        }

        // Skips ticks that arrive after the controller has moved to another mode.
        if(logicController.GetLogicMode() != (int)Mode.RetentionReward)
        {
            return;
        }

        if( collected )
        {
            SetMode( Mode.Inactive );
            return;
        }

        TimeSpan timeRemaining;
		RewardManager.RewardEntry reward;
        // A running countdown means the reward is not available, so the button is withdrawn.
        if (RewardManager.GetRewardTempleTimeRemaining( MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true), out timeRemaining, out reward ))
        {
            SetMode( Mode.Inactive );
            return;
        }
    }

    void RetentionRewardEnd(int nextMode)
    {
        if( buttonReward != null )
        {
            buttonReward.onClickEvent -= CollectReward;
        }

        DestroyCanvasDrawer();
    }

    /// <summary>
    /// Collects without a click: it returns true only in Collect or RetentionReward mode when
    /// nothing has been collected yet.
    /// </summary>
    public bool InvokeCollect()
    {
        if(Collected())
        {
            return false;
        }

        Mode mode = GetMode();

        switch(mode)
        {
            case Mode.Collect:
                CollectCommodity(null);
                return true;
            case Mode.RetentionReward:
                CollectReward(null);
                return true;
        }

        return false;
    }

    /// <summary>
    /// The element argument is unused and is null when called from InvokeCollect.
    /// </summary>
    void CollectCommodity( UIElement element )
    {
        MetaCard card = GetCard();
        if (card == null)
        {
            return;
        }

        BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
        if(definition == null)
        {
            return;
        }

        // The request is queued before the effect plays; InactiveUpdate then checks HasRequest for
        // this card so the button does not return meanwhile.
        MonoSingletonAuto<CollectionManager>.Instance.AddRequest( card.IID );
        if(definition != null)
        {
            // The accrued value is truncated for display, e.g. 7.9 shows 7.
            PlayEffectCollect( (int)card.ProductionValue(), definition.GetProductionCommodity() );
        }

        if(buttonCollect != null)
        {
            buttonCollect.Visibility = UIElement.VisibilityType.Collapsed;
        }
        collected = true;
    }

    /// <summary>
    /// StartCoroutine runs the coroutine up to its first yield at once, so the snapshot and request
    /// are sent before collected is set; RetentionRewardUpdate then leaves the mode on its next
    /// tick while the coroutine keeps running on this component.
    /// </summary>
    void CollectReward( UIElement element )
    {
        StartCoroutine(RequestRetentionReward_Async());
        if(buttonReward != null)
        {
            buttonReward.Visibility = UIElement.VisibilityType.Collapsed;
        }
        collected = true;
    }

    /// <summary>
    /// Sends the retention reward request, waits for its callback, reports an error through
    /// ServerErrorHandler, and on success shows any reward cards in the reward dialog.
    /// </summary>
    System.Collections.IEnumerator RequestRetentionReward_Async()
    {
        MetaCard card = GetCard();
        if (card == null)
        {
            yield break;
        }

        bool responseComplete = false;
        bool responseError    = false;

        Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_OpenChest");

        RewardCardHelper rewardCardHelper = new RewardCardHelper();
        // The reward helper is created and the profile cards snapshotted before the request is
        // sent.
        MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
        MonoSingletonAuto<ProfileManager>.Instance.RequestRetentionReward( (bool error) => {
            responseComplete = true;
            responseError = error;
        });

        // Polls once per frame until the callback sets responseComplete.
        while(!responseComplete)
        {
            yield return null;
        }
        if (responseError == true)
        {
            ServerErrorHandler.ProcessServerError();
            yield break;
        }

        List<MetaCard> rewardCards = rewardCardHelper.GatherRewards();
        // The dialog opens only when GatherRewards returns at least one card; its callback runs
        // the card limit check.
        if (rewardCards != null && rewardCards.Count > 0)
        {
            ModalCardRewardDialog.InvokeAsync_Volcano( rewardCards, () => {
                MenuMode_Helpers.CheckCardLimits();
            });
        }
    }
}
