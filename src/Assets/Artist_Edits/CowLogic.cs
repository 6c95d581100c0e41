/*
 * Moves a cow along a pathfinding route to an evacuation point, a targeted truck or a given node,
 * drains its health from damage-over-time sources, and plays matching animation clips. Evacuate or
 * GoToDestination must run first to fill destID_, waypoints_ and the first movement leg, which
 * heads from the cow's position to its closest node. Each frame, Update ticks the pyro timer,
 * advances movement, plays any requested clip, applies damage, prunes gas nodes, then faces the
 * sprite along its horizontal motion. AddGas and GasCollisionUpdate keep highestGasNode_ pointing
 * at the strongest overlapping gas, and HealthDecay reads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CowLogic : MonoBehaviour
{
  [System.Serializable]
  public class AnimationParam
  {
    public AnimationClip IdleClip;
    public AnimationClip RunClip;
    public AnimationClip SwimClip;
    public AnimationClip FaintClip;
  }

  /// <summary>
  /// PENDING means the requested clip has already been played; AnimUpdate sets it after each Play,
  /// so a clip only starts again when a new state is assigned.
  /// </summary>
  enum AnimState
  {
    Idle, Run, Swim, Faint, PENDING, TOTAL
  }

  private const float COW_INTELLIGENCE = 1f;

  public AnimationParam AnimationClips;
  public const float STUBBORN_RADIUS = 1f;
  public const float STUBBORN_REDUCTION = .5f;
  public float Health = 100f;
  public bool IsSaved = false;
  public bool IsEvacuating = false;
  public bool IsStubborn = true;
  /// <summary>
  /// -1 means there is no active route, and RunUpdate then does nothing.
  /// </summary>
  private int destID_ = -1;
  public EscapeTruckLogic TruckObject = null;
  public EscapeTruckLogic TargetedTruck = null;
  public float AshDecay;

  private SpriteRenderer renderer_ = null;
  private Animator animator_ = null;
  private AnimState currAnim_ = AnimState.Idle;
  private AnimState prevAnim_ = AnimState.Idle;

  private float prevHealth_ = 0;
  private float eta_;
  private float timeElapse_;
  private float timeToReach_;
  private int startID_;
  private int nextWaypoint_;
  private List<int> waypoints_ = null;
  private List<int> tempWaypoints_;

  private GasNodeLogic highestGasNode_ = null;
  private Vector3 startPos_, endPos_;

  private Vector3 prevPos_;

  VillagerLogic.PyroDOTParam pyroDOT_ = new VillagerLogic.PyroDOTParam();

  private HashSet<GasNodeLogic> gasNodeList_ = new HashSet<GasNodeLogic>();
  /// <summary>
  /// Static scratch list shared by all cows, filled and cleared within one GasCollisionUpdate call,
  /// because the HashSet cannot be changed while it is being enumerated.
  /// </summary>
  private static List<GasNodeLogic> gasRemoveList_ = new List<GasNodeLogic>();

  [HideInInspector]
  public ZUpdater FootUpdater;

  public bool InVehicle { get { return TruckObject != null; } }
  public bool HealthIsLow { get { return Health <= GameData.Instance.VillagerData.LowHealth; } }
  public bool IsDead { get { return Health <= 0f; } }
  public HashSet<GasNodeLogic> GasList { get { return gasNodeList_; } }

  // Use this for initialization
  void Awake()
  {
    FootUpdater = GetComponent<ZUpdater>();
    renderer_ = GetComponent<SpriteRenderer>();
    animator_ = GetComponent<Animator>();
  }

  // Update is called once per frame
  void Update()
  {
    pyroDOT_.Update();
    RunUpdate();
    AnimUpdate();
    HealthDecay();
    GasCollisionUpdate();

    //flipping based on movement
    if (prevPos_.x != transform.position.x)
    {
      Vector3 scale = transform.localScale;
      // Moving right gives scale.x -1 and moving left gives 1; prevPos_ only updates when x
      // changes, so a stationary cow keeps its facing.
      scale.x = (prevPos_.x < transform.position.x) ? -1 : 1;
      transform.localScale = scale;

      prevPos_ = transform.position;
    }
  }

  public void Evacuate()
  {
    if (IsDead || IsSaved || InVehicle)
      return;

    IsEvacuating = true;
    IsStubborn = false;
    float closestCost = float.MaxValue;
    eta_ = closestCost;
    int closestID = -1;
    startID_ = MainLevelScript.Instance.FindClosestNode(transform.position);
    int index = 0;

    AStarAlgorithm.Instance.GenerateFakeTime(COW_INTELLIGENCE);

    if (TargetedTruck != null)
    {

      tempWaypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out closestCost, out closestID, this, startID_, TargetedTruck.Node.NodeID);
      // If the returned path does not end on the truck's node, the truck is unreachable, so the
      // cow reroutes to the closestID reported by that query and moves there for now.
      if (tempWaypoints_[tempWaypoints_.Count - 1] != TargetedTruck.Node.NodeID)
      {
        //pick the closest node, run to it for now
        int destID = closestID;
        eta_ = closestCost;
        waypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta_, out closestID, this, startID_, destID);
        destID_ = destID;
      }
      else
      {
        eta_ = closestCost;
        destID_ = TargetedTruck.Node.NodeID;
        waypoints_ = tempWaypoints_;
      }
    }
    else
    {
      // Keeps the cheapest path whose last node is the evacuation point itself; eta_ starts at
      // float.MaxValue, so the first reachable point is always accepted.
      foreach (KeyValuePair<int, NodeScript> pair in MainLevelScript.Instance.EvacPoints)
      {
        index++;
        tempWaypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out closestCost, out closestID, this, startID_, pair.Value.NodeID);
        if (eta_ > closestCost)
        {
          if (tempWaypoints_[tempWaypoints_.Count - 1] != pair.Value.NodeID)
          {
            // Fallback applies only on the last evacuation point while none has been reachable.
            // With three points and none reachable, it fires at index 3 and routes to the closest
            // node from that third query.
            if (eta_ == float.MaxValue && index == MainLevelScript.Instance.EvacPoints.Count)
            {
              //pick the closest node, run to it for now
              int destID = closestID;
              eta_ = closestCost;
              waypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta_, out closestID, this, startID_, destID);
              destID_ = destID;
            }

            continue;
          }

          eta_ = closestCost;
          destID_ = pair.Value.NodeID;
          waypoints_ = tempWaypoints_;
        }
      }
    }

    timeElapse_ = 0;
    startPos_ = transform.position;
    // The first leg targets the start node. When it ends, RunUpdate raises nextWaypoint_ to 1 and
    // heads for waypoints_[1].
    endPos_ = AStarAlgorithm.Instance.GetNodePosition(startID_);
    nextWaypoint_ = 0;
    // Zeroing z keeps the distance on x and y only; RunUpdate keeps the transform's own z.
    startPos_.z = endPos_.z = 0;
    // Leg duration is distance over speed, e.g. 3 units at CowSpeed 1.5 takes 2 seconds.
    timeToReach_ = (startPos_ - endPos_).magnitude / GameData.Instance.SpeedData.CowSpeed;
    currAnim_ = AnimState.Run;
  }

  public void GoToDestination(int destID)
  {
    int closestID = -1;
    destID_ = destID;
    startID_ = MainLevelScript.Instance.FindClosestNode(transform.position);

    AStarAlgorithm.Instance.GenerateFakeTime(COW_INTELLIGENCE);

    // Unlike Evacuate, this does not check whether the path reaches destID_.
    waypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta_, out closestID, this, startID_, destID_);

    timeElapse_ = 0;
    startPos_ = transform.position;
    endPos_ = AStarAlgorithm.Instance.GetNodePosition(startID_);
    nextWaypoint_ = 0;
    startPos_.z = endPos_.z = 0;
    timeToReach_ = (startPos_ - endPos_).magnitude / GameData.Instance.SpeedData.CowSpeed;
    currAnim_ = AnimState.Run;
  }

  public void SetAlpha(float alpha)
  {
    // Fetched lazily so the call also works before Awake has run.
    if (renderer_ == null)
      renderer_ = GetComponent<SpriteRenderer>();

    Color color = renderer_.color;
    color.a = alpha;
    renderer_.color = color;
  }

  public void AddGas(GasNodeLogic gasNode)
  {
    if (IsDead)
      return;

    // Keeps the node with the higher DamageOverTime; on a tie the existing node stays.
    if (highestGasNode_ == null)
      highestGasNode_ = gasNode;
    else
      highestGasNode_ = (highestGasNode_.DamageOverTime >= gasNode.DamageOverTime) ? highestGasNode_ : gasNode;

    gasNodeList_.Add(gasNode);
  }

  public void Kill()
  {
    Health = 0;
    gameObject.SetActive(false);
  }

  public void AddPyroDOT()
  {
    pyroDOT_.Duration = GameData.Instance.PyroDotDuration;
  }

  private void RunUpdate()
  {
    if (destID_ == -1)
      return;

    timeElapse_ += Time.deltaTime;

    // Progress runs from 0 to 1 over timeToReach_, so the cow arrives exactly when the leg's time
    // is used up.
    float progress = Mathf.Clamp01(timeElapse_ / timeToReach_);
    Vector3 movePos = OddityInterpolate.Interpolate(
                        progress,
                        startPos_,
                        endPos_,
                        OddityInterpolate.Linear);

    movePos.z = transform.position.z;
    transform.position = movePos;

    //check if the path is complete
    if (timeElapse_ >= timeToReach_)
    {
      timeElapse_ = 0f;
      ++nextWaypoint_;

      //end of waypoints
      if (nextWaypoint_ >= waypoints_.Count)
      {
        // Arrival at an evacuation point saves and hides the cow, and at the targeted truck's node
        // it boards. A fallback closest node does neither, so the cow just idles there.
        if (MainLevelScript.Instance.EvacPoints.ContainsKey(destID_))
        {
          //happy finish
          IsSaved = true;
          gameObject.SetActive(false);
        }
        else if (TargetedTruck != null && TargetedTruck.Node.NodeID == destID_)
        {
          TargetedTruck.BoardTruck(this);
        }

        destID_ = -1;
        currAnim_ = AnimState.Idle;
        return;
      }

      // Foot height and speed come from the edge between the previous and next waypoints. For
      // example, 4 units at CowSpeed 2 on an edge with speed 0.5 takes 4 / (2 × 0.5) = 4 seconds.
      FootUpdater.Foot.y = AStarAlgorithm.Instance.GetPathFoot(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_]);
      startPos_ = transform.position;
      endPos_ = AStarAlgorithm.Instance.GetNodePosition(waypoints_[nextWaypoint_]);
      startPos_.z = endPos_.z = 0;
      timeToReach_ = (startPos_ - endPos_).magnitude /
          (GameData.Instance.SpeedData.CowSpeed * AStarAlgorithm.Instance.GetPathSpeed(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_]));

      // Edges of type Water switch to the swim clip; every other edge uses the run clip.
      currAnim_ = (AStarAlgorithm.Instance.GetPathType(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_]) == AStarAlgorithm.PathType.Water) ? AnimState.Swim : AnimState.Run;
    }
  }

  private void HealthDecay()
  {
    // A cow inside a truck takes no damage.
    if (InVehicle)
      return;

    // Below the low threshold, health drains at a fixed rate and the pyro, disaster and gas damage
    // are no longer added.
    if (HealthIsLow)
    {
      Health -= GameData.Instance.VillagerData.LowHealthDecay * Time.deltaTime;
    }
    else
    {
      //damages over time
      Health -= Time.deltaTime * (((pyroDOT_.Duration > 0) ? VillagerLogic.PyroDOTParam.DOT : 0)
        + DisasterController.Instance.VillagerDOT
        + ((highestGasNode_ != null) ? highestGasNode_.DamageOverTime : 0));

      // Reached only on the frame health first drops to the low threshold. A cow whose last played
      // clip was Swim dies outright; any other cow faints.
      if (HealthIsLow)
      {
        if (prevAnim_ == AnimState.Swim)
        {
          Health = 0;
        }
        else
        {
          currAnim_ = AnimState.Faint;
        }
      }
    }

    if (IsDead)
    {
      Kill();
    }

    prevHealth_ = Health;
  }

  private void AnimUpdate()
  {
    if (currAnim_ == AnimState.PENDING)
      return;

    // Nothing is replayed while the requested state equals the last one played.
    if (currAnim_ == prevAnim_)
    {
      return;
    }

    switch (currAnim_)
    {
      case AnimState.Idle:
        animator_.Play(AnimationClips.IdleClip.name);
        break;
      case AnimState.Run:
        animator_.Play(AnimationClips.RunClip.name);
        break;
      case AnimState.Swim:
        animator_.Play(AnimationClips.SwimClip.name);
        break;
      case AnimState.Faint:
        animator_.Play(AnimationClips.FaintClip.name);
        break;
    }

    prevAnim_ = currAnim_;
    currAnim_ = AnimState.PENDING;
  }

  private void GasCollisionUpdate()
  {
    if (gasNodeList_.Count <= 0)
      return;

    foreach (GasNodeLogic gasNode in gasNodeList_)
    {
      bool doesCollide = GameData.RadiusScan(transform.position, gasNode.transform.position, gasNode.Radius);

      //the gas is removed if it doesn't collide anymore
      if (!doesCollide)
      {
        //if the node is the highest node, highest node is over
        if (gasNode == highestGasNode_)
          highestGasNode_ = null;
        //bye
        gasRemoveList_.Add(gasNode);
        continue;
      }

      // Recomputes the strongest gas among nodes that still overlap; strict greater-than keeps the
      // current node on ties.
      highestGasNode_ = (highestGasNode_ == null) ? gasNode : (gasNode.DamageOverTime > highestGasNode_.DamageOverTime) ? gasNode : highestGasNode_;
    }

    //remove all dead gas nodes
    foreach (GasNodeLogic gasNode in gasRemoveList_)
    {
      gasNodeList_.Remove(gasNode);
    }

    gasRemoveList_.Clear();
  }
}
