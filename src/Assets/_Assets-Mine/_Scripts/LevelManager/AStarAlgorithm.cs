/*
 * Finds least-cost routes over a graph of numbered nodes joined by two-way paths, held in one
 * shared instance. Callers register nodes with AddNode before linking them with AddPath, which
 * stores a single Path object under both directions and computes its travel time from node
 * distance and speed. Each search first rebuilds a straight-line heuristic toward the destination.
 * It then runs a best-first search over a list that is resorted after every expansion, skipping
 * paths that are destroyed, chasms, or water the mover cannot cross. The villager, cow and vehicle
 * searches scale each path time by FakeTime, which stays 0 until GenerateFakeTime sets it, while
 * CalculateOptimalReal uses the unscaled time.
 */
using UnityEngine;
using System.Collections.Generic;

public class AStarAlgorithm
{
    /// <summary>
    /// One undirected edge; the same instance is reachable from both end nodes in pathDict_, so
    /// changes to speed, type or IsDestroyed apply in both directions.
    /// </summary>
    class Path
    {
        /// <summary>
        /// Set by RemovePath; searches then treat the edge as blocked while it stays in the tables.
        /// </summary>
        public bool IsDestroyed = false;
        public int StartID;
        public int EndID;
        public float Speed = 1.0f;          // Current speed of person on this path
        /// <summary>
        /// Distance between the end nodes divided by Speed, or float.MaxValue when Speed is zero or
        /// below.
        /// </summary>
        public float TimeTaken = 0.0f;
        /// <summary>
        /// Multiplier on TimeTaken in the weighted searches; it starts at 0, which makes the edge
        /// cost nothing until GenerateFakeTime assigns it.
        /// </summary>
        public float FakeTime = 0.0f;       // Simulates its easier to go down hill

        public PathType Type;
        public float FootOffset;      // Foot offset for slopes, cause it is not smooth anymore
    }

    /// <summary>
    /// Stored on each Path; Water and Chasm are the types the searches test to block an edge.
    /// </summary>
    public enum PathType
    {
        Normal = 0,
        Water,
        Slope,
        Chasm,
    }

    public const float WATER_SPEED = 0.25f;
    public const float CLIFF_SPEED = 0.25f;
    #region <---Singleton--->
    static private AStarAlgorithm instance_;
    static public AStarAlgorithm Instance
    {
        get
        {
            if (instance_ == null)
                instance_ = new AStarAlgorithm();
            return instance_;
        }
    }
    #endregion

    private AStarAlgorithm() 
    {
    }

    // Pathdict is bi-directional, use position table for end node position
    List<Path> pathList_ = new List<Path>();
    /// <summary>
    /// Straight-line distance to the current search destination, halved; rebuilt by every search
    /// through CalculateHeuristic.
    /// </summary>
    Dictionary<int, float> heuristicTable_ = new Dictionary<int, float>();
    Dictionary<int, Vector3> positionTable_ = new Dictionary<int, Vector3>();
    /// <summary>
    /// Adjacency map: pathDict_[a][b] is the Path between a and b, entered under both a and b.
    /// </summary>
    Dictionary<int, Dictionary<int, Path>> pathDict_ = new Dictionary<int, Dictionary<int, Path>>();


    /// <summary>
    /// Search scratch state shared by every search and cleared at the start of each, so two
    /// searches running at once would mix their results.
    /// </summary>
    Dictionary<int, Node> visitedNodes_ = new Dictionary<int, Node>();
    /// <summary>
    /// Open list kept sorted by Weight + Heuristic; a node may be queued several times with
    /// different weights, and the later copies are dropped when popped.
    /// </summary>
    List<Node> priorityQueue_ = new List<Node>();

    public Vector3 GetNodePosition(int id)
    {
        return positionTable_[id];
    }

    /// <summary>
    /// Empties the graph so a new one can be built; the search scratch collections are left alone
    /// because each search clears them itself.
    /// </summary>
    public void Clean()
    {
        // Dictionaries needs to be destroyed
        heuristicTable_.Clear();
        positionTable_.Clear();
        pathList_.Clear();
        pathDict_ = new Dictionary<int, Dictionary<int, Path>>();
    }

    /// <summary>
    /// Marks the edge destroyed instead of removing it; because the Path is shared, both directions
    /// become blocked. Does nothing if start has no path to end.
    /// </summary>
    public void RemovePath(int start, int end)
    {
        if(pathDict_.ContainsKey(start))
        {
            if (pathDict_[start].ContainsKey(end))
            {
                pathDict_[start][end].IsDestroyed = true;
            }
        }
    }

    /// <summary>
    /// Every node must be added here before AddPath links it, since path times and heuristics look
    /// up positions; Dictionary.Add throws on a repeated id.
    /// </summary>
    public void AddNode(int id, Vector3 pos)
    {
        positionTable_.Add(id, pos);
        heuristicTable_.Add(id, 0.0f);
    }

    /// <summary>
    /// Creates one Path and files it under both start→end and end→start, keeping any entry already
    /// there for either direction. Example: nodes ten units apart with speed 0.25 get TimeTaken 40.
    /// </summary>
    public void AddPath(int start, int end, int type, float speed = 1.0f, float footOffset = 0.0f)
    {
        Path path = new Path() { StartID = start, EndID = end, FootOffset = footOffset };
        pathList_.Add(path);

        if (pathDict_.ContainsKey(start) == false)
        {
            pathDict_.Add(start, new Dictionary<int, Path>());
            pathDict_[start].Add(end, path);
        }
        else
        {
            if (pathDict_[start].ContainsKey(end) == false)
                pathDict_[start].Add(end, path);
        }

        if (pathDict_.ContainsKey(end) == false)
        {
            pathDict_.Add(end, new Dictionary<int, Path>());
            pathDict_[end].Add(start, path);
        }
        else
        {
            if (pathDict_[end].ContainsKey(start) == false)
                pathDict_[end].Add(start, path);
        }

        // Calculate path time
        UpdatePathSpeed(start, end, speed, (PathType)type);
    }

    /// <summary>
    /// Example: a node at (0,0,0) with the destination at (6,8,0) is 10 units away and gets
    /// heuristic 5. The estimate is no larger than the travel time over paths whose speed is at
    /// most 2.
    /// </summary>
    private void CalculateHeuristic(int endID)
    {
        // Cleared first so ids from an earlier graph do not linger; every node in positionTable_
        // is then filled in again.
        heuristicTable_.Clear();

        var end = positionTable_[endID];

        foreach (var item in positionTable_)
        {
            heuristicTable_[item.Key] = (item.Value - end).magnitude / 2.0f;
        }
    }

    class Node : System.IComparable<Node>
    {
        public int ID;
        public int PrevID;
        public float Heuristic;
        public float Weight;

        /// <summary>
        /// Orders by estimated total cost Weight + Heuristic, so after Sort the front of the queue
        /// is the most promising node; ties may come out in either order.
        /// </summary>
        public int CompareTo(Node rhs)
        {
            float lhs_w_h = Weight + Heuristic;
            float rhs_w_h = rhs.Weight + rhs.Heuristic;
            return lhs_w_h.CompareTo(rhs_w_h);
        }
    }

    /// <summary>
    /// Villager search: water edges block villagers that are IsStupid or not IsSwimmer, and edge
    /// cost is TimeTaken * FakeTime. firstBlocked receives the first expanded node that had a
    /// blocked edge, or -1.
    /// </summary>
    public List<int> CalculateOptimal(out float timeTaken, out int firstBlocked, VillagerLogic villager, int startID, int destID)
    {
        timeTaken = 0.0f;
        firstBlocked = -1;
        // startID and destID must have been added with AddNode, or the table lookups throw.
        CalculateHeuristic(destID);

        priorityQueue_.Clear();
        visitedNodes_.Clear();

        Node curr = new Node() { ID = startID, PrevID = -1, Weight = 0.0f, Heuristic = heuristicTable_[startID] };
        priorityQueue_.Add(curr);
        while (priorityQueue_.Count > 0)
        {
            curr = priorityQueue_[0];
            priorityQueue_.RemoveAt(0);

            // Stale duplicate entries of an already expanded node are discarded here.
            if (visitedNodes_.ContainsKey(curr.ID))
                continue;

            visitedNodes_.Add(curr.ID, curr);

            // Throws if curr has no paths at all; PathExist tells whether a node has any.
            foreach (var edge in pathDict_[curr.ID])
            {
                // Ignore visited nodes
                if (visitedNodes_.ContainsKey(edge.Key))
                    continue;

                if (edge.Value.Type == PathType.Water)
                {
                    if(villager.IsStupid || !villager.IsSwimmer)
                    {
                        // Only the first blocked node found is kept, and it is the node being
                        // expanded, not the blocked neighbour.
                        if (firstBlocked == -1)
                            firstBlocked = curr.ID;
                        continue;
                    }
                }

                if(edge.Value.Type == PathType.Chasm || edge.Value.IsDestroyed)
                {
                    if (firstBlocked == -1)
                        firstBlocked = curr.ID;
                    continue;
                }

                // Example: curr.Weight 5, TimeTaken 4 and FakeTime 1.5 give the neighbour a weight
                // of 11.
                Node node = new Node() { ID = edge.Key, PrevID = curr.ID, Weight = curr.Weight + edge.Value.TimeTaken * edge.Value.FakeTime, Heuristic = heuristicTable_[edge.Key] };
                priorityQueue_.Add(node);
            }

            // The full resort after each expansion puts the cheapest estimate at index 0. When the
            // destination was just expanded and its cost is no more than the best remaining
            // estimate, the queue is then emptied to end the loop.
            priorityQueue_.Sort();

            // If no more than minimum, trash it
            if (curr.ID == destID && priorityQueue_.Count > 0  && curr.Weight <= priorityQueue_[0].Weight + priorityQueue_[0].Heuristic)
                priorityQueue_.Clear();
        }

        // Generate back path
        List<int> pathList = new List<int>();

        // The route is rebuilt from the last node popped by following PrevID back to the start's
        // -1; it ends at destID only if the loop stopped there, and timeTaken is that node's
        // accumulated weight.
        int id = curr.ID;
        timeTaken = curr.Weight;
        while(id != -1)
        {
            pathList.Add(id);
            id = visitedNodes_[id].PrevID;
        }

        // Reverse path, change from destination to source
        pathList.Reverse();

        return pathList;
    }


    /// <summary>
    /// Same search as the villager version without the water rule: cows cross water, and only
    /// chasms and destroyed paths block.
    /// </summary>
    public List<int> CalculateOptimal(out float timeTaken, out int firstBlocked, CowLogic cow, int startID, int destID)
    {
        firstBlocked = -1;
        timeTaken = 0.0f;
        CalculateHeuristic(destID);

        priorityQueue_.Clear();
        visitedNodes_.Clear();

        Node curr = new Node() { ID = startID, PrevID = -1, Weight = 0.0f, Heuristic = heuristicTable_[startID] };
        priorityQueue_.Add(curr);
        while (priorityQueue_.Count > 0)
        {
            curr = priorityQueue_[0];
            priorityQueue_.RemoveAt(0);

            if (visitedNodes_.ContainsKey(curr.ID))
                continue;

            visitedNodes_.Add(curr.ID, curr);

            foreach (var edge in pathDict_[curr.ID])
            {
                // Ignore visited nodes
                if (visitedNodes_.ContainsKey(edge.Key))
                    continue;

                if (edge.Value.Type == PathType.Chasm || edge.Value.IsDestroyed)
                {
                    if (firstBlocked == -1)
                        firstBlocked = curr.ID;
                    continue;
                }

                Node node = new Node() { ID = edge.Key, PrevID = curr.ID, Weight = curr.Weight + edge.Value.TimeTaken * edge.Value.FakeTime, Heuristic = heuristicTable_[edge.Key] };
                priorityQueue_.Add(node);
            }

            priorityQueue_.Sort();

            // If no more than minimum, trash it
            if (curr.ID == destID && priorityQueue_.Count > 0  && curr.Weight <= priorityQueue_[0].Weight + priorityQueue_[0].Heuristic)
                priorityQueue_.Clear();
        }

        // Generate back path
        List<int> pathList = new List<int>();

        int id = curr.ID;
        timeTaken = curr.Weight;
        while(id != -1)
        {
            pathList.Add(id);
            id = visitedNodes_[id].PrevID;
        }

        // Reverse path, change from destination to source
        pathList.Reverse();

        return pathList;
    }


    /// <summary>
    /// Uses the unscaled TimeTaken as cost, so the route and timeTaken do not depend on FakeTime;
    /// water blocks only when isVehicle is true.
    /// </summary>
    public List<int> CalculateOptimalReal(out float timeTaken, out int firstBlocked, int startID, int destID, bool isVehicle = false)
    {
        timeTaken = 0.0f;
        firstBlocked = -1;
        CalculateHeuristic(destID);

        priorityQueue_.Clear();
        visitedNodes_.Clear();

        Node curr = new Node() { ID = startID, PrevID = -1, Weight = 0.0f, Heuristic = heuristicTable_[startID] };
        priorityQueue_.Add(curr);
        while (priorityQueue_.Count > 0)
        {
            curr = priorityQueue_[0];
            priorityQueue_.RemoveAt(0);

            if (visitedNodes_.ContainsKey(curr.ID))
                continue;

            visitedNodes_.Add(curr.ID, curr);

            foreach (var edge in pathDict_[curr.ID])
            {
                // Ignore visited nodes
                if (visitedNodes_.ContainsKey(edge.Key))
                    continue;

                if (isVehicle && edge.Value.Type == PathType.Water)
                {
                    if (firstBlocked == -1)
                        firstBlocked = curr.ID;
                    continue;
                }

                if (edge.Value.Type == PathType.Chasm || edge.Value.IsDestroyed)
                {
                    if (firstBlocked == -1)
                        firstBlocked = curr.ID;
                    continue;
                }

                Node node = new Node() { ID = edge.Key, PrevID = curr.ID, Weight = curr.Weight + edge.Value.TimeTaken, Heuristic = heuristicTable_[edge.Key] };
                priorityQueue_.Add(node);
            }

            priorityQueue_.Sort();

            // If no more than minimum, trash it
            if (curr.ID == destID && priorityQueue_.Count > 0 && curr.Weight <= priorityQueue_[0].Weight + priorityQueue_[0].Heuristic)
                priorityQueue_.Clear();
        }

        // Generate back path
        List<int> pathList = new List<int>();

        int id = curr.ID;
        timeTaken = curr.Weight;
        while (id != -1)
        {
            pathList.Add(id);
            id = visitedNodes_[id].PrevID;
        }

        // Reverse path, change from destination to source
        pathList.Reverse();

        return pathList;
    }

    /// <summary>
    /// Reachability test only: water and destroyed edges are skipped, chasms are not, and no
    /// blocked node is recorded. Costs still use FakeTime.
    /// </summary>
    public bool FindVehiclePath(int startID, int destID)
    {
        CalculateHeuristic(destID);

        priorityQueue_.Clear();
        visitedNodes_.Clear();

        Node curr = new Node() { ID = startID, PrevID = -1, Weight = 0.0f, Heuristic = heuristicTable_[startID] };
        priorityQueue_.Add(curr);
        while (priorityQueue_.Count > 0)
        {
            curr = priorityQueue_[0];
            priorityQueue_.RemoveAt(0);

            if (visitedNodes_.ContainsKey(curr.ID))
                continue;

            visitedNodes_.Add(curr.ID, curr);

            foreach (var edge in pathDict_[curr.ID])
            {
                // Ignore visited nodes
                if (visitedNodes_.ContainsKey(edge.Key))
                    continue;

                if (edge.Value.Type == PathType.Water || edge.Value.IsDestroyed)
                    continue;

                Node node = new Node() { ID = edge.Key, PrevID = curr.ID, Weight = curr.Weight + edge.Value.TimeTaken * edge.Value.FakeTime, Heuristic = heuristicTable_[edge.Key] };
                priorityQueue_.Add(node);
            }

            priorityQueue_.Sort();

            // If no more than minimum, trash it
            if (curr.ID == destID && priorityQueue_.Count > 0 && curr.Weight <= priorityQueue_[0].Weight + priorityQueue_[0].Heuristic)
                priorityQueue_.Clear();
        }

        // True when the last node popped was the destination.
        return curr.ID == destID;
    }

    /// <summary>
    /// Example: intelligent 50 gives Mod 2, so each path gets a random FakeTime between 1 and 2;
    /// intelligent 100 makes every FakeTime 1.
    /// </summary>
    public void GenerateFakeTime(float intelligent, HashSet<int> ignoreList = null)
    {
        float Mod = 100.0f / intelligent;

        foreach (var path in pathList_)
        {
            if(ignoreList != null)
            {
                // Paths touching an ignored node get FakeTime 0, so they cost nothing in the
                // weighted searches.
                if (ignoreList.Contains(path.StartID) || ignoreList.Contains(path.EndID))
                {
                    path.FakeTime = 0.0f;
                    continue;
                }
            }


            path.FakeTime = UnityEngine.Random.Range(1.0f, Mod);
        }
    }

    public float GetPathFoot(int start, int end)
    {
        return pathDict_[start][end].FootOffset;
    }

    public float GetPathSpeed(int start, int end)
    {
        return pathDict_[start][end].Speed;
    }

    public PathType GetPathType(int start, int end)
    {
        return pathDict_[start][end].Type;
    }

    /// <summary>
    /// Writes through both directions; for a pair linked by AddPath both entries hold the same
    /// Path.
    /// </summary>
    public void SetPathType(PathType type, int start, int end)
    {
        pathDict_[start][end].Type = pathDict_[end][start].Type = type;
    }

    /// <summary>
    /// Recomputes every path touching start; because Path objects are shared, neighbours see the
    /// new speed too. Throws if start has no paths.
    /// </summary>
    public void UpdatePathSpeed(int start, float speed)
    {
        foreach(var pair in pathDict_[start])
        {
            pair.Value.Speed = speed;
            if (speed <= 0.0f)
            {
                // A zero or negative speed gives the largest possible cost instead of dividing by
                // zero; the path is still not treated as blocked.
                pair.Value.TimeTaken = float.MaxValue;
                continue;
            }
            pair.Value.TimeTaken = (positionTable_[start] - positionTable_[pair.Key]).magnitude / speed;
        }
    }

    /// <summary>
    /// Also overwrites the type, which defaults to Normal, so a call that only changes speed resets
    /// a Water or Chasm path unless its type is passed.
    /// </summary>
    public void UpdatePathSpeed(int start, int end, float speed, PathType type = PathType.Normal)
    {
        pathDict_[start][end].Type = type;
        pathDict_[start][end].Speed = speed;
        if (speed <= 0.0f)
        {
            pathDict_[start][end].TimeTaken = float.MaxValue;
            return;
        }
        pathDict_[start][end].TimeTaken = (positionTable_[start] - positionTable_[end]).magnitude / speed;
    }

    /// <summary>
    /// True once any path has touched the node; every node a search expands needs such an entry.
    /// </summary>
    public bool PathExist(int nodeID)
    {
        return pathDict_.ContainsKey(nodeID);
    }

    public void PrintPath(int start, int end)
    {
        var path = pathDict_[start][end];
        UnityEngine.Debug.Log("StartID: " + path.StartID + "\nEndID: " + path.EndID + "\nSpeed: " + path.Speed + "\nTime Taken: " + path.TimeTaken.ToString("0.00"));
    }
}
