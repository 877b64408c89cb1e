/*
 * Holds one card or attribute at an x, y, angle triple; Clone copies the identifier and
 * coordinates into a new object and leaves winnable unset.
 */
using UnityEngine;

public class MetaIslandPlacementData
{
    public string cardFID;
    public int[] xya;
    public string[] winnable;

    public MetaIslandPlacementData()
    {
    }

    public MetaIslandPlacementData(string fid, int x, int y, int an)
    {
        cardFID = fid;
        xya = new int[3] { x, y, an };
    }

    public MetaIslandPlacementData Clone()
    {
        return new MetaIslandPlacementData
        {
            cardFID = (string)cardFID.Clone(),
            xya = (int[])xya.Clone()
        };
    }
}
