/*
 * Extension methods on MetaCard that read building and attribute definitions from the
 * CardDefinitionManager singleton to validate a card's attributes, report and price its ammo
 * state, and expand its grid footprint. Ammo lives in AssignedAmmos, read slot by slot alongside
 * AssignedFIDs, on a 0 to 100 scale where 0 counts as consumed and 100 as full. Most ammo queries
 * first go through CanReArm and then pick the first slot whose attribute can rearm. When either
 * array is null, the card is treated as using its definition's default attributes at full ammo.
 * Reload prices scale each merged commodity cost by the fraction of ammo already spent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Extension methods for building meta cards: attribute validation, ammo state,
/// reload costs and grid placement.
/// </summary>
public static class BuildingCardExtensions
{
    /// <summary>
    /// Building subtypes counted by BuildingIsReloadType, which CanReArmAll uses to decide which
    /// island buildings count for a bulk reload.
    /// </summary>
    static List<string> reloadBuildingTypes = new List<string>()
    {
        BuildingCardDefinition.buildingSubTypeTurret
    };

    //NOTE: Turrets only allow partial reloads, so the list is duplicated to be safe.
    //They may all be partial reload anyways. Else, comparisons are not useful. (They were identical anyways)
    static List<string> partialReloadBuildingTypes = new List<string>()
    {
        BuildingCardDefinition.buildingSubTypeTurret
    };

    /// <summary>
    /// Fills a card that has no attributes from its building definition's defaults. Otherwise it
    /// first raises each attribute to a higher-level one of the same base found on the island, then
    /// resets any building-locked slot back to its default. That order matters: the second pass
    /// reads the already upgraded list, so a locked attribute that was upgraded gets forced back to
    /// its default.
    /// </summary>
    public static void ValidateAttributesCard(this MetaCard card, IslandCards islandCards)
    {
        if (card.AssignedFIDs == null)
        {
            BuildingCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
            if (def != null)
            {
                string[] attrs = def.DefaultAttributes();
                int[] ammo = def.DefaultAmmos();
                if (attrs != null)
                {
                    // The defaults are copied into a new array, so later edits to AssignedFIDs do
                    // not write into the definition's array. Ammo is only seeded when attributes
                    // were seeded and no ammo exists yet.
                    card.AssignedFIDs = new List<string>(attrs).ToArray();
                    if (card.AssignedAmmos == null)
                    {
                        card.AssignedAmmos = ammo;
                    }
                }
            }
        }
        else
        {
            // Without a building definition the upgrade pass is skipped, and the locked-default
            // pass below is skipped too because it also checks def.
            BuildingCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
            if (def != null)
            {
                List<string> currentAttrs = new List<string>(card.AssignedFIDs);
                bool updated = false;
                for (int i = 0; i < currentAttrs.Count; i++)
                {
                    string attrFid = currentAttrs[i];
                    AttributeCardDefinition attrDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attrFid);
                    if (attrDef != null)
                    {
                        int currentLevel = attrDef.level;
                        //NOTE: Figure out which base-class, transform match it on the island (if any)
                        int indexOfBase = attrFid.LastIndexOf("_");
                        // The base is everything before the last underscore: "cannon_2" gives base
                        // "cannon". An id without an underscore is never upgraded.
                        if (indexOfBase != -1)
                        {
                            string baseid = attrFid.Substring(0, indexOfBase);
                            //ASSUMPTION: search for same base-class result in next level or above
                            MetaCard[] matchingCards = islandCards.CardsByPartialID("attribute", baseid);
                            // Each match above the starting level overwrites the slot, and
                            // currentLevel is not raised inside the loop. So with matches at
                            // levels 3 and then 2 for a level 1 slot, the slot ends as the level 2
                            // id, because that match comes last in the returned order.
                            foreach (var matchingCard in matchingCards)
                            {
                                AttributeCardDefinition matchingAttribute = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(matchingCard.FID);
                                if (matchingAttribute.level > currentLevel)
                                {
                                    currentAttrs[i] = matchingAttribute.friendlyID;
                                    updated = true;
                                }
                            }
                        }
                    }
                }

                if (updated)
                {
                    card.AssignedFIDs = currentAttrs.ToArray();
                }
            }

            //Force default attributes that are locked to a building type to the default on load
            if (def != null && def.DefaultAttributes() != null)
            {
                string[] defaultAttrs = def.DefaultAttributes();
                string[] defaultAttrsCheck = defaultAttrs;
                // This rebuilds the list from AssignedFIDs, so it sees any upgrades written by the
                // first pass.
                List<string> currentAttrs = new List<string>(card.AssignedFIDs);
                bool updated = false;
                for (int i = 0; i < currentAttrs.Count; i++)
                {
                    if (i >= defaultAttrsCheck.Count())
                    {
                        //NOTE: Because AssignedFID can be a larger than the defaultAttributes array after an upgrade, break if the array is about to go out of bounds.
                        break; 
                    }

                    string attrFid = currentAttrs[i];
                    AttributeCardDefinition attrDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attrFid);
                    if (attrDef == null)
                    {
                        continue;
                    }
                    // Only attributes flagged lockToBuilding are forced back. Unknown ids and
                    // unlocked attributes keep their current value at that index.
                    if(!attrDef.lockToBuilding)
                    {
                        continue;
                    }
                    if (attrFid == defaultAttrs[i])
                    {
                        continue;
                    }
                    // The slot is compared and reset by position, so a locked attribute at index 1
                    // is reset to defaultAttrs[1] and not searched for elsewhere.
                    currentAttrs[i] = defaultAttrs[i];
                    updated = true;
                }

                if (updated)
                {
                    card.AssignedFIDs = currentAttrs.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any slot, up to the ammo array's length, holds an attribute whose
    /// definition can rearm. If AssignedFIDs is shorter than AssignedAmmos and no rearmable slot
    /// came first, it returns false.
    /// </summary>
    public static bool CanReArm(this MetaCard card)
    {
        if (card.AssignedFIDs != null && card.AssignedAmmos != null)
        {
            // Any slot with a known definition that can rearm makes the card rearmable.
            for (int i = 0; i < card.AssignedAmmos.Length; i++)
            {
                if (i >= card.AssignedFIDs.Length)
                {
                    //ASSUMPTION: Should not happen ammo array size should match the attribute size,
                    return false;
                }

                string fid = card.AssignedFIDs[i];
                AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid);
                if (def != null && def.CanReArm())
                {
                    return true;
                }
            }
        }
        else //Note: Defaults
        {

             // With no assigned arrays, the building's default attributes decide, so a fresh
             // turret with a rearmable default attribute still reports true.
             BuildingCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
            if (def != null && def.DefaultAttributes() != null)
            {
                foreach (var attrFid in def.DefaultAttributes())
                {
                    AttributeCardDefinition attrDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attrFid);
                    if (attrDef != null && attrDef.CanReArm())
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when any rearmable slot sits at exactly 0 ammo. A card with either array null reports
    /// false.
    /// </summary>
    public static bool AmmoConsumed(this MetaCard card)
    {
        if (card.AssignedFIDs != null && card.AssignedAmmos != null)
        {
            for (int i = 0; i < card.AssignedAmmos.Length; i++)
            {
                if (i >= card.AssignedFIDs.Length)
                {
                    //ASSUMPTION: Should not happen ammo array size should match the attribute size,
                    return false;
                }
                string fid = card.AssignedFIDs[i];
                AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid);
                if (def != null && def.CanReArm())
                {
                    //ASSUMPTION: There is only one ammo provider for any given card
                    //Assumes that are not reducing consumption, 
                    if (card.AssignedAmmos[i] == 0)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only the first slot whose id equals FID is checked: it returns true if that slot is
    /// rearmable and empty, and false otherwise, even if a later slot holds the same id.
    /// </summary>
    public static bool AmmoConsumed(this MetaCard card, string FID)
    {
        if (card.AssignedFIDs != null && card.AssignedAmmos != null)
        {
            for (int i = 0; i < card.AssignedAmmos.Length; i++)
            {
                if (i >= card.AssignedFIDs.Length)
                {
                    //ASSUMPTION: Should not happen ammo array size should match the attribute size,
                    return false;
                }
                string cardFid = card.AssignedFIDs[i];
                if (cardFid == FID)
                {
                    AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(cardFid);
                    if (def != null && def.CanReArm())
                    {
                        //ASSUMPTION: There is only one ammo provider for any given card
                        //Assumes that are not reducing consumption, 
                        if (card.AssignedAmmos[i] == 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A card that cannot rearm, or that has no assigned arrays, counts as full. Otherwise the
    /// result is true only if a rearmable slot holds exactly 100, so 99 reports not full.
    /// </summary>
    public static bool HasFullAmmo(this MetaCard card)
    {
        if (!CanReArm(card))
        {
            return true;
        }

        if (card.AssignedFIDs != null && card.AssignedAmmos != null)
        {
            for (int i = 0; i < card.AssignedAmmos.Length; i++)
            {
                if (i >= card.AssignedFIDs.Length)
                {
                    //ASSUMPTION: Should not happen ammo array size should match the attribute size,
                    return false;
                }

                string fid = card.AssignedFIDs[i];
                AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid);
                if (def != null && def.CanReArm())
                {
                    //ASSUMPTION: There is only one ammo provider for any given card

                    if (card.AssignedAmmos[i] == 100)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        return true;
    }


    /// <summary>
    /// Returns the ammo of the first rearmable slot. It returns 0 when the card cannot rearm, and
    /// 100 when the arrays are null, which matches HasFullAmmo's treatment of default cards.
    /// </summary>
    public static int AssignedAmmo(this MetaCard card)
    {
        if (!CanReArm(card))
        {
            return 0;
        }

        if (card.AssignedFIDs != null && card.AssignedAmmos != null)
        {
            for (int i = 0; i < card.AssignedAmmos.Length; i++)
            {
                if (i >= card.AssignedFIDs.Length)
                {
                    //ASSUMPTION: Should not happen ammo array size should match the attribute size,
                    return 0;
                }

                string fid = card.AssignedFIDs[i];
                AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid);
                if (def != null && def.CanReArm())
                {
                    //ASSUMPTION: There is only one ammo provider for any given card

                    return card.AssignedAmmos[i];
                }
            }
            return 0;
        }

        return 100;
    }
    /// <summary>
    /// Picks the first assigned attribute when both arrays exist. Otherwise it takes the first of
    /// the building definition's default attributes, and returns null when the definition has none.
    /// </summary>
    public static string AssignedAttribute(this MetaCard card)
    {
        if (card.AssignedFIDs != null && card.AssignedAmmos != null)
        {
            //ASSUMPTION: There is only one ammo provider for any given card
            return card.AssignedFIDs[0];
        }
        //Note: No attribute, check against definition
        BuildingCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
        if (def.defaultAttributes != null)
        {
            //ASSUMPTION: There is only one ammo provider for any given card
            return def.defaultAttributes[0];
        }
        return null;
    }

    /// <summary>
    /// Returns 0 when no attribute is found. Otherwise it returns the drain defined on that
    /// attribute's definition.
    /// </summary>
    public static float AmmoDrain(this MetaCard card)
    {
        string fid = card.AssignedAttribute();
        if (fid == null)
        {
            return 0.0f;
        }
        AttributeCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid);
        return def.AmmoDrain();
    }


    /// <summary>
    /// Builds "commodity:amount" strings from the attribute's merged costs, scaled by the spent
    /// fraction. For example, a cost of 50 with 30 ammo gives 50 × 0.7 = 35, so the entry is
    /// "key:35". Unity's Mathf.Round sends halves to the even integer, so a cost of 5 at 50 ammo
    /// gives 2.5, which rounds to 2.
    /// </summary>
    public static List<string>  ScaledReloadCosts(this MetaCard card)
    {
        string attFid = card.AssignedAttribute();
        int ammo = card.AssignedAmmo();
        AttributeCardDefinition attDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attFid);
        float spendPercent = (ammo / 100.0f);
        //Merge Special and Regular Commodities
        Dictionary<string, int> costsMap = MonoSingletonAuto<CardDefinitionManager>.Instance.MergeCommoditiesMap(attDef.costs.ToList());
        List<string> reloadCosts = new List<string>();
        foreach (var kv in costsMap)
        {
            //Scale according to ammo consumption
            int scaledCost = (int) Mathf.Round(kv.Value * (1.0f - spendPercent));
            reloadCosts.Add(kv.Key + ":" + scaledCost);
        }
        return reloadCosts;
    }

    /// <summary>
    /// Returns an array of Infodialog text decorators that contain the current cost of each commodity
    /// </summary>
    public static List<VariableDecorator> ScaledReloadCostDecorators(this MetaCard card, bool full) 
    {
        // Returns an empty list when the card has no attribute, so callers can add the result to a
        // dialog without a null check.
        List<VariableDecorator> decorations = new List<VariableDecorator>();
        string attFid = card.AssignedAttribute();
        if(attFid != null) 
        { 
            int ammo = card.AssignedAmmo();
            AttributeCardDefinition attDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attFid);
            float spendPercent = (ammo / 100.0f);
            //Merge Special and Regular Commodities
            Dictionary<string, int> costsMap = MonoSingletonAuto<CardDefinitionManager>.Instance.MergeCommoditiesMap(attDef.costs.ToList());
            int index = 0;
            foreach (var kv in costsMap)
            {
                //Scale according to ammo consumption
                int scaledCost = (int) Mathf.Round(kv.Value * (1.0f - spendPercent));
                string preText = string.Empty;
                if (full)
                {
                    // With full set, the unscaled definition cost is shown, as if the ammo were
                    // fully spent.
                    scaledCost = kv.Value;
                }
                if (index == 0)
                {
                    preText = TextManager.Msg("INFODIALOG_ReloadCost");
                }
                // Decorator ids start at 99 and rise per commodity, and only the first one carries
                // the reload-cost label. scaledCost is declared inside the loop body, so each
                // lambda captures its own value rather than the last one.
                decorations.Add(VariableDecorator.Create(99 + index, preText, kv.Key, (() => scaledCost.ToString()), null));
                index++;
            }
        }
        return decorations;
    }

    /// <summary>
    /// Specific case where the attribute specifically being informed is an attribute upgrade. 
    /// In this case the infodialog may inform cost of upgrade attribute or possible default attribute 
    /// </summary>
    public static List<VariableDecorator> ReloadCostDecoratorsUpgrade(this MetaCard card)
    {
        // Shows the costs of the attribute the current one levels up to. When a commodity also
        // exists in the current costs with a different amount, the difference is added as a delta.
        List<VariableDecorator> decorations = new List<VariableDecorator>();
        string attFid = card.AssignedAttribute();
        if (attFid != null)
        {
            int ammo = card.AssignedAmmo();
            AttributeCardDefinition attDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(attFid);
            
            //Merge Special and Regular Commodities This comes with a '0' element
            Dictionary<string, int> baseCostMap = MonoSingletonAuto<CardDefinitionManager>.Instance.MergeCommoditiesMap(attDef.costs.ToList());

            float spendPercent = (ammo / 100.0f);
            int index = 0;

            //Merge Special and Regular Commodities
            string upgradeToId = attDef.levelUpID;
            // With no levelUpID, the current attribute is compared with itself, so every delta is
            // zero and none is shown.
            if (string.IsNullOrEmpty(upgradeToId))
            {
                upgradeToId = attFid;
            }
            AttributeCardDefinition upgradeToCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(upgradeToId);
            Dictionary<string, int> upgradeCostMap = MonoSingletonAuto<CardDefinitionManager>.Instance.MergeCommoditiesMap(upgradeToCard.costs.ToList());
            foreach (var kv in upgradeCostMap)
            {
                int cost = kv.Value;
                string preText = string.Empty;
                string displayCost = cost.ToString();
                if (index == 0)
                {
                    preText = TextManager.Msg("INFODIALOG_ReloadCost");
                }

                if (baseCostMap.ContainsKey(kv.Key))
                {
                    int baseCost = baseCostMap[kv.Key];
                    // For example, a base cost of 40 and an upgrade cost of 55 display "55" with
                    // delta "15". Equal costs drop the delta, and a negative difference shows with
                    // a minus sign.
                    string displayDelta = (cost - baseCost).ToString();
                    if (cost == baseCost)
                    {
                      decorations.Add(VariableDecorator.Create(99 + index, preText, kv.Key, (() => displayCost), null));
                    }
                    else
                    {
                       decorations.Add(VariableDecorator.Create(99 + index, preText, kv.Key, (() => displayCost), (() => displayDelta)));
                    }
                   
                }
                else
                {

                    decorations.Add(VariableDecorator.Create(99 + index, preText, kv.Key, (() => displayCost), null));
                }
                index++;
            }
        }
        return decorations;
    }

    /// <summary>
    /// Requires a rearmable card whose subtype allows partial reload. It then needs at least one
    /// island card sharing its common base that is not at full ammo.
    /// </summary>
    public static bool CanReArmMultiple(this MetaCard card)
    {
        if (!CanReArm(card))
        {
            return false;
        }

        //Verify that the building is a partial reload type that can partially reload
        if (!BuildingIsPartialReloadType(card))
        {
            return false;
        }

        BuildingCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>( card.FID);

        MetaCard[] similarCards = MissionManager.GetIslandCards().BuildingCardsByCommonBase(card);
        int usableCards = 0;
        foreach (MetaCard buildingCard in similarCards)
        {
            if (!buildingCard.HasFullAmmo())
            {
                usableCards++;
            }
        }
        
        return usableCards > 0;
    }


    /// <summary>
    /// Counts every island building of a reload subtype that is not full. If the island returns
    /// null for its building cards, the result is false.
    /// </summary>
    public static bool CanReArmAll(this MetaCard card)
    {
        MetaCard[] allDefenseCards = MissionManager.GetIslandCards().Cards("building");
        if (allDefenseCards == null)
        {
            return false;
        }
        
        int usableCards = 0;
        foreach (MetaCard buildingCard in allDefenseCards)
        {
            if (!buildingCard.BuildingIsReloadType())
            {
                continue;
            }

            if (buildingCard.HasFullAmmo())
            {
                continue;
            }
            usableCards++;
        }

        return usableCards > 0;
    }

    /// <summary>
    /// A card whose FID has no building definition is never a reload type.
    /// </summary>
    public static bool BuildingIsReloadType(this MetaCard card)
    {
        BuildingCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
        if (cardDef == null)
        {
            return false;
        }

        return reloadBuildingTypes.Contains(cardDef.buildingSubType);
    }

    public static bool BuildingIsPartialReloadType(this MetaCard card)
    {
        BuildingCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
        if (cardDef == null)
        {
            return false;
        }

        return partialReloadBuildingTypes.Contains(cardDef.buildingSubType);
    }
    /// <summary> 
    /// Returns a list of all attributes associated with the card. 
    /// </summary> 
    public static List<string> CombinedAttributes(this MetaCard card)
    {
        // Assigned attributes come first in their slot order, followed by the island's extra
        // attributes. Duplicates between the two are kept.
        List<string> everything = new List<string>();

        //Assigned Attributes
        if (card.AssignedFIDs != null)
        {
            foreach(string asgn in card.AssignedFIDs)
            {
                everything.Add(asgn);
            }
        }
        //Marooned Attributes
        everything.AddRange(card.ExtraAttributes());
        return everything;
    }

    public static List<string> ExtraAttributes(this MetaCard card)
    {
        List<string> extraAttributes = new List<string>();
        //Marooned Troops
        IslandCards ic = MissionManager.GetIslandCards();
        if ( ic != null)
        {
            extraAttributes.AddRange(ic.MetaTroopList());
        }
        return extraAttributes;
    }

    public static Dictionary<string, int> ExtraAttributesMap(this MetaCard card)
    {
        // Counts how often each extra attribute occurs: ["a","b","a"] gives {a:2, b:1}.
        Dictionary<string, int> extraAttributes = new Dictionary<string, int>();
        List<string> attributes = ExtraAttributes(card);
        foreach (string att in attributes)
        {
            if (!extraAttributes.ContainsKey(att))
            {
                extraAttributes[att] = 0;
            }
            extraAttributes[att]++;
        }
        return extraAttributes;
    }

    public static GridLocation GridLocation(this MetaCard card)
    {
        // The constructor takes the row (GridY) first and the column (GridX) second.
        GridLocation gl = new GridLocation(card.GridY, card.GridX);
        return gl;
    }

    public static List<GridLocation> GridLocations(this MetaCard card)
    {
        // Lists the anchor cell first, then walks the definition's layout. Each entry other than
        // -1 is a direction, offset by the card's rotation GridA, and each step starts from the
        // previous cell rather than from the anchor. For example, layout [0, -1, 2] with rotation
        // 1 gives the anchor, then its neighbour 1, then that cell's neighbour 3. With no building
        // definition, only the anchor is returned.
        List<GridLocation> locations = new List<GridLocation>();
        GridLocation gl = new GridLocation(card.GridY, card.GridX);
        int rotation = card.GridA;

        locations.Add(gl);

        BuildingCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
        if (cardDef != null)
        {
            foreach (int l in cardDef.layout)
            {
                if (l != -1)
                {
                    //ASSUMPTION: all modules do not have a layout rotation, just the location rotation
                    gl = gl.GetNeighbour(l + rotation);
                    locations.Add(gl);
                }
            }
        }

        return locations;
    }
}
