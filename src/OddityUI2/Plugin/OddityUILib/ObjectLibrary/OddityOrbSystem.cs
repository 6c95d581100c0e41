/*
 * Pools orb children under this object, scatters them to random points around it in a pop phase,
 * then sends each one toward a target in a fly phase. Pop() grows the pool, places and activates
 * the requested orbs, and resets the timer and state to Pop. SetFly() hands out targets
 * round-robin from a running index that is kept between calls. In the fly phase, Update reports
 * each orb that arrives to FlyEndFunction. Once every orb is inactive, it passes this game object
 * to EndFxFunction on each frame that the Fly state lasts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OddityOrbSystem : MonoBehaviour {
  /// <summary>
  /// When true, Update never leaves the pop phase by itself, so SetFly must be called from outside.
  /// </summary>
  public bool StateIsManaged = false;

  public bool ByObject = false;

  public GameObject OrbPrefab;

  public List<Vector3> TargetVectors = new List<Vector3> (); 

  public List<GameObject> TargetObjects = new List<GameObject> ();

  public float PopDuration = 1.0f;

  public float PopSpeed = 10.0f;

  public float FlySpeed = 10.0f;

  [Serializable]
  public class PerpendicularOffsetParam {
    public float MinDistance = -1.0f;

    public float MaxDistance = 1.0f;

    public float MinTangent = 0.5f;

    public float MaxTangent = 0.5f;
  }

  public PerpendicularOffsetParam PerpendicularOffset;

  private int currTargetIndex_ = 0;

  private float timeElapse_ = 0.0f;

  private List<OddityOrbChild> childrenOfOrb_ = new List<OddityOrbChild>();

  public delegate void FlyEndDelegate (OddityOrbChild orb);

  public FlyEndDelegate FlyEndFunction;

  public OddityDelegate.VoidObjFn EndFxFunction;

  enum State {
    Pop,
    Fly,
    TOTAL,
  };

  private State currState_ = State.Pop;

  public void Pop (int amt, float spread = 1.0f) {
    // The pool only grows: with 3 children and amt 5, two are created, while amt 2 reuses the
    // first two and leaves the rest as they were.
    if (amt > childrenOfOrb_.Count) {
      for (int i = 0, n = amt - childrenOfOrb_.Count; i < n; ++i) {
        GameObject obj = Instantiate (OrbPrefab);
        obj.SetActive (false);
        obj.transform.position = transform.position;
        obj.transform.SetParent (transform);
        childrenOfOrb_.Add (obj.GetComponent<OddityOrbChild>());
      }
    }

    for (int i = 0; i < amt; ++i) {
      childrenOfOrb_[i].gameObject.SetActive (true);
      childrenOfOrb_[i].transform.position = transform.position;
      // The scatter stays in the XY plane, within a disk whose radius is spread.
      Vector2 vec = UnityEngine.Random.insideUnitCircle * spread;
      Vector3 popPos = transform.position +
        new Vector3 (vec.x, vec.y, 0.0f);
      childrenOfOrb_[i].ParentSystem = this;
      childrenOfOrb_[i].SetPop (popPos, PopSpeed, 
          OddityInterpolate.Type.EaseSquareInOut);
    }
    SetPop ();
  }

  public void SetPop () {
    timeElapse_ = 0.0f;
    currState_ = State.Pop;
  }

  public void AddTargetVector (ref Vector3 refVec) {
    TargetVectors.Add (refVec);
  }

  public void AddTargetObject (GameObject obj) {
    TargetObjects.Add (obj);
  }

  public void SetFly () {
    timeElapse_ = 0.0f;
    currState_ = State.Fly;
    foreach (OddityOrbChild orb in childrenOfOrb_) { 
      orb.SetFly (currTargetIndex_, FlySpeed);
      ++currTargetIndex_;
      // The list picked by ByObject must not be empty. Example: with 2 targets, 3 orbs and the
      // index at 0, the orbs get 0, 1, 0 and the index ends at 1.
      currTargetIndex_ %= ByObject ? TargetObjects.Count : TargetVectors.Count;
    }
  }

  void OnDisable () {
    foreach (OddityOrbChild orb in childrenOfOrb_) { 
      orb.gameObject.SetActive (false);
    }
  }

  // Update is called once per frame
  void Update () {
    switch (currState_) {
    case State.Pop: {
        if (!StateIsManaged) {
          timeElapse_ += Time.deltaTime;

          if (timeElapse_ >= PopDuration) {
            SetFly ();
          }
        }

        foreach (OddityOrbChild orb in childrenOfOrb_) { 
          orb.Pop (Time.deltaTime);
        }
      } break;
    case State.Fly: {
        bool allOrbsAreDone = true;
        foreach (OddityOrbChild orb in childrenOfOrb_) { 
          // This is tested before the orb flies, so an orb that arrives this frame counts as done
          // only on the next frame.
          allOrbsAreDone = allOrbsAreDone && 
            !orb.gameObject.activeInHierarchy;
          if (!orb.gameObject.activeInHierarchy) {
            continue;
          }
          orb.Fly (Time.deltaTime);
          if (orb.DestinationReached) {
            orb.gameObject.SetActive (false);
            if (FlyEndFunction != null) {
              FlyEndFunction (orb);
            }
          }
        }

        if (allOrbsAreDone && EndFxFunction != null) {
          EndFxFunction (gameObject);
        }
      } break;
    default:
      break;
    }
  }
}
