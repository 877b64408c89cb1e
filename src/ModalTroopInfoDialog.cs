/*
 * Shows a troop card's stats and lets the player unlock it, upgrade it, or finish a running
 * upgrade, either instantly for gems or on a timer. InvokeDialog stores the payload and works out
 * an alert text for any unmet building requirement before handing off to the base dialog. That
 * alert later blocks the purchase branches in GetDetails_Immediate and GetDetails_Timed. The Get
 * overrides supply the title, stat rows, description, model and character viewer. Button clicks
 * run coroutines on the MenuController that poll flags set by server callbacks, and they close the
 * dialog on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public sealed class ModalTroopInfoDialog : ModalUpgradeDialogBase
{
    /// <summary>
    /// Data passed to InvokeDialog. cardDef is dereferenced everywhere and must be set. card may be
    /// null; then only the unlock requirement is worked out and both GetDetails methods return
    /// false. statFilter holds the tokens HP, ATK, TRN, HSE, XP, MDL and CHR, which switch on the
    /// matching rows or views.
    /// </summary>
    public class Payload : PayloadBase
    {
        public MetaCard card;
        public AttributeCardDefinition cardDef;
        /// <summary>
        /// Base troop FIDs that OnClickTimedAsync checks for another upgrade already in progress.
        /// Only the part before the first underscore is compared.
        /// </summary>
        public string[] cardFilter;
        public string[] statFilter;
        /// <summary>
        /// Prefix that picks which buildings are searched for the unlock reward. Left empty, it
        /// matches every building, because every string starts with the empty string.
        /// </summary>
        public string unlockBuildingFIDPrefix = string.Empty;
        public bool showAttackTypes = true;

        public Payload() { }
    }

    /// <summary>
    /// Set by InvokeDialog and read by every override, so InvokeDialog must run first. The payload
    /// must be a Payload, since a failed cast leaves this null.
    /// </summary>
    private Payload payLoadData;
    /// <summary>
    /// Set to true only by GetDetails_Timed, and only while the card's LevelUpTime is still in the
    /// future. Update reads it to follow the running upgrade.
    /// </summary>
    private bool monitorTimed;
    /// <summary>
    /// Empty means no unmet requirement. A non-empty value disables both purchase branches and is
    /// returned by GetAlertText.
    /// </summary>
    private string alertText = string.Empty;
    
    public ModalTroopInfoDialog() { }

    protected override void InvokeDialog(PayloadBase payload, Action onClose)
    {
        payLoadData = payload as Payload;
        alertText = string.Empty;
        monitorTimed = false;
        
        // Troop not owned: find the building level that unlocks it. Example: friendlyID "archer_3"
        // gives the key "archer". If the first matching building at level 4 has a reward starting
        // with "archer", minLevel becomes 5. The minLevel == 0 test stops later buildings from
        // overwriting it, because the break only leaves the inner loop.
        if (payLoadData.card == null)
        {
            int minLevel = 0;
            string unlockKey = payLoadData.cardDef.friendlyID.Split('_')[0];
            IEnumerable<BuildingCardDefinition> buildingDefs = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<BuildingCardDefinition>();
            foreach (BuildingCardDefinition buildDef in buildingDefs)
            {
                if (minLevel == 0 && buildDef.friendlyID.StartsWith(payLoadData.unlockBuildingFIDPrefix) && buildDef.levelUpReward != null)
                {
                    foreach (string reward in buildDef.levelUpReward)
                    {
                        if (reward.StartsWith(unlockKey))
                        {
                            minLevel = buildDef.level + 1;
                            
                            // Example: "building_barracks" loses its first 8 characters
                            // ("building"), giving "_barracks". Trimming underscores then gives
                            // "barracks", which is looked up as "CTITLE_barracks".
                            string buildName = payLoadData.unlockBuildingFIDPrefix;
                            if (buildName.StartsWith("building"))
                            {
                                buildName = buildName.Remove(0, 8);
                                buildName = buildName.Trim('_');
                            }
                            
                            alertText = TextManager.Msg("TROOPS_Info_AlertText_RequirementUnlock");
                            alertText = alertText.Replace("<LEVEL>", MenuMode_Helpers.FormatNumber(minLevel));
                            alertText = alertText.Replace("<NAME>", TextManager.Msg("CTITLE_" + buildName));
                            break;
                        }
                    }
                }
            }
        }
        else if (payLoadData.cardDef.requirements != null && payLoadData.cardDef.requirements.Length > 0)
        {
            MetaCard[] buildingCards = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
            foreach (string requirements in payLoadData.cardDef.requirements)
            {
                string[] splitRequirement = requirements.Split(':');
                int reqLevel;
                // Entries that don't split into exactly two parts, or whose level isn't an
                // integer, are skipped.
                if (splitRequirement.Length == 2 && int.TryParse(splitRequirement[1], out reqLevel))
                {
                    // Uses the first owned building whose FID starts with the prefix. If no such
                    // building is owned, this requirement adds no alert.
                    int ownIndex = Array.FindIndex(buildingCards, x => x.FID.StartsWith(splitRequirement[0]));
                    if (ownIndex >= 0)
                    {
                        MetaCard buildCard = buildingCards[ownIndex];
                        BuildingCardDefinition buildCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(buildCard.FID);
                        
                        // Alerts only when the owned building's level is below the required one.
                        // Example: "building_barracks:5" with barracks at level 3 gives an upgrade
                        // alert naming level 5.
                        if (buildCardDef != null && buildCardDef.level < reqLevel)
                        {
                            string buildName = splitRequirement[0];
                            if (buildName.StartsWith("building"))
                            {
                                buildName = buildName.Remove(0, 8);
                            }
                            
                            alertText = TextManager.Msg("TROOPS_Info_AlertText_RequirementUpgrade");
                            alertText = alertText.Replace("<LEVEL>", MenuMode_Helpers.FormatNumber(reqLevel));
                            alertText = alertText.Replace("<NAME>", TextManager.Msg("CTITLE_" + buildName));
                            break;
                        }
                    }
                }
            }
        }
        
        // Runs last so that alertText is already set before the base dialog runs.
        base.InvokeDialog(payload, onClose);
    }

    public override void Update()
    {
        base.Update();

        // monitorTimed is cleared only by GetDetails_Timed or by a new InvokeDialog. If it is
        // false after this refresh, the running upgrade has ended and the dialog closes itself.
        if (monitorTimed)
        {
            UpdateDetails_Immediate();
            UpdateDetails_Timed();

            if (!monitorTimed)
            {
                DismissDialogI();
            }
        }
    }

    /// <summary>
    /// Level 0 gets the unlock title. A definition with no levelUpID is at max level and shows its
    /// own level. Otherwise the title names the next level, for example level 3 gives 4.
    /// </summary>
    protected override string GetTitle()
    {
        string title = string.Empty;
        if (payLoadData.cardDef.level == 0)
        {
            title = TextManager.Msg("TROOPS_Info_Title_Unlock");
        }
        else if (string.IsNullOrEmpty(payLoadData.cardDef.levelUpID))
        {
            title = TextManager.Msg("TROOPS_Info_Title_MaxLevel");
            title = title.Replace("<LEVEL>", MenuMode_Helpers.FormatNumber(payLoadData.cardDef.level));
        }
        else
        {
            title = TextManager.Msg("TROOPS_Info_Title_Upgrade");
            title = title.Replace("<LEVEL>", MenuMode_Helpers.FormatNumber(payLoadData.cardDef.level + 1));
        }

        // The name key is the friendlyID up to its first underscore, e.g. "archer_3" gives
        // "CTITLE_archer".
        string friendlyName = payLoadData.cardDef.friendlyID.Split('_')[0];
        title = title.Replace("<NAME>", TextManager.Msg("CTITLE_" + friendlyName));
        return title;
    }

    /// <summary>
    /// Builds one row for each token found in statFilter and returns an empty list when statFilter
    /// is null. Each row has a fixed order value from 0 to 4, whatever the token order in the
    /// filter.
    /// </summary>
    protected override List<VariableDecorator> GetUpgradeVariables()
    {
        List<VariableDecorator> variableList = new List<VariableDecorator>();
        // A level-0 definition is swapped for its levelUpID definition, so a troop that can be
        // unlocked shows the stats it will unlock at.
        AttributeCardDefinition cardDef = ((payLoadData.cardDef.level > 0) ? payLoadData.cardDef : MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(payLoadData.cardDef.levelUpID));
        AttributeCardDefinition nextCardDef = null;
        // Next-level stats are loaded only for an owned troop above level 0 that has a next level.
        // Otherwise nextCardDef stays null and each row shows a single value.
        if (payLoadData.card != null && payLoadData.cardDef.level > 0 && !string.IsNullOrEmpty(cardDef.levelUpID))
        {
            nextCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(cardDef.levelUpID);
        }

        if (payLoadData.statFilter != null)
        {
            if (Array.FindIndex(payLoadData.statFilter, x => x == "HP") >= 0) 
            { 
                AddHPStats(ref variableList, cardDef, nextCardDef);
            }
            if (Array.FindIndex(payLoadData.statFilter, x => x == "ATK") >= 0)
            {
                AddAttackStats(ref variableList, cardDef, nextCardDef);
            }
            if (Array.FindIndex(payLoadData.statFilter, x => x == "TRN") >= 0)
            {
                AddTrainingCostStats(ref variableList, cardDef, nextCardDef);
            }
            if (Array.FindIndex(payLoadData.statFilter, x => x == "HSE") >= 0)
            {
                AddHousingCostStats(ref variableList, cardDef, nextCardDef);
            }
            if (Array.FindIndex(payLoadData.statFilter, x => x == "XP") >= 0)
            {
                // Uses the payload definition, not the swapped one, so this is the XP reward for
                // levelling up from the shown definition.
                AddExperienceStats(ref variableList, payLoadData.cardDef);
            }
        }

        return variableList;
    }    
    
    private void AddHPStats(ref List<VariableDecorator> list, AttributeCardDefinition cardDef, AttributeCardDefinition nextCardDef)
    {
        int hitPoints;
        float damage;
        DamageHandlerBase.DamageElement damageType;
        cardDef.GetTroopUIStats(out hitPoints, out damage, out damageType);
        int value = hitPoints;

        // Defaults the next value to the current one, so AddStat shows no change when there is no
        // next level.
        int nextValue = value;
        if (nextCardDef != null)
        {
            nextCardDef.GetTroopUIStats(out hitPoints, out damage, out damageType);
            nextValue = hitPoints;
        }

        AddStat(ref list, 0, TextManager.Msg("TROOPS_Info_Stat_HitPoints"), "Icon_HP", value, nextValue);
    }

    private void AddAttackStats(ref List<VariableDecorator> list, AttributeCardDefinition cardDef, AttributeCardDefinition nextCardDef)
    {
        int hitPoints;
        float damage;
        DamageHandlerBase.DamageElement damageType;
        cardDef.GetTroopUIStats(out hitPoints, out damage, out damageType);

        string icon;
        // With attack types on, the icon comes from the damage element and the returned colour is
        // not used.
        if (payLoadData.showAttackTypes)
        {
            Color colour;
            MenuMode_Helpers.GetDamageSpriteAndColour(damageType, out icon, out colour);
        }
        else
        {
            icon = "Icon_ATK";
        }
        
        // Damage is floored for display, e.g. 12.7 shows as 12. Next-level damage is floored the
        // same way, so the change is between whole numbers.
        int value = Mathf.FloorToInt(damage);
        int nextValue = value;
        if (nextCardDef != null)
        {
            nextCardDef.GetTroopUIStats(out hitPoints, out damage, out damageType);
            nextValue = Mathf.FloorToInt(damage);
        }

        AddStat(ref list, 1, TextManager.Msg("TROOPS_Info_Stat_Attack"), icon, value, nextValue);
    }

    private void AddTrainingCostStats(ref List<VariableDecorator> list, AttributeCardDefinition cardDef, AttributeCardDefinition nextCardDef)
    {
        // The first cost entry must look like "commodity:amount". Its commodity part becomes the
        // row icon, e.g. "commodityGem:150" gives icon "commodityGem" and value 150. int.Parse
        // throws on a malformed amount.
        string[] trainCosts = cardDef.costs[0].Split(':');

        int value = int.Parse(trainCosts[1]);
        int nextValue = value;
        if (nextCardDef != null)
        {
            string[] nextTrainCosts = nextCardDef.costs[0].Split(':');
            nextValue = int.Parse(nextTrainCosts[1]);
        }

        AddStat(ref list, 2, TextManager.Msg("TROOPS_Info_Stat_TrainingCost"), trainCosts[0], value, nextValue);
    }

    private void AddHousingCostStats(ref List<VariableDecorator> list, AttributeCardDefinition cardDef, AttributeCardDefinition nextCardDef)
    {
        int value = cardDef.troopSlots;
        // Housing is the troopSlots count. With no next level the value is repeated, so no change
        // is shown.
        int nextValue = (nextCardDef != null) ? nextCardDef.troopSlots : value;
        AddStat(ref list, 3, TextManager.Msg("TROOPS_Info_Stat_HousingCost"), "Icon_HousingSpace", value, nextValue);
    }
    
    private void AddExperienceStats(ref List<VariableDecorator> list, AttributeCardDefinition cardDef)
    {
        if (cardDef.levelUpReward != null)
        {
            // Uses the first reward entry starting with "commodityXP:", e.g. "commodityXP:40"
            // shows 40. No row is added if there is no reward list or no such entry.
            int rewardIndex = Array.FindIndex(cardDef.levelUpReward, x => x.StartsWith("commodityXP:"));
            if (rewardIndex >= 0)
            {
                string[] levelXP = cardDef.levelUpReward[rewardIndex].Split(':');

                int value = int.Parse(levelXP[1]);
                // Unlike AddStat, the first value text is empty and the amount goes in the second
                // slot.
                list.Add(VariableDecorator.Create(4, TextManager.Msg("TROOPS_Info_Stat_Experience"), "commodityXP", () => string.Empty, () => MenuMode_Helpers.FormatNumber(value)));
            }
        }
    }

    /// <summary>
    /// Equal values pass null as the second text, so only the value shows. Different values show
    /// the current value and the change, e.g. 100 and 120 show 100 and 20.
    /// </summary>
    private void AddStat(ref List<VariableDecorator> list, int order, string description, string icon, int value1, int value2 )
    {
        if (value1 == value2)
        {
            list.Add(VariableDecorator.Create(order, description, icon, () => MenuMode_Helpers.FormatNumber(value1), null));
        }
        else
        {
            list.Add(VariableDecorator.Create(order, description, icon, () => MenuMode_Helpers.FormatNumber(value1), () => MenuMode_Helpers.FormatNumber(value2 - value1)));
        }
    }       

    /// <summary>
    /// Returns the localized CDESC_ description for the name key, or null when no such message
    /// exists.
    /// </summary>
    protected override string GetTypeText()
    {
        string friendlyKey = payLoadData.cardDef.friendlyID.Split('_')[0];
        string descKey = "CDESC_" + friendlyKey;
        
        if (TextManager.GetHasMessage(descKey))
        {
            return TextManager.Msg(descKey);
        }

        return null;
    }
    
    protected override string GetAlertText()
    {
        return alertText;
    }

    /// <summary>
    /// Only used with the MDL token. The default scale is 180, but a cardModel starting with "PF:"
    /// takes the modelSize of the first building whose iconAssetPath equals the rest of the string.
    /// The returned path keeps its "PF:" prefix.
    /// </summary>
    protected override string GetModelPath(out float modelScale)
    {
        if (payLoadData.statFilter != null)
        {
            if (Array.FindIndex(payLoadData.statFilter, x => x == "MDL") >= 0)
            {
                modelScale = 180f;
                if (payLoadData.cardDef.cardModel.StartsWith("PF:"))
                {
                    string iconPath = payLoadData.cardDef.cardModel.Remove(0, 3);
                    IEnumerable<BuildingCardDefinition> buildingDefs = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<BuildingCardDefinition>();
                    foreach (BuildingCardDefinition buildDef in buildingDefs)
                    {
                        if (buildDef.iconAssetPath == iconPath)
                        {
                            modelScale = buildDef.modelSize;
                            break;
                        }
                    }
                }
                
                return payLoadData.cardDef.cardModel;
            }
        }
        
        return base.GetModelPath(out modelScale);
    }

    /// <summary>
    /// Only used with the CHR token. The skin colour key is "skinColour" followed by the damage
    /// element's name. The integer Random.Range excludes its maximum, so weaponPose is 0, 1 or 2.
    /// </summary>
    protected override bool GetCharacterViewerSetup(out string skinID, out string skinColour, out string weaponID, out float weaponIndex, out float weaponPose)
    {
        if (payLoadData.statFilter != null)
        {
            if (Array.FindIndex(payLoadData.statFilter, x => x == "CHR") >= 0)
            {
                int hitPoints;
                float damage;
                DamageHandlerBase.DamageElement damageType;
                payLoadData.cardDef.GetTroopUIStats(out hitPoints, out damage, out damageType);
            
                skinColour = "skinColour" + damageType.ToString();
                payLoadData.cardDef.GetTroopUIModel(out skinID, out weaponID);
            
                WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(weaponID);
                weaponIndex = weaponItem.GetWeaponAnimIndex();
            
                weaponPose = UnityEngine.Random.Range(0, 3);
                return true;
            }
        }
        
        return base.GetCharacterViewerSetup(out skinID, out skinColour, out weaponID, out weaponIndex, out weaponPose);
    }

    /// <summary>
    /// Returns false when the troop isn't owned, is at max level with no running upgrade, or has an
    /// unmet requirement.
    /// </summary>
    protected override bool GetDetails_Immediate(out CommodityAmount cost, out string buttonText, out bool buttonEnabled)
    {
        bool detailsFound = false;

        cost = null;
        buttonText = string.Empty;
        buttonEnabled = false;

        if (payLoadData.card != null)
        {
            ServerTime endTime = payLoadData.card.LevelUpTime;
            // An upgrade is running, so the gem cost is for finishing the remaining time.
            if (endTime != null && endTime.IsValid() && endTime.IsInTheFuture())
            {
                TimeSpan researchTimeRemaining = endTime.AbsSpanFromServer();
                cost = new CommodityAmount("commodityGem", MetaConstsManager.TimeToHard(researchTimeRemaining));
                buttonEnabled = true;
                buttonText = TextManager.Msg("TROOPS_Info_ButtonText_Instant");
                detailsFound = true;
            }
            else if (!string.IsNullOrEmpty(payLoadData.cardDef.levelUpID) && string.IsNullOrEmpty(alertText))
            {
                TimeSpan researchTime = TimeSpan.FromSeconds(payLoadData.cardDef.GetResearchTime());
                int costSeconds = MetaConstsManager.TimeToHard(researchTime);
                
                int cvrtCost;
                if (MenuMode_Helpers.ConvertCommodityToHard(payLoadData.cardDef.GetResearchCost(), out cvrtCost))
                {
                    costSeconds += cvrtCost;
                }

                cost = new CommodityAmount("commodityGem", costSeconds);
                buttonEnabled = true;
                buttonText = TextManager.Msg("TROOPS_Info_ButtonText_Instant");
                detailsFound = true;
            }
        }

        return detailsFound;
    }

    protected override bool GetDetails_Timed(out List<CommodityAmount> costs, out TimeSpan duration, out string buttonText, out bool buttonEnabled)
    {
        bool detailsFound = false;

        costs = new List<CommodityAmount>();
        duration = TimeSpan.Zero;
        buttonText = string.Empty;
        buttonEnabled = false;

        // Cleared on every call so that Update can see when a running upgrade has ended.
        monitorTimed = false;

        if (payLoadData.card != null)
        {
            ServerTime endTime = payLoadData.card.LevelUpTime;
            // Running upgrade: the button is disabled and costs stays empty, while monitorTimed
            // makes Update keep refreshing.
            if (endTime != null && endTime.IsValid() && endTime.IsInTheFuture())
            {
                duration = endTime.AbsSpanFromServer();
                buttonEnabled = false;
                buttonText = TextManager.Msg("TROOPS_Info_ButtonText_Finish");

                monitorTimed = true;
                detailsFound = true;
            }
            else if (!string.IsNullOrEmpty(payLoadData.cardDef.levelUpID) && string.IsNullOrEmpty(alertText))
            {
                duration = TimeSpan.FromSeconds(payLoadData.cardDef.GetResearchTime());
                // The research cost must be "commodity:amount". This branch adds exactly one cost,
                // which OnClickTimedAsync reads as costs[0].
                string[] commoditySplit = payLoadData.cardDef.GetResearchCost().Split(':');
                costs.Add(new CommodityAmount(commoditySplit[0], int.Parse(commoditySplit[1])));
                buttonEnabled = true;
                // Level 0 shows the unlock label and any higher level shows the upgrade label.
                buttonText = TextManager.Msg((payLoadData.cardDef.level > 0 ? "TROOPS_Info_ButtonText_Upgrade" : "TROOPS_Info_ButtonText_Unlock"));

                detailsFound = true;
            }
        }

        return detailsFound;
    }

    /// <summary>
    /// Does nothing for a troop that isn't owned. The coroutine runs on the MenuController
    /// singleton, not on this dialog.
    /// </summary>
    protected override void OnClickImmediate(UIControl control)
    {
        if (payLoadData.card != null)
        {
            MonoSingleton<MenuController>.Instance.StartCoroutine(OnClickImmediateAsync());
        }
    }

    private IEnumerator OnClickImmediateAsync()
    {
        UIHelper.ShowServerWaitDialog();

        bool responseComplete = false;
        bool responseError = false;
        
        ServerTime endTime = payLoadData.card.LevelUpTime;
        // Finishes a running upgrade, or else asks for a level-up passing true. OnClickTimedAsync
        // passes false for the same call.
        if (endTime != null && endTime.IsValid() && endTime.IsInTheFuture())
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(payLoadData.card.IID, (errorOccurred) =>
            {
                responseComplete = true;
                responseError = errorOccurred;
            });
        }
        else
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(payLoadData.card.IID, 1, true, (errorOccurred) =>
            {
                responseComplete = true;
                responseError = errorOccurred;
            });
        }

        // Waits a frame at a time until the callback fires. On error, the server error is
        // processed and the dialog stays open.
        while (!responseComplete)
        {
            yield return null;
        }
        
        UIHelper.DismissServerWaitDialog();
        if (responseError)
        {
            ServerErrorHandler.ProcessServerError();
            yield break;
        }

        DismissDialogI();
    }

    protected override void OnClickTimed(UIControl control)
    {
        if (payLoadData.card != null)
        {
            MonoSingleton<MenuController>.Instance.StartCoroutine(OnClickTimedAsync());
        }
    }

    private IEnumerator OnClickTimedAsync()
    {
        List<CommodityAmount> costs;
        TimeSpan duration;
        string buttonText;
        bool buttonEnabled;
        // Runs the timed checks again. This also updates monitorTimed, and the coroutine stops
        // when nothing can be started or finished.
        if (!GetDetails_Timed(out costs, out duration, out buttonText, out buttonEnabled))
        {
            yield break;
        }

        bool responseComplete = false;
        bool responseError = false;
        
        MetaCard troopUpgradingCard = null;
        string troopUpgradingFinishCost = string.Empty;

        ServerTime endTime = payLoadData.card.LevelUpTime;
        if (endTime != null && endTime.IsValid() && endTime.IsInTheFuture())
        {
            // Already being upgraded.
        }
        else if (payLoadData.cardFilter != null && payLoadData.cardFilter.Length > 0)
        {
            MetaCard[] attributeCards = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
            foreach (string troopBaseFID in payLoadData.cardFilter)
            {
                string[] splitBaseFID = troopBaseFID.Split('_');
                            
                int ownIndex = Array.FindIndex(attributeCards, x => x.FID.StartsWith(splitBaseFID[0]));
                if (ownIndex >= 0)
                {
                    MetaCard troopCard = attributeCards[ownIndex];
                    endTime = troopCard.LevelUpTime;
                    if (endTime != null && endTime.IsValid() && endTime.IsInTheFuture())
                    {
                        troopUpgradingCard = troopCard;
                        troopUpgradingFinishCost = "commodityGem:" + MetaConstsManager.TimeToHard(endTime.AbsSpanFromServer()).ToString();
                        break;
                    }
                }
            }
        }
        
        if (troopUpgradingCard != null)
        {
            AttributeCardDefinition troopBeginUpgradedCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(troopUpgradingCard.FID);
            // If no prompt dialog can be fetched, the other upgrade is ignored and the purchase
            // check still runs.
            ModalPurchasePromptDialog modalDialog = ModalPurchasePromptDialog.FetchDialog();
            if (modalDialog != null)
            {
                bool cancelUpgrade = false;
                bool finishUpgrade = false;

                modalDialog.SetCloseHandler(UIControl =>
                {
                    cancelUpgrade = true;
                }, true);

                modalDialog.SetActionHandler(UIControl =>
                {
                    finishUpgrade = true;
                }, true);

                modalDialog.InvokeDialogForCommodity(
                    TextManager.Msg("TROOPS_Info_AlreadyUpgrading_Title"), 
                    TextManager.Msg("TROOPS_Info_AlreadyUpgrading_Prompt").Replace("<NAME>", TextManager.Msg("CTITLE_" + troopBeginUpgradedCardDef.friendlyID.Split('_')[0])),
                    troopUpgradingFinishCost, 
                    TextManager.Msg("TROOPS_Info_ButtonText_Finish"));

                // The two handlers set these flags. Closing the prompt ends the whole flow, and
                // finishing sends a finish request for the other troop first.
                while (!cancelUpgrade && !finishUpgrade)
                {
                    yield return null;
                }

                if (cancelUpgrade)
                {
                    yield break;
                }

                if (finishUpgrade)
                {
                    UIHelper.ShowServerWaitDialog();
                    
                    responseComplete = false;
                    responseError = false;

                    MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(troopUpgradingCard.IID, (errorOccurred) =>
                    {
                        responseComplete = true;
                        responseError = errorOccurred;
                    });

                    while (!responseComplete)
                    {
                        yield return null;
                    }
                    
                    UIHelper.DismissServerWaitDialog();
                    if (responseError)
                    {
                        ServerErrorHandler.ProcessServerError();
                        yield break;
                    }
                }
            }
        }

        // Test purchase
        responseComplete = false;
        // Checks that the first cost can be paid. The second callback marks success and the last
        // one marks failure, which ends the flow silently with the dialog open.
        XUIPurchaseButton.CheckPurchaseIsValid(costs[0].Commodity + ":" + costs[0].Amount.ToString(), null,
            (UIControl) =>
            {
                responseComplete = true;
                responseError = false;
            },
            null,
            (UIControl) =>
            {
                responseComplete = true;
                responseError = true;
            });
        
        while (!responseComplete)
        {
            yield return null;
        }

        if (!responseError)
        {
            UIHelper.ShowServerWaitDialog();
            responseComplete = false;
            responseError = false;

            // LevelUpTime is read again because the state may have changed while the prompt and
            // check were waiting.
            endTime = payLoadData.card.LevelUpTime;
            if (endTime != null && endTime.IsValid() && endTime.IsInTheFuture())
            {
                MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(payLoadData.card.IID, (errorOccurred) =>
                {
                    responseComplete = true;
                    responseError = errorOccurred;
                });
            }
            else
            {
                MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(payLoadData.card.IID, 1, false, (errorOccurred) =>
                {
                    responseComplete = true;
                    responseError = errorOccurred;
                });
            }

            while (!responseComplete)
            {
                yield return null;
            }

            if (responseError)
            {
                ServerErrorHandler.ProcessServerError();
                yield break;
            }
            
            // Reached only on success, and it closes both the wait dialog and this dialog.
            UIHelper.DismissServerWaitDialog();
            DismissDialogI();
        }
    }
}
