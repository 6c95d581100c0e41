/*
 * Drives a village leader who waits until evacuation applies to him, then alternates between
 * rescuing nearby villagers or cows and walking an A* route to the nearest evacuation point.
 * Update checks the level state, starts both nested helpers once, and gives the rescue helper
 * priority: the route helper only moves the leader while no rescue target is held. Both helpers
 * move the shared transform and request clips through ChangeAnimationState. AnimUpdate runs before
 * the helpers each frame, so a request is played on the following frame. Reaching an evacuation
 * node marks the leader saved, and a pyroclastic flow over his x position kills him.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LeaderLogic : MonoBehaviour
{

    [Serializable]
    public class AnimationClipsParam
    {
        public AnimationClip Run;
        public AnimationClip Help;
        public AnimationClip Swim;
    }

    /// <summary>
    /// PENDING means no clip change is requested.
    /// </summary>
    public enum AnimState
    {
        Run, 
        Help, 
        Swim,
        PENDING,
        TOTAL
    }

    public const float SCAN_RADIUS = 1.5f;
    private const float LEADER_SPEED = 1.5f;

    public AnimationClipsParam AnimationClips;
    public bool IsSaved;
    public bool IsDead;

    /// <summary>
    /// Reads prevAnim_, the clip actually playing, not the pending request, so it turns true only
    /// after AnimUpdate has started the swim clip.
    /// </summary>
    public bool IsSwimming { get { return prevAnim_ == AnimState.Swim; } }



    private Animator animator_;
    /// <summary>
    /// prevAnim_ is the clip last played; currAnim_ is a one-shot request that is reset to PENDING
    /// once played.
    /// </summary>
    private AnimState prevAnim_ = AnimState.PENDING;
    private AnimState currAnim_ = AnimState.PENDING;
    /// <summary>
    /// Latches the first evacuating frame so the route and the first scan are started only once.
    /// </summary>
    private bool prevShouldEvac_;

    private InterpolationParam astarAlgo_ = new InterpolationParam();
    private LeaderRescueParam rescueAlgo_ = new LeaderRescueParam();

    private Vector3 prevPos_;

    /// <summary>
    /// Recomputes the route from the current position; the rescue helper calls it when no more
    /// targets remain.
    /// </summary>
    public void Evacuate()
    {
        astarAlgo_.Evacuate();
    }

    public void ChangeAnimationState(AnimState state)
    {
        currAnim_ = state;
    }

    public void Kill()
    {
        // IsDead also makes Update return at once if the object is enabled again.
        IsDead = true;
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        animator_ = GetComponent<Animator>();
        astarAlgo_.Initialize(this);
        rescueAlgo_.Initialize(this);
        // This Help request stays pending while Update returns early; on the first evacuating
        // frame Evacuate replaces it with Run before AnimUpdate runs.
        currAnim_ = AnimState.Help;
    }

    void Update()
    {
        if (IsSaved || IsDead) return;

        // Outside a global evacuation the leader still moves if the red zone is evacuating and he
        // stands at or left of the boundary (x <= ZoneSeperation); otherwise he stays put.
        if (!MainLevelScript.Instance.ShouldEvacuate)
        {
            if (MainLevelScript.Instance.RedIsEvacuating && 
                !(transform.position.x > DisasterController.Instance.ZoneSeperation))
            {
                // the whole of red is evacing leader does it now
            }
            else
            {
                // he shall stay
                return;
            }
        }

        // Evacuate sets a route first, then Scan may replace the movement with a rescue target;
        // both request Run.
        if (!prevShouldEvac_)
        {
            prevShouldEvac_ = true;
            astarAlgo_.Evacuate();
            rescueAlgo_.Scan();
        }

        if (DisasterController.Instance.PyroclasticFlow.PyroclasticScan(transform.position.x))
        {
            Kill();
            return;
        }

        AnimUpdate();
        rescueAlgo_.Update();

        // While a target is held the route timer does not advance; when the rescue chain ends,
        // Evacuate rebuilds the route from the new position.
        if(!rescueAlgo_.VillagerExisted && !rescueAlgo_.CowExisted) 
            astarAlgo_.Update();

        // Moving right sets x scale to -1, moving left sets 1; an unchanged x keeps the facing and
        // skips updating prevPos_.
        if (prevPos_.x == transform.position.x) return;
        var scale = transform.localScale;
        scale.x = prevPos_.x < transform.position.x ? -1 : 1;
        transform.localScale = scale;

        prevPos_ = transform.position;
    }

    /// <summary>
    /// Plays a requested clip only when it differs from the one playing, using the clip's name as
    /// the Animator state, then clears the request; a repeated request stays pending but has no
    /// effect.
    /// </summary>
    private void AnimUpdate()
    {
        if (currAnim_ == AnimState.PENDING) return;

        if (currAnim_ == prevAnim_) return;

        switch (currAnim_)
        {
            case AnimState.Help:
                animator_.Play(AnimationClips.Help.name);
                break;
            case AnimState.Run:
                animator_.Play(AnimationClips.Run.name);
                break;
            case AnimState.Swim:
                animator_.Play(AnimationClips.Swim.name);
                break;
        }

        prevAnim_ = currAnim_;
        currAnim_ = AnimState.PENDING;
    }


    /// <summary>
    /// Walks the leader along an A* waypoint list one leg at a time, linearly interpolating each
    /// leg over a time derived from its length and the edge speed.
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
        private List<int> waypoints_;
        private List<int> tempWaypoints_;
        private LeaderLogic leader_;

        public ZUpdater FootUpdater;
        
        public void Initialize(LeaderLogic leader)
        {
            leader_ = leader;
            FootUpdater = leader.GetComponent<ZUpdater>();
        }

        /// <summary>
        /// Tries every evacuation point from the node closest to the leader and keeps the route
        /// with the smallest reported distance; on ties the earlier point wins. The first leg runs
        /// from the current position to that start node.
        /// </summary>
        public void Evacuate()
        {
            var nearestDist = float.MaxValue;
            float totalDist = float.MaxValue;
            startID_ = MainLevelScript.Instance.FindClosestNode(leader_.transform.position);
            int firstBlocked;
            foreach (var evacs in MainLevelScript.Instance.EvacPoints)
            {
                tempWaypoints_ = AStarAlgorithm.Instance.CalculateOptimalReal(out nearestDist, out firstBlocked,
                    startID_, evacs.Value.NodeID, false);
                if (totalDist > nearestDist)
                {
                    totalDist = nearestDist;
                    destID_ = evacs.Value.NodeID;
                    waypoints_ = tempWaypoints_;
                }
            }

            timeElapse_ = 0;
            startPos_ = leader_.transform.position;
            endPos_ = AStarAlgorithm.Instance.GetNodePosition(startID_);
            nextWaypoint_ = 0;

            startPos_.z = 0;
            endPos_.z = 0;

            // E.g. 3 units to the start node at speed 1.5 takes 2 seconds; z is zeroed first so
            // depth does not lengthen the leg.
            timeToReach_ = (startPos_ - endPos_).magnitude / LEADER_SPEED;

            leader_.ChangeAnimationState(AnimState.Run);
        }

        public void Update()
        {
            timeElapse_ += Time.deltaTime;

            // The clamp holds the position at endPos_ on the frame that overshoots, and the
            // leader's own z is kept for depth sorting.
            float step = Mathf.Clamp01(timeElapse_ / timeToReach_);
            var nextPos = OddityInterpolate.Interpolate(step, startPos_, endPos_, OddityInterpolate.Linear);
            nextPos.z = leader_.transform.position.z;
            leader_.transform.position = nextPos;

            // Arrival advances nextWaypoint_; the next leg then runs from waypoints_[n-1] to
            // waypoints_[n].
            if (timeElapse_ >= timeToReach_)
            {
                timeElapse_ = 0;
                nextWaypoint_++;
                if (nextWaypoint_ >= waypoints_.Count)
                {
                    // Only an evacuation node saves the leader; any other end node leaves him in
                    // place with the Help clip.
                    if (MainLevelScript.Instance.EvacPoints.ContainsKey(destID_))
                    {
                        leader_.IsSaved = true;
                        leader_.gameObject.SetActive(false);
                    }

                    destID_ = -1;
                    leader_.ChangeAnimationState(AnimState.Help);
                }
                else
                {
                    // Sets the ZUpdater foot height from the edge about to be walked.
                    FootUpdater.Foot.y = AStarAlgorithm.Instance.GetPathFoot(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_]);

                    startPos_ = leader_.transform.position;
                    endPos_ = AStarAlgorithm.Instance.GetNodePosition(waypoints_[nextWaypoint_]);
                    // The edge speed scales LEADER_SPEED: a 3-unit edge with path speed 2 takes 3
                    // / (1.5 * 2) = 1 second.
                    timeToReach_ = (startPos_ - endPos_).magnitude / (LEADER_SPEED *
                        AStarAlgorithm.Instance.GetPathSpeed(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_]));

                    // Water edges switch to the swim clip, which also stops rescue scans through
                    // IsSwimming.
                    if(AStarAlgorithm.Instance.GetPathType(waypoints_[nextWaypoint_ - 1], waypoints_[nextWaypoint_])
                        == AStarAlgorithm.PathType.Water)
                    {
                        leader_.ChangeAnimationState(AnimState.Swim);
                    }
                    else
                    {
                        leader_.ChangeAnimationState(AnimState.Run);
                    }
                }
            }

            //~ flip ~
            if (prevPos_.x == leader_.transform.position.x) return;
            var scale = leader_.transform.localScale;
            scale.x = prevPos_.x < leader_.transform.position.x ? -1 : 1;
            leader_.transform.localScale = scale;

            prevPos_ = leader_.transform.position;
        }
    }

    /// <summary>
    /// Gets a villager or cow target from the level, walks to just short of it, waits RESCUE_TIMER
    /// seconds, then cures around the leader and looks for the next target.
    /// </summary>
    private class LeaderRescueParam
    {
        private const float SCAN_INTERVAL = 0.5f;
        private const float RESCUE_TIMER = 0.7f;

        private float scanElaspe_;
        private float timeElapse_;
        private float timeToReach_;
        private LeaderLogic leader_;
        private VillagerLogic targetVillager_;
        private CowLogic targetCow_;
        private Vector3 startPos_;
        private Vector3 endPos_;

        /// <summary>
        /// False while walking to the target, true while waiting out RESCUE_TIMER beside it.
        /// </summary>
        private bool isRescuing_;

        public bool VillagerExisted { get { return targetVillager_ != null; } }
        public bool CowExisted { get { return targetCow_ != null; } }

        public void Initialize(LeaderLogic leader)
        {
            leader_ = leader;
        }

        /// <summary>
        /// Asks the level for targets near the leader. When both a villager and a cow come back,
        /// the cow block runs last, so its leg is the one walked.
        /// </summary>
        public void Scan()
        {
            // wont rescue when swimming
            if (leader_.IsSwimming) return;

            isRescuing_ = false;

            MainLevelScript.Instance.LeaderLogicScan(leader_, out targetVillager_, out targetCow_);

            if (VillagerExisted)
            {
                timeElapse_ = 0;
                startPos_ = leader_.transform.position;
                var dir = (Vector2)(targetVillager_.transform.position - startPos_);
                dir.Normalize();
                var targetPos = (Vector2)targetVillager_.transform.position;
                // Stops 0.1 units short along the approach: a leader at (0,0) and a villager at
                // (2,0) give endPos_ (1.9,0) and 1.9 / 1.5 ≈ 1.27 seconds.
                endPos_ = targetPos - dir * 0.1f;
                startPos_.z = endPos_.z = 0;

                timeToReach_ = (startPos_ - endPos_).magnitude / LEADER_SPEED;

                leader_.ChangeAnimationState(AnimState.Run);
            }

            if (CowExisted)
            {
                timeElapse_ = 0;
                startPos_ = leader_.transform.position;
                var dir = (Vector2)(targetCow_.transform.position - startPos_);
                dir.Normalize();
                var targetPos = (Vector2)targetCow_.transform.position;
                endPos_ = targetPos - dir * 0.1f;
                startPos_.z = endPos_.z = 0;

                timeToReach_ = (startPos_ - endPos_).magnitude / LEADER_SPEED;

                leader_.ChangeAnimationState(AnimState.Run);
            }
        }

        /// <summary>
        /// Runs in three phases: with no target it counts toward a rescan, then it walks to the
        /// target, then it waits beside it before curing.
        /// </summary>
        public void Update()
        {
            if (!VillagerExisted && !CowExisted)
            {
                scanElaspe_ += Time.deltaTime;
                if(scanElaspe_ >= SCAN_INTERVAL)
                {
                    Scan();
                }
            }
            else if (!isRescuing_)
            {
                timeElapse_ += Time.deltaTime;

                float step = Mathf.Clamp01(timeElapse_ / timeToReach_);
                var nextPos = OddityInterpolate.Interpolate(step, startPos_, endPos_, OddityInterpolate.Linear);
                nextPos.z = leader_.transform.position.z;
                leader_.transform.position = nextPos;

                if (timeElapse_ >= timeToReach_)
                {
                    timeElapse_ = 0;
                    leader_.ChangeAnimationState(AnimState.Help);
                    isRescuing_ = true;
                }
            }
            else
            {
                timeElapse_ += Time.deltaTime;
                if (timeElapse_ >= RESCUE_TIMER)
                {
                    // Cures at the leader's position and rescans; if nothing is found, the leader
                    // rebuilds his evacuation route.
                    MainLevelScript.Instance.LeaderCure(leader_.transform.position);
                    Scan(); // scan for the next target to be rescued


                    if (!VillagerExisted && !CowExisted)
                    {
                        leader_.Evacuate();
                    }
                }
            }
        }
    }
}
