/*
 * Shows a modal dialog that offers the player another builder. When builders are short and none
 * can be bought, it shows a purchase prompt to finish the cheapest building under construction
 * instead. The static Show and Hide calls share one dialog object: Show creates it from a prefab
 * when needed, and Hide destroys it once the fade-out finishes. The static hiding flag tells a
 * pending fade-out whether a later Show has taken the dialog back. The static insufficientBuilders
 * flag is set before the prefab is instantiated because the component's Awake reads it to choose
 * the texts. The purchase button sends a start or level-up request to the server and, only on
 * success, hides the dialog and calls the stored purchase callback.
 */
using ZALVATIA;
using UnityEngine;
using System;

public class UIBuildersDialog : MonoBehaviour
{
    XUIButton       buttonCancel   = new XUIButton();
    XUIPurchaseButton buttonPurchase = new XUIPurchaseButton();
    UIButton        uiButtonBackground;

    /// <summary>
    /// The single shared dialog instance; null until Show instantiates the prefab, and null again
    /// after the fade-out started by Hide destroys it.
    /// </summary>
    static GameObject dialog = null;

    /// <summary>
    /// Callbacks stored through SetActionHandler; the dialog's own handlers invoke them with null
    /// rather than the clicked control.
    /// </summary>
    System.Action<UIControl> onPurchase = null;
    System.Action<UIControl> onCancel = null;

    /// <summary>
    /// Copied from Show before instantiation so Awake can pick the texts; Awake runs once per
    /// instance, so a dialog that already exists keeps the texts it was created with.
    /// </summary>
    static bool insufficientBuilders  = false;
    /// <summary>
    /// Set by Hide and cleared by Show; it turns repeated Hide calls into no-ops and lets the
    /// fade-out callback skip destroying a dialog that Show reopened meanwhile.
    /// </summary>
    static bool hiding                = false;

    public static void Show(bool _insufficientBuilders, System.Action<UIControl> onPurchase = null, System.Action<UIControl> onCancel = null)
    {
        if (_insufficientBuilders)
        {
            // no more builders can be bought, so offer to finish the cheapest construction instead
            AttributeCardDefinition card = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(AttributeCardDefinition.GetCurrentFID("attributeBuilders"));
            // The first level-up cost names the commodity used to buy the next builder; an empty
            // value means no further builder can be bought.
            string levelUpCommodity = (card != null && card.levelUpCost != null) ? card.levelUpCost[0] : string.Empty;
            if (string.IsNullOrEmpty(levelUpCommodity))
            {
                MetaCard[] buildingCards = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
                if (buildingCards != null)
                {
                    MetaCard cardToFinish = null;
                    int finishCost = 0;
                    // Picks the lowest finish cost among buildings under construction; the strict
                    // comparison keeps the earlier card on ties, so costs 30, 12, 12 select the
                    // second card.
                    foreach (MetaCard buildingCard in buildingCards)
                    {
                        TimeSpan remaining;
                        if (buildingCard.UnderConstruction(out remaining))
                        {
                            int cost = buildingCard.GetFinishCost();
                            if (cardToFinish == null || cost < finishCost)
                            {
                                cardToFinish = buildingCard;
                                finishCost = cost;
                            }
                        }
                    }

                    if (cardToFinish != null)
                    {
                        ModalPurchasePromptDialog prompt = ModalPurchasePromptDialog.FetchDialog();
                        if (prompt != null)
                        {
                            // On confirmation, asks the server to finish that building's level-up;
                            // the wait dialog is dismissed on both outcomes, and the caller's
                            // purchase callback runs only on success.
                            prompt.SetActionHandler((UIControl uiControl) =>
                                {
                                    UIHelper.ShowServerWaitDialog();
                                    MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(cardToFinish.IID, (bool errorOccurred) =>
                                        {
                                            if (!errorOccurred)
                                            {
                                                UIHelper.DismissServerWaitDialog();
                                                if (onPurchase != null)
                                                    onPurchase(uiControl);
                                            }
                                            else
                                            {
                                                UIHelper.DismissServerWaitDialog();
                                                ServerErrorHandler.ProcessServerError();
                                            }
                                        }
                                    );
                                }, true);
                            prompt.SetCloseHandler((UIControl uiControl) =>
                                {
                                    if (onCancel != null)
                                        onCancel(uiControl);
                                }, true);

                            string info = TextManager.Msg("BUILDERSDIALOG_Insufficient_FinishActive");
                            info = info.Replace("<VALUE>", TextManager.Msg(BuildingCardDefinition.Definition(cardToFinish).name));
                            // The price is passed as a commodity string built from the gem
                            // commodity and the finish cost, so a cost of 12 yields
                            // commodityGem:12.
                            prompt.InvokeDialogForCommodity(TextManager.Msg("BUILDERSDIALOG_Insufficient_Title"), info, string.Format("commodityGem:{0}", finishCost), string.Empty);
                            // Returning here skips the builders dialog entirely; if no building is
                            // under construction or no prompt could be fetched, execution falls
                            // through and shows the regular dialog.
                            return;
                        }
                    }
                }
            }
        }

        insufficientBuilders = _insufficientBuilders;

        if (!dialog)
            dialog = GameObject.Instantiate(MonoSingleton<UIGame>.Instance.prefabDialogBuilders);
        if (dialog)
        {
            dialog.SetActive(true);
            UIBuildersDialog script = dialog.GetComponentInChildren<UIBuildersDialog>();
            // The callbacks are replaced on every Show, so the latest caller's handlers apply even
            // when the existing dialog is reused.
            if (script)
                script.SetActionHandler(onPurchase, onCancel);

            // make the background fade in
            UIBorder background = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
            if (background)
            {
                UIFader fader = Helper.GetOrAddComponent<UIFader>(background);
                if (fader)
                {
                    fader.SetMode(UIFader.Mode.UISingle);
                    // The background fades from 0 to 1 over 0.5 seconds with no delay, slower than
                    // the 0.15-second fade and scale of the dialog panel below.
                    fader.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.5f, 0f);
                }
            }

            // make the dialog fade and scale in
            UIGrid dialogElement = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
            if (dialogElement != null)
            {
                UIFader fader = Helper.GetOrAddComponent<UIFader>(dialogElement);
                if (fader)
                    fader.BeginFade(EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, 0.15f, 0f);

                UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(dialogElement);
                if (scaler)
                    scaler.BeginScaleIn(0.15f, 0f);
            }
            // Clearing the flag after starting the fade-in makes a fade-out callback still pending
            // from an earlier Hide return without destroying the dialog.
            hiding = false;
        }
    }

    public static void Hide()
    {
        if (dialog && !hiding)
        {
            // make the background fade out
            UIBorder background = Helper.FindInChildren<UIBorder>(dialog, "Border:BGTrans");
            if (background)
            {
                UIFader fader = Helper.GetOrAddComponent<UIFader>(background);
                if (fader)
                {
                    fader.SetMode(UIFader.Mode.UISingle);
                    // Destruction is tied to the background fade, which at 0.5 seconds is the
                    // longest animation, so the panel's 0.15-second fade and scale have finished
                    // by then.
                    fader.OnComplete(delegate
                    {
                        if (!hiding)
                            return;
                        dialog.SetActive(false);
                        GameObject.Destroy(dialog);
                        dialog = null;
                    });
                    fader.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.5f, 0f);
                }
            }

            // make the dialog fade and scale out
            UIGrid dialogElement = Helper.FindInChildren<UIGrid>(dialog, "Grid:Dialog");
            if (dialogElement != null)
            {
                UIFader fader = Helper.GetOrAddComponent<UIFader>(dialogElement);
                if (fader)
                    fader.BeginFade(EasingFunctions.EaseType.CubicEaseIn, 1f, 0f, 0.15f, 0f);

                UIScaler scaler = Helper.GetOrAddComponent<UIScaler>(dialogElement);
                if (scaler)
                    scaler.BeginScaleOut(0.15f, 0f);
            }

            // Once the player owns more than one builder, the second-builder tutorial step is
            // consumed and the tutorial is launched in place of the main menu mode.
            if (MonoSingletonAuto<ProfileManager>.Instance.NumBuilders() > 1)
            {
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume("secondBuilder_1");
                UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
            }
            MenuMode_MainMenu.UpdateTutorialArrow();
            hiding = true;
        }
    }

    /// <summary>
    /// Returns false while the dialog's fader reports fading out or the first scaler found in its
    /// children reports scaling out, so an active dialog that is closing counts as hidden.
    /// </summary>
    public static bool IsShowing()
    {
        if (dialog && dialog.activeInHierarchy)
        {
            UIFader fader = Helper.GetOrAddComponent<UIFader>(dialog);
            if (fader != null && fader.IsFadingOut())
                return false;

            UIScaler scaler = dialog.GetComponentInChildren<UIScaler>();
            if (scaler != null && scaler.IsScalingOut())
                return false;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null when no dialog exists.
    /// </summary>
    public static UIButton GetPurchaseButton()
    {
        if (dialog)
        {
            UIBuildersDialog comp = dialog.GetComponent<UIBuildersDialog>();
            return comp.buttonPurchase.GetButton().GetUIButton();
        }
        return null;
    }

    /// <summary>
    /// Called by Show on every display; OnCancel and OnPurchase read these fields later.
    /// </summary>
    public void SetActionHandler(System.Action<UIControl> _onPurchase, System.Action<UIControl> _onCancel)
    {
        onPurchase = _onPurchase;
        onCancel = _onCancel;
    }

	// UNITY CALLBACKS

	void Awake() 
    {
        // Initialise all prefab views
        ZALVATIA.PrefabLink[] views = gameObject.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
        foreach (ZALVATIA.PrefabLink view in views)
        {
            view.Awake();
        }

        // Set up buttons
        AttributeCardDefinition card = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(AttributeCardDefinition.GetCurrentFID("attributeBuilders"));
        // Same lookup as in Show: an empty commodity means the builder count is at its maximum,
        // which collapses the purchase button and replaces the info text below.
        string levelUpCommodity = (card != null && card.levelUpCost != null) ? card.levelUpCost[0] : string.Empty;

        uiButtonBackground = Helper.FindInChildren<UIButton>(gameObject, "Button:Background");
        // Clearing the events first leaves OnCancel as the only click handler on the background.
        uiButtonBackground.ResetAllEvents();
        uiButtonBackground.onClickEvent += OnCancel;

        buttonCancel.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Cancel"), OnCancel);
        buttonCancel.InstallEventHandlers();

        buttonPurchase.Bind(Helper.FindInChildren<UIButton>(gameObject, "UI Purchase Button"), OnPurchase);
        buttonPurchase.AddButtonHandlers();

        if (string.IsNullOrEmpty(levelUpCommodity))
            buttonPurchase.SetVisibility(UIElement.VisibilityType.Collapsed);
        else
        {
            buttonPurchase.SetVisibility(UIElement.VisibilityType.Visible);
            buttonPurchase.PopulateForCommodity(levelUpCommodity);
        }

        // Set up text elements
        UITextBlock title = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Title");
        UITextBlock info = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Info");

        if (title && info)
        {
            if (insufficientBuilders)
            {
                title.Text = TextManager.Msg("BUILDERSDIALOG_Insufficient_Title");
                info.Text = TextManager.Msg("BUILDERSDIALOG_Insufficient_Info");
            }
            else
            {
                title.Text = TextManager.Msg("BUILDERSDIALOG_Title");
                info.Text = TextManager.Msg("BUILDERSDIALOG_Info");
            }

            // This check runs after the title and info are chosen, so the maximum message replaces
            // either info text while the chosen title stays.
            if (string.IsNullOrEmpty(levelUpCommodity))
            {
                info.Text = TextManager.Msg("BUILDERSDIALOG_Maximum_Info");
            }
        }

        UITextBlock barLabel = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Builders");
        UIImage barProgress = Helper.FindInChildren<UIImage>(gameObject, "Image:Builder Bar");
        if (barLabel != null || barProgress != null)
        {
            int currAmount = 0;
            int currCapacity = 0;
            // Fills the current builder amount and capacity; for 2 of 5 the label reads 2/5 and
            // the bar fills to 0.4, while a capacity of 0 leaves the bar empty.
            AttributeCardDefinition.GetModValues("attributeBuilders", ref currAmount, ref currCapacity);

            if (barLabel != null)
            {
                barLabel.Text = string.Format("{0}/{1}", currAmount, currCapacity);
            }

            if (barProgress != null)
            {
                barProgress.FillAmount = currCapacity > 0 ? currAmount / (float)currCapacity : 0f;
            }
        }

        // Pushed here and popped in OnDestroy, so the back button routes to cancel only while this
        // dialog instance exists.
        MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, false);
	}

    void OnDestroy()
    {
        MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
        uiButtonBackground.ResetAllEvents();
        buttonCancel.RemoveEventHandlers();
        buttonPurchase.RemoveButtonHandlers();
    }

    void OnCancel(UIControl control)
    {
        // Hides before notifying, so the callback runs with the dialog already closing; it
        // receives null rather than the clicked control.
        Hide();
        if (onCancel != null)
            onCancel(null);
        MenuMode_MainMenu.UpdateTutorialArrow();
    }

    void OnAndroidBackButton()
    {
        // The back button behaves exactly like the cancel button.
        OnCancel(buttonCancel.GetUIButton());
    }

    void OnPurchase(UIControl control)
    {
        // notify the server
        UIHelper.ShowServerWaitDialog();
        // Without a builders card, the first purchase must create it through a start-building
        // request; otherwise the existing card is levelled up by one.
        MetaCard card = AttributeCardDefinition.GetCard("attributeBuilders");
        if (card == null)
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestStartBuilding("attributeBuilders", 0, 0, 0, (bool errorOccurred) =>
                {
                    if (!errorOccurred)
                    {
                        UIHelper.DismissServerWaitDialog();
                        // The dialog is hidden only on success; on error it stays open and only
                        // the server error handling runs.
                        Hide();
                        if (onPurchase != null)
                            onPurchase(null);
                    }
                    else
                    {
                        UIHelper.DismissServerWaitDialog();
                        ServerErrorHandler.ProcessServerError();
                    }
                }
            );
        }
        else
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(card.IID, 1, true, (bool errorOccurred) =>
                {
                    if (!errorOccurred)
                    {
                        UIHelper.DismissServerWaitDialog();
                        Hide();
                        if (onPurchase != null)
                            onPurchase(null);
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

}
