/*
 * Loads action stage data from server files in two steps. LoadData1 fills the location info table.
 * LoadData2 uses the location names from that table to request one stage file per base location.
 * Both steps store data inside callbacks, so LoadData2 only sees the locations whose info has
 * already arrived. Lookups then search these tables. A text token shows the enemy count of
 * whichever stage was last set with SetTokenizingStage.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ActionStageManager : MonoSingletonAuto<ActionStageManager>
{
    private Dictionary<string, ActionStageLocation> actionStageLocations = new Dictionary<string, ActionStageLocation>();
    private Dictionary<string, ActionStageLocationInfo> actionStageLocationInfo = new Dictionary<string, ActionStageLocationInfo>();

    /// <summary>
    /// The stage is kept here for the &lt;NUMENEMIES&gt; token delegate, which reads it when text
    /// is resolved.
    /// </summary>
    private ActionStage tokenizingStage = null;  //we need to retain the stage since the token replacement delegate won't be called inside of a MonoBehavior Update()

    public void Awake()
    {
        RegisterTextTokens();
    }

    public void LoadData1()
    {
        string dataFileName = "ActionStage_Locations.JSON";
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
            dataFileName,
            delegate(string data)
            {
                // cache data
                List<ActionStageLocationInfo> locationInfos = ZALVATIAJson.ToObject<List<ActionStageLocationInfo>>(data, ZALVATIAJson.JsonLib.UnityJson);
                // Each entry is keyed by its locationName, so a later entry with the same name
                // replaces an earlier one.
                foreach (ActionStageLocationInfo location in locationInfos)
                {
                    actionStageLocationInfo[location.locationName] = location;
                }
            }
        );
    }

    //now divide the locations into their own file.
    public void LoadData2()
    {
        //create a list of locations, and then call it for each location
        List<string> locations = new List<string>();
        foreach (KeyValuePair<string, ActionStageLocationInfo> locationInfo in actionStageLocationInfo)
        {
            // A name such as base:sub is reduced to the part before the colon. AddUnique keeps a
            // base shared by several sub-locations from being requested more than once.
            string[] subLocation = locationInfo.Value.locationName.Split(':');
            string locationKey = subLocation[0];
            locations.AddUnique(locationKey);
        }

        foreach (var locationName in locations)
        {
            string dataFileName = "ActionStages_" + locationName + ".JSON";
            // Each callback keeps its own copy of the location name and stores the parsed file
            // under it.
            string useLoc = locationName;
            MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
                dataFileName,
                delegate(string data)
                {
                    actionStageLocations[useLoc] = new ActionStageLocation(useLoc, data);
                }
            );
        }
    }

    public ActionStageDefinition GetStageDefinition(string locationKey, string stageUID)
    {
        ActionStageLocation asl = null;
        ActionStageDefinition ret = null;
        if (actionStageLocations.TryGetValue(locationKey, out asl))
        {
            asl.actionStageDefinitionMap.TryGetValue(stageUID, out ret);
        }

        // If the stage is not in the given location, every loaded location is searched, and the
        // first match in dictionary enumeration order is returned. The result is null when no
        // location has the uid.
        if (ret == null) // if we couldn't find the location-specific stage in that location, maybe a previous action jump put us in that location?
        {
            foreach (var item in actionStageLocations)
            {
                item.Value.actionStageDefinitionMap.TryGetValue(stageUID, out ret);
                if (ret != null)
                    break;
            }

        }
        return ret;
    }

    public ActionStageLocationInfo LocationInfo(string locationKey)
    {
        ActionStageLocationInfo ret = null;
        if (actionStageLocationInfo.TryGetValue(locationKey, out ret))
        {
            return ret;
        }
        return null;
    }

    /// <summary>
    /// An unknown location gives an empty array instead of null. A stage is included when one of
    /// its Decks entries exactly matches deckName.
    /// </summary>
    public string[] StageUIDsByDeck(string locationKey, string deckName)
    {
        List<String> uids = new List<string>();

        bool foundLocation = actionStageLocations.ContainsKey(locationKey);
        if (foundLocation == false)
            return uids.ToArray(); // return empty

        ActionStageLocation asl = actionStageLocations[locationKey];
        foreach (var ad in asl.actionStageDefinitions)
        {
            int index = Array.FindIndex(ad.Decks, x => x == deckName);
            if (index != -1)
                uids.Add(ad.uid);
        }
        return uids.ToArray();
    }

    void RegisterTextTokens()
    {
        TextManager.RegisterTokenDelegate("<NUMENEMIES>", delegate(string token, string key)
        {
            // The token shows this fallback text until a stage has been set.
            if (tokenizingStage == null)
            {
                return "CANNOT EVALUATE";
            }
            return tokenizingStage.NumEnemies().ToString();
        });
    }

    public void SetTokenizingStage(ActionStage stage)
    {
        tokenizingStage = stage;
    }
}
