/*
 * Models one village building: its integrity and roof values, its residents, and what happens to
 * them when disasters strike. Earthquakes, fire and ash lower integrity or roof, and each can end
 * in a collapse that kills most residents still inside. A collapse or a disaster call switches on
 * evacuation. LateUpdate then releases residents one at a time, on a timer, if they meet an
 * intelligence threshold. The threshold can only fall over time. Reinforce and RoofUpgrade raise
 * the values in steps of 20 and lazily show their info widgets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingLogic : MonoBehaviour
{
    /// <summary>
    /// Circle used for point scans and the gizmo; the centre is the transform position plus Offset.
    /// </summary>
    [System.Serializable]
    public class RadiusParam
    {
        public Vector3      Offset;
        public float        Radius = 1.0f;
    }
    /// <summary>
    /// Minimum resident Intelligent needed to leave during an earthquake that does not collapse the
    /// building.
    /// </summary>
    private const float         EARTHQUAKE_EVAC_INT = 50.0f;
    private const float         MAX_INTEGRITY = 100.0f;
    private const float         MAX_ROOF = 100.0f;
    /// <summary>
    /// Fraction of the population that survives a collapse; the survivor count is truncated, so
    /// deaths round up.
    /// </summary>
    private const float         BUILDING_COLLAPSE_SURVIVORS = 0.3f;

    //reference
    public DeathTrackerScript   DeathTracker;
    public ReinforceInfoScript  ReinforceInfo;
    public RoofInfoScript       RoofInfo;
    public RadiusParam          RadiusOffset;
    public Sprite               DestructionSprite;
    public BuildingTargetScript BuildingTargetCircle;
    public InspectionCircleScript InspectionCircle;
    public bool                 IsCement;

    //values
    public int                  Level = 1;

    //control
    private float               evacInt_ = MAX_INTEGRITY;
    /// <summary>
    /// Can drop below zero while burning; the Integrity property clamps what other code sees.
    /// </summary>
    private float               integrity_ = MAX_INTEGRITY;
    private float               roof_ = MAX_ROOF;
    private int                 population_ = 15;  //initial population
    private int                 totalPop_ = 15;  //initial population
    private int                 deathInBuilding_ = 0;
    private List<VillagerLogic> residents_ = new List<VillagerLogic>();
    private bool                evacBuilding_ = false;
    private float               spawnTimer_ = 0.0f;
    private int                 currEvacIndex_ = 0;
    private SpriteRenderer      renderer_;
    private bool                isDestroyed_ = false;
    private float               ashThreshold_;
    [HideInInspector]
    public bool                 IsInspected = false;
    [HideInInspector]
    public bool                 IsBurning = false;

    public int TotalPopulation
    {
        get
        {
            return totalPop_;
        }
    }

    public float Integrity
    {
        get
        {
            return Mathf.Clamp(integrity_, 0.0f, MAX_INTEGRITY);
        }
    }

    public float Roof
    {
        get
        {
            return Mathf.Clamp(roof_, 0.0f, MAX_ROOF);
        }
    }

    public bool IsEvacuated
    {
        get
        {
            return evacBuilding_;
        }
    }

    /// <summary>
    /// Passes the point and the circle centre, flattened to 2D, with the radius to
    /// GameData.RadiusScan.
    /// </summary>
    public bool ScanPoint(Vector2 pt)
    {
        return GameData.RadiusScan(pt, (Vector2)(transform.position + RadiusOffset.Offset), RadiusOffset.Radius);
    }

    public bool IsDestroyed
    {
        get
        {
            return isDestroyed_;
        }
    }

    public bool IsFullyReinforced
    {
        get
        {
            return integrity_ >= MAX_INTEGRITY && roof_ >= MAX_ROOF;
        }
    }

    /// <summary>
    /// Starts the coroutine that creates totalPop_ villagers, one per frame.
    /// </summary>
    public void SpawnPopulace()
    {
        StartCoroutine(SpawnPopulaceCoroutine(totalPop_));
    }

    /// <summary>
    /// Any field missing from the save falls back to the defaults (100, 100, 15); the loaded
    /// population sets both the live and the total count.
    /// </summary>
    public void Load(JSONObject json)
    {
        integrity_ = (json.HasField("Integrity")) ? json["Integrity"].f : MAX_INTEGRITY;
        roof_ = (json.HasField("Roof")) ? json["Roof"].f : MAX_ROOF;
        totalPop_ = population_ = (json.HasField("Population")) ? json["Population"].AsInt : 15;
    }

    public void InitializeDisaster()
    {
        ashThreshold_ = DisasterController.Instance.AshDensity * 10.0f;
    }

    /// <summary>
    /// Returns early once the widget exists, so it is created only once; the ReinforceUpdate call
    /// relies on CreateReinforcementInfo assigning ReinforceInfo.
    /// </summary>
    public void RevealReinforce()
    {
        if(ReinforceInfo != null)
        {
            return;
        }

        MainLevelScript.Instance.CreateReinforcementInfo(this);
        ReinforceInfo.ReinforceUpdate();
    }
    /// <summary>
    /// Each call adds 20, clamped to 100; for example 70 becomes 90, then 100, after which calls
    /// only reveal the widget.
    /// </summary>
    public void Reinforce()
    {
        RevealReinforce();

        //check build threshold
        if(integrity_ >= MAX_INTEGRITY)
        {
            return;
        }

        integrity_ += 20.0f;
        integrity_ = Mathf.Clamp(integrity_, 0.0f, MAX_INTEGRITY);
        ReinforceInfo.ReinforceUpdate();
    }

    public void RevealRoof()
    {
        if(RoofInfo == null)
        {
            return;
        }

        RoofInfo.SetVisible(true);
    }

    /// <summary>
    /// Unlike Reinforce, a missing RoofInfo is tolerated here.
    /// </summary>
    public void RoofUpgrade()
    {
        RevealRoof();

        //check build threshold
        if(roof_ >= MAX_ROOF)
        {
            return;
        }

        roof_ += 20.0f;
        roof_ = Mathf.Clamp(roof_, 0.0f, MAX_ROOF);
        if(RoofInfo != null)
        {
            RoofInfo.RoofUpdate();
        }
    }

    /// <summary>
    /// Creates the death tracker on the first death; the SetDeath call after it relies on
    /// CreateDeathTracker assigning DeathTracker.
    /// </summary>
    public void AddDeath()
    {
        ++deathInBuilding_;

        if(DeathTracker != null)
        {
            DeathTracker.SetDeath(deathInBuilding_);
        }
        else
        {
            MainLevelScript.Instance.CreateDeathTracker(this);
            DeathTracker.SetDeath(deathInBuilding_);
        }
    }

    /// <summary>
    /// Collapses when integrity is below ten times the magnitude. For magnitude 6 the threshold is
    /// 60: integrity 40 collapses, and everyone who can leave is evacuated. Integrity 80 only
    /// evacuates residents with Intelligent of at least 50. Buildings at full integrity, or already
    /// destroyed, are untouched.
    /// </summary>
    public void EarthquakeCheck(float magnitude)
    {
        //ignore building if already fully reinforced
        if(integrity_ >= MAX_INTEGRITY  || isDestroyed_)
        {
            return;
        }

        if(integrity_ < magnitude  * 10.0f)
        {
            CollapseBuilding();
            EvacuateBuilding();

        }
        else
        {
            EvacuateBuilding(EARTHQUAKE_EVAC_INT);
        }
    }

    /// <summary>
    /// The threshold only ever decreases, so a later earthquake evacuation at 50 cannot undo an
    /// earlier full evacuation at 0; the scan index restarts so LateUpdate rechecks every resident.
    /// </summary>
    public void EvacuateBuilding(float evacInt = 0.0f)
    {
        //check for smarter evac
        if(evacInt_ > evacInt)
        {
            evacInt_ = evacInt;
        }

        evacBuilding_ = true;
        currEvacIndex_ = 0;
    }

    /// <summary>
    /// Runs once; for a population of 15, survivors = 4.5, truncated to 4, so 11 residents still
    /// inside and alive are killed, scanning the list in order.
    /// </summary>
    public void CollapseBuilding()
    {
        if(isDestroyed_)
        {
            return;
        }

        isDestroyed_ = true;

        if(DestructionSprite != null)
        {
            renderer_.sprite = DestructionSprite;
        }

        //dedz
        if(population_ > 0)
        {
            float survivors = population_ * BUILDING_COLLAPSE_SURVIVORS;
            int deathCount = population_ - (int)survivors;

            int counter = 0;
            int index = 0;

            // Stops early if the list runs out of eligible residents, so fewer than deathCount may
            // be killed.
            while(counter < deathCount && index < residents_.Count)
            {
                if(residents_[index].IsDead || !residents_[index].InBuilding)
                {
                    ++index;
                    continue;
                }

                EndGameData.Instance.PeopleDedInBuildings++;
                residents_[index].Kill();
                ++counter;

            }

            population_ -= deathCount;

            //inform monitoring
            if(deathInBuilding_ > 0)
            {
                if(DeathTracker != null)
                {

                    DeathTracker.SetDeath(deathInBuilding_);
                }
                else
                {
                    MainLevelScript.Instance.CreateDeathTracker(this);
                    DeathTracker.SetDeath(deathInBuilding_);
                }
            }
        }
    }

    /// <summary>
    /// Same collapse rules as CollapseBuilding, but deaths are counted under roof collapse in the
    /// end-game stats.
    /// </summary>
    public void CollapseRoof()
    {


        if(isDestroyed_)
        {
            return;
        }

        isDestroyed_ = true;

        if(DestructionSprite != null)
        {
            renderer_.sprite = DestructionSprite;
        }

        //dedz
        if(population_ > 0)
        {
            float survivors = population_ * BUILDING_COLLAPSE_SURVIVORS;
            int deathCount = population_ - (int)survivors;

            int counter = 0;
            int index = 0;

            while(counter < deathCount && index < residents_.Count)
            {
                if(residents_[index].IsDead || !residents_[index].InBuilding)
                {
                    ++index;
                    continue;
                }

                EndGameData.Instance.VillagersKilledByCollapseRoof ++;
                residents_[index].Kill();
                ++counter;
            }

            population_ -= deathCount;

            //inform monitoring
            if(deathInBuilding_ > 0)
            {
                if(DeathTracker != null)
                {
                    DeathTracker.SetDeath(deathInBuilding_);
                }
                else
                {
                    MainLevelScript.Instance.CreateDeathTracker(this);
                    DeathTracker.SetDeath(deathInBuilding_);
                }
            }
        }
    }

    void Awake()
    {
        renderer_ = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // A destroyed building stops decaying; both collapse methods set isDestroyed_, so decay
        // ends the frame after a collapse.
        if(isDestroyed_)
        {
            return;
        }

        if(DisasterController.Instance.AshDensity > 0.0f)
        {
            // Ash wears the roof only once it is below ten times the ash density, at ash density
            // per second; with density 5 a roof at 40 loses 5 per second, while a roof at 50 or
            // more is untouched.
            roof_ -= (roof_ < DisasterController.Instance.AshDensity * 10.0f) ? (DisasterController.Instance.AshDensity * Time.deltaTime) : 0.0f;

            if(roof_ <= 0.0f)
            {
                CollapseRoof();
                EvacuateBuilding();
            }

            if(RoofInfo != null)
            {
                RoofInfo.RoofUpdate();
            }
        }

        if(IsBurning)
        {
            // Fire removes BurnDOT integrity per second; reaching zero collapses the building and
            // starts a full evacuation.
            integrity_ -= DisasterController.Instance.BurnDOT * Time.deltaTime;

            if(integrity_ <= 0.0f)
            {
                CollapseBuilding();
                EvacuateBuilding();
            }
        }
    }

    void LateUpdate()
    {
        if(evacBuilding_)
        {

            // Each tick, after BuildingSpawn seconds, releases at most one resident, scanning from
            // the last index examined and skipping dead residents and those outside; the timer is
            // added to rather than set, so any overshoot carries into the next interval.
            if(spawnTimer_ <= 0.0f)
            {
                spawnTimer_ += MainLevelScript.Instance.BuildingSpawn;

                for(int i = currEvacIndex_; i < residents_.Count; ++i)
                {
                    currEvacIndex_ = i;

                    if(residents_[i].IsDead || !residents_[i].InBuilding)
                    {
                        continue;
                    }

                    if(residents_[i].Intelligent >= evacInt_)
                    {
                        population_--;
                        residents_[i].Evacuate();
                        break;
                    }
                }
            }
            else
            {
                spawnTimer_ -= Time.deltaTime;
            }
        }
    }

    private IEnumerator SpawnPopulaceCoroutine(int totalAmount)
    {
        while(totalAmount > 0)
        {
            --totalAmount;
            // One villager per frame, since yield return 0 waits a frame; each is marked as living
            // in and inside this building.
            VillagerLogic villager = MainLevelScript.Instance.CreateVillager(false, transform.position);
            residents_.Add(villager);
            villager.BuildingReside = this;
            villager.InBuilding = true;
            yield return 0;
        }
    }

    private IEnumerator EvacuateCoroutine(float evacInt = 0.0f)
    {
        foreach(VillagerLogic villager in residents_)
        {
            if(villager.IsDead || !villager.InBuilding)
            {
                continue;
            }

            if(villager.Intelligent >= evacInt)
            {
                population_--;
                villager.Evacuate();
            }

            yield return new WaitForSeconds(MainLevelScript.Instance.BuildingSpawn);
        }
    }

    void OnDrawGizmos()
    {
        // Draws only in the main camera's view, not in other cameras such as the scene view.
        if(Camera.current != Camera.main)
        {
            return;
        }

        Gizmos.color = new Color(0.5f, 1.0f, 0.0f);
        Gizmos.DrawWireSphere(transform.position + RadiusOffset.Offset, RadiusOffset.Radius);
    }
}
