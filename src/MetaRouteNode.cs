/*
 * Plain data holder for a route node's ID, plot, grid row and column, and its entry and exit
 * directions.
 */
using UnityEngine;

public class MetaRouteNode
{
    public enum Direction
    {
        None,
        North,
        East,
        South,
        West
    };

    public int ID;
    public int PlotID;
    public int Row;
    public int Column;
    public Direction IncomingDirection;
    public Direction OutgoingDirection;
}
