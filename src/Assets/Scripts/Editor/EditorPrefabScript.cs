/*
 * Editor-side components for objects placed in a level. EditorPrefabScript saves and loads a
 * prefab name and a 2D position as JSON, and its subclasses add or replace fields for buildings,
 * spawners, gas nodes, boats, cows and villagers. On Start each one is parented under
 * PrefabEditorScript.Instance, and Refresh by default copies the sprite of the prefab that
 * GameData.RetrievePrefab returns for a folder prefix plus PrefabName. Load also copies the
 * prefab's ZUpdater Foot when both objects have one. EditorAshPileScript and EditorRockScript are
 * plain MonoBehaviours that hold values and draw gizmos.
 */
using UnityEngine;

public class EditorAshPileScript : MonoBehaviour
{
    public float FallTime;
    private void Start()
    {
        // Ash piles are grouped under DisasterEditor's AshPileParent rather than the prefab
        // editor's object.
        this.transform.SetParent(DisasterEditor.Instance.AshPileParent);
    }
}

public class EditorBoatScript : EditorPrefabScript
{
    /// <summary>
    /// Replaces the base Load: the prefab is looked up by PrefabName alone, with no folder prefix,
    /// and only the position and ZUpdater Foot are restored.
    /// </summary>
    public override void Load(JSONObject obj)
    {
        PrefabName = obj["Prefab"].str;
        JSONObject posJson = obj["Position"];
        Vector3 pos = new Vector3(posJson["X"].f, posJson["Y"].f);
        this.transform.position = pos;
        GameObject fab = GameData.RetrievePrefab(PrefabName);
        if (fab != null)
        {
            var zUpdate = this.GetComponent<ZUpdater>();
            var prefabZUpdate = fab.GetComponent<ZUpdater>();
            if (zUpdate != null && prefabZUpdate != null)
            {
                zUpdate.Foot = prefabZUpdate.Foot;
            }
        }
    }

    public override void Refresh()
    {
        GameObject prefab = GameData.RetrievePrefab(PrefabName);
        renderer_.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
    }
}

public class EditorBuildingScript : EditorPrefabScript
{
    public const string BUILDING_DIR = "Buildings/";
    public bool IsBurnable;
    public float Integrity = 100;
    public float Roof = 100;
    public int Population = 15;

    public override string Directory
    {
        get
        {
            return BUILDING_DIR + PrefabName;
        }
    }

    public override void Refresh()
    {
        GameObject prefab = GameData.RetrievePrefab(BUILDING_DIR + PrefabName);
        renderer_.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
    }

    public override JSONObject CreateJSON()
    {
        JSONObject json = base.CreateJSON();

        // Community centres save only the base prefab name and position; their building stats are
        // not written.
        if (Type == PrefabType.CommunityCenter)
        {
            return json;
        }

        json.AddField("Integrity", Integrity);
        json.AddField("Roof", Roof);
        json.AddField("Population", Population);
        json.AddField("Burnable", IsBurnable);

        return json;
    }

    public override void Load(JSONObject obj)
    {
        base.Load(obj);

        // Type comes from the component's serialized setting, not from the JSON, and decides
        // whether the stats are read.
        if (Type == PrefabType.CommunityCenter)
        {
            Population = 0;
        }
        else
        {
            // Missing fields fall back to the same defaults as the field initialisers: 100, 100,
            // 15 and not burnable.
            Integrity = !obj.HasField("Integrity") ? 100 : obj["Integrity"].f;
            Roof = !obj.HasField("Roof") ? 100 : obj["Roof"].f;
            Population = !obj.HasField("Population") ? 15 : obj["Population"].AsInt;
            IsBurnable = obj.HasField("Burnable") ? obj["Burnable"].b : false;
        }

    }
}

public class EditorCowScript : EditorPrefabScript
{
    /// <summary>
    /// Cows write only their position, with no Prefab field, and Load reads nothing else back.
    /// </summary>
    public override JSONObject CreateJSON()
    {
        JSONObject json = JSONObject.Create();

        json.AddField("Position", JSONObject.Create());
        JSONObject posJson = json["Position"];
        posJson.AddField("X", this.transform.position.x);
        posJson.AddField("Y", this.transform.position.y);
        return json;

    }

    public override void Load(JSONObject obj)
    {
        JSONObject posJson = obj["Position"];
        Vector3 pos = new Vector3(posJson["X"].f, posJson["Y"].f);
        this.transform.position = pos;
    }

    /// <summary>
    /// Empty, so the sprite already on the instance is kept.
    /// </summary>
    public override void Refresh()
    {
    }

}

public class EditorGasNodeScript : EditorPrefabScript
{
    public const string DISASTER_DIR = "Disaster/";
    public float LeakTime;
    public float Radius;
    public float Lifetime = 10;
    public float DOT = 10;

    /// <summary>
    /// LeakTime, Lifetime and Radius are read unconditionally; only DOT is optional and keeps its
    /// current value (default 10) when absent.
    /// </summary>
    public override void Load(JSONObject obj)
    {
        PrefabName = obj["Prefab"].str;
        LeakTime = obj["LeakTime"].f;
        Lifetime = obj["Lifetime"].f;
        Radius = obj["Radius"].f;
        if (obj.HasField("DOT"))
        {
            DOT = obj["DOT"].f;
        }
        JSONObject posJson = obj["Position"];
        Vector3 pos = new Vector3(posJson["X"].f, posJson["Y"].f);
        this.transform.position = pos;
    }

    public override JSONObject CreateJSON()
    {
        JSONObject json = JSONObject.Create();
        // The prefab name is written as the literal GasNode, whatever PrefabName holds.
        json.AddField("Prefab", "GasNode");
        json.AddField("Lifetime", Lifetime);
        json.AddField("LeakTime", LeakTime);
        json.AddField("Radius", Radius);
        json.AddField("DOT", DOT);
        json.AddField("Position", JSONObject.Create());
        JSONObject posJson = json["Position"];
        posJson.AddField("X", this.transform.position.x);
        posJson.AddField("Y", this.transform.position.y);
        return json;
    }

    public override void Refresh()
    {
    }

    private void OnDrawGizmos()
    {
        if (Camera.current != Camera.main)
        {
            return;
        }
        Gizmos.color = new Color(1, 0, 0.5f);
        // The wire sphere's radius is the saved Radius in world units, shown in the main camera
        // only.
        Gizmos.DrawWireSphere(this.transform.position, Radius);
    }
}

public class EditorPrefabScript : MonoBehaviour
{
    public const string PASSIVE_DIR = "PassivePrefabs/";

    public PrefabType Type;
    public string PrefabName = "BuildingTest";
    protected SpriteRenderer renderer_;

    public virtual string Directory
    {
        get
        {
            return PASSIVE_DIR + PrefabName;
        }
    }
    
	protected virtual void Awake ()
    {
        renderer_ = GetComponent<SpriteRenderer>();
	}

    protected virtual void Start()
    {
        // Reparenting happens first and Refresh then sets the sprite; Start runs after Awake, so
        // renderer_ is already cached.
        this.transform.SetParent(PrefabEditorScript.Instance.transform);
        Refresh();
    }

    /// <summary>
    /// Position is saved as X and Y only; subclasses call this and append their own fields.
    /// </summary>
    public virtual JSONObject CreateJSON()
    {
        JSONObject json = JSONObject.Create();

        json.AddField("Prefab", PrefabName);
        json.AddField("Position", JSONObject.Create());
        JSONObject posJson = json["Position"];
        posJson.AddField("X", this.transform.position.x);
        posJson.AddField("Y", this.transform.position.y);
        return json;
    }

    public virtual void Load(JSONObject obj)
    {
        PrefabName = obj["Prefab"].str;
        JSONObject posJson = obj["Position"];
        // The two-argument Vector3 sets z to 0, so any depth the object had is replaced on load.
        Vector3 pos = new Vector3(posJson["X"].f, posJson["Y"].f);
        this.transform.position = pos;
        // Uses the virtual Directory, so buildings and spawners look under Buildings/ and the rest
        // under PassivePrefabs/; a null prefab just skips the Foot copy.
        GameObject fab = GameData.RetrievePrefab(Directory);
        if (fab != null)
        {
            var zUpdate = this.GetComponent<ZUpdater>();
            var prefabZUpdate = fab.GetComponent<ZUpdater>();
            if (zUpdate != null && prefabZUpdate != null)
            {
                zUpdate.Foot = prefabZUpdate.Foot;
            }
        }
    }

    public virtual void Refresh()
    {
        // Builds the path from PASSIVE_DIR directly rather than from Directory, so subclasses in
        // another folder override Refresh.
        GameObject prefab = GameData.RetrievePrefab(PASSIVE_DIR + PrefabName);
        renderer_.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
    }
    
    public enum PrefabType
    {
        Building,
        CommunityCenter,
        Passive,
        Villager,
        GasNode,
        Cow,
        Boat,
        Spawner,
        /// <summary>
        /// TOTAL follows the eight real values, so its integer value is 8.
        /// </summary>
        TOTAL
    }

}

public class EditorRockScript : MonoBehaviour
{
    public float FallTime;
    public float Radius = 2;
    public float BoulderMagnitude = 0.2f;
    public float BoulderShakeDuration = 0.5f;
    /// <summary>
    /// Draws Radius as a wire sphere, in the main camera only.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Camera.current != Camera.main)
        {
            return;
        }
        Gizmos.color = new Color(0.57f, 0, 0, 1);
        Gizmos.DrawWireSphere(this.transform.position, Radius);
    }
}

public class EditorSpawnerScript : EditorPrefabScript
{
    public const string BUILDING_DIR = "Buildings/";
    public float EvacuationTime = 100;
    public int Population = 15;
    /// <summary>
    /// Range only limits the inspector slider; Load assigns the stored ratio without clamping it.
    /// </summary>
    [Range(0, 1)]
    public float OutsiderRatio = 1;

    public override string Directory
    {
        get
        {
            return BUILDING_DIR + PrefabName;
        }
    }

    public override void Refresh()
    {
        GameObject prefab = GameData.RetrievePrefab(BUILDING_DIR + PrefabName);
    }

    public override JSONObject CreateJSON()
    {
        JSONObject json = base.CreateJSON();
        json.AddField("EvacuationTime", EvacuationTime);
        json.AddField("Population", Population);
        json.AddField("OutsiderRatio", OutsiderRatio);
        return json;
    }

    public override void Load(JSONObject obj)
    {
        base.Load(obj);
        // Missing fields fall back to the initialiser defaults: 100, 15 and 1.
        EvacuationTime = !obj.HasField("EvacuationTime") ? 100 : obj["EvacuationTime"].f;
        Population = !obj.HasField("Population") ? 15 : obj["Population"].AsInt;
        OutsiderRatio = !obj.HasField("OutsiderRatio") ? 1 : obj["OutsiderRatio"].f;
    }

    private void OnDrawGizmos()
    {
        if (Camera.current != Camera.main)
        {
            return;
        }
        Gizmos.color = new Color(1, 1, 0.5f);
        Gizmos.DrawWireSphere(this.transform.position, 0.5f);
    }
}

public class EditorVillagerScript : EditorPrefabScript
{
    public override JSONObject CreateJSON()
    {
        JSONObject json = JSONObject.Create();
        
        json.AddField("Position", JSONObject.Create());
        JSONObject posJson = json["Position"];
        posJson.AddField("X", this.transform.position.x);
        posJson.AddField("Y", this.transform.position.y);
        // Only the foot's y is saved; there is no Prefab field, so the sprite is not stored and
        // Refresh picks a random one.
        json.AddField("FootPosition", GetComponent<ZUpdater>().Foot.y);
        return json;
    }

    public override void Refresh()
    {
        // A null result keeps the current sprite.
        Sprite sprite = PrefabEditorScript.Instance.RandomVillagerSprite();
        if (sprite != null)
        {
            renderer_.sprite = sprite;
        }
    }

    public override void Load(JSONObject obj)
    {
        JSONObject posJson = obj["Position"];
        Vector3 pos = new Vector3(posJson["X"].f, posJson["Y"].f);
        this.transform.position = pos;
        // Foot.y defaults to 0 when FootPosition is absent.
        this.GetComponent<ZUpdater>().Foot.y = !obj.HasField("FootPosition") ? 0 : obj["FootPosition"].f;
    }
}
