/*
 * Holds the purchase catalogue. Each PurchaseItem lists the card identifiers it grants and its
 * costs as "commodity:value" strings, and reports a per-commodity price, with a large sentinel
 * when a price is missing. MetaPurchaseManager requests the purchase file, parses it and indexes
 * the items in two maps, one by each granted identifier and one by item id, which back all its
 * lookups. The maps stay null until the load callback has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class PurchaseItem
{
    public string[] items;
    public string[] visibilityCriteria;
    public string[] costs;
    public string id;
    public string context;
    public bool discountWeapon;
    public string cardIcon;

    /// <summary>
    /// Sentinel returned when a commodity price is absent or malformed; the CanBuyWith properties
    /// test against it.
    /// </summary>
    const int goldCostNotFound = 99999999;
    const int cashCostNotFound = 99999999;
    const int tokenCostNotFound = 99999999;
    
    public bool CanBuyWithGold
    {
        get
        {
            return GoldCost != goldCostNotFound;
        }
    }

    public bool CanBuyWithCash
    {
        get
        {
            return CashCost != cashCostNotFound;
        }
    }

    public bool CanBuyWithTokens
    {
        get
        {
            return TokenCost != tokenCostNotFound;
        }
    }

    public int GoldCost
    {
        get
        {
            return CommodityCost("commodityGold", goldCostNotFound);
        }
    }

    public int DiscountGoldCost
    {
        get
        {
            int cost = CommodityCost("commodityGold", goldCostNotFound);
            return cost;
        }
    }

    public int CashCost
    {
        get
        {
            return CommodityCost("commodityCash", cashCostNotFound);
        }
    }

    public int DiscountCashCost
    {
        get
        {
            int cost = CommodityCost("commodityCash", cashCostNotFound);
            return cost;
        }
    }

    public int TokenCost
    {
        get
        {
            return CommodityCost("commodityToken", tokenCostNotFound);
        }
    }

    public int DiscountTokenCost
    {
        get
        {
            return TokenCost;
        }
    }

    public bool CanAfford()
    {
        return false;
    }
    
    /// <summary>
    /// Takes the first cost entry whose text contains the commodity name. "commodityGold:250"
    /// yields 250, while "commodityGold" with no value, or with a non-numeric value, yields
    /// notFound.
    /// </summary>
    private int CommodityCost(string commodity, int notFound)
    {
        int idx = CollectionExtensionMethods.FindIndex(costs, 0, (x) => { return (x.Contains(commodity)); });

        if (idx == -1)
            return notFound;

        string[] cost = costs[idx].Split(':');

        if (cost.Length != 2)
            return notFound;

        int value;

        if (!int.TryParse(cost[1], out value))
        {
            return notFound;
        }

        return value;
    }

    public string Commodity()
    {
        return costs[0];
    }

    /// <summary>
    /// Reads only the first cost entry. When the parse fails, int.TryParse leaves value at 0,
    /// commodity is unchanged and false is returned.
    /// </summary>
    public bool ExtractCommodityTypeAndValue(ref string commodity, ref int value)
    {
        string[] cost = costs[0].Split(':');
        if (cost.Length == 2)
        {
            if (Int32.TryParse(cost[1], out value))
            {
                commodity = cost[0];
                return true;
            }
        }

        return false;
    }
}

public sealed class MetaPurchaseManager : MonoSingletonAuto<MetaPurchaseManager>
{
    public class ListPurchaseItem
    {
        public List<PurchaseItem> data;
    }

    List<PurchaseItem> metaPurchaseItems;
    Dictionary<string, List<PurchaseItem>> metaPurchaseIDToItemMap;
    Dictionary<string, PurchaseItem> metaPurchaseUIDToItemMap;

    /// <summary>
    /// Matches the one data file requested by LoadData.
    /// </summary>
    public int EnumerateData()
    {
        return 1;
    }
    
    public void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("Purchase.JSON", (data) =>
        {
            metaPurchaseItems = ZALVATIAJson.ToObject<List<PurchaseItem>, ListPurchaseItem>(data, ZALVATIAJson.JsonLib.UnityJson);
            BuildPurchaseMap();
        });
    }

    void BuildPurchaseMap()
    {
        metaPurchaseIDToItemMap = new Dictionary<string, List<PurchaseItem>>();
        metaPurchaseUIDToItemMap = new Dictionary<string, PurchaseItem>();
        
        foreach (PurchaseItem item in metaPurchaseItems)
        {
            // An item is added under every identifier it grants, so one identifier can map to
            // several items.
            foreach (string fid in item.items)
            {
                if (!metaPurchaseIDToItemMap.ContainsKey(fid))
                {
                    metaPurchaseIDToItemMap[fid] = new List<PurchaseItem>();
                }

                metaPurchaseIDToItemMap[fid].Add(item);
            }

            // If an id repeats, the last item read wins.
            metaPurchaseUIDToItemMap[item.id] = item;
        }
    }

    /// <summary>
    /// Returns null for an unknown identifier; otherwise returns the list held by the map itself.
    /// </summary>
    public List<PurchaseItem> GetPurchaseItemsByCardID(string friendlyID)
    {
        List<PurchaseItem> items = null;
        if(!metaPurchaseIDToItemMap.TryGetValue(friendlyID, out items))
        {
            return null;
        }

        return items;
    }

    /// <summary>
    /// Null when the identifier is unknown; otherwise a new list, which is empty when no item has
    /// that context.
    /// </summary>
    public List<PurchaseItem> GetPurchaseItemsByCardIDAndContext(string friendlyID, string context)
    {
        List<PurchaseItem> items = GetPurchaseItemsByCardID(friendlyID);
        if (items == null) return null;

        List<PurchaseItem> systemList = items.Where(x => 
        { 
            return x.context == context;
        }).Select(x =>
        {
            return x;
        }).ToList();

        return systemList;
    }

    public PurchaseItem GetPurchaseItem(string uid)
    {
        PurchaseItem item = null;
        if (!metaPurchaseUIDToItemMap.TryGetValue(uid, out item))
        {
            return null;
        }

        return item;
    }

    public bool CanAffordItem(PurchaseItem item)
    {
        return item.CanAfford();
    }
}
