/*
 * Holds a node's ID, timing data and per-neighbour adjacency parameters for path search, and
 * caches in Start whether PathTable counts it as a goal.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathNode : MonoBehaviour 
{
    [System.Serializable]
    public class AdjacencyParam
    {
        public PathNode Previous;
        public List<PathNode> LinkedNodes = new List<PathNode>();
        /// <summary>
        /// Starts at float.MaxValue, so any real time found is smaller.
        /// </summary>
        public float TimeTaken = float.MaxValue;
    }

    public int NodeID = 0;
    public float CurrentTime;

    public List<PathNode> AdjacencyList = new List<PathNode>();
    public Dictionary<PathNode, AdjacencyParam> Adjacency = new Dictionary<PathNode, AdjacencyParam>();

    bool isGoal_ = false;
    public bool IsGoal { get { return isGoal_; } }

    public float PathSpeed = 1.0f;

    void Start()
    {
        isGoal_ = PathTable.Instance.IsGoal(this);
    }
}
