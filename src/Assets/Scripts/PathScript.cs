/*
 * Represents one graph edge between nodes StartID and EndID as a rotated, x-scaled rod, and uses a
 * point-against-rod test to decide where a road, bridge or stairs may be placed. Each Build method
 * checks the edge's Type and Road, runs the point through LineScan, updates the edge speed in
 * AStarAlgorithm, spawns a prefab and sets its ZUpdater Foot from the higher endpoint. The Scan
 * methods repeat those checks without changing anything.
 */
using UnityEngine;

public class PathScript : MonoBehaviour {

	/// <summary>
	/// Half-thickness of the hit band used by LineScan: a point counts as on the path when it lies
	/// within this distance of the rod's centre line.
	/// </summary>
	private const float LINE_WIDTH = 0.5f;
	[HideInInspector]
	public Transform PathTable;
	[HideInInspector]
	public int StartID;
	[HideInInspector]
	public int EndID;
	[HideInInspector]
	public GameObject Road;

	//For unrepairing path calculation purposes
	[HideInInspector]
	public AStarAlgorithm.PathType OldType;
	[HideInInspector]
	public AStarAlgorithm.PathType Type;
	[HideInInspector]
	public float OffsetFoot;

	/// <summary>
	/// Same test as LineScan but with a caller-given half-thickness. It first rejects points
	/// farther from the centre than half the x scale, which is the rod's length, then measures
	/// perpendicular distance. Example: with localScale.x 4, a point 2.5 away gives 6.25 &gt; 4 and
	/// fails before the angle is read.
	/// </summary>
	public bool LineScanExtended(Vector2 pos, float radius)
	{
		Vector2 vPlayerPos = pos - new Vector2 (this.transform.position.x, this.transform.position.y);

		//comment this optimization for simple rod sweeping
		if (vPlayerPos.sqrMagnitude >
			this.transform.localScale.x * this.transform.localScale.x * .25f)
			return false;

		float fRodAngleInRadians = Mathf.Deg2Rad * this.transform.rotation.eulerAngles.z;

		// Unit normal to the rod's direction (cos, sin) at its z rotation, so the absolute dot
		// product below is the point's perpendicular distance from the centre line.
		Vector2 vMyNormal = new Vector2 (-Mathf.Sin (fRodAngleInRadians), Mathf.Cos (fRodAngleInRadians));

		float fDistance = Mathf.Abs (Vector2.Dot (vPlayerPos, vMyNormal));
		if (fDistance > radius)
			return false;
		return true;
	}

	/// <summary>
	/// Hit test used by every Build and Scan method; the circle check keeps points beyond the rod's
	/// ends from matching the infinite line through it.
	/// </summary>
	bool LineScan(Vector2 pt)
	{
		Vector2 vPlayerPos = pt - new Vector2 (this.transform.position.x, this.transform.position.y);

		//comment this optimization for simple rod sweeping
		if (vPlayerPos.sqrMagnitude >
			this.transform.localScale.x * this.transform.localScale.x * .25f)
			return false;
		
		float fRodAngleInRadians = Mathf.Deg2Rad * this.transform.rotation.eulerAngles.z;

		Vector2 vMyNormal = new Vector2 (-Mathf.Sin (fRodAngleInRadians), Mathf.Cos (fRodAngleInRadians));

		float fDistance = Mathf.Abs (Vector2.Dot (vPlayerPos, vMyNormal));
		if (fDistance > LINE_WIDTH)
			return false;
		return true;
	}

	public bool BuildRoad(Vector2 pt)
	{
		if (Type != AStarAlgorithm.PathType.Normal)
			return false;

		if (LineScan (pt)) {
			// An existing Road, or a speed already at or above road speed, shows the localized
			// RoadExist message; a point that misses returns false silently.
			if (Road != null || (AStarAlgorithm.Instance.GetPathSpeed (StartID, EndID) >= GameData.Instance.SpeedData.RoadSpeed))
			{
				MainLevelScript.Instance.HUD.IGM.SetMessage(MainLevelScript.Instance.LoadedLanguage["RoadExist"].str);
				return false;
			}
		}
		else
			return false;

		AStarAlgorithm.Instance.UpdatePathSpeed (StartID, EndID, GameData.Instance.SpeedData.RoadSpeed, AStarAlgorithm.PathType.Normal);
		GameObject road = GameObject.Instantiate (MainLevelScript.Instance.ToolPrefabs.RoadPrefab);
		// Shares the path's centre and rotation, shifted 0.1 along negative z, and stretches only
		// x so the prefab keeps its own width.
		road.transform.position = this.transform.position - Vector3.forward * 0.1f;
		road.transform.rotation = this.transform.rotation;
		road.transform.localScale = new Vector2 (this.transform.localScale.x, road.transform.localScale.y);
		road.transform.SetParent (PathTable);
		Road = road;

		// Foot is set relative to the spawned object's own position, at the higher of the two node
		// heights. Example: nodes at y 2 and 5 with the road at y 3.5 give Foot.y = OffsetFoot +
		// 1.5 plus Epsilon.
		float height = AStarAlgorithm.Instance.GetNodePosition(StartID).y < AStarAlgorithm.Instance.GetNodePosition(EndID).y ? AStarAlgorithm.Instance.GetNodePosition (EndID).y : AStarAlgorithm.Instance.GetNodePosition (StartID).y;
		Road.GetComponent<ZUpdater> ().Foot.y = OffsetFoot + (height - road.transform.position.y) + Mathf.Epsilon;
		return true;
	}

	public bool BuildBridge(Vector2 pt)
	{
		// Bridges only span Water or Chasm edges that have no Road yet.
		if ((Type != AStarAlgorithm.PathType.Water && Type != AStarAlgorithm.PathType.Chasm) || Road != null)
			return false;
		
		if(!LineScan(pt))
			return false;

		AStarAlgorithm.Instance.UpdatePathSpeed (StartID, EndID, GameData.Instance.SpeedData.BridgeSpeed, AStarAlgorithm.PathType.Normal);
		GameObject road = GameObject.Instantiate (MainLevelScript.Instance.ToolPrefabs.BridgePrefab);
		road.transform.position = this.transform.position - Vector3.forward * 0.1f;
		road.transform.rotation = this.transform.rotation;
		// The extra 0.1 in x makes the bridge slightly longer than the path rod it covers.
		road.transform.localScale = new Vector2 (this.transform.localScale.x + 0.1f, road.transform.localScale.y);
		road.transform.SetParent (PathTable);
		// Both the local Type and the pathfinder's type become Normal, so the bridge checks above
		// fail for this edge from now on.
		Type = AStarAlgorithm.PathType.Normal;
		AStarAlgorithm.Instance.SetPathType (AStarAlgorithm.PathType.Normal, StartID, EndID);
		Road = road;

		float height = AStarAlgorithm.Instance.GetNodePosition(StartID).y < AStarAlgorithm.Instance.GetNodePosition(EndID).y ? AStarAlgorithm.Instance.GetNodePosition (EndID).y : AStarAlgorithm.Instance.GetNodePosition (StartID).y;
		Road.GetComponent<ZUpdater> ().Foot.y = OffsetFoot + (height - road.transform.position.y) + Mathf.Epsilon;

		MainLevelScript.Instance.EvacuateWaterStuck ();
		MainLevelScript.Instance.EvacuateNode (StartID);
		MainLevelScript.Instance.EvacuateNode (EndID);

		return true;
	}

	public bool BuildStairs(Vector2 pt)
	{
		if (Type != AStarAlgorithm.PathType.Slope || Road != null)
			return false;
		
		if(!LineScan(pt))
			return false;

		AStarAlgorithm.Instance.UpdatePathSpeed (StartID, EndID, GameData.Instance.SpeedData.StairsSpeed, AStarAlgorithm.PathType.Normal);
		GameObject stairs = GameObject.Instantiate (MainLevelScript.Instance.ToolPrefabs.StairsPrefab);
		// Stairs take their geometry from the two node positions through StairsLogic instead of
		// copying this rod's transform.
		StairsLogic stairsLogic = stairs.GetComponent<StairsLogic> ();
		stairsLogic.StartPosition = AStarAlgorithm.Instance.GetNodePosition (StartID);
		stairsLogic.EndPosition = AStarAlgorithm.Instance.GetNodePosition (EndID);
		stairsLogic.RescaleStairs ();
		// Setting Type to Normal makes ScanStairs and BuildStairs fail for this edge afterwards.
		Type = AStarAlgorithm.PathType.Normal;
		Road = stairs;

		float height = AStarAlgorithm.Instance.GetNodePosition(StartID).y < AStarAlgorithm.Instance.GetNodePosition(EndID).y ? AStarAlgorithm.Instance.GetNodePosition (EndID).y : AStarAlgorithm.Instance.GetNodePosition (StartID).y;
		Road.GetComponent<ZUpdater> ().Foot.y = OffsetFoot + (height - stairs.transform.position.y) + Mathf.Epsilon;

		MainLevelScript.Instance.EvacuateNode (StartID);
		MainLevelScript.Instance.EvacuateNode (EndID);
		return true;
	}

	/// <summary>
	/// Each Scan method mirrors its Build counterpart's type and Road checks plus the LineScan hit,
	/// with no side effects; ScanRoad does not apply BuildRoad's speed check.
	/// </summary>
	public bool ScanRoad(Vector2 pt)
	{
		if (Type != AStarAlgorithm.PathType.Normal || Road != null)
			return false;

		return LineScan (pt);
	}

	public bool ScanBridge(Vector2 pt)
	{
		if ((Type != AStarAlgorithm.PathType.Water && Type != AStarAlgorithm.PathType.Chasm) || Road != null)
			return false;

		return LineScan (pt);
	}

	public bool ScanStairs(Vector2 pt)
	{
		if (Type != AStarAlgorithm.PathType.Slope || Road != null)
			return false;

		return LineScan (pt);
	}
}
