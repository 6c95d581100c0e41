/*
 * Drives a paramedic unit that walks to nearby villagers to aid them and otherwise follows an A*
 * route to the cheapest evacuation point, where it is marked saved and deactivated. Two nested
 * helpers hold the movement state: the path follower (astarAlgo_) and the rescue routine
 * (rescueAlgo_). Each frame the rescue routine runs first, and the path follower advances only
 * while no villager is targeted. When a rescue ends and no other villager is found, Evacuate
 * re-plans the route from the current position. Animation requests are queued through
 * ChangeAnimationState and played by AnimUpdate on the next frame.
 */
using UnityEngine;

public class ParamedicLogic : MonoBehaviour
{
    public const float SCAN_RADIUS = 1.5f;
    /// <summary>
    /// Base travel speed in world units per second; path legs multiply it by the edge speed from
    /// AStarAlgorithm.
    /// </summary>
    private const float PARAMEDIC_SPEED = 1.5f;

    /// <summary>
    /// Clips are played by name through Animator.Play, so the Animator needs a state named after
    /// each clip.
    /// </summary>
    [System.Serializable]
    public class AnimationClipsParam
    {
        public AnimationClip Run;
        public AnimationClip Help;
        public AnimationClip Sit;
        public AnimationClip Stand;
        public AnimationClip Swim;
    }

    public AnimationClipsParam AnimationClips;

    public bool IsSaved;
    public bool IsDead;

    // Animation related
    public enum AnimState { Run, Help, Sit, Stand, Swim, PENDING, TOTAL }
    
    private Animator animator_;
    /// <summary>
    /// The clip last actually played; IsSwimming reads this, not the pending request.
    /// </summary>
    private AnimState prevAnim_ = AnimState.PENDING;
    /// <summary>
    /// The pending request set by ChangeAnimationState, or PENDING when there is none.
    /// </summary>
    private AnimState currAnim_ = AnimState.PENDING;

    public bool IsSwimming { get { return prevAnim_ == AnimState.Swim; } }  

    /// <summary>
    /// Follows a waypoint list one leg at a time by linear interpolation, with each leg's duration
    /// set from its flat distance and speed, so movement is time-based rather than per-frame.
    /// </summary>
    private class InterpolationParam
    {
        private float timeElapse_;
        private float timeToReach_;
        private Vector3 startPos_;
        private Vector3 endPos_;
        private Vector3 prevPos_;
        private int startID_;
        private int destID_;
        private int nextWaypoint_;
        private System.Collections.Generic.List<int> waypoints_;
        private System.Collections.Generic.List<int> tempWaypoints_;
        private ParamedicLogic paramedic_;

        public ZUpdater FootUpdater;

        public void Evacuate(ParamedicLogic paramedic)
        {
            FootUpdater = paramedic.GetComponent<ZUpdater>();

            paramedic_ = paramedic;
            float optimalDistance = float.MaxValue;
            float distance = float.MaxValue;
            int firstBlocked;
            // The route begins at the graph node nearest the paramedic, and the first leg walks
            // from the exact position onto that node.
            startID_ = MainLevelScript.Instance.FindClosestNode(paramedic.transform.position);
            // Keeps the evacuation point with the smallest path cost; the strict comparison keeps
            // the earlier point on ties.
            foreach (var nodes in MainLevelScript.Instance.EvacPoints)
            {
                tempWaypoints_ = AStarAlgorithm.Instance.CalculateOptimalReal(out optimalDistance, out firstBlocked,
                                                                              startID_, nodes.Value.NodeID, false);
                if (distance > optimalDistance)
                {
                    distance = optimalDistance;
                    destID_ = nodes.Value.NodeID;
                    waypoints_ = tempWaypoints_;
                }
            }

            timeElapse_ = 0;
            startPos_ = paramedic_.transform.position;
            endPos_ = AStarAlgorithm.Instance.GetNodePosition(startID_);
            // Starting at 0 makes the first leg end at the start node; later legs treat
            // waypoints_[nextWaypoint_ - 1] as the node just left.
            nextWaypoint_ = 0;

            // Depth is zeroed so a z difference does not lengthen the leg; Update keeps the
            // transform's own z.
            startPos_.z = endPos_.z = 0; // reset the Z

            // Example: a start node 3 units away gives 3 / 1.5 = 2 seconds.
            timeToReach_ = (startPos_ - endPos_).magnitude / ParamedicLogic.PARAMEDIC_SPEED;

            paramedic_.ChangeAnimationState(ParamedicLogic.AnimState.Run);
        }

        public void Update()
        {
            timeElapse_ += Time.deltaTime;
            // Clamp01 stops the position overshooting endPos_ on a long frame.
            float t = Mathf.Clamp01(timeElapse_ / timeToReach_);
            Vector3 result = OddityInterpolate.Interpolate(t, startPos_, endPos_, OddityInterpolate.Linear);
            result.z = paramedic_.transform.position.z;
            paramedic_.transform.position = result;

            if (timeElapse_ >= timeToReach_)
            {
                timeElapse_ = 0;
                nextWaypoint_++;

                // Past the last waypoint the unit is saved only if the final node is an evacuation
                // point; destID_ is then set to -1 and a Sit is requested.
                if (nextWaypoint_ >= waypoints_.Count)
                {
                    if (MainLevelScript.Instance.EvacPoints.ContainsKey(destID_))
                    {
                        paramedic_.IsSaved = true;
                        paramedic_.gameObject.SetActive(false);
                    }

                    destID_ = -1;
                    paramedic_.ChangeAnimationState(ParamedicLogic.AnimState.Sit);
                }
                else
                {
                    // This updates the height of the foot
                    FootUpdater.Foot.y = AStarAlgorithm.Instance.GetPathFoot(waypoints_[nextWaypoint_ - 1],
                                                                             waypoints_[nextWaypoint_]);

                    // Prepares interpolate values
                    startPos_ = paramedic_.transform.position;
                    endPos_ = AStarAlgorithm.Instance.GetNodePosition(waypoints_[nextWaypoint_]);
                    // Example: a 3-unit leg on an edge of speed 2 takes 3 / (1.5 * 2) = 1 second.
                    timeToReach_ = (startPos_ - endPos_).magnitude / (ParamedicLogic.PARAMEDIC_SPEED * AStarAlgorithm.Instance.GetPathSpeed(
                                       waypoints_[nextWaypoint_ - 1],
                                       waypoints_[nextWaypoint_]
                                   ));

                    // Changes animation to swim?
                    if (AStarAlgorithm.Instance.GetPathType(
                    waypoints_[nextWaypoint_ - 1],
                    waypoints_[nextWaypoint_]) == AStarAlgorithm.PathType.Water)
                        paramedic_.ChangeAnimationState(ParamedicLogic.AnimState.Swim);
                    else
                        paramedic_.ChangeAnimationState(ParamedicLogic.AnimState.Run);
                }
            }

            // Facing changes only when x moved: moving right sets scale x to -1 and moving left
            // sets 1, and prevPos_ updates only then.
            if (prevPos_.x == paramedic_.transform.position.x)
                return;

            Vector3 localScale = paramedic_.transform.localScale;
            localScale.x = (prevPos_.x < paramedic_.transform.position.x) ? -1 : 1;
            paramedic_.transform.localScale = localScale;
            prevPos_ = paramedic_.transform.position;
        }
    }
    private InterpolationParam astarAlgo_ = new InterpolationParam();

    /// <summary>
    /// Walks to a target villager, waits RESCUE_TIMER seconds beside it, calls ParamedicAid and
    /// looks for another; with no target it rescans every SCAN_INTERVAL seconds.
    /// </summary>
    private class ParamedicRescueParam
    {
        private const float SCAN_INTERVAL = 0.5f;
        private const float RESCUE_TIMER = 0.5f;

        private float scanElaspe_;

        private float timeElapse_;
        private float timeToReach_;
        private ParamedicLogic paramedic_;
        private VillagerLogic targetVillager_;
        private Vector3 startPos_;
        private Vector3 endPos_;
        private Vector3 prevPos_;
        private bool isRescuing_;

        public bool VillagerExisted { get { return targetVillager_ != null; }}

        public void Initialize(ParamedicLogic paramedic)
        {
            paramedic_ = paramedic;
            Scan();
        }

        private void Scan()
        {
            // While swimming no scan runs, and the current target, if any, is kept.
            if (paramedic_.IsSwimming)
                return;

            isRescuing_ = false;
            // A null result leaves the routine in its scanning phase and lets the path follower
            // run.
            MainLevelScript.Instance.ParamedicScan(paramedic_, out targetVillager_);
            if (VillagerExisted)
            {
                timeElapse_ = 0;
                startPos_ = paramedic_.transform.position;

                // resets parameters
                var dir = (Vector2)(targetVillager_.transform.position - startPos_);
                dir.Normalize();
                var targetPos = (Vector2)targetVillager_.transform.position;

                // updates parameters
                endPos_ = targetPos - dir * 0.1f;
                startPos_.z = endPos_.z = 0;
                timeToReach_ = (startPos_ - endPos_).magnitude / ParamedicLogic.PARAMEDIC_SPEED;

                paramedic_.ChangeAnimationState(ParamedicLogic.AnimState.Run);
            }
        }

        public void Update()
        {
            if (targetVillager_ == null)
            {
                scanElaspe_ += Time.deltaTime;
                if (scanElaspe_ >= SCAN_INTERVAL)
                {
                    scanElaspe_ = 0;
                    Scan();
                }
                return;
            }

            if (!isRescuing_)
            {
                timeElapse_ += Time.deltaTime;
                float t = Mathf.Clamp01(timeElapse_ / timeToReach_);
                Vector3 result = OddityInterpolate.Interpolate(t, startPos_, endPos_, OddityInterpolate.Linear);
                result.z = paramedic_.transform.position.z;
                paramedic_.transform.position = result;

                // Arrival switches to the rescue phase; ChangeAnimationState turns this Sit into
                // Help when Help is pending.
                if (timeElapse_ >= timeToReach_)
                {
                    timeElapse_ = 0;
                    paramedic_.ChangeAnimationState(ParamedicLogic.AnimState.Sit);
                    isRescuing_ = true;
                }

                if (prevPos_.x == paramedic_.transform.position.x)
                    return;

                Vector3 localScale = paramedic_.transform.localScale;
                localScale.x = (prevPos_.x < paramedic_.transform.position.x) ? -1 : 1;
                paramedic_.transform.localScale = localScale;
                prevPos_ = paramedic_.transform.position;
            }
            else
            {
                timeElapse_ += Time.deltaTime;
                // After the wait, Scan resets timeElapse_ only when it finds a new villager;
                // otherwise the null target sends Update back to scanning and Evacuate re-plans
                // from here.
                if (timeElapse_ >= RESCUE_TIMER)
                {
                    targetVillager_.ParamedicAid();
                    Scan();
                    if (!VillagerExisted)
                        paramedic_.Evacuate();
                }
            }
            
        }
    }
    private ParamedicRescueParam rescueAlgo_ = new ParamedicRescueParam();
    

    /// <summary>
    /// Replaces any route in progress with one planned from the current position.
    /// </summary>
    public void Evacuate()
    {
        astarAlgo_.Evacuate(this);
    }

    /// <summary>
    /// Records a request only, played by AnimUpdate on the next frame. A Stand request does not
    /// replace a pending Run, nor a Sit a pending Help; any other request overwrites the pending
    /// one.
    /// </summary>
    public void ChangeAnimationState(AnimState state)
    {
        if (state == AnimState.Stand && currAnim_ == AnimState.Run)
            state = AnimState.Run;
        if (state == AnimState.Sit && currAnim_ == AnimState.Help)
            state = AnimState.Help;

        currAnim_ = state;
    }

    public void Kill()
    {
        IsDead = true;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The route is planned before the first scan, so both helpers need MainLevelScript and
    /// AStarAlgorithm ready at this point.
    /// </summary>
    private void Awake()
    {
        animator_ = GetComponent<Animator>();

        astarAlgo_.Evacuate(this);
        rescueAlgo_.Initialize(this);
    }

    private void Update()
    {
        if (IsSaved || IsDead)
            return;

        // to check for pyroclastic
        if (DisasterController.Instance.PyroclasticFlow.PyroclasticScan(transform.position.x))
        {
            Kill();
            return;
        }
        
        // Runs before the helpers, so requests they make this frame are played next frame.
        AnimUpdate();
        rescueAlgo_.Update();

        // While a villager is targeted, the path follower is frozen with its timers untouched.
        if (!rescueAlgo_.VillagerExisted)
            astarAlgo_.Update();
    }

    private void AnimUpdate()
    {
        if (currAnim_ == AnimState.PENDING)
            return;

        // A request equal to the clip already playing does not restart it.
        if (currAnim_ == prevAnim_)
            return;

        switch (currAnim_)
        {
            case AnimState.Help:     animator_.Play(AnimationClips.Help.name); break;
            case AnimState.Run:      animator_.Play(AnimationClips.Run.name); break;
            case AnimState.Sit:      animator_.Play(AnimationClips.Sit.name); break;
            case AnimState.Stand:    animator_.Play(AnimationClips.Stand.name); break;
            case AnimState.Swim:     animator_.Play(AnimationClips.Swim.name); break;
        }

        prevAnim_ = currAnim_;
        currAnim_ = AnimState.PENDING;
    }
}
