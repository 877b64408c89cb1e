/*
 * Map region records are loaded from a server data file and looked up by integer ID. LoadData asks
 * ServerDataManager for the file; its callback replaces the record list and clears the ID-to-index
 * map. Get rebuilds that map on first use from whatever list is loaded, so it relies on the load
 * callback having run first. The name getters return an empty string for an unknown ID.
 */
using System.Collections.Generic;


public static class MapPlotData
{

    // json shape
    public sealed class Info
    {
        public int ID;

        public string name;
        public int[] adjacents;
        public int unlockCost;
    }

    private static List<Info> stateInfo = null;
    private static Dictionary<int,int>   mapIDtoIndex;

    public static Info Get(int id)
    {
        // lazily builds the lookup from the IDs in the loaded plot data
        if (mapIDtoIndex == null )
        {
            mapIDtoIndex = new Dictionary<int, int>();
            for (int i = 0; i < stateInfo.Count; ++i)
            {
                // Dictionary.Add throws if two records share an ID, so IDs in the data file must
                // be unique.
                mapIDtoIndex.Add( stateInfo[ i ].ID, i );
            }
        }

        int index = 0;
        if( mapIDtoIndex.TryGetValue( id, out index ) )
        {
            return stateInfo[ index ];
        }
        return null;
    }

    public static string GetLocalisedName( int id )
    {
        Info info = Get( id );
        // The text key is the record's name with "STATE_US_" in front, so a record named
        // "NewMap_A_2" is looked up as "STATE_US_NewMap_A_2".
        return (info != null) ? TextManager.Msg("STATE_US_"+info.name) : string.Empty;
    }

    public static string GetNonLocalisedName( int id )
    {
        Info info = Get( id );
        return ( info != null ) ? info.name : string.Empty;
    }

    public static void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "PlotData.JSON", ( string data ) => {
            // data json format is 

            // {"type":"mapStructure", "map":[ { "ID":0,"name":"NewMap_A_2","adjacents":[0,1,0,0],"unlockCost":2 },{ "ID":1,"name":"NewMap_B_1","adjacents":[0,1,0,0],"unlockCost":2 }] }
            stateInfo = ZALVATIAJson.ToObject< List<Info> >( data, ZALVATIAJson.JsonLib.UnityJson );
            // Clearing the map makes the next Get rebuild it against the new list, so indices from
            // a previous load are never used.
            mapIDtoIndex = null;
        } );
    }
}
