/*
 * Parses one location's stage list from JSON and also indexes it by uid for lookups.
 */
using System.Collections.Generic;

public class ActionStageLocation
{
    public string locationName = null;
    public List<ActionStageDefinition> actionStageDefinitions = null;
    public Dictionary<string, ActionStageDefinition> actionStageDefinitionMap = new Dictionary<string, ActionStageDefinition>();
    
    public ActionStageLocation(string location, string json)
    {
        actionStageDefinitions = ZALVATIAJson.ToObject<List<ActionStageDefinition>>(json,ZALVATIAJson.JsonLib.UnityJson);
        foreach (var ad in actionStageDefinitions)
        {
            // If two stages share a uid, the later one replaces the earlier in the map, while the
            // list keeps both.
            actionStageDefinitionMap[ad.uid] = ad;
        }
        this.locationName = location;
    }
}
