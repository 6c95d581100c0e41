/*
 * Holds the settings of one disaster scenario and writes them to a JSON file or reads them back.
 * The settings cover player budget and duration, timings, warning frames, crater gas, ashfall,
 * rain, placed ash piles and boulders, and three kinds of node table, each with its flow
 * sequences. Save builds one JSONObject tree section by section and hands its text to
 * JSONSerializer under a path built from EditorController.Instance.Difficulty and the file name.
 * Load works in the reverse direction. It first destroys the scene objects and clears the lists
 * left by the previous state, then reads the same path and rebuilds values and objects from the
 * prefabs referenced here. The static Instance set in Awake is how other code reaches this editor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class DisasterEditor : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until the component wakes, and the last DisasterEditor to
    /// wake overwrites it.
    /// </summary>
    public static DisasterEditor Instance;

    /// <summary>
    /// Fallback Load uses for a boulder entry that has no "BoulderMagnitude" field.
    /// </summary>
    private const float DEFAULT_BOULDER_MAGNITUDE = 0.2f;
    /// <summary>
    /// Fallback Load uses for a boulder entry that has no "BoulderShakeDuration" field.
    /// </summary>
    private const float DEFAULT_BOULDER_SHAKE_DURATION = 0.5f;

    [HideInInspector] public int CurrentDisasterID;

    #region Serialized

    [System.Serializable]
    public class PlayerVariablesParam
    {
        /// <summary>
        /// Saved under the key "BudgetAllocated" rather than this field's name. Load reads it with
        /// AsInt and uses 0 when the key is absent.
        /// </summary>
        public int BudgetAllocation;
        public float LevelDuration;
        /// <summary>
        /// A new instance starts at 2, but Load sets this to 0, not 2, when the file lacks the key.
        /// </summary>
        public int EvacuationCostPerPax = 2;
    }

    public PlayerVariablesParam PlayerVariables;

    /// <summary>
    /// X coordinate of the vertical red line drawn by OnDrawGizmos. Load sets it to 0 when the key
    /// is missing.
    /// </summary>
    public float ZoneSeperation;
    /// <summary>
    /// Load reads this and PyroclasticFlowTime without a HasField check, unlike the optional
    /// scalars around them.
    /// </summary>
    public float EruptionTime;
    public float PyroclasticFlowTime;

    [System.Serializable]
    public class MonkaSParam
    {
        public float StartTime;
        public int TrackIndex;
    }

    /// <summary>
    /// Saved as a nested object holding StartTime and TrackIndex. When a file has no "MonkaSMoment"
    /// key, Load keeps the current values.
    /// </summary>
    public MonkaSParam MonkaSMoment;

    [System.Serializable]
    public class SirenTimerParam
    {
        public bool IsSevere;
        public float StartTime;
    }

    /// <summary>
    /// Saved in list order under "EarlyWarnFrames" and never sorted, unlike DeepWarningFrames.
    /// </summary>
    public List<SirenTimerParam> EarlyWarningFrames = new List<SirenTimerParam>();

    [System.Serializable]
    public class WarningLevelParam : IComparer<WarningLevelParam>
    {
        public float StartTime;
        public int DangerLevel;

        /// <summary>
        /// Reads only the two arguments and ignores the instance's own fields. List.Sort is not
        /// stable, so frames with equal StartTime may swap places.
        /// </summary>
        public int Compare(WarningLevelParam lhs, WarningLevelParam rhs)
        {
            return lhs.StartTime.CompareTo(rhs.StartTime);
        }
    }

    /// <summary>
    /// Sorted in place by StartTime when saving, which also reorders this live list, and again
    /// after loading. Written under the key "DeepMonitorFrames".
    /// </summary>
    public List<WarningLevelParam> DeepWarningFrames = new List<WarningLevelParam>();
    /// <summary>
    /// Load falls back to 3.0 when the key is missing, matching this initial value.
    /// </summary>
    public float Magnitude = 3.0f;

    [System.Serializable]
    public class GasNodeParam
    {
        public EditorNode Node;
        public float LeakStartTime;
    }

    /// <summary>
    /// The initial values hold until a file with "CraterGas" is loaded. Load then overwrites every
    /// field except DOT, which keeps its current value when the gas object lacks a "DOT" key.
    /// </summary>
    [System.Serializable]
    public class GasParam
    {
        public float PositionY = default;
        public float StartTime = 60.0f;
        public float TravelDistance = 50.0f;
        public float TravelSpeed = 0.5f;
        public float Radius = 10.0f;
        public float DOT = 10.0f;
    }

    public GasParam CraterGas;

    /// <summary>
    /// Stored as the nested "Ashfall" object, written by CreateJSON and read back by Load.
    /// </summary>
    [System.Serializable]
    public class AshParam
    {
        public float StartTime;
        public float Duration;

        [System.Serializable]
        public class AshDensityParam
        {
            /// <summary>
            /// Range limits only the inspector slider; values read from JSON are not clamped.
            /// </summary>
            [Range(0, 1)]
            public float InterpolateValue;
            [Range(0,10)]
            public float Density;
            public float VillagerDOT;
        }

        public List<AshDensityParam> DensityList = new List<AshDensityParam>();

        /// <summary>
        /// Produces { StartTime, Duration, DensityList: [...] } with one object per density entry
        /// in list order. An empty list yields an empty array.
        /// </summary>
        public JSONObject CreateJSON()
        {
            JSONObject _ashJSON = JSONObject.Create();

            _ashJSON.AddField("StartTime", StartTime);
            _ashJSON.AddField("Duration", Duration);
            _ashJSON.AddField("DensityList", JSONObject.Create(JSONObject.Type.ARRAY));

            // Entries are appended to the array fetched back from the parent, which is how they
            // end up inside _ashJSON.
            var _densityRef = _ashJSON["DensityList"];

            for (int i = 0; i < DensityList.Count; i++)
            {
                var _json = JSONObject.Create();

                _json.AddField("InterpolateValue", DensityList[i].InterpolateValue);
                _json.AddField("Density", DensityList[i].Density);
                _json.AddField("VillagerDOT", DensityList[i].VillagerDOT);
                _densityRef.list.Add(_json);
            }

            return _ashJSON;
        }

        /// <summary>
        /// Appends to DensityList without clearing it. DisasterEditor.Load clears the list before
        /// calling this, so entries are not doubled.
        /// </summary>
        public void Load(JSONObject jsonData)
        {
            StartTime = jsonData["StartTime"].f;
            Duration = jsonData["Duration"].f;

            var _jsonAshDensityList = jsonData["DensityList"];

            for (int i = 0; i < _jsonAshDensityList.Count; i++)
            {
                var _ashParam = new AshDensityParam();

                _ashParam.InterpolateValue = _jsonAshDensityList[i]["InterpolateValue"].f;
                _ashParam.Density = _jsonAshDensityList[i]["Density"].f;
                _ashParam.VillagerDOT = _jsonAshDensityList[i]["VillagerDOT"].f;

                DensityList.Add(_ashParam);
            }
        }
    }

    public AshParam AshfallProperties;

    /// <summary>
    /// Prefabs that Load instantiates, one per node or sequence entry in the file.
    /// </summary>
    [System.Serializable]
    public class FlowParam
    {
        public GameObject DisasterNodePrefab;

        public GameObject MudflowSequencePrefab;

        public GameObject PyroNodePrefab;
        public GameObject PyroflowSequencePrefab;

        public GameObject LavaNodePrefab;
        public GameObject LavaflowSequencePrefab;
    }

    public FlowParam FlowRelatedPrefabs;
    /// <summary>
    /// Instantiated by Load as an empty container for each rock sequence; that sequence's boulders
    /// are parented under it.
    /// </summary>
    public GameObject EmptyTransform;
    public GameObject EditorBoulder;
    public GameObject EditorAsh;

    /// <summary>
    /// Parents for restored nodes. Load destroys all of their children before rebuilding each
    /// table.
    /// </summary>
    public GameObject DisasterNodeTable;
    public GameObject PyroflowNodeTable;
    public GameObject LavaflowNodeTable;

    /// <summary>
    /// Save treats every child as an ash pile and reads its EditorAshPileScript. Load destroys all
    /// children here before reading the file.
    /// </summary>
    public Transform AshPileParent;

    /// <summary>
    /// Each Transform is a container whose children are boulders carrying EditorRockScript. Save
    /// renames each container to "RockSequence" plus its index.
    /// </summary>
    public List<Transform> RockSequences = new List<Transform>();
    /// <summary>
    /// Save calls CreateJSON on each sequence and renames its GameObject. Load destroys them and
    /// rebuilds them from the file.
    /// </summary>
    public List<EditorMudflowSequence> MudflowSequences = new List<EditorMudflowSequence>();
    public List<EditorPyroflowSequence> PyroflowSequences = new List<EditorPyroflowSequence>();
    public List<EditorLavaflowSequence> LavaflowSequences = new List<EditorLavaflowSequence>();

    /// <summary>
    /// Same layout as AshParam without VillagerDOT. Each entry in RainSequences becomes one element
    /// of the "RainSequences" array.
    /// </summary>
    [System.Serializable]
    public class RainParam
    {
        public float StartTime;
        public float Duration;

        [System.Serializable]
        public class RainDensityParam
        {
            [Range(0, 1)]
            public float InterpolateValue;
            [Range(0, 10)]
            public float Density;
        }

        public List<RainDensityParam> DensityList = new List<RainDensityParam>();

        /// <summary>
        /// Produces { StartTime, Duration, DensityList: [...] } with one { InterpolateValue,
        /// Density } object per entry.
        /// </summary>
        public JSONObject CreateJSON()
        {
            JSONObject _rainJSON = JSONObject.Create();

            _rainJSON.AddField("StartTime", StartTime);
            _rainJSON.AddField("Duration", Duration);
            _rainJSON.AddField("DensityList", JSONObject.Create(JSONObject.Type.ARRAY));

            var _densityList = _rainJSON["DensityList"];

            for (int i = 0; i < DensityList.Count; i++)
            {
                var _json = JSONObject.Create();

                _json.AddField("InterpolateValue", DensityList[i].InterpolateValue);
                _json.AddField("Density", DensityList[i].Density);
                _densityList.list.Add(_json);
            }

            return _rainJSON;
        }

        /// <summary>
        /// Appends to DensityList; each RainParam passed in by DisasterEditor.Load is freshly
        /// created, so its list starts empty.
        /// </summary>
        public void Load(JSONObject jsonData)
        {
            StartTime = jsonData["StartTime"].f;
            Duration = jsonData["Duration"].f;

            var _jsonDensityList = jsonData["DensityList"];

            for (int i = 0; i < _jsonDensityList.Count; i++)
            {
                var _rainParam = new RainDensityParam();

                _rainParam.InterpolateValue = _jsonDensityList[i]["InterpolateValue"].f;
                _rainParam.Density = _jsonDensityList[i]["Density"].f;

                DensityList.Add(_rainParam);
            }
        }
    }

    /// <summary>
    /// Save writes the "RainSequences" key only when this list is non-empty, and Load treats a
    /// missing key as no rain.
    /// </summary>
    public List<RainParam> RainSequences = new List<RainParam>();

    #endregion

    #region Data

    /// <summary>
    /// Keyed by node ID. Save writes one { ID, position } entry per pair in dictionary enumeration
    /// order. On load, a duplicate ID in the file makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<int, EditorDisasterNode> DisasterNodeDictionary = new Dictionary<int, EditorDisasterNode>();
    public Dictionary<int, EditorPyroflowNode> PyroflowNodeDictionary = new Dictionary<int, EditorPyroflowNode>();
    public Dictionary<int, EditorLavaflowNode> LavaflowNodeDictionary = new Dictionary<int, EditorLavaflowNode>();

    #endregion

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Builds one JSON tree in a fixed key order, then writes it in a single call at the end, so an
    /// exception partway through writes nothing.
    /// </summary>
    public void Save(string filename)
    {
        // An empty or null name logs an error and no file is written.
        if (string.IsNullOrEmpty(filename))
        {
            Debug.LogError("A Editor needs a name");
            return;
        }

        JSONObject _diasterJSON = JSONObject.Create();

        _diasterJSON.AddField("BudgetAllocated", PlayerVariables.BudgetAllocation);
        _diasterJSON.AddField("LevelDuration", PlayerVariables.LevelDuration);
        _diasterJSON.AddField("EvacuationCostPerPax", PlayerVariables.EvacuationCostPerPax);

        // Pattern used throughout: add an empty object or array to the parent, fetch it back by
        // key, then fill it.
        _diasterJSON.AddField("MonkaSMoment", JSONObject.Create());
        var _monkaSRef = _diasterJSON["MonkaSMoment"];

        _monkaSRef.AddField("StartTime", MonkaSMoment.StartTime);
        _monkaSRef.AddField("TrackIndex", MonkaSMoment.TrackIndex);

        _diasterJSON.AddField("ZoneSeperation", ZoneSeperation);
        _diasterJSON.AddField("Magnitude", Magnitude);
        _diasterJSON.AddField("EruptionTime", EruptionTime);
        _diasterJSON.AddField("PyroclasticFlowTime", PyroclasticFlowTime);
        _diasterJSON.AddField("CraterGas", JSONObject.Create());

        var _craterGas = _diasterJSON["CraterGas"];

        _craterGas.AddField("StartTime", CraterGas.StartTime);
        _craterGas.AddField("TravelDistance", CraterGas.TravelDistance);
        _craterGas.AddField("TravelSpeed", CraterGas.TravelSpeed);
        _craterGas.AddField("Radius", CraterGas.Radius);
        _craterGas.AddField("DOT", CraterGas.DOT);
        _craterGas.AddField("PositionY", CraterGas.PositionY);

        _diasterJSON.AddField("Ashfall", AshfallProperties.CreateJSON());
        _diasterJSON.AddField("EarlyWarnFrames", JSONObject.Create(JSONObject.Type.ARRAY));

        var _earlyWarningFramesRef = _diasterJSON["EarlyWarnFrames"];
        // _index points at the element just appended so that its fields go into it. For example,
        // after two frames the array holds elements 0 and 1.
        int _index = 0;

        foreach (var frames in EarlyWarningFrames)
        {
            _earlyWarningFramesRef.list.Add(JSONObject.Create());
            _earlyWarningFramesRef.list[_index].AddField("IsSevere", frames.IsSevere);
            _earlyWarningFramesRef.list[_index].AddField("StartTime", frames.StartTime);

            _index++;
        }

        _diasterJSON.AddField("DeepMonitorFrames", JSONObject.Create(JSONObject.Type.ARRAY));

        var _deepMonitorFramesRef = _diasterJSON["DeepMonitorFrames"];

        _index = 0;

        var _comparer = new WarningLevelParam();

        // Sorting here reorders the editor's own list too, not only the saved copy.
        DeepWarningFrames.Sort(_comparer);

        foreach (var frames in DeepWarningFrames)
        {
            _deepMonitorFramesRef.list.Add(JSONObject.Create());
            _deepMonitorFramesRef.list[_index].AddField("DangerLevel", frames.DangerLevel);
            _deepMonitorFramesRef.list[_index].AddField("StartTime", frames.StartTime);

            _index++;
        }

        _diasterJSON.AddField("AshPiles", JSONObject.Create(JSONObject.Type.ARRAY));

        var _ashPileRef = _diasterJSON["AshPiles"];

        _index = 0;

        // One element per child of AshPileParent in hierarchy order: the position is written by
        // JSONSerializer.CreatePosition, plus FallTime from the pile's script.
        for (int i = 0; i < AshPileParent.childCount; i++)
        {
            var t = AshPileParent.GetChild(i);
            var _ashPileScript = t.GetComponent<EditorAshPileScript>();

            _ashPileRef.list.Add(JSONObject.Create());
            JSONSerializer.CreatePosition(t, _ashPileRef[i]);
            _ashPileRef[i].AddField("FallTime", _ashPileScript.FallTime);
        }

        _diasterJSON.AddField("RockSequences", JSONObject.Create(JSONObject.Type.ARRAY));

        var _rockSequences = _diasterJSON["RockSequences"];

        _index = 0;
        // Each container becomes an inner array with one object per child boulder. Renaming keeps
        // names in step with array positions; for example, the third container becomes
        // "RockSequence2".
        foreach (var sequences in RockSequences)
        {
            sequences.name = "RockSequence" + _index;
            _rockSequences.list.Add(JSONObject.Create(JSONObject.Type.ARRAY));

            for (int ii = 0; ii < sequences.childCount; ii++)
            {
                _rockSequences[_index].list.Add(JSONObject.Create());

                var t = sequences.GetChild(ii);
                var editorBoulder = t.GetComponent<EditorRockScript>();

                _rockSequences[_index][ii].AddField("Position", JSONObject.Create());

                // Only X and Y of the world position and of the local scale are stored.
                var _position = _rockSequences[_index][ii]["Position"];
                _position.AddField("X", t.position.x);
                _position.AddField("Y", t.position.y);

                _rockSequences[_index][ii].AddField("Scale", JSONObject.Create());

                var _scale = _rockSequences[_index][ii]["Scale"];

                _scale.AddField("X", t.localScale.x);
                _scale.AddField("Y", t.localScale.y);
                _rockSequences[_index][ii].AddField("Radius", editorBoulder.Radius);
                _rockSequences[_index][ii].AddField("FallTime", editorBoulder.FallTime);
                _rockSequences[_index][ii].AddField("BoulderMagnitude", editorBoulder.BoulderMagnitude);
                _rockSequences[_index][ii].AddField("BoulderShakeDuration", editorBoulder.BoulderShakeDuration);
            }

            _index++;
        }

        _diasterJSON.AddField("DisasterNodeTable", JSONObject.Create(JSONObject.Type.ARRAY));

        var _disasterFlowNodeTable = _diasterJSON["DisasterNodeTable"];

        _index = 0;

        // Enumerating a Dictionary yields KeyValuePair items, so Key is the node ID and Value the
        // node component whose transform is saved.
        foreach (var table in DisasterNodeDictionary)
        {
            _disasterFlowNodeTable.list.Add(JSONObject.Create());
            _disasterFlowNodeTable.list[_index].AddField("ID", table.Key);
            JSONSerializer.CreatePosition(table.Value.transform, _disasterFlowNodeTable.list[_index]);

            _index++;
        }

        _diasterJSON.AddField("MudflowSequences", JSONObject.Create(JSONObject.Type.ARRAY));

        var _mudflowSequences = _diasterJSON["MudflowSequences"];

        _index = 0;

        // Each sequence serializes itself through CreateJSON. The rename makes GameObject names
        // match array positions.
        foreach (var flowSequence in MudflowSequences)
        {
            flowSequence.name = "MudSequences" + _index;
            _mudflowSequences.list.Add(flowSequence.CreateJSON());

            _index++;
        }

        _diasterJSON.AddField("PyroflowNodeTable", JSONObject.Create(JSONObject.Type.ARRAY));

        var _pyroflowNodeTable = _diasterJSON["PyroflowNodeTable"];

        _index = 0;

        foreach (var table in PyroflowNodeDictionary)
        {
            _pyroflowNodeTable.list.Add(JSONObject.Create());
            _pyroflowNodeTable.list[_index].AddField("ID", table.Key);
            JSONSerializer.CreatePosition(table.Value.transform, _pyroflowNodeTable.list[_index]);

            _index++;
        }

        _diasterJSON.AddField("PyroflowSequences", JSONObject.Create(JSONObject.Type.ARRAY));

        var _pyroflowSequences = _diasterJSON["PyroflowSequences"];

        _index = 0;

        foreach (var flowSequence in PyroflowSequences)
        {
            flowSequence.name = "PyroflowSequences" + _index;
            _pyroflowSequences.list.Add(flowSequence.CreateJSON());

            _index++;
        }

        _diasterJSON.AddField("LavaflowNodeTable", JSONObject.Create(JSONObject.Type.ARRAY));

        var _lavaflowNodeTable = _diasterJSON["LavaflowNodeTable"];

        _index = 0;

        foreach (var table in LavaflowNodeDictionary)
        {
            _lavaflowNodeTable.list.Add(JSONObject.Create());
            _lavaflowNodeTable.list[_index].AddField("ID", table.Key);
            JSONSerializer.CreatePosition(table.Value.transform, _lavaflowNodeTable.list[_index]);

            _index++;
        }

        _diasterJSON.AddField("LavaflowSequences", JSONObject.Create(JSONObject.Type.ARRAY));

        var _lavaflowSequences = _diasterJSON["LavaflowSequences"];

        _index = 0;

        foreach (var flowSequence in LavaflowSequences)
        {
            flowSequence.name = "LavaflowSequences" + _index;
            _lavaflowSequences.list.Add(flowSequence.CreateJSON());

            _index++;
        }

        // The key is left out entirely when there is no rain.
        if (RainSequences.Count > 0)
        {
            _diasterJSON.AddField("RainSequences", JSONObject.Create(JSONObject.Type.ARRAY));

            var _rainSequences = _diasterJSON["RainSequences"];

            _index = 0;

            foreach (var sequence in RainSequences)
            {
                _rainSequences.list.Add(sequence.CreateJSON());

                _index++;
            }
        }

        // The file path is "Disaster/", then the current difficulty's name, then "/" and the file
        // name. Load reads from the same path.
        JSONSerializer.SaveJSONFile(_diasterJSON.ToString(), "Disaster/" + EditorController.Instance.Difficulty.ToString() + "/" + filename);
    }

    /// <summary>
    /// Clearing happens before the file name and file contents are checked. An empty name, or a
    /// file that reads back empty, therefore leaves ash piles, frames, rain, rocks and flow
    /// sequences empty. Node tables and scalar fields keep their previous state, because they are
    /// reset only after a file is read.
    /// </summary>
    public void Load(string filename)
    {
        // Unity defers Destroy until the end of the frame, so childCount and GetChild indices stay
        // stable inside this loop.
        for (int i = 0; i < AshPileParent.childCount; i++)
        {
            Destroy(AshPileParent.GetChild(i).gameObject);
        }

        EarlyWarningFrames.Clear();
        DeepWarningFrames.Clear();
        RainSequences.Clear();
        // AshParam.Load appends entries, so the old entries must be removed first.
        AshfallProperties.DensityList.Clear();

        // Destroying a container also destroys the boulders parented under it.
        foreach (var sequence in RockSequences)
        {
            Destroy(sequence.gameObject);
        }

        RockSequences.Clear();

        foreach (var flowSequence in MudflowSequences)
        {
            Destroy(flowSequence.gameObject);
        }

        MudflowSequences.Clear();

        foreach (var flowSequence in PyroflowSequences)
        {
            Destroy(flowSequence.gameObject);
        }

        PyroflowSequences.Clear();

        foreach (var flowSequence in LavaflowSequences)
        {
            Destroy(flowSequence.gameObject);
        }

        LavaflowSequences.Clear();

        if (string.IsNullOrEmpty(filename))
        {
            return;
        }

        // Uses the same difficulty-based path that Save builds, so the current difficulty decides
        // which folder is read.
        var _json = JSONSerializer.LoadJSONFile("Disaster/" + EditorController.Instance.Difficulty.ToString() + "/" + filename);

        if (string.IsNullOrEmpty(_json))
            return;

        var jsonData = JSONObject.Create(_json);

        // Missing player variables fall back to 0, which lets files without these keys still load.
        PlayerVariables.BudgetAllocation = jsonData.HasField("BudgetAllocated") == false ? 0 : jsonData["BudgetAllocated"].AsInt;
        PlayerVariables.LevelDuration = jsonData.HasField("LevelDuration") == false ? 0 : jsonData["LevelDuration"].f;
        PlayerVariables.EvacuationCostPerPax = jsonData.HasField("EvacuationCostPerPax") == false ? 0 : jsonData["EvacuationCostPerPax"].AsInt;

        if (jsonData.HasField("MonkaSMoment"))
        {
            var _monkaSJson = jsonData["MonkaSMoment"];

            MonkaSMoment.StartTime = _monkaSJson["StartTime"].f;
            MonkaSMoment.TrackIndex = _monkaSJson["TrackIndex"].AsInt;
        }

        ZoneSeperation = jsonData.HasField("ZoneSeperation") == false ? 0 : jsonData["ZoneSeperation"].f;
        Magnitude = jsonData.HasField("Magnitude") == false ? 3.0f : jsonData["Magnitude"].f;
        EruptionTime = jsonData["EruptionTime"].f;
        PyroclasticFlowTime = jsonData["PyroclasticFlowTime"].f;
        // Ashfall is read without a HasField check, so every file is expected to contain it.
        AshfallProperties.Load(jsonData["Ashfall"]);

        if(jsonData.HasField("CraterGas"))
        {
            var _craterGas = jsonData["CraterGas"];

            CraterGas.StartTime = _craterGas["StartTime"].f;
            CraterGas.TravelDistance = _craterGas["TravelDistance"].f;
            CraterGas.TravelSpeed = _craterGas["TravelSpeed"].f;
            CraterGas.Radius = _craterGas["Radius"].f;

            // DOT is the only gas field that is optional inside "CraterGas".
            if (_craterGas.HasField("DOT"))
            {
                CraterGas.DOT = _craterGas["DOT"].f;
            }

            CraterGas.PositionY = _craterGas["PositionY"].f;
        }

        if (jsonData.HasField("EarlyWarnFrames"))
        {
            var _jsonEarlyWarnFrames = jsonData["EarlyWarnFrames"];

            for (int i = 0; i < _jsonEarlyWarnFrames.Count; i++)
            {
                SirenTimerParam _frames = new SirenTimerParam();

                _frames.IsSevere = _jsonEarlyWarnFrames[i]["IsSevere"].b;
                _frames.StartTime = _jsonEarlyWarnFrames[i]["StartTime"].f;

                EarlyWarningFrames.Add(_frames);
            }
        }
        if (jsonData.HasField("DeepMonitorFrames"))
        {
            var _jsonDeepMonitorFrames = jsonData["DeepMonitorFrames"];

            for (int i = 0; i < _jsonDeepMonitorFrames.Count; i++)
            {
                var _frames = new WarningLevelParam();

                _frames.DangerLevel = _jsonDeepMonitorFrames[i]["DangerLevel"].AsInt;
                _frames.StartTime = _jsonDeepMonitorFrames[i]["StartTime"].f;

                DeepWarningFrames.Add(_frames);
            }
        }

        // Sorting after load guarantees DeepWarningFrames is ordered by StartTime even when the
        // file is not.
        var _comparer = new WarningLevelParam();

        DeepWarningFrames.Sort(_comparer);

        if (jsonData.HasField("AshPiles"))
        {
            var _jsonAshPiles = jsonData["AshPiles"];

            for (int i =0;i < _jsonAshPiles.Count; i++)
            {
                // One EditorAsh instance per saved pile: the position comes from
                // JSONSerializer.LoadPosition and FallTime from the entry.
                var _ashPile = Instantiate(EditorAsh);
                var _ashPileScript = _ashPile.GetComponent<EditorAshPileScript>();

                _ashPile.transform.position = JSONSerializer.LoadPosition(_jsonAshPiles[i]);
                _ashPileScript.FallTime = _jsonAshPiles[i]["FallTime"].f;
            }
        }

        // Rocks are checked with a null test on the fetched field instead of HasField.
        var _jsonRockList = jsonData["RockSequences"];

        if (_jsonRockList != null)
        {
            for (int i = 0; i < _jsonRockList.Count; i++)
            {
                // The container name matches Save's naming, and the container sits at the origin.
                // Boulders get their world position before SetParent, which keeps world position
                // by default.
                var _newSequences = Instantiate(EmptyTransform);

                _newSequences.name = "RockSequence" + i;
                RockSequences.Add(_newSequences.transform);

                _newSequences.transform.position = Vector3.zero;

                for (int ii = 0; ii < _jsonRockList[i].Count; ii++)
                {
                    var boulder = Instantiate(EditorBoulder);
                    var _boulderScript = boulder.GetComponent<EditorRockScript>();

                    boulder.transform.position = new Vector3(_jsonRockList[i][ii]["Position"]["X"].f, _jsonRockList[i][ii]["Position"]["Y"].f, _jsonRockList[i][ii]["Position"]["Y"].f);

                    // Scale Z is always set to 1, since only X and Y are stored.
                    boulder.transform.localScale = new Vector3(_jsonRockList[i][ii]["Scale"]["X"].f, _jsonRockList[i][ii]["Scale"]["Y"].f, 1.0f);
                    boulder.transform.SetParent(_newSequences.transform);

                    _boulderScript.Radius = _jsonRockList[i][ii]["Radius"].f;
                    _boulderScript.FallTime = _jsonRockList[i][ii]["FallTime"].f;
                    // Entries lacking the shake fields take DEFAULT_BOULDER_MAGNITUDE and
                    // DEFAULT_BOULDER_SHAKE_DURATION.
                    _boulderScript.BoulderMagnitude = _jsonRockList[i][ii].HasField("BoulderMagnitude") ? _jsonRockList[i][ii]["BoulderMagnitude"].f : DEFAULT_BOULDER_MAGNITUDE;
                    _boulderScript.BoulderShakeDuration = _jsonRockList[i][ii].HasField("BoulderShakeDuration") ? _jsonRockList[i][ii]["BoulderShakeDuration"].f : DEFAULT_BOULDER_SHAKE_DURATION;
                }
            }
        }

        // Node objects and the dictionary are reset here, after a file was read, so an unread file
        // leaves the existing nodes in place.
        for (int i = 0; i < DisasterNodeTable.transform.childCount; i++)
        {
            Destroy(DisasterNodeTable.transform.GetChild(i).gameObject);
        }

        DisasterNodeDictionary.Clear();

        // Mudflow sequences load only inside this branch, after every node is in
        // DisasterNodeDictionary. A file with "MudflowSequences" but no "DisasterNodeTable"
        // restores no mud sequences.
        if (jsonData.HasField("DisasterNodeTable"))
        {
            var _jsonNodeTable = jsonData["DisasterNodeTable"];

            //Restore Nodes
            for (int i = 0; i < _jsonNodeTable.Count; i++)
            {
                var _nodeObj = Instantiate(FlowRelatedPrefabs.DisasterNodePrefab);

                _nodeObj.transform.SetParent(DisasterNodeTable.transform);
                _nodeObj.transform.position = JSONSerializer.LoadPosition(_jsonNodeTable[i]);

                var _node = _nodeObj.GetComponent<EditorDisasterNode>();

                // The file's ID becomes both the dictionary key and the object name; for example,
                // ID 7 gives "Node 7".
                _node.ID = _jsonNodeTable[i]["ID"].AsInt;
                _nodeObj.name = "Node " + _node.ID;

                DisasterNodeDictionary.Add(_node.ID, _node);
            }

            if (jsonData.HasField("MudflowSequences"))
            {
                var _jsonFlowSequence = jsonData["MudflowSequences"];

                //restore flowNodes
                for (int i = 0; i < _jsonFlowSequence.Count; i++)
                {
                    var _flowObj = Instantiate(FlowRelatedPrefabs.MudflowSequencePrefab);
                    var _flowSequence = _flowObj.GetComponent<EditorMudflowSequence>();

                    // Each sequence parses its own JSON element, the counterpart of CreateJSON in
                    // Save.
                    _flowSequence.Load(_jsonFlowSequence[i]);

                    MudflowSequences.Add(_flowSequence);
                }
            }
        }

        // Same reset-then-restore order as the disaster nodes, for the pyroflow table and its
        // sequences.
        for (int i = 0; i < PyroflowNodeTable.transform.childCount; i++)
        {
            Destroy(PyroflowNodeTable.transform.GetChild(i).gameObject);
        }

        PyroflowNodeDictionary.Clear();

        if (jsonData.HasField("PyroflowNodeTable"))
        {
            var _jsonNodeTable = jsonData["PyroflowNodeTable"];

            //Restore Nodes
            for (int i = 0; i < _jsonNodeTable.Count; i++)
            {
                var _nodeObj = Instantiate(FlowRelatedPrefabs.PyroNodePrefab);

                _nodeObj.transform.SetParent(PyroflowNodeTable.transform);
                _nodeObj.transform.position = JSONSerializer.LoadPosition(_jsonNodeTable[i]);

                var _node = _nodeObj.GetComponent<EditorPyroflowNode>();

                _node.ID = _jsonNodeTable[i]["ID"].AsInt;
                _nodeObj.name = "Node " + _node.ID;

                PyroflowNodeDictionary.Add(_node.ID, _node);
            }

            if (jsonData.HasField("PyroflowSequences"))
            {
                var _jsonFlowSequence = jsonData["PyroflowSequences"];

                //restore flowNodes
                for (int i = 0; i < _jsonFlowSequence.Count; i++)
                {
                    var _flowObj = Instantiate(FlowRelatedPrefabs.PyroflowSequencePrefab);
                    var _flowSequence = _flowObj.GetComponent<EditorPyroflowSequence>();

                    _flowSequence.Load(_jsonFlowSequence[i]);

                    PyroflowSequences.Add(_flowSequence);
                }
            }
        }

        // Same reset-then-restore order, for the lava flow table and its sequences.
        for (int i = 0; i < LavaflowNodeTable.transform.childCount; i++)
        {
            Destroy(LavaflowNodeTable.transform.GetChild(i).gameObject);
        }

        LavaflowNodeDictionary.Clear();

        if (jsonData.HasField("LavaflowNodeTable"))
        {
            var _jsonNodeTable = jsonData["LavaflowNodeTable"];

            //Restore Nodes
            for (int i = 0; i < _jsonNodeTable.Count; i++)
            {
                var _nodeObj = Instantiate(FlowRelatedPrefabs.LavaNodePrefab);

                _nodeObj.transform.SetParent(LavaflowNodeTable.transform);
                _nodeObj.transform.position = JSONSerializer.LoadPosition(_jsonNodeTable[i]);

                var _node = _nodeObj.GetComponent<EditorLavaflowNode>();

                _node.ID = _jsonNodeTable[i]["ID"].AsInt;
                _nodeObj.name = "Node " + _node.ID;

                LavaflowNodeDictionary.Add(_node.ID, _node);
            }

            if (jsonData.HasField("LavaflowSequences"))
            {
                JSONObject _jsonFlowSequence = jsonData["LavaflowSequences"];

                //restore flowNodes
                for (int i = 0; i < _jsonFlowSequence.Count; i++)
                {
                    var _flowObj = Instantiate(FlowRelatedPrefabs.LavaflowSequencePrefab);
                    var _flowSequence = _flowObj.GetComponent<EditorLavaflowSequence>();

                    _flowSequence.Load(_jsonFlowSequence[i]);

                    LavaflowSequences.Add(_flowSequence);
                }
            }
        }

        // Each saved rain entry becomes a fresh RainParam filled by RainParam.Load.
        if (jsonData.HasField("RainSequences"))
        {
            var _jsonRains = jsonData["RainSequences"];

            for (int i = 0; i < _jsonRains.Count; i++)
            {
                var _rain = new RainParam();

                _rain.Load(_jsonRains[i]);
                RainSequences.Add(_rain);
            }
        }
    }

    private void OnDrawGizmos()
    {
        // Skips drawing for every camera other than Camera.main.
        if (Camera.current != Camera.main)
            return;

        Gizmos.color = new Color(1, 0, 0);
        // A vertical line at x = ZoneSeperation, from y = 100 down to y = -100, with z = 0.
        Gizmos.DrawLine(new Vector3(ZoneSeperation, 100),
            new Vector3(ZoneSeperation, -100));
    }
}
