/*
 * Holds the level's path graph and precomputes all-pairs shortest travel times so routes can be
 * read back without searching at run time. Awake gathers PathNode children, resets every node's
 * Adjacency to zero for itself and float.MaxValue for others, and indexes each Path under both
 * endpoints in pathDict_. Start then sets each Path's time to length over Speed and runs a
 * Dijkstra pass from every node, writing times and predecessors into that start node's Adjacency.
 * GetPath follows those predecessors, so it is valid only after Start has run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PathTable : MonoBehaviour {

	/// <summary>
	/// Undirected edge between two nodes; TimeTaken is replaced by length over Speed in
	/// CalculateNodes.
	/// </summary>
	[Serializable]
	public class Path {
		public float Speed;
		public float Distance;
		public PathNode Start;
		public PathNode End;
		
		public float TimeTaken = float.MaxValue;	//for dijkstra
	}

	public static PathTable Instance;

	public List<PathNode> EndNodes = new List<PathNode> ();
	public List<Path> PathList = new List<Path> ();
	public Dictionary<PathNode, Dictionary<PathNode, PathNode.AdjacencyParam>> Map = new Dictionary<PathNode, Dictionary<PathNode, PathNode.AdjacencyParam>>();
	
	/// <summary>
	/// Edge index keyed by both endpoints, so each Path appears under its Start and under its End.
	/// </summary>
	private Dictionary<PathNode, Dictionary<PathNode, Path>> pathDict_ = new Dictionary<PathNode, Dictionary<PathNode, Path>>();
	private List<PathNode> nodes_ = new List<PathNode> ();

	public PathNode DebugStart;

	void Awake ()
	{
		Instance = this;

		// Each child must carry a PathNode; nodes_ fixes the node count that ends each Dijkstra
		// pass.
		for (int i = 0; i < this.transform.childCount; ++i) {
			PathNode pn = this.transform.GetChild(i).GetComponent<PathNode>();
			nodes_.Add(pn);
		}

		foreach (PathNode from in nodes_) {
			foreach (PathNode to in nodes_) {
				if(!from.Adjacency.ContainsKey(to))
					from.Adjacency.Add(to, new PathNode.AdjacencyParam());
				if(from == to)
				{
					from.Adjacency[to].TimeTaken = 0f;
					from.Adjacency[to].Previous = from;
				}
				else
				{
					from.Adjacency[to].TimeTaken = float.MaxValue;
					from.Adjacency[to].Previous = null;
				}
			}
		}

		foreach (Path path in PathList) {
			if(!pathDict_.ContainsKey(path.Start))
				pathDict_.Add(path.Start, new Dictionary<PathNode, Path>());
			// Dictionary.Add throws if two Paths join the same pair of nodes.
			pathDict_[path.Start].Add(path.End, path);
			if(!pathDict_.ContainsKey(path.End))
				pathDict_.Add(path.End, new Dictionary<PathNode, Path>());
			pathDict_[path.End].Add(path.Start, path);
		}
	}

	// Use this for initialization
	void Start () {
		CalculateNodes ();	
	}
	
	// Update is called once per frame
	void Update () {
		// Debug keys 1 to 3 log the route from DebugStart to the first, second or third EndNodes
		// entry, joined by arrows; each key needs that many EndNodes.
		if (Input.GetKeyDown (KeyCode.Alpha1)) {
			string path = string.Empty;
			List<PathNode> ret = GetPath(DebugStart, EndNodes[0]);
			for(int i = 0; i < ret.Count; ++i) path += ret[i].name + (ret[i] != EndNodes[0] ? " -> " : string.Empty);
			Debug.Log(path);
		}
		if (Input.GetKeyDown (KeyCode.Alpha2)) {
			string path = string.Empty;
			List<PathNode> ret = GetPath(DebugStart, EndNodes[1]);
			for(int i = 0; i < ret.Count; ++i) path += ret[i].name + (ret[i] != EndNodes[1] ? " -> " : string.Empty);
			Debug.Log(path);
		}
		if (Input.GetKeyDown (KeyCode.Alpha3)) {
			string path = string.Empty;
			List<PathNode> ret = GetPath(DebugStart, EndNodes[2]);
			for(int i = 0; i < ret.Count; ++i) path += ret[i].name + (ret[i] != EndNodes[2] ? " -> " : string.Empty);
			Debug.Log(path);
		}
	}

	void CalculateNodes ()
	{
		foreach (Path path in PathList) {
			// A zero Speed gives an infinite time, which never beats the initial float.MaxValue,
			// so that edge is never used.
			path.TimeTaken = (path.Start.transform.position - path.End.transform.position).magnitude / path.Speed;
		}

		foreach (PathNode node in nodes_) {
			CalculateOptimal(node);       //make use of the time map to calculate the shortest path time taken for every node
		}
	}

	/// <summary>
	/// Relaxes edges outward from start and stores results only in start.Adjacency; CurrentTime on
	/// each PathNode is scratch space shared by every pass.
	/// </summary>
	void CalculateOptimal(PathNode start)	// Dijkstra's solution
	{
		HashSet<PathNode> visited = new HashSet<PathNode>();
		HashSet<PathNode> queueHash = new HashSet<PathNode>();

		var q = new List<PathNode> ();
		PathNode currentNode = start;
		float lastDistance = 0f;

		while(visited.Count < nodes_.Count) {
			visited.Add(currentNode);

			// Every node must appear in some Path, or this lookup throws KeyNotFoundException when
			// that node is the start.
			foreach(KeyValuePair<PathNode, Path> P in pathDict_[currentNode]) {
				if(visited.Contains(P.Key)) continue;
				// The edge is stored once, so which end is the neighbour depends on whether
				// currentNode is its Start or its End.
				if(P.Value.Start == currentNode) {
					if(lastDistance + P.Value.TimeTaken < start.Adjacency[P.Value.End].TimeTaken) {
						P.Value.End.CurrentTime = lastDistance + P.Value.TimeTaken;
						start.Adjacency[P.Value.End].Previous = currentNode;
						start.Adjacency[P.Value.End].TimeTaken = P.Value.End.CurrentTime;
						if(queueHash.Add(P.Value.End)) {	// queued once: its time above is the shortest found
							q.Add(P.Value.End);
						}
					}
				}
				else {
					if(lastDistance + P.Value.TimeTaken < start.Adjacency[P.Value.Start].TimeTaken) {
						P.Value.Start.CurrentTime = lastDistance + P.Value.TimeTaken;
						start.Adjacency[P.Value.Start].Previous = currentNode;
						start.Adjacency[P.Value.Start].TimeTaken = P.Value.Start.CurrentTime;
						if(queueHash.Add(P.Value.Start)) {	// queued once: its time above is the shortest found
							q.Add(P.Value.Start);
						}
					}
				}
			}

			// Re-sorting each round picks the queued node with the lowest CurrentTime, whose time
			// is then final; an empty queue means the remaining nodes are unreachable and keep
			// float.MaxValue.
			q.Sort((x,y) => x.CurrentTime.CompareTo(y.CurrentTime));	// This might be expensive but we only do this when we level start and generally graph is small = Dijkstra no help
			if(q.Count > 0) {
				currentNode = q[0];
				lastDistance = currentNode.CurrentTime;
				q.RemoveAt(0);
			}
			else
				break;
		}
	}

	/// <summary>
	/// Walks Previous links from to back to from, then reverses. Example: with A to B to C, the
	/// walk collects C and B, adds A, and reversing gives A, B, C. to must be reachable from from,
	/// since an unreachable node has a null Previous.
	/// </summary>
	public List<PathNode> GetPath(PathNode from, PathNode to)
	{
		var ret = new List<PathNode>();

		PathNode n = to;
		while (n != from) {
			ret.Add(n);
			n = from.Adjacency[n].Previous;
		}
		ret.Add(n);
		ret.Reverse ();
		return ret;
	}

	public bool IsGoal(PathNode node)
	{
		foreach (PathNode pn in EndNodes) {
			if(node == pn)
				return true;
		}

		return false;
	}

	void OnDrawGizmos ()
	{
		// Draws only for the main camera: pink wire spheres for non-goal nodes, a line for each
		// Path with both ends set, and yellow spheres for EndNodes.
		if (Camera.current != Camera.main)
			return;

		Gizmos.color = new Color (1f, 0f, 0.5f, 1f);

		foreach (PathNode node in nodes_) {
			if(node.IsGoal)
				continue;
			Gizmos.DrawWireSphere(node.transform.position, 0.5f);
		}

		foreach (Path path in PathList) {
			if(path.Start == null || path.End == null)
				continue;
			Gizmos.DrawLine(path.Start.transform.position, path.End.transform.position);
		}

		Gizmos.color = new Color (1f, 1f, 0f, 1f);
		foreach (PathNode node in EndNodes) {
			Gizmos.DrawWireSphere(node.transform.position, 0.5f);
		}
	}
}
