/*
 * Drives an evacuation truck that waits at its node collecting villagers and cows, then follows an
 * A* route to the cheapest reachable evacuation point. Each frame, Update checks the level's
 * evacuation flags. While waiting, it asks MainLevelScript for passengers. Once escaping, it keeps
 * picking up and moves the truck along its waypoints in RunUpdate. Passengers enter the pending
 * sets through AddVillager or AddCow, and BoardTruck moves them to the collected sets. All four
 * sets feed the capacity checks, where a cow counts as two seats. Node must be set before Evacuate
 * runs, and InitPosition seeds the facing check.
 */
using System.Collections.Generic;
using UnityEngine;

public class EscapeTruckLogic : MonoBehaviour
{
    public const float SCAN_RADIUS = 2;
    public const float PICK_RADIUS = 0.6f;
    /// <summary>
    /// Seat limit used by CapIsReached and CanFitCow, where a villager takes one seat and a cow
    /// two.
    /// </summary>
    private const int MAX_TRUCK_CAP = 20;
    /// <summary>
    /// Seconds the truck must sit with nobody pending before it leaves; AddVillager and AddCow
    /// restart this count.
    /// </summary>
    private const float WAIT_TIME = 5;
    /// <summary>
    /// Base speed in units per second, multiplied by each path segment's speed factor in RunUpdate.
    /// </summary>
    private const float TRUCK_SPEED = 2.5f;

    [System.Serializable]
    public class AnimationClipParam
    {
        public AnimationClip IdleClip;
        public AnimationClip MoveClip;
    }

    private enum State
    {
        Waiting = 0,
        Escaping,

        TOTAL
    };

    [HideInInspector]
    public NodeScript Node;
    [HideInInspector]
    public ZUpdater FootUpdater;

    /// <summary>
    /// Local y of the passenger sprites that BoardTruck places on the truck; MinX and MaxX bound
    /// their random local x.
    /// </summary>
    public float VillagerTruckY = 0.65f;
    public float MinX = -0.1f;
    public float MaxX = 0.65f;

    public GameObject GenericSpriteObject;
    public AnimationClipParam AnimationClips;

    /// <summary>
    /// Idle time gathered in the Waiting state, only while no passenger is pending.
    /// </summary>
    private float timeElapse_;

    private State currState_;

    /// <summary>
    /// Node the truck last arrived at, set when a route finishes.
    /// </summary>
    private int currNode_;
    public int CurrentDestination { get { return destID_; } }
    public int CurrentNode { get { return currNode_; } }

    /// <summary>
    /// Index into waypoints_ of the node being driven toward; destID_ of -1 means there is no
    /// active route and RunUpdate does nothing.
    /// </summary>
    private int nextWaypoint_ = -1;
    private int destID_ = -1;

    private List<int> waypoints_;
    private List<int> tempWaypoints_;

    private float eta_;
    /// <summary>
    /// Segment timing: timeWpElapse_ counts up to timeToReach_ while the position is interpolated
    /// from startPos_ to endPos_.
    /// </summary>
    private float timeWpElapse_;
    private float timeToReach_;
    private Vector3 startPos_;
    private Vector3 endPos_;

    private Vector3 prevPos_;

    private Animator animator_;

    private HashSet<VillagerLogic> pendingVillagers_ 
        = new HashSet<VillagerLogic>();
    private HashSet<VillagerLogic> collectedVillagers_
        = new HashSet<VillagerLogic>();

    private HashSet<CowLogic> pendingCows_ = new HashSet<CowLogic>();
    private HashSet<CowLogic> collectedCows_ = new HashSet<CowLogic>();

    /// <summary>
    /// Maps each boarded passenger's GameObject to the sprite shown on the truck; Dictionary.Add
    /// throws if the same object boards twice.
    /// </summary>
    private Dictionary<GameObject, SpriteRenderer> truckSprites_
        = new Dictionary<GameObject, SpriteRenderer>();

    /// <summary>
    /// Example: 10 villagers and 5 cows give 10 + 5 * 2 = 20, which reaches the cap.
    /// </summary>
    public bool CapIsReached
    {
        get { 
            return pendingVillagers_.Count + 
                   collectedVillagers_.Count + 
                   pendingCows_.Count * 2 + 
                   collectedCows_.Count * 2 
                    >= MAX_TRUCK_CAP;
        }
    }
    /// <summary>
    /// Needs two free seats (a total below 19) and fewer than six cows overall; with 18 seats used
    /// a cow still fits, with 19 it does not.
    /// </summary>
    public bool CanFitCow
    {
        get
        {
            return pendingVillagers_.Count +
                   collectedVillagers_.Count +
                   pendingCows_.Count * 2 +
                   collectedCows_.Count * 2
                    < MAX_TRUCK_CAP - 1 &&
                   pendingCows_.Count + collectedCows_.Count
                    < 6;
        }
    }

    /// <summary>
    /// Call after placing the truck, so the first direction check in Update compares against the
    /// real start position.
    /// </summary>
    public void InitPosition()
    {
        prevPos_ = transform.position;
    }

    void Awake()
    {
        FootUpdater = GetComponent<ZUpdater>();
        animator_ = GetComponent<Animator>();
    }

    void Update()
    {
        // Before escaping, the truck stays idle unless evacuation is ordered, or red evacuation is
        // on and the truck lies right of the zone separation.
        if (currState_ != State.Escaping &&
            !MainLevelScript.Instance.ShouldEvacuate)
        {
            if (!MainLevelScript.Instance.RedIsEvacuating)
                return;
            else if (transform.position.x <= DisasterController.Instance
                .ZoneSeperation)
                return;
        }

        switch (currState_)
        {
            case State.Waiting:
                {
                    // Only asks for more passengers while seats remain.
                    if (!CapIsReached)
                    {
                        MainLevelScript.Instance.TruckGatherVillager(this);
                        MainLevelScript.Instance.TruckGatherCow(this);
                    }

                    // The idle timer runs only while nobody is walking to the truck, so it keeps
                    // waiting for passengers already on their way.
                    if (pendingVillagers_.Count <= 0 &&
                        pendingCows_.Count <= 0)
                    {
                        timeElapse_ += Time.deltaTime;
                    }
                    UpdatePending();

                    // Leaves after WAIT_TIME idle seconds, or once boarded villagers alone fill
                    // the cap.
                    if (timeElapse_ >= WAIT_TIME || 
                        collectedVillagers_.Count >= MAX_TRUCK_CAP)
                    {
                        currState_ = State.Escaping;
                        Evacuate();
                    }
                    break;
                }
            case State.Escaping:
                {
                    // Keeps picking up passengers along the route while seats remain.
                    if (!CapIsReached)
                        MainLevelScript.Instance.TruckPickup(this);
                    RunUpdate();
                    break;
                }
        }

        // Faces the sprite by travel direction: scale x is 1 when moving left and -1 when moving
        // right, and it only changes when x moves.
        if (prevPos_.x != transform.position.x)
        {
            Vector3 scale = transform.localScale;

            if (prevPos_.x >= transform.position.x)
                scale.x = 1;
            else
                scale.x = -1;

            transform.localScale = scale;

            prevPos_ = transform.position;
        }
    }

    /// <summary>
    /// Drops pending passengers whose health is low or who died and clears their TargetedTruck,
    /// which frees their seats; removals are collected first because a HashSet cannot change during
    /// foreach.
    /// </summary>
    void UpdatePending()
    {
        List<VillagerLogic> toRemove = new List<VillagerLogic>();
        foreach (VillagerLogic villager in pendingVillagers_)
        {
            if (villager.HealthIsLow || villager.IsDead)
                toRemove.Add(villager);
        }

        foreach (VillagerLogic remove in toRemove)
        {
            pendingVillagers_.Remove(remove);
            remove.TargetedTruck = null;
        }

        List<CowLogic> toRemoveCow = new List<CowLogic>();
        foreach (CowLogic cow in pendingCows_)
        {
            if (cow.HealthIsLow || cow.IsDead)
                toRemoveCow.Add(cow);
        }

        foreach (CowLogic remove in toRemoveCow)
        {
            pendingCows_.Remove(remove);
            remove.TargetedTruck = null;
        }
    }

    void RunUpdate()
    {
        if (destID_ == -1)
            return;

        timeWpElapse_ += Time.deltaTime;

        // Linear position along the current segment; Clamp01 stops the last frame of a segment
        // from overshooting endPos_.
        Vector3 target = OddityInterpolate.Interpolate(
            Mathf.Clamp01(timeWpElapse_ / timeToReach_),
            startPos_, endPos_, 
            OddityInterpolate.Linear
            );

        // Keeps the truck's own depth, since the path positions have z set to zero.
        target.z = transform.position.z;
        transform.position = target;

        // On the first frame after Evacuate, startPos_ equals endPos_ and timeToReach_ is still
        // zero, so this segment ends at once and the else branch builds the segment toward
        // waypoints_[1].
        if (timeWpElapse_ >= timeToReach_)
        {
            timeWpElapse_ = 0f;
            nextWaypoint_++;

            // Route finished: at an evacuation point, the truck and its boarded villagers are
            // hidden and each villager is reported saved; otherwise the truck just stops at
            // destID_.
            if (nextWaypoint_ >= waypoints_.Count)
            {
                if (MainLevelScript.Instance.EvacPoints.
                    ContainsKey(destID_))
                {
                    gameObject.SetActive(false);
                    foreach (VillagerLogic villager in collectedVillagers_)
                    {
                        villager.gameObject.SetActive(false);
                        MainLevelScript.Instance.SaveVillager(villager);
                    }
                }
                currNode_ = destID_;
                destID_ = -1;
            }
            else
            {
                // Takes the segment's foot height from AStarAlgorithm and stores it on the
                // ZUpdater.
                FootUpdater.Foot.y = AStarAlgorithm
                    .Instance.GetPathFoot(waypoints_[nextWaypoint_ - 1], 
                        waypoints_[nextWaypoint_]);

                startPos_ = transform.position;
                endPos_ = AStarAlgorithm.Instance.GetNodePosition(
                    waypoints_[nextWaypoint_]);

                startPos_.z = 0;
                endPos_.z = 0;

                // Travel time is distance over speed: a 5-unit segment with a path speed factor of
                // 0.8 takes 5 / (2.5 * 0.8) = 2.5 seconds.
                timeToReach_ = (startPos_ - endPos_).magnitude / 
                    (TRUCK_SPEED * AStarAlgorithm.Instance.GetPathSpeed(
                        waypoints_[nextWaypoint_ - 1], 
                        waypoints_[nextWaypoint_]));
            }
        }
    }

    /// <summary>
    /// Starts from the node closest to the truck and picks the evacuation point with the smallest
    /// path cost. A path that does not end at its evac point counts as unreachable. If the last
    /// point is unreachable and no route was chosen yet, the truck instead routes from Node to the
    /// destination node the pathfinder reported.
    /// </summary>
    public void Evacuate()
    {
        float leastTotal = float.MaxValue;
        float totalDistance = float.MaxValue;

        Node.EscapeTruck = null;

        int destination = -1;
        int i = 0;

        int start = MainLevelScript.Instance.FindClosestNode(transform.position);

        foreach (KeyValuePair<int, NodeScript> evac in 
            MainLevelScript.Instance.EvacPoints)
        {
            i++;

            tempWaypoints_ = AStarAlgorithm.Instance
                .CalculateOptimalReal(out leastTotal, out destination,
                    start, evac.Value.NodeID, isVehicle: true);

            // Only strictly cheaper candidates replace the current choice, so ties keep the
            // earlier evac point.
            if (totalDistance > leastTotal)
            {
                if (tempWaypoints_[tempWaypoints_.Count - 1] != 
                    evac.Value.NodeID)
                {
                    // Fallback applies only when nothing was chosen and this is the final evac
                    // point in the loop.
                    if (waypoints_ == null && 
                        i == MainLevelScript.Instance.EvacPoints.Count)
                    {
                        int furthest = destination;

                        totalDistance = leastTotal;

                        waypoints_ = AStarAlgorithm.Instance
                            .CalculateOptimalReal(out totalDistance, out destination,
                                Node.NodeID, furthest, isVehicle: true);

                        destID_ = furthest;
                        nextWaypoint_ = 0;

                        startPos_ = transform.position;
                        endPos_ = transform.position;
                    }

                    continue;
                }

                totalDistance = leastTotal;
                destID_ = evac.Value.NodeID;
                waypoints_ = tempWaypoints_;
                nextWaypoint_ = 0;

                // Start and end at the current position so that RunUpdate's first step finishes at
                // once and sets up the first real segment.
                startPos_ = transform.position;
                endPos_ = transform.position;
            }
        }

        SoundEmitter.Instance.PlaySound("NewTools/Truck/Truck_Rev", 10);

        animator_.Play(AnimationClips.MoveClip.name);
    }

    public bool ContainsVillager(VillagerLogic villager)
    {
        return pendingVillagers_.Contains(villager) ||
            collectedVillagers_.Contains(villager);
    }

    public bool ContainsCow(CowLogic cow)
    {
        return pendingCows_.Contains(cow) ||
            collectedCows_.Contains(cow);
    }

    /// <summary>
    /// Ignored once the cap is reached; otherwise sends the cow walking to Node, reserves its seats
    /// in the pending set and restarts the idle timer.
    /// </summary>
    public void AddCow(CowLogic cow)
    {
        if (CapIsReached)
            return;

        cow.TargetedTruck = this;
        cow.GoToDestination(Node.NodeID);

        pendingCows_.Add(cow);
        timeElapse_ = 0;
    }

    /// <summary>
    /// Same flow as AddCow: sends the villager walking to Node, reserves one seat in the pending
    /// set and restarts the idle timer.
    /// </summary>
    public void AddVillager(VillagerLogic villager)
    {
        if (CapIsReached)
            return;

        villager.TargetedTruck = this;
        villager.GoToDestination(Node.NodeID);

        pendingVillagers_.Add(villager);
        timeElapse_ = 0;
    }

    /// <summary>
    /// Moves the villager from pending to collected, then parents it to the truck and hides it. It
    /// also shows a sprite chosen by the villager's type at a random x between MinX and MaxX.
    /// </summary>
    public void BoardTruck(VillagerLogic villager)
    {
        pendingVillagers_.Remove(villager);
        collectedVillagers_.Add(villager);

        villager.transform.SetParent(transform);
        villager.SetAlpha(0);
        villager.InVehicle = true;

        GameObject truckSpriteObj = Instantiate(GenericSpriteObject);
        SpriteRenderer truckSprite = truckSpriteObj.GetComponent<SpriteRenderer>();

        truckSprite.sprite = MainLevelScript.Instance
            .VehicleSpriteLibrary[(int)villager.VillagerType].TruckSprite;

        truckSprite.transform.SetParent(transform);
        truckSprite.transform.localPosition = new Vector3(
            Random.Range(MinX, MaxX), VillagerTruckY, 0.001f);
        truckSprites_.Add(villager.gameObject, truckSprite);
    }

    /// <summary>
    /// Same as the villager overload, but uses the single cow sprite and sets TruckObject instead
    /// of InVehicle.
    /// </summary>
    public void BoardTruck(CowLogic cow)
    {
        pendingCows_.Remove(cow);
        collectedCows_.Add(cow);

        cow.transform.SetParent(transform);
        cow.SetAlpha(0);
        cow.TruckObject = this;

        GameObject truckSpriteObj = Instantiate(GenericSpriteObject);
        SpriteRenderer truckSprite = truckSpriteObj.GetComponent<SpriteRenderer>();

        truckSprite.sprite = MainLevelScript.Instance.VehicleCowSprite;

        truckSprite.transform.SetParent(transform);
        truckSprite.transform.localPosition = new Vector3(
            Random.Range(MinX, MaxX), VillagerTruckY, 0.001f);
        truckSprites_.Add(cow.gameObject, truckSprite);
    }
}
