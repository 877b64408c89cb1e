/*
 * Shows a modal dialog for upgrading the building card selected in the context panel. The dialog
 * lists what the next level unlocks, the changed stats, the build cost and a price to finish
 * instantly. The static Show and Hide manage one shared dialog instance with fade and scale
 * animations, while Awake on each new instance fills the contents once from the card's definition
 * and the result of CanUpgrade. The upgrade button sends a level-up request through
 * ProcessUpgrade, or routes missing resources to a purchase dialog and missing builders to the
 * builders dialog. The immediate button checks gems and runs ImmediateUpgrade_Async on the menu
 * controller, which keeps the coroutine running after Hide destroys this dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class UIUpgradeDialog : MonoBehaviour
{
    /// <summary>
    /// True from the moment Hide starts the fade-out until Show runs again; it blocks a second Hide
    /// and lets the fade callback skip destroying a dialog that Show has brought back.
    /// </summary>
    private static bool hiding;
    /// <summary>
    /// The one shared dialog instance: Show creates it only when it is absent, and Hide's fade
    /// callback destroys it and resets it to null.
    /// </summary>
    private static GameObject dialog = null;

    private UIStackPanel stackPanelInfo;
    private UIStackPanel stackPanelImmediateCurrency;
    private UIStackPanel stackPanelUpgradeCurrency;
    /// <summary>
    /// Captured once in Awake as an ID, so every later use fetches the card again through FindCard
    /// instead of holding a card reference.
    /// </summary>
    private MetaID selectedCardID;
    private UIBuildingIcon buildingIcon;

    /// <summary>
    /// These three wrappers are created with the component, bound to scene buttons in Awake and
    /// detached in OnDestroy.
    /// </summary>
    private XUIButton buttonCancel = new XUIButton();
    private XUIPurchaseButton buttonImmediate = new XUIPurchaseButton();
    private XUIButton buttonUpgrade = new XUIButton();

    private UIButton buttonCloseDialog;

    /// <summary>
    /// Icon request queued by Awake and consumed by the next Update; an empty ID or a null object
    /// means nothing is pending.
    /// </summary>
    private string queuedBuildingIconFID = string.Empty;
    private GameObject queuedBuildingIconGO;

    /// <summary>
    /// Looks the card up on every access, so it returns null if the profile has no card with this
    /// ID; each caller checks for null.
    /// </summary>
    public MetaCard SelectedCard
    {
        get { return ProfileManager.Instance.FindCard(selectedCardID); }
    }

    /// <summary>
    /// Holds a server-wait dialog with a 5 argument while the dialog fades in. If the grid fader
    /// exists, its completion callback dismisses the wait dialog; otherwise it is dismissed at the
    /// end of this method.
    /// </summary>
    public static void Show()
    {
        UIHelper.ShowServerWaitDialog(5f);
        bool doDismissDialog = true;

        // Reuses an existing instance, including one still fading out after Hide. Awake runs only
        // when a new instance is made, so a reused dialog keeps the contents it already had.
        if (!dialog)
        {
            dialog =
                UnityEngine.Object.Instantiate(MonoSingleton<UIGame>.Instance.prefabDialogUpgrade);
        }

        if (dialog)
        {
            // Instantiate appends "(Clone)" to the name, so the prefab's name is copied back.
            dialog.name = MonoSingleton<UIGame>.Instance.prefabDialogUpgrade.name;

            dialog.SetActive(true);

            UIBorder background = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
            if (background)
            {
                var fader = Helper.GetOrAddComponent<UIFader>(background);
                if (fader)
                {
                    fader.SetMode(UIFader.Mode.UISingle);
                    // Fades the background from 0 to 1 over 0.5 seconds, with no delay.
                    fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.5f, 0f);
                }
            }

            var grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
            if (grid != null)
            {
                var gridFader = Helper.GetOrAddComponent<UIFader>(grid);
                if (gridFader)
                {
                    // Cleared so the wait dialog is dismissed by the fade callback rather than
                    // right after these animations start.
                    doDismissDialog = false;
                    gridFader.OnComplete(() => UIHelper.DismissServerWaitDialog());
                    gridFader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.15f, 0f);
                }

                var gridScaler = Helper.GetOrAddComponent<UIScaler>(grid);
                if (gridScaler)
                {
                    gridScaler.BeginScaleIn(0.15f, 0f);
                }
            }

            var background3D = dialog.GetComponentInChildren<UI3DScaler>();
            if (background3D)
            {
                var scaler = Helper.GetOrAddComponent<UIScaler>(background3D);
                if (scaler)
                {
                    // Grows the 3D background from a scale of 0.01 to 1 over 0.15 seconds,
                    // matching the grid's timing.
                    scaler.BeginScale(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut, 0.01f, 1f, 0.15f, 0f);
                }
            }

            // Resetting this flag cancels a fade-out that is still running: its completion
            // callback sees false and leaves the reused instance alive.
            hiding = false;
        }

        if (doDismissDialog)
        {
            UIHelper.DismissServerWaitDialog();
        }

        MenuMode_MainMenu.UpdateTutorialArrow();
    }

    /// <summary>
    /// Starts the fade and scale-out animations and sets hiding. Deactivating, destroying, clearing
    /// the static field and calling onComplete all happen only inside the background fader's
    /// completion callback.
    /// </summary>
    public static void Hide(Action onComplete = null)
    {
        // Ignored while a hide is already under way, so a second call adds no callback and its
        // onComplete is dropped.
        if (dialog && !hiding)
        {
            UIBorder background = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
            if (background)
            {
                UIFader fader = Helper.GetOrAddComponent<UIFader>(background);
                if (fader)
                {
                    fader.SetMode(UIFader.Mode.UISingle);
                    // The dialog and the static reference are released only after the 0.5 second
                    // fade ends. If Show runs during the fade, it reuses the old instance, which is
                    // then kept.
                    fader.OnComplete(() =>
                    {
                        if (!hiding)
                            return;
                        dialog.SetActive(false);
                        UnityEngine.Object.Destroy(dialog);
                        dialog = null;
                        // onComplete runs after the static reference is null, so a caller can open
                        // another dialog only once this one is gone.
                        if (onComplete != null)
                            onComplete();
                    });
                    // Background fades from 1 to 0 over 0.5 seconds; the grid and 3D scaler below
                    // take 0.15 seconds, so they finish first.
                    fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1f, 0.0f, 0.5f, 0.0f);
                }
            }
            
            UIGrid grid = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
            if (grid != null)
            {
                UIFader gridFader = Helper.GetOrAddComponent<UIFader>(grid);
                if (gridFader)
                    gridFader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1f, 0.0f, 0.15f, 0.0f);
                UIScaler gridScaler = Helper.GetOrAddComponent<UIScaler>(grid);
                if (gridScaler)
                    gridScaler.BeginScaleOut(0.15f, 0f);
            }
            UI3DScaler background3D = dialog.GetComponentInChildren<UI3DScaler>();
            if (background3D)
            {
                UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(background3D);
                if (scaler)
                    scaler.BeginScale(ZALVATIA.EasingFunctions.EaseType.CubicEaseIn, 1f, 0.01f, 0.15f, 0f);
            }
            MenuMode_MainMenu.UpdateTutorialArrow();
            // Set after all animations start; only Show sets it back to false.
            hiding = true;
        }
    }

    /// <summary>
    /// A dialog still fading out after Hide stays active until the fade callback destroys it, so it
    /// counts as showing during the fade.
    /// </summary>
    public static bool IsShowing()
    {
        if (dialog != null && dialog.activeInHierarchy)
            return true;

        return false;
    }

    /// <summary>
    /// Each of the three static accessors finds the UIUpgradeDialog component under the shared
    /// instance and returns null when there is no dialog or no such component.
    /// </summary>
    public static UIButton GetUpgradeButton()
    {
        if (!dialog)
            return null;

        UIUpgradeDialog upgradeDialog = Helper.FindInChildren<UIUpgradeDialog>(dialog);
        if (upgradeDialog != null)
            return upgradeDialog.buttonUpgrade.GetUIButton();

        return null;
    }

    /// <summary>
    /// Gives access to the wrapped cancel button of the live instance, or null.
    /// </summary>
    public static UIButton GetCancelButton()
    {
        if (!dialog)
            return null;

        UIUpgradeDialog upgradeDialog = Helper.FindInChildren<UIUpgradeDialog>(dialog);
        if (upgradeDialog != null)
            return upgradeDialog.buttonCancel.GetUIButton();

        return null;
    }

    /// <summary>
    /// Returns the live instance's card, looked up again through SelectedCard.
    /// </summary>
    public static MetaCard GetSelectedCard()
    {
        if (!dialog)
            return null;

        UIUpgradeDialog upgradeDialog = Helper.FindInChildren<UIUpgradeDialog>(dialog);
        if (upgradeDialog != null)
            return upgradeDialog.SelectedCard;

        return null;
    }
    
    /// <summary>
    /// Runs when Show instantiates the prefab and fills every section from the card selected in
    /// UIContextPanel at that moment. Later handlers use the captured ID, so they act on this card
    /// even if the panel's selection changes.
    /// </summary>
    void Awake()
    {
        selectedCardID = MonoSingleton<UIContextPanel>.Instance.SelectedCard.IID;

        buttonCancel.Bind(this.gameObject.FindInChildren<UIButton>("Button:Cancel"), OnCancel, XUIButton.StateType.AnimateBorderColours);
        buttonCancel.InstallEventHandlers();
        buttonCloseDialog = this.gameObject.FindInChildren<UIButton>("Button: Close");
        // The close button and the Android back delegate both end in OnCancel, which only calls
        // Hide.
        buttonCloseDialog.onReleaseEvent += OnCancel;

        var grid = this.gameObject.FindInChildren<UIGrid>("Grid:Immediate");
        if (grid)
        {
            stackPanelImmediateCurrency = grid.FindInChildren<UIStackPanel>("StackPanel:Currency");

            // Besides the click handler, the immediate button gets two more callbacks:
            // OnImmediatePrePrompt hides this dialog and OnImmediateCancelled shows it again.
            buttonImmediate.Bind(grid.FindInChildren<UIButton>("Button:Immediate"), OnImmediate, OnImmediatePrePrompt, OnImmediateCancelled);
            buttonImmediate.AddButtonHandlers();

            if (stackPanelImmediateCurrency)
            {
                // Clears every placeholder child the prefab holds. The loop removes index 0 each
                // time and relies on DestroyChild taking the child out of Children; otherwise
                // Count would never reach zero.
                while (stackPanelImmediateCurrency.Children.Count > 0)
                {
                    stackPanelImmediateCurrency.DestroyChild(stackPanelImmediateCurrency.Children[0]);
                }
            }
        }

        var upgradeGrid = this.gameObject.FindInChildren<UIGrid>("Grid:Upgrade");
        if (upgradeGrid)
        {
            stackPanelUpgradeCurrency = upgradeGrid.FindInChildren<UIStackPanel>("StackPanel:Currency");

            // Bound only when Grid:Upgrade exists, though the button itself is searched for under
            // the whole dialog.
            buttonUpgrade.Bind(this.gameObject.FindInChildren<UIButton>("Button:Upgrade"), OnUpgrade, XUIButton.StateType.AnimateBorderColours);
            buttonUpgrade.InstallEventHandlers();

            if (stackPanelUpgradeCurrency)
            {
                while (stackPanelUpgradeCurrency.Children.Count > 0)
                {
                    stackPanelUpgradeCurrency.DestroyChild(stackPanelUpgradeCurrency.Children[0]);
                }
            }
        }

        // Without a card or a definition the method returns here, leaving the remaining sections
        // as the prefab built them.
        var mcard = this.SelectedCard;
        if (mcard == null)
            return;

        var def = BuildingCardDefinition.Definition(mcard);
        if (def == null)
            return;

        var unlocksGrid = this.gameObject.FindInChildren<UIGrid>("Grid:Unlocks");
        if (unlocksGrid)
        {
            bool displayedUnlocks = false;

            // Entries unlocked at the next level: each key is passed to CardDefinition as a
            // building ID, and each value is parsed below as a prefix and an amount.
            var unlocksDictionary = def.GetDefinitionsUnlockedAtLevel(def.level + 1);
            if (unlocksDictionary.Count > 0)
            {
                var uniformGrid = unlocksGrid.FindInChildren<UIUniformGrid>("UniformGrid:Unlocks");
                if (uniformGrid)
                {
                    // At most four columns: for 6 unlocks, Rows = ceil(6 / 4) = 2 and Columns =
                    // min(6, 4) = 4; for 3 unlocks, one row of 3 columns.
                    uniformGrid.Rows = Mathf.CeilToInt(unlocksDictionary.Count / 4f);
                    uniformGrid.Columns = Mathf.Min(unlocksDictionary.Count, 4);

                    uniformGrid.DestroyChildElements();
                    
                    foreach (var kp in unlocksDictionary)
                    {
                        GameObject thumb = UnityEngine.Object.Instantiate(MonoSingleton<UIGame>.Instance.prefabBuildingUnlocked);
                        if (thumb)
                        {
                            var thumbElement = thumb.GetComponent<UIElement>();
                            if (thumbElement)
                            {
                                var uiImageIcon = thumbElement.FindInChildren<UIImage>("Image:Icon");
                                var uiTextBlockMessage = thumbElement.FindInChildren<UITextBlock>("TextBlock:Info");

                                if (uiTextBlockMessage && uiImageIcon)
                                {
                                    // A value must split on ':' into exactly two parts. Prefix U
                                    // picks the UnlocksAmount message and N the UnlocksNewAmount
                                    // message, each formatted with the second part. Any other
                                    // shape leaves the text empty; for example, "N:2" formats
                                    // UnlocksNewAmount with "2".
                                    var contents = kp.Value.Split(':');
                                    if (contents.Length == 2)
                                    {
                                        switch (contents[0])
                                        {
                                        case "U":
                                            uiTextBlockMessage.Text = string.Format(TextManager.Msg("UPGRADEDIALOG_UnlocksAmount"), contents[1]);
                                            break;
                                        case "N":
                                            uiTextBlockMessage.Text = string.Format(TextManager.Msg("UPGRADEDIALOG_UnlocksNewAmount"), contents[1]);
                                            break;
                                        default:
                                            uiTextBlockMessage.Text = string.Empty;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        uiTextBlockMessage.Text = string.Empty;
                                    }

                                    var unlockDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(kp.Key);
                                    if (unlockDef != null)
                                    {
                                        uiImageIcon.AtlasSprite =unlockDef.icon;
                                    }
                                }

                                // Added even when the icon or text child is missing, so the grid
                                // keeps one cell for each unlock that could be instantiated.
                                uniformGrid.AddChild(thumbElement);
                            }
                        }
                    }

                    // Marked as displayed once the uniform grid exists, even if no thumbnail was
                    // created.
                    displayedUnlocks = true;
                }
            }

            // Collapses the section when nothing unlocks at the next level or the uniform grid is
            // absent.
            unlocksGrid.Visibility = displayedUnlocks ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
        }

        // defNext is the definition reached through levelUpID. Without it, the title, stats and
        // footer stay as the prefab built them, while the back-button delegate below is still
        // pushed.
        var defNext = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(def.levelUpID) as BuildingCardDefinition;
        if (defNext != null)
        {
            var title = this.gameObject.FindInChildren<UITextBlock>("TextBlock:Title");
            if (title)
            {
                // Formats the title from the localized current building name and the next
                // definition's level number.
                title.Text = string.Format(TextManager.Msg("UPGRADEDIALOG_UpgradeToLevel"), TextManager.Msg(def.name), defNext.level);
            }

            var contentGrid = gameObject.FindInChildren<UIGrid>("Grid:Content");
            if (contentGrid)
            {
                var type = contentGrid.FindInChildren<UIImage>("Image:Type");
                var typeInfo = contentGrid.FindInChildren<UITextBlock>("TextBlock:TypeInfo");

                // The 3D icon is not built here; the next level's ID and the Image:Type object are
                // queued for Update.
                queuedBuildingIconFID = defNext.friendlyID;
                queuedBuildingIconGO = type.gameObject;

                if (typeInfo)
                {
                    typeInfo.Text = TextManager.Msg(defNext.description);
                }

                stackPanelInfo = Helper.FindInChildren<UIStackPanel>(contentGrid, "StackPanel:Info");
                if (stackPanelInfo)
                {
                    while (stackPanelInfo.Children.Count > 0)
                    {
                        stackPanelInfo.DestroyChild(stackPanelInfo.Children[0]);
                    }
			
                    // Variables come from the current card and are sorted by Order, ascending;
                    // Value2 supplies the next-level value that is tested below.
                    var vars = from v in BuildingCardDefinition.GetUpgradeVariables(mcard) orderby v.Order select v;

                    foreach (var vd in vars)
                    {
                        if (vd != null && vd.Value2 != null)
                        {
                            // Skip variables with no value in the next level
                            string nextVal = vd.Value2();
                            // Only the exact string "0" is skipped; values such as "0.0" or an
                            // empty string still get a row.
                            if (nextVal != "0")
                            {
                                var childGO =
                                    UnityEngine.Object.Instantiate(
                                        MonoSingleton<UIGame>.Instance.prefabVariableDecorator);
                                if (childGO)
                                {
                                    var thumbElement = childGO.GetComponent<UIElement>();

                                    var decorator = childGO.GetComponent<UIVariableDecorator>();
                                    if (decorator != null)
                                    {
                                        // The decorator is initialised before the element is added
                                        // to the panel; an element without a decorator is still
                                        // added.
                                        decorator.Initialise(vd);
                                    }

                                    if (thumbElement)
                                    {
                                        stackPanelInfo.AddChild(thumbElement);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var footer = this.gameObject.FindInChildren<UIStackPanel>("StackPanel:Footer");
            if (footer)
            {
                var alertMessage = footer.FindInChildren<UITextBlock>("TextBlock:Alert");
                var buttonGrid = footer.FindInChildren<UIGrid>("Grid:Buttons");

                // CanUpgrade(false) decides the footer. The four cases below show an alert and
                // collapse the buttons. Every other result, including shortages of funds or
                // builders, shows the buttons and prices, and OnUpgrade handles those cases when
                // the button is pressed.
                ResourceErrorType errorResourceType = mcard.CanUpgrade(false);
                switch (errorResourceType)
                {
                case ResourceErrorType.MissingDependency:
                    if (alertMessage)
                    {
                        alertMessage.Text = def.GetMissingDependenciesAsText();
                        alertMessage.Visibility = UIElement.VisibilityType.Visible;
                    }
                    if (buttonGrid)
                    {
                        buttonGrid.Visibility = UIElement.VisibilityType.Collapsed;
                    }
                    break;
                case ResourceErrorType.InsufficientExperience:
                    if (alertMessage)
                    {
                        // The alert is formatted with the definition's commodityXP requirement
                        // value.
                        var reqValue = def.GetRequirementValue("commodityXP");
                        alertMessage.Text = string.Format(TextManager.Msg("UPGRADEDIALOG_InsufficientExperience"), reqValue);
                        alertMessage.Visibility = UIElement.VisibilityType.Visible;
                    }
                    if (buttonGrid)
                    {
                        buttonGrid.Visibility = UIElement.VisibilityType.Collapsed;
                    }
                    break;
                case ResourceErrorType.InsufficientHeroLevel:
                    if (alertMessage)
                    {
                        var reqValue = def.GetRequirementValue("heroLevel");
                        alertMessage.Text = string.Format(TextManager.Msg("UPGRADEDIALOG_InsufficientHeroLevel"), reqValue);
                        alertMessage.Visibility = UIElement.VisibilityType.Visible;
                    }
                    if (buttonGrid)
                    {
                        buttonGrid.Visibility = UIElement.VisibilityType.Collapsed;
                    }
                    break;
                case ResourceErrorType.InsufficientMission:
                    if (alertMessage)
                    {
                        alertMessage.Text = TextManager.Msg("UPGRADEDIALOG_InsufficientMission");
                        alertMessage.Visibility = UIElement.VisibilityType.Visible;
                    }
                    if (buttonGrid)
                    {
                        buttonGrid.Visibility = UIElement.VisibilityType.Collapsed;
                    }
                    break;
                default:
                    if (alertMessage)
                    {
                        alertMessage.Visibility = UIElement.VisibilityType.Collapsed;
                    }
                    if (buttonGrid)
                    {
                        buttonGrid.Visibility = UIElement.VisibilityType.Visible;
                    }

                    if (stackPanelImmediateCurrency)
                    {
                        // Adds a single currency item for the immediate price; its amount uses the
                        // n0 format, so 1500 shows as 1,500 under an English culture.
                        var currencyItem = Instantiate(MonoSingleton<UIGame>.Instance.prefabCurrencyAmountLarge);
                        if (currencyItem)
                        {
                            UIElement thumbElement = currencyItem.GetComponent<UIElement>();
                            if (thumbElement)
                            {
                                var amount = thumbElement.FindInChildren<UITextBlock>("TextBlock:Amount");

                                var immediateBuildCost = def.GetImmediateBuildCost();
                                // The purchase button receives the cost as "commodity:amount".
                                // This happens only if the currency item and its UIElement were
                                // created.
                                buttonImmediate.PopulateForCommodity(string.Format("{0}:{1}",
                                    immediateBuildCost.Commodity, immediateBuildCost.Amount), string.Empty);

                                if (amount)
                                {
                                    amount.Text = string.Format("{0:n0}", immediateBuildCost.Amount);
                                }

                                var commodity = thumbElement.FindInChildren<UIImage>("Image:Currency");
                                if (commodity)
                                {
                                    commodity.AtlasSprite = immediateBuildCost.Commodity;
                                }

                                stackPanelImmediateCurrency.AddChild(thumbElement);
                            }
                        }
                    }

                    if (stackPanelUpgradeCurrency)
                    {
                        // Adds one currency item per commodity in the build cost; each shows its
                        // amount with group separators and uses the commodity name as the sprite.
                        var buildCommodities = def.GetBuildCost();
                        foreach (var amount in buildCommodities)
                        {
                            var currencyItem =
                                
                                    Instantiate(
                                        MonoSingleton<UIGame>.Instance.prefabCurrencyAmountLarge);
                            if (currencyItem)
                            {
                                UIElement thumbElement =
                                    currencyItem.GetComponent<UIElement>();
                                if (thumbElement)
                                {
                                    var amountTextBlock = thumbElement.FindInChildren<UITextBlock>("TextBlock:Amount");
                                    if (amountTextBlock)
                                    {
                                        amountTextBlock.Text = string.Format("{0:n0}", amount.Amount);
                                    }

                                    var commodity = thumbElement.FindInChildren<UIImage>("Image:Currency");
                                    if (commodity)
                                    {
                                        commodity.AtlasSprite = amount.Commodity;
                                    }

                                    stackPanelUpgradeCurrency.AddChild(thumbElement);
                                }
                            }
                        }
                    }

                    // The time text sits inside the upgrade button and shows the buffed level-up
                    // time converted by UIGame.ConvertTimeSpan.
                    var timeTextBlock = buttonUpgrade.GetUIButton().FindInChildren<UITextBlock>("TextBlock:Time");
                    if (timeTextBlock)
                    {
                        timeTextBlock.Text = UIGame.ConvertTimeSpan(def.GetBuffedLevelUpTime(), true);
                    }

                    break;
                }
            }
        }

        // Registers the back handler for this instance; OnDestroy pops the same delegate.
        MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, false);
    }

    /// <summary>
    /// Builds the queued 3D building icon on the first Update after Awake and empties the queue, so
    /// each request is built once.
    /// </summary>
    private void Update()
    {
        if (!string.IsNullOrEmpty(queuedBuildingIconFID) && queuedBuildingIconGO != null)
        {
            // These are needed because the prefab may have been destroyed or new icon set-in and NRREs arise
            string fid = queuedBuildingIconFID;
            GameObject go = queuedBuildingIconGO;

            var buildingDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(fid);
            // The queue is cleared before UIBuildingIcon is constructed, so a failing construction
            // is not attempted again on the next frame.
            queuedBuildingIconFID = string.Empty;
            queuedBuildingIconGO = null;
            // The result is kept in buildingIcon, with the definition's model size and the fixed
            // values passed here.
            buildingIcon = new UIBuildingIcon(buildingDefinition.IconAssetKey(), go, 15f, buildingDefinition.modelSize, new Vector3(0f, -10f, 180f), true, -1);
        }
    }
 
    /// <summary>
    /// Runs when Hide's fade callback destroys the dialog; it undoes the back-button push and the
    /// three button bindings made in Awake.
    /// </summary>
    private void OnDestroy()
    {
        MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
        buttonCancel.RemoveEventHandlers();
        buttonImmediate.RemoveButtonHandlers();
        buttonUpgrade.RemoveEventHandlers();
    }

    void OnCancel(UIControl control)
    {
        Hide();
    }

    /// <summary>
    /// Passes the close button as the control, though OnCancel does not read it.
    /// </summary>
    void OnAndroidBackButton()
    {
        OnCancel(buttonCloseDialog);
    }

    /// <summary>
    /// Checks again with CanUpgrade(true), compares the immediate cost with the profile's
    /// commodityGem balance, and then either opens the shop or starts ImmediateUpgrade. Hide at the
    /// end runs on every path, including a null card.
    /// </summary>
    private void OnImmediate(UIControl control)
    {
        var card = ProfileManager.Instance.FindCard(selectedCardID);
        if (card != null)
        {
            ResourceErrorType errorResourceType = card.CanUpgrade(true);
            switch (errorResourceType)
            {
            case ResourceErrorType.None:
                var def = BuildingCardDefinition.Definition(card);
                if (def != null)
                {
                    int gemCost = def.GetImmediateBuildCost().Amount;
                    // With a cost of 50 and 30 gems, missingGems = 20 and the shop opens; with 50
                    // gems it is 0 and the upgrade goes ahead.
                    int missingGems = gemCost - ProfileManager.Instance.Commodity("commodityGem");
                    if (missingGems > 0)
                    {
                        ModalShopDialog.InvokeAsync(false);
                        // This break leaves the switch, so Hide below still runs after the shop
                        // opens.
                        break;
                    }

                    ImmediateUpgrade();
                }
                break;

            case ResourceErrorType.InsufficientFunds:
                ModalShopDialog.InvokeAsync(false);
                break;

            default:
                Debug.Log("CAN'T UPGRADE : " + errorResourceType);
                break;
            }
        }

        Hide();
    }

    void OnImmediatePrePrompt(UIControl control)
    {
        Hide();    
    }

    void OnImmediateCancelled(UIControl control)
    {
        // If the fade-out has already destroyed the instance, Show creates a new one whose Awake
        // reads the context panel's current selection.
        Show();    
    }

    /// <summary>
    /// Checks again with CanUpgrade(false) and dispatches on the result. Hide at the end runs for
    /// every path; on the builders path the Hide with a callback runs first, and this later call is
    /// ignored because hiding is already true.
    /// </summary>
    void OnUpgrade(UIControl control)
    {
        var card = ProfileManager.Instance.FindCard(selectedCardID);
        if (card != null)
        {
            ResourceErrorType errorResourceType = card.CanUpgrade(false);
            switch (errorResourceType)
            {
            case ResourceErrorType.None:
                ProcessUpgrade(null);
                break;
            case ResourceErrorType.InsufficientFunds:
                var def = BuildingCardDefinition.Definition(card);
                if (def != null)
                {
                    var purchaseResource = ModalPurchaseResourceDialog.FetchDialog();
                    if (purchaseResource != null)
                    {
                        var cost = def.GetBuildCost();

                        // For a cost of 1000 commodityGold with 600 in the profile, missingFunds =
                        // 400 and errorList gets "commodityGold:400". hardCurrency then grows by
                        // GoldToHard(400); commodities other than gold, oil and elixir are listed
                        // but add no gems.
                        var errorList = new List<string>();
                        int hardCurrency = 0;
                        foreach (CommodityAmount c in cost)
                        {
                            var missingFunds = Mathf.Max(0, c.Amount - ProfileManager.Instance.Commodity(c.Commodity));
                            if (missingFunds > 0)
                            {
                                errorList.Add(string.Format("{0}:{1}", c.Commodity, missingFunds));
                                switch (c.Commodity)
                                {
                                    case "commodityGold":
                                        hardCurrency += MetaConstsManager.GoldToHard(missingFunds);
                                        break;
                                    case "commodityOil":
                                        hardCurrency += MetaConstsManager.OilToHard(missingFunds);
                                        break;
                                    case "commodityElixir":
                                        hardCurrency += MetaConstsManager.ElixirToHard(missingFunds);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        // A completed purchase runs ProcessUpgrade, and closing the purchase
                        // dialog runs OnCancel, which calls Hide.
                        purchaseResource.SetActionHandler(ProcessUpgrade, true);
                        purchaseResource.SetCloseHandler(OnCancel, true);

                        // The total gem price for all shortfalls is passed as "commodityGem:N".
                        purchaseResource.InvokeDialog(errorList, string.Format("commodityGem:{0}", hardCurrency));
                    }
                }
                break;

            case ResourceErrorType.InsufficientBuilders:
                Hide(delegate()
                {
                    // Once this dialog is gone, the builders dialog's callback calls OnUpgrade
                    // again with the same control, which repeats all the checks.
                    UIBuildersDialog.Show(true, unused => OnUpgrade(control), null);
                });
                break;

            default:
                Debug.Log("CAN'T UPGRADE : " + errorResourceType);
                break;
            }
        }

        Hide();
    }

    /// <summary>
    /// SelectedCard is read now and passed in. The coroutine runs on MenuController, so it
    /// continues after Hide destroys this object.
    /// </summary>
    void ImmediateUpgrade()
    {
        UIHelper.ShowServerWaitDialog(0.5f);
        MonoSingleton<MenuController>.Instance.StartCoroutine(ImmediateUpgrade_Async(SelectedCard));
    }

    /// <summary>
    /// Sends an immediate level-up request, waits for the server callback, rebuilds the building on
    /// its grid cell and refreshes the panels. Each exit path shown dismisses the wait dialog
    /// opened in ImmediateUpgrade.
    /// </summary>
    IEnumerator ImmediateUpgrade_Async(MetaCard selectedCard)
    {
        if (selectedCard != null)
        {
            // GridLocation takes GridY first and GridX second, the same order ProcessUpgrade uses.
            var gridLocation = new GridLocation(selectedCard.GridY, selectedCard.GridX);
            var gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(gridLocation);
            if (gridCell != null)
            {
                // The gem sound is posted before the request is sent, so it plays even when the
                // server reports an error.
                Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gems", gridCell.gameObject);

                bool completed = false;
                bool errorOccured = false;

                MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(selectedCard.IID, 1, true, (error) =>
                {
                    completed = true;
                    errorOccured = error;
                });

                // Polls once per frame until the RequestLevelUp callback sets completed; the
                // callback's error flag is copied into errorOccured.
                while (!completed) { yield return null; }

                if (errorOccured)
                {
                    UIHelper.DismissServerWaitDialog();
                    ServerErrorHandler.ProcessServerError();
                    yield break;
                }

                // Waits for the grid cell to rebuild its building from the editor island cards,
                // because the XP step below reads the new BuildingObj.
                yield return MonoSingleton<MenuController>.Instance.StartCoroutine(
                    gridCell.CreateBuilding_Async(MonoSingletonAuto<MapEditorManager>.Instance
                        .EditorIslandCards(true)));

                // Provide the freebie XP
                if (gridCell.BuildingObj)
                {
                    ResourceItem resourceItem = gridCell.BuildingObj.GetComponent<ResourceItem>();
                    if (resourceItem != null)
                    {
                        // The rebuilt building is set to offer 10 commodityXP for collection.
                        resourceItem.SetCollectionAmount(10);
                        resourceItem.SetCollectionCommodity("commodityXP");
                        resourceItem.SetMode(ResourceItem.Mode.CollectXP);
                    }
                }

                BuildingCardDefinition upgradedDefinition =
                    MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(
                        selectedCard.FID);
                // Home-base buildings also refresh the build notification manager; every
                // successful path refreshes the context panel.
                if (upgradedDefinition != null &&
                    upgradedDefinition.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase)
                {
                    MonoSingletonAuto<UIBuildNotificationManager>.Instance.Refresh();
                }

                MonoSingleton<UIContextPanel>.Instance.Refresh();
                UIHelper.DismissServerWaitDialog();
            }
            else
            {
                UIHelper.DismissServerWaitDialog();
            }
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
        }
    }

    /// <summary>
    /// Used directly for a plain upgrade and as the purchase dialog's action handler; the control
    /// argument is not read. It sends a non-immediate level-up for selectedCardID and, on success,
    /// puts the building's ResourceItem into Upgrading mode and posts the construction sound.
    /// </summary>
    private void ProcessUpgrade(UIControl control)
    {
        UIHelper.ShowServerWaitDialog(-1f);
        MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(selectedCardID, 1, false, (bool error) =>
            { 
                if (!error)
                {
                    var selectedCard = SelectedCard;
                    if (selectedCard != null)
                    {
                        var gridLocation = new GridLocation(selectedCard.GridY, selectedCard.GridX);
                        var gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(gridLocation);
                        if (gridCell != null)
                        {
                            // Fabric sound event and notify construction started
                            var go = gridCell.BuildingObj;
                            if (go != null)
                            {
                                ResourceItem resourceItem = go.GetComponent<ResourceItem>();
                                if (resourceItem != null)
                                {
                                    resourceItem.SetMode(ResourceItem.Mode.Upgrading);
                                }
                                Fabric.EventManager.Instance.PostEvent("Hud/Structure/Begin_Construction", go);
                            }
                        }

                        MonoSingleton<UIContextPanel>.Instance.Refresh();
                    }

                    UIHelper.DismissServerWaitDialog();
                    // The tutorial arrow is updated only on success; on error the server error
                    // handler takes over after the wait dialog closes.
                    MenuMode_MainMenu.UpdateTutorialArrow();
                }
                else
                {
                    UIHelper.DismissServerWaitDialog();
                    ServerErrorHandler.ProcessServerError();
                }
            }
        );
    }
}
