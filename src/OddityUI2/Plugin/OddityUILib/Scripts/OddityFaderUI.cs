/*
 * On every enable, sets its Image transparent and raises the alpha linearly to 1 over FadeTime,
 * then calls OnFinishedCallback once. Disabling and enabling again restarts the fade.
 */
using UnityEngine;
using UnityEngine.UI;

//Fades its Image in when activated, then calls OnFinishedCallback once
public class OddityFaderUI : MonoBehaviour
{
    public float FadeTime = 0.5f;
    public OddityDelegate.VoidFn OnFinishedCallback;

    private Image image_;
    private float timeElapse_ = 0.0f;
    private bool isFinished_ = false;

    void OnEnable()
    {
        image_ = GetComponent<Image>();
        timeElapse_ = 0.0f;
        isFinished_ = false;
        SetAlpha(0.0f);
    }

    void Update()
    {
        if (isFinished_)
        {
            return;
        }

        //unscaled: the game may be paused
        timeElapse_ += Time.unscaledDeltaTime;
        // With FadeTime 0.5, the alpha is 0.5 after 0.25 s.
        SetAlpha(Mathf.Clamp01(timeElapse_ / FadeTime));

        if (timeElapse_ >= FadeTime)
        {
            isFinished_ = true;
            if (OnFinishedCallback != null)
            {
                OnFinishedCallback();
            }
        }
    }

    private void SetAlpha(float alpha)
    {
        // Without an Image the timer still runs and the callback still fires.
        if (!image_)
        {
            return;
        }
        Color color = image_.color;
        color.a = alpha;
        image_.color = color;
    }
}
