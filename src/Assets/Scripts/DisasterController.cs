/*
 * Runs a level's timed volcanic hazards from a JSON file: Load reads the level settings, node
 * tables and hazard sequences, and Update then advances one shared elapsed time each game frame.
 * Rocks, ash, rain, sirens and the observatory level fire when that time passes values from the
 * file. A phase switch moves from pre-eruption to post-eruption to the pyroclastic flow that ends
 * the level. Mudflow, pyroflow and lavaflow sequences spread along node graphs: a flow segment
 * that reaches its end node asks its sequence to spawn segments out of that node, and it cuts any
 * roads it crosses from the pathfinder as it goes. New segments wait in the delayed lists until
 * LateUpdate moves them into the active sets, so no set changes while Update is enumerating it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisasterController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Every nested helper below (rocks, ash, rain, flows, nodes) reads the overlays,
    /// node dictionaries and delayed lists through it, so Awake must have run before any of them is
    /// used.
    /// </summary>
    public static DisasterController Instance;

    /// <summary>
    /// Activated by Update once the whole seconds left reach 2, outside the tutorial.
    /// </summary>
    public OddityFaderUI GSFadeOut;

    public float BurnDOT = 10f;

    //Pyrochlastic
    public PyroclasticFlowLogic PyroclasticFlow;
    
    //Crater Gas
    public CraterGasLogic CraterGasPrefab;

    /// <summary>
    /// Each running rain sequence writes its eased density into this overlay every frame.
    /// </summary>
    public RainOverlayController RainOverlay;
    /// <summary>
    /// Ash drives this overlay's active flag, its alpha (density divided by 10) and its density;
    /// IsFallingAsh reads the active state back.
    /// </summary>
    public AshOverlayController AshOverlay;

    [System.Serializable]
    public class ObservatoryColorParam
    {
        public Color Color0 = Color.green;
        public Color Color1 = Color.green;
    }

    /// <summary>
    /// One pair of colours per warning level. CurrentWarningColors indexes this list by the level
    /// last read from the deep monitor frames, so it needs an entry for every DangerLevel the level
    /// file uses, and for level 0.
    /// </summary>
    public List<ObservatoryColorParam> ObservatoryColorList = new List<ObservatoryColorParam>();

    //Falling rock
    public List<GameObject> FallingRockList = new List<GameObject>();
    /// <summary>
    /// Direction the rocks are placed along. Normalising (-0.2, 1, 0) gives about (-0.196, 0.981,
    /// 0), so each rock starts up and slightly left of its target.
    /// </summary>
    private static Vector3 ROCK_DIR = new Vector3(-0.2f, 1f, 0).normalized;

    /// <summary>
    /// Used for monitoring mudflow interpolation updates
    /// </summary>
    public HashSet<MudflowInterpolation> MudflowInterpolations = new HashSet<MudflowInterpolation>();

    /// <summary>
    /// Used for monitoring pyroflow interpolation updates
    /// </summary>
    public HashSet<PyroflowInterpolation> PyroflowInterpolations = new HashSet<PyroflowInterpolation>();

    /// <summary>
    /// Used for monitoring lavaflow interpolation updates
    /// </summary>
    public HashSet<LavaflowInterpolation> LavaflowInterpolations = new HashSet<LavaflowInterpolation>();

    /// <summary>
    /// The zone seperation line's local x position in screen space should be here
    /// </summary>
    [HideInInspector]
    public float ZoneSeperation;

    /// <summary>
    /// Segments created while Update is enumerating the active sets are parked here. LateUpdate
    /// moves them into MudflowInterpolations and clears the list, so they start moving on the next
    /// frame.
    /// </summary>
    [HideInInspector]
    public List<MudflowInterpolation> DelayedMudflowList = new List<MudflowInterpolation>();

    /// <summary>
    /// Staging list for pyroflow segments, drained in LateUpdate the same way.
    /// </summary>
    public List<PyroflowInterpolation> DelayedPyroflowList = new List<PyroflowInterpolation>();

    /// <summary>
    /// Staging list for lavaflow segments, drained in LateUpdate the same way.
    /// </summary>
    public List<LavaflowInterpolation> DelayedLavaflowList = new List<LavaflowInterpolation>();

    public List<GameObject> AshPrefabs = new List<GameObject>();
    /// <summary>
    /// Load instantiates one random pick from this list for each AshPiles entry.
    /// </summary>
    public List<GameObject> GroundAshPrefabs = new List<GameObject>();

    #region Monka S Moment

    /// <summary>
    /// Plays one jukebox track a single time, StartTime seconds after it first starts being
    /// updated. Until Load swaps in TimeUpdate, Update calls the empty delegate and does nothing,
    /// so a level without a MonkaSMoment entry never plays the track.
    /// </summary>
    public class MonkaSParam
    {
        public float StartTime;
        public int TrackIndex;

        /// <summary>
        /// Advanced only by its own Time.deltaTime, so frames on which the controller returns early
        /// (tutorial, non-game state) add nothing.
        /// </summary>
        private float currentTime_;
        private OddityDelegate.VoidFn updateFn_ = new OddityDelegate.VoidFn(OddityDelegate.EmptyVoidFn);

        public void Load(JSONObject jsonObj)
        {
            StartTime = jsonObj["StartTime"].f;
            TrackIndex = jsonObj["TrackIndex"].AsInt;

            updateFn_ = new OddityDelegate.VoidFn(TimeUpdate);
        }

        /// <summary>
        /// Called by the controller on each game frame outside the tutorial.
        /// </summary>
        public void Update()
        {
            updateFn_();
        }

        void TimeUpdate()
        {
            currentTime_ += Time.deltaTime;
            if (currentTime_ >= StartTime)
            {
                OddityJukebox.Instance.PlayTrack(TrackIndex);
                // Swapping back to the empty function makes the track fire once; after that, each
                // Update costs a single empty delegate call.
                updateFn_ = new OddityDelegate.VoidFn(OddityDelegate.EmptyVoidFn);
            }
        }
    }
    #endregion

    /// <summary>
    /// Should always set to MaxValue after triggering the 
    /// rocks for sequential optimization
    /// </summary>
    class RockSequenceParam
    {
        /// <summary>
        /// Rocks still waiting to fall. Each rock is removed once spawned, so the set empties as
        /// the sequence plays out. Items are held by reference, so two rocks with identical values
        /// stay separate.
        /// </summary>
        public HashSet<RockParam> RockSet = new HashSet<RockParam>();
        /// <summary>
        /// Earliest FallTime among the rocks still in RockSet. It is cached so that Update can skip
        /// the loop on every frame before that time.
        /// </summary>
        private float firstRockTime_;

        /// <summary>
        /// Call after RockSet is filled. If this is skipped, firstRockTime_ is 0, and the first
        /// Update walks the set and builds the minimum itself.
        /// </summary>
        public void Initialize()
        {
            firstRockTime_ = float.MaxValue;
            foreach(var rp in RockSet)
            {
                // Keeps the smaller of the running minimum and this rock's FallTime. With an empty
                // set the result stays float.MaxValue, so Update never fires.
                firstRockTime_ = firstRockTime_ < rp.FallTime ?
                    firstRockTime_ : rp.FallTime;
            }
        }

        /// <summary>
        /// timeElaspe is the controller's elapsed level time. Once it passes the cached minimum,
        /// every rock due by then spawns in this one call, and the minimum is rebuilt from the
        /// rocks that remain.
        /// </summary>
        public void Update(float timeElaspe)
        {
            if(RockSet.Count <= 0)
            {
                return;
            }

            if(timeElaspe >= firstRockTime_)
            {
                // Reset before the loop so the else branch below can rebuild the minimum from the
                // rocks that are not yet due.
                firstRockTime_ = float.MaxValue;
                // Spawned rocks are collected and removed after the loop, because removing from a
                // HashSet while enumerating it throws.
                HashSet<RockParam> removeList = new HashSet<RockParam>();

                foreach(var rp in RockSet)
                {
                    if(timeElaspe >= rp.FallTime)
                    {
                        // Picks a random prefab from FallingRockList. The int Random.Range
                        // excludes the upper bound, so every index of a non-empty list can be
                        // chosen.
                        GameObject rock = Instantiate(DisasterController.Instance.FallingRockList[Random.Range(0, DisasterController.Instance.FallingRockList.Count)]);
                        // Offsets the rock along ROCK_DIR from its target. For a target at (2, 3),
                        // 15 / 0.981 - 3 ≈ 12.30, and 12.30 × (-0.196, 0.981) ≈ (-2.41, 12.06), so
                        // the rock appears at about (-0.41, 15.06, 0).
                        rock.transform.position = new Vector3(rp.Position.x, rp.Position.y, 0f) + ROCK_DIR * (15f / ROCK_DIR.y - rp.Position.y);
                        // Only X and Y scale come from the file; Z is fixed at 1.
                        rock.transform.localScale = new Vector3(rp.Scale.x, rp.Scale.y, 1f);
                        var fsInstance = rock.GetComponent<FallingRockScript>();
                        // The rock script receives the target position, not the spawn position,
                        // together with the radius and the screen-shake settings from the file.
                        fsInstance.Initialize(rp.Position, rp.Radius, rp.BoulderMagnitude, rp.BoulderShakeDuration);
                        removeList.Add(rp);
                    }
                    else
                    {
                        firstRockTime_ = firstRockTime_ < rp.FallTime ?
                    firstRockTime_ : rp.FallTime;
                    }
                }

                foreach(var rp in removeList)
                {
                    RockSet.Remove(rp);
                }
            }
        } 
    }

    /// <summary>
    /// One rock of the chosen RockSequences entry. FallTime is the elapsed level time at which the
    /// rock is spawned.
    /// </summary>
    class RockParam
    {
        public Vector2 Position;
        public Vector2 Scale;
        public float Radius;
        public float FallTime;
        public float BoulderMagnitude;
        public float BoulderShakeDuration;

        public RockParam() { }
        public RockParam(Vector2 pos, Vector2 scale, float radius, float fallTime, float boulderMagnitude, float boulderShakeDuration)
        {
            Position = pos;
            Scale = scale;
            Radius = radius;
            FallTime = fallTime;
            BoulderMagnitude = boulderMagnitude;
            BoulderShakeDuration = boulderShakeDuration;
        }
    }

    class GasParam
    {
        public float PositionY;
        public bool IsCreated;
        public float StartTime = -1f;
        public float TravelDistance = 50f;
        public float TravelSpeed = 0.5f;
        public float Radius = 10f;
    }

    #region Ash params
    /// <summary>
    /// One ashfall window. After StartTime, density and villager damage ease through sorted
    /// keyframes spread over Duration, and the ash overlay follows the density.
    /// </summary>
    class AshParam
    {
        /// <summary>
        /// One keyframe. InterpolateValue is its place in the 0–1 progress through Duration. The
        /// type is also its own comparer, which Load uses to sort the keyframes by that place.
        /// </summary>
        public class DensityParam : IComparer<DensityParam>
        {
            public float InterpolateValue;
            public float Density;
            /// <summary>
            /// Overwritten by Load, which reads VillagerDOT from every keyframe.
            /// </summary>
            public float VillagerDOT = 0.7f;
            public int Compare(DensityParam lhs, DensityParam rhs)
            {
                return lhs.InterpolateValue.CompareTo(rhs.InterpolateValue);
            }
        }

        public float StartTime;
        public float Duration;
        /// <summary>
        /// Elapsed level time at which UpdateAshTime calls SpawnAshes. Load sets it to StartTime +
        /// 10 only when StartTime is positive; otherwise it stays 0.
        /// </summary>
        public float AshSpawnTime;

        /// <summary>
        /// The ash keeps its own timer, advanced only by Update. It therefore counts from the first
        /// call rather than reading the controller's clock.
        /// </summary>
        private float timeElapse_;
        /// <summary>
        /// StartTime + Duration, set in Load. Before Load it is 0, so IsEnded is already true.
        /// </summary>
        private float endTime_;

        private float currDensity_;
        private float currDOT_;

        /// <summary>
        /// Indices of the two keyframes currently being eased between. They move forward by at most
        /// one segment per frame.
        /// </summary>
        private int densityIndex_ = 0;
        private int nextDensityIndex_ = 1;
        /// <summary>
        /// Width of the current keyframe segment in progress units. It turns overall progress into
        /// 0–1 progress within the segment.
        /// </summary>
        private float currSnip_;

        /// <summary>
        /// Makes the start sound and the ambient play only on the first frame past StartTime.
        /// </summary>
        private bool firstFrameStart = false;

        public List<DensityParam> DensityList = new List<DensityParam>();

        public bool IsEnded
        {
            get
            {
                return timeElapse_ >= endTime_;
            }
        }

        public float CurrentDOT
        {
            get
            {
                return currDOT_;
            }
        }

        public float CurrentDensity
        {
            get
            {
                return currDensity_;
            }
        }

        public void Update()
        {
            // After the window, each call writes zero density and zero alpha. The overlay's active
            // flag keeps whatever the last running frame set.
            if (IsEnded)
            {
                currDensity_ = 0;
                DisasterController.Instance.AshOverlay.SetAlpha(currDensity_ / 10f);
                DisasterController.Instance.AshOverlay.SetDensity(currDensity_);
                return;
            }

            timeElapse_ += Time.deltaTime;
            if (timeElapse_ >= StartTime)
            {
                if(!firstFrameStart)
                {
                    firstFrameStart = true;
                    SoundEmitter.Instance.PlaySound("Hazards/AshCloudStart");
                    SoundEmitter.Instance.PlayAmbient("AshCloud", Duration);
                }

                // Computes overall progress through the window, then progress within the segment.
                // With StartTime 20, Duration 100 and keyframes at 0 and 0.5, at 45 s newIntp =
                // 0.25 and intp = (0.25 - 0) / 0.5 = 0.5.
                var newIntp = Mathf.Clamp01((timeElapse_ - StartTime) / Duration);
                var intp = Mathf.Clamp01((newIntp - DensityList[densityIndex_].InterpolateValue) / currSnip_);

                // Density and DOT use the same eased factor, so they move between keyframes
                // together.
                currDensity_ = OddityInterpolate.Interpolate(intp,
                DensityList[densityIndex_].Density, DensityList[nextDensityIndex_].Density,
                OddityInterpolate.EaseSquareInOut);
                
                currDOT_ = OddityInterpolate.Interpolate(intp,
                DensityList[densityIndex_].VillagerDOT, DensityList[nextDensityIndex_].VillagerDOT,
                OddityInterpolate.EaseSquareInOut);

                // The overlay is shown only while density is above zero. A density of 10 maps to
                // alpha 1, and a density of 5 maps to 0.5.
                DisasterController.Instance.AshOverlay.gameObject.SetActive(currDensity_ > 0f);
                DisasterController.Instance.AshOverlay.SetAlpha(currDensity_ / 10f);
                DisasterController.Instance.AshOverlay.SetDensity(currDensity_);

                // Steps to the next segment once this one is finished and a later keyframe exists,
                // at most one step per frame. The last segment holds its final density until the
                // window ends.
                if (intp >= 1f && !IsEnded && nextDensityIndex_ < DensityList.Count - 1)
                {
                    densityIndex_ = nextDensityIndex_;
                    nextDensityIndex_++;
                    currSnip_ = DensityList[nextDensityIndex_].InterpolateValue - DensityList[densityIndex_].InterpolateValue;
                }
            }
        }

        /// <summary>
        /// Reads the timing and keyframes, then prepares the first segment. The keyframes are
        /// sorted here, so the file may list them in any order.
        /// </summary>
        public void Load(JSONObject jsonData)
        {
            StartTime = jsonData["StartTime"].f;
            Duration = jsonData["Duration"].f;
            // Fixes the end of the window. IsEnded compares the ash's own timer against this
            // value.
            endTime_ = StartTime + Duration;

            var densityJson= jsonData["DensityList"];
            for (int i = 0; i < densityJson.Count; i++)
            {
                DensityParam dp = new DensityParam();
                dp.InterpolateValue = densityJson[i]["InterpolateValue"].f;
                dp.Density = densityJson[i]["Density"].f;
                dp.VillagerDOT = densityJson[i]["VillagerDOT"].f;
                DensityList.Add(dp);
            }

            // Ground ash spawns 10 s after the fall starts. A StartTime of 0 or less leaves
            // AshSpawnTime at 0.
            if(StartTime > 0)
            {
                AshSpawnTime = StartTime + 10f;
            }

            // With one keyframe, both indices point at it and the segment width is 1, so the
            // density stays at that keyframe's value for the whole window.
            if(DensityList.Count == 1)
            {
                nextDensityIndex_ = 0;
                currSnip_ = 1f;
            }
            else
            {
                System.Collections.Generic.IComparer<DensityParam> pc = new DensityParam();
                DensityList.Sort(pc);
                // Width of the first segment after sorting; keyframes at 0 and 0.5, for example,
                // give 0.5.
                currSnip_ = DensityList[nextDensityIndex_].InterpolateValue - DensityList[densityIndex_].InterpolateValue;
            }
        }
    }

    /// <summary>
    /// Always constructed. Load fills it from the Ashfall entry, and UpdateAshTime updates it only
    /// when its StartTime is not negative.
    /// </summary>
    AshParam ashProp_ = new AshParam();
#endregion


    #region Siren/Deep monitor
    /// <summary>
    /// One siren event. Once elapsed time reaches StartTime, IsSevere chooses SoundDanger over
    /// SoundWarn.
    /// </summary>
    class SirenTimerParam
    {
        public bool IsSevere;
        public float StartTime;
    }

    [System.Serializable]
    public class WarningLevelParam
    {
        /// <summary>
        /// Read from the file's DangerLevel field and used as an index into ObservatoryColorList.
        /// </summary>
        public int WarningLevel;
        public float StartTime;
    }

    /// <summary>
    /// Pending siren events. They are kept in a HashSet, so UpdateWarnings checks all of them each
    /// frame rather than in file order.
    /// </summary>
    HashSet<SirenTimerParam> earlyWarnFrames_ = new HashSet<SirenTimerParam>();
    /// <summary>
    /// Pending observatory levels, consumed from the front one per frame. They take effect in file
    /// order, so an entry with an earlier StartTime that is listed later waits behind the entries
    /// before it.
    /// </summary>
    List<WarningLevelParam> deepMonitorFrames_ = new List<WarningLevelParam>();

    #endregion

    #region Laharflow
    /// <summary>
    /// A mudflow graph node. It holds its position, a renderer created in Load, whether a flow has
    /// passed on from it, and an optional dam.
    /// </summary>
    public class DisasterNode
    {
        public Vector2 Position;
        /// <summary>
        /// Set by MudflowSequenceParam.CreateInterpolation when a flow passes on from this node.
        /// After that, no dam can be built here.
        /// </summary>
        public bool IsTriggered;
        public SpriteRenderer Renderer;

        private GameObject saboDam_;

        public bool HasDam
        {
            get
            {
                return saboDam_ != null;
            }
        }

        /// <summary>
        /// Builds a dam only on a node that has no dam, is not triggered, and whose position
        /// GameData.RadiusScan accepts for the point pt. Returns whether it built one.
        /// </summary>
        public bool BuildSaboDam(Vector2 pt)
        {
            if(saboDam_ != null || IsTriggered)
            {
                return false;
            }
            if (GameData.RadiusScan(pt, Position))
            {
                saboDam_ = Instantiate(MainLevelScript.Instance.ToolPrefabs.SaboDamPrefab);
                saboDam_.transform.position = Position;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the same checks as BuildSaboDam without building, so a caller can test a point
        /// first.
        /// </summary>
        public bool ScanSaboDam(Vector2 pt)
        {
            if (saboDam_ != null || IsTriggered)
            {
                return false;
            }
            return GameData.RadiusScan(pt, Position);
        }

        /// <summary>
        /// Renderer is assigned in Load when the node is created from DisasterNodeTable.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            var color = Renderer.color;
            color.a = alpha;
            Renderer.color = color;
        }
    }
    /// <summary>
    /// Keyed by node ID from DisasterNodeTable. Load fills it before loading the mudflow sequences,
    /// because they look up node positions by ID.
    /// </summary>
    public Dictionary<int, DisasterNode> DisasterNodeDictionary = new Dictionary<int, DisasterNode>();

    /// <summary>
    /// One mudflow segment between two nodes. It grows from the start node to the end node over ETA
    /// seconds and removes crossed roads as it passes them. It then starts the next segments from
    /// the end node, holds for the sequence duration and retreats. Every 0.3 s it reports its
    /// covered stretch to MudFlowCheck.
    /// </summary>
    public class MudflowInterpolation
    {
        enum State
        {
            Start,
            Duration,
            End,
            Stay,
            Kill,
            TOTAL
        }

        /// <summary>
        /// Seconds between hazard checks. checkInterval_ starts at 0, so the first Update checks at
        /// once.
        /// </summary>
        const float CHECK_INTV = 0.3f;

        public MudflowSequenceParam ParentSequence;

        /// <summary>
        /// ID of the end node, passed to EndInterpolation so the sequence spreads onward from
        /// there.
        /// </summary>
        public int FlowIndex;

        public Vector2 StartPosition;

        public Vector2 EndPosition;
        public float ETA;

        public GameObject Effects;

        public float InterpolationValue
        {
            get
            {
                return intp_;
            }
        }

        /// <summary>
        /// The flow's front, moving linearly from StartPosition at intp 0 to EndPosition at intp 1.
        /// After the swap in the Duration case, the same formula makes it slide from the original
        /// start back to the original end node.
        /// </summary>
        public Vector2 CurrentEndPos
        {
            get
            {
                return OddityInterpolate.Interpolate(intp_, StartPosition, EndPosition, OddityInterpolate.Linear);
            }
        }

        /// <summary>
        /// Copy of the sequence's density at creation; later dams do not change it.
        /// </summary>
        public float Density;

        float checkInterval_;

        float timeElapse_;

        float duration_;

        float intp_;
        float distance_;
        /// <summary>
        /// Particle lifetime at which the effect reaches the end node. During growth, Update scales
        /// the particle lifetime by intp up to this value.
        /// </summary>
        float endLifetime_;

        State currState_;
        string key_;
        ParticlesController pc_;

        /// <summary>
        /// Stores the endpoints, spawns and aims the effect, derives endLifetime_ from the particle
        /// speed, and derives ETA from the flow speed.
        /// </summary>
        public void Initialize(Vector2 start, Vector2 end, float speed, float duration, string key, GameObject fxPrefab)
        {
            key_ = key;
            StartPosition = start;
            EndPosition = end;
            duration_ = duration;

            var vectorDiff = EndPosition - StartPosition;
            distance_ = vectorDiff.magnitude;
            if (fxPrefab != null)
            {
                Effects = Instantiate(fxPrefab);
                Effects.transform.position = StartPosition;
                // Rotates the effect about Z so it points from start to end; a difference of (0,
                // 5), for example, gives Atan2 = 90°.
                Effects.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(vectorDiff.y, vectorDiff.x) * Mathf.Rad2Deg);
                pc_ = Effects.GetComponent<ParticlesController>();
                // A zero lifetime hides the flow until Update grows it.
                pc_.Lifetime = 0f;
            }

            currState_ = State.Start;

            // Reads the X velocity of the effect's first child particle system. Only the Constant
            // and TwoConstants modes set endLifetime_; any other mode leaves it at 0.
            var ps = pc_.transform.GetChild(0).GetComponent<ParticleSystem>();
            float velocity;
            switch (ps.velocityOverLifetime.x.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    velocity = ps.velocityOverLifetime.x.constant;
                    // Distance divided by half the particle speed: 10 units at speed 4 gives 10 /
                    // 2 = 5 s.
                    endLifetime_ = distance_ / (velocity * 0.5f);
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    velocity = ps.velocityOverLifetime.x.constantMin;
                    var maxVelocity = ps.velocityOverLifetime.x.constantMax;
                    // Uses the upper bound constantMax, halved as above.
                    endLifetime_ = distance_ / (maxVelocity * 0.5f);
                    break;
            }

            // Travel time of the front: 10 units at flow speed 2 gives 5 s.
            ETA = distance_ / speed;
        }

        public void Update()
        {
            switch (currState_)
            {
                // Growing phase. Progress and particle lifetime rise with time, and roads are cut
                // as the front passes their crossing fraction.
                case State.Start:
                    timeElapse_ += Time.deltaTime;
                    intp_ = Mathf.Clamp01(timeElapse_ / ETA);
                    pc_.Lifetime = endLifetime_ * intp_;
                    ParentSequence.UpdateIntersections(key_, intp_);
                    // On arrival, EndInterpolation spawns the end node's own outgoing segments. A
                    // negative duration sends the segment to Stay, which no case handles, so the
                    // segment stays at full length and keeps being checked.
                    if (timeElapse_ >= ETA)
                    {
                        timeElapse_ = ETA;
                        intp_ = 1f;
                        ParentSequence.EndInterpolation(FlowIndex);
                        currState_ = duration_ < 0f ? State.Stay : State.Duration;
                    }
                    break;
                // Holds at full length until the sequence duration runs out.
                case State.Duration:
                    duration_ -= Time.deltaTime;
                    if(duration_ <= 0f)
                    {
                        currState_ = State.End;
                        // Swapping the ends and restarting from ETA lets the End case run the same
                        // formula backwards. CurrentEndPos then moves from the original start to
                        // the original end, so the covered stretch shrinks toward the end node.
                        var tempPosition = EndPosition;
                        EndPosition = StartPosition;
                        StartPosition = tempPosition;
                        timeElapse_ = ETA;
                    }
                    break;
                // Retreating phase: intp falls from 1 to 0 over ETA seconds. The particle lifetime
                // is not changed here.
                case State.End:
                    timeElapse_ -= Time.deltaTime;
                    intp_ = Mathf.Clamp01(timeElapse_ / ETA);
                    if (timeElapse_ <= 0f)
                    {
                        intp_ = 0f;
                        timeElapse_ = 0f;
                        currState_ = State.Kill;
                    }
                    break;
            }

            // Only killed segments stop checking; every other state, Stay included, keeps
            // checking.
            if (currState_ != State.Kill)
            {
                // Adding CHECK_INTV instead of resetting the timer keeps the cadence. After a 0.5
                // s frame the timer is -0.5 + 0.3 = -0.2, so the next frame checks again.
                checkInterval_ -= Time.deltaTime;
                if (checkInterval_ <= 0f)
                {
                    Vector3 startP = StartPosition;
                    Vector3 endP = CurrentEndPos;
                    // Mud passes 1 in the z slot to MudFlowCheck; the lava segment puts its radius
                    // in the same slot.
                    startP.z = 1f;
                    endP.z = 1f;
                    MainLevelScript.Instance.MudFlowCheck(startP, endP);
                    checkInterval_ += CHECK_INTV;
                }
            }
        }
    }

    /// <summary>
    /// Serializable holder on the controller. It owns every mudflow sequence of the level and ticks
    /// each one every game frame.
    /// </summary>
    [System.Serializable]
    public class MudflowLogicParam
    {
        public GameObject MudFx;
        List<MudflowSequenceParam> mudSeqList_ = new List<MudflowSequenceParam>();
        public List<MudflowSequenceParam> Sequences
        {
            get
            {
                return mudSeqList_;
            }
        }

        /// <summary>
        /// A null entry, such as a missing MudflowSequences field, leaves the list empty.
        /// </summary>
        public void Load(JSONObject loadData)
        {
            if (loadData != null)
            {
                for (int i = 0; i < loadData.Count; i++)
                {
                    MudflowSequenceParam msp = new MudflowSequenceParam();
                    msp.Load(loadData[i]);
                    mudSeqList_.Add(msp);
                }
            }
        }

        /// <summary>
        /// The sequences only wait for their start time here. The segments they spawn are updated
        /// by the controller from MudflowInterpolations.
        /// </summary>
        public void Update()
        {
            foreach(var msp in mudSeqList_)
            {
                msp.Update();
            }
        }
    }

    /// <summary>
    /// One mudflow: a start node, a start time, a duration, and a directed graph of edges (start
    /// node ID to end node ID, each with an effect prefab). It spawns segments from its start node,
    /// then from each arriving segment's end node, until it runs out of edges or dams use up its
    /// density.
    /// </summary>
    public class MudflowSequenceParam
    {
        
        public class IntersectionParam
        {
            public bool IsDestroyed;
            /// <summary>
            /// Fraction of the edge length at which the road is crossed. The road is removed from
            /// the pathfinder once the segment's progress reaches this fraction.
            /// </summary>
            public float IntersectPolation;
            public PathScript PathAffected;
        }

        public class IntersectionListParam
        {
            public List<IntersectionParam> IntersectionList = new List<IntersectionParam>();
            /// <summary>
            /// Removes every road not yet destroyed whose crossing fraction is at or below intp.
            /// IsDestroyed stops a road from being removed twice.
            /// </summary>
            public void Update(float intp)
            {
                foreach(var ip in IntersectionList)
                {
                    if (ip.IsDestroyed)
                    {
                        continue;
                    }

                    if (ip.IntersectPolation <= intp)
                    {
                        AStarAlgorithm.Instance.RemovePath(ip.PathAffected.StartID, ip.PathAffected.EndID);
                        ip.IsDestroyed = true;
                    }
                }
            }
        }

        float startTime_;
        float duration_;
        float timeElapse_;
        float flowSpeed_;
        /// <summary>
        /// Node ID the sequence starts from.
        /// </summary>
        int startID_;

        bool isStarted_;

        /// <summary>
        /// Outgoing edges: start node ID maps to a dictionary from end node ID to effect prefab.
        /// </summary>
        Dictionary<int, Dictionary<int, GameObject>> pathDict_ = new Dictionary<int, Dictionary<int, GameObject>>();
        public Dictionary<int, Dictionary<int, GameObject>> Paths
        {
            get
            {
                return pathDict_;
            }
        }

        /// <summary>
        /// Road crossings per edge, keyed "start-end", which is the same string each segment
        /// carries as key_.
        /// </summary>
        Dictionary<string, IntersectionListParam> intersectionDict_ = new Dictionary<string, IntersectionListParam>();

        public float FlowSpeed
        {
            get
            {
                return flowSpeed_;
            }
        }

        /// <summary>
        /// Decremented by one for each untriggered dammed node the flow reaches. At 0 or below, the
        /// flow stops spreading.
        /// </summary>
        float density_ = 1f;

        public float Density
        {
            get
            {
                return density_;
            }
        }

        /// <summary>
        /// Needs DisasterNodeDictionary filled first, because it looks up both node positions of
        /// every edge.
        /// </summary>
        public void Load(JSONObject loadData)
        {
            startTime_ = loadData["StartTime"].f;
            duration_ = loadData["Duration"].f;
            startID_ = loadData["StartNode"].AsInt;
            if (loadData.HasField("FlowSpeed"))
            {
                flowSpeed_ = loadData["FlowSpeed"].f;
            }

            if (loadData.HasField("Density"))
            {
                density_ = loadData["Density"].f;
            }

            var path = loadData["Path"];
            for (int i = 0; i < path.Count; i++)
            {
                var startID = path[i]["Start"].AsInt;
                var endID = path[i]["End"].AsInt;
                

                if (pathDict_.ContainsKey(startID))
                {
                    // Loads each edge's effect prefab by name from Resources under Prefab/Effects.
                    // Add throws if the same start–end pair is listed twice in Path.
                    pathDict_[startID].Add(endID, Resources.Load<GameObject>("Prefab/Effects/" + path[i]["EffectsPrefab"].str));
                }
                else
                {
                    pathDict_.Add(startID, new Dictionary<int, GameObject>());
                    pathDict_[startID].Add(endID, Resources.Load<GameObject>("Prefab/Effects/" + path[i]["EffectsPrefab"].str));
                }

                List<Vector2> outIntersections;
                var disasterDict = DisasterController.Instance.DisasterNodeDictionary;
                // Asks the level for the roads crossed by the straight line between the two nodes,
                // with one intersection point per road, in matching order.
                var pathList = MainLevelScript.Instance.ScanPathIntersection(disasterDict[startID].Position, disasterDict[endID].Position,
                    out outIntersections);

                if (pathList.Count > 0)
                {
                    var nodeParam = new IntersectionListParam();
                    for (int p = 0; p < pathList.Count; p++)
                    {
                        var ip = new IntersectionParam();
                        ip.PathAffected = pathList[p];
                        var interValue = outIntersections[p] - disasterDict[startID].Position;
                        var totalValue = disasterDict[endID].Position - disasterDict[startID].Position;
                        // Nodes at (0, 0) and (10, 0) with a crossing at (4, 0) give 4 / 10 = 0.4,
                        // so that road is cut when the front is 40% along.
                        ip.IntersectPolation = interValue.magnitude / totalValue.magnitude;
                        nodeParam.IntersectionList.Add(ip);
                    }
                    // Only edges that cross a road get an entry; UpdateIntersections ignores keys
                    // it does not hold.
                    string key = string.Format("{0}-{1}", startID, endID);
                    intersectionDict_.Add(key, nodeParam);
                }
            }
        }

        /// <summary>
        /// Waits for its own timer to reach the start time, then starts once. After that, only the
        /// segments drive the flow.
        /// </summary>
        public void Update()
        {
            if (isStarted_)
            {
                return;
            }

            timeElapse_ += Time.deltaTime;
            if (timeElapse_ >= startTime_)
            {
                isStarted_ = true;
                CreateInterpolation(startID_);
            }
        }

        public void UpdateIntersections(string key, float intp)
        {
            if (intersectionDict_.ContainsKey(key))
            {
                intersectionDict_[key].Update(intp);
            }
        }

        public void EndInterpolation(int flowIndex)
        {
            CreateInterpolation(flowIndex);
        }

        /// <summary>
        /// Spawns one segment per outgoing edge of the node. The segments go to the delayed list
        /// because this runs from inside a segment's Update while the controller enumerates
        /// MudflowInterpolations.
        /// </summary>
        public void CreateInterpolation(int startIndex)
        {
            var dn = DisasterController.Instance.DisasterNodeDictionary[startIndex];
            // A dam on a node the flow has not yet passed uses up one unit of density. For
            // example, a flow with density 2 passes one dammed node with 1 left, then stops at the
            // second dammed node.
            if(dn.HasDam && !dn.IsTriggered)
            {
                density_--;
            }
            // Stopping here leaves the node untriggered. A node with no outgoing edges also ends
            // that branch.
            if (density_ <= 0f || !pathDict_.ContainsKey(startIndex))
            {
                return;
            }
            // Marking the node blocks later dams here and keeps the node from being charged again
            // if the flow reaches it a second time.
            dn.IsTriggered = true;
            var nodeDict = DisasterController.Instance.DisasterNodeDictionary;
            foreach (var kvp in pathDict_[startIndex])
            {
                var mi = new MudflowInterpolation();
                // The sounds play once per spawned segment, so a node with three edges starts them
                // three times.
                SoundEmitter.Instance.PlaySound("Hazards/LaharStart", 10);
                SoundEmitter.Instance.PlayAmbient("Lahar", duration_);
                mi.FlowIndex = kvp.Key;
                mi.ParentSequence = this;
                mi.Density = density_;
                mi.Initialize(nodeDict[startIndex].Position, nodeDict[kvp.Key].Position, flowSpeed_, duration_, 
                    string.Format("{0}-{1}", startIndex, kvp.Key), kvp.Value);
                DisasterController.Instance.DelayedMudflowList.Add(mi);
            }
        }
    }
    #endregion


    #region Pyrochlastic flow
    /// <summary>
    /// Pyroflow graph node. It holds only a position, with no dam or trigger state.
    /// </summary>
    public class PyroNode
    {
        public Vector2 Position;
    }
    /// <summary>
    /// Keyed by ID from PyroflowNodeTable. Load fills it before loading the pyroflow sequences.
    /// </summary>
    public Dictionary<int, PyroNode> PyroNodeDictionary = new Dictionary<int, PyroNode>();

    /// <summary>
    /// One pyroflow segment with the same grow, hold and retreat timing as a mudflow segment. Every
    /// 0.3 s it reports its covered stretch and Radii to PyroFlowCheck.
    /// </summary>
    public class PyroflowInterpolation
    {
        enum State
        {
            Start,
            Duration,
            End,
            Stay,
            Kill,
            TOTAL
        }

        const float CHECK_INTV = 0.3f;

        public PyroflowSequenceParam ParentSequence;

        public int FlowIndex;

        public Vector2 StartPosition;

        public Vector2 EndPosition;
        public float ETA;

        public GameObject Effects;

        public float InterpolationValue
        {
            get
            {
                return intp_;
            }
        }

        public Vector2 CurrentEndPos
        {
            get
            {
                return OddityInterpolate.Interpolate(intp_, StartPosition, EndPosition, OddityInterpolate.Linear);
            }
        }

        /// <summary>
        /// x holds the sequence's inner radius and y its outer radius; both are set before
        /// Initialize.
        /// </summary>
        public Vector2 Radii;

        float checkInterval_;

        float timeElapse_;

        float duration_;
        float endLifetime_;
        float distance_;

        float intp_;

        State currState_;
        string key_;
        ParticlesController pc_;

        public void Initialize(Vector2 start, Vector2 end, float speed, float duration, string key, GameObject fxPrefab)
        {
            key_ = key;
            StartPosition = start;
            EndPosition = end;
            duration_ = duration;

            var vectorDiff = EndPosition - StartPosition;
            distance_ = vectorDiff.magnitude;
            if (fxPrefab != null)
            {
                Effects = Instantiate(fxPrefab);
                Effects.transform.position = StartPosition;
                Effects.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(vectorDiff.y, vectorDiff.x) * Mathf.Rad2Deg);
                // Unlike the mud and lava segments, the lifetime is not zeroed here. Update first
                // sets it in the Start case.
                pc_ = Effects.GetComponent<ParticlesController>();
            }

            currState_ = State.Start;

            var ps = pc_.transform.GetChild(0).GetComponent<ParticleSystem>();
            float velocity;
            switch (ps.velocityOverLifetime.x.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    velocity = ps.velocityOverLifetime.x.constant;
                    // Uses the same half-speed formula as mudflow: 12 units at speed 3 gives 12 /
                    // 1.5 = 8 s.
                    endLifetime_ = distance_ / (velocity * 0.5f);
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    velocity = ps.velocityOverLifetime.x.constantMin;
                    var maxVelocity = ps.velocityOverLifetime.x.constantMax;
                    endLifetime_ = distance_ / (maxVelocity * 0.5f);
                    break;
            }

            ETA = distance_ / speed;
        }

        /// <summary>
        /// Follows the same state sequence, end swap and check cadence as
        /// MudflowInterpolation.Update.
        /// </summary>
        public void Update()
        {
            switch (currState_)
            {
                case State.Start:
                    timeElapse_ += Time.deltaTime;
                    intp_ = Mathf.Clamp01(timeElapse_ / ETA);
                    pc_.Lifetime = endLifetime_ * intp_;
                    ParentSequence.UpdateIntersections(key_, intp_);
                    if (timeElapse_ >= ETA)
                    {
                        timeElapse_ = ETA;
                        intp_ = 1f;
                        ParentSequence.EndInterpolation(FlowIndex);
                        currState_ = duration_ < 0f ? State.Stay : State.Duration;
                    }
                    break;
                case State.Duration:
                    duration_ -= Time.deltaTime;
                    if(duration_ <= 0f)
                    {
                        currState_ = State.End;
                        var tempPosition = EndPosition;
                        EndPosition = StartPosition;
                        StartPosition = tempPosition;
                        timeElapse_ = ETA;
                    }
                    break;
                case State.End:
                    timeElapse_ -= Time.deltaTime;
                    intp_ = Mathf.Clamp01(timeElapse_ / ETA);
                    if (timeElapse_ <= 0f)
                    {
                        intp_ = 0f;
                        timeElapse_ = 0f;
                        currState_ = State.Kill;
                    }
                    break;
            }

            if (currState_ != State.Kill)
            {
                checkInterval_ -= Time.deltaTime;
                if (checkInterval_ <= 0f)
                {
                    var startP = StartPosition;
                    var endP = CurrentEndPos;
                    // Sends the current stretch together with both radii; no z value is used here.
                    MainLevelScript.Instance.PyroFlowCheck(startP, endP, Radii);
                    checkInterval_ += CHECK_INTV;
                }
            }
        }
    }

    /// <summary>
    /// Owns the pyroflow sequences loaded from PyroflowSequences and ticks them each game frame; a
    /// null entry leaves the list empty.
    /// </summary>
    [System.Serializable]
    public class PyroflowLogicParam
    {
        public GameObject PyroFx;
        List<PyroflowSequenceParam> pyroSeqList_ = new List<PyroflowSequenceParam>();
        public List<PyroflowSequenceParam> Sequences
        {
            get
            {
                return pyroSeqList_;
            }
        }

        public void Load(JSONObject loadData)
        {
            if (loadData != null)
            {
                for (int i = 0; i < loadData.Count; i++)
                {
                    PyroflowSequenceParam psp = new PyroflowSequenceParam();
                    psp.Load(loadData[i]);
                    pyroSeqList_.Add(psp);
                }
            }
        }

        public void Update()
        {
            foreach (var psp in pyroSeqList_)
            {
                psp.Update();
            }
        }
    }

    /// <summary>
    /// Pyroflow graph and timing, loaded like a mudflow sequence. It has inner and outer radii
    /// instead of density, and no dams.
    /// </summary>
    public class PyroflowSequenceParam
    {
        public class IntersectionParam
        {
            public bool IsDestroyed;
            public float IntersectPolation;
            public PathScript PathAffected;
        }

        public class IntersectionListParam
        {
            public List<IntersectionParam> IntersectionList = new List<IntersectionParam>();
            public void Update(float intp)
            {
                foreach (var ip in IntersectionList)
                {
                    if (ip.IsDestroyed)
                    {
                        continue;
                    }

                    if (ip.IntersectPolation <= intp)
                    {
                        AStarAlgorithm.Instance.RemovePath(ip.PathAffected.StartID, ip.PathAffected.EndID);
                        ip.IsDestroyed = true;
                    }
                }
            }
        }

        float startTime_;
        float duration_;
        float timeElapse_;
        float flowSpeed_;
        int startID_;

        bool isStarted_;

        /// <summary>
        /// Defaults to 1 when InnerRadius is missing from the file; OuterRadius defaults the same
        /// way.
        /// </summary>
        float innerRadius_ = 1f;
        public float InnerRadius
        {
            get
            {
                return innerRadius_;
            }
        }

        float outerRadius_ = 1f;
        public float OuterRadius
        {
            get
            {
                return outerRadius_;
            }
        }

        Dictionary<int, Dictionary<int, GameObject>> pathDict_ = new Dictionary<int, Dictionary<int, GameObject>>();
        public Dictionary<int, Dictionary<int, GameObject>> Paths
        {
            get
            {
                return pathDict_;
            }
        }

        Dictionary<string, IntersectionListParam> intersectionDict_ = new Dictionary<string, IntersectionListParam>();

        public float FlowSpeed
        {
            get
            {
                return flowSpeed_;
            }
        }

        public void Load(JSONObject loadData)
        {
            startTime_ = loadData["StartTime"].f;
            duration_ = loadData["Duration"].f;
            startID_ = loadData["StartNode"].AsInt;
            if (loadData.HasField("FlowSpeed"))
            {
                flowSpeed_ = loadData["FlowSpeed"].f;
            }
            if (loadData.HasField("InnerRadius"))
            {
                innerRadius_ = loadData["InnerRadius"].f;
            }
            if (loadData.HasField("OuterRadius"))
            {
                outerRadius_ = loadData["OuterRadius"].f;
            }

            var path = loadData["Path"];
            for (int i = 0; i < path.Count; i++)
            {
                var startID = path[i]["Start"].AsInt;
                var endID = path[i]["End"].AsInt;

                if (pathDict_.ContainsKey(startID))
                {
                    pathDict_[startID].Add(endID, Resources.Load<GameObject>("Prefab/Effects/" + path[i]["EffectsPrefab"].str));
                }
                else
                {
                    pathDict_.Add(startID, new Dictionary<int, GameObject>());
                    pathDict_[startID].Add(endID, Resources.Load<GameObject>("Prefab/Effects/" + path[i]["EffectsPrefab"].str));
                }

                List<Vector2> outIntersections;
                var disasterDict = DisasterController.Instance.PyroNodeDictionary;
                // Positions come from PyroNodeDictionary, so PyroflowNodeTable has to be loaded
                // first.
                var pathList = MainLevelScript.Instance.ScanPathIntersection(disasterDict[startID].Position, disasterDict[endID].Position,
                    out outIntersections);

                if (pathList.Count > 0)
                {
                    var nodeParam = new IntersectionListParam();
                    for (int p = 0; p < pathList.Count; p++)
                    {
                        var ip = new IntersectionParam();
                        ip.PathAffected = pathList[p];
                        var interValue = outIntersections[p] - disasterDict[startID].Position;
                        var totalValue = disasterDict[endID].Position - disasterDict[startID].Position;
                        ip.IntersectPolation = interValue.magnitude / totalValue.magnitude;
                        nodeParam.IntersectionList.Add(ip);
                    }
                    string key = string.Format("{0}-{1}", startID, endID);
                    intersectionDict_.Add(key, nodeParam);
                }
            }
        }

        public void Update()
        {
            if (isStarted_)
            {
                return;
            }

            timeElapse_ += Time.deltaTime;
            if (timeElapse_ >= startTime_)
            {
                isStarted_ = true;
                CreateInterpolation(startID_);
            }
        }

        public void UpdateIntersections(string key, float intp)
        {
            if (intersectionDict_.ContainsKey(key))
            {
                intersectionDict_[key].Update(intp);
            }
        }

        public void EndInterpolation(int flowIndex)
        {
            CreateInterpolation(flowIndex);
        }

        /// <summary>
        /// No node is marked as passed, so reaching a node again spawns its edges again. A Path
        /// with a cycle keeps spawning segments around it.
        /// </summary>
        public void CreateInterpolation(int startIndex)
        {
            var pn = DisasterController.Instance.PyroNodeDictionary[startIndex];
            if (!pathDict_.ContainsKey(startIndex))
            {
                return;
            }

            var nodeDict = DisasterController.Instance.PyroNodeDictionary;
            foreach (var kvp in pathDict_[startIndex])
            {
                var pi = new PyroflowInterpolation();
                pi.FlowIndex = kvp.Key;
                pi.ParentSequence = this;
                pi.Radii.x = innerRadius_;
                pi.Radii.y = outerRadius_;
                SoundEmitter.Instance.PlaySound("Hazards/PyroflowStart", 10);
                SoundEmitter.Instance.PlayAmbient("Pyroflow", duration_);
                pi.Initialize(nodeDict[startIndex].Position, nodeDict[kvp.Key].Position, flowSpeed_, duration_,
                    string.Format("{0}-{1}", startIndex, kvp.Key), kvp.Value);
                DisasterController.Instance.DelayedPyroflowList.Add(pi);
            }
        }
    }
    #endregion

    #region Lavaflow
    /// <summary>
    /// Lavaflow graph node, holding only a position.
    /// </summary>
    public class LavaNode
    {
        public Vector2 Position;
    }
    /// <summary>
    /// Keyed by ID from LavaflowNodeTable. Load fills it before loading the lavaflow sequences.
    /// </summary>
    public Dictionary<int, LavaNode> LavaNodeDictionary = new Dictionary<int, LavaNode>();

    /// <summary>
    /// One lavaflow segment with the same timing as the mudflow segment. It passes Radius as the z
    /// of both points to LavaFlowCheck.
    /// </summary>
    public class LavaflowInterpolation
    {
        enum State
        {
            Start,
            Duration,
            End,
            Stay,
            Kill,
            TOTAL
        }

        const float CHECK_INTV = 0.3f;
        const float FLOW_FORMULA = 1.66666666f;

        public LavaflowSequenceParam ParentSequence;

        public int FlowIndex;

        public Vector2 StartPosition;

        public Vector2 EndPosition;
        public float ETA;

        public GameObject Effects;

        public float InterpolationValue
        {
            get
            {
                return intp_;
            }
        }

        public Vector2 CurrentEndPos
        {
            get
            {
                return OddityInterpolate.Interpolate(intp_, StartPosition, EndPosition, OddityInterpolate.Linear);
            }
        }

        /// <summary>
        /// Set from the sequence's Radius before Initialize and carried into LavaFlowCheck as z.
        /// </summary>
        public float Radius;

        float checkInterval_;

        float timeElapse_;

        float duration_;

        float intp_;
        float endLifetime_;
        float distance_;

        State currState_;
        string key_;
        ParticlesController pc_;

        public void Initialize(Vector2 start, Vector2 end, float speed, float duration, string key, GameObject fxPrefab)
        {
            key_ = key;
            StartPosition = start;
            EndPosition = end;
            duration_ = duration;

            var vectorDiff = EndPosition - StartPosition;
            distance_ = vectorDiff.magnitude;
            if (fxPrefab != null)
            {
                Effects = Instantiate(fxPrefab);
                Effects.transform.position = StartPosition;
                Effects.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(vectorDiff.y, vectorDiff.x) * Mathf.Rad2Deg);
                pc_ = Effects.GetComponent<ParticlesController>();
                pc_.Lifetime = 0f;
            }

            currState_ = State.Start;

            var ps = pc_.transform.GetChild(0).GetComponent<ParticleSystem>();
            float velocity;

            // Index of the first key in the trailing run of fully transparent alpha keys, or -1 if
            // the gradient does not end transparent.
            var transparentKey = -1;
            // Only a Gradient colour-over-lifetime is inspected for transparency; any other mode
            // keeps extraDuration at 1.
            var canBeHot = ps.colorOverLifetime.color.mode == ParticleSystemGradientMode.Gradient;

            if (canBeHot)
            {
                var size = ps.colorOverLifetime.color.gradient.alphaKeys.Length - 1;
                // The scan starts only when the last alpha key is at or below Mathf.Epsilon. It
                // then walks back while the earlier keys are transparent too.
                if (ps.colorOverLifetime.color.gradient.alphaKeys[size].alpha <= Mathf.Epsilon)
                {
                    transparentKey = size;
                    for (int i = size; i > 0; i--)
                    {
                        if (ps.colorOverLifetime.color.gradient.alphaKeys[i - 1].alpha <= Mathf.Epsilon)
                        {
                            transparentKey = i - 1;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            // Stretches the lifetime by 2 minus the midpoint between the last visible key and the
            // first transparent key. Alpha keys at times 0, 0.6 and 1 with alphas 1, 1 and 0 give
            // transparentKey 2 and 2 - (0.6 + 0.5 × 0.4) = 1.2. An index of 0 or less, or a
            // non-gradient, gives 1.
            var extraDuration = transparentKey <= 0 || !canBeHot ? 1f :
                2f - (ps.colorOverLifetime.color.gradient.alphaKeys[transparentKey - 1].time
                + 0.5f * (ps.colorOverLifetime.color.gradient.alphaKeys[transparentKey].time
                - ps.colorOverLifetime.color.gradient.alphaKeys[transparentKey - 1].time));
            switch (ps.velocityOverLifetime.x.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    // Speed here is start speed plus X velocity, with no halving. Distance 12,
                    // start speed 3 and X velocity 1 give 12 / 4 × 1.2 = 3.6 s.
                    velocity = ps.main.startSpeed.constant + ps.velocityOverLifetime.x.constant;
                    endLifetime_ = distance_ / (velocity) * extraDuration;
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    // Takes the larger of the two velocity bounds.
                    velocity = ps.main.startSpeed.constant + 
                        (ps.velocityOverLifetime.x.constantMax > ps.velocityOverLifetime.x.constantMin ?
                        ps.velocityOverLifetime.x.constantMax : ps.velocityOverLifetime.x.constantMin);
                    endLifetime_ = distance_ / (velocity) * extraDuration ;
                    break;
            }

            ETA = distance_ / speed;
        }

        public void Update()
        {
            switch (currState_)
            {
                case State.Start:
                    timeElapse_ += Time.deltaTime;
                    intp_ = Mathf.Clamp01(timeElapse_ / ETA);
                    pc_.Lifetime = endLifetime_ * intp_;
                    ParentSequence.UpdateIntersections(key_, intp_);
                    if (timeElapse_ >= ETA)
                    {
                        timeElapse_ = ETA;
                        intp_ = 1f;
                        ParentSequence.EndInterpolation(FlowIndex);
                        currState_ = duration_ < 0f ? State.Stay : State.Duration;
                    }
                    break;
                case State.Duration:
                    duration_ -= Time.deltaTime;
                    if (duration_ <= 0f)
                    {
                        currState_ = State.End;
                        var tempPosition = EndPosition;
                        EndPosition = StartPosition;
                        StartPosition = tempPosition;
                        timeElapse_ = ETA;
                    }
                    break;
                case State.End:
                    timeElapse_ -= Time.deltaTime;
                    intp_ = Mathf.Clamp01(timeElapse_ / ETA);
                    if (timeElapse_ <= 0f)
                    {
                        intp_ = 0f;
                        timeElapse_ = 0f;
                        currState_ = State.Kill;
                    }
                    break;
            }

            if (currState_ != State.Kill)
            {
                checkInterval_ -= Time.deltaTime;
                if (checkInterval_ <= 0f)
                {
                    Vector3 startP = StartPosition;
                    Vector3 endP = CurrentEndPos;
                    // The radius rides in z for both points, because LavaFlowCheck takes only the
                    // two points.
                    startP.z = Radius;
                    endP.z = Radius;
                    MainLevelScript.Instance.LavaFlowCheck(startP, endP);
                    checkInterval_ += CHECK_INTV;
                }
            }
        }
    }
    
    /// <summary>
    /// Owns the lavaflow sequences loaded from LavaflowSequences and ticks them each game frame; a
    /// null entry leaves the list empty.
    /// </summary>
    [System.Serializable]
    public class LavaflowLogicParam
    {
        public GameObject LavaFx;
        List<LavaflowSequenceParam> lavaSeqList_ = new List<LavaflowSequenceParam>();
        public List<LavaflowSequenceParam> Sequences
        {
            get
            {
                return lavaSeqList_;
            }
        }

        public void Load(JSONObject loadData)
        {
            if (loadData != null)
            {
                for (int i = 0; i < loadData.Count; i++)
                {
                    LavaflowSequenceParam lsp = new LavaflowSequenceParam();
                    lsp.Load(loadData[i]);
                    lavaSeqList_.Add(lsp);
                }
            }
        }

        public void Update()
        {
            foreach (var lsp in lavaSeqList_)
            {
                lsp.Update();
            }
        }
    }

    /// <summary>
    /// Lavaflow graph and timing, loaded like the other sequences. It has one radius (default 1)
    /// and no dams or trigger marks.
    /// </summary>
    public class LavaflowSequenceParam
    {
        public class IntersectionParam
        {
            public bool IsDestroyed;
            public float IntersectPolation;
            public PathScript PathAffected;
        }

        public class IntersectionListParam
        {
            public List<IntersectionParam> IntersectionList = new List<IntersectionParam>();
            public void Update(float intp)
            {
                foreach (var ip in IntersectionList)
                {
                    if (ip.IsDestroyed)
                    {
                        continue;
                    }

                    if (ip.IntersectPolation <= intp)
                    {
                        AStarAlgorithm.Instance.RemovePath(ip.PathAffected.StartID, ip.PathAffected.EndID);
                        ip.IsDestroyed = true;
                    }
                }
            }
        }

        float startTime_;
        float duration_;
        float timeElapse_;
        float flowSpeed_;
        int startID_;

        bool isStarted_;

        float radius_ = 1f;
        public float Radius
        {
            get
            {
                return radius_;
            }
        }

        Dictionary<int, Dictionary<int, GameObject>> pathDict_ = new Dictionary<int, Dictionary<int, GameObject>>();
        public Dictionary<int, Dictionary<int, GameObject>> Paths
        {
            get
            {
                return pathDict_;
            }
        }

        Dictionary<string, IntersectionListParam> intersectionDict_ = new Dictionary<string, IntersectionListParam>();

        public float FlowSpeed
        {
            get
            {
                return flowSpeed_;
            }
        }

        public void Load(JSONObject loadData)
        {
            startTime_ = loadData["StartTime"].f;
            duration_ = loadData["Duration"].f;
            startID_ = loadData["StartNode"].AsInt;
            if (loadData.HasField("FlowSpeed"))
            {
                flowSpeed_ = loadData["FlowSpeed"].f;
            }

            if (loadData.HasField("Radius"))
            {
                radius_ = loadData["Radius"].f;
            }

            var path = loadData["Path"];
            for (int i = 0; i < path.Count; i++)
            {
                var startID = path[i]["Start"].AsInt;
                var endID = path[i]["End"].AsInt;


                if (pathDict_.ContainsKey(startID))
                {
                    pathDict_[startID].Add(endID, Resources.Load<GameObject>("Prefab/Effects/" + path[i]["EffectsPrefab"].str));
                }
                else
                {
                    pathDict_.Add(startID, new Dictionary<int, GameObject>());
                    pathDict_[startID].Add(endID, Resources.Load<GameObject>("Prefab/Effects/" + path[i]["EffectsPrefab"].str));
                }

                List<Vector2> outIntersections;
                // Positions come from LavaNodeDictionary, so LavaflowNodeTable has to be loaded
                // first.
                var disasterDict = DisasterController.Instance.LavaNodeDictionary;
                var pathList = MainLevelScript.Instance.ScanPathIntersection(disasterDict[startID].Position, disasterDict[endID].Position,
                    out outIntersections);

                if (pathList.Count > 0)
                {
                    var nodeParam = new IntersectionListParam();
                    for (int p = 0; p < pathList.Count; p++)
                    {
                        var ip = new IntersectionParam();
                        ip.PathAffected = pathList[p];
                        var interValue = outIntersections[p] - disasterDict[startID].Position;
                        var totalValue = disasterDict[endID].Position - disasterDict[startID].Position;
                        ip.IntersectPolation = interValue.magnitude / totalValue.magnitude;
                        nodeParam.IntersectionList.Add(ip);
                    }
                    string key = string.Format("{0}-{1}", startID, endID);
                    intersectionDict_.Add(key, nodeParam);
                }
            }
        }

        public void Update()
        {
            if (isStarted_)
            {
                return;
            }

            timeElapse_ += Time.deltaTime;
            if (timeElapse_ >= startTime_)
            {
                isStarted_ = true;
                CreateInterpolation(startID_);
            }
        }

        public void UpdateIntersections(string key, float intp)
        {
            if (intersectionDict_.ContainsKey(key))
            {
                intersectionDict_[key].Update(intp);
            }
        }

        public void EndInterpolation(int flowIndex)
        {
            CreateInterpolation(flowIndex);
        }

        /// <summary>
        /// Spawns one segment per outgoing edge and plays the sounds per edge. As with pyroflow,
        /// nodes are not marked, so a node reached again spawns again.
        /// </summary>
        public void CreateInterpolation(int startIndex)
        {
            if (!pathDict_.ContainsKey(startIndex))
            {
                return;
            }

            var nodeDict = DisasterController.Instance.LavaNodeDictionary;
            foreach (var kvp in pathDict_[startIndex])
            {
                SoundEmitter.Instance.PlaySound("Hazards/LavaStart", 10);
                SoundEmitter.Instance.PlayAmbient("Lava", duration_);
                var pi = new LavaflowInterpolation();
                pi.FlowIndex = kvp.Key;
                pi.ParentSequence = this;
                pi.Radius = Radius;
                pi.Initialize(nodeDict[startIndex].Position, nodeDict[kvp.Key].Position, flowSpeed_, duration_,
                    string.Format("{0}-{1}", startIndex, kvp.Key), kvp.Value);
                DisasterController.Instance.DelayedLavaflowList.Add(pi);
            }
        }
    }
    #endregion

    #region Rain

    /// <summary>
    /// One rain window. Like ash, its density eases through sorted keyframes over Duration after
    /// StartTime, but it drives only RainOverlay's density.
    /// </summary>
    public class RainSequenceParam
    {
        /// <summary>
        /// One keyframe, which also serves as the comparer Load uses to sort by InterpolateValue.
        /// </summary>
        public class DensityParam : IComparer<DensityParam>
        {
            public float InterpolateValue;
            public float Density;

            public int Compare(DensityParam lhs, DensityParam rhs)
            {
                return lhs.InterpolateValue.CompareTo(rhs.InterpolateValue);
            }
        }

        public float StartTime;
        public float Duration;

        private int densityIndex_ = 0;
        private int nextDensityIndex_ = 1;

        /// <summary>
        /// The rain's own timer, advanced only while Update runs. endTime_ is StartTime + Duration
        /// from Load.
        /// </summary>
        private float timeElapse_;
        private float endTime_;

        private float currDensity_;
        private float currSnip_;
        private bool firstFrameStart = false;

        public List<DensityParam> DensityList = new List<DensityParam>();

        public bool IsEnded
        {
            get
            {
                return timeElapse_ >= endTime_;
            }
        }

        public void Update()
        {
            // Through RainLogicParam, this branch runs only for a rain that is already over on its
            // first call, because an ended rain is removed in that frame's LateUpdate.
            if (IsEnded)
            {
                currDensity_ = 0;
                DisasterController.Instance.RainOverlay.SetDensity(currDensity_);
                return;
            }

            timeElapse_ += Time.deltaTime;
            if (timeElapse_ >= StartTime)
            {
                if(!firstFrameStart)
                {
                    firstFrameStart = true;
                    SoundEmitter.Instance.PlaySound("Hazards/HeavyRainStart");
                    SoundEmitter.Instance.PlayAmbient("HeavyRain", Duration);
                }

                // Computes overall progress, then progress within the current segment, as the ash
                // sequence does.
                var newIntp = Mathf.Clamp01((timeElapse_ - StartTime) / Duration);
                var intp = Mathf.Clamp01((newIntp - DensityList[densityIndex_].InterpolateValue) / currSnip_);

                currDensity_ = OddityInterpolate.Interpolate(intp, 
                    DensityList[densityIndex_].Density, DensityList[nextDensityIndex_].Density, 
                    OddityInterpolate.EaseSquareInOut);
                DisasterController.Instance.RainOverlay.SetDensity(currDensity_);
                // Advances at most one keyframe segment per frame; the last segment holds its
                // final density.
                if (intp >= 1f && !IsEnded && nextDensityIndex_ < DensityList.Count - 1)
                {
                    densityIndex_ = nextDensityIndex_;
                    nextDensityIndex_++;
                    currSnip_ = DensityList[nextDensityIndex_].InterpolateValue - DensityList[densityIndex_].InterpolateValue;
                }
            }
        }

        /// <summary>
        /// Keyframes are sorted after reading, so file order does not matter. A single keyframe
        /// gives a constant density with a segment width of 1.
        /// </summary>
        public void Load(JSONObject jsonData)
        {
            StartTime = jsonData["StartTime"].f;
            Duration = jsonData["Duration"].f;
            endTime_ = StartTime + Duration;

            var densityJson = jsonData["DensityList"];
            for (int i = 0; i < densityJson.Count; i++)
            {
                DensityParam dp = new DensityParam();
                dp.InterpolateValue = densityJson[i]["InterpolateValue"].f;
                dp.Density = densityJson[i]["Density"].f;
                DensityList.Add(dp);
            }

            if (DensityList.Count == 1)
            {
                nextDensityIndex_ = 0;
                currSnip_ = 1f;
            }
            else
            {
                System.Collections.Generic.IComparer<DensityParam> pc = new DensityParam();
                DensityList.Sort(pc);
                currSnip_ = DensityList[nextDensityIndex_].InterpolateValue - DensityList[densityIndex_].InterpolateValue;
            }
        }

    }

    /// <summary>
    /// Runs every rain window together. Ended windows are collected in Update and removed in
    /// LateUpdate, because removing from RainList during its foreach would throw.
    /// </summary>
    public class RainLogicParam
    {
        /// <summary>
        /// Filled in Load with one entry per RainSequences element.
        /// </summary>
        public HashSet<RainSequenceParam> RainList = new HashSet<RainSequenceParam>();
        HashSet<RainSequenceParam> removeList_ = new HashSet<RainSequenceParam>();
        public void Update()
        {
            foreach(var rain in RainList)
            {
                rain.Update();
                if (rain.IsEnded)
                {
                    removeList_.Add(rain);
                }
            }
        }

        /// <summary>
        /// Runs from the controller's LateUpdate, after all of this frame's rain updates have
        /// finished.
        /// </summary>
        public void LateUpdate()
        {
            if(removeList_.Count > 0)
            {
                foreach (var rain in removeList_)
                {
                    RainList.Remove(rain);
                }

                removeList_.Clear();
            }
        }
    }

    /// <summary>
    /// Null unless the level file has RainSequences; Update and LateUpdate check for null.
    /// </summary>
    RainLogicParam rainLogic_;
    #endregion


    #region Crater gas
    /// <summary>
    /// Null when the file has no CraterGas entry or when that entry's StartTime is negative.
    /// </summary>
    CraterGasLogic craterGasLogic_;
    #endregion Crater gas

    /// <summary>
    /// Read from EvacuationCostPerPax in Load, 0 when the field is missing; other code may also set
    /// it.
    /// </summary>
    public int EvacuationPerPax
    {
        get
        {
            return evacPerPax_;
        }
        set
        {
            evacPerPax_ = value;
        }
    }
    private int evacPerPax_;

    /// <summary>
    /// Current ash damage eased between keyframes; 0 until the ash starts.
    /// </summary>
    public float VillagerDOT
    {
        get
        {
            return ashProp_.CurrentDOT;
        }
    }

    #region Run-time
    /// <summary>
    /// Level duration minus elapsed time. It goes below zero once timeElapse_ passes
    /// levelDuration_.
    /// </summary>
    public float CurrentTimeLeft
    {
        get
        {
            return levelDuration_ - timeElapse_;
        }
    }

    public PhaseEnum CurrentPhase
    {
        get
        {
            return currPhase_;
        }
    }

    /// <summary>
    /// True while the ash overlay is active, which the ash update sets from density being above
    /// zero.
    /// </summary>
    public bool IsFallingAsh
    {
        get
        {
            return AshOverlay.gameObject.activeInHierarchy;
        }
    }

    public float AshDensity
    {
        get
        {
            return ashProp_.CurrentDensity;
        }
    }

    public CraterGasLogic CraterGas
    {
        get
        {
            return craterGasLogic_;
        }
    }

    /// <summary>
    /// Colours for the level last set by UpdateWarnings. The level is 0 until the first
    /// DeepMonitorFrames entry fires, so the list needs at least one entry.
    /// </summary>
    public ObservatoryColorParam CurrentWarningColors
    {
        get
        {
            return ObservatoryColorList[currWarningLevel_];
        }
    }

    private int currWarningLevel_;

    /// <summary>
    /// Passed to EruptionCheck at eruption time, but only when it is above 0.
    /// </summary>
    private float magnitude_;
    private float eruptionTime_;
    private float pyrochlasticTime_;
    private float timeElapse_;

    /// <summary>
    /// Elapsed time at the end of the previous frame, recorded in LateUpdate. UpdateAshTime
    /// compares it with timeElapse_ to catch the one frame that crosses AshSpawnTime.
    /// </summary>
    private float oldTimeElapse_;

    private PhaseEnum currPhase_;
    #endregion

    #region Loading and Updating

    float levelDuration_;

    /// <summary>
    /// Whole seconds left before this frame's advance, so the HUD is refreshed only when that
    /// number changes.
    /// </summary>
    int prevSeconds_;

    MonkaSParam monkaSMoment_ = new MonkaSParam();

    RockSequenceParam rockSeq_ = new RockSequenceParam();
    /// <summary>
    /// Call after Awake and once MainLevelScript is ready, since Load writes budget, HUD and
    /// red-bar data there and builds node visuals. The file path joins the difficulty name and
    /// GameData.LevelFile under Disaster.
    /// </summary>
    public void Load()
    {
        // With no level file set, Load stops before reading anything.
        if (string.IsNullOrEmpty(GameData.LevelFile))
        {
            return;
        }

        string jsonString = JSONSerializer.LoadJSONFile("Disaster/" + GameData.Difficulty.ToString() + "/" + GameData.LevelFile);
        JSONObject jsonObj = JSONObject.Create(jsonString);
        if (string.IsNullOrEmpty(jsonString))
        {
            return;
        }

        // The same budget goes to the running level and to EndGameData; it is 0 when missing.
        EndGameData.Instance.OriginalBudget = MainLevelScript.Instance.Budget = jsonObj.HasField("BudgetAllocated") ?
            jsonObj["BudgetAllocated"].AsInt : 0;
        // A missing LevelDuration leaves 0, and Update then ends the game on the first game frame.
        levelDuration_ = jsonObj.HasField("LevelDuration") ? jsonObj["LevelDuration"].f : 
            0;
        evacPerPax_ = jsonObj.HasField("EvacuationCostPerPax") ? jsonObj["EvacuationCostPerPax"].AsInt : 0;

        if (jsonObj.HasField("MonkaSMoment"))
        {
            monkaSMoment_.Load(jsonObj["MonkaSMoment"]);
        }
        // Shows the full duration before the first frame runs.
        MainLevelScript.Instance.UpdateTimeHUD(CurrentTimeLeft);

        //ZONE SEPERATION
        ZoneSeperation = jsonObj.HasField("ZoneSeperation") ? jsonObj["ZoneSeperation"].f : 0f;
        // The red line's follow point takes the separation x as it is.
        MainLevelScript.Instance.TheRedLine.GetComponent<PointUIFollower>().Point.x = ZoneSeperation;

        var bgSprite = MainLevelScript.Instance.CameraControl.BackgroundRatio.sprite;
        var bgCam = MainLevelScript.Instance.CameraControl.CameraUI;
        RectTransform rt = MainLevelScript.Instance.TheRedBar.GetComponent<RectTransform>();

        // Background sprite aspect ratio times the main camera's orthographic size. -fWidth is
        // used as the left edge of the red bar.
        var fWidth = (bgSprite.rect.width /
            bgSprite.rect.height) * Camera.main.orthographicSize;

        // Centres the bar halfway between -fWidth and the separation line. With fWidth 16 and a
        // separation of 4, the centre is (-16 + 4) / 2 = -6.
        MainLevelScript.Instance.TheRedBar
            .GetComponent<PointUIFollower>().Point.x = (-fWidth + ZoneSeperation) / 2f;
        var newPos = MainLevelScript.Instance.TheRedBar.GetComponent<PointUIFollower>().Point;
        // Bar y is the UI camera's bottom edge raised by half the bar height, carried through
        // screen space into the main camera's world.
        newPos.y = Camera.main.ScreenToWorldPoint(bgCam.WorldToScreenPoint
            (new Vector3(0.0f, -bgCam.orthographicSize + rt.GetHeight() / 2, 0.0f))).y;
        MainLevelScript.Instance.TheRedBar.GetComponent<PointUIFollower>().Point = newPos;
        // Both ends go from the main world to screen space and then to the UI world, so the width
        // is in the bar's own units. The bar spans from -fWidth to the separation line.
        Vector3 startingPoint = bgCam.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(new Vector3(-fWidth, 0)));
        Vector3 endingPoint = bgCam.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(new Vector3(ZoneSeperation, 0)));
        rt.SetWidth(endingPoint.x - startingPoint.x);


        magnitude_ = jsonObj.HasField("Magnitude") ? jsonObj["Magnitude"].f : 0f;
        // Elapsed times at which UpdatePreEruption and UpdatePostEruption change phase.
        eruptionTime_ = jsonObj["EruptionTime"].f;
        pyrochlasticTime_ = jsonObj["PyroclasticFlowTime"].f;

        //=====LOAD DISASTER=====
        ashProp_.Load(jsonObj["Ashfall"]);

        if (jsonObj.HasField("CraterGas"))
        {
            var craterGas = jsonObj["CraterGas"];
            if (craterGas["StartTime"].f >= 0f)
            {
                // The gas object is copied from the prefab at the prefab's own position and
                // rotation, then configured from the file entry.
                GameObject cgObject = Instantiate(CraterGasPrefab.gameObject, CraterGasPrefab.transform.position, CraterGasPrefab.transform.rotation);
                craterGasLogic_ = cgObject.GetComponent<CraterGasLogic>();
                craterGasLogic_.Initialize(craterGas);
            }
            else
            {
                craterGasLogic_ = null;
            }
        }
        else
        {
            craterGasLogic_ = null;
        }

        {
            // Each entry fires a siren once, when elapsed time reaches its StartTime.
            var sirenWarnings = jsonObj["EarlyWarnFrames"];
            if (sirenWarnings != null)
            {
                for (int i = 0; i < sirenWarnings.Count; i++)
                {
                    SirenTimerParam stp = new SirenTimerParam();
                    stp.IsSevere = sirenWarnings[i]["IsSevere"].b;
                    stp.StartTime = sirenWarnings[i]["StartTime"].f;
                    earlyWarnFrames_.Add(stp);
                }
            }

            var deepMonitors = jsonObj["DeepMonitorFrames"];
            if (deepMonitors != null)
            {
                for (int i = 0; i < deepMonitors.Count; i++)
                {
                    WarningLevelParam wlp = new WarningLevelParam();
                    // The file field is DangerLevel, stored here as WarningLevel.
                    wlp.WarningLevel = deepMonitors[i]["DangerLevel"].AsInt;
                    wlp.StartTime = deepMonitors[i]["StartTime"].f;
                    deepMonitorFrames_.Add(wlp);
                }
            }

            if(jsonObj.HasField("AshPiles"))
            {
                var ashPiles = jsonObj["AshPiles"];
                for (int i = 0; i < ashPiles.Count; i++)
                {
                    // One random ground-ash prefab per AshPiles entry, each configured from its
                    // own entry.
                    var ash = Instantiate(GroundAshPrefabs[Random.Range(0, GroundAshPrefabs.Count)]);
                    var ashComp = ash.GetComponent<GroundAshUpdater>();
                    ashComp.Load(ashPiles[i]);
                }
            }
            #region Rock Sequence
            var rockSeq = jsonObj["RockSequences"];
            if (rockSeq != null)
            {
                if(rockSeq.Count > 0)
                {
                    // Only one of the listed rock sequences is used per play, picked uniformly.
                    // The int Random.Range excludes the count, so every index can be picked.
                    var index = Random.Range(0, rockSeq.Count);
                    Debug.Log("Sequence " + index + " is picked");
                    var rSeq = rockSeq[index];
                    for (int i = 0; i < rSeq.Count; i++)
                    {
                        Vector2 pos = new Vector2(rSeq[i]["Position"]["X"].f, rSeq[i]["Position"]["Y"].f);
                        Vector2 scl = new Vector2(rSeq[i]["Scale"]["X"].f, rSeq[i]["Scale"]["Y"].f);
                        // Missing BoulderMagnitude or BoulderShakeDuration values fall back to the
                        // FallingRockScript constants.
                        rockSeq_.RockSet.Add(new RockParam(pos, scl,
                        rSeq[i]["Radius"].f, rSeq[i]["FallTime"].f,
                        rSeq[i].HasField("BoulderMagnitude") ? rSeq[i]["BoulderMagnitude"].f : FallingRockScript.ROCK_SCREEN_SHAKE_MAGNITUDE,
                        rSeq[i].HasField("BoulderShakeDuration") ? rSeq[i]["BoulderShakeDuration"].f : FallingRockScript.ROCK_SCREEN_SHAKE_DURATION));
                    }
                }

                // Caches the earliest FallTime. It also runs for an empty sequence list, leaving
                // float.MaxValue so that nothing falls.
                rockSeq_.Initialize();
            }
            #endregion Rock Sequence

            // Nodes go in before MudflowLogic.Load, which looks up their positions. Mudflow
            // sequences load only when the node table exists.
            if (jsonObj.HasField("DisasterNodeTable"))
            {
                var nodeTable = jsonObj["DisasterNodeTable"];
                for (int i = 0; i < nodeTable.Count; i++)
                {
                    var id = nodeTable[i]["ID"].AsInt;
                    var pos = JSONSerializer.LoadPosition(nodeTable[i]);
                    Vector2 pos2d = pos;

                    var nd = new DisasterNode();
                    // Each mudflow node gets a visual from DisasterNodePrefab, whose
                    // SpriteRenderer is kept for SetAlpha.
                    var nodeInstance = Instantiate(MainLevelScript.Instance.DisasterNodePrefab);
                    nodeInstance.transform.position = pos;
                    nd.Renderer = nodeInstance.GetComponent<SpriteRenderer>();
                    nd.Position = pos2d;
                    // Add throws on a repeated ID; the same holds for the pyro and lava tables
                    // below.
                    DisasterNodeDictionary.Add(id, nd);
                }
                MudflowLogic.Load(jsonObj["MudflowSequences"]);
            }

            if (jsonObj.HasField("PyroflowNodeTable"))
            {
                var nodeTable = jsonObj["PyroflowNodeTable"];
                for (int i = 0; i < nodeTable.Count; i++)
                {
                    var id = nodeTable[i]["ID"].AsInt;
                    var pos = JSONSerializer.LoadPosition(nodeTable[i]);
                    Vector2 pos2d = pos;

                    var nd = new PyroNode();
                    nd.Position = pos2d;
                    PyroNodeDictionary.Add(id, nd);
                }
                PyroflowLogic.Load(jsonObj["PyroflowSequences"]);
            }

            if (jsonObj.HasField("LavaflowNodeTable"))
            {
                var nodeTable = jsonObj["LavaflowNodeTable"];
                for (int i = 0; i < nodeTable.Count; i++)
                {
                    var id = nodeTable[i]["ID"].AsInt;
                    var pos = JSONSerializer.LoadPosition(nodeTable[i]);
                    Vector2 pos2d = pos;

                    var nd = new LavaNode();
                    nd.Position = pos2d;
                    LavaNodeDictionary.Add(id, nd);
                }
                LavaflowLogic.Load(jsonObj["LavaflowSequences"]);
            }

            if (jsonObj.HasField("RainSequences"))
            {
                rainLogic_ = new RainLogicParam();
                var rainSeq = jsonObj["RainSequences"];
                for (int i = 0; i < rainSeq.Count; i++)
                {
                    RainSequenceParam rsp = new RainSequenceParam();
                    rsp.Load(rainSeq[i]);
                    rainLogic_.RainList.Add(rsp);
                }
            }
        }
    }
    #endregion


    /// <summary>
    /// Inspector-set holders. Load fills their sequences, and Update ticks them on each game frame
    /// outside the tutorial.
    /// </summary>
    public MudflowLogicParam MudflowLogic;
    public PyroflowLogicParam PyroflowLogic;
    public LavaflowLogicParam LavaflowLogic;

    /// <summary>
    /// Sets Instance before any Start or Load so the nested helpers can reach it, and begins in the
    /// pre-eruption phase.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        currPhase_ = PhaseEnum.PreEruption;
    }

    void Update ()
    {
        // Nothing advances outside the Game state, so every hazard timer, including the ash and
        // rain timers, holds still there.
        if(MainLevelScript.Instance.CurrentState != MainLevelScript.GameState.Game)
        {
            return;
        }
        // An empty population ends the level at once.
        if (MainLevelScript.Instance.CurrentPopulation == 0)
        {
            MainLevelScript.Instance.EndGame();
            return;
        }

        // With 10.02 s left, prevSeconds_ is 10. After a 0.03 s frame, 9.99 truncates to 9, so the
        // HUD updates.
        prevSeconds_ = (int)CurrentTimeLeft;
        // In the tutorial, the clock stops once 30 s have elapsed; outside it, the clock runs
        // every frame.
        if (!TutorialManager.InTutorial || (TutorialManager.InTutorial && timeElapse_ <= 30f))
        {
            timeElapse_ += Time.deltaTime;
        }

        if ((int) CurrentTimeLeft != prevSeconds_)
        {
            MainLevelScript.Instance.UpdateTimeHUD(CurrentTimeLeft);
        }

        // Tutorial frames stop here, so no hazard, warning or phase step runs during the tutorial.
        if (TutorialManager.InTutorial)
        {
            return;
        }

        // Truncation makes this true on every frame while between 2 and 3 s are left. Each such
        // frame re-enables the fade and restores normal time scale.
        if((int) CurrentTimeLeft == 2f)
        {
            GSFadeOut.gameObject.SetActive(true);
            Time.timeScale = 1f;
        }

        monkaSMoment_.Update();

        //Update hazards
#region Mudflow interpolation
        foreach (var mfi in MudflowInterpolations)
        {
            // Segments run before the sequences below. A segment that arrives puts its new
            // segments into a delayed list, which LateUpdate merges, so a new segment first moves
            // on the next frame.
            mfi.Update();
        }

        foreach (var pfi in PyroflowInterpolations)
        {
            pfi.Update();
        }

        foreach (var lfi in LavaflowInterpolations)
        {
            lfi.Update();
        }

        if (rainLogic_ != null)
        {
            rainLogic_.Update();
        }
#endregion

        // The sequences only check their start time here.
        MudflowLogic.Update();
        PyroflowLogic.Update();
        LavaflowLogic.Update();

        UpdateWarnings();
        UpdateAshTime();

        // One phase step per frame, so the eruption switch and the pyroclastic start never happen
        // in the same frame, even if both times have passed.
        switch (currPhase_)
        {
            case PhaseEnum.PreEruption:
                UpdatePreEruption();
                break;
            case PhaseEnum.PostEruption:
                UpdatePostEruption();
                break;
            case PhaseEnum.PyrochlasticFlow:
                UpdatePyrochlasticFlow();
                break;
        }

        // Checked on every frame once the time is up, after the hazards have run for this frame.
        if (timeElapse_ >= levelDuration_)
        {
            MainLevelScript.Instance.EndGame();
        }
    }

    /// <summary>
    /// Runs even when Update returned early. It records this frame's elapsed time and merges the
    /// segments created this frame into the active sets.
    /// </summary>
    private void LateUpdate()
    {

        oldTimeElapse_ = timeElapse_;

#region Rain chance
        if (rainLogic_ != null)
        {
            rainLogic_.LateUpdate();
        }
#endregion Rain chance
        
#region Mudflow interpolation
        // Done here because Update's loops over these sets have finished; adding to a set during
        // its foreach would throw.
        foreach (var dmi in DelayedMudflowList)
        {
            MudflowInterpolations.Add(dmi);
        }
        DelayedMudflowList.Clear();

        foreach (var dpi in DelayedPyroflowList)
        {
            PyroflowInterpolations.Add(dpi);
        }
        DelayedPyroflowList.Clear();

        foreach (var dli in DelayedLavaflowList)
        {
            LavaflowInterpolations.Add(dli);
        }
        DelayedLavaflowList.Clear();
#endregion
    }

    void UpdateWarnings()
    {
        // Only the first pending monitor frame is checked, and it fires once elapsed time is
        // strictly past its StartTime. Later frames wait their turn, one per game frame.
        if (deepMonitorFrames_.Count > 0 && timeElapse_ > deepMonitorFrames_[0].StartTime)
        {
            currWarningLevel_ = deepMonitorFrames_[0].WarningLevel;
            // The level is stored even when the deep monitor is off. The panel refreshes only when
            // the monitor is on, and CurrentWarningColors reflects the stored level either way.
            if(MainLevelScript.Instance.DeepMonitorEnabled)
                ObservatoryPanelScript.Instance.SetWarningLevel();
            deepMonitorFrames_.RemoveAt(0);
        }

        // While early warning is off, due sirens are kept. Turning it on later sounds every
        // overdue siren in the same frame.
        if (MainLevelScript.Instance.EarlyWarningEnabled)
        {
            // Due frames are removed after the loop, because removing from the HashSet inside it
            // would throw.
            List<SirenTimerParam> cleanupList = new List<SirenTimerParam>();
            foreach (var frame in earlyWarnFrames_)
            {
                if (frame.StartTime <= timeElapse_)
                {
                    if (frame.IsSevere)
                    {
                        MainLevelScript.Instance.CommunityCenter.SoundDanger();
                    }
                    else
                    {
                        MainLevelScript.Instance.CommunityCenter.SoundWarn();
                    }
                    cleanupList.Add(frame);
                }
            }

            foreach (var frame in cleanupList)
            {
                earlyWarnFrames_.Remove(frame);
            }
        }
    }

    void UpdateAshTime()
    {
        // Calls SpawnAshes on the one frame where elapsed time crosses AshSpawnTime, and only if
        // ash is showing then; IsFallingAsh still reflects the overlay before this frame's ash
        // update. With AshSpawnTime 30, a frame going from 29.98 to 30.01 spawns, and no later
        // frame does.
        if (IsFallingAsh && timeElapse_ >= ashProp_.AshSpawnTime && oldTimeElapse_ < ashProp_.AshSpawnTime)
        {
            MainLevelScript.Instance.SpawnAshes();
        }

        // A negative StartTime disables the ash: its timer never runs and this code never touches
        // the overlay.
        if (ashProp_.StartTime >= 0)
        {
            ashProp_.Update();
        }
    }

    /// <summary>
    /// Rocks fall only in the first two phases, so any rock whose FallTime comes after the
    /// pyroclastic start never falls.
    /// </summary>
    void UpdatePreEruption()
    {
        rockSeq_.Update(timeElapse_);
        if (timeElapse_ >= eruptionTime_)
        {
            if (magnitude_ > 0f)
            {
                // A magnitude of 0 or less skips the eruption check but still changes the phase.
                MainLevelScript.Instance.EruptionCheck(magnitude_);
            }
            currPhase_ = PhaseEnum.PostEruption;
        }
    }

    void UpdatePostEruption()
    {
        rockSeq_.Update(timeElapse_);
        if (timeElapse_ >= pyrochlasticTime_)
        {
            Debug.Log("Pyrochlastic flows at " + timeElapse_.ToString("0.00"));
            // Starts the pyroclastic flow object with argument 1; the next phase watches its x
            // position.
            PyroclasticFlow.StartFlow(1f);
            currPhase_ = PhaseEnum.PyrochlasticFlow;
        }
    }

    void UpdatePyrochlasticFlow()
    {
        // The level ends once the flow object reaches x = 0 or beyond, and StartFlow(0f) is called
        // alongside EndGame.
        if(PyroclasticFlow.transform.position.x >= 0)
        {
            MainLevelScript.Instance.EndGame();
            PyroclasticFlow.StartFlow(0f);
        }
    }

    /// <summary>
    /// Phases advance only forward, in this order, one step per game frame.
    /// </summary>
    public enum PhaseEnum
    {
        PreEruption,
        PostEruption,
        PyrochlasticFlow
    }
}
