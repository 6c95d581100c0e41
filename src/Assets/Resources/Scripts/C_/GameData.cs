/*
 * Holds game-wide settings and helpers: static level, difficulty and language values, tuning data
 * set on the scene instance, the player's tool selection, and 2D geometry tests. The tool sets are
 * static, so the selection and suggestions outlive any one GameData, while ToolStrings and the
 * volumes live on the object reached through Instance. Tool methods that take an int use it as an
 * index into ToolStrings to get the key stored in the sets. The scan functions are static and
 * share ProjectionVector, and CapsuleScan carries each circle's radius in the z component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//Manages simple game data
public class GameData : MonoBehaviour {
    public const int TOTAL_VOICE_SFX = 11;
    public const int MAX_TOOL = 8;
    public static string LevelFile = "HillVillage";
    public static DifficultyEnum Difficulty = DifficultyEnum.Easy;
    public static string Language = "English";

    /// <summary>
    /// Set only by the first GameData to wake; later instances leave it unchanged.
    /// </summary>
    public static GameData Instance;

    static HashSet<string> selectedTools_ = new HashSet<string>();
    static HashSet<string> suggestedTools_ = new HashSet<string>();

    public Sprite EmptyTexture;

    public float CementBuildingThreshold = 50;
    public float PyroDotDuration = 6;

    public VillagerHealthParam VillagerData;
    public SpeedDataParam SpeedData;
	public float MasterVolume = 1;
	public float SoundVolume = 1;
	public float AmbientVolume = 0.2f;
    public List<string> ToolStrings = new List<string>();

    public Vector2 AxisY = Vector2.up;

    #region Utility
    /// <summary>
    /// Any value outside the three cases falls back to Intermediate.
    /// </summary>
    public static string DifficultyKey {
        get {
            switch(Difficulty) {
                case DifficultyEnum.Easy:
                    return "Beginner";
                case DifficultyEnum.Normal:
                    return "Intermediate";
                case DifficultyEnum.Hard:
                    return "Advanced";
            }

            return "Intermediate";
        }
    }
    #endregion

    [System.Serializable]
    public class VillagerHealthParam {
        public float DefaultDecay = 0.05f;
        public float AshDecay = 5;
        public float GasDecay = 23;
        public float LowHealthDecay = 1.6f;
        public float WarnHealth = 25;
        public float DangerHealth = 10;
        public float LowHealth = 40;
        public float SupplyMultiplier = 2;
    }

    [System.Serializable]
    public class SpeedDataParam {
        public float RoadSpeed = 2;
        public float BridgeSpeed = 2;
        public float StairsSpeed = 2;
        public float EvacSignSpeed = 4;
        public float WaterSpeed = 0.25f;
        public float CliffSpeed = 0.25f;
        public float TechnicianSpeed = 1.1f;
        public float CowSpeed = 1;
        public float CowReduction = 0.5f;
    }

    public enum DifficultyEnum {
        Easy,
        Normal,
        Hard,
    }

    public int NumberOfTools {
        get {
            return selectedTools_.Count;
        }
    }

    /// <summary>
    /// True once eight tools are selected, after which ToggleTools refuses further additions.
    /// </summary>
    public bool MaxTools {
        get {
            return selectedTools_.Count >= MAX_TOOL;
        }
    }

    public HashSet<string> SuggestedTools {
        get {
            return suggestedTools_;
        }
    }

    void Awake () {
        if (Instance == null) {
            Instance = this;
        }

        AxisY.Normalize ();
    }

    public void ClearTools () {
        selectedTools_.Clear ();
    }

    public void ClearSuggestion () {
        suggestedTools_.Clear ();
    }

    public void AddSuggestion (int id) {
        suggestedTools_.Add(ToolStrings [id]);
    }

    public bool ToolExist (int id) {
        return selectedTools_.Contains (ToolStrings [id]);
    }

    public bool ToolExist (string key) {
        return selectedTools_.Contains (key);
    }

    /// <summary>
    /// Removes the key if selected, otherwise adds it unless the limit is reached; on that early
    /// return the border is left as it was. Otherwise the border is shown exactly when the key ends
    /// up selected.
    /// </summary>
    public void ToggleTools (string key, GameObject border) {
        if (selectedTools_.Contains (key)) {
            selectedTools_.Remove (key);
        }
        else {
            if (GameData.Instance.MaxTools) {
                return;
            }

            selectedTools_.Add (key);
        }

        border.SetActive (selectedTools_.Contains (key));
    }

    /// <summary>
    /// Same toggle as above for the key at ToolStrings[id], with no border to update.
    /// </summary>
    public void ToggleTools (int id) {
        string key = ToolStrings[id];
        if (selectedTools_.Contains(key)) {
            selectedTools_.Remove(key);
        }
        else {
            if (GameData.Instance.MaxTools) {
                return;
            }

            selectedTools_.Add (key);
        }
    }

    /// <summary>
    /// Fills toolList slots 0, 1, 2 and on with the icon and release event of each selected key, in
    /// HashSet enumeration order. toolList needs at least as many entries as selected tools, and
    /// slots past the selection keep their old values.
    /// </summary>
    public void InitToolkit (List<ToolkitScript.ToolParam> toolList) {
        int index = 0;
        foreach (string key in selectedTools_) {
            toolList[index].DragImage.sprite = MainLevelScript.Instance.RetrieveToolIcon(key);
            toolList [index].ReleaseEvent = key;

            ++index;
        }
    }

    /// <summary>
    /// A 64x32 sprite with ratio 0.5 gets a 32x16 rect; SetImageSizeRatio does the same.
    /// </summary>
    public static void ImageAutoRescale (Image img, float ratio = 1) {
        img.rectTransform.SetSize (new Vector2 (img.sprite.rect.width, img.sprite.rect.height) * ratio);
    }

    public static GameObject RetrievePrefab (string prefabPath) {
        GameObject prefab = Resources.Load<GameObject>("Prefab/" + prefabPath);
        return prefab;
    }

    public static void SetImageSizeRatio (Image img, float ratio = 1) {
        img.rectTransform.SetSize (new Vector2 (img.sprite.rect.width, img.sprite.rect.height) * ratio);
    }
    #region Scan Functions

	/// <summary>
	/// Hits are inclusive. Example: start (0,0,1), end (10,0,1), collider (5,1.5,0.5) gives radiusA
	/// 1.5 and misses both end circles. It projects to (5,0) inside the segment, and its offset
	/// (0,1.5) has squared length 2.25, equal to sumSqr, so the result is true.
	/// </summary>
	public static bool CapsuleScan(Vector3 startCircle, Vector3 endCircle, Vector3 circleCollider) {
		float radiusA = startCircle.z + circleCollider.z;
        float radiusB = endCircle.z + circleCollider.z;
        Vector2 p1 = (Vector2)startCircle;
        Vector2 p2 = (Vector2)endCircle;
        Vector2 cc1 = (Vector2)circleCollider;
        Vector2 cc1ToP1 = cc1 - p1;
        Vector2 cc1ToP2 = cc1 - p2;
        Vector2 p1Top2 = p2 - p1;

        float sumSqr = radiusA * radiusA;

        //If exist in circle range
        if (cc1ToP1.sqrMagnitude <= sumSqr || cc1ToP2.sqrMagnitude <= radiusB*radiusB) {
            return true;
        }

        //Use projection
        float dotP = Vector2.Dot(cc1ToP1,p1Top2);

        // At or behind the start, only the start circle test above could have hit.
        if (dotP <= 0.0f) {       //p1 is close to cc the most
            return false;
		}

        Vector2 projVec = ProjectionVector(p1Top2, cc1ToP1, dotP);
        if (projVec.sqrMagnitude > p1Top2.sqrMagnitude) {       //cc projection is not on p1 - p2
            return false;
        }

        //Compare with projection on the line with circleCollider
        if ((cc1ToP1 - projVec).sqrMagnitude <= sumSqr) {
            return true;
        }

        return false;
	}

	public static bool RadiusScan(Vector2 hitPt, Vector2 colPt, float radius = 0.5f) {
		return (hitPt - colPt).sqrMagnitude <= (radius * radius);
	}

	/// <summary>
	/// dist receives the squared distance, so compare it with radius squared.
	/// </summary>
	public static bool RadiusScan(Vector2 hitPt, Vector2 colPt, float radius, out float dist) {
		Vector2 diff = hitPt - colPt;
		dist = diff.sqrMagnitude;
		return dist <= (radius * radius);
	}

	/// <summary>
	/// Uses a dot product the caller already has, so CapsuleScan does not recompute it; a
	/// zero-length projectionOnto gives non-finite components.
	/// </summary>
	public static Vector2 ProjectionVector(Vector2 projectionOnto, Vector2 dirVec, float dotProduct) {
        return (dotProduct / projectionOnto.sqrMagnitude) * projectionOnto;
	}

	public static Vector2 ProjectionVector(Vector2 projectionOnto, Vector2 dirVec) {
        float dotProduct = Vector2.Dot(projectionOnto, dirVec);
        return (dotProduct / projectionOnto.sqrMagnitude) * projectionOnto;
	}

    /// <summary>
    /// Example: segment (0,0)-(4,0), point (2,1), radius 1. Both ends are √5 away and both dot
    /// tests give 8. Projecting startP onto the normal (0,-4) gives (0,1), squared length 1, so the
    /// result is true.
    /// </summary>
    public static bool PointTo2DCapsuleIntersection(Vector2 lineStart, Vector2 lineEnd, Vector2 point, float radius) {
        float rSqr = radius * radius;
        Vector2 startP = point - lineStart;
        if (startP.sqrMagnitude <= rSqr) {
            return true;
        }

        Vector2 endP = point - lineEnd;
        if(endP.sqrMagnitude <= rSqr) {
            return true;
        }

        Vector2 vecAB = lineEnd - lineStart;
        // Points at or behind either end lie outside the side band, where only the cap tests above
        // apply.
        if(Vector2.Dot(startP, vecAB) <= 0) {
            return false;
        }

        if (Vector2.Dot(endP, -vecAB) <= 0) {
            return false;
        }

        // vecN is perpendicular to the segment, so projecting startP onto it gives the point's
        // offset from the line.
        Vector2 vecN = new Vector2(vecAB.y, -vecAB.x);

        if(ProjectionVector(vecN, startP).sqrMagnitude <= rSqr) {
            return true;
        }



        return false;
    }

    /// <summary>
    /// Line : line 1
    /// Line2: line 2, requires
    /// Intersection: when true = output
    /// return true if line intersects line 2
    /// </summary>
    public static bool LineIntersection(Vector2 lineStart, Vector2 lineEnd, Vector2 line2Start, Vector2 line2End, out Vector2 intersection) {
        // Each line is held as a*x + b*y = c, with c1 and f as right-hand sides, and solved by
        // Cramer's rule. Example: (0,0)-(2,2) and (0,2)-(2,0) give det -8 and intersection (1,1),
        // which passes both segment checks.
        intersection = Vector2.zero;

        //Line Ax + By + C = 0
        float a1 = lineEnd.y - lineStart.y;
        float b1 = lineStart.x - lineEnd.x;
        float c1 = a1 * lineStart.x + b1 * lineStart.y;

        //Line 2 Dx + Ey + F = 0
        float d = line2End.y - line2Start.y;
        float e = line2Start.x - line2End.x;
        float f = d * line2Start.x + e * line2Start.y;

        //Determinant
        float det = a1 * e - d * b1;

        //Lines are parallel
        //No intersection
        if(det == 0) {
            // Parallel segments count only if lineStart satisfies line two's equation exactly and
            // the segments overlap along vec2. s0 and s1 are those positions scaled by vec2's
            // squared length, and the reported point is line2Start.
            Vector2 vec2 = line2End - line2Start;
            float s0 = Vector2.Dot(lineStart - line2Start, vec2);
            float s1 = Vector2.Dot(lineEnd - line2Start, vec2);
            if (d * lineStart.x + e * lineStart.y == f && Mathf.Max(s0, s1) >= 0 && Mathf.Min(s0, s1) <= vec2.sqrMagnitude) {
                intersection = line2Start;
                return true;
            }
            return false;
        }

        intersection.x = (e * c1 - b1 * f) / det;
        intersection.y = (a1 * f - d * c1) / det;

        //Validation check
        //Because lines are infinitely extending
        Vector2 vecA = lineEnd - lineStart;
        Vector2 vecB = intersection - lineStart;

        // The dot and ratio checks keep the point between lineStart and lineEnd; the same two
        // checks follow for the second segment.
        float dot = Vector2.Dot(vecA, vecB);
        if(dot < 0) {
            return false;
        }

        Vector2 proj = ProjectionVector(vecA, vecB);
        float ratio = proj.magnitude / vecA.magnitude;
        if(ratio > 1) {
            return false;
        }

        Vector2 vecC = line2End - line2Start;
        Vector2 vecD = intersection - line2Start;

        float dot1 = Vector2.Dot(vecC, vecD);
        if (dot1 < 0) {
            return false;
        }

        Vector2 projB = ProjectionVector(vecC, vecD);
        float ratio1 = projB.magnitude / vecC.magnitude;
        if (ratio1 > 1) {
            return false;
        }

        return true;
    }
    #endregion
}
