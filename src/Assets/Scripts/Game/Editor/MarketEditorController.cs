/*
 * Saves a set of villager prefabs and the background position to a JSON file, and rebuilds them
 * from that file. Each MarketPrefabScript adds itself through AddPrefab in its Start and removes
 * itself in OnDestroy, so the hash set holds the live villagers that Save writes out. Save and
 * Load build the same path from the directory constant, Language, Difficulty and Filename, so a
 * saved market loads back under the same settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarketEditorController : MonoBehaviour {
    #region SINGLETON

    /// <summary>
    /// Set in Awake, so prefabs can reach it from their Start; if several controllers exist, the
    /// last one to wake holds it.
    /// </summary>
    public static MarketEditorController Instance;
    void Awake() {
        Instance = this;
    }
    #endregion
    #region LOAD/SAVE
    /// <summary>
    /// Save and Load join this with Language, the difficulty name and Filename, so the defaults
    /// give "Market/English/Normal/TestLevel".
    /// </summary>
    public const        string    MARKET_DIR          = "Market/"                                              ;
    public              string    Language            = "English"                                              ; //directory for market
    public              string    Filename            = "TestLevel"                                            ; //filename 
    public              GameData.DifficultyEnum Difficulty = GameData.DifficultyEnum.Normal                     ; //difficulty for narrow down
    public              GameObject Prefab              = null                                                   ;
    public              Transform  ContainerTransform  = null                                                   ;
    public              Transform  BackgroundTransform = null                                                   ;
    /// <summary>
    /// Indexed by the integer value of MarketPrefabScript.SpriteType, so entries must follow that
    /// enum's declaration order.
    /// </summary>
    public List<Sprite>    SpriteList          = new List<Sprite>()                                          ; //sprite list
    /// <summary>
    /// Filled and emptied by the prefabs themselves; being a set, a repeated registration is stored
    /// once.
    /// </summary>
    private HashSet<MarketPrefabScript> marketScriptHash_ = new HashSet<MarketPrefabScript>();

    //Saves the current market
    public void Save() {
        //Generate JSON
        JSONObject json = JSONObject.Create();
        // The background position is stored as separate X, Y and Z fields under BGPosition, which
        // Load reads back.
        json.AddField("BGPosition", JSONObject.Create());
        JSONObject bgPos = json["BGPosition"];
        bgPos.AddField("X", BackgroundTransform.position.x);
        bgPos.AddField("Y", BackgroundTransform.position.y);
        bgPos.AddField("Z", BackgroundTransform.position.z);

        json.AddField("Villagers", JSONObject.Create(JSONObject.Type.ARRAY));
        JSONObject villList = json["Villagers"];
        // A HashSet has no guaranteed order, so villagers may be written in a different order
        // between saves.
        foreach (MarketPrefabScript script in marketScriptHash_) {
            //for each registered script, write a new villager JSON
            JSONObject villObj = script.CreateJSON();
            villList.list.Add(villObj);
        }
        //finally, save the JSON file
        JSONSerializer.SaveJSONFile(json.ToString(), MARKET_DIR + Language + "/" + Difficulty.ToString() + "/" + Filename);
    }

    //Loads a current market
    public void Load() {
        // Destroy takes effect at the end of the frame, so the prefabs' OnDestroy removals do not
        // change the set during this loop; Clear below empties it at once.
        foreach (MarketPrefabScript script in marketScriptHash_) {
            Destroy(script.gameObject);
        }
        marketScriptHash_.Clear();

        // With no filename the old villagers are still removed, leaving an empty market.
        if (string.IsNullOrEmpty(Filename))
            return;

        string contentDir = MARKET_DIR + Language + "/" + Difficulty.ToString() + "/" + Filename;
        string retrieveJSON = JSONSerializer.LoadJSONFile(contentDir);

        if (string.IsNullOrEmpty(retrieveJSON))
            return;
        JSONObject retrieveObj = JSONObject.Create(retrieveJSON);
        JSONObject villObj = retrieveObj["Villagers"];

        // BGPosition is optional, so a file without it loads and keeps the current background
        // position.
        if (retrieveObj.HasField("BGPosition")) {//if contains Background position
            JSONObject bgPos = retrieveObj["BGPosition"];
            BackgroundTransform.position = new Vector3(bgPos["X"].f, bgPos["Y"].f, bgPos["Z"].f);
        }

        for (int i = 0; i < villObj.Count; ++i) {//for every villager loaded
            // New instances add themselves to the set in their own Start, so they join it on a
            // later frame, not during this loop.
            GameObject villPrefabObj = Instantiate(Prefab);
            MarketPrefabScript script = villPrefabObj.GetComponent<MarketPrefabScript>();
            script.Load(villObj[i]);
        }
    }

    //called by each prefab
    public void AddPrefab(MarketPrefabScript script) { marketScriptHash_.Add(script); }
    public void RemovePrefab(MarketPrefabScript script) { marketScriptHash_.Remove(script); }
    #endregion
}
