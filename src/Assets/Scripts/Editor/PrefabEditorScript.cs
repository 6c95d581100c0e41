/*
 * Save collects every direct child carrying an EditorPrefabScript and writes Level/<filename>.json
 * with one array per prefab type, empty ones included. Load first destroys those children. Then,
 * for each type present in the file, it instantiates EditorPrefabs at that type's index once per
 * entry, parents the copy here, sets its Type and hands it the entry. Instance holds the last one
 * awoken.
 */
using System.Collections.Generic;
using UnityEngine;

//Level editor: loads and saves the level layout (the Editor*Script prefabs under this transform)
//Layout file: one array per EditorPrefabScript.PrefabType name, each holding the CreateJSON() of that type
public class PrefabEditorScript : MonoBehaviour
{
    public const string LEVEL_DIR = "Level/";

    public static PrefabEditorScript Instance;

    //indexed by EditorPrefabScript.PrefabType, each carrying the matching Editor*Script
    public List<GameObject> EditorPrefabs = new List<GameObject>();
    public List<Sprite> VillagerSprites = new List<Sprite>();

    private void Awake()
    {
        Instance = this;
    }

    #region LOAD/SAVE
    public void Save(string filename)
    {
        if (string.IsNullOrEmpty(filename))
        {
            Debug.LogError("A Editor needs a name");
            return;
        }

        JSONObject json = JSONObject.Create();
        // Every type from 0 to TOTAL - 1 gets a key, so the add below finds an array for any type
        // under TOTAL.
        for (int i = 0; i < (int)EditorPrefabScript.PrefabType.TOTAL; ++i)
        {
            json.AddField(((EditorPrefabScript.PrefabType)i).ToString(), JSONObject.Create(JSONObject.Type.ARRAY));
        }

        foreach (EditorPrefabScript script in RetrievePrefabs())
        {
            json[script.Type.ToString()].list.Add(script.CreateJSON());
        }

        JSONSerializer.SaveJSONFile(json.ToString(), LEVEL_DIR + filename);
    }

    public void Load(string filename)
    {
        foreach (EditorPrefabScript script in RetrievePrefabs())
        {
            //detached now: Destroy waits for the end of the frame
            script.transform.SetParent(null);
            Destroy(script.gameObject);
        }

        // Clearing comes before the name check, so an empty name just empties the layout; a
        // missing or empty file does the same.
        if (string.IsNullOrEmpty(filename))
            return;

        string str = JSONSerializer.LoadJSONFile(LEVEL_DIR + filename);
        if (string.IsNullOrEmpty(str))
            return;

        JSONObject json = JSONObject.Create(str);
        for (int i = 0; i < (int)EditorPrefabScript.PrefabType.TOTAL; ++i)
        {
            EditorPrefabScript.PrefabType type = (EditorPrefabScript.PrefabType)i;
            if (!json.HasField(type.ToString()))
                continue;

            // A type whose slot is missing or empty is skipped with an error, and none of its
            // entries are built.
            if (i >= EditorPrefabs.Count || EditorPrefabs[i] == null)
            {
                Debug.LogError("No editor prefab for " + type);
                continue;
            }

            JSONObject list = json[type.ToString()];
            for (int j = 0; j < list.Count; ++j)
            {
                GameObject obj = Instantiate(EditorPrefabs[i]);
                // Parented here so RetrievePrefabs finds it on the next Save or Load.
                obj.transform.SetParent(transform);
                EditorPrefabScript script = obj.GetComponent<EditorPrefabScript>();
                script.Type = type;
                script.Load(list[j]);
            }
        }
    }
    #endregion

    public Sprite RandomVillagerSprite()
    {
        if (VillagerSprites.Count == 0)
            return null;

        // The int overload excludes the maximum: with 3 sprites it picks 0, 1 or 2.
        return VillagerSprites[Random.Range(0, VillagerSprites.Count)];
    }

    //Every placed prefab (they re-parent themselves under this transform)
    private List<EditorPrefabScript> RetrievePrefabs()
    {
        // Only direct children are checked; a prefab nested deeper is neither saved nor cleared.
        List<EditorPrefabScript> result = new List<EditorPrefabScript>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            EditorPrefabScript script = transform.GetChild(i).GetComponent<EditorPrefabScript>();
            if (script != null)
                result.Add(script);
        }
        return result;
    }
}
