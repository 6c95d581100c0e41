/*
 * Reads JSON text through Resources.Load, so paths are relative to a Resources folder and carry no
 * extension. Writes the path plus .json under Application.dataPath/Resources and creates folders
 * as needed. Vectors are stored as objects with X, Y and Z fields. Position uses the world
 * position and Scale the local scale.
 */
using UnityEngine;
using System.IO;

//Reads and writes the game's JSON files under the Resources folder
public class JSONSerializer
{
    public static string LoadJSONFile(string path)
    {
        TextAsset asset = Resources.Load<TextAsset>(path);
        // Null when no asset is found at the path.
        return asset ? asset.text : null;
    }

    public static void SaveJSONFile(string json, string path)
    {
        string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, json);
    }

    public static Vector3 LoadPosition(JSONObject obj)
    {
        return LoadVector(obj["Position"], 0.0f);
    }

    public static Vector3 LoadScale(JSONObject obj)
    {
        return LoadVector(obj["Scale"], 1.0f);
    }

    public static void CreatePosition(Transform t, JSONObject obj)
    {
        obj.AddField("Position", CreateVector(t.position));
    }

    public static void CreateScale(Transform t, JSONObject obj)
    {
        obj.AddField("Scale", CreateVector(t.localScale));
    }

    private static Vector3 LoadVector(JSONObject vec, float defaultZ)
    {
        // A missing Z falls back to 0 for positions and 1 for scales.
        return new Vector3(vec["X"].f, vec["Y"].f, vec.HasField("Z") ? vec["Z"].f : defaultZ);
    }

    private static JSONObject CreateVector(Vector3 v)
    {
        JSONObject vec = JSONObject.Create();
        vec.AddField("X", v.x);
        vec.AddField("Y", v.y);
        vec.AddField("Z", v.z);
        return vec;
    }
}
