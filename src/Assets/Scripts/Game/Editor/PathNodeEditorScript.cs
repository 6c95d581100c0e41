using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class EditorNode : MonoBehaviour {
    #region FLAG
    public enum ToolFlag {
        EscapeSign   = 1 << 0,
        GasSensor    = 1 << 1,
        EarlyWarning = 1 << 2,
        GasMask      = 1 << 3,
        Leadership   = 1 << 4,
        EscapeTruck  = 1 << 5,
        Sabodam      = 1 << 6,
        Motorbike    = 1 << 7,
        Siren        = 1 << 8,
        Supply       = 1 << 9,
        MedicalAid   = 1 << 10,
        Bandana      = 1 << 11
    };
    [BitMask(typeof(ToolFlag))]
    public ToolFlag ToolsAllowed;

    //Initial properties
    [HideInInspector] public int NodeID = -1;

    [HideInInspector] public PathNodeEditorScript PNEditor = null;

    public TextMesh TextID;
    #endregion

    //NodeStats themselves
    public bool IsEvacPoint = false;
    public bool IsStupidPoint = false;//when this node is a noob, the vilager will prefer the path vilager using 
    public bool IsToCrater = false; //when stuck in the crater, ignore PathDirection and retrace the previous node. Used for enlarging the Crater nodes to be playable

    //run-time properties
    [HideInInspector] public bool IsPathed = false;
    void Start() {
        // Nodes made by Load or CreateNode already have PNEditor set, so only nodes added by hand
        // register themselves here; this needs Awake to have set Instance first.
        if (PNEditor != null) {//check whether OnValidate was used
            return;
        }

        PNEditor = PathNodeEditorScript.Instance;//get instance
        NodeID = PNEditor.CurrentNodeID; //generate new ID
        name = "Node " + NodeID;//rename
        transform.SetParent(PNEditor.transform);//reparent it to PathNodeEditorScript transform (Node Table)
        TextID.text = NodeID + string.Empty;//change text
        // The ID is registered before IncreaseNodeID, so the next node gets this ID plus one.
        PNEditor.NodeDictionary.Add(NodeID, this);
        PNEditor.IncreaseNodeID();//update the node ID
    }
    void OnDestroy() {
        // Unknown IDs (including -1 from ClearAll) are ignored by RemoveID.
        PNEditor.RemoveID(NodeID);
    }
}
//also responsible for the Name of the map
//responsible for loading, saving, and node editing during editor
public class PathNodeEditorScript : MonoBehaviour {
    #region NODE
    [Serializable]
    public class PathParam : IComparer<PathParam> {
        public enum PathType {
            Normal,
            Water,
            Slope,
            Chasm
        };
        public string Name;
        public PathType Type;
        public float OffsetFoot;
        public bool IsUpgraded;
        public EditorNode Start;
        public EditorNode End;
        public int Compare(PathParam lhs, PathParam rhs) {
            return lhs.Start.NodeID.CompareTo(rhs.Start.NodeID);
        }
    };
    #endregion
    public static PathNodeEditorScript Instance;

    public GameObject  NodePrefab          = null;
    public GameObject  LinePrefab          = null;
    public GameObject  LineTable           = null;
    public string      Filename            = null;

    private int currNodeID_ = 0;
    public int CurrentNodeID {
        get {
            return currNodeID_;
        }
    }

    private Dictionary<int, EditorNode> pnDict_ = new Dictionary<int, EditorNode>();
    public Dictionary<int, EditorNode> NodeDictionary {
        get {
            return pnDict_;
        }
    }
    // Array of paths for generation
    public List<PathParam>            PathList            = new List<PathParam>();
    // Dictionary of paths for control
    // -O(1) Adding
    // (inefficient) Removal (not used as much anyway)
    private Dictionary<int, Dictionary<int, PathParam>> pathDict_ = new Dictionary<int, Dictionary<int, PathParam>>();

    public void Awake() {
        // Last Awake wins if more than one editor exists. EditorNode.Start depends on this being
        // set.
        Instance = this;
    }

    public void Load(string filename) {
        currNodeID_ = 0;//ID zero
        //destroy all children and their lines
        ClearAll();
        // An empty name still clears the scene and resets the ID counter to 0.
        if (string.IsNullOrEmpty(filename)) {
            return;
        }

        string str = JSONSerializer.LoadJSONFile("PathMap/" + filename);
        if (string.IsNullOrEmpty(str)) {
            return;
        }

        JSONObject mapObj = JSONObject.Create(str);
        JSONObject nodeArr = mapObj["Nodes"];
        JSONObject pathArr = mapObj["Paths"];

        //loading Nodes
        for (int i = 0; i < nodeArr.Count; ++i) {
            int nodeID = nodeArr[i]["ID"].AsInt;
            
            // Next free ID is one past the highest loaded ID, e.g. IDs 0, 3, 7 give 8 after the ++
            // below. An empty node array still ends at 1.
            currNodeID_ = Math.Max(nodeID, currNodeID_);

            GameObject newNodeObj = Instantiate(NodePrefab);
            newNodeObj.name = "Node " + nodeID;

            Vector3 position = new Vector3(
                nodeArr[i]["Position"]["X"].f,
                nodeArr[i]["Position"]["Y"].f,
                nodeArr[i]["Position"]["Z"].f);
            EditorNode nodeScript = newNodeObj.GetComponent<EditorNode>();
            nodeScript.NodeID = nodeID;
            nodeScript.PNEditor = this;
            nodeScript.TextID.text = nodeID + string.Empty;

            newNodeObj.transform.SetParent(transform);
            newNodeObj.transform.transform.position = position;
            
            if (nodeArr[i].HasField("ToolFlag")) {
                nodeScript.ToolsAllowed = (EditorNode.ToolFlag)nodeArr[i]["ToolFlag"].AsInt;
            }
            nodeScript.IsEvacPoint  = nodeArr[i].HasField("EvacPoint")   ? nodeArr[i]["EvacPoint"].b   : false;
            nodeScript.IsStupidPoint= nodeArr[i].HasField("StupidPoint") ? nodeArr[i]["StupidPoint"].b : false;
            nodeScript.IsToCrater   = nodeArr[i].HasField("ToCrater")    ? nodeArr[i]["ToCrater"].b    : false;
            pnDict_.Add(nodeScript.NodeID, nodeScript);
        }
        currNodeID_++;
        // loading paths
        for (int i = 0; i < pathArr.Count; ++i) {
            PathParam newParam = new PathParam();

            // A missing PathType keeps the enum default, Normal.
            if (pathArr[i].HasField("PathType")) {
                newParam.Type = (PathParam.PathType)pathArr[i]["PathType"].AsInt;
            }
            newParam.IsUpgraded = pathArr[i].HasField("IsUpgraded") ? pathArr[i]["IsUpgraded"].b : false;
            newParam.OffsetFoot = pathArr[i].HasField("OffsetFoot") ? pathArr[i]["OffsetFoot"].f : 0f;
            
            // A path pointing at an ID missing from Nodes throws KeyNotFoundException here, so
            // nodes must load before paths.
            newParam.Start = pnDict_[pathArr[i]["StartID"].AsInt];
            newParam.End = pnDict_[pathArr[i]["EndID"].AsInt];
            PathList.Add(newParam);
        }
        // Loaded paths go through TidyPaths inside RefreshPath, so duplicates and reversed pairs
        // in the file are merged.
        RefreshPath();
    }
    public void CreateNode() {
        GameObject newNodeObj = Instantiate(NodePrefab);
        newNodeObj.name = "Node " + currNodeID_;

        EditorNode nodeScript = newNodeObj.GetComponent<EditorNode>();
        nodeScript.NodeID = currNodeID_;
        // Setting PNEditor here makes EditorNode.Start skip its own registration, so the ID isn't
        // added or increased twice.
        nodeScript.PNEditor = this;//actually this line is to allow ordering in hierarchy (since we dont want it recursive at the moment)
        nodeScript.transform.SetParent(transform);//end
        nodeScript.TextID.text = currNodeID_ + string.Empty;

        //use editor camera position to place Node
        newNodeObj.transform.position = new Vector3(
            Camera.main.transform.position.x,
            Camera.main.transform.position.y,
            0);
        pnDict_.Add(nodeScript.NodeID, nodeScript);
        currNodeID_++;
    }
    public void IncreaseNodeID() {
        currNodeID_++;
    }

    public void RefreshPath() {
        //Destroy every line
        for (int i = 0; i < LineTable.transform.childCount; ++i) {
            // Destroy is deferred, so childCount doesn't shrink during this loop and every index
            // stays valid.
            Destroy(LineTable.transform.GetChild(i).gameObject);
        }

        // Must run before drawing. PathGraphHelper looks up pathDict_[start][end], which only
        // exists for paths TidyPaths has put back into PathList.
        TidyPaths();
        //RECREATE LINE FOR EVERY PAIR
        foreach (PathParam param in PathList) {
            PathGraphHelper(param.Start, param.End);
        }
    }
    //cleans the path list and generates the relevant dictionaries
    //equivalent of dropout / reset button
    public void TidyPaths() {
        pathDict_.Clear();
        //iterate each pair of PathParam. 
        foreach (PathParam param in PathList) {
            // Paths whose node was deleted in the scene are dropped here.
            if (param.Start == null || param.End == null) {
                continue;//skip
            }
            if (pathDict_.ContainsKey(param.Start.NodeID)) {//if this node pair exists in dictionary
                // A-B and B-A count as one path, so the first one seen wins. When both nodes are
                // already keys, the path is stored under Start. A duplicate falls out of the if
                // and is dropped.
                if (!pathDict_[param.Start.NodeID].ContainsKey(param.End.NodeID) && !(pathDict_.ContainsKey(param.End.NodeID) && pathDict_[param.End.NodeID].ContainsKey(param.Start.NodeID))) {//if it doesn't contain the path pair, nor its reverse
                    pathDict_[param.Start.NodeID].Add(param.End.NodeID  , param);
                    continue;
                }//Else if it's already contained, redundant
            }
            else if (pathDict_.ContainsKey(param.End.NodeID)) {
                if (!pathDict_[param.End.NodeID].ContainsKey(param.Start.NodeID)) {//if it doesn't contain the path pair
                    // Stored under End, so CleanPath rebuilds this path with Start and End
                    // swapped, e.g. 3-5 then 7-3 comes back as 3-7.
                    pathDict_[param.End.NodeID].Add(param.Start.NodeID, param);
                    continue;
                }//Else if it's already contained, redundant (as Dictionary<A->B> == Dictionary<B->A>)
            }
            else {//this path doesn't exist, make new
                pathDict_.Add(param.Start.NodeID, new Dictionary<int, PathParam>());
                pathDict_[param.Start.NodeID].Add(param.End.NodeID, param);
            }
        }
        CleanPath();
    }
    //regenerates the number of paths for Pathfinding checking purposes
    private void CleanPath() {
        // PathList is rebuilt from pathDict_ with new PathParam objects, so earlier references to
        // its entries no longer reflect the list.
        PathList.Clear();//clear the pathLlst
        HashSet<int> cleanupKeyStart = new HashSet<int>();

        //place the pathDict things into PathList
        foreach (KeyValuePair<int, Dictionary<int, PathParam>> pair in pathDict_) {
            HashSet<int> cleanupKeyEnd = new HashSet<int>();

            //track down start elements for deletion
            if (!pnDict_.ContainsKey(pair.Key)) {
                cleanupKeyStart.Add(pair.Key);
                continue;
            }

            //pair<int, dictionary> foreach pair key dict
            foreach (KeyValuePair<int, PathParam> pair2 in pair.Value) {
                //track down every dictionary element for deletion
                if (!pnDict_.ContainsKey(pair2.Key)) {
                    cleanupKeyEnd.Add(pair2.Key);
                    continue;
                }

                //actual conversion
                PathParam newParam = new PathParam();
                newParam.Name = pair.Key + "-" + pair2.Key;
                newParam.Start = pnDict_[pair.Key];
                newParam.End = pnDict_[pair2.Key];
                newParam.Type = pair2.Value.Type;
                newParam.IsUpgraded = pair2.Value.IsUpgraded;
                newParam.OffsetFoot = pair2.Value.OffsetFoot;
                PathList.Add(newParam);
            }

            //Cleanup second element
            foreach (int i in cleanupKeyEnd) {
                pair.Value.Remove(i);
            }
        }
        //Cleanup first element
        foreach (int i in cleanupKeyStart) {
            pathDict_.Remove(i);
        }

        //Sort the path list for pretty goodness
        IComparer<PathParam> comparer = new PathParam();
        PathList.Sort(comparer);
    }

    //helper for line generation
    private void PathGraphHelper(EditorNode start, EditorNode end) {
        //Find the middle position of Node 1 and 2, place it inside the prefab at middle
        GameObject newPathObj = Instantiate(LinePrefab);
        Vector3 direction = end.transform.position - start.transform.position;
        // Line sits at the midpoint and is stretched along x to the node distance, e.g. (0,0) to
        // (3,4) gives position (1.5,2), scale.x 5 and angle about 53.13 degrees.
        newPathObj.transform.position = start.transform.position + direction * 0.5f;

        //Scale the path length to fit the node distance
        Vector3 localScale = newPathObj.transform.localScale;
        localScale.x = direction.magnitude;
        newPathObj.transform.localScale = localScale;

        //Rotate it to fit
        float targetAngle = 180.0f / Mathf.PI * Mathf.Atan2(direction.y, direction.x);
        newPathObj.transform.rotation = Quaternion.Euler(0, 0, targetAngle);

        newPathObj.transform.SetParent(LineTable.transform);

        //zUpdater adjustment
        float zFoot;
        // Foot measures from the line's midpoint up to the higher node, e.g. node y values 4 and 0
        // give midpoint 2 and zFoot 2, plus the path's OffsetFoot.
        if (start.transform.position.y > end.transform.position.y) {
            zFoot = start.transform.position.y - newPathObj.transform.position.y;
        }
        else {
            zFoot = end.transform.position.y - newPathObj.transform.position.y;
        }
        newPathObj.GetComponent<ZUpdater>().Foot.y = zFoot + pathDict_[start.NodeID][end.NodeID].OffsetFoot;

        //changes color
        SpriteRenderer spriteRend = newPathObj.GetComponent<SpriteRenderer>();
        // Any other PathType keeps the prefab's colour.
        switch (pathDict_[start.NodeID][end.NodeID].Type) {
            case PathParam.PathType.Normal:
                spriteRend.color = Color.white;
                break;
            case PathParam.PathType.Water:
                spriteRend.color = Color.blue;
                break;
            case PathParam.PathType.Slope:
                spriteRend.color = Color.yellow;
                break;
            case PathParam.PathType.Chasm:
                spriteRend.color = Color.red;
                break;
            default:
                break;
        }
    }

    //Save current character layout as json file
    public void Save(string filename) {
        if (string.IsNullOrEmpty(filename)) {
            Debug.LogError("A Editor needs a name");
            return;
        }

        JSONObject mapObj = JSONObject.Create();
        //Create general array objkects
        mapObj.AddField("Nodes", JSONObject.Create(JSONObject.Type.ARRAY));
        mapObj.AddField("Paths", JSONObject.Create(JSONObject.Type.ARRAY));
        //Save Node based on array length (also for ID)
        JSONObject nodeObjRef = mapObj["Nodes"];
        int i = 0;
        // Node order in the file follows dictionary order. i must move in step with list.Add so
        // list[i] is the entry just added.
        foreach (KeyValuePair<int, EditorNode> pair in pnDict_) {
            //create node object
            nodeObjRef.list.Add(JSONObject.Create());
            //Create general Node Objects
            nodeObjRef.list[i].AddField("ID", pair.Value.NodeID);
            nodeObjRef.list[i].AddField("Position", JSONObject.Create());
            nodeObjRef.list[i].AddField("ToolFlag", (int)pair.Value.ToolsAllowed);
            nodeObjRef.list[i].AddField("EvacPoint", pair.Value.IsEvacPoint);
            nodeObjRef.list[i].AddField("StupidPoint", pair.Value.IsStupidPoint);
            nodeObjRef.list[i].AddField("ToCrater", pair.Value.IsToCrater);
            //Create extra Node objects
            JSONObject posObj = nodeObjRef.list[i]["Position"];
            posObj.AddField("X", pair.Value.transform.position.x);
            posObj.AddField("Y", pair.Value.transform.position.y);
            posObj.AddField("Z", pair.Value.transform.position.z);
            ++i;
        }

        // Paths are deduplicated and stripped of deleted nodes before writing, but the lines
        // aren't redrawn here.
        TidyPaths();
        
        JSONObject pathObjRef = mapObj["Paths"];
        i = 0;
        foreach (PathParam param in PathList) {
            pathObjRef.list.Add(JSONObject.Create());

            pathObjRef.list[i].AddField("PathType", (int)param.Type);
            pathObjRef.list[i].AddField("IsUpgraded", param.IsUpgraded);
            pathObjRef.list[i].AddField("OffsetFoot", param.OffsetFoot);
            pathObjRef.list[i].AddField("StartID", param.Start.NodeID);
            pathObjRef.list[i].AddField("EndID", param.End.NodeID);
            ++i;
        }

        // The same "PathMap/" prefix is used by Load, so a saved name loads back as-is.
        JSONSerializer.SaveJSONFile(mapObj.ToString(), "PathMap/" + filename);
    }

    #region Getter
    // Retrieves the EditorNode with corresponding id
    public EditorNode RetrieveNode(int id) {
        if (!pnDict_.ContainsKey(id)) {
            // Unknown IDs give null rather than throwing.
            return null;
        }
        return pnDict_[id];
    }
    #endregion Getter

    public void RemoveID(int nodeID) {
        if (pnDict_.ContainsKey(nodeID)) {
            pnDict_.Remove(nodeID);
        }
    }

    #region CLEANUP
    private void ClearAll() {
        for (int i = 0; i < LineTable.transform.childCount; ++i) {
            Destroy(LineTable.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < transform.childCount; ++i) {
            // Destroy only runs at end of frame, after Load has refilled pnDict_, so a node
            // keeping its old ID would have its OnDestroy remove a freshly loaded node with the
            // same ID. -1 makes that RemoveID a no-op.
            transform.GetChild(i).GetComponent<EditorNode>().NodeID = -1;
            Destroy(transform.GetChild(i).gameObject);
        }
        pnDict_.Clear();
        pathDict_.Clear();
        PathList.Clear();
    }
    void OnDrawGizmos() {
        // Only draws for the main camera's view, and only for paths that still have both nodes.
        if (Camera.current != Camera.main)
            return;
        Gizmos.color = new Color(0.37f, 0f, 0.52f);//dark purple
        foreach (PathParam param in PathList) {
            if (param.Start == null || param.End == null) {
                continue;
            }
            Vector3 foot = param.Start.transform.position + (param.End.transform.position - param.Start.transform.position) * 0.5f;
            // Same midpoint plus OffsetFoot as the line's foot, flattened to z 0.
            foot.y += param.OffsetFoot;
            foot.z = 0;
            Gizmos.DrawWireSphere(foot, 0.1f);
        }
    }
    #endregion
}
