/*
 * Simulates one villager during a disaster: it rolls intelligence and swimming ability, idles and
 * patrols near its spawn point, and takes damage from exhaustion, pyroclastic burns and gas. When
 * told to evacuate it plans a node path through AStarAlgorithm and follows it one leg at a time,
 * ending at an evac point, a truck, a stupid point or, for technicians, the volcano. Update runs
 * each frame in a fixed order: pyroclastic scan, burn timer, animation, health, gas contact, then
 * mask throwing, movement and facing. Most state lives in a bit-flag integer, the waypoint list
 * with its index, and a health value whose thresholds drive fainting, death and colour blinking.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Evacuate and GoToDestination set up a route, and RunUpdate then walks it each frame.
/// InitProbability reads the renderer that Awake fetches, so Awake must run first.
/// </summary>
public class VillagerLogic : MonoBehaviour {
	
	private const float EVAC_ACCELERATION = 4f;
	private const float EVAC_ACCELERATION_TIME = 1f;
	
	public GameObject Mask;
	public GameObject Seismometer;
	public VillagerEnum VillagerType;
	public bool IsTechnician;
	public SpriteRenderer AwarenessCircle;
	public AnimationParam AnimationClips;
	public ParamedicLogic AttendedByMedic;
	public EscapeTruckLogic TargetedTruck;
	/// <summary>
	/// Set by Evacuate when no evac point is reachable and the villager is sent to a blocked node
	/// instead.
	/// </summary>
	public bool IsWaterStuck = false;
	
	[HideInInspector]
	public float AshDecay;
	
	[HideInInspector]
	public BuildingLogic BuildingReside;
	
	[Serializable]
	public class AnimationParam {
		/// <summary>
		/// AnimUpdate plays clips by name, and ThrowMask and ReviveCoroutine use clip lengths as
		/// wait times, so every clip here must be assigned.
		/// </summary>
		public AnimationClip IdleClip, RunClip, SwimClip, FaintClip, ReviveClip, ThrowMaskClip;
	}
	
	public enum VillagerEnum {
		Auntie = 0,
		AuntieSuit,
		Baby,
		BadBoy,
		Dog,
		Father,
		FatherSuit,
		FatUncle,
		FatUncleSuit,
		Gangman,
		GoodBoy,
		Grandma,
		Grandpa,
		Pelnorix,
		Torvador,
		Mother,
		Calralix,
		CalralixSkirt,
		Cyroza,
		CyrozaSkirt,
		TeenageGirl,
		TeenageSuit,
		WAW,
		WCBoy,
		WorkAuntie,
		WorkGangman,
		WIK,
		WKH,
		WPH,
		WSY,
		WTG,
		YoungGirl,
		TOTAL
	};
	
	/// <summary>
	/// Idle wandering for a villager with no route: it waits a random time, walks straight to a
	/// random point near its anchor, then waits again.
	/// </summary>
	public class PatrolParam {
		private enum StateEnum {
			Idle = 0,
			Running,
			TOTAL
		}
		
		private const float PATROL_RADIUS = 0.25f;
		private const float PATROL_IDLE_MIN = 0.5f;
		private const float PATROL_IDLE_MAX = 2.0f;
		private const float PATROL_SPEED = 1f;
		private VillagerLogic villager_;
		/// <summary>
		/// Villager position when Initialize is called; every patrol target lies within
		/// PATROL_RADIUS of it.
		/// </summary>
		private Vector2 anchor_;
		private Vector2 oldPos_;
		private Vector2 newPos_;
		/// <summary>
		/// Counts down the idle wait, and counts up elapsed walk time while Running.
		/// </summary>
		private float timer_;
		private float eta_;
		private StateEnum currState_;
		
		public void Initialize(VillagerLogic villager) {
			villager_ = villager;
			anchor_.x = villager.transform.position.x;
			anchor_.y = villager.transform.position.y;
			timer_ = UnityEngine.Random.Range(PATROL_IDLE_MIN, PATROL_IDLE_MAX);
		}
		
		public void Update() {
			switch (currState_) {
			case StateEnum.Idle:
				timer_ -= Time.deltaTime;
				// Zeroing timer_ here lets the Running state reuse it as elapsed time from the
				// start of the walk.
				if (timer_ <= 0f) {
					timer_ = 0f;
					oldPos_.x = villager_.transform.position.x;
					oldPos_.y = villager_.transform.position.y;
					newPos_ = UnityEngine.Random.insideUnitCircle * PATROL_RADIUS + anchor_;
					// At speed 1 a target 0.2 units away gives a walk of 0.2 seconds.
					eta_ = (oldPos_ - newPos_).magnitude / PATROL_SPEED;
					currState_ = StateEnum.Running;
					villager_.CurrentAnimState = AnimState.Run;
				}
				break;
			case StateEnum.Running: {
				timer_ += Time.deltaTime;
				float t = Mathf.Clamp01(timer_ / eta_);
				
				Vector3 pos = OddityInterpolate.Interpolate(t, oldPos_, newPos_, OddityInterpolate.Linear);
				villager_.transform.position = pos;
				
				if (t >= 1f) {
					timer_ = UnityEngine.Random.Range(PATROL_IDLE_MIN, PATROL_IDLE_MAX);
					villager_.CurrentAnimState = AnimState.Idle;
					currState_ = StateEnum.Idle;
				}
				break;
			}
			}
		}
		
	}
	
	/// <summary>
	/// Burn timer: AddPyroDOT resets Duration rather than adding to it, and HealthDecay deals DOT
	/// health per second while Duration stays positive.
	/// </summary>
	public class PyroDOTParam {
		public const float DOT = 3f;
		public float Duration;
		
		public void Update() {
			if (Duration > 0) {
				Duration -= Time.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Totals the damage of each kind so the main cause of a death can be found.
	/// </summary>
	public class DamageTrackerParam {
		
		public enum DamageEnum {
			Rock = 0,
			Pyro,
			Gas,
			Exhaustion,
			TOTAL
		}
		
		/// <summary>
		/// Holds one entry per DamageEnum value, indexed by that value's integer.
		/// </summary>
		public List<float> DamageList = new List<float>();
		
		public DamageTrackerParam() {
			for (int i = 0, size = (int)DamageEnum.TOTAL; i < size; ++i) {
				DamageList.Add(0f);
			}
		}
		
		public void ResetDamage() {
			for (int i = 0; i < DamageList.Count; ++i) {
				DamageList[i] = 0f;
			}
		}
		
		/// <summary>
		/// Returns the kind with the largest total; the strict comparison makes ties go to the
		/// lower index, so all zeros yield Rock.
		/// </summary>
		public DamageEnum TopDeeps() {
			int id = -1;
			float val = float.MinValue;
			
			for (int i = 0; i < DamageList.Count; ++i) {
				if (DamageList[i] > val) {
					id = i;
					val = DamageList[i];
				}
			}
			
			return (DamageEnum)id;
		}
	}
	
	public float Health = 100f;
	[Range(1f, 100f)]
	public float Intelligent = 50f;
	public float Speed = 1f;
	
	private Animator animator_;
	private SpriteRenderer renderer_;
	private ColorBlinker colorBlinker_;
	
	/// <summary>
	/// Bit values packed into villagerFlag_ and read through the boolean properties below.
	/// </summary>
	public enum VillagerFlag {
		IsSaved = 1,
		InBuilding = 2,
		IsStupid = 4,
		IsSwimmer = 8,
		StartDecay = 16,
		IsSupplied = 32,
		IsMasked = 64,
		ParamedicAided = 128,
		IsEvacuating = 256,
		InVehicle = 512,
		InSpawner = 1024
	};
	
	public enum AnimState {
		Idle = 0,
		Run,
		Swim,
		Faint,
		Revive,
		Stupid,
		ThrowMask,
		/// <summary>
		/// Marks that the requested animation has already been played; AnimUpdate ignores it.
		/// </summary>
		PENDING,
		TOTAL
	};
	
	public DamageTrackerParam DamageTracker = new DamageTrackerParam();
	public Color NearDeathColor = Color.red;
	public Color NormalColor = Color.white;
	
	private PyroDOTParam pyroDOT_ = new PyroDOTParam();
	private PatrolParam patrol_ = new PatrolParam();
	/// <summary>
	/// Node the current route starts from, found as the node closest to the villager.
	/// </summary>
	private int startID_;
	private int currNode_;
	/// <summary>
	/// -1 means no active route; Update then patrols instead of calling RunUpdate.
	/// </summary>
	private int destID_ = -1;
	private List<int> waypoints_;
	private List<int> tempWaypoints_;
	/// <summary>
	/// Index in waypoints_ of the node being walked to; 0 means the villager is still heading to
	/// the start node.
	/// </summary>
	private int nextWaypoint_ = -1;
	private float eta_ = 0;
	
	private float throwTime_;
	
	private float prevHealth_;
	private HashSet<GasNodeLogic> gasNodeList_ = new HashSet<GasNodeLogic>();
	/// <summary>
	/// Static and shared by every villager; GasCollisionUpdate fills it and clears it in the same
	/// call.
	/// </summary>
	private static List<GasNodeLogic> gasRemoveList_ = new List<GasNodeLogic>();
	private GasNodeLogic highestGasNode_;
	
	private Color currColor_;
	/// <summary>
	/// Node IDs whose evac signs this villager has reached on the current route, passed to
	/// GenerateFakeTime; cleared on arrival.
	/// </summary>
	private HashSet<int> evacSignList_ = new HashSet<int>();
	
	private float timeElapse_ = 0f;
	private float timeToReach_ = 0f;

	/// <summary>
	/// While positive, RunUpdate scales speed by EvacSignSpeed; set to EVAC_ACCELERATION_TIME at a
	/// sign node.
	/// </summary>
	private float evacAccelerationTime_ = 0f;
	
	private Vector3 startPos_;
	private Vector3 endPos_;
	
	private Vector3 prevPos_;
	
	private AnimState currAnim_;
	/// <summary>
	/// Starting at PENDING makes sure the first real state set is always played.
	/// </summary>
	private AnimState prevAnim_ = AnimState.PENDING;
	
	private bool deathCounted_;
	
	private int villagerFlag_ = 0;
	
	[HideInInspector]
	public ZUpdater FootUpdater;
	
	public bool IsWAW {
		get { return VillagerType == VillagerEnum.WAW; }
	}
	
	public bool IsHuman {
		get { return VillagerType != VillagerEnum.Dog; }
	}
	
	public bool IsSaved {
		get { return (villagerFlag_ & (int)VillagerFlag.IsSaved) != 0; }
		set { SetVillagerFlag(VillagerFlag.IsSaved, value); }
	}
	
	public bool InBuilding {
		get { return (villagerFlag_ & (int)VillagerFlag.InBuilding) != 0; }
		set { SetVillagerFlag(VillagerFlag.InBuilding, value); }
	}
	
	public bool IsStupid {
		get { return (villagerFlag_ & (int)VillagerFlag.IsStupid) != 0; }
		set { SetVillagerFlag(VillagerFlag.IsStupid, value); }
	}
	
	public bool IsSwimmer {
		get { return (villagerFlag_ & (int)VillagerFlag.IsSwimmer) != 0; }
		set { SetVillagerFlag(VillagerFlag.IsSwimmer, value); }
	}
	
	public bool StartDecay {
		get { return (villagerFlag_ & (int)VillagerFlag.StartDecay) != 0; }
		set { SetVillagerFlag(VillagerFlag.StartDecay, value); }
	}
	
	public bool IsSupplied {
		get { return (villagerFlag_ & (int)VillagerFlag.IsSupplied) != 0; }
		set { SetVillagerFlag(VillagerFlag.IsSupplied, value); }
	}
	
	public bool IsMasked {
		get { return (villagerFlag_ & (int)VillagerFlag.IsMasked) != 0; }
		set { SetVillagerFlag(VillagerFlag.IsMasked, value); }
	}
	
	public bool ParamedicAided {
		get { return (villagerFlag_ & (int)VillagerFlag.ParamedicAided) != 0; }
		set { SetVillagerFlag(VillagerFlag.ParamedicAided, value); }
	}
	
	public bool IsEvacuating {
		get { return (villagerFlag_ & (int)VillagerFlag.IsEvacuating) != 0; }
		set { SetVillagerFlag(VillagerFlag.IsEvacuating, value); }
	}
	
	public bool InVehicle {
		get { return (villagerFlag_ & (int)VillagerFlag.InVehicle) != 0; }
		set { SetVillagerFlag(VillagerFlag.InVehicle, value); }
	}
	
	public bool InSpawner {
		get { return (villagerFlag_ & (int)VillagerFlag.InSpawner) != 0; }
		set { SetVillagerFlag(VillagerFlag.InSpawner, value); }
	}
	
	public bool IsDead {
		get { return Health <= 0f; }
	}
	
	public bool HealthIsLow {
		get { return Health <= GameData.Instance.VillagerData.LowHealth; }
	}
	
	public HashSet<GasNodeLogic> GasList {
		get { return gasNodeList_; }
	}
	
	public int CurrentDestination {
		get { return destID_; }
	}
	
	public int CurrentNode {
		get { return currNode_; }
	}
	
	public AnimState CurrentAnimState {
		get { return currAnim_; }
		set { currAnim_ = value; }
	}
	
	/// <summary>
	/// Rolls the villager's traits and tints the awareness circle. The awareness level is
	/// Intelligent divided by a quarter of CurrentMaxIntelligence, clamped to 0..4: with a maximum
	/// of 10 and intelligence 6, 6 / 2.5 = 2.4 gives level 2.
	/// </summary>
	public void InitProbability () {
		colorBlinker_ = GetComponent<ColorBlinker>();
		
		patrol_.Initialize(this);
		
		// WAW and technicians skip the rolls and always get fixed intelligence and swimming.
		if (IsWAW || IsTechnician) {
			IsStupid = false;
			IsSwimmer = true;
			Intelligent = 50f;

			AwarenessCircle.color = MainLevelScript.Instance.AwarenessCircleColors[Mathf.Clamp((int)(Intelligent / (MainLevelScript.Instance.CurrentMaxIntelligence / 4f)), 0, 4)];	

			var color = AwarenessCircle.color;
			// The circle's alpha follows the body's, scaled by the alpha of colour 0, as SetAlpha
			// does.
			color.a = MainLevelScript.Instance.AwarenessCircleColors[0].a * renderer_.color.a;
			AwarenessCircle.color = color;
		} else {
			float roll = UnityEngine.Random.Range(0f, 1f);
			// A stupid villager gets the minimum intelligence and never rolls for swimming.
			if (roll <= MainLevelScript.Instance.Stupidness) {
				IsStupid = true;
				Intelligent = 1f;
			} else {
				Intelligent = UnityEngine.Random.Range(1f, 10f);
			}
			
			int awarenessLevel = Mathf.Clamp((int)(Intelligent / (MainLevelScript.Instance.CurrentMaxIntelligence / 4f)), 0, 4);
			AwarenessCircle.color = MainLevelScript.Instance.AwarenessCircleColors[awarenessLevel];
			
			if (!IsStupid) {
				roll = UnityEngine.Random.Range(0f, 1f);
				if (roll <= MainLevelScript.Instance.NaturalSwimmer) {
					IsSwimmer = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Raises intelligence to the level's share of the maximum but never lowers it. With a maximum
	/// of 10, level 3 gives 7.5, which replaces 4 but not 9. Stupid villagers are unaffected.
	/// </summary>
	public void Educate(float maxIntelligence, int level) {
		if (IsStupid) {
			return;
		}
		
		float educatedIntilegence = maxIntelligence / 4f * level;
		if (educatedIntilegence > Intelligent) {
			Intelligent = educatedIntilegence;
			var color = MainLevelScript.Instance.AwarenessCircleColors[level];
			color.a = MainLevelScript.Instance.AwarenessCircleColors[level].a * renderer_.color.a;
			AwarenessCircle.color = color;
		}
	}
	
	/// <summary>
	/// Fetches the renderer itself when Awake has not yet assigned it.
	/// </summary>
	public void SetAlpha(float alpha) {
		if (renderer_ == null) {
			renderer_ = GetComponent<SpriteRenderer>();
		}
		{
			var color = renderer_.color;
			color.a = alpha;
			renderer_.color = color;
		}
		{
			var color = AwarenessCircle.color;
			color.a = MainLevelScript.Instance.AwarenessCircleColors[0].a * alpha;
			AwarenessCircle.color = color;
		}
	}
	
	/// <summary>
	/// Only acts on stupid villagers; once cured, they join an evacuation already underway.
	/// </summary>
	public void LeaderCure() {
		if (!IsStupid) {
			return;
		}

		IsStupid = false;
		
		if (MainLevelScript.Instance.ShouldEvacuate ||
			MainLevelScript.Instance.RedIsEvacuating && transform.position.x <= DisasterController.Instance.ZoneSeperation) {
			Evacuate();
		}
	}
	
	/// <summary>
	/// Revives the villager, equips a mask, and after the revive clip ends sends them to evacuate.
	/// </summary>
	public void ParamedicAid() {
		if (IsDead || InVehicle) {
			return;
		}
		
		AttendedByMedic = null;
		IsStupid = false;
		ParamedicAided = true;
		
		// Runs before health is restored, so a villager still at low health gets no mask here.
		SupplyMask();
		if (Health < 100f) {
			Health = 100f;
			currAnim_ = AnimState.Revive;
			DamageTracker.ResetDamage();
		}
		StartCoroutine(ReviveCoroutine());
		// Gas damage also stops through the ParamedicAided flag, which AddGas and HealthDecay
		// check.
		gasNodeList_.Clear();
	}
	
	/// <summary>
	/// A stupid villager plays the throw-mask animation and ends up with no mask.
	/// </summary>
	public void SupplyMask() {
		if (IsDead || HealthIsLow) {
			return;
		}
		
		if (IsStupid) {
			ThrowMask();
			return;
		} else {
			IsMasked = true;
			if (Mask != null) {
				Mask.SetActive(true);
			} else {
				Debug.LogWarning(name + " Mask object not define!");
			}
		}
	}
	
	/// <summary>
	/// Applies the multiplier to current health once per villager.
	/// </summary>
	public void SupplyHealth() {
		if (IsSupplied || IsStupid || IsDead) {
			return;
		}
		
		IsSupplied = true;
		Health *= GameData.Instance.VillagerData.SupplyMultiplier;
	}
	
	/// <summary>
	/// Plans the villager's escape route and starts the first leg. Stupid villagers go to a random
	/// stupid point. Others route to their targeted truck, or otherwise to whichever evac point
	/// gives the lowest eta on a path that actually ends there.
	/// </summary>
	public void Evacuate() {
		if (IsDead || IsSaved || InVehicle) {
			return;
		}
		
		IsEvacuating = true;
		InBuilding = false;
		StartDecay = true;
		gameObject.SetActive(true);
		SetAlpha(1f);
		
		if (IsStupid) {
			if (MainLevelScript.Instance.StupidPoints.Count > 0) {
				int i = UnityEngine.Random.Range(0, MainLevelScript.Instance.StupidPoints.Count);
				var node = MainLevelScript.Instance.StupidPoints[i];
				GoToDestination(node.NodeID);
			}
		} else {
			float eta;
			eta_ = float.MaxValue;
			
			startID_ = MainLevelScript.Instance.FindClosestNode(transform.position);
			currNode_ = startID_;
			int firstBlocked;
			// Called before any CalculateOptimal, using intelligence and the signs seen so far.
			AStarAlgorithm.Instance.GenerateFakeTime(Intelligent, evacSignList_);
			
			
			int pointCounter = 0;
			if (TargetedTruck != null) {
				tempWaypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta, out firstBlocked, this, startID_, TargetedTruck.Node.NodeID);

				// A path that does not end at the requested node means it is blocked, so the route
				// is rebuilt to end at firstBlocked.
				if (tempWaypoints_[tempWaypoints_.Count - 1] == TargetedTruck.Node.NodeID) {
					eta_ = eta;
					destID_ = TargetedTruck.Node.NodeID;
					waypoints_ = tempWaypoints_;
				} else {
					int destination = firstBlocked;
					eta_ = eta;
					waypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta_, out firstBlocked, this, startID_, destination);
					destID_ = destination;
				}
			} else {
				foreach (var node in MainLevelScript.Instance.EvacPoints) {
					++pointCounter;
				
					tempWaypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta, out firstBlocked, this, startID_, node.Value.NodeID);
				
					if (eta_ > eta) {
						if (tempWaypoints_[tempWaypoints_.Count - 1] == node.Value.NodeID) {
							eta_ = eta;
							destID_ = node.Value.NodeID;
							waypoints_ = tempWaypoints_;
							IsWaterStuck = false;
						} else {
							// Falls back only on the last evac point, and only if none was
							// reachable, routing to that point's first blocked node.
							if (eta_ == float.MaxValue && pointCounter == MainLevelScript.Instance.EvacPoints.Count) {
								int destination = firstBlocked;
								eta_ = eta;
								waypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta_, out firstBlocked, this, startID_, destination);
								destID_ = destination;
								IsWaterStuck = true;
							}
						}
					}
				}
			}
			
			// The first leg runs from the current position to the start node; z is zeroed so
			// distances are measured in the plane.
			timeElapse_ = 0f;
			startPos_ = transform.position;
			endPos_ = AStarAlgorithm.Instance.GetNodePosition(startID_);
			nextWaypoint_ = 0;
			
			startPos_.z = 0;
			endPos_.z = 0;
			
			// Leg time is distance over speed: 3 units at speed 1.5 takes 2 seconds before the
			// health and sign modifiers.
			timeToReach_ = (startPos_ - endPos_).magnitude / (IsTechnician ? GameData.Instance.SpeedData.TechnicianSpeed : Speed);
			if (!HealthIsLow) {
				currAnim_ = AnimState.Run;
			}
		}
	}
	
	/// <summary>
	/// Routes to a given node, shortening the route to the first blocked node when the destination
	/// can't be reached. RunUpdate also calls it to replan after an evac sign.
	/// </summary>
	public void GoToDestination(int destID) {
		destID_ = destID;
		startID_ = MainLevelScript.Instance.FindClosestNode(transform.position);
		AStarAlgorithm.Instance.GenerateFakeTime(Intelligent, evacSignList_);
		
		int firstBlocked;
		waypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta_, out firstBlocked, this, startID_, destID_);
		if (waypoints_[waypoints_.Count - 1] != destID_) {
			destID_ = firstBlocked;
			waypoints_ = AStarAlgorithm.Instance.CalculateOptimal(out eta_, out firstBlocked, this, startID_, destID_);
		}

		timeElapse_ = 0f;
		startPos_ = transform.position;
		endPos_ = AStarAlgorithm.Instance.GetNodePosition(startID_);
		nextWaypoint_ = 0;
		
		startPos_.z = 0;
		endPos_.z = 0;
		
		timeToReach_ = (startPos_ - endPos_).magnitude / (IsTechnician ? GameData.Instance.SpeedData.TechnicianSpeed : Speed);
		if (!HealthIsLow) {
			currAnim_ = AnimState.Run;
		}
	}
	
	public void SetFaint() {
		currAnim_ = AnimState.Faint;
	}
	
	/// <summary>
	/// Guarded by deathCounted_, so the level and building death counts rise only once; technician
	/// deaths are not counted by the level.
	/// </summary>
	public void Kill() {
		if (deathCounted_) {
			return;
		}
		
		Health = 0f;
		
		if (!IsTechnician) {
			MainLevelScript.Instance.KillVillager();
		}
		deathCounted_ = true;
		gameObject.SetActive(false);
		
		if (InBuilding) {
			BuildingReside.AddDeath();
		}
	}
	
	public void AddPyroDOT() {
		pyroDOT_.Duration = GameData.Instance.PyroDotDuration;
	}
	
	/// <summary>
	/// Tracks every gas node the villager stands in and keeps the one with the highest
	/// DamageOverTime, which HealthDecay applies. The set ignores a node added twice.
	/// </summary>
	public void AddGas(GasNodeLogic gasNode) {
		if (IsDead || IsSaved || ParamedicAided) {
			return;
		}
		
		if (highestGasNode_ == null) {
			highestGasNode_ = gasNode;
		} else {
			highestGasNode_ = highestGasNode_.DamageOverTime < gasNode.DamageOverTime ? gasNode : highestGasNode_;
		}
		gasNodeList_.Add(gasNode);
	}
	
	/// <summary>
	/// When the strongest node leaves, the remaining nodes are rescanned for the new maximum; an
	/// empty set leaves it null.
	/// </summary>
	public void RemoveGas(GasNodeLogic gasNode) {
		gasNodeList_.Remove(gasNode);
		if (highestGasNode_ == gasNode) {
			highestGasNode_ = null;
			foreach (var otherNode in gasNodeList_) {
				if (highestGasNode_ == null) {
					highestGasNode_ = otherNode;
				}
				highestGasNode_ = highestGasNode_.DamageOverTime < otherNode.DamageOverTime ? otherNode : highestGasNode_;
			}
		}
	}
	
	public void SetVillagerFlag(VillagerFlag flag, bool val) {
		if (val) {
			villagerFlag_ |= (int)flag;
		} else {
			villagerFlag_ &= ~((int)flag);
		}
	}
	
	/// <summary>
	/// While throwTime_ is positive, Update skips movement and patrolling; the extra 0.01 seconds
	/// lets the clip finish.
	/// </summary>
	public void ThrowMask() {
		throwTime_ = AnimationClips.ThrowMaskClip.length + 0.01f;
		currAnim_ = AnimState.ThrowMask;
	}
	
	void Awake() {
		FootUpdater = GetComponent <ZUpdater>();
		prevPos_ = transform.position;
		animator_ = GetComponent <Animator>();
		if (renderer_ == null) {
			renderer_ = GetComponent<SpriteRenderer>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Dead and saved villagers are fully frozen.
		if (IsDead || IsSaved) {
			return;
		}
		
		if (DisasterController.Instance.PyroclasticFlow.IsFlowing) {
			var script = DisasterController.Instance.PyroclasticFlow;
			if (script.PyroclasticScan(transform.position.x)) {
				++EndGameData.Instance.VillagersKilledByPyroflow;
				Kill();
				return;
			}
		}
		
		pyroDOT_.Update();

		AnimUpdate();
		HealthDecay();
		GasCollisionUpdate();
		
		if (throwTime_ > 0f) {
			throwTime_ -= Time.deltaTime;
			// Once the throw ends, an evacuating villager with waypoints left goes back to
			// running, or to swimming on a water leg.
			if (throwTime_ <= 0f && !HealthIsLow && IsEvacuating && nextWaypoint_ < waypoints_.Count) {
				currAnim_ = nextWaypoint_ == 0 || AStarAlgorithm.Instance.GetPathType(waypoints_[nextWaypoint_-1], waypoints_[nextWaypoint_]) != AStarAlgorithm.PathType.Water ? AnimState.Run : AnimState.Swim;
			}
			return;
		}
		
		if (destID_ != -1) {
			RunUpdate();
		} else if (!InBuilding && !HealthIsLow && !IsEvacuating) {
			patrol_.Update();
		}
		
		// A sprite that moves right gets x scale -1, and one that moves left gets 1; its facing is
		// unchanged when x stays the same.
		if (prevPos_.x != transform.position.x) {
			Vector3 scale = transform.localScale;
			scale.x = prevPos_.x < transform.position.x ? -1 : 1;
			transform.localScale = scale;
		}
		prevPos_ = transform.position;
	}
	
	/// <summary>
	/// Plays a clip only when the requested state differs from the last one played, then sets the
	/// request to PENDING so later frames do nothing until a new state is set.
	/// </summary>
	private void AnimUpdate() {
		if (currAnim_ == AnimState.PENDING) {
			return;
		}
		if (currAnim_ == prevAnim_) {
			return;
		}

		switch (currAnim_) {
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
		case AnimState.Revive:
			animator_.Play(AnimationClips.ReviveClip.name);
			break;
		// The stupid state reuses the idle clip.
		case AnimState.Stupid:
			animator_.Play(AnimationClips.IdleClip.name);
			break;
		case AnimState.ThrowMask:
			animator_.Play(AnimationClips.ThrowMaskClip.name);
			break;
		}
		
		prevAnim_ = currAnim_;
		currAnim_ = AnimState.PENDING;
	}
	
	/// <summary>
	/// Applies this frame's damage and handles fainting, death and warning colours. Above low
	/// health, damage is split into exhaustion, burn and gas and tracked by kind; at low health a
	/// fixed faster decay applies and is not tracked.
	/// </summary>
	private void HealthDecay() {
		if (AttendedByMedic != null || InVehicle) {
			return;
		}
		
		if (!HealthIsLow) {
			// Normal health decreasing.
			float damage = Time.deltaTime * (StartDecay ? GameData.Instance.VillagerData.DefaultDecay : 0f);
			Health -= damage;
			DamageTracker.DamageList[(int)DamageTrackerParam.DamageEnum.Exhaustion] += damage;
			
			// Calculate pyroclastic burn
			damage = Time.deltaTime * (pyroDOT_.Duration > 0f ? PyroDOTParam.DOT : 0f);
			Health -= damage;
			DamageTracker.DamageList[(int)DamageTrackerParam.DamageEnum.Pyro] += damage;
			
			// Calculate general gas
			if (!ParamedicAided) {
				// A mask halves only the global VillagerDOT; the strongest gas node's damage
				// always applies in full.
				damage = Time.deltaTime * (DisasterController.Instance.VillagerDOT * (IsMasked ? 0.5f : 1f) + (highestGasNode_ != null ? highestGasNode_.DamageOverTime : 0));
				Health -= damage;
				DamageTracker.DamageList[(int)DamageTrackerParam.DamageEnum.Gas] += damage;
			}
			
			if (HealthIsLow) {
				// Dropping to low health while swimming kills at once; otherwise the villager
				// faints.
				if (prevAnim_ == AnimState.Swim) {
					Health = 0f;
				} else {
					currAnim_ = AnimState.Faint;
				}
			}
		} else {
			// Exaggerated health decrease.
			Health -= GameData.Instance.VillagerData.LowHealthDecay * Time.deltaTime;
		}
		
		if (IsDead) {
			Kill();
			// The largest damage total picks which end-game counter rises; an exhaustion death
			// rises none.
			var deep = DamageTracker.TopDeeps();
			switch (deep) {
			case DamageTrackerParam.DamageEnum.Gas:
				++EndGameData.Instance.VillagersOutOfOxygen;
				break;
			case DamageTrackerParam.DamageEnum.Pyro:
				++EndGameData.Instance.VillagersKilledByPyroflow;
				break;
			case DamageTrackerParam.DamageEnum.Rock:
				++EndGameData.Instance.VillagersKilledByRock;
				break;
			}
		}

		// Each block fires only on the frame health crosses a threshold, comparing against the
		// previous frame's health.
		if (prevHealth_ < GameData.Instance.VillagerData.WarnHealth &&
			Health >= GameData.Instance.VillagerData.WarnHealth) {
			colorBlinker_.SetBlinking(false);
			colorBlinker_.SetColor(colorBlinker_.DefaultColor);
		}
		if (prevHealth_ > GameData.Instance.VillagerData.WarnHealth &&
			Health <= GameData.Instance.VillagerData.WarnHealth) {
			colorBlinker_.SetBlinking(true);
			colorBlinker_.SetColor(colorBlinker_.DefaultColor);
		}
		if (prevHealth_ > GameData.Instance.VillagerData.DangerHealth &&
			Health <= GameData.Instance.VillagerData.DangerHealth) {
			colorBlinker_.SetBlinking(false);
			colorBlinker_.SetColor(NearDeathColor);
		}
		prevHealth_ = Health;
	}
	
	/// <summary>
	/// Moves the villager along the current leg and, on arrival, moves on to the next waypoint or
	/// finishes the route. Progress speed is scaled by cows, evac signs and health: at 80 health it
	/// is 0.8; at low health (Health - 39) / 100 is used, so 49 gives 0.1 and 39 or less stops the
	/// villager.
	/// </summary>
	private void RunUpdate() {
		if (destID_ == -1) {
			return;
		}
		
		timeElapse_ += Time.deltaTime *
			(MainLevelScript.Instance.CowScan(transform) ? GameData.Instance.SpeedData.CowReduction : 1f) *
			(evacAccelerationTime_ > 0f ? GameData.Instance.SpeedData.EvacSignSpeed : 1f) *
			(HealthIsLow ? Mathf.Clamp01((Health - 39) / 100) : (Health / 100));
		
		float t = Mathf.Clamp01(timeElapse_ / timeToReach_);
		
		Vector3 pos = OddityInterpolate.Interpolate(t, startPos_, endPos_, OddityInterpolate.Linear);
		pos.z = transform.position.z;
		transform.position = pos;
		
		evacAccelerationTime_ -= Time.deltaTime;
		
		if (timeElapse_ >= timeToReach_) {
			var currNode = MainLevelScript.Instance.GetNode(waypoints_[nextWaypoint_]);

			// Checking for evac signs.
			if (currNode.HasEvacSign) {
				if (!evacSignList_.Contains(waypoints_[nextWaypoint_])) {
					evacSignList_.Add(waypoints_[nextWaypoint_]);
					// This resets nextWaypoint_ to 0, so the increment below moves on to index 1
					// of the new path.
					GoToDestination(destID_);
				}
				
				evacAccelerationTime_ = EVAC_ACCELERATION_TIME;
			}

			// Motorbike hooking.
			if (!IsTechnician && currNode.Motorbike != null) {
				currNode.Motorbike.BoardBike(this);
			}
			
			timeElapse_ = 0f;
			++nextWaypoint_;
			// Past the last waypoint, the outcome depends on the destination, and then the route
			// is cleared.
			if (nextWaypoint_ >= waypoints_.Count) {
				if (IsTechnician) {
					// A technician is saved only at the volcano node, but the boat or
					// CreateSeisPizza step runs on any arrival.
					if (MainLevelScript.Instance.VolcanoID == destID_) {
						IsSaved = true;
						gameObject.SetActive(false);
					}

					if (MainLevelScript.Instance.HasVolcanoBoat) {
						MainLevelScript.Instance.ActivateBoat();
					} else {
						MainLevelScript.Instance.CommunityCenter.CreateSeisPizza();
					}
				} else if (MainLevelScript.Instance.EvacPoints.ContainsKey(destID_)) {
					gameObject.SetActive(false);
					MainLevelScript.Instance.SaveVillager(this);
				} else if (TargetedTruck != null && TargetedTruck.Node.NodeID == destID_) {
					TargetedTruck.BoardTruck(this);
				}
				
				currNode_ = destID_;
				destID_ = -1;
				evacSignList_.Clear();
				currAnim_ = IsStupid ? AnimState.Stupid : AnimState.Idle;
				return;
			}
			
			
			// Each new leg takes its foot height, speed factor and run or swim animation from the
			// path between the two waypoints.
			FootUpdater.Foot.y = AStarAlgorithm.Instance.GetPathFoot(waypoints_[nextWaypoint_-1], waypoints_[nextWaypoint_]);
			startPos_ = transform.position;
			endPos_ = AStarAlgorithm.Instance.GetNodePosition(waypoints_[nextWaypoint_]);
			
			startPos_.z = 0;
			endPos_.z = 0;
			
			float pathSpeed = AStarAlgorithm.Instance.GetPathSpeed(waypoints_[nextWaypoint_-1], waypoints_[nextWaypoint_]);
			timeToReach_ = (startPos_ - endPos_).magnitude / ((IsTechnician ? GameData.Instance.SpeedData.TechnicianSpeed : Speed) * pathSpeed);
			currNode_ = waypoints_[nextWaypoint_ - 1];
			if (!HealthIsLow) {
				currAnim_ = AStarAlgorithm.Instance.GetPathType(waypoints_[nextWaypoint_-1], waypoints_[nextWaypoint_]) != AStarAlgorithm.PathType.Water ? AnimState.Run : AnimState.Swim;
			}
		}
	}
	
	/// <summary>
	/// Drops gas nodes the villager has moved out of; they are gathered first because the set can't
	/// change during foreach.
	/// </summary>
	private void GasCollisionUpdate() {
		if (gasNodeList_.Count <= 0) {
			return;
		}
		
		foreach (var gasNode in gasNodeList_) {
			bool collided = GameData.RadiusScan(transform.position, gasNode.transform.position, gasNode.Radius);
			if (!collided) {
				gasRemoveList_.Add(gasNode);
			}
		}
		
		foreach (var removeNode in gasRemoveList_) {
			RemoveGas(removeNode);
		}
		gasRemoveList_.Clear();
	}
	
	/// <summary>
	/// Waits for the revive clip plus a small margin before evacuating.
	/// </summary>
	private IEnumerator ReviveCoroutine() {
		yield return new WaitForSeconds(AnimationClips.ReviveClip.length + 0.05f);
		Evacuate();
	}
}
