/*
 * A clickable map node holds a bit mask of the tools that may be placed on it. Each Build method
 * checks that mask and any tool already placed, tests the click point against the node's position
 * with GameData.RadiusScan, and instantiates a MainLevelScript prefab at the node. The Scan
 * methods make the same checks but create nothing. Load recomputes IsVehiclePath, which becomes
 * true when a truck or motorbike is allowed and AStarAlgorithm finds a vehicle path to some evac
 * point.
 */
using UnityEngine;

public class NodeScript : MonoBehaviour 
{
    /// <summary>
    /// Each tool is one bit, so ToolFlag can hold any set of the twelve tools, in bits 0 to 11.
    /// </summary>
    public enum ToolFlagEnum
    {
        EscapeSign      = 1,
        GasSensor       = 1 << 1,
        EarlyWarning    = 1 << 2,
        GasMask         = 1 << 3,
        Leadership      = 1 << 4,
        EscapeTruck     = 1 << 5,
        Sabodam         = 1 << 6,
        Motorbike       = 1 << 7,
        Siren           = 1 << 8,
        Supply          = 1 << 9,
        MedicalAid      = 1 << 10,
        Bandana         = 1 << 11,
    }

    [HideInInspector] public int NodeID = -1;
    /// <summary>
    /// 0xFFF sets all twelve low bits, so every tool is allowed unless this is changed; clearing
    /// bit 5 (value 32), for example, disallows EscapeTruck.
    /// </summary>
    [HideInInspector] public int ToolFlag = 0xFFF;
    public TextMesh TextID;

    public bool IsEvacPoint = false;
    public bool IsStupidPoint = false;
    public bool IsToCrater = false;
    public bool IsVehiclePath = false;    // WARNING: Loader Only
    public GameObject EscapeTruck = null;
    public MotorbikeLogic Motorbike = null;
    public GasSensorLogic GasSensor = null;

    private GameObject evacSign_ = null;
    private SpriteRenderer renderer_ = null;

    /// <summary>
    /// True once BuildEvac has placed a sign; nothing in this class clears it.
    /// </summary>
    public bool HasEvacSign { get { return evacSign_ != null; } }

    void Awake()
    {
        renderer_ = GetComponent<SpriteRenderer>();
    }

    public void Load()
    {
        // Cleared first because UpdateVehiclePath only ever sets it to true, so a true left from
        // an earlier load would otherwise persist.
        IsVehiclePath = false;
        UpdateVehiclePath();
    }

    public void UpdateVehiclePath()
    {
        if (ScanTool(ToolFlagEnum.EscapeTruck) || ScanTool(ToolFlagEnum.Motorbike))
        {
            // Stops at the first evac point key that yields a path; the loop is skipped when
            // neither vehicle bit is set.
            foreach (var evacPoint in MainLevelScript.Instance.EvacPoints)
            {
                if (AStarAlgorithm.Instance.FindVehiclePath(NodeID, evacPoint.Key))
                {
                    IsVehiclePath = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Scans if the player clocked on radius
    /// </summary>
    /// <param name="pt">Mouse position</param>
    /// <returns>True if inside circle</returns>
    private bool RadiusScan(Vector2 pt)
    {
        // This is compared with the squared length, so a value of 0.25 means a radius of 0.5
        // units; a point 0.4 away gives 0.16 and passes.
        const float MAX_DST = 0.25f;

        Vector2 vec = pt - new Vector2(transform.position.x, transform.position.y);
        if (vec.sqrMagnitude <= MAX_DST)
            return true;

        return false;
    }

    public void SetAlpha(float alpha)
    {
        Color col = renderer_.color;
        col.a = alpha;
        renderer_.color = col;
    }

    public bool ScanTool(ToolFlagEnum flag)
    {
        // Any shared bit counts; ToolFlag 0x0A with GasSensor (2) gives 2, so the result is true.
        return (ToolFlag & (int)flag) == 0 ? false : true;
    }

    public bool BuildEvac(Vector2 pt)
    {
        // Refuses a second sign and any node without the EscapeSign bit.
        if (evacSign_ != null || !ScanTool(ToolFlagEnum.EscapeSign))
            return false;

        if(GameData.RadiusScan(pt, transform.position, 0.5f))
        {
            evacSign_ = Instantiate(MainLevelScript.Instance.ToolPrefabs.EvacSignPrefab);
            evacSign_.transform.position = transform.position;
            return true;
        }
        return false;
    }

    public bool BuildEscapeTruck(Vector2 pt)
    {
        if (EscapeTruck != null || !ScanTool(ToolFlagEnum.EscapeTruck))
            return false;

        if (GameData.RadiusScan(pt, transform.position, 0.5f))
        {
            EscapeTruck = Instantiate(MainLevelScript.Instance.ToolPrefabs.EscapeTruckPrefab);
            EscapeTruck.transform.position = transform.position;
            // The negative x scale mirrors the truck horizontally.
            EscapeTruck.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            var logic = EscapeTruck.GetComponent<EscapeTruckLogic>();
            // Called after the position is set, so any position it reads is the node's.
            logic.InitPosition();
            MainLevelScript.Instance.AddTruck(logic);
            logic.Node = this;
            return true;
        }
        return false;
    }

    public bool BuildMotorbike(Vector2 pt)
    {
        if (Motorbike != null || !ScanTool(ToolFlagEnum.Motorbike))
            return false;

        if (GameData.RadiusScan(pt, transform.position, 0.5f))
        {
            GameObject clone = Instantiate(MainLevelScript.Instance.ToolPrefabs.MotorbikePrefab);
            Motorbike = clone.GetComponent<MotorbikeLogic>();
            MainLevelScript.Instance.AddBike(Motorbike);
            Motorbike.transform.position = transform.position;
            Motorbike.Node = this;
            return true;
        }
        return false;
    }

    public bool BuildGasSensor(Vector2 pt)
    {
        if (GasSensor != null || !ScanTool(ToolFlagEnum.GasSensor))
            return false;

        if (GameData.RadiusScan(pt, transform.position, 0.5f))
        {
            GameObject clone = Instantiate(MainLevelScript.Instance.ToolPrefabs.GasSensorPrefab);
            GasSensor = clone.GetComponent<GasSensorLogic>();
            GasSensor.transform.position = transform.position;
            MainLevelScript.Instance.ScanGasNodes(GasSensor);
            return true;
        }
        return false;
    }

    public bool BuildSiren(Vector2 pt, out GameObject sirenObj)
    {
        // Assigned first because an out parameter must be set on every return path.
        sirenObj = null;
        // There is no check for an existing siren, and the object goes to the caller instead of a
        // field, so repeated clicks can each create one.
        if (!ScanTool(ToolFlagEnum.Siren))
            return false;

        if (GameData.RadiusScan(pt, transform.position, 0.5f))
        {
            sirenObj = Instantiate(MainLevelScript.Instance.ToolPrefabs.SirenPrefab);
            sirenObj.transform.position = transform.position;
            return true;
        }
        return false;
    }

    public bool ScanEvac(Vector2 pt)
    {
        if (evacSign_ != null || !ScanTool(ToolFlagEnum.EscapeSign))
            return false;

        return GameData.RadiusScan(pt, transform.position, 0.5f);
    }

    public bool ScanGasSensor(Vector2 pt)
    {
        if (GasSensor != null || !ScanTool(ToolFlagEnum.GasSensor))
            return false;

        return GameData.RadiusScan(pt, transform.position, 0.5f);
    }

    /// <summary>
    /// The tool argument picks the flag, so one method serves both EscapeTruck and Motorbike; it
    /// does not check for an existing vehicle.
    /// </summary>
    public bool ScanVehicle(Vector2 pt, ToolFlagEnum tool)
    {
        if (!ScanTool(tool))
            return false;

        return GameData.RadiusScan(pt, transform.position, 0.5f);
    }

    public bool ScanBandana(Vector2 pt)
    {
        if (!ScanTool(ToolFlagEnum.Bandana))
            return false;

        return GameData.RadiusScan(pt, transform.position, 0.5f);
    }

    public bool ScanSupply(Vector2 pt)
    {
        if (!ScanTool(ToolFlagEnum.Supply))
            return false;

        return GameData.RadiusScan(pt, transform.position, 0.5f);
    }

    /// <summary>
    /// Ignores ToolFlag and tests only the click point.
    /// </summary>
    public bool ScanAnyTool(Vector2 pt)
    {
        return GameData.RadiusScan(pt, transform.position, 0.5f);
    }
}
