/*
 * Builds a level from its JSON path map and layout, then serves as the hub whose public scan and
 * check methods run over the shared lists of villagers, cows, buildings, nodes and paths kept
 * here. Awake reads the menu text, resets the end-of-game tally, creates nodes and paths
 * (registering each with AStarAlgorithm), spawns the layout, loads the disasters and registers the
 * tool handlers, in that order. StartGame moves the state from Explore to Game, and EndGame moves
 * it to End, freezing time and showing the tally. Toolkit tools go through toolEvents_: a drag
 * highlights targets, a scan follows the pointer, and a release builds and charges Budget.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//Runs a level: loads it, starts it, evacuates, checks the hazards, joins the toolkit to its targets and ends it
public class MainLevelScript : MonoBehaviour
{
    /// <summary>
    /// Appended to the language folder under IGM/ to find the in-game menu text.
    /// </summary>
    private const string IGM_FILE = "/MainLevel";
    /// <summary>
    /// The first two folders take GameData.LevelFile. The last two go before the Prefab name read
    /// from a layout entry.
    /// </summary>
    private const string LEVEL_DIR = "Level/";
    private const string PATHMAP_DIR = "PathMap/";
    private const string BUILDING_DIR = "Buildings/";
    private const string PASSIVE_DIR = "PassivePrefabs/";

    /// <summary>
    /// Set in Awake, so the most recently woken instance is the one that other scripts reach.
    /// </summary>
    public static MainLevelScript Instance;

    /// <summary>
    /// Explore holds until StartGame and Game until EndGame; the shown code only ever moves the
    /// state forward, and EndGame may also be reached straight from Explore.
    /// </summary>
    public enum GameState
    {
        Explore,
        Game,
        End,
    }

    #region Param
    /// <summary>
    /// Relative weight for CreateVillager's pick: with weights 1 and 3, the second prefab comes out
    /// about three times in four.
    /// </summary>
    [System.Serializable]
    public class VillagersWeightParam
    {
        public GameObject VillagerPrefab;
        public float Weight = 1.0f;
    }

    [System.Serializable]
    public class VehicleSpriteParam
    {
        public Sprite TruckSprite;
        public Sprite Driver;
        public Sprite Passenger;
    }

    [System.Serializable]
    public class GasSensorFlagColorParam
    {
        public Color Safe = Color.green;
        public Color Warning = Color.yellow;
        public Color Danger = new Color(1.0f, 0.5f, 0.0f);
        public Color Deadly = Color.red;
    }

    [System.Serializable]
    public class HUDParam
    {
        public GameObject MonitoringHUD;
        public IGMScript IGM;
        public Text TimeText;
        public GameObject ResultPanel;
        public Text ResultText;
    }

    [System.Serializable]
    public class PanelsParam
    {
        public GamePanelScript GamePanel;
        public ExplorePanelScript ExplorePanel;
    }

    [System.Serializable]
    public class EvacButtonsParam
    {
        public Button RedderButton;
    }

    [System.Serializable]
    public class ToolPrefabsParam
    {
        public GameObject RoadPrefab;
        public GameObject BridgePrefab;
        public GameObject StairsPrefab;
        public GameObject EvacSignPrefab;
        public GameObject EscapeTruckPrefab;
        public GameObject MotorbikePrefab;
        public GameObject GasSensorPrefab;
        public GameObject SirenPrefab;
        public GameObject SaboDamPrefab;
        public GameObject LeaderPrefab;
        public GameObject ParamedicPrefab;
    }

    //a tool of the toolkit: its key (GameData.ToolStrings), price and icon
    [System.Serializable]
    public class ToolParam
    {
        /// <summary>
        /// Matched against the keys that InitTools registers; RetrieveCost never reads the cost of
        /// Supply from here.
        /// </summary>
        public string Key;
        public int Cost;
        public Sprite Icon;
    }

    [System.Serializable]
    public class LevelPrefabsParam
    {
        public GameObject NodePrefab;
        public GameObject PathPrefab;
        public GameObject CowPrefab;
        public GameObject GasNodePrefab;
        public GameObject SpawnerPrefab;
    }
    #endregion

    #region Variables
    public CameraControlScript CameraControl;
    public ToolkitScript Toolkit;
    public ToolPrefabsParam ToolPrefabs;
    public List<ToolParam> Tools = new List<ToolParam>();
    public HUDParam HUD;
    public PanelsParam Panels;
    public EvacButtonsParam EvacButtons;
    public LevelPrefabsParam LevelPrefabs;
    public Transform PathTable;
    public GameObject DisasterNodePrefab;
    public GameObject TheRedLine;
    public GameObject TheRedBar;

    public List<VillagersWeightParam> VillagerList = new List<VillagersWeightParam>();
    public List<Color> AwarenessCircleColors = new List<Color>();
    public List<VehicleSpriteParam> VehicleSpriteLibrary = new List<VehicleSpriteParam>();
    public Sprite VehicleCowSprite;
    public GasSensorFlagColorParam GasSensorFlagColors;

    public float Stupidness = 0.1f;
    public float NaturalSwimmer = 0.3f;
    /// <summary>
    /// Passed to every villager's Educate when an education succeeds.
    /// </summary>
    public float CurrentMaxIntelligence = 10.0f;
    public float SeismometerSetupTime = 10.0f;
    public float BuildingSpawn = 0.5f;

    /// <summary>
    /// Spent only by Release, which checks it against a tool's cost before that tool's build runs.
    /// </summary>
    [HideInInspector] public int Budget;
    /// <summary>
    /// Sum of each building's TotalPopulation, each spawner's TrueBluePopulation and one per layout
    /// villager; EvacuationCost scales with it.
    /// </summary>
    [HideInInspector] public int LocalPopulation;
    /// <summary>
    /// Only spawners add to it; EndGame reports it as villagers from neighbouring towns.
    /// </summary>
    [HideInInspector] public int FakePopulation;
    /// <summary>
    /// Stays -1 unless a node flagged ToCrater loads; technicians are sent to this node.
    /// </summary>
    [HideInInspector] public int VolcanoID = -1;
    [HideInInspector] public bool HasVolcanoBoat = false;
    /// <summary>
    /// Set by the general evacuation and by the sirens; LeaderCure reads it to send freed cows
    /// away.
    /// </summary>
    [HideInInspector] public bool ShouldEvacuate = false;
    /// <summary>
    /// Set by the red evacuation; together with InRedZone it decides whether a freed cow leaves.
    /// </summary>
    [HideInInspector] public bool RedIsEvacuating = false;
    [HideInInspector] public bool EarlyWarningEnabled = false;
    /// <summary>
    /// Turned on only by a successful Observatory build.
    /// </summary>
    [HideInInspector] public bool DeepMonitorEnabled = false;
    /// <summary>
    /// The last CommunityCenter entry in the layout; null when there is none, which StartGame,
    /// EndGame and EndDrag check.
    /// </summary>
    [HideInInspector] public CommunityCenterLogic CommunityCenter;

    /// <summary>
    /// Nodes flagged EvacPoint, keyed by node ID and filled during LoadPathMap.
    /// </summary>
    public Dictionary<int, NodeScript> EvacPoints = new Dictionary<int, NodeScript>();
    public List<NodeScript> StupidPoints = new List<NodeScript>();

    private JSONObject loadedLanguage_;
    private GameState currState_ = GameState.Explore;
    /// <summary>
    /// Counted by SaveVillager and KillVillager and subtracted in CurrentPopulation.
    /// </summary>
    private int savedCount_ = 0;
    private int deadCount_ = 0;

    /// <summary>
    /// Every map node keyed by NodeID; IDs must be unique, because Dictionary.Add throws on a
    /// repeated key.
    /// </summary>
    private Dictionary<int, NodeScript> nodes_ = new Dictionary<int, NodeScript>();
    private List<PathScript> paths_ = new List<PathScript>();
    private List<BuildingLogic> buildings_ = new List<BuildingLogic>();
    private List<SpawnerLogic> spawners_ = new List<SpawnerLogic>();
    private List<VillagerLogic> villagers_ = new List<VillagerLogic>();
    private List<CowLogic> cows_ = new List<CowLogic>();
    private List<GasNodeLogic> gasNodes_ = new List<GasNodeLogic>();
    private List<EscapeTruckLogic> trucks_ = new List<EscapeTruckLogic>();
    private List<MotorbikeLogic> bikes_ = new List<MotorbikeLogic>();
    private VolcanoBoatLogic boat_;
    #endregion

    public JSONObject LoadedLanguage
    {
        get { return loadedLanguage_; }
    }

    public GameState CurrentState
    {
        get { return currState_; }
    }

    //villagers neither saved nor dead, counting those still to come out of buildings and spawners
    public int CurrentPopulation
    {
        // With 20 local, 5 fake, 8 saved and 3 dead this gives 20 + 5 - 8 - 3 = 14.
        get { return LocalPopulation + FakePopulation - savedCount_ - deadCount_; }
    }

    #region Load
    void Awake()
    {
        Instance = this;
        loadedLanguage_ = JSONObject.Create(JSONSerializer.LoadJSONFile("IGM/" + GameData.Language + IGM_FILE));
        // Reset before loading, since creating the layout villagers already adds to
        // StupidVillagers.
        EndGameData.Reset();

        LoadPathMap();
        LoadLayout();
        DisasterController.Instance.Load();

        // Copied only after LoadLayout has summed both populations; read any earlier, both would
        // still be zero.
        EndGameData.Instance.OriginalVillagers = LocalPopulation;
        EndGameData.Instance.VillagersFromNeighbouringTowns = FakePopulation;
        // Registers the handlers that the Get…Event methods look up; any key never registered
        // throws KeyNotFoundException at lookup time.
        InitTools();
    }

    private void LoadPathMap()
    {
        AStarAlgorithm.Instance.Clean();
        JSONObject map = JSONObject.Create(JSONSerializer.LoadJSONFile(PATHMAP_DIR + GameData.LevelFile));
        JSONObject nodes = map["Nodes"];
        JSONObject paths = map["Paths"];
        // Without a Nodes list nothing is built: no paths are added and no node Load runs.
        if (nodes == null)
        {
            return;
        }

        for (int i = 0; i < nodes.Count; ++i)
        {
            JSONObject nodeObj = nodes[i];
            Vector3 pos = JSONSerializer.LoadPosition(nodeObj);
            NodeScript node = Instantiate(LevelPrefabs.NodePrefab, pos, Quaternion.identity).GetComponent<NodeScript>();
            node.NodeID = nodeObj["ID"].AsInt;
            // Missing fields fall back to 0xFFF for ToolFlag and to false for the three point
            // flags.
            node.ToolFlag = nodeObj.HasField("ToolFlag") ? nodeObj["ToolFlag"].AsInt : 0xFFF;
            node.IsEvacPoint = nodeObj.HasField("EvacPoint") && nodeObj["EvacPoint"].b;
            node.IsStupidPoint = nodeObj.HasField("StupidPoint") && nodeObj["StupidPoint"].b;
            node.IsToCrater = nodeObj.HasField("ToCrater") && nodeObj["ToCrater"].b;
            // Nodes start invisible; tool drags raise their alpha, and EndDrag sets it back to
            // zero.
            node.SetAlpha(0.0f);

            nodes_.Add(node.NodeID, node);
            AStarAlgorithm.Instance.AddNode(node.NodeID, pos);
            if (node.IsEvacPoint)
            {
                EvacPoints.Add(node.NodeID, node);
            }
            if (node.IsStupidPoint)
            {
                StupidPoints.Add(node);
            }
            if (node.IsToCrater)
            {
                // If several nodes lead to the crater, the last one read wins.
                VolcanoID = node.NodeID;
            }
        }

        // A missing Paths list is allowed and simply yields no paths.
        for (int i = 0; paths != null && i < paths.Count; ++i)
        {
            JSONObject pathObj = paths[i];
            // PathType is 0 when absent; the walking speed passed to AStarAlgorithm comes from
            // PathSpeed using the type and the upgrade flag.
            AStarAlgorithm.PathType type = (AStarAlgorithm.PathType)(pathObj.HasField("PathType") ? pathObj["PathType"].AsInt : 0);
            bool isUpgraded = pathObj.HasField("IsUpgraded") && pathObj["IsUpgraded"].b;
            float offsetFoot = pathObj.HasField("OffsetFoot") ? pathObj["OffsetFoot"].f : 0.0f;
            int startID = pathObj["StartID"].AsInt;
            int endID = pathObj["EndID"].AsInt;
            AStarAlgorithm.Instance.AddPath(startID, endID, (int)type, PathSpeed(type, isUpgraded), offsetFoot);

            //laid between its nodes: centred, turned along them, as long as they are apart
            Vector3 start = AStarAlgorithm.Instance.GetNodePosition(startID);
            Vector3 end = AStarAlgorithm.Instance.GetNodePosition(endID);
            Vector3 dir = end - start;
            // Nodes at (0,0) and (3,4) give a path centred at (1.5,2), turned atan2(4,3) ≈ 53.1
            // degrees and scaled to 5 along x; z plays no part because of the Vector2 cast.
            PathScript path = Instantiate(LevelPrefabs.PathPrefab, (start + end) * 0.5f,
                Quaternion.Euler(0.0f, 0.0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg)).GetComponent<PathScript>();
            path.transform.localScale = new Vector3(((Vector2)dir).magnitude, 1.0f, 1.0f);
            path.transform.SetParent(PathTable);
            path.PathTable = PathTable;
            path.StartID = startID;
            path.EndID = endID;
            path.Type = path.OldType = type;
            path.OffsetFoot = offsetFoot;
            paths_.Add(path);
        }

        // Runs only after every node and path has been added to AStarAlgorithm.
        foreach (var pair in nodes_)
        {
            pair.Value.Load();
        }
    }

    /// <summary>
    /// Water and the cliff types ignore the upgrade flag. Any other type walks at 1.0 unless
    /// upgraded, in which case it uses RoadSpeed.
    /// </summary>
    private float PathSpeed(AStarAlgorithm.PathType type, bool isUpgraded)
    {
        switch (type)
        {
            case AStarAlgorithm.PathType.Water:
                return GameData.Instance.SpeedData.WaterSpeed;
            case AStarAlgorithm.PathType.Slope:
            case AStarAlgorithm.PathType.Chasm:
                return GameData.Instance.SpeedData.CliffSpeed;
        }
        return isUpgraded ? GameData.Instance.SpeedData.RoadSpeed : 1.0f;
    }

    //the level layout that PrefabEditorScript saves: one list per prefab type
    private void LoadLayout()
    {
        // Read from the Level folder under the same GameData.LevelFile name as the path map.
        JSONObject layout = JSONObject.Create(JSONSerializer.LoadJSONFile(LEVEL_DIR + GameData.LevelFile));
        GamePanelScript gamePanel = Panels.GamePanel;

        // Each building gets a hidden target circle and a roof info label that follows it. The
        // label's offset comes from BuildingUIOffsetData by building name, or else from the
        // building's RadiusOffset.
        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.Building))
        {
            BuildingLogic building = CreateLayoutPrefab(BUILDING_DIR, obj).GetComponent<BuildingLogic>();
            building.Load(obj);
            buildings_.Add(building);
            LocalPopulation += building.TotalPopulation;

            CreateTargetCircle().Initialize(building);
            building.RoofInfo = gamePanel.CreateRoofInfo();
            building.RoofInfo.BuildingReference = building;
            FollowBuilding(building.RoofInfo, building, OffsetData(building) != null ? OffsetData(building).RoofInfoOffset : building.RadiusOffset.Offset);
            building.RoofInfo.SetVisible(false);
        }

        // With several entries, each gets a target circle, but only the last is kept in
        // CommunityCenter.
        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.CommunityCenter))
        {
            CommunityCenter = CreateLayoutPrefab(BUILDING_DIR, obj).GetComponent<CommunityCenterLogic>();
            CreateTargetCircle().Initialize(CommunityCenter);
        }

        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.Passive))
        {
            CreateLayoutPrefab(PASSIVE_DIR, obj);
        }

        // Layout villagers are created outside, so they stay active, and count as local
        // population; their foot height defaults to 0.
        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.Villager))
        {
            VillagerLogic villager = CreateVillager(true, JSONSerializer.LoadPosition(obj));
            villager.FootUpdater.Foot.y = obj.HasField("FootPosition") ? obj["FootPosition"].f : 0.0f;
            ++LocalPopulation;
        }

        // Spawners split their count: TrueBluePopulation goes to LocalPopulation and the rest goes
        // to FakePopulation.
        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.Spawner))
        {
            SpawnerLogic spawner = Instantiate(LevelPrefabs.SpawnerPrefab).GetComponent<SpawnerLogic>();
            spawner.Load(obj);
            spawners_.Add(spawner);
            LocalPopulation += spawner.TrueBluePopulation;
            FakePopulation += spawner.FakePopulation;
        }

        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.Cow))
        {
            cows_.Add(Instantiate(LevelPrefabs.CowPrefab, JSONSerializer.LoadPosition(obj), Quaternion.identity).GetComponent<CowLogic>());
        }

        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.GasNode))
        {
            GasNodeLogic gasNode = Instantiate(LevelPrefabs.GasNodePrefab).GetComponent<GasNodeLogic>();
            gasNode.Initialize(obj);
            gasNodes_.Add(gasNode);
        }

        foreach (JSONObject obj in LayoutList(layout, EditorPrefabScript.PrefabType.Boat))
        {
            // The boat prefab name is used without a folder; HasVolcanoBoat records that boat_ has
            // been set for ActivateBoat.
            boat_ = CreateLayoutPrefab(string.Empty, obj).GetComponent<VolcanoBoatLogic>();
            HasVolcanoBoat = true;
        }
    }

    /// <summary>
    /// Looks up the list stored under the enum's name, for example "Building". A missing key yields
    /// an empty list, so the caller's loop does nothing.
    /// </summary>
    private List<JSONObject> LayoutList(JSONObject layout, EditorPrefabScript.PrefabType type)
    {
        JSONObject list = layout[type.ToString()];
        return list != null ? list.list : new List<JSONObject>();
    }

    private GameObject CreateLayoutPrefab(string dir, JSONObject obj)
    {
        string prefabName = obj["Prefab"].str;
        // The position comes from the entry; the rotation is always identity.
        GameObject clone = Instantiate(GameData.RetrievePrefab(dir + prefabName), JSONSerializer.LoadPosition(obj), Quaternion.identity);
        //named as its prefab: the UI offsets are kept by building name
        clone.name = prefabName;
        return clone;
    }

    /// <summary>
    /// Circles start inactive under GameUiParent and stay hidden until a tool drag turns them on.
    /// </summary>
    private BuildingTargetScript CreateTargetCircle()
    {
        GameObject circle = Instantiate(Panels.GamePanel.GameUiPrefabs.BuildingTargetCircle);
        circle.transform.SetParent(Panels.GamePanel.GameUiParent);
        circle.SetActive(false);
        return circle.GetComponent<BuildingTargetScript>();
    }

    /// <summary>
    /// Returns null when the building's name has no entry, and callers then fall back to
    /// RadiusOffset.Offset.
    /// </summary>
    private BuildingUIOffsetData.UIParam OffsetData(BuildingLogic building)
    {
        BuildingUIOffsetData.UIParam param;
        BuildingUIOffsetData.Instance.OffsetDictionary.TryGetValue(building.name, out param);
        return param;
    }

    /// <summary>
    /// UI without a WorldUIFollower is left where it is. Otherwise Initialize runs last, after the
    /// camera, the target and the offset have been set.
    /// </summary>
    private void FollowBuilding(Component ui, BuildingLogic building, Vector3 offset)
    {
        WorldUIFollower follower = ui.GetComponent<WorldUIFollower>();
        if (!follower)
        {
            return;
        }
        follower.CameraUI = CameraControl.CameraUI;
        follower.TargetTransform = building.transform;
        follower.WorldOffset = offset;
        follower.Initialize();
    }
    #endregion

    #region Start and end
    //ExplorePanelScript's StartButton
    public void StartGame()
    {
        // Ignored outside Explore, so a second click cannot spawn the populace or set up disasters
        // twice.
        if (currState_ != GameState.Explore)
        {
            return;
        }

        GameData.Instance.InitToolkit(Toolkit.ToolList);
        foreach (BuildingLogic building in buildings_)
        {
            building.SpawnPopulace();
            building.InitializeDisaster();
        }
        foreach (SpawnerLogic spawner in spawners_)
        {
            spawner.SpawnPopulace();
        }
        // Technicians are set up only when the layout had a community centre.
        if (CommunityCenter)
        {
            CommunityCenter.InitTechnicianList(VillagerList);
        }
        DisasterController.Instance.PyroclasticFlow.Initialize(CameraControl.BackgroundRatio.sprite);

        // Once play starts the free camera is switched off and the explore panel gives way to the
        // game panel.
        CameraControl.IsEnabled = false;
        Panels.ExplorePanel.gameObject.SetActive(false);
        Panels.GamePanel.gameObject.SetActive(true);
        currState_ = GameState.Game;
    }

    /// <summary>
    /// With isOutside false the villager is left inactive inside; the layout villagers pass true.
    /// </summary>
    public VillagerLogic CreateVillager(bool isOutside, Vector3 position)
    {
        //a villager prefab picked by weight
        float total = 0.0f;
        foreach (VillagersWeightParam param in VillagerList)
        {
            total += param.Weight;
        }
        // With weights 1 and 3 the total is 4. A roll of 2.5 leaves 1.5 after the first entry and
        // -1.5 after the second, so the second prefab is picked.
        float roll = Random.Range(0.0f, total);
        // Covers float rounding that leaves roll just above zero after the last weight.
        // VillagerList needs at least one entry, or this index throws.
        GameObject prefab = VillagerList[VillagerList.Count - 1].VillagerPrefab;
        foreach (VillagersWeightParam param in VillagerList)
        {
            roll -= param.Weight;
            if (roll <= 0.0f)
            {
                prefab = param.VillagerPrefab;
                break;
            }
        }

        VillagerLogic villager = Instantiate(prefab, position, Quaternion.identity).GetComponent<VillagerLogic>();
        villager.InitProbability();
        // Every villager created stupid is counted, hidden residents included.
        if (villager.IsStupid)
        {
            ++EndGameData.Instance.StupidVillagers;
        }
        villagers_.Add(villager);

        //residents stay hidden inside until they evacuate
        if (!isOutside)
        {
            villager.gameObject.SetActive(false);
        }
        return villager;
    }

    /// <summary>
    /// Technicians start at the community centre carrying the seismometer and head for VolcanoID,
    /// so CommunityCenter must be set. They join villagers_, but trucks and bikes skip them through
    /// IsTechnician.
    /// </summary>
    public GameObject CreateTechnician(GameObject technicianPrefab)
    {
        VillagerLogic technician = Instantiate(technicianPrefab, CommunityCenter.transform.position, Quaternion.identity).GetComponent<VillagerLogic>();
        technician.IsTechnician = true;
        technician.InitProbability();
        technician.Seismometer.SetActive(true);
        technician.GoToDestination(VolcanoID);
        villagers_.Add(technician);
        return technician.gameObject;
    }

    /// <summary>
    /// 125.7 seconds truncates to 125 and shows as 2:05; negative time is clamped to 0:00.
    /// </summary>
    public void UpdateTimeHUD(float timeLeft)
    {
        int seconds = Mathf.Max(0, (int)timeLeft);
        HUD.TimeText.text = (seconds / 60) + ":" + (seconds % 60).ToString("00");
    }

    /// <summary>
    /// Runs once, and later calls return straight away. A timeScale of 0 halts time-scaled updates,
    /// and all sounds are cleared before the tally is shown.
    /// </summary>
    public void EndGame()
    {
        if (currState_ == GameState.End)
        {
            return;
        }

        currState_ = GameState.End;
        Time.timeScale = 0.0f;
        SoundEmitter.Instance.ClearAllSound();
        SoundEmitter.Instance.ClearAllAmbient();

        EndGameData data = EndGameData.Instance;
        // Awareness is 0 when the level has no community centre.
        data.VolcanoAwarenessLevel = CommunityCenter ? CommunityCenter.EducationLevel : 0;
        HUD.ResultText.text =
            "Villagers: " + data.OriginalVillagers + " (+" + data.VillagersFromNeighbouringTowns + " from neighbouring towns)\n" +
            "Saved: " + data.SavedVillagers + "\n" +
            "Dead in buildings: " + data.PeopleDedInBuildings + "\n" +
            "Killed by rocks: " + data.VillagersKilledByRock + "\n" +
            "Killed by collapsed roofs: " + data.VillagersKilledByCollapseRoof + "\n" +
            "Killed by mudflow: " + data.VillagersKilledByMudflow + "\n" +
            "Killed by pyroclastic flow: " + data.VillagersKilledByPyroflow + "\n" +
            "Killed by lava: " + data.VillagersKilledByLava + "\n" +
            "Out of oxygen: " + data.VillagersOutOfOxygen + "\n" +
            "Budget: " + data.OriginalBudget + " (infrastructure " + data.BudgetSpentOnInfrastructure +
            ", technology " + data.BudgetSpentOnTechnology + ", education " + data.BudgetSpentOnEducation + ")\n" +
            "Tools sent: " + ToolsSent(data);
        HUD.ResultPanel.SetActive(true);
    }

    /// <summary>
    /// Sum of every per-tool counter in EndGameData, shown as one number in the result text.
    /// </summary>
    private int ToolsSent(EndGameData data)
    {
        return data.LeaderSent + data.SuppliesSent + data.SwimmingLesson + data.ParamedicSent + data.TruckSent +
            data.RoofInspectedSent + data.GasSensorSent + data.MaskSent + data.MotorbikeSent + data.EarlyWarningSent +
            data.SeimicSensorSent + data.RoadSent + data.BridgeSent + data.StairsSent + data.EscapeSignSent +
            data.SabodamSent + data.RoofSent + data.ReinforcedBuildings;
    }
    #endregion

    #region Evacuation
    //GamePanelScript's EvacuationButton
    public void EvacuateClicked()
    {
        // ShouldEvacuate stays set, so stubborn cows that LeaderCure frees later also evacuate.
        ShouldEvacuate = true;
        EvacuateAll(false);
    }

    //GamePanelScript's RedEvacuationButton and EvacButtons.RedderButton
    public void RedEvacuateClicked()
    {
        // The red evacuation reaches only buildings, spawners, villagers and cows at or left of
        // ZoneSeperation.
        RedIsEvacuating = true;
        EvacuateAll(true);
    }

    //the sirens sound
    public void SmartEvacuate()
    {
        ShouldEvacuate = true;
        EvacuateAll(false);
    }

    /// <summary>
    /// Compares x only; an entity exactly on ZoneSeperation counts as red.
    /// </summary>
    private bool InRedZone(Component entity)
    {
        return entity.transform.position.x <= DisasterController.Instance.ZoneSeperation;
    }

    /// <summary>
    /// Buildings and spawners are told to evacuate. Villagers still inside a building or spawner
    /// are skipped in the villager loop.
    /// </summary>
    private void EvacuateAll(bool redZoneOnly)
    {
        foreach (BuildingLogic building in buildings_)
        {
            if (!redZoneOnly || InRedZone(building))
            {
                building.EvacuateBuilding();
            }
        }
        foreach (SpawnerLogic spawner in spawners_)
        {
            if (!redZoneOnly || InRedZone(spawner))
            {
                spawner.Evacuate();
            }
        }
        foreach (VillagerLogic villager in villagers_)
        {
            if (!villager.InBuilding && !villager.InSpawner && (!redZoneOnly || InRedZone(villager)))
            {
                villager.Evacuate();
            }
        }
        foreach (CowLogic cow in cows_)
        {
            if (!redZoneOnly || InRedZone(cow))
            {
                cow.Evacuate();
            }
        }
    }

    /// <summary>
    /// Calls Evacuate again for on-map villagers that are already evacuating and standing at
    /// nodeID.
    /// </summary>
    public void EvacuateNode(int nodeID)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && villager.IsEvacuating && villager.CurrentNode == nodeID)
            {
                villager.Evacuate();
            }
        }
    }

    /// <summary>
    /// Calls Evacuate again for every on-map villager that is stuck at water.
    /// </summary>
    public void EvacuateWaterStuck()
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && villager.IsWaterStuck)
            {
                villager.Evacuate();
            }
        }
    }

    //out in the level: neither inside, saved, dead nor in a vehicle
    private bool IsOnMap(VillagerLogic villager)
    {
        return villager.gameObject.activeInHierarchy && !villager.IsDead && !villager.IsSaved && !villager.InVehicle;
    }

    private bool IsOnMap(CowLogic cow)
    {
        // Uses the same rule as the villager version: active, alive, not saved and not in a
        // vehicle.
        return cow.gameObject.activeInHierarchy && !cow.IsDead && !cow.IsSaved && !cow.InVehicle;
    }

    /// <summary>
    /// Hands the entity's position to GameData.RadiusScan.
    /// </summary>
    private bool InRadius(Component entity, Vector2 point, float radius)
    {
        return GameData.RadiusScan(entity.transform.position, point, radius);
    }

    /// <summary>
    /// Compares squared distances, which is enough for ordering. Nodes for which AStarAlgorithm
    /// reports no path are skipped, and -1 comes back when no node qualifies.
    /// </summary>
    public int FindClosestNode(Vector2 pos)
    {
        int closestID = -1;
        float closestDist = float.MaxValue;
        foreach (var pair in nodes_)
        {
            float dist = ((Vector2)pair.Value.transform.position - pos).sqrMagnitude;
            if (dist < closestDist && AStarAlgorithm.Instance.PathExist(pair.Key))
            {
                closestDist = dist;
                closestID = pair.Key;
            }
        }
        return closestID;
    }

    public NodeScript GetNode(int id)
    {
        // Throws KeyNotFoundException for an ID that LoadPathMap never created.
        return nodes_[id];
    }

    /// <summary>
    /// True as soon as one stubborn cow on the map is within STUBBORN_RADIUS of t.
    /// </summary>
    public bool CowScan(Transform t)
    {
        foreach (CowLogic cow in cows_)
        {
            if (cow.IsStubborn && IsOnMap(cow) && InRadius(cow, t.position, CowLogic.STUBBORN_RADIUS))
            {
                return true;
            }
        }
        return false;
    }

    public void SaveVillager(VillagerLogic villager)
    {
        // A repeat call for the same villager does nothing, so each villager is counted once in
        // both tallies.
        if (villager.IsSaved)
        {
            return;
        }
        villager.IsSaved = true;
        ++savedCount_;
        ++EndGameData.Instance.SavedVillagers;
    }

    /// <summary>
    /// Only deadCount_ rises here; the hazard checks below add the cause of death to EndGameData
    /// themselves.
    /// </summary>
    public void KillVillager()
    {
        ++deadCount_;
    }

    public void ActivateBoat()
    {
        // Needs a Boat entry in the layout, because boat_ is set only there.
        boat_.IsActive = true;
    }

    public void AddTruck(EscapeTruckLogic truck)
    {
        trucks_.Add(truck);
    }

    public void AddBike(MotorbikeLogic bike)
    {
        bikes_.Add(bike);
    }

    /// <summary>
    /// Claims on-map villagers within SCAN_RADIUS that no truck has targeted yet, leaving out
    /// stupid villagers and technicians.
    /// </summary>
    public void TruckGatherVillager(EscapeTruckLogic truck)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && villager.TargetedTruck == null && !villager.IsStupid && !villager.IsTechnician &&
                InRadius(villager, truck.transform.position, EscapeTruckLogic.SCAN_RADIUS))
            {
                truck.AddVillager(villager);
            }
        }
    }

    /// <summary>
    /// CanFitCow is read for each cow in turn, so a change made by AddCow already applies to the
    /// next cow.
    /// </summary>
    public void TruckGatherCow(EscapeTruckLogic truck)
    {
        foreach (CowLogic cow in cows_)
        {
            if (IsOnMap(cow) && cow.TargetedTruck == null && truck.CanFitCow &&
                InRadius(cow, truck.transform.position, EscapeTruckLogic.SCAN_RADIUS))
            {
                truck.AddCow(cow);
            }
        }
    }

    /// <summary>
    /// Boards eligible villagers within PICK_RADIUS whether targeted or not. Those already aboard
    /// are skipped, and boarding stops once CapIsReached turns true.
    /// </summary>
    public void TruckPickup(EscapeTruckLogic truck)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && !villager.IsStupid && !villager.IsTechnician && !truck.ContainsVillager(villager) && !truck.CapIsReached &&
                InRadius(villager, truck.transform.position, EscapeTruckLogic.PICK_RADIUS))
            {
                truck.BoardTruck(villager);
            }
        }
    }

    /// <summary>
    /// Boards at most one villager per call: the first eligible one in list order.
    /// </summary>
    public void MotorbikePickup(MotorbikeLogic bike)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && !villager.IsStupid && !villager.IsTechnician &&
                InRadius(villager, bike.transform.position, MotorbikeLogic.SCAN_RADIUS))
            {
                bike.BoardBike(villager);
                return;
            }
        }
    }

    /// <summary>
    /// Picks the nearest on-map villager in range who is low on health or stupid and is neither
    /// aided nor attended. The pick is marked AttendedByMedic so other paramedics skip it; target
    /// stays null if none qualify.
    /// </summary>
    public void ParamedicScan(ParamedicLogic paramedic, out VillagerLogic target)
    {
        target = null;
        float closestDist = float.MaxValue;
        foreach (VillagerLogic villager in villagers_)
        {
            float dist;
            if (IsOnMap(villager) && !villager.ParamedicAided && villager.AttendedByMedic == null &&
                (villager.HealthIsLow || villager.IsStupid) &&
                GameData.RadiusScan(villager.transform.position, paramedic.transform.position, ParamedicLogic.SCAN_RADIUS, out dist) &&
                dist < closestDist)
            {
                closestDist = dist;
                target = villager;
            }
        }
        if (target != null)
        {
            target.AttendedByMedic = paramedic;
        }
    }

    /// <summary>
    /// Villagers are checked first: a stupid villager in range ends the scan before any cow is
    /// looked at, so at most one output is set.
    /// </summary>
    public void LeaderLogicScan(LeaderLogic leader, out VillagerLogic targetVillager, out CowLogic targetCow)
    {
        targetVillager = null;
        targetCow = null;
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && villager.IsStupid && InRadius(villager, leader.transform.position, LeaderLogic.SCAN_RADIUS))
            {
                targetVillager = villager;
                return;
            }
        }
        foreach (CowLogic cow in cows_)
        {
            if (IsOnMap(cow) && cow.IsStubborn && InRadius(cow, leader.transform.position, LeaderLogic.SCAN_RADIUS))
            {
                targetCow = cow;
                return;
            }
        }
    }

    /// <summary>
    /// Every on-map villager in range gets LeaderCure. Stubborn cows in range stop being stubborn
    /// and leave if a general evacuation is on, or if a red one is on and the cow is red-zone;
    /// &amp;&amp; binds before ||.
    /// </summary>
    public void LeaderCure(Vector3 position)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && InRadius(villager, position, LeaderLogic.SCAN_RADIUS))
            {
                villager.LeaderCure();
            }
        }
        foreach (CowLogic cow in cows_)
        {
            if (IsOnMap(cow) && cow.IsStubborn && InRadius(cow, position, LeaderLogic.SCAN_RADIUS))
            {
                cow.IsStubborn = false;
                if (ShouldEvacuate || RedIsEvacuating && InRedZone(cow))
                {
                    cow.Evacuate();
                }
            }
        }
    }
    #endregion

    #region Hazards
    /// <summary>
    /// Adds the gas node to on-map villagers and cows inside its radius; hidden ones and those in
    /// vehicles are left out.
    /// </summary>
    public void GasCheck(GasNodeLogic gasNode)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && InRadius(villager, gasNode.transform.position, gasNode.Radius))
            {
                villager.AddGas(gasNode);
            }
        }
        foreach (CowLogic cow in cows_)
        {
            if (IsOnMap(cow) && InRadius(cow, gasNode.transform.position, gasNode.Radius))
            {
                cow.AddGas(gasNode);
            }
        }
    }

    /// <summary>
    /// Removes the node from every listed villager whatever its state, so none keeps a stale
    /// reference.
    /// </summary>
    public void RemoveVillagerGas(GasNodeLogic gasNode)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            villager.RemoveGas(gasNode);
        }
    }

    /// <summary>
    /// Adding the radii makes the test pass when the sensor's scan circle and the gas circle
    /// overlap: radii 3 and 2 reach a node 5 away.
    /// </summary>
    public void ScanGasNodes(GasSensorLogic sensor)
    {
        foreach (GasNodeLogic gasNode in gasNodes_)
        {
            if (InRadius(gasNode, sensor.transform.position, GasSensorLogic.SCAN_RADIUS + gasNode.Radius))
            {
                sensor.AddGas(gasNode);
            }
        }
    }

    /// <summary>
    /// Kills on-map villagers and cows in the radius, counting the villagers as rock deaths. Then
    /// it collapses and evacuates each standing building in range.
    /// </summary>
    public void RockDestruction(Vector3 position, float radius)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && InRadius(villager, position, radius))
            {
                ++EndGameData.Instance.VillagersKilledByRock;
                villager.Kill();
            }
        }
        foreach (CowLogic cow in cows_)
        {
            if (IsOnMap(cow) && InRadius(cow, position, radius))
            {
                cow.Kill();
            }
        }
        foreach (BuildingLogic building in buildings_)
        {
            if (!building.IsDestroyed && InRadius(building, position, radius))
            {
                building.CollapseBuilding();
                building.EvacuateBuilding();
            }
        }
    }

    public void MudFlowCheck(Vector3 start, Vector3 end)
    {
        // The EndGameData field is passed by ref, so FlowCheck counts deaths straight into it;
        // false means no building catches fire.
        FlowCheck(start, end, ref EndGameData.Instance.VillagersKilledByMudflow, false);
    }

    public void LavaFlowCheck(Vector3 start, Vector3 end)
    {
        // True here: lava also sets standing buildings in its path burning.
        FlowCheck(start, end, ref EndGameData.Instance.VillagersKilledByLava, true);
    }

    //a capsule from start to end, z being its radius
    private void FlowCheck(Vector3 start, Vector3 end, ref int deathCount, bool burns)
    {
        // Every on-map villager inside the capsule dies and is counted into deathCount; cows die
        // uncounted.
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && GameData.CapsuleScan(start, end, (Vector2)villager.transform.position))
            {
                ++deathCount;
                villager.Kill();
            }
        }
        foreach (CowLogic cow in cows_)
        {
            if (IsOnMap(cow) && GameData.CapsuleScan(start, end, (Vector2)cow.transform.position))
            {
                cow.Kill();
            }
        }
        foreach (BuildingLogic building in buildings_)
        {
            if (burns && !building.IsDestroyed && GameData.CapsuleScan(start, end, (Vector2)building.transform.position))
            {
                building.IsBurning = true;
            }
        }
    }

    /// <summary>
    /// radii.x is the killing radius and radii.y the outer one. With (1, 3), a villager 2 from the
    /// segment gets AddPyroDOT instead of dying, cows die only inside 1, and standing buildings
    /// inside 3 burn.
    /// </summary>
    public void PyroFlowCheck(Vector2 start, Vector2 end, Vector2 radii)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (!IsOnMap(villager))
            {
                continue;
            }
            if (GameData.PointTo2DCapsuleIntersection(start, end, villager.transform.position, radii.x))
            {
                ++EndGameData.Instance.VillagersKilledByPyroflow;
                villager.Kill();
            }
            else if (GameData.PointTo2DCapsuleIntersection(start, end, villager.transform.position, radii.y))
            {
                villager.AddPyroDOT();
            }
        }
        foreach (CowLogic cow in cows_)
        {
            if (IsOnMap(cow) && GameData.PointTo2DCapsuleIntersection(start, end, cow.transform.position, radii.x))
            {
                cow.Kill();
            }
        }
        foreach (BuildingLogic building in buildings_)
        {
            if (!building.IsDestroyed && GameData.PointTo2DCapsuleIntersection(start, end, building.transform.position, radii.y))
            {
                building.IsBurning = true;
            }
        }
    }

    /// <summary>
    /// Passes the magnitude to every building, destroyed ones included.
    /// </summary>
    public void EruptionCheck(float magnitude)
    {
        foreach (BuildingLogic building in buildings_)
        {
            building.EarthquakeCheck(magnitude);
        }
    }

    /// <summary>
    /// Places one random ash prefab per standing building, at its AshOffset or else its
    /// RadiusOffset; nothing spawns while AshPrefabs is empty.
    /// </summary>
    public void SpawnAshes()
    {
        List<GameObject> ashPrefabs = DisasterController.Instance.AshPrefabs;
        foreach (BuildingLogic building in buildings_)
        {
            if (building.IsDestroyed || ashPrefabs.Count == 0)
            {
                continue;
            }
            Vector3 offset = OffsetData(building) != null ? OffsetData(building).AshOffset : building.RadiusOffset.Offset;
            GameObject ash = Instantiate(ashPrefabs[Random.Range(0, ashPrefabs.Count)], building.transform.position + offset, Quaternion.identity);
            ash.GetComponent<AshAttachScript>().BuildingAttached = building;
        }
    }

    /// <summary>
    /// Tests the segment against each path's node-to-node line. The two lists are parallel, so
    /// intersections[i] lies on pathList[i].
    /// </summary>
    public List<PathScript> ScanPathIntersection(Vector2 start, Vector2 end, out List<Vector2> intersections)
    {
        List<PathScript> pathList = new List<PathScript>();
        intersections = new List<Vector2>();
        foreach (PathScript path in paths_)
        {
            Vector2 intersection;
            if (GameData.LineIntersection(start, end, AStarAlgorithm.Instance.GetNodePosition(path.StartID),
                AStarAlgorithm.Instance.GetNodePosition(path.EndID), out intersection))
            {
                pathList.Add(path);
                intersections.Add(intersection);
            }
        }
        return pathList;
    }

    public void CreateDeathTracker(BuildingLogic building)
    {
        // The death tracker follows the building at RadiusOffset; no per-name offset is used for
        // it.
        building.DeathTracker = Panels.GamePanel.CreateDeathTracker();
        building.DeathTracker.BuildingReference = building;
        FollowBuilding(building.DeathTracker, building, building.RadiusOffset.Offset);
    }

    public void CreateReinforcementInfo(BuildingLogic building)
    {
        building.ReinforceInfo = Panels.GamePanel.CreateReinforceInfo();
        building.ReinforceInfo.BuildingReference = building;
        // Reinforcement info takes its per-name ReinforceInfoOffset when the building name has
        // one.
        FollowBuilding(building.ReinforceInfo, building, OffsetData(building) != null ? OffsetData(building).ReinforceInfoOffset : building.RadiusOffset.Offset);
    }
    #endregion

    #region Tools
    /// <summary>
    /// Reach around a node within which Supply and Bandana serve villagers.
    /// </summary>
    private const float SUPPLY_RADIUS = 2.0f;

    //what a tool of the toolkit does: highlight its targets, scan them under the pointer, build on release
    private class ToolEventParam
    {
        public OddityDelegate.VoidFn OnDrag;
        public System.Action<Vector2> Scan;
        /// <summary>
        /// Its return value decides whether Release charges the cost and counts the tool.
        /// </summary>
        public System.Func<Vector2, bool> Build;
    }

    /// <summary>
    /// Filled by InitTools in Awake and keyed by tool name, such as Road or Supply.
    /// </summary>
    private Dictionary<string, ToolEventParam> toolEvents_ = new Dictionary<string, ToolEventParam>();

    public int EvacuationCost
    {
        // Scales with LocalPopulation: 10 per person for 25 locals gives 250.
        get { return DisasterController.Instance.EvacuationPerPax * LocalPopulation; }
    }

    public int RetrieveCost(string key)
    {
        // Supply is priced by population. Any other key must be in Tools, or Find returns null and
        // reading Cost throws.
        return key == "Supply" ? EvacuationCost : Tools.Find(x => x.Key == key).Cost;
    }

    public Sprite RetrieveToolIcon(string key)
    {
        return Tools.Find(x => x.Key == key).Icon;
    }

    public OddityDelegate.VoidFn GetOnDragEvent(string key)
    {
        return toolEvents_[key].OnDrag;
    }

    public OddityDelegate.PointScanFn GetPointScanEvent(string key)
    {
        // The screen-to-world conversion and the handler lookup both happen on every call, so the
        // handler registered for key at that moment is used.
        return (screenPt) => toolEvents_[key].Scan(WorldPoint(screenPt));
    }

    public OddityDelegate.VoidFn GetReleaseEvent(string key)
    {
        return () => Release(key);
    }

    private Vector2 WorldPoint(Vector2 screenPt)
    {
        // The Vector2 conversion drops z.
        return Camera.main.ScreenToWorldPoint(screenPt);
    }

    //builds on the target under the pointer, paid from the budget
    private void Release(string key)
    {
        int cost = RetrieveCost(key);
        // Budget is checked first, so Build never runs for a tool the budget cannot pay for.
        // Spending and counters change only when Build reports success, and EndDrag runs either
        // way.
        if (Budget >= cost && toolEvents_[key].Build(WorldPoint(Input.mousePosition)))
        {
            Budget -= cost;
            RecordSpending(key, cost);
            CountTool(key);
        }
        EndDrag();
    }

    /// <summary>
    /// Sorts spending by the key's index in ToolStrings against the ToolType order: below
    /// Observatory is infrastructure, below Bandana technology, and the rest education. A key
    /// missing from ToolStrings gives -1, which counts as infrastructure.
    /// </summary>
    private void RecordSpending(string key, int cost)
    {
        int index = GameData.Instance.ToolStrings.IndexOf(key);
        if (index < (int)MarketPrefabScript.ToolType.Observatory)
        {
            EndGameData.Instance.BudgetSpentOnInfrastructure += cost;
        }
        else if (index < (int)MarketPrefabScript.ToolType.Bandana)
        {
            EndGameData.Instance.BudgetSpentOnTechnology += cost;
        }
        else
        {
            EndGameData.Instance.BudgetSpentOnEducation += cost;
        }
    }

    private void CountTool(string key)
    {
        EndGameData data = EndGameData.Instance;
        // Keys not listed, such as Observatory and Education, leave every counter unchanged.
        switch (key)
        {
            case "Road": ++data.RoadSent; break;
            case "Bridge": ++data.BridgeSent; break;
            case "Stairs": ++data.StairsSent; break;
            case "SaboDam": ++data.SabodamSent; break;
            case "Roof": ++data.RoofSent; break;
            case "Reinforce": ++data.ReinforcedBuildings; break;
            case "Siren": ++data.EarlyWarningSent; break;
            case "Inspect": ++data.RoofInspectedSent; break;
            case "EarlyWarn": ++data.SeimicSensorSent; break;
            case "GasSensor": ++data.GasSensorSent; break;
            case "Bandana": ++data.MaskSent; break;
            case "Bike": ++data.MotorbikeSent; break;
            case "EscapeSign": ++data.EscapeSignSent; break;
            case "Leader": ++data.LeaderSent; break;
            case "Supply": ++data.SuppliesSent; break;
            case "Swimming": ++data.SwimmingLesson; break;
            case "Paramedic": ++data.ParamedicSent; break;
            case "Truck": ++data.TruckSent; break;
        }
    }

    /// <summary>
    /// Order matters: AddCommunityToNode reads the handlers already stored under Siren and Supply,
    /// so those node tools must be added first.
    /// </summary>
    private void InitTools()
    {
        AddPathTool("Road", (path, pt) => path.ScanRoad(pt), (path, pt) => path.BuildRoad(pt));
        AddPathTool("Bridge", (path, pt) => path.ScanBridge(pt), (path, pt) => path.BuildBridge(pt));
        AddPathTool("Stairs", (path, pt) => path.ScanStairs(pt), (path, pt) => path.BuildStairs(pt));
        AddTool("SaboDam", () => SetDisasterNodesAlpha(0.5f), ScanSaboDam, BuildSaboDam);
        AddBuildingTool("Roof", building => building.Roof < 100.0f, building => building.RoofUpgrade());
        AddBuildingTool("Reinforce", building => building.Integrity < 100.0f, building => building.Reinforce());
        AddBuildingTool("Inspect", building => !building.IsInspected, InspectBuilding);

        AddCommunityTool("Observatory", BuildObservatory);
        AddCommunityTool("EarlyWarn", pt => CommunityCenter.TriggerEarlyWarn(pt));
        AddCommunityTool("Education", Educate);
        AddCommunityTool("Swimming", TeachSwimming);
        AddNodeTool("Siren", NodeScript.ToolFlagEnum.Siren, (node, pt) => node.ScanVehicle(pt, NodeScript.ToolFlagEnum.Siren), BuildSiren);
        AddNodeTool("Supply", NodeScript.ToolFlagEnum.Supply, (node, pt) => node.ScanSupply(pt),
            (node, pt) => node.ScanSupply(pt) && SupplyNear(node, villager => villager.SupplyHealth()));
        // Lets either the community centre or a node take Siren and Supply; the community trigger
        // is tried before any node.
        AddCommunityToNode("Siren", pt => CommunityCenter.TriggerSiren(pt));
        AddCommunityToNode("Supply", SupplyAll);

        AddNodeTool("EscapeSign", NodeScript.ToolFlagEnum.EscapeSign, (node, pt) => node.ScanEvac(pt), (node, pt) => node.BuildEvac(pt));
        AddNodeTool("Truck", NodeScript.ToolFlagEnum.EscapeTruck, (node, pt) => node.ScanVehicle(pt, NodeScript.ToolFlagEnum.EscapeTruck),
            (node, pt) => node.BuildEscapeTruck(pt));
        AddNodeTool("Bike", NodeScript.ToolFlagEnum.Motorbike, (node, pt) => node.ScanVehicle(pt, NodeScript.ToolFlagEnum.Motorbike),
            (node, pt) => node.BuildMotorbike(pt));
        AddNodeTool("GasSensor", NodeScript.ToolFlagEnum.GasSensor, (node, pt) => node.ScanGasSensor(pt), BuildGasSensor);
        AddNodeTool("Bandana", NodeScript.ToolFlagEnum.Bandana, (node, pt) => node.ScanBandana(pt),
            (node, pt) => node.ScanBandana(pt) && SupplyNear(node, villager => villager.SupplyMask()));
        AddNodeTool("Leader", NodeScript.ToolFlagEnum.Leadership, (node, pt) => node.ScanVehicle(pt, NodeScript.ToolFlagEnum.Leadership),
            (node, pt) => node.ScanVehicle(pt, NodeScript.ToolFlagEnum.Leadership) && PlaceAt(ToolPrefabs.LeaderPrefab, node));
        AddNodeTool("Paramedic", NodeScript.ToolFlagEnum.MedicalAid, (node, pt) => node.ScanVehicle(pt, NodeScript.ToolFlagEnum.MedicalAid),
            (node, pt) => node.ScanVehicle(pt, NodeScript.ToolFlagEnum.MedicalAid) && PlaceAt(ToolPrefabs.ParamedicPrefab, node));
    }

    /// <summary>
    /// The indexer replaces any earlier handler for the same key, which AddCommunityToNode relies
    /// on.
    /// </summary>
    private void AddTool(string key, OddityDelegate.VoidFn onDrag, System.Action<Vector2> scan, System.Func<Vector2, bool> build)
    {
        toolEvents_[key] = new ToolEventParam { OnDrag = onDrag, Scan = scan, Build = build };
    }

    //hides every highlight once the tool is released
    private void EndDrag()
    {
        foreach (var pair in nodes_)
        {
            pair.Value.SetAlpha(0.0f);
        }
        foreach (BuildingLogic building in buildings_)
        {
            building.BuildingTargetCircle.gameObject.SetActive(false);
        }
        if (CommunityCenter)
        {
            CommunityCenter.SetGlow(false);
            CommunityCenter.BuildingTargetCircle.gameObject.SetActive(false);
        }
        SetDisasterNodesAlpha(0.0f);
    }

    #region Paths
    /// <summary>
    /// Path tools show nothing on drag. Build tries paths in list order, and Exists stops at the
    /// first path that builds.
    /// </summary>
    private void AddPathTool(string key, System.Func<PathScript, Vector2, bool> scan, System.Func<PathScript, Vector2, bool> build)
    {
        AddTool(key, OddityDelegate.EmptyVoidFn, pt => ScanPaths(pt, scan), pt => paths_.Exists(path => build(path, pt)));
    }

    //the ghost road lies on the path under the pointer
    private void ScanPaths(Vector2 pt, System.Func<PathScript, Vector2, bool> scan)
    {
        // Only the first path whose scan passes gets the ghost road; the ghost is hidden when none
        // passes.
        PathScript path = paths_.Find(x => scan(x, pt));
        Toolkit.GhostRoad.SetActive(path != null);
        if (path != null)
        {
            Toolkit.GhostRoad.transform.position = path.transform.position;
            Toolkit.GhostRoad.transform.rotation = path.transform.rotation;
            Toolkit.GhostRoad.transform.localScale = path.transform.localScale;
        }
    }

    private void SetDisasterNodesAlpha(float alpha)
    {
        foreach (var pair in DisasterController.Instance.DisasterNodeDictionary)
        {
            pair.Value.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// All disaster nodes stay at half alpha, while any whose sabo dam scan passes shows at full.
    /// </summary>
    private void ScanSaboDam(Vector2 pt)
    {
        foreach (var pair in DisasterController.Instance.DisasterNodeDictionary)
        {
            pair.Value.SetAlpha(pair.Value.ScanSaboDam(pt) ? 1.0f : 0.5f);
        }
    }

    /// <summary>
    /// Builds on the first disaster node that accepts the point.
    /// </summary>
    private bool BuildSaboDam(Vector2 pt)
    {
        foreach (var pair in DisasterController.Instance.DisasterNodeDictionary)
        {
            if (pair.Value.BuildSaboDam(pt))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Buildings
    /// <summary>
    /// Destroyed buildings are never targets, whatever canBuild says; Roof, for instance, targets
    /// standing buildings with Roof below 100.
    /// </summary>
    private void AddBuildingTool(string key, System.Predicate<BuildingLogic> canBuild, System.Action<BuildingLogic> build)
    {
        System.Predicate<BuildingLogic> isTarget = building => !building.IsDestroyed && canBuild(building);
        AddTool(key, () => ShowBuildings(isTarget), pt => ScanBuildings(pt, isTarget), pt => BuildOnBuilding(pt, isTarget, build));
    }

    private void ShowBuildings(System.Predicate<BuildingLogic> isTarget)
    {
        foreach (BuildingLogic building in buildings_)
        {
            building.BuildingTargetCircle.gameObject.SetActive(isTarget(building));
        }
    }

    private void ScanBuildings(Vector2 pt, System.Predicate<BuildingLogic> isTarget)
    {
        foreach (BuildingLogic building in buildings_)
        {
            if (isTarget(building))
            {
                // Circles show at full alpha under the pointer and at 0.65 otherwise.
                building.BuildingTargetCircle.SetAlpha(building.ScanPoint(pt) ? 1.0f : 0.65f);
            }
        }
    }

    /// <summary>
    /// Builds on the first target that contains the point. It returns false when none does, so
    /// Release charges nothing.
    /// </summary>
    private bool BuildOnBuilding(Vector2 pt, System.Predicate<BuildingLogic> isTarget, System.Action<BuildingLogic> build)
    {
        BuildingLogic target = buildings_.Find(building => isTarget(building) && building.ScanPoint(pt));
        if (target == null)
        {
            return false;
        }
        build(target);
        return true;
    }

    private void InspectBuilding(BuildingLogic building)
    {
        building.IsInspected = true;
        // The inspection also gets its own circle on the game panel.
        Panels.GamePanel.CreateInspectionCircle().Initialize(building);
    }
    #endregion

    #region Community centre
    private void AddCommunityTool(string key, System.Func<Vector2, bool> trigger)
    {
        // The ScanRadius result is discarded; success rests only on the trigger returning true.
        AddTool(key, ShowCommunityCenter, pt => CommunityCenter.ScanRadius(pt), trigger);
    }

    //a tool that goes on the community centre as well as on a node
    private void AddCommunityToNode(string key, System.Func<Vector2, bool> trigger)
    {
        // Captured before AddTool below replaces the entry, so the wrapper calls the earlier node
        // handlers rather than itself.
        ToolEventParam nodeTool = toolEvents_[key];
        AddTool(key,
            () => { ShowCommunityCenter(); nodeTool.OnDrag(); },
            pt => { CommunityCenter.ScanRadius(pt); nodeTool.Scan(pt); },
            pt => trigger(pt) || nodeTool.Build(pt));
    }

    private void ShowCommunityCenter()
    {
        CommunityCenter.SetGlow(true);
        CommunityCenter.BuildingTargetCircle.gameObject.SetActive(true);
    }

    private bool BuildObservatory(Vector2 pt)
    {
        if (!CommunityCenter.TriggerObservatory(pt))
        {
            return false;
        }
        // Turns on only when the observatory trigger succeeds.
        DeepMonitorEnabled = true;
        return true;
    }

    private bool Educate(Vector2 pt)
    {
        if (!CommunityCenter.TriggerEducate(pt))
        {
            return false;
        }
        // A successful education reaches every villager in the list, whether hidden, saved or on
        // the map.
        foreach (VillagerLogic villager in villagers_)
        {
            villager.Educate(CurrentMaxIntelligence, CommunityCenter.EducationLevel);
        }
        return true;
    }

    private bool TeachSwimming(Vector2 pt)
    {
        if (!CommunityCenter.TriggerSwim(pt))
        {
            return false;
        }
        foreach (VillagerLogic villager in villagers_)
        {
            // Non-stupid villagers learn to swim; existing swimmers keep the skill, and stupid
            // ones gain nothing.
            villager.IsSwimmer = villager.IsSwimmer || !villager.IsStupid;
        }
        return true;
    }

    private bool SupplyAll(Vector2 pt)
    {
        if (!CommunityCenter.TriggerSupply(pt))
        {
            return false;
        }
        // A successful community supply heals every listed villager, not just those near a node.
        foreach (VillagerLogic villager in villagers_)
        {
            villager.SupplyHealth();
        }
        return true;
    }
    #endregion

    #region Nodes
    /// <summary>
    /// ShowNodes and ScanNodes touch only nodes whose ScanTool accepts flag, but BuildOnNode tries
    /// every node. build therefore has to check the node itself, as the scan-then-act lambdas in
    /// InitTools do.
    /// </summary>
    private void AddNodeTool(string key, NodeScript.ToolFlagEnum flag, System.Func<NodeScript, Vector2, bool> scan, System.Func<NodeScript, Vector2, bool> build)
    {
        AddTool(key, () => ShowNodes(flag), pt => ScanNodes(pt, flag, scan), pt => BuildOnNode(pt, build));
    }

    private void ShowNodes(NodeScript.ToolFlagEnum flag)
    {
        foreach (var pair in nodes_)
        {
            // Allowed nodes show at half alpha; the rest stay hidden.
            pair.Value.SetAlpha(pair.Value.ScanTool(flag) ? 0.5f : 0.0f);
        }
    }

    private void ScanNodes(Vector2 pt, NodeScript.ToolFlagEnum flag, System.Func<NodeScript, Vector2, bool> scan)
    {
        foreach (var pair in nodes_)
        {
            if (pair.Value.ScanTool(flag))
            {
                pair.Value.SetAlpha(scan(pair.Value, pt) ? 1.0f : 0.5f);
            }
        }
    }

    private bool BuildOnNode(Vector2 pt, System.Func<NodeScript, Vector2, bool> build)
    {
        // Dictionary order decides which node is tried first, and the first success ends the loop.
        foreach (var pair in nodes_)
        {
            if (build(pair.Value, pt))
            {
                return true;
            }
        }
        return false;
    }

    private bool BuildSiren(NodeScript node, Vector2 pt)
    {
        GameObject siren;
        // The siren object goes unused here; only the success flag matters.
        return node.BuildSiren(pt, out siren);
    }

    private bool BuildGasSensor(NodeScript node, Vector2 pt)
    {
        if (!node.BuildGasSensor(pt))
        {
            return false;
        }

        //the sensor's flag on the UI
        WorldUIFollower flag = Panels.GamePanel.CreateGasSensorFlag().GetComponent<WorldUIFollower>();
        if (flag)
        {
            flag.CameraUI = CameraControl.CameraUI;
            flag.TargetTransform = node.GasSensor.transform;
            flag.Initialize();
        }
        return true;
    }

    /// <summary>
    /// Always reports success, so Supply and Bandana succeed whenever their node scan passes, even
    /// with nobody within SUPPLY_RADIUS.
    /// </summary>
    private bool SupplyNear(NodeScript node, System.Action<VillagerLogic> supply)
    {
        foreach (VillagerLogic villager in villagers_)
        {
            if (IsOnMap(villager) && InRadius(villager, node.transform.position, SUPPLY_RADIUS))
            {
                supply(villager);
            }
        }
        return true;
    }

    /// <summary>
    /// Always true, so Leader and Paramedic succeed whenever their scan passes; the placed object
    /// is not kept here.
    /// </summary>
    private bool PlaceAt(GameObject prefab, NodeScript node)
    {
        Instantiate(prefab, node.transform.position, Quaternion.identity);
        return true;
    }
    #endregion
    #endregion
}
