/*
 * SetMessage shows the text and starts a countdown of Duration seconds in unscaled time, so the
 * message still hides while the game is paused. Calling it again restarts the countdown.
 */
using UnityEngine;
using UnityEngine.UI;

//In-game message: shows a line for a while
public class IGMScript : MonoBehaviour
{
    public Text MessageText;
    public float Duration = 2.0f;

    private float timeLeft_ = 0.0f;

    public void SetMessage(string message)
    {
        MessageText.text = message;
        MessageText.gameObject.SetActive(true);
        timeLeft_ = Duration;
    }

    void Update()
    {
        if (timeLeft_ <= 0.0f)
        {
            return;
        }

        timeLeft_ -= Time.unscaledDeltaTime;
        if (timeLeft_ <= 0.0f)
        {
            MessageText.gameObject.SetActive(false);
        }
    }
}
