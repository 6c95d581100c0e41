/*
 * Runs a motorbike that sits at a node until a first rider boards, then carries its riders along
 * an A* route to an evacuation point. BoardBike fills the driver, passenger and baby seats, and on
 * the first rider it calls Evacuate to choose the route. While a driver is seated, Update keeps
 * asking the level for more pickups as long as seats remain, and RunUpdate advances the bike leg
 * by leg. Reaching an evacuation node hides the bike and hands every collected villager to the
 * level as saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MotorbikeLogic : MonoBehaviour
{
    [Serializable]
    public class PassengerParam
    {
        public SpriteRenderer Driver;
        public SpriteRenderer Passenger1;
        public SpriteRenderer Passenger2;
        public SpriteRenderer BabySit;
    }

    [Serializable]
    public class AnimationClipParam
    {
        public AnimationClip IdleClip;
        public AnimationClip MoveClip;
    }


    public const float SCAN_RADIUS = 0.35f;
    /// <summary>
    /// Compared with collectedVillagers_.Count, which includes babies.
    /// </summary>
    private const int BIKE_CAP = 3;
    private const float BIKE_SPEED = 2.8f;

    [HideInInspector]
    public NodeScript Node;
    [HideInInspector]
    public ZUpdater FootUpdater;
    public PassengerParam Passengers;
    public AnimationClipParam AnimationClips;

    /// <summary>
    /// -1 while idle or after a route ends.
    /// </summary>
    public int CurrentDestination { get { return destID_; } }
    public int CurrentNode { get { return currNode_; } }

    #region plumbing
    private int currNode_;
    /// <summary>
    /// Boarded villagers, parented to the bike and hidden with alpha 0 until they are saved.
    /// </summary>
    private List<VillagerLogic> collectedVillagers_ = new List<VillagerLogic>();
    private int nextWaypoint_ = -1;
    private int destID_ = -1;
    private List<int> waypoints_;
    private List<int> tempWaypoints_;
    private float eta_;

    private float timeWpElapse_;
    private float timeToReach_;
    private Vector3 startPos_;
    private Vector3 endPos_;

    private Vector3 prevPos_;

    private Animator animator_;
    private AudioSource audio_;

    private void Awake()
    {
        animator_ = GetComponent<Animator>();
        // Starts at x scale -1, the facing Update uses for moving right.
        transform.localScale = new Vector3(-1, 1, 1);
        prevPos_ = transform.position;
        FootUpdater = GetComponent<ZUpdater>();
    }

    void Update()
    {
        // Nothing runs until a driver is seated, so an empty bike neither moves nor picks up.
        if (!Passengers.Driver.gameObject.activeInHierarchy) return;

        // An active baby seat stops further pickups even when seats remain.
        if ((collectedVillagers_.Count < BIKE_CAP) && 
            !Passengers.BabySit.gameObject.activeInHierarchy)
            MainLevelScript.Instance.MotorbikePickup(this);

        RunUpdate();
            

        if (prevPos_.x == transform.position.x) return;
        var scale = transform.localScale;
        scale.x = prevPos_.x < transform.position.x ? -1 : 1;
        transform.localScale = scale;

        prevPos_ = transform.position;
    }

    /// <summary>
    /// Interpolates the current leg. On arrival it either finishes the route or starts the edge
    /// from waypoints_[n-1] to waypoints_[n], timed as its length over BIKE_SPEED times the edge's
    /// path speed; e.g. 5.6 units at path speed 1 take 2 seconds.
    /// </summary>
    private void RunUpdate()
    {
        if (destID_ == -1) return;

        timeWpElapse_ += Time.deltaTime;

        float step = Mathf.Clamp01(timeWpElapse_ / timeToReach_);
        var nextPos = OddityInterpolate.Interpolate(step, startPos_, endPos_, OddityInterpolate.Linear);
        nextPos.z = transform.position.z;
        transform.position = nextPos;

        if (timeWpElapse_ >= timeToReach_)
        {
            timeWpElapse_ = 0;
            nextWaypoint_++;
            if (nextWaypoint_ >= waypoints_.Count)
            {
                // At an evacuation node the bike and its riders are hidden and each rider is
                // saved; at any other end node the bike stops and records that node as currNode_.
                if (MainLevelScript.Instance.EvacPoints.ContainsKey(destID_))
                {
                    gameObject.SetActive(false);

                    foreach (var villager in collectedVillagers_)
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
                FootUpdater.Foot.y = AStarAlgorithm.Instance.GetPathFoot(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_]);

                startPos_ = transform.position;
                endPos_ = AStarAlgorithm.Instance.GetNodePosition(waypoints_[nextWaypoint_]);

                startPos_.z = 0;
                endPos_.z = 0;

                timeToReach_ = (startPos_ - endPos_).magnitude / (BIKE_SPEED * 
                    AStarAlgorithm.Instance.GetPathSpeed(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_]));
            }
        }
    }

    /// <summary>
    /// Keeps the route with the smallest reported distance over all evacuation points. A route
    /// whose last node is not the evac point counts as blocked and is skipped. Only when no route
    /// has been stored yet and this is the last evac point does the bike head for the first blocked
    /// node instead, starting from Node.NodeID.
    /// </summary>
    public void Evacuate()
    {
        var nearestDist = float.MaxValue;
        eta_ = float.MaxValue;
        // Detaches the bike from its parking node.
        Node.Motorbike = null;
        int firstBlocked = -1;
        // Counts the evac points visited so the fallback can tell it is on the last one.
        int Counter = 0;
        int start = MainLevelScript.Instance.FindClosestNode(transform.position);

        foreach (var evacs in MainLevelScript.Instance.EvacPoints)
        {
            Counter = Counter + 1;
            tempWaypoints_ = AStarAlgorithm.Instance.CalculateOptimalReal(out nearestDist, out firstBlocked, 
                start, evacs.Value.NodeID, true);
            
            if (eta_ > nearestDist)
            {

                if (tempWaypoints_[tempWaypoints_.Count - 1] != evacs.Value.NodeID)
                {
                    if (waypoints_ == null && Counter == MainLevelScript.Instance.EvacPoints.Count)
                    {
                        int destination = firstBlocked;
                        eta_ = nearestDist;
                        waypoints_ = AStarAlgorithm.Instance.CalculateOptimalReal(out eta_, out firstBlocked,
                        Node.NodeID, destination, true);

                        destID_ = destination;
                        nextWaypoint_ = 0;
                        startPos_ = transform.position;
                        endPos_ = transform.position;
                    }
                
                        continue;
                }

                eta_ = nearestDist;
                destID_ = evacs.Value.NodeID;
                waypoints_ = tempWaypoints_;
                nextWaypoint_ = 0;
                // The first leg has zero length: the bike holds still until the leftover
                // timeToReach_ runs out, then takes the edge to waypoints_[1].
                startPos_ = transform.position;
                endPos_ = transform.position;
            }
          
        }  
        animator_.Play(AnimationClips.MoveClip.name);
    }

    /// <summary>
    /// The rev sound plays before any check, and dead, saved or stupid villagers are refused. The
    /// first rider of any type takes the driver seat and starts Evacuate; the driver sprite comes
    /// from VehicleSpriteLibrary indexed by the villager type.
    /// </summary>
    public void BoardBike(VillagerLogic villager)
    {
        SoundEmitter.Instance.PlaySound("NewTools/MBike/MBike_Rev", 10);

        if (villager.IsDead || villager.IsSaved || villager.IsStupid) return;

        // A baby either drives an empty bike or takes the single baby seat. Babies skip the
        // BIKE_CAP check, and when both of those seats are taken the baby does not board.
        if(villager.VillagerType == VillagerLogic.VillagerEnum.Baby)
        {
            if (!Passengers.Driver.gameObject.activeInHierarchy)
            {
                collectedVillagers_.Add(villager);
                villager.transform.SetParent(transform);
                villager.SetAlpha(0);
                villager.InVehicle = true;


                Passengers.Driver.gameObject.SetActive(true);
                Evacuate();

                Passengers.Driver.sprite = MainLevelScript.Instance
                    .VehicleSpriteLibrary[(int)villager.VillagerType].Driver;
            }
            else if(!Passengers.BabySit.gameObject.activeInHierarchy)
            {
                collectedVillagers_.Add(villager);
                Passengers.BabySit.gameObject.SetActive(true);
                villager.transform.SetParent(transform);
                villager.SetAlpha(0);
                villager.InVehicle = true;
            }

            return;
        }
        
        if(collectedVillagers_.Count < BIKE_CAP)
        {
            collectedVillagers_.Add(villager);
            villager.transform.SetParent(transform);
            villager.SetAlpha(0);
            villager.InVehicle = true;
        }

        if(!Passengers.Driver.gameObject.activeInHierarchy)
        {
            Passengers.Driver.gameObject.SetActive(true);
            Evacuate();

            Passengers.Driver.sprite = MainLevelScript.Instance
                .VehicleSpriteLibrary[(int)villager.VillagerType].Driver;
        }
        else if(!Passengers.Passenger1.gameObject.activeInHierarchy)
        {
            Passengers.Passenger1.gameObject.SetActive(true);
            Passengers.Passenger1.sprite = MainLevelScript.Instance
                .VehicleSpriteLibrary[(int)villager.VillagerType].Passenger;
        }
        else if(!Passengers.Passenger2.gameObject.activeInHierarchy)
        {
            Passengers.Passenger2.gameObject.SetActive(true);
            Passengers.Passenger2.sprite = MainLevelScript.Instance
                .VehicleSpriteLibrary[(int)villager.VillagerType].Passenger;
        }
    }
    #endregion
}
