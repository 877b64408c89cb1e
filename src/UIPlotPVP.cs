/*
 * Drives the PvP island plot, which is either locked behind a purchase or unlocked. Bind shows the
 * locked or unlocked grid and timeline range depending on whether the profile owns the
 * attributePVPUnlock_1 card, and shows the unlock price while locked. Releasing the plot either
 * opens the PvP enemy mission or, after tutorial gating, prompts for the unlock purchase.
 * OnPurchaseUnlockPVP sends that purchase and switches the plot to unlocked on success.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class UIPlotPVP : UIPlotBase
{
    private UIButton iconButton;

    private UITextBlock textBlockPrice;

    private UIGrid gridPVPLocked;
    private UIGrid gridPVPUnlocked;
    private ZALVATIA.TimelineController carrierTimelineController;

    public UIPlotPVP()
    {
    }

    public override void Bind(ArchGrid grid)
    {
        base.Bind(grid, MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotPVP);

        plotTypeString = "PVPSingleIsland";

        iconButton = Helper.FindInChildren<UIButton>(this, "IconButton");
        textBlockPrice = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Price");
        gridPVPLocked = Helper.FindInChildren<UIGrid>(this, "PVPLocked");
        gridPVPUnlocked = Helper.FindInChildren<UIGrid>(this, "PVPUnlocked");

        // The timeline on the same GameObject; it plays the Locked, Unlocked and Unlocking ranges.
        carrierTimelineController = GetComponent<ZALVATIA.TimelineController>();

        // Both grids are hidden first so that exactly one is shown by the branch below.
        gridPVPLocked.gameObject.SetActive(false);
        gridPVPUnlocked.gameObject.SetActive(false);

        // Owning this card means PvP is unlocked; a null result means it is still locked.
        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard("attributePVPUnlock_1");

        if (card == null)
        {
            List<PurchaseItem> itemsList = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID("attributePVPUnlock_1");
            string price = itemsList[0].Commodity();
            // The token after the first ':' in the first item's commodity string must parse as an
            // integer; that number is shown as the price.
            string[] tokenPair = price.Split(new char[] { ':' });
            textBlockPrice.Text = MenuMode_Helpers.FormatNumber(int.Parse(tokenPair[1]));
            gridPVPLocked.gameObject.SetActive(true);
            carrierTimelineController.PlayRange("Locked", false);
        }
        else
        {
            gridPVPUnlocked.gameObject.SetActive(true);
            carrierTimelineController.PlayRange("Unlocked", false);
        }

        buttonBaseHeight = 1f;

        iconButton.enabled = true;
    }

    public override void OnClick()
    {
        base.OnClick();
        Fabric.EventManager.Instance.PostEvent("Hud/Select");
    }

    public override void OnRelease()
    {
        base.OnRelease();

        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard("attributePVPUnlock_1");

        if (card == null)
        {
            if (!MonoSingletonAuto<TutorialEventManager>.Instance.IsCompleteEither("enterName"))
            {
                // Make sure player enters name prior to entering PvP mode
                TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_NoPVPUntilEnterName", null, 0.5f);
                return;
            }

            // FTUE - remove arrows, etc.
            if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.PVPShip)
            {
                // When the PvP tutorial arrow is active it is removed and the flow continues to
                // the purchase prompt; otherwise an unfinished pvpShip step shows its popup and
                // stops here.
                UITutorialArrow.Remove();
                UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
            }
            else if (!MonoSingletonAuto<TutorialEventManager>.Instance.IsComplete("pvpShip"))
            {
                bool didShowPopup = TutorialDialog.DoPVPShip(true);
                if (didShowPopup)
                    MenuMode_Archipelago.UpdateTutorialArrow(true);
                return;
            }

            // Unlocking PvP for the player.
            List<PurchaseItem> itemsList = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID("attributePVPUnlock_1");

            // prevent modal from bugging out
            ModalPurchasePromptDialog purchasePromptDialog = ModalPurchasePromptDialog.FetchDialog();
            if (purchasePromptDialog != null)
            {
                // The purchase starts only when the player confirms the prompt, through
                // OnPurchaseUnlockPVP.
                purchasePromptDialog.SetActionHandler(new System.Action<UIControl>(OnPurchaseUnlockPVP));
                purchasePromptDialog.SetCloseHandler(null);
                purchasePromptDialog.InvokeDialogForCommodity(TextManager.Msg("PVP_Unlock_Title"), TextManager.Msg("PVP_Unlock_Prompt"), itemsList[0].Commodity(), TextManager.Msg("PVP_Unlock_ButtonTitle"));
            }
        }
        else
        {
            // PvP is already unlocked, so this opens the popup for the PvP enemy mission.
            ModalMissionPopupDialog.InvokeAsync(MetaConstsManager.metaConsts.missionUID_pvpEnemy);
        }
    }

    private void OnPurchaseUnlockPVP(UIControl uiControl)
    {
        // The wait dialog stays up until the server callback, which dismisses it on both success
        // and error.
        UIHelper.ShowServerWaitDialog();

        List<PurchaseItem> itemsList = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID("attributePVPUnlock_1");

        MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(itemsList[0].id, delegate (bool error)
        {
            if (!error)
            {
                UIHelper.DismissServerWaitDialog();
                gridPVPLocked.gameObject.SetActive(false);
                gridPVPUnlocked.gameObject.SetActive(true);
                // Plays the Unlocking range rather than Unlocked, so the plot animates from its
                // locked state.
                carrierTimelineController.PlayRange("Unlocking", false);
                Fabric.EventManager.Instance.PostEvent("Hud/PvP_Unlock");
                int purchaseStatID = 492;
                MonoSingletonAuto<ResourceManager>.Instance.EnableStats(purchaseStatID);

                TutorialDialog.DoPVPShipUnlocked();
            }
            else
            {
                UIHelper.DismissServerWaitDialog();
                // Just going to push the dialog if I can.
                ServerErrorHandler.ProcessServerError();
            }
        });
    }
}
