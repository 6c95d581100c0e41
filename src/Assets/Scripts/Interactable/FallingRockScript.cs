/*
 * Moves a launched rock from its spawn point to a target with an accelerating ease, then triggers
 * destruction there, a camera shake and an impact sound chosen by shake magnitude. Initialize must
 * run before Update, since it sets the path and flight time.
 */
using UnityEngine;

public class FallingRockScript : MonoBehaviour
{
    public const float ROCK_SCREEN_SHAKE_MAGNITUDE = 0.2f;
    public const float ROCK_SCREEN_SHAKE_DURATION = 0.5f;
    private const float GRAVITY = -9.8f;

    private float timeElapse_ = 0.0f;
    private float eta_;
    private Vector3 startPos_;
    private Vector3 endPos_;
    private float radius_;

    private float boulderMag_ = ROCK_SCREEN_SHAKE_MAGNITUDE;
    private float boulderShakeDuration_ = ROCK_SCREEN_SHAKE_DURATION;

    public void Initialize(Vector3 endPos, float radius, 
        float magnitude, float shakeDuration)
    {
        SoundEmitter.Instance.PlaySound("Hazards/RockLaunch" + 
            Random.Range(0, 3), 5);

        startPos_ = transform.position;
        endPos_ = endPos;
        radius_ = radius;

        boulderMag_ = magnitude;
        boulderShakeDuration_ = shakeDuration;

        // Flight time is drop height over gravity: a rock 9.8 units above its target lands after 1
        // second; a target above the start gives a negative time and no movement.
        eta_ = (endPos_.y - startPos_.y)/GRAVITY;
    }

    void Update()
    {
        if (timeElapse_ >= eta_)
            return;

        timeElapse_ += Time.deltaTime;

        transform.position = OddityInterpolate.Interpolate(
            Mathf.Clamp01(timeElapse_ / eta_), 
            startPos_,
            endPos_,
            OddityInterpolate.EaseSquareIn
        );

        if (timeElapse_ >= eta_)
        {
            MainLevelScript.Instance.RockDestruction(endPos_, radius_);
            MainLevelScript.Instance.
                CameraControl.ShakeCam(boulderMag_, boulderShakeDuration_);

            if(boulderMag_ <= 0.3f)
                SoundEmitter.Instance.PlaySound("Hazards/RockSmall", 10);
            else if(boulderMag_ < 0.6f)
                SoundEmitter.Instance.PlaySound("Hazards/RockMedium", 10);
            else
                SoundEmitter.Instance.PlaySound("Hazards/RockLarge", 10);

            // Pinning the timer makes the early return fire afterwards, so impact effects run
            // once.
            timeElapse_ = eta_;
        }
    }
}
