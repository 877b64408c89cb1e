/*
 * Runs A* over a hex grid, from a start cell to one destination or to whichever of several goal
 * cells is reached first. Each expansion looks at six neighbours and skips blocked or closed
 * cells. New nodes are scored with g as the accumulated traversal cost and h as the hex distance;
 * an open node is re-queued under its new f when a cheaper route to it turns up. The search stops
 * when a goal is dequeued and walks parent links back into a start-to-goal list, or returns null
 * when the queue runs dry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PathFinding : MonoSingletonAuto<PathFinding>
{

    public PathFinding()
    {
    }

    public List<GridCell> CalculatePath(GridCell start, GridCell destination)
    {
        PriorityQueue queue = new PriorityQueue();
        // Contains compares nodes by reference, which works because the open list never holds two
        // nodes for one location; the neighbour check below matches by location instead.
        List<PathNode> closedSet = new List<PathNode>();

        PathNode startNode = new PathNode(start);
        Hex destinationHex = new Hex(destination.Location);

        queue.Enqueue(0, startNode);

        while (!queue.IsEmpty)
        {
            PathNode currNode = queue.Dequeue();

            //already processed this node, skip
            if (closedSet.Contains(currNode))
                continue;

            closedSet.Add(currNode);

            // Indices 0 to 5 ask GetNeighbour for each of the six hex directions.
            for (int i = 0; i < 6; i++)
            {
                GridLocation currLocation = currNode.cell.Location;
                GridLocation neighborLocation = currLocation.GetNeighbour(i);
                GridCell neighbourCell = currNode.cell.Parent.Cell(neighborLocation);
                if (neighbourCell != null)
                {
                    //if this one is blocked or we've processed it, skip it
                    if (neighbourCell.PathBlocked() || closedSet.FindIndex(x => x.cell.Location == neighbourCell.Location) >= 0)
                        continue;

                    PathNode neighborNode = queue.FindFromLocation(neighbourCell.Location);
                    //if it's not already on our open list, calculate and store heuristics and then add to open list
                    if (neighborNode == null)
                    {
                        neighborNode = new PathNode(neighbourCell);
                        neighborNode.parent = currNode;
                        // Example: from a node with g 4 into a cell of cost 2 that is 3 hexes from
                        // the goal, g becomes 6, h is 3 and f is 9.
                        neighborNode.g = currNode.g + neighbourCell.PathTraversalCost();
                        neighborNode.h = Hex.Distance(neighborNode.hex, destinationHex);
                        neighborNode.f = neighborNode.g + neighborNode.h;

                        queue.Enqueue(neighborNode.f, neighborNode);
                    }
                    //otherwise, if g score is better through our current path, update heuristics
                    else if (currNode.g + neighbourCell.PathTraversalCost() < neighborNode.g)
                    {
                        // The old f is needed because the queue files nodes under their f;
                        // removing under the new value would miss the entry and leave a stale copy
                        // queued.
                        float oldF = neighborNode.f;

                        neighborNode.parent = currNode;
                        neighborNode.g = currNode.g + neighbourCell.PathTraversalCost();
                        neighborNode.f = neighborNode.g + neighborNode.h;

                        queue.Remove(oldF, neighborNode);
                        queue.Enqueue(neighborNode.f, neighborNode);
                    }
                }
            }

            //have completed path, build final list of nodes and return it
            if (currNode.cell == destination)
            {
                // The goal is accepted only once dequeued; pushing from the goal back to the start
                // and listing the stack top-first puts the start cell first and the goal last, and
                // a start equal to the destination gives a one-cell list.
                Stack<GridCell> pathNodes = new Stack<GridCell>();
                //trace path nodes back from goal, pushing them onto our stack
                for (PathNode curr = currNode; curr != null; curr = curr.parent)
                {
                    pathNodes.Push(curr.cell);
                }

                //full path found, return as list
                return pathNodes.ToList();
            }
        }

        // Null means every reachable cell was closed without reaching the destination.
        return null;
    }

    public List<GridCell> CalculatePathMultipleGoals(GridCell start, List<GridCell> goals)
    {
        PriorityQueue queue = new PriorityQueue();
        List<PathNode> closedSet = new List<PathNode>();

        PathNode startNode = new PathNode(start);

        // Goals are converted to hex coordinates once, not again for each neighbour.
        List<Hex> hexGoals = new List<Hex>(goals.Count);
        foreach (GridCell goal in goals)
            hexGoals.Add(goal.Location.ToHex());

        queue.Enqueue(0, startNode);

        while (!queue.IsEmpty)
        {
            PathNode currNode = queue.Dequeue();

            //already processed this node, skip
            if (closedSet.Contains(currNode))
                continue;

            closedSet.Add(currNode);

            for (int i = 0; i < 6; i++)
            {
                GridLocation currLocation = currNode.cell.Location;
                GridLocation neighborLocation = currLocation.GetNeighbour(i);
                GridCell neighbourCell = currNode.cell.Parent.Cell(neighborLocation);
                if (neighbourCell != null)
                {
                    //if this one is blocked or we've processed it, skip it
                    if (neighbourCell.PathBlocked() || closedSet.FindIndex(x => x.cell.Location == neighbourCell.Location) >= 0)
                        continue;

                    PathNode neighborNode = queue.FindFromLocation(neighbourCell.Location);
                    //if it's not already on our open list, calculate and store heuristics and then add to open list
                    if (neighborNode == null)
                    {
                        neighborNode = new PathNode(neighbourCell);

                        // The heuristic is the hex distance to the nearest goal; for example,
                        // distances 5 and 2 give h 2. With an empty goal list h stays
                        // int.MaxValue, and the search closes every reachable cell before
                        // returning null.
                        int minH = int.MaxValue;
                        foreach (Hex goalHex in hexGoals)
                        {
                            int potentialH = Hex.Distance(neighborNode.hex, goalHex);
                            minH = Mathf.Min(potentialH, minH);
                        }

                        neighborNode.parent = currNode;
                        neighborNode.g = currNode.g + neighbourCell.PathTraversalCost();
                        neighborNode.h = minH;
                        neighborNode.f = neighborNode.g + neighborNode.h;

                        queue.Enqueue(neighborNode.f, neighborNode);
                    }
                    //otherwise, if g score is better through our current path, update heuristics
                    else if (currNode.g + neighbourCell.PathTraversalCost() < neighborNode.g)
                    {
                        float oldF = neighborNode.f;

                        neighborNode.parent = currNode;
                        neighborNode.g = currNode.g + neighbourCell.PathTraversalCost();
                        neighborNode.f = neighborNode.g + neighborNode.h;

                        queue.Remove(oldF, neighborNode);
                        queue.Enqueue(neighborNode.f, neighborNode);
                    }
                }
            }

            //have completed path, build final list of nodes and return it
            foreach (GridCell goal in goals)
            {
                // Goals are checked against each dequeued cell, so the first goal the search
                // dequeues ends it.
                if (currNode.cell == goal)
                {
                    Stack<GridCell> pathNodes = new Stack<GridCell>();
                    //trace path nodes back from goal, pushing them onto our stack
                    for (PathNode curr = currNode; curr != null; curr = curr.parent)
                    {
                        pathNodes.Push(curr.cell);
                    }

                    //full path found, return as list
                    return pathNodes.ToList();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Search record for one cell: a parent link for rebuilding the path, cached hex coordinates,
    /// and the scores f = g + h.
    /// </summary>
    public class PathNode
    {
        public PathNode parent;

        public GridCell cell;
        public Hex hex;

        public float f;
        public float g;
        public float h;

        public PathNode(GridCell cell)
        {
            parent = null;
            this.cell = cell;
            this.hex = new Hex(cell.Location);
            this.f = 0;
            this.g = 0;
            this.h = 0;
        }
    }

    /// <summary>
    /// Buckets nodes by f in a SortedDictionary, so First() returns the lowest f; nodes with equal
    /// f share one list, and a key is dropped once its list is empty so IsEmpty stays accurate.
    /// </summary>
    public class PriorityQueue
    {
        private SortedDictionary<float, List<PathNode>> list = new SortedDictionary<float, List<PathNode>>();

        public void Enqueue(float priority, PathNode value)
        {
            List<PathNode> values;
            if (!list.TryGetValue(priority, out values))
            {
                values = new List<PathNode>();
                list.Add(priority, values);
            }
            values.Add(value);
        }

        public PathNode Dequeue()
        {
            var pair = list.First();
            // On an empty queue First() throws, so callers check IsEmpty before dequeuing.
            var v = pair.Value.Pop(0);
            if (pair.Value.Count == 0)
            {
                list.Remove(pair.Key);
            }
            return v;
        }

        /// <summary>
        /// Scans every bucket in turn, matching by location rather than by reference.
        /// </summary>
        public PathNode FindFromLocation(GridLocation location)
        {
            foreach (KeyValuePair<float, List<PathNode>> item in list)
            {
                var index = item.Value.FindIndex(x => x.cell.Location == location);
                if (index >= 0)
                {
                    return item.Value[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing if the priority key is missing or the node is not in that bucket.
        /// </summary>
        public void Remove(float priority, PathNode value)
        {
            List<PathNode> values;
            if (list.TryGetValue(priority, out values))
            {
                values.Remove(value);
                if(values.Count == 0)
                {
                    list.Remove(priority);
                }
            }
        }

        public bool IsEmpty
        {
            get { return !list.Any(); }
        }
    }
}
