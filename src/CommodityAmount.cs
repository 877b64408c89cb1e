/*
 * Holds a commodity name and amount, and builds lists of them from cost strings such as
 * "commodityGold:500", with each amount adjusted by the named buff through BuffManager and
 * rounded. GetImmediateLevelUpCost adds the gem value of the remaining build time to the gem
 * values of gold, oil and elixir costs, and returns the total as one gem amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommodityAmount
{
    public CommodityAmount(string commodity,int amount)
    {
        this.commodity = commodity;
        this.amount = amount;
    }

    private string commodity;
    public string Commodity
    {
        get { return commodity; }
    }

    private int amount;
    public int Amount
    {
        get { return amount; }
    }
    static public List<CommodityAmount> CostStringToCommodityList(string[]costString, string buffname)
    {
        List<CommodityAmount> ret = new List<CommodityAmount>();
        
        if (costString != null)
        {
            for (int i = 0; i < costString.Length; i++)
            {
                // An entry is skipped if it does not have exactly one colon, if its name does not
                // start with "commodity", or if its amount does not parse as an integer. A null
                // array gives an empty list.
                string[] splitCost = costString[i].Split(':');

                if (splitCost.Length == 2)
                {
                    if (splitCost[0].StartsWith("commodity"))
                    {
                        string commodity = splitCost[0];
                        int commodityAmount = 0;
                        if (Int32.TryParse(splitCost[1], out commodityAmount))
                        {
                            commodityAmount = Mathf.RoundToInt(MonoSingletonAuto<BuffManager>.Instance.ModifyStat(commodityAmount, buffname));

                            ret.Add(new CommodityAmount(commodity,commodityAmount));
                        }
                    }
                }
            }
        }

        return ret;
    }

    private static Dictionary<string, int> cachedCommodityToGemsCfg = new Dictionary<string, int>();

    static public CommodityAmount GetImmediateLevelUpCost(string[]costString, string buffName, TimeSpan buildTime)
    {
        int gemCost = 0;
        List<CommodityAmount> costStrings = CostStringToCommodityList(costString, buffName);

        // The build time is always converted, so a cost list that is empty still costs gems for
        // the time.
        gemCost += MetaConstsManager.TimeToHard(buildTime);
        

        // Commodity names other than these three, including gems, add nothing to the total.
        foreach (CommodityAmount cost in costStrings)
        {
            switch (cost.Commodity)
            {
                case "commodityGold":
                {
                    gemCost += MetaConstsManager.GoldToHard(cost.Amount);
                }
                break;
                case "commodityOil":
                {
                    gemCost += MetaConstsManager.OilToHard(cost.Amount);
                }
                break;
                case "commodityElixir":
                {
                    gemCost += MetaConstsManager.ElixirToHard(cost.Amount);
                }
                break;
            }
        }

        return new CommodityAmount("commodityGem", gemCost);
    }
};
