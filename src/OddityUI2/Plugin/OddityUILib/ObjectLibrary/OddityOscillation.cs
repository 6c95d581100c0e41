/*
 * Moves the object's local position back and forth around the position it had in Awake, easing
 * between MinOffset and MaxOffset with a square ease-in-out. A 0..1 parameter moves by Speed per
 * second and reverses at each end, and each enable restarts it rising from 0.
 */
using UnityEngine;

public class OddityOscillation : MonoBehaviour {
  public Vector3 MinOffset;
  public Vector3 MaxOffset;

  public float Speed;

  private Vector3 anchorPos_;

  private float intp_;

  private bool isIncrease_ = true;

  private static InterpolationFn dl;

  void OnEnable () {
    intp_ = 0.0f;
    isIncrease_ = true;
  }

  void Awake() {
    anchorPos_ = transform.localPosition;
  }
	
  // Update is called once per frame
  void Update () {
    if (isIncrease_) {
      intp_ += Time.deltaTime * Speed;
    } else {
      intp_ -= Time.deltaTime * Speed;
    }

    // For example, at 0.9 with Speed 2 and a 0.3 s frame the parameter reaches 1.5, so the
    // direction flips and the clamp then sets it to 1.
    if (intp_ >= 1.0f || intp_ <= 0.0f) {
      isIncrease_ =  !isIncrease_;
    }

    intp_ = Mathf.Clamp01 (intp_);
    // Trying to conserve memory.
    if (dl == null) { dl = OddityInterpolate.EaseSquareInOut; }

    transform.localPosition = anchorPos_ + 
        OddityInterpolate.Interpolate(intp_, MinOffset, MaxOffset, dl); 
  }
}
