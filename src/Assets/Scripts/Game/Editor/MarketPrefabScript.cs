/*
 * Holds one villager's editable data (sprite choice, conversation text and suggested tool) and
 * turns it into JSON and back for MarketEditorController. It registers with the controller in
 * Start, moves under the controller's container, and unregisters when destroyed. The sprite is
 * looked up in the controller's SpriteList by enum value whenever SpriteID changes or data is
 * loaded.
 */
using UnityEngine;

public class MarketPrefabScript : MonoBehaviour {
    public string Conversation;

    //for inspectors
    public enum SpriteType {
        Auntie,
        AuntieSuit,

        Baby,
        BadBoy,

        Cow,
        Dog,

        Father,
        FatherSuit,

        Gangman,
        GoodBoy,

        Grandma,
        Grandpa,

        Isaac,
        Mother,

        Phuong,
        TeenageGirl,
        TeenageGirlSuit,

        Uncle,
        UncleSuit,

        Waw,

        WheelChair,
        YoungGirl,

        WorkerGangman,
        WorkerIsaac,
        WorkerShengyi,

        TOTAL
    };
    /// <summary>
    /// Also saved as an integer, so the declaration order fixes the meaning of stored values.
    /// </summary>
    public enum ToolType {
        Road,
        Bridge,
        Stairs,
        SaboDam,
        Roof,
        Reinforce,
        Observatory,
        Siren,
        Inspect,
        EarlyWarn,
        GasSensor,
        Bandana,
        Bike,
        Education,
        EscapeSign,
        Leader,
        Supply,
        Swimming,
        Paramedic,
        Truck,
        NONE,
        TOTAL
    };

    [SerializeField] public SpriteType SpriteID = SpriteType.Auntie;
    /// <summary>
    /// The last sprite applied; Update compares SpriteID against it to notice changes, such as
    /// edits in the inspector.
    /// </summary>
    SpriteType prevSpriteID_ = SpriteType.Auntie;
    [SerializeField] public ToolType ToolSuggestion;

    private SpriteRenderer renderer_ = null;

    void Awake() {
        renderer_ = GetComponent<SpriteRenderer>();
    }
    void Start() {
        // Needs the controller's Awake to have set Instance; Unity runs every scene Awake before
        // any Start.
        MarketEditorController.Instance.AddPrefab(this);
        transform.SetParent(MarketEditorController.Instance.ContainerTransform);
    }
    void Update() {
        if (prevSpriteID_ != SpriteID) {
            UpdateSprite();
            prevSpriteID_ = SpriteID;
        }
    }
    //to call when creating the prefab class
    public void Load(JSONObject jsonObj) {
        transform.position   = JSONSerializer.LoadPosition(jsonObj);
        transform.localScale = JSONSerializer.LoadScale(jsonObj);

        Conversation        = jsonObj["Conversation"].str;
        SpriteID            = (SpriteType) jsonObj["SpriteID"].AsInt;
        ToolSuggestion      = (ToolType)   jsonObj["ToolSuggestion"].AsInt;
        // Syncing this here stops Update from applying the same sprite a second time.
        prevSpriteID_       = SpriteID;
        UpdateSprite();
    }
    //Save, create JSON object
    public JSONObject CreateJSON() {
        JSONObject result = JSONObject.Create();
        JSONSerializer.CreatePosition(transform, result);
        JSONSerializer.CreateScale(transform, result);
        result.AddField("Conversation", Conversation);
        // Enums are written as ints, for example Baby as 2, and cast back in Load.
        result.AddField("SpriteID", (int)SpriteID);
        result.AddField("ToolSuggestion", (int)ToolSuggestion);
        return result;
    }

    private void UpdateSprite() {
        renderer_.sprite = MarketEditorController.Instance.SpriteList[(int)SpriteID];
    }
    private void OnDestroy() {
        // The controller may already be gone, for example when the scene unloads, so there is
        // nothing to unregister from.
        if (MarketEditorController.Instance == null)
            return;
        MarketEditorController.Instance.RemovePrefab(this);
    }
}
