/*
 * Drives one barrack row of the squad builder menu: it instantiates a panel prefab, binds its four
 * card slots and three buttons, and mirrors a barrack card's assigned squad members into those
 * slots. Populate is the entry point after Create; it fills the title and rank, builds the
 * squadMembers list, chooses an ActionMode in PopulateActionButton and then draws the slots in
 * PopulateCards, which reads that mode to pick slot highlights. Update keeps the row live: it
 * re-validates members when ProfileManager.CardsVersion moves, counts down the restore cooldown
 * and pulses the warning borders. Picker edits are written to squadMembers, redrawn and then sent
 * to the server by the BakeChanges coroutine, while purchases and restores repopulate the row from
 * the profile once the server replies.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Create has to run before Populate, because Populate writes straight into the text blocks, grids
/// and slots that Create looks up in the prefab.
/// </summary>
public sealed class XUISquadBarrackItem
{
    /// <summary>
    /// A null barrackCard marks a barrack the player does not own yet: Populate then shows locked
    /// slots, and PopulateActionButton offers an unlock purchase or a locked label instead of play.
    /// </summary>
    MetaCard barrackCard = null;
    /// <summary>
    /// Read unconditionally by Populate, PopulateCards and GetMaxRank, so it must be non-null
    /// whether or not barrackCard is.
    /// </summary>
    BarrackCardDefinition barrackCardDef = null;
    /// <summary>
    /// May be null; every requirement check then treats the squad as meeting requirements.
    /// </summary>
    SquadRequirementSet requirementSet = null;
    /// <summary>
    /// Only used by GetTimeUntilCool, where a match with the pvp base test mission UID makes the
    /// cooldown count as zero.
    /// </summary>
    string missionUID = string.Empty;
    /// <summary>
    /// When null, an owned barrack gets no action button at all, and Play mode cannot fire.
    /// </summary>
    Action<MetaID> onPlayDelegate = null;

    /// <summary>
    /// The mode picked by PopulateActionButton decides both what OnClickAction does and which red
    /// slot border PopulateCards may show.
    /// </summary>
    enum ActionMode
    {
        None,
        Play,
        Restore,
        Unlock,
        MaxRankExceeded,
        RequirementNotMet,
    }

    /// <summary>
    /// Widgets for one of the four card slots. The force-remove and requirement borders are each
    /// looked up twice: as a UIElement to toggle visibility and as a UIBorder so Update can
    /// recolour them.
    /// </summary>
    sealed class UICardSlot
    {        
        public UIElement uiRoot = null;
        public XUIMiniSquadCard card = null;
        public UIElement uiGoldSquare = null;
        public UIElement uiForceRemove = null;
        public UIBorder uiBorderForceRemove = null;
        public UIElement uiRequirementNotMet = null;
        public UIBorder uiBorderRequirementNotMet = null;
    }
    /// <summary>
    /// Sized to match the prefab children named "Grid: Card 0" to "Grid: Card 3"; Create fills
    /// every entry.
    /// </summary>
    UICardSlot[] uiCardList = new UICardSlot[4];
    
    /// <summary>
    /// Snapshot of ProfileManager.CardsVersion; Update compares against it to notice profile card
    /// changes without rescanning every frame.
    /// </summary>
    int cardsVersion = 0;
    /// <summary>
    /// Also read by PopulateCards, so it has to be set before the slots are drawn.
    /// </summary>
    ActionMode actionMode = ActionMode.None;

    /// <summary>
    /// One entry per squad slot of the barrack, MetaID.None for an empty slot, or null when no
    /// barrack card is owned. It holds local edits that BakeChanges pushes to the server.
    /// </summary>
    List<MetaID> squadMembers = null;

    XUIPurchaseButton buttonAction = new XUIPurchaseButton();
    XUIButton buttonLevelUp = new XUIButton();
    XUIButton buttonStats = new XUIButton();
    /// <summary>
    /// Set only when PopulateActionButton picks Unlock; OnClickAction buys this item.
    /// </summary>
    PurchaseItem unlockPurchaseItem = null;

    GameObject goPanel = null;

    GameObject goMaxRank = null;
    GameObject goDisabledRank = null;
    UIGrid uiGridStats = null;
    UIImage uiImageRankStar = null;
    UITextBlock uiTextBlockName = null;
    UITextBlock uiTextBlockMaxRank = null;
    UITextBlock uiTextBlockBonus = null;
    /// <summary>
    /// Opaque white, reapplied on every Populate after the level-up button text is changed.
    /// </summary>
    static readonly Color colourLevelUpButtonText = new Color32(0xFF, 0xFF, 0xFF, 0xFF);


    public MetaID trackIID; // /TRACKING/

    /// <summary>
    /// Returns false only when the prefab instantiation yields null. Every child lookup assumes the
    /// prefab contains the named children; the slot loop dereferences them without checks.
    /// </summary>
    public bool Create(UIElement uiParent)
    {
        goPanel = GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabSquadBuilderItem);
        if (goPanel == null)
        {
            return false;
        }

        // The panel is parented first and its scale reset to one at the end, so the row keeps the
        // prefab's size under the new parent.
        uiParent.AddChild(goPanel.GetComponent<UIElement>());

        goMaxRank = Helper.FindInChildren(goPanel, "Grid: Max Rank");
        goDisabledRank = Helper.FindInChildren(goPanel, "Grid: Disabled Rank");
        uiGridStats = Helper.FindInChildren<UIGrid>(goPanel, "Grid: Stats");
        uiImageRankStar = Helper.FindInChildren<UIImage>(goPanel, "Image: Rank Star");
        uiTextBlockName = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Name");
        uiTextBlockMaxRank = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Max Rank");
        uiTextBlockBonus = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Bonus");

        for (int i = 0; i < uiCardList.Length; ++i)
        {
            // Slot names are built from the index, so slot i binds to "Grid: Card i".
            GameObject goGridCard = Helper.FindInChildren(goPanel, "Grid: Card " + i);

            UICardSlot uiCardSlot = new UICardSlot();
            uiCardSlot.uiRoot = goGridCard.GetComponent<UIElement>();

            XUIMiniSquadCard uiMiniSquadCard = new XUIMiniSquadCard();
            uiMiniSquadCard.Bind(Helper.FindInChildren(goGridCard, "UI Small Squad Card"), true);

            // The slot index travels on the button so the shared OnClickCard(UIControl) handler
            // can tell which slot was tapped.
            uiMiniSquadCard.GetButton().UserData = i;

            uiCardSlot.card = uiMiniSquadCard;
            uiCardSlot.uiGoldSquare = Helper.FindInChildren<UIElement>(goGridCard, "Border: Gold Square");
            uiCardSlot.uiForceRemove = Helper.FindInChildren<UIElement>(goGridCard, "Border: Force Remove");
            uiCardSlot.uiBorderForceRemove = Helper.FindInChildren<UIBorder>(goGridCard, "Border: Force Remove");
            uiCardSlot.uiRequirementNotMet = Helper.FindInChildren<UIElement>(goGridCard, "Border: Requirement Not Met");
            uiCardSlot.uiBorderRequirementNotMet = Helper.FindInChildren<UIBorder>(goGridCard, "Border: Requirement Not Met");

            uiCardList[i] = uiCardSlot;
        }

        // Every button routes to this class: action clicks depend on actionMode, level-up opens
        // the purchase list, stats opens the boosters dialog.
        buttonAction.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action"), OnClickAction, false, false);
        buttonLevelUp.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Level Up"), OnClickLevelUp, XUIButton.StateType.AnimateBorderColours);
        buttonStats.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Stats"), OnClickStats, XUIButton.StateType.AnimateBorderColours);

        goPanel.transform.localScale = Vector3.one;
        return true;
    }

    /// <summary>
    /// Can be called again at any time to refresh the row; the restore, unlock, gold square and
    /// level-up callbacks all call it with fresh profile data. All per-barrack state is reset here
    /// before the widgets are rebuilt.
    /// </summary>
    public void Populate(MetaCard barrackCard, BarrackCardDefinition barrackCardDef, SquadRequirementSet requirementSet, string missionUID, Action<MetaID> onPlayDelegate)
    {
        this.barrackCard = barrackCard;
        this.barrackCardDef = barrackCardDef;
        this.requirementSet = requirementSet;
        this.missionUID = missionUID;
        this.onPlayDelegate = onPlayDelegate;

        // Taking the current version prevents the first Update from treating the fresh member list
        // as stale.
        this.cardsVersion = ProfileManager.CardsVersion;
        this.actionMode = ActionMode.None;
        this.squadMembers = null;
        this.unlockPurchaseItem = null;

        // The title is localised by base ID with the zero-based level shown one-based, so a
        // definition with level 0 displays "1" in place of <LEVEL>.
        this.uiTextBlockName.Text = TextManager.Msg(string.Format("CTITLE_{0}", this.barrackCardDef.baseID)).Replace("<LEVEL>", MenuMode_Helpers.FormatNumber(this.barrackCardDef.level + 1));
        this.uiTextBlockBonus.Text = GetBuffText(this.barrackCardDef);

        if (this.barrackCard != null)
        {
            this.goMaxRank.SetActive(true);
            this.goDisabledRank.SetActive(false);

            // A maximum rank of exactly 6 shows the rank star image with empty text; any other
            // value shows the number and hides the star.
            if (this.barrackCardDef.maximumRank == 6) // Special
            {
                this.uiTextBlockMaxRank.Text = string.Empty;
                this.uiImageRankStar.Visibility = UIElement.VisibilityType.Visible;
            }
            else
            {
                this.uiTextBlockMaxRank.Text = MenuMode_Helpers.FormatNumber(this.barrackCardDef.maximumRank);
                this.uiImageRankStar.Visibility = UIElement.VisibilityType.Hidden;
            }

            // Each slot starts empty and keeps its assigned IID only if the profile still has that
            // card. Example: squadSlots 3 with AssignedIIDs [A, B] where B is not found gives [A,
            // None, None].
            this.squadMembers = new List<MetaID>(this.barrackCardDef.squadSlots);
            for (int i = 0; i < this.barrackCardDef.squadSlots; ++i)
            {
                this.squadMembers.Add(MetaID.None); // Null/Empty slot

                if (this.barrackCard.AssignedIIDs != null && i < this.barrackCard.AssignedIIDs.Length)
                {
                    MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(this.barrackCard.AssignedIIDs[i]);
                    if (card != null)
                    {
                        this.squadMembers[i] = barrackCard.AssignedIIDs[i];
                    }
                }
            }

            // The button stays enabled whenever either upgrade path in GetCanLevelUp is open, and
            // its label switches to the max-level text otherwise.
            bool canLevelUp = GetCanLevelUp();

            this.buttonLevelUp.EnableButton(canLevelUp);
            this.buttonLevelUp.SetManagedText(canLevelUp ? "SQUAD_Builder_ItemButtonText_Upgrade" : "SQUAD_Builder_ItemButtonText_MaxLevel");
            this.buttonLevelUp.SetTextColour(colourLevelUpButtonText);

            this.uiGridStats.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            this.goMaxRank.SetActive(false);
            this.goDisabledRank.SetActive(true);

            this.buttonLevelUp.EnableButton(false);

            // Stats are collapsed rather than hidden, so the grid takes no space in the layout of
            // a locked barrack.
            this.uiGridStats.Visibility = UIElement.VisibilityType.Collapsed;
        }

        // The action button must be populated before the cards, since PopulateCards only shows a
        // red border when actionMode matches the slot's problem.
        PopulateActionButton();

        PopulateCards();

        InstallEventHandlers();

        // Runs the per-frame logic once so the cooldown text and border colours are right
        // immediately.
        this.Update(); // Force an initial update
    }

    /// <summary>
    /// Picks actionMode and configures buttonAction. Owned barracks choose between play, restore
    /// and the two blocked modes; unowned ones choose between unlock and a locked label.
    /// </summary>
    void PopulateActionButton()
    {
        this.actionMode = ActionMode.None;

        if (this.barrackCard != null)
        {
            if (this.onPlayDelegate != null)
            {
                string coolDownCost;
                // A zero TimeSpan here means no cooldown, which GetTimeUntilCool also returns when
                // the barrack has no timestamps.
                TimeSpan timeUntilCool = GetTimeUntilCool(out coolDownCost);

                // Prepare data
                var squadCards = new List<KeyValuePair<MetaCard, SquadCardDefinition>>();
                // Only members with both a profile card and a squad card definition take part in
                // the rank and requirement checks; empty or missing slots are skipped.
                foreach (var memberIID in this.squadMembers)
                {
                    MetaCard squadCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(memberIID);
                    if (squadCard != null)
                    {
                        SquadCardDefinition squadCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
                        if (squadCardDef != null)
                        {
                            squadCards.Add(new KeyValuePair<MetaCard, SquadCardDefinition>(squadCard, squadCardDef));
                        }
                    }
                }

                // Max Rank Exceed check
                bool exceedsMaximumRank = squadCards.FindIndex(x => x.Value.rank > barrackCardDef.maximumRank) >= 0;

                // Requirement check
                bool isRequirementMet = requirementSet != null ? requirementSet.GetAreMet(squadCards) : true;

                // Set mode
                if (exceedsMaximumRank)
                {
                    // Rank overflow wins over unmet requirements, which win over the cooldown: a
                    // squad with both an over-rank member and a failed requirement shows only the
                    // max-rank label.
                    this.actionMode = ActionMode.MaxRankExceeded;
                }
                else if (!isRequirementMet)
                {
                    this.actionMode = ActionMode.RequirementNotMet;
                }
                else
                {
                    // Example: a cooldown with 90 seconds left gives Restore, which Update later
                    // turns into Play once the time reaches zero.
                    this.actionMode = (timeUntilCool.TotalSeconds > 0.0) ? ActionMode.Restore : ActionMode.Play;
                }

                // Display
                switch (this.actionMode)
                {
                    case ActionMode.Play:
                        this.buttonAction.PopulateForText(TextManager.Msg("SQUAD_Builder_ItemButtonText_Play"));
                        this.buttonAction.SetVisibility(UIElement.VisibilityType.Visible);
                        // The delegate is already known to be non-null in this branch, so the
                        // button is enabled.
                        this.buttonAction.EnableButton(this.onPlayDelegate != null);
                        break;
                    case ActionMode.Restore:
                        // coolDownCost is a "commodityGem:N" string from GetTimeUntilCool, and
                        // <TIME> is replaced by the remaining time in short form.
                        this.buttonAction.PopulateForCommodity(coolDownCost, TextManager.Msg("SQUAD_Builder_ItemButtonText_Restore").Replace("<TIME>", MenuMode_Helpers.FormatTimeShort(timeUntilCool)));
                        this.buttonAction.SetVisibility(UIElement.VisibilityType.Visible);
                        this.buttonAction.EnableButton(true);
                        break;
                    case ActionMode.MaxRankExceeded:
                        this.buttonAction.PopulateForText(TextManager.Msg("SQUAD_Builder_ItemButtonText_MaxRankExceeded"));
                        this.buttonAction.SetVisibility(UIElement.VisibilityType.Visible);
                        this.buttonAction.EnableButton(false);
                        break;
                    case ActionMode.RequirementNotMet:
                        this.buttonAction.PopulateForText(TextManager.Msg("SQUAD_Builder_ItemButtonText_RequirementsNotMet"));
                        this.buttonAction.SetVisibility(UIElement.VisibilityType.Visible);
                        this.buttonAction.EnableButton(false);
                        break;
                    default:
                        this.buttonAction.SetVisibility(UIElement.VisibilityType.Collapsed);
                        this.buttonAction.EnableButton(false);
                        break;
                }
            }
            else
            {
                this.buttonAction.SetVisibility(UIElement.VisibilityType.Collapsed);
                this.buttonAction.EnableButton(false);
            }
        }
        else if (MonoSingletonAuto<TutorialEventManager>.Instance.IsComplete("squadBuilder_1"))
        {
            // Reached only after the "squadBuilder_1" tutorial event is complete; before that the
            // barrack always shows the locked label.
            List<PurchaseItem> purchaseItems = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID(this.barrackCardDef.friendlyID);
            if (purchaseItems != null && purchaseItems.Count > 0)
            {
                this.actionMode = ActionMode.Unlock;
                // Only the first purchase item and its first cost are used for the unlock price
                // and for the purchase request.
                this.unlockPurchaseItem = purchaseItems[0];

                this.buttonAction.PopulateForCommodity(purchaseItems[0].costs[0], TextManager.Msg("SQUAD_Builder_ItemButtonText_Unlock"));
                this.buttonAction.SetVisibility(UIElement.VisibilityType.Visible);
                this.buttonAction.EnableButton(true);
            }
            else
            {
                this.buttonAction.PopulateForText(TextManager.Msg("SQUAD_Builder_ItemLocked"));
                this.buttonAction.SetVisibility(UIElement.VisibilityType.Visible);
                this.buttonAction.EnableButton(false);
            }
        }
        else // Not unlocked, gated behind the squad builder tutorial
        {
            // Barracks stay locked and unpurchasable until that tutorial event completes.
            this.buttonAction.PopulateForText(TextManager.Msg("SQUAD_Builder_ItemLocked"));
            this.buttonAction.SetVisibility(UIElement.VisibilityType.Visible);
            this.buttonAction.EnableButton(false);
        }

        // Update can call back into this method, but it stores the new CardsVersion before doing
        // so, so the nested Update call does not recurse.
        this.Update(); // Force an update
    }

    /// <summary>
    /// Draws the four slots from squadMembers for an owned barrack, or as locked placeholders
    /// otherwise; slots beyond the barrack's squadSlots are collapsed.
    /// </summary>
    void PopulateCards()
    {
        if (this.barrackCard != null)
        {
            // The count fills slots from the left: slot i shows a gold square when i is below the
            // count.
            int goldSquareCount = GetGoldSquareCount();

            bool cardPresent = false;
            for (int i = 0; i < this.uiCardList.Length; ++i)
            {
                // squadMembers has squadSlots entries, so a barrack with 2 slots collapses slots 2
                // and 3.
                if (i < this.squadMembers.Count)
                {
                    bool exceedsMaximumRank = false;
                    bool isRequirementMet = true;
                    // An empty or vanished member falls to the else branch and is shown as an
                    // "add" placeholder.
                    MetaCard mc = MonoSingletonAuto<ProfileManager>.Instance.FindCard(this.squadMembers[i]);
                    if (mc != null)
                    {
                        this.uiCardList[i].card.Populate(mc, true, true, true);
                        cardPresent = true;

                        SquadCardDefinition squadCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(mc.FID);
                        if (squadCardDef != null)
                        {
                            // Max Rank Exceed check
                            if (squadCardDef.rank > this.barrackCardDef.maximumRank)
                            {
                                exceedsMaximumRank = true;
                            }

                            // Requirement check
                            if (this.requirementSet != null)
                            {
                                isRequirementMet = this.requirementSet.GetAreMet(mc, squadCardDef);
                            }
                        }
                    }
                    else
                    {
                        this.uiCardList[i].card.PopulateAsText(TextManager.Msg("MINISQUADCARD_Mystery_Add"), false);
                    }

                    // Example: a gold square count of 2 outlines slots 0 and 1, whether or not
                    // they hold a card.
                    this.uiCardList[i].uiGoldSquare.Visibility = (i < goldSquareCount) ? (UIElement.VisibilityType.Visible) : (UIElement.VisibilityType.Hidden);
                    
                    // Highlight if the rank exceeds the max rank and if action = exceedsMaximumRank
                    if (exceedsMaximumRank && this.actionMode == ActionMode.MaxRankExceeded)
                    {
                        // A member above the barrack's maximum rank gets the force-remove border
                        // only when that is the reason the squad is blocked; OnClickCard then
                        // removes it on tap instead of opening the picker.
                        this.uiCardList[i].uiForceRemove.Visibility = UIElement.VisibilityType.Visible;
                        this.uiCardList[i].uiRequirementNotMet.Visibility = UIElement.VisibilityType.Hidden;
                    }
                    // Highlight if the requirement isn't met and if action = RequirementNotMet
                    else if (!isRequirementMet && this.actionMode == ActionMode.RequirementNotMet)
                    {
                        // Requirement borders are shown only in RequirementNotMet mode, so a squad
                        // blocked by rank shows no requirement highlights.
                        this.uiCardList[i].uiForceRemove.Visibility = UIElement.VisibilityType.Hidden;
                        this.uiCardList[i].uiRequirementNotMet.Visibility = UIElement.VisibilityType.Visible;
                    }
                    else
                    {
                        this.uiCardList[i].uiForceRemove.Visibility = UIElement.VisibilityType.Hidden;
                        this.uiCardList[i].uiRequirementNotMet.Visibility = UIElement.VisibilityType.Hidden;
                    }
                    
                    this.uiCardList[i].uiRoot.Visibility = UIElement.VisibilityType.Visible;
                }
                else
                {
                    this.uiCardList[i].uiRoot.Visibility = UIElement.VisibilityType.Collapsed;
                }
            }

            // Stats can be opened only when at least one slot holds a card.
            this.buttonStats.EnableButton(cardPresent);
        }
        else
        {
            for (int i = 0; i < this.uiCardList.Length; ++i)
            {
                // Unowned barracks show squadSlots locked placeholders with every highlight
                // hidden.
                if (i < this.barrackCardDef.squadSlots)
                {
                    this.uiCardList[i].card.PopulateAsText(TextManager.Msg("MINISQUADCARD_Mystery_Locked"), false);
                    this.uiCardList[i].uiGoldSquare.Visibility = UIElement.VisibilityType.Hidden;
                    this.uiCardList[i].uiForceRemove.Visibility = UIElement.VisibilityType.Hidden;
                    this.uiCardList[i].uiRequirementNotMet.Visibility = UIElement.VisibilityType.Hidden;
                    this.uiCardList[i].uiRoot.Visibility = UIElement.VisibilityType.Visible;
                }
                else
                {
                    this.uiCardList[i].uiRoot.Visibility = UIElement.VisibilityType.Collapsed;
                }
            }
        }

        this.Update(); // Force an update
    }

    /// <summary>
    /// Called at the end of every Populate, and paired with RemoveEventHandlers so outside code can
    /// switch input on and off.
    /// </summary>
    public void InstallEventHandlers() // /TUTORIAL/
    {
        this.buttonAction.AddButtonHandlers();
        this.buttonLevelUp.InstallEventHandlers();
        this.buttonStats.InstallEventHandlers();

        for (int i = 0; i < this.uiCardList.Length; ++i)
        {
            // Taps go to OnClickCard(UIControl), which reads the slot index from the button's
            // UserData.
            this.uiCardList[i].card.EnableClick(OnClickCard, true);

            // Holding a slot for the given duration, or pressing hard, shows the card preview.
            this.uiCardList[i].card.EnabledPreviewOnLongClick(1f);
            this.uiCardList[i].card.EnabledPreviewOnPressureTouch();
        }
    }

    /// <summary>
    /// Reverses InstallEventHandlers; CleanUp calls this after cleaning up the slot cards.
    /// </summary>
    public void RemoveEventHandlers() // /TUTORIAL/
    {
        this.buttonAction.RemoveButtonHandlers();
        this.buttonLevelUp.RemoveEventHandlers();
        this.buttonStats.RemoveEventHandlers();

        for (int i = 0; i < this.uiCardList.Length; ++i)
        {
            this.uiCardList[i].card.DisableClick();
        }
    }

    /// <summary>
    /// Returns the localised skill description with each &lt;BUFFn&gt; tag replaced by
    /// buffValues[n]. Example: "Deals &lt;BUFF0&gt;% more" with buffValues [15] gives "Deals 15%
    /// more". A missing or unknown skill gives the "no bonus" text.
    /// </summary>
    string GetBuffText(BarrackCardDefinition cardDef)
    {
        SquadSkillDefinition skillDef = null;
        if (!string.IsNullOrEmpty(cardDef.skill))
        {
            skillDef = MonoSingletonAuto<SquadSkillManager>.Instance.GetSkillDef(cardDef.skill);
        }
        if (skillDef == null)
        {
            return TextManager.Msg("SQUAD_Builder_ItemBonus_None");
        }

        string skillDesc = TextManager.Msg("SKILLDESC_" + skillDef.friendlyID);

        if (skillDef.buffValues != null && skillDef.buffValues.Length > 0)
        {
            for (int j = 0; j < skillDef.buffValues.Length; ++j)
            {
                // Tags are tried for each buff index, so tags with no matching value stay in the
                // text as they are.
                string replaceTag = "<BUFF" + j + ">";
                if (skillDesc.Contains(replaceTag))
                {
                    skillDesc = skillDesc.Replace(replaceTag, skillDef.buffValues[j].ToString());
                }
            }
        }

        return skillDesc;
    }

    /// <summary>
    /// Reads the skillDeltaUI template of the definition found by the current card's baseID and
    /// extracts one icon name and one buff index from it. It then reports that buff's value at this
    /// level and at the next level; every output falls back to empty or zero when a lookup fails.
    /// </summary>
    void GetBuffDeltaInfo(BarrackCardDefinition cardDefThis, BarrackCardDefinition cardDefNext, out string buffIcon, out float buffValueThis, out float buffValueNext)
    {
        buffIcon = string.Empty;
        buffValueThis = 0f;
        buffValueNext = 0f;

        if (cardDefThis != null)
        {
            BarrackCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BarrackCardDefinition>(cardDefThis.baseID);
            if (cardDef != null)
            {
                SquadSkillDefinition skillDefThis = null;
                if (!string.IsNullOrEmpty(cardDefThis.skill))
                {
                    skillDefThis = MonoSingletonAuto<SquadSkillManager>.Instance.GetSkillDef(cardDefThis.skill);
                }

                SquadSkillDefinition skillDefNext = null;
                if (cardDefNext != null && !string.IsNullOrEmpty(cardDefNext.skill))
                {
                    skillDefNext = MonoSingletonAuto<SquadSkillManager>.Instance.GetSkillDef(cardDefNext.skill);
                }

                if (skillDefThis != null)
                {
                    // Splitting on '<' leaves one entry per tag, each still ending in '>'.
                    // Example: "<ICONstar><BUFF1>" splits into "", "ICONstar>" and "BUFF1>".
                    string[] entries = cardDef.skillDeltaUI.Split('<');
                    foreach (string entry in entries)
                    {
                        if (entry.StartsWith("BUFF"))
                        {
                            // Drops the "BUFF" prefix and the last character: "BUFF1>" has length
                            // 6, so Substring(4, 1) yields "1".
                            string indexStr = entry.Substring(4, entry.Length - 5); // 5 should be the Len of "<BUFF>" and we want to remove BUFF>
                            int index;
                            if (int.TryParse(indexStr, out index))
                            {
                                // Indexes outside the current skill's values are ignored; if
                                // several BUFF tags pass, the last one sets the outputs.
                                if (index >= 0 && index < skillDefThis.buffValues.Length)
                                {
                                    buffValueThis = skillDefThis.buffValues[index];

                                    if (skillDefNext != null && index < skillDefNext.buffValues.Length)
                                    {
                                        buffValueNext = skillDefNext.buffValues[index];
                                    }
                                    else
                                    {
                                        // With no next-level skill or no value at that index the
                                        // next value equals the current one, so the delta shown by
                                        // OnClickLevelUp is zero.
                                        buffValueNext = buffValueThis;
                                    }
                                }
                            }
                        }
                        else if (entry.StartsWith("ICON"))
                        {
                            // Same trimming as for buffs: "ICONstar>" yields "star".
                            buffIcon = entry.Substring(4, entry.Length - 5); // 5 should be the Len of "<ICON>" and we want to remove ICON>
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts slots holding a non-null, valid ID other than MetaID.None; returns 0 when no barrack
    /// card is owned.
    /// </summary>
    public int GetNumEquippedSquadMembers()
    {
        int numEquippedSquadMembers = 0;
        if (this.squadMembers != null)
        {
            foreach (MetaID memberIID in this.squadMembers)
            {
                if (memberIID != null && memberIID.Valid() && memberIID != MetaID.None)
                {
                    numEquippedSquadMembers += 1;
                }
            }
        }
        return numEquippedSquadMembers;
    }

    /// <summary>
    /// Checks the local squadMembers list, which may hold unsaved picker edits that BakeChanges has
    /// not yet pushed.
    /// </summary>
    public bool IsInBarrack(MetaID iid)
    {
        if (this.squadMembers != null)
        {
            return this.squadMembers.Contains(iid);
        }
        return false;
    }

    public int GetMaxRank()
    {
        return this.barrackCardDef.maximumRank;
    }

    /// <summary>
    /// Returns the action button whatever mode it is in, so it may be showing play, restore, unlock
    /// or a locked label.
    /// </summary>
    public UIElement GetPlayButton()
    {
        return this.buttonAction.GetButton().GetUIButton();
    }

    public BarrackCardDefinition GetBarrackCardDef()
    {
        return this.barrackCardDef;
    }

    /// <summary>
    /// Returns the card element of the lowest-indexed empty slot, or null when every slot is filled
    /// or no barrack is owned.
    /// </summary>
    public UIElement GetFirstEmptyButton()
    {
        if (this.squadMembers != null)
        {
            for (int i = 0; i < this.squadMembers.Count; ++i)
            {
                if (this.squadMembers[i] == null || !this.squadMembers[i].Valid() || this.squadMembers[i] == MetaID.None)
                {
                    if (this.uiCardList[i] != null && this.uiCardList[i].card != null)
                    {
                        return this.uiCardList[i].card.GetUIElement();
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Does three things each call: re-validates members after profile changes, updates the restore
    /// countdown, and pulses the red slot borders.
    /// </summary>
    public void Update()
    {
        if (this.cardsVersion != ProfileManager.CardsVersion)
        {
            // Stored before any repopulation, because PopulateActionButton and PopulateCards both
            // call Update again.
            this.cardsVersion = ProfileManager.CardsVersion;

            if (this.squadMembers != null)
            {
                bool hasChanged = false;
                for (int i = 0; i < this.squadMembers.Count; ++i)
                {
                    MetaCard mc = MonoSingletonAuto<ProfileManager>.Instance.FindCard(this.squadMembers[i]);
                    if (mc == null)
                    {
                        // A member that no longer exists in the profile is cleared, and the row is
                        // redrawn only if at least one slot changed.
                        this.squadMembers[i] = MetaID.None;
                        hasChanged = true;
                    }
                }

                if (hasChanged)
                {
                    PopulateActionButton();
                    PopulateCards();
                }
            }
        }

        // While restoring, the button text is rebuilt with the remaining time and gem cost each
        // call, so the countdown stays live.
        if (this.actionMode == ActionMode.Restore)
        {
            string coolDownCost;
            TimeSpan timeCool = GetTimeUntilCool(out coolDownCost);

            if (timeCool.TotalSeconds > 0.0)
            {
                this.buttonAction.PopulateForCommodity(coolDownCost, TextManager.Msg("SQUAD_Builder_ItemButtonText_Restore").Replace("<TIME>", MenuMode_Helpers.FormatTimeShort(timeCool)));
            }
            else
            {
                // Once the cooldown runs out the mode switches to Play in place; visibility is
                // kept, since Restore was already visible.
                this.actionMode = ActionMode.Play;

                this.buttonAction.PopulateForText(TextManager.Msg("SQUAD_Builder_ItemButtonText_Play"));
                this.buttonAction.EnableButton(this.onPlayDelegate != null);
            }
        }

        // Red pulsing warning for the exceed maximum rank
        for (int i = 0; i < this.uiCardList.Length; ++i)
        {
            if (this.uiCardList[i].uiForceRemove.Visibility == UIElement.VisibilityType.Visible)
            {
                // Both borders use the same pulse, so visible borders blink in step.
                float frequency = 4.0f;
                // The sine is mapped into 0 to 1 and halved, so alpha cycles between 0 and 0.5
                // about every 1.57 seconds. Example: at the sine peak alpha is 0.5, giving a byte
                // alpha of 128 after rounding.
                float periodicValue = (Mathf.Sin(Time.time * frequency) + 1.0f) * 0.5f;
                float alpha = periodicValue * 0.5f;

                this.uiCardList[i].uiBorderForceRemove.VertexColour = new Color32(0xFF, 0x00, 0x00, (byte)Mathf.RoundToInt(Mathf.Clamp01(alpha) * 255.0f));
            }

            if (this.uiCardList[i].uiRequirementNotMet.Visibility == UIElement.VisibilityType.Visible)
            {
                float frequency = 4.0f;
                float periodicValue = (Mathf.Sin(Time.time * frequency) + 1.0f) * 0.5f;
                float alpha = periodicValue * 0.5f;

                this.uiCardList[i].uiBorderRequirementNotMet.VertexColour = new Color32(0xFF, 0x00, 0x00, (byte)Mathf.RoundToInt(Mathf.Clamp01(alpha) * 255.0f));
            }
        }
    }

    /// <summary>
    /// Coroutine that sends the current squadMembers to the server for this barrack and then calls
    /// del with the error flag. With no owned barrack or member list it reports false at once
    /// without a request.
    /// </summary>
    public IEnumerator BakeChanges(Action<bool> del)
    {
        if (this.barrackCard != null && this.squadMembers != null)
        {
            UIHelper.ShowServerWaitDialog(0f);

            bool responseComplete = false;
            bool responseError = false;

            // Empty slots are sent as MetaID.None entries, so the server receives one ID per squad
            // slot in slot order.
            MonoSingletonAuto<ProfileManager>.Instance.RequestAttachIIDs(this.barrackCard.IID, this.squadMembers.ToArray(),
                (errorOccurred) =>
                {
                    responseComplete = true;
                    responseError = errorOccurred;
                }
            );
            // Yields once per frame until the response callback sets the flag; with no response
            // the coroutine keeps waiting.
            while (!responseComplete) { yield return null; }

            UIHelper.DismissServerWaitDialog();

            if (del != null)
            {
                // The wait dialog is dismissed before the callback, whether the request failed or
                // not.
                del(responseError);
            }
        }
        else if (del != null)
        {
            del(false);
        }
    }

    /// <summary>
    /// Releases each slot card and then detaches all input handlers; Create has to have run, since
    /// every slot is dereferenced.
    /// </summary>
    public void CleanUp()
    {
        for (int i = 0; i < this.uiCardList.Length; ++i)
        {
            this.uiCardList[i].card.CleanUp();
        }

        RemoveEventHandlers();
    }

    /// <summary>
    /// Lets outside code open the same picker or forced removal as a tap on slot cardIndex;
    /// out-of-range indexes do nothing.
    /// </summary>
    public void EditSquadMember(int cardIndex)
    {
        OnClickCard(cardIndex);
    }

    /// <summary>
    /// Returns the time left before the barrack is usable again, taken from its first timestamp
    /// relative to server time. The out string is "commodityGem:N", where N is the gem price for
    /// that time, or empty when nothing remains.
    /// </summary>
    TimeSpan GetTimeUntilCool(out string coolDownCost)
    {
        // Barracks without timestamps, and the pvp base test mission, always count as ready.
        if (this.barrackCard != null && this.barrackCard.TimeStamps != null && this.barrackCard.TimeStamps.Length > 0 && this.missionUID != MetaConstsManager.metaConsts.missionUID_pvpBaseTest)
        {
            TimeSpan timeUntilCool = this.barrackCard.TimeStamps[0].SpanToServer();
            if (timeUntilCool.TotalSeconds > 0.0)
            {
                coolDownCost = string.Format("commodityGem:{0}", MetaConstsManager.CoolTimeToHard(timeUntilCool).ToString());
            }
            else
            {
                coolDownCost = string.Empty;
            }

            return timeUntilCool;
        }

        coolDownCost = string.Empty;
        // A default TimeSpan is zero, which callers read as "no cooldown".
        return new TimeSpan();
    }

    void OnClickCard(UIControl uiControl)
    {
        // UserData was set to the slot index in Create.
        int cardIndex = (uiControl as UIButton).UserData;
        OnClickCard(cardIndex);
    }

    /// <summary>
    /// Applies the picker's choice to slot cardIndex. Choosing a card already in another slot swaps
    /// the two: with slots [A, B, None], picking B for slot 0 gives [B, A, None]. Remove clears an
    /// occupied slot.
    /// </summary>
    void OnClickCardDel(int cardIndex, MetaID cardIID, XUIGroupedCardList.UICardGroup.SpecialType specialType)
    {
        bool changed = false;

        if (specialType == XUIGroupedCardList.UICardGroup.SpecialType.None && cardIID != null && cardIID.Valid())
        {
            MetaID oldCardIID = this.squadMembers[cardIndex];
            // Picking the card already in the slot changes nothing and sends no server request.
            if (oldCardIID != cardIID)
            {
                this.squadMembers[cardIndex] = cardIID;

                for (int i = 0; i < this.squadMembers.Count; ++i)
                {
                    // The old occupant moves into the chosen card's former slot, so a card never
                    // sits in two slots; if the old slot was empty, the other slot becomes None.
                    if (i != cardIndex && this.squadMembers[i] == cardIID)
                    {
                        this.squadMembers[i] = oldCardIID;
                    }
                }
                
                changed = true;
            }
        }
        else if (specialType == XUIGroupedCardList.UICardGroup.SpecialType.Remove)
        {
            // Removing an already empty slot is a no-op.
            if (this.squadMembers[cardIndex] != null && this.squadMembers[cardIndex].Valid() && this.squadMembers[cardIndex] != MetaID.None)
            {
                this.squadMembers[cardIndex] = MetaID.None;
                changed = true;
            }
        }
        
        if (changed)
        {
            // Redraw order matters: the action mode first, then the slots whose highlights depend
            // on it.
            PopulateActionButton();
            PopulateCards();

            // The tutorial arrow is refreshed only after the server call finishes, whatever its
            // result.
            MenuController.Instance.StartCoroutine(BakeChanges((result) =>
            {
                MenuMode_SquadBuilder ml = MenuController.Instance.RawLogicMode<MenuMode_SquadBuilder>();
                if (ml != null)
                {
                    ml.UpdateTutorialArrow();
                }
            }));
        }
        else
        {
            // Even without a change the tutorial arrow is refreshed, since the picker may have
            // been closed without a choice.
            MenuMode_SquadBuilder ml = MenuController.Instance.RawLogicMode<MenuMode_SquadBuilder>();
            if (ml != null)
            {
                ml.UpdateTutorialArrow();
            }
        }
    }

    /// <summary>
    /// Ignores taps when no barrack is owned or when the index is outside the squad slots.
    /// </summary>
    void OnClickCard(int cardIndex)
    {
        if (this.squadMembers != null)
        {
            if (cardIndex >= 0 && cardIndex < this.squadMembers.Count)
            {
                // A slot showing the force-remove border is emptied immediately instead of opening
                // the picker.
                if (this.uiCardList[cardIndex].uiForceRemove.Visibility == UIElement.VisibilityType.Visible)
                {
                    OnClickCardDel(cardIndex, null, XUIGroupedCardList.UICardGroup.SpecialType.Remove);
                }
                else
                {
                    // Records which barrack and slot were edited in static fields on the squad
                    // builder mode.
                    MenuMode_SquadBuilder.lastEditedBarrackIID = barrackCard.IID;
                    MenuMode_SquadBuilder.lastEditedBarrackCardIndex = cardIndex;

                    // The same occupancy test as GetNumEquippedSquadMembers: non-null, valid and
                    // not MetaID.None.
                    bool cardSelected = (this.squadMembers[cardIndex] != null && this.squadMembers[cardIndex].Valid() && this.squadMembers[cardIndex] != MetaID.None);

                    // The picker result is routed to OnClickCardDel with the slot index captured
                    // by the lambda.
                    ModalPickSquadMemberDialog.InvokeAsync(this, cardSelected, (cardIID, specialType) =>
                    {
                        OnClickCardDel(cardIndex, cardIID, specialType);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Does nothing in None, MaxRankExceeded and RequirementNotMet modes; the last two only label a
    /// disabled button.
    /// </summary>
    void OnClickAction(UIControl uiControl)
    {
        switch (this.actionMode)
        {
            case ActionMode.Play:
                if (this.onPlayDelegate != null)
                {
                    if (this.barrackCard != null && this.squadMembers != null)
                    {
                        // Check for present members and members that exceed the maximum rank
                        bool hasMembers = false;
                        bool exceedsMaximumRank = false;

                        // Play rechecks the squad at click time, so an empty squad or over-rank
                        // member shows a dialog instead of starting play.
                        foreach (var memberIID in this.squadMembers)
                        {
                            MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(memberIID);
                            if (card != null)
                            {
                                hasMembers = true;

                                SquadCardDefinition squadCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(card.FID);
                                if (squadCardDef != null)
                                {
                                    if (squadCardDef.rank > this.barrackCardDef.maximumRank)
                                    {
                                        exceedsMaximumRank = true;
                                    }
                                }
                            }
                        }

                        var menuLogic = MenuController.Instance.RawLogicMode<MenuMode_SquadBuilder>();
                        // When the squad builder mode refuses play for the tutorial, the click is
                        // swallowed with no feedback.
                        if (menuLogic != null && !menuLogic.TutorialOkToPlay(this))
                        {
                            // Don't do anything if can't right now, must follow tutorial.
                        }
                        else if (!hasMembers)
                        {
                            // Both handler calls pass null; the dialog only shows the title, text
                            // and one button.
                            ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
                            if (dialog != null)
                            {
                                dialog.SetActionHandler(null, true);
                                dialog.SetCloseHandler(null, true);
                                dialog.InvokeDialog(TextManager.Msg("SQUAD_Builder_Play_NoMembers_Title"), TextManager.Msg("SQUAD_Builder_Play_NoMembers_Desc"), TextManager.Msg("SQUAD_Builder_Play_NoMembers_ButtonText"), null, Layers.User_UIBluescreen);
                            }
                        }
                        else if (exceedsMaximumRank)
                        {
                            ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
                            if (dialog != null)
                            {
                                dialog.SetActionHandler(null, true);
                                dialog.SetCloseHandler(null, true);
                                dialog.InvokeDialog(TextManager.Msg("SQUAD_Builder_Play_RankLimited_Title"), TextManager.Msg("SQUAD_Builder_Play_RankLimited_Desc"), TextManager.Msg("SQUAD_Builder_Play_RankLimited_ButtonText"), null, Layers.User_UIBluescreen);
                            }
                        }
                        else
                        {
                            // Play passes the barrack's IID, not the member IDs; the squad stored
                            // on the server is what BakeChanges last sent.
                            this.onPlayDelegate(this.barrackCard.IID);
                        }
                    }
                }
                break;
            case ActionMode.Restore:
                if (this.barrackCard != null)
                {
                    // A negative timeout is passed to the wait dialog, unlike the 0 used by
                    // BakeChanges.
                    UIHelper.ShowServerWaitDialog(-1f);
                    MonoSingletonAuto<ProfileManager>.Instance.RequestCoolBarracks(this.barrackCard.IID, 
                        (errorOccurred) =>
                        {
                            if (!errorOccurred)
                            {
                                UIHelper.DismissServerWaitDialog();

                                // The card is refetched so the new timestamps are used, then the
                                // whole row is rebuilt, which drops the mode out of Restore.
                                this.barrackCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(this.barrackCard.IID);
                                Populate(this.barrackCard, this.barrackCardDef, this.requirementSet, this.missionUID, this.onPlayDelegate);
                            }
                            else
                            {
                                UIHelper.DismissServerWaitDialog();
                                ServerErrorHandler.ProcessServerError();
                            }
                        }
                    );
                }
                break;
            case ActionMode.Unlock:
                if (this.unlockPurchaseItem != null)
                {
                    UIHelper.ShowServerWaitDialog(-1f);
                    // Buys the item chosen by PopulateActionButton; on success the new barrack
                    // card is found in the profile.
                    MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(this.unlockPurchaseItem.id, 
                        (errorOccurred) =>
                        {
                            if (!errorOccurred)
                            {
                                MetaCard[] barrackCards = MonoSingletonAuto<ProfileManager>.Instance.BarrackCards();

                                // Matches the first barrack card whose FID starts with this
                                // definition's baseID.
                                int modelIndex = System.Array.FindIndex(barrackCards, x => x.FID.StartsWith(barrackCardDef.baseID));
                                // When no barrack card matches, Populate is called with null and
                                // the row stays locked.
                                MetaCard barrackCard = (modelIndex >= 0) ? barrackCards[modelIndex] : null;
                                this.Populate(barrackCard, barrackCardDef, requirementSet, missionUID, onPlayDelegate);

                                UIHelper.DismissServerWaitDialog();
                            }
                            else
                            {
                                UIHelper.DismissServerWaitDialog();
                                ServerErrorHandler.ProcessServerError();
                            }
                        }
                    );
                }
                break;
        }
    }

    /// <summary>
    /// Reads the gold square count from the first entry of the card's Buffs array; no card or no
    /// buffs means 0.
    /// </summary>
    int GetGoldSquareCount()
    {
        if (this.barrackCard != null && this.barrackCard.Buffs != null && this.barrackCard.Buffs.Length > 0)
        {
            return this.barrackCard.Buffs[0];
        }
        return 0;
    }

    /// <summary>
    /// True for an owned barrack when it has a level-up target with a cost, or when its gold square
    /// count is below its squad slot count. These are the same two tests OnClickLevelUp uses to
    /// build its purchase options.
    /// </summary>
    bool GetCanLevelUp()
    {
        bool canLevelUp = false;

        if (this.barrackCard != null)
        {
            if (!string.IsNullOrEmpty(this.barrackCardDef.levelUpID) && this.barrackCardDef.levelUpCost != null && this.barrackCardDef.levelUpCost.Length > 0)
            {
                canLevelUp = true;
            }
            int goldSquareCount = 0;
            if (this.barrackCard.Buffs != null && this.barrackCard.Buffs.Length > 0)
            {
                goldSquareCount = this.barrackCard.Buffs[0];
            }
            if (goldSquareCount < this.barrackCardDef.squadSlots)
            {
                canLevelUp = true;
            }
        }

        return canLevelUp;
    }

    /// <summary>
    /// Builds up to two purchase options, a level-up and a gold square, and opens the purchase list
    /// only if at least one applies.
    /// </summary>
    void OnClickLevelUp(UIControl uiControl)
    {
        if (this.barrackCard != null)
        {
            var purchaseOptions = new List<ModalPurchaseListDialog.PurchaseItem>();
            
            if (!string.IsNullOrEmpty(this.barrackCardDef.levelUpID) && this.barrackCardDef.levelUpCost != null && this.barrackCardDef.levelUpCost.Length > 0)
            {
                float buffValueThis;
                float buffValueNext;
                string buffIcon;
                // The next level's definition comes from levelUpID and is dereferenced without a
                // null check.
                BarrackCardDefinition barrackCardDefNext = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BarrackCardDefinition>(this.barrackCardDef.levelUpID);

                // Example: going from maximum rank 3 to 4 gives a delta of 1, shown as a green
                // "+1".
                int rankDelta = barrackCardDefNext.maximumRank - this.barrackCardDef.maximumRank;
                GetBuffDeltaInfo(this.barrackCardDef, barrackCardDefNext, out buffIcon, out buffValueThis, out buffValueNext);
                // Example: buff values 10 and 15 give a delta of 5, shown as "10 +5"; a zero delta
                // shows only the current value.
                float buffValueDelta = buffValueNext - buffValueThis;
                int cooldownTimeThis = this.barrackCardDef.coolDownTime;
                int cooldownTimeNext = barrackCardDefNext.coolDownTime;
                int cooldownTimeDelta = cooldownTimeNext - cooldownTimeThis;

                ModalPurchaseListDialog.PurchaseItem purchaseOption = new ModalPurchaseListDialog.PurchaseItem();
                purchaseOption.purchaseUID = "levelUp";
                purchaseOption.goPanel = MenuController.Instance.uiPrefabs.prefabPurchasePanel_BarrackLevelUp;
                // Only the first level-up cost is offered.
                purchaseOption.commodity = this.barrackCardDef.levelUpCost[0];
                purchaseOption.onPopulate = (UIElement uiPanel) =>
                {
                    // The same special case as Populate: a maximum rank of 6 shows the star image
                    // instead of a number.
                    if (this.barrackCardDef.maximumRank == 6) // Special
                    {
                        Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Rank").Text = string.Empty;
                        Helper.FindInChildren<UIImage>(uiPanel, "Image: Rank Star").Visibility = UIElement.VisibilityType.Visible;
                    }
                    else
                    {
                        Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Rank").Text = this.barrackCardDef.maximumRank.ToString();
                        Helper.FindInChildren<UIImage>(uiPanel, "Image: Rank Star").Visibility = UIElement.VisibilityType.Hidden;
                    }
                    Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Rank Data").Text = (rankDelta == 0) ? string.Empty : string.Format("<#A2E813>+{0}</>", rankDelta.ToString());

                    Helper.FindInChildren<UIImage>(uiPanel, "Image: Buff").AtlasSprite = buffIcon;
                    Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Buff Desc").Text = GetBuffText(this.barrackCardDef);
                    // Negative deltas carry their own minus sign from ToString, so only positive
                    // ones get an explicit "+".
                    Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Buff Data").Text = string.Format("{0} <#A2E813>{1}</>", buffValueThis.ToString(), (buffValueDelta == 0) ? string.Empty : (buffValueDelta > 0) ? string.Format("+{0}", buffValueDelta.ToString()) : buffValueDelta.ToString());

                    // Cooldown values are seconds. Example: 600 now and 540 next gives a delta of
                    // -60, formatted through the same short time helper.
                    Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Cooldown Data").Text = string.Format("{0} <#A2E813>{1}</>", MenuMode_Helpers.FormatTimeShort(TimeSpan.FromSeconds(cooldownTimeThis)), (cooldownTimeDelta == 0) ? string.Empty : (cooldownTimeDelta > 0) ? string.Format("+{0}", MenuMode_Helpers.FormatTimeShort(TimeSpan.FromSeconds(cooldownTimeDelta))) : MenuMode_Helpers.FormatTimeShort(TimeSpan.FromSeconds(cooldownTimeDelta)));
                };
                purchaseOption.purchaseButtonText = TextManager.Msg("SQUAD_Builder_PurchaseLevelUp_ButtonText");
                purchaseOption.onPurchase = OnPurchaseLevelUp;
                purchaseOptions.Add(purchaseOption);
            }

            int goldSquareCount = 0;
            if (this.barrackCard.Buffs != null && this.barrackCard.Buffs.Length > 0)
            {
                goldSquareCount = this.barrackCard.Buffs[0];
            }
            if (goldSquareCount < this.barrackCardDef.squadSlots)
            {
                // The gold square prices are read from the definition found by baseID, not from
                // the current level's definition.
                BarrackCardDefinition barrackCardDefNext = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BarrackCardDefinition>(this.barrackCardDef.baseID);

                if (barrackCardDefNext != null)
                {
                    ModalPurchaseListDialog.PurchaseItem purchaseOption = new ModalPurchaseListDialog.PurchaseItem();
                    purchaseOption.purchaseUID = "goldSquare";
                    purchaseOption.goPanel = MenuController.Instance.uiPrefabs.prefabPurchasePanel_BarrackGoldSquare;
                    // The cost array is indexed by the current count, so with one gold square
                    // already bought the price is goldSquareCosts[1].
                    purchaseOption.commodity = barrackCardDefNext.goldSquareCosts[goldSquareCount];
                    purchaseOption.onPopulate = (UIElement uiPanel) =>
                    {
                        Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Count").Text = goldSquareCount.ToString();

                        string goldString = TextManager.Msg("SQUAD_Builder_PurchaseGoldSquare_Desc");
                        // Boosts are stored as multipliers and shown as whole percentages: a
                        // multiplier of 1.25 becomes floor(25.0), displayed as 25.
                        goldString = goldString.Replace("<ATKBOOST>", MenuMode_Helpers.FormatNumber(Mathf.FloorToInt((MetaConstsManager.metaConsts.goldSquadAttackBoost - 1.0f) * 100.0f)));
                        goldString = goldString.Replace("<HPBOOST>", MenuMode_Helpers.FormatNumber(Mathf.FloorToInt((MetaConstsManager.metaConsts.goldSquadHPBoost - 1.0f) * 100.0f)));
                        Helper.FindInChildren<UITextBlock>(uiPanel, "TextBlock: Desc").Text = goldString;
                    };
                    purchaseOption.purchaseButtonText = TextManager.Msg("SQUAD_Builder_PurchaseGoldSquare_ButtonText");
                    purchaseOption.onPurchase = OnPurchaseGoldSquare;
                    purchaseOptions.Add(purchaseOption);
                }
            }

            if (purchaseOptions.Count > 0)
            {
                // Purchases are handled by OnPurchaseLevelUp or OnPurchaseGoldSquare, matched to
                // each option through onPurchase.
                ModalPurchaseListDialog.InvokeAsync(purchaseOptions, true, TextManager.Msg("SQUAD_Builder_Purchase_Title"));
            }
        }
    }

    /// <summary>
    /// Requests one more gold square for this barrack; success refetches the card so its updated
    /// Buffs drive the redraw.
    /// </summary>
    void OnPurchaseGoldSquare(string purchaseUID)
    {
        UIHelper.ShowServerWaitDialog(-1f);
        MonoSingletonAuto<ProfileManager>.Instance.RequestGoldBarracks(this.barrackCard.IID, 
            (errorOccurred) =>
            {
                if (!errorOccurred)
                {
                    UIHelper.DismissServerWaitDialog();

                    // Populate recomputes the gold square borders and the level-up button state
                    // from the refreshed card.
                    this.barrackCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(this.barrackCard.IID);
                    this.Populate(this.barrackCard, this.barrackCardDef, this.requirementSet, this.missionUID, this.onPlayDelegate);
                }
                else
                {
                    UIHelper.DismissServerWaitDialog();
                    ServerErrorHandler.ProcessServerError();
                }
            }
        );
    }

    /// <summary>
    /// Requests a one-level upgrade of this barrack, then rebuilds the row from the refreshed card.
    /// </summary>
    void OnPurchaseLevelUp(string purchaseUID)
    {
        UIHelper.ShowServerWaitDialog(-1f);
        MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(this.barrackCard.IID, 1, false,
            (errorOccurred) =>
            {
                if (!errorOccurred)
                {
                    UIHelper.DismissServerWaitDialog();

                    this.barrackCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(this.barrackCard.IID);
                    // The definition is reloaded from the card's new FID, since leveling up
                    // changes which definition applies.
                    this.barrackCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BarrackCardDefinition>(this.barrackCard.FID);
                    this.Populate(this.barrackCard, this.barrackCardDef, this.requirementSet, this.missionUID, this.onPlayDelegate);
                }
                else
                {
                    UIHelper.DismissServerWaitDialog();
                    ServerErrorHandler.ProcessServerError();
                }
            }
        );
    }

    /// <summary>
    /// Opens the boosters stats dialog with the cards of all current members, including unsaved
    /// picker edits, along with the barrack card.
    /// </summary>
    void OnClickStats(UIControl uiControl)
    {
        if (this.squadMembers != null)
        {
            List<MetaCard> squadMemberCards = new List<MetaCard>();
            foreach (MetaID squadMemberIID in this.squadMembers)
            {
                MetaCard squadMemberM = MonoSingletonAuto<ProfileManager>.Instance.FindCard(squadMemberIID);
                if (squadMemberM != null)
                {
                    squadMemberCards.Add(squadMemberM);
                }
            }

            // An empty squad opens nothing, matching PopulateCards, which disables the stats
            // button when no slot holds a card.
            if (squadMemberCards.Count > 0)
            {
                ModalBoostersStatsDialog.InvokeAsync(squadMemberCards.ToArray(), this.barrackCard);
            }
        }
    }
}
