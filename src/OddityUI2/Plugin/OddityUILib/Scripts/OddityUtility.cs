using UnityEngine;
using UnityEngine.UI;

public class OddityUtility {
  private static System.Random _arrayRandom = new System.Random();

  public static void ShuffleArray<T> (T[] array) {
    int n = array.Length;
    for (int i = 0; i < n; ++i) {
      int r = i + (int)(_arrayRandom.NextDouble () * (n - i));
      T temp = array[r];
      array[r] = array[i];
      array[i] = temp;
    }
  }

  public static bool CheckCircleInArea (Vector2 minPt, Vector2 maxPt, 
      Vector2 circlePos, float radius) {
    Vector2 relMinPt = minPt - circlePos;
    Vector2 relMaxPt = maxPt - circlePos;

    bool xMinLess = relMinPt.x <= 0.0f;
    bool yMinLess = relMinPt.y <= 0.0f;
    bool xMaxMore = relMaxPt.x >= 0.0f;
    bool yMaxMore = relMaxPt.y >= 0.0f;

    if (xMinLess && yMinLess && xMaxMore && yMaxMore) {
      return true;
    }
    if (xMinLess && xMaxMore) {
      return relMaxPt.y + radius >= 0.0f && 
          relMinPt.y - radius <= 0.0f;
    }
    if (yMinLess && yMaxMore) {
      return relMaxPt.x + radius >= 0.0f && 
          relMinPt.x - radius <= 0.0f;
    }

    float squaredRadius = radius*radius;
    if (relMinPt.sqrMagnitude <= squaredRadius) {
      return true;
    }
    if (relMaxPt.sqrMagnitude <= squaredRadius) {
      return true;
    }
    Vector2 ptB = new Vector2(minPt.x, maxPt.y);
    if ((ptB - circlePos).sqrMagnitude <= squaredRadius) {
      return true;
    }
    Vector2 ptC = new Vector2(maxPt.x, minPt.y);
    if ((ptC - circlePos).sqrMagnitude <= squaredRadius) {
      return true;
    }
    return false;
  }

  public static void RescaleImage (Image image, float multiplier) {
    image.rectTransform.SetSize (new Vector2(image.sprite.rect.width, 
          image.sprite.rect.height) * multiplier);
  }

  /**
   * target speed -- speed of object we are aiming at
   * projSpeed -- speed of the projectile that will intercpet targetpos
   * targetPos -- the current position of the target object
   * projPos -- the location of the firing object that will shoot the 
   * projectile (or will spawn the projectile in this case)
   * */
  public static Vector3 ProjectilePrediction2D (float targetSpeed, 
      float projSpeed, Vector3 targetPos, Vector3 projPos, 
      Vector3 targetDir) {
    Vector3 newDir = Vector3.zero;

    targetPos.z = 0.0f;
    projPos.z = 0.0f;
    targetDir.z = 0.0f;
    targetDir.Normalize ();

    Vector3 projToTarget = targetPos - projPos;
    projToTarget.Normalize ();
        
    float dotProd = Vector3.Dot (targetDir * targetSpeed, projToTarget);
    // This is the projected target parallel to projToTarget
    Vector3 projTPara = new Vector3 (dotProd * projToTarget.x, 
        dotProd * projToTarget.y, 0.0f);

    // This is the projected target perpendicular to projToTarget
    Vector3 projTPerp = (targetDir * targetSpeed) - projTPara;

    // This is how much area we can be off
    float magProjTPerp = projTPerp.magnitude;

    // if the projected target perp is longer than projectile's speed
    // we can't hit it.
    if (magProjTPerp > projSpeed) {
      newDir = targetPos - projPos;
      newDir.Normalize ();
      return newDir;
    }

    float projDiff = Mathf.Sqrt (projSpeed*projSpeed - magProjTPerp*magProjTPerp);

    Vector3 projPara = projToTarget * projDiff;

    Vector3 diffDir = projTPerp + projPara;
    newDir = diffDir;
    newDir.Normalize ();
    return newDir;
  }

  public static string UpperCaseFirst (string input) {
    if (string.IsNullOrEmpty (input)) {
      return input;
    }
    string first = string.Empty + input[0];
    string rest = input.Substring (1);
    return first.ToUpper () + rest;
  }

  public static string TokenReading (string val) {
    string rtnStr = string.Empty;
    bool checkEscape = false;
    foreach (char tok in val) {
      if (checkEscape) {
        switch (tok) {
          case 'n':
          rtnStr += '\n';
          break;
          case 'q':
          rtnStr += '"';
          break;
          case '\\':
          rtnStr += '\\';
          break;
          default:
          rtnStr += "\\" + tok;
          break;
        }
        checkEscape = false;
        continue;
      }
      if (tok == '\\') {
        checkEscape = true;
        continue;
      }
      rtnStr += tok;
    }
    return rtnStr;
  }
}
