/*
 * Card definition whose GetSellRewards parses sellReward entries of the form "commodity:value"
 * into pairs, so "gold:50" gives (gold, 50).
 */
using System.Collections.Generic;

[System.Serializable]
public class MiscCardDefinition : CardDefinition
{
    public int levelUpTime;
    public string[] stringData;
    public string backgroundColour;
    public string cardIcon;
    public string[] sellReward;

    public List<KeyValuePair<string, int>> GetSellRewards()
    {
        // Null input returns null. Entries that are malformed, lack a commodity or have a
        // non-numeric value are skipped, which can leave an empty list.
        if (sellReward == null)
        {
            return null;
        }

        List<KeyValuePair<string, int>> results = new List<KeyValuePair<string, int>>();
        
        foreach (string item in sellReward)
        {
            string[] parts = item.Split(':');
            if (parts.Length == 2)
            {
                string commodity = parts[0];
                int value;
                if (!string.IsNullOrEmpty(commodity) && int.TryParse(parts[1], out value))
                {
                    results.Add(new KeyValuePair<string, int>(commodity, value));
                }
            }
        }

        return results;
    }
}
