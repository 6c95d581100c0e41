/*
 * An orb moves in two phases. SetPop or SetFly records the start, end, speed and easing, and Pop
 * or Fly then advances one time step. Progress runs from 0 to 1 at speed divided by distance, so
 * speed is in world units per unit of dt. Fly re-reads the target on each step and is the only
 * path that sets DestinationReached.
 */
using UnityEngine;

//An orb of OddityOrbSystem: pops out to its pop position, then flies to its target
public class OddityOrbChild : MonoBehaviour
{
    public OddityOrbSystem ParentSystem;

    private Vector3 startPos_;
    private Vector3 endPos_;
    private float speed_;
    private float intp_;
    private InterpolationFn fn_ = OddityInterpolate.Linear;
    private int targetIndex_;
    private bool destinationReached_ = false;

    public bool DestinationReached
    {
        get { return destinationReached_; }
    }

    public void SetPop(Vector3 popPos, float popSpeed, OddityInterpolate.Type interpolation)
    {
        SetMove(popPos, popSpeed, OddityInterpolate.Function(interpolation));
    }

    public void Pop(float dt)
    {
        Move(dt);
    }

    public void SetFly(int targetIndex, float flySpeed)
    {
        targetIndex_ = targetIndex;
        SetMove(TargetPosition(), flySpeed, OddityInterpolate.Linear);
    }

    public void Fly(float dt)
    {
        //the target may move
        endPos_ = TargetPosition();
        Move(dt);
        destinationReached_ = intp_ >= 1.0f;
    }

    private Vector3 TargetPosition()
    {
        // ByObject uses a target object's current position instead of a fixed vector.
        if (ParentSystem.ByObject)
        {
            return ParentSystem.TargetObjects[targetIndex_].transform.position;
        }
        return ParentSystem.TargetVectors[targetIndex_];
    }

    private void SetMove(Vector3 endPos, float speed, InterpolationFn fn)
    {
        startPos_ = transform.position;
        endPos_ = endPos;
        speed_ = speed;
        fn_ = fn;
        intp_ = 0.0f;
        destinationReached_ = false;
    }

    private void Move(float dt)
    {
        float distance = (endPos_ - startPos_).magnitude;
        // Distance 4, speed 2, dt 0.5: progress gains 0.25. A zero distance finishes at once.
        intp_ = (distance > 0.0f) ? Mathf.Clamp01(intp_ + dt * speed_ / distance) : 1.0f;
        transform.position = OddityInterpolate.Interpolate(intp_, startPos_, endPos_, fn_);
    }
}
