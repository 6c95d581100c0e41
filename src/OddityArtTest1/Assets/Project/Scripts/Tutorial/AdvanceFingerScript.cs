/*
 * Points a tutorial finger at a spot in the game world, drawn through the tutorial camera. Each
 * frame the target's main-camera world position is turned into screen space and back out through
 * TutorialCamera's camera, with x clamped to ±650. The finger sits at that point and takes one of
 * six rotations, chosen by the quadrant the point falls in or by which clamp edge it hit. Start
 * snaps straight to that rotation, and Update eases to a new one over 0.2 seconds whenever the
 * case changes. TutorialCamera.Instance must be set before Start runs.
 */
using UnityEngine;

public class AdvanceFingerScript : MonoBehaviour {

    public Vector3 TargetInGamePosition;

    /// <summary>
    /// Only equality between these cases matters here: a change of case is what restarts the
    /// rotation blend in Update.
    /// </summary>
    private enum StateEnum
    {
        TopRight = 0,
        TopLeft,
        BottomLeft,
        BottomRight,
        LeftClamp,
        RightClamp,

        TOTAL
    }

    /// <summary>
    /// Horizontal limits in the tutorial camera's world units. A converted x beyond them is pinned
    /// to the edge, and the finger takes the LeftClamp or RightClamp rotation instead of a quadrant
    /// one.
    /// </summary>
    public const float MIN_X = -650f;
    public const float MAX_X = 650f;
    /// <summary>
    /// Seconds a rotation blend takes. The Slerp fraction is elapsed time over this value, so after
    /// 0.1 s the finger is halfway, and Clamp01 holds it at the target once 0.2 s have passed.
    /// </summary>
    private const float INTERVAL = 0.2f;

    private StateEnum currentState_ = StateEnum.BottomLeft;
    /// <summary>
    /// Blend endpoints: oldRotation_ is where the current blend began, and newRotation_ is the
    /// rotation for the current case.
    /// </summary>
    private Quaternion oldRotation_;
    private Quaternion newRotation_;
    private float timeElapse_;

    private void Start()
    {
        Vector3 worldSpaceConvertedPosition = TutorialCamera.Instance.CameraComponent.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(TargetInGamePosition));
        // Because x is clamped first, the <= and >= tests below are true exactly when the point
        // was at or past an edge. For example, x = -900 becomes -650 and picks LeftClamp.
        worldSpaceConvertedPosition.x = Mathf.Clamp(worldSpaceConvertedPosition.x, MIN_X, MAX_X);
        if (worldSpaceConvertedPosition.x <= MIN_X)
        {
            currentState_ = StateEnum.LeftClamp;
            oldRotation_ = newRotation_ = Quaternion.Euler(0, 0, 180);
        }
        else if (worldSpaceConvertedPosition.x >= MAX_X)
        {
            currentState_ = StateEnum.RightClamp;
            oldRotation_ = newRotation_ = Quaternion.Euler(0, 0, 0);
        }
        else
        {
            // The four tests are mutually exclusive and cover every x, y pair, so exactly one of
            // them sets the case. x = 0 counts as right and y = 0 as top.
            if (worldSpaceConvertedPosition.x >= 0 && worldSpaceConvertedPosition.y >= 0)
            {
                currentState_ = StateEnum.TopRight;
                oldRotation_ = newRotation_ = Quaternion.Euler(0, 0, 45);

            }
            if (worldSpaceConvertedPosition.x < 0 && worldSpaceConvertedPosition.y >= 0)
            {
                currentState_ = StateEnum.TopLeft;
                oldRotation_ = newRotation_ = Quaternion.Euler(0, 0, 135);
            }
            if (worldSpaceConvertedPosition.x < 0 && worldSpaceConvertedPosition.y < 0)
            {
                currentState_ = StateEnum.BottomLeft;
                oldRotation_ = newRotation_ = Quaternion.Euler(0, 0, 225);
            }
            if (worldSpaceConvertedPosition.x >= 0 && worldSpaceConvertedPosition.y < 0)
            {
                currentState_ = StateEnum.BottomRight;
                oldRotation_ = newRotation_ = Quaternion.Euler(0, 0, 315);
            }
        }
        // Both endpoints equal the chosen rotation, so the first Update has nothing to blend
        // unless the case has already changed.
        this.transform.rotation = oldRotation_;
    }

    private void Update()
    {
        Vector3 worldSpaceConvertedPosition = TutorialCamera.Instance.CameraComponent.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(TargetInGamePosition));
        worldSpaceConvertedPosition.x = Mathf.Clamp(worldSpaceConvertedPosition.x, MIN_X, MAX_X);
        // Starting from the current case means newState differs only if the target moved into
        // another quadrant or onto an edge.
        StateEnum newState = currentState_;
        if (worldSpaceConvertedPosition.x <= MIN_X)
        {
            newState = StateEnum.LeftClamp;
            newRotation_ = Quaternion.Euler(0, 0, 180);
        }
        else if (worldSpaceConvertedPosition.x >= MAX_X)
        {
            newState = StateEnum.RightClamp;
            newRotation_ = Quaternion.Euler(0, 0, 0);
        }
        else
        {
            if (worldSpaceConvertedPosition.x >= 0 && worldSpaceConvertedPosition.y >= 0)
            {
                newState = StateEnum.TopRight;
                newRotation_ = Quaternion.Euler(0, 0, 45);
                
            }
            if (worldSpaceConvertedPosition.x < 0 && worldSpaceConvertedPosition.y >= 0)
            {
                newState = StateEnum.TopLeft;
                newRotation_ = Quaternion.Euler(0, 0, 135);
            }
            if (worldSpaceConvertedPosition.x < 0 && worldSpaceConvertedPosition.y < 0)
            {
                newState = StateEnum.BottomLeft;
                newRotation_ = Quaternion.Euler(0, 0, 225);
            }
            if (worldSpaceConvertedPosition.x >= 0 && worldSpaceConvertedPosition.y < 0)
            {
                newState = StateEnum.BottomRight;
                newRotation_ = Quaternion.Euler(0, 0, 315);
            }
        }
        if (newState != currentState_)
        {
            // Blending from the live rotation rather than the previous target keeps the turn
            // smooth if the case changes again in the middle of a blend.
            oldRotation_ = this.transform.rotation;
            currentState_ = newState;
            timeElapse_ = 0;
        }
        // This advances even when no change happened; after the blend ends, the clamped fraction
        // keeps the finger at newRotation_.
        timeElapse_ += Time.deltaTime; 

        this.transform.rotation = Quaternion.Slerp(oldRotation_, newRotation_, Mathf.Clamp01(timeElapse_ / INTERVAL));

        // Position uses the clamped x, so the finger stays at the edge while the target is beyond
        // it; y is not clamped.
        this.transform.position = worldSpaceConvertedPosition;
    }
}
