/*
 * Holds one pyroflow sequence for the level editor: its timing, flow speed, radii, a start node
 * and a list of node-to-node paths, each with an optional effects prefab. CreateJSON writes nodes
 * as IDs, and Load turns those IDs back into nodes through DisasterEditor's
 * PyroflowNodeDictionary, so the nodes must be registered there before Load runs. When the main
 * camera is rendering, it draws the child positions and path segments as gizmos.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditorPyroflowSequence : MonoBehaviour
{
    [System.Serializable]
    public class Path
    {
        public GameObject EffectsPrefab;
        public EditorPyroflowNode Start;
        public EditorPyroflowNode End;
    }
    public List<Path> PathList = new List<Path>();
    public float StartTime;
    public float InnerRadius;
    public float OuterRadius;
    public EditorPyroflowNode StartNode;
    public float Duration = -1;
    public float FlowSpeed = 1;

    public JSONObject CreateJSON()
    {
        JSONObject json = JSONObject.Create();
        json.AddField("StartTime", StartTime);
        json.AddField("Duration", Duration);
        json.AddField("StartNode", StartNode.ID);
        json.AddField("FlowSpeed", FlowSpeed);
        json.AddField("InnerRadius", InnerRadius);
        json.AddField("OuterRadius", OuterRadius);
        // The empty array is added first and then read back, so the loop below can fill it in
        // place.
        json.AddField("Path", JSONObject.Create(JSONObject.Type.ARRAY));
        JSONObject path = json["Path"];
        for (int i = 0; i < PathList.Count; ++i)
        {
            // Entry i is added just before it is filled, so path.list[i] lines up with
            // PathList[i].
            path.list.Add(JSONObject.Create());
            if (PathList[i].EffectsPrefab != null)
            {
                path.list[i].AddField("EffectsPrefab", PathList[i].EffectsPrefab.name);
            }
            path.list[i].AddField("Start", PathList[i].Start.ID);
            path.list[i].AddField("End", PathList[i].End.ID);
        }
        return json;
    }

    public void Load(JSONObject loadData)
    {
        StartTime = loadData["StartTime"].f;
        Duration = loadData["Duration"].f;
        // Fields that are missing leave the current values in place.
        if (loadData.HasField("FlowSpeed"))
        {
            FlowSpeed = loadData["FlowSpeed"].f;
        }
        if (loadData.HasField("InnerRadius"))
        {
            InnerRadius = loadData["InnerRadius"].f;
        }
        if (loadData.HasField("OuterRadius"))
        {
            OuterRadius = loadData["OuterRadius"].f;
        }
        int startId = loadData["StartNode"].AsInt;
        // The dictionary indexer throws if the ID has not been registered.
        StartNode = DisasterEditor.Instance.PyroflowNodeDictionary[startId];
        JSONObject paths = loadData["Path"];
        for (int i = 0; i < paths.Count; ++i)
        {
            Path path = new Path();
            if (paths[i].HasField("EffectsPrefab"))
            {
                // The prefab is found by the name that CreateJSON saved, under
                // Resources/Prefab/Effects.
                path.EffectsPrefab = Resources.Load<GameObject>("Prefab/Effects/" + paths[i]["EffectsPrefab"].str);
            }
            path.Start = DisasterEditor.Instance.PyroflowNodeDictionary[paths[i]["Start"].AsInt];
            path.End = DisasterEditor.Instance.PyroflowNodeDictionary[paths[i]["End"].AsInt];
            // New paths are added after any that are already in the list; the list is not cleared
            // first.
            PathList.Add(path);
        }
    }

    private void OnDrawGizmos()
    {
        if (Camera.current != Camera.main)
        {
            return;
        }

        Gizmos.color = new Color(0.6f, 0.6f, 0.6f);
        for (int i = 0; i < this.transform.childCount; ++i)
        {
            Gizmos.DrawWireSphere(this.transform.GetChild(i).position, 0.1f);
        }
        foreach (Path path in PathList)
        {
            // Paths with either end unset are skipped.
            if (path.Start == null || path.End == null)
            {
                continue;
            }

            Gizmos.DrawLine(path.Start.transform.position, path.End.transform.position);
        }
    }
}
